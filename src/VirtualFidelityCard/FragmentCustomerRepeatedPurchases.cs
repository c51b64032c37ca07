/*
 * Builds the dialog's view from the shared FragmentCustomerList layout and binds its list to the
 * current customer's repeat purchases in VFCApp.FCData, through CustomerRepeatPurchasesAdapter.
 */
using Android.OS;
using Android.Views;
using Android.Widget;

namespace VirtualFidelityCard
{
	/// <summary>
	/// Read-only list of the customer's repeat purchases.
	/// </summary>
	public class FragmentCustomerRepeatedPurchases : MyDialogFragment
	{
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var v = inflater.Inflate(Resource.Layout.FragmentCustomerList, container, false);

			// The adapter gets the collection as it stands when the view is built.
			v.FindViewById<ListView>(Resource.Id.lvCustomerList).Adapter = new CustomerRepeatPurchasesAdapter(this, VFCApp.FCData.CurrentCustomerRepeatPurchases);

			Dialog.SetTitle(Resources.GetString(Resource.String.ricorrenze));
			return v;
		}
	}
}
