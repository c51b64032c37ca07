using Android.OS;
using Android.Views;
using Android.Widget;

namespace VirtualFidelityCard
{
	/// <summary>
	/// Lists the saved accounts; a row's buttons select or delete an account (see AccountsAdapter).
	/// </summary>
	public class FragmentSelectAccount : MyDialogFragment
	{
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var v = inflater.Inflate(Resource.Layout.FragmentSelectAccount, container, false);

			v.FindViewById<ListView>(Resource.Id.lvAccounts).Adapter = new AccountsAdapter(this);

			Dialog.SetTitle(Resources.GetString(Resource.String.selectAccount));
			return v;
		}
	}
}
