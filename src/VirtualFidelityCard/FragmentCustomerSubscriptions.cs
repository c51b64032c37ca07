/*
 * Builds the dialog's view from the shared FragmentCustomerList layout and binds its list to the
 * current customer's subscriptions in VFCApp.FCData, through CustomerSubscriptionsAdapter.
 */
using Android.OS;
using Android.Views;
using Android.Widget;

namespace VirtualFidelityCard
{
	/// <summary>
	/// Read-only list of the customer's subscriptions.
	/// </summary>
	public class FragmentCustomerSubscriptions : MyDialogFragment
	{
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var v = inflater.Inflate(Resource.Layout.FragmentCustomerList, container, false);

			// Same layout and list id as the other customer lists; only the adapter and the title
			// differ.
			v.FindViewById<ListView>(Resource.Id.lvCustomerList).Adapter = new CustomerSubscriptionsAdapter(this, VFCApp.FCData.CurrentCustomerSubscriptions);

			Dialog.SetTitle(Resources.GetString(Resource.String.abbonamenti));
			return v;
		}
	}
}
