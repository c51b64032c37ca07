/*
 * Shows the customer's points, credit and discount, plus a four-row menu that opens dialogs for
 * rewards, subscriptions, repeat purchases and movements. When the view is created it asks the
 * shared jobs, after a re-login check, to fetch the three lists, may open the reward login page,
 * and checks for a newer app version. UpdateTab runs on resume and from the hosting activity; it
 * refreshes the labels and writes the list counts into the first three menu rows.
 */
using System;

using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Android.Util;
using Android.Animation;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Shapes;
using Android.Provider;

using Android.Views.Animations;

using static Android.Views.View;
using Java.IO;
using Android.Media;

namespace VirtualFidelityCard
{
    public class FragmentBalanceTab : FragmentTab
	{
		TextView tvPoints;
		TextView tvCredit;
		TextView tvDiscount;

		ListView operationListView;

		/// <summary>
		/// Set once a newer version has been offered, so this fragment instance prompts at most
		/// once.
		/// </summary>
		bool updateNotified;

		/// <summary>
		/// Passed to ListOperationsAdapter; UpdateTab rewrites rows 0 to 2 through the adapter's
		/// Items, and row 3 keeps its plain label.
		/// </summary>
		string[] opItems;

		public FragmentBalanceTab()
		{
		}

		public override void OnCreate (Bundle savedInstanceState)
		{			
			base.OnCreate (savedInstanceState);
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			opItems = new string[] { 
				Resources.GetString(Resource.String.sconti), 
				Resources.GetString(Resource.String.abbonamenti), 
				Resources.GetString(Resource.String.ricorrenze) ,
				Resources.GetString(Resource.String.movimenti) ,
			};


			var view = inflater.Inflate (Resource.Layout.BalanceTab, container, false);

			tvPoints = view.FindViewById<TextView>(Resource.Id.textPoints);
			tvCredit = view.FindViewById<TextView>(Resource.Id.textCredit);
			tvDiscount = view.FindViewById<TextView>(Resource.Id.textDiscount);

			operationListView = view.FindViewById<ListView>(Resource.Id.listViewOperations);
			operationListView.Adapter = new ListOperationsAdapter(this.Activity, opItems);
			operationListView.ItemClick += ListViewItemClick;

			view.SetBackgroundColor (Android.Graphics.Color.White);

			// The fetched lists land in VFCApp.FCData, where UpdateTab and the click handler read
			// them.
			VFCApp.Jobs.CheckReLoginAndExec(()=> {
				VFCApp.Jobs.DoGetCustomerRewards(true);
				VFCApp.Jobs.DoGetCustomerSubscriptions(true);
				VFCApp.Jobs.DoGetCustomerRepeatPurchases(true);

				// The DontAskForFBLike flag is also set when the card activity opens from a "fidapp" link;
				// while it is clear the reward login page opens.
				if ((VFCApp.FCData.CustomerLoginResult.Customer.Flags & (int)FidelityCardMobileLibrary.Models.CustomerFlags.DontAskForFBLike) == 0) {
					VFCApp.UI.Navigate("https://app.vendor.example/CustomerFBLogin/LogonForReward?customerID=" + VFCApp.FCData.CustomerLoginResult.Customer.CustomerID);
				}

				CheckForUpdate();
			});								

			return view;
		}

		private void CheckForUpdate() {
			if (updateNotified)
				return;
			
			// Compares the installed package's integer version code with the server's; for
			// example, installed 12 and server 13 triggers the prompt, while equal values do not.
			var currVersion = Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0).VersionCode;
			if (VFCApp.FCData.CustomerLoginResult.CurrentVFCVersionCode > currVersion) {
				updateNotified = true;
				VFCApp.UI.YesNoMessage("E' disponibile una nuova versione di quest'app. Consultare la pagina per il download?", () => {
					VFCApp.UI.Navigate("https://www.vendor.example/it/software/Download_VFC");
				});
			}
		}

		private void ListViewItemClick(object sender, AdapterView.ItemClickEventArgs e) {			
			var ft = this.Activity.SupportFragmentManager.BeginTransaction();

			// Positions follow opItems order. Rows 0 to 2 open only when their list is non-empty,
			// and row 3 always opens.
			switch(e.Position) {
			case 0:
				if (VFCApp.FCData.CurrentCustomerRewards != null && VFCApp.FCData.CurrentCustomerRewards.Count > 0) {					
					var frag = new FragmentRewards();
					frag.Show(ft, "dialog_fragment_Rewards");											
				}
				break;
			case 1:
				if (VFCApp.FCData.CurrentCustomerSubscriptions != null && VFCApp.FCData.CurrentCustomerSubscriptions.Count > 0) {					
					var frag = new FragmentCustomerSubscriptions();
					frag.Show(ft, "dialog_fragment_subscription");										
				}
				break;
			case 2:
				if (VFCApp.FCData.CurrentCustomerRepeatPurchases != null && VFCApp.FCData.CurrentCustomerRepeatPurchases.Count > 0) {					
					var frag = new FragmentCustomerRepeatedPurchases();
					frag.Show(ft, "dialog_fragment_repeated_purchases");					
				}
				break;
			case 3:				
				var frag2 = new FragmentCustomerMoviments();
				frag2.Show(ft, "dialog_fragment_customer_moviments");

				break;
			}
		}

		public override void OnResume()
		{
			base.OnResume ();

			this.UpdateTab ();
        }
		
		public override void UpdateTab()
		{


			// Returns when detached, since the label updates below need Resources.
			if (Context == null) {
				return;
			}

			tvPoints.Text = this.Resources.GetString(Resource.String.outlabel_points) + ": " + FidelityCardMobileLibrary.CustomerUtils.PointsToString(VFCApp.FCData.CustomerLoginResult.Customer.Points);
			// C2 formats as currency with two decimals in the thread culture, which VFCApp sets to
			// it-IT.
			tvCredit.Text = this.Resources.GetString(Resource.String.outlabel_credit) + ": " + VFCApp.FCData.CustomerLoginResult.Customer.Credit.ToString("C2");
			tvDiscount.Text = this.Resources.GetString(Resource.String.actDiscount) + ": " + VFCApp.FCData.CustomerLoginResult.Customer.DiscountCredit.ToString("C2");

			var items = ((operationListView.Adapter as ListOperationsAdapter).Items);
			// With 2 rewards, row 0 reads the sconti label followed by " (2)"; a null list shows
			// (0).
			items[0] = String.Format(this.Resources.GetString(Resource.String.sconti) + " ({0})", (VFCApp.FCData.CurrentCustomerRewards != null) ? VFCApp.FCData.CurrentCustomerRewards.Count : 0);
			items[1] = String.Format(this.Resources.GetString(Resource.String.abbonamenti) + " ({0})", (VFCApp.FCData.CurrentCustomerSubscriptions != null) ? VFCApp.FCData.CurrentCustomerSubscriptions.Count : 0);
			items[2] = String.Format(this.Resources.GetString(Resource.String.ricorrenze) + " ({0})", (VFCApp.FCData.CurrentCustomerRepeatPurchases != null) ? VFCApp.FCData.CurrentCustomerRepeatPurchases.Count : 0);
			
			(operationListView.Adapter as ListOperationsAdapter).NotifyDataSetChanged();


		}

	}
}
