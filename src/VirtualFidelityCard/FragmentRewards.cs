using Android.OS;
using Android.Views;
using Android.Widget;

namespace VirtualFidelityCard
{
	/// <summary>
	/// Lists the rewards the customer can book; booking is done by the row's button.
	/// </summary>
	public class FragmentRewards : MyDialogFragment
	{
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var v = inflater.Inflate(Resource.Layout.FragmentCustomerList, container, false);

			v.FindViewById<ListView>(Resource.Id.lvCustomerList).Adapter = new CustomerRewardsAdapter(this, VFCApp.FCData.CurrentCustomerRewards);

			Dialog.SetTitle(Resources.GetString(Resource.String.sconti));
			return v;
		}
	}
}
