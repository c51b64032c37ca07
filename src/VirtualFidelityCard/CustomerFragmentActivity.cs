/*
 * Hosts the logged-in customer screen as action-bar tabs whose fragments are created on first
 * selection and kept in TabList for reuse. OnCreate builds four Tab entries but adds only the
 * first three unless the customer data reports an active circuit. In that case it also relabels
 * the third tab and starts location updates. Each location change writes into the shared
 * VFCApp.FCData position, then refreshes store distances and the stores tab. The activity
 * registers itself with VFCApp on create and restart so the shared UI and API runner target it,
 * and on destroy it stops location updates and clears the login result.
 */
using System;
using System.Text;

using Android.Locations;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;

using VirtualFidelityCard.PlatformSpecific;


namespace VirtualFidelityCard
{
	[Activity(Label = "Virtual Fidelity Card", MainLauncher = false, Theme = "@style/Theme.AppCompat.Light.DarkActionBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = Android.Views.SoftInput.AdjustPan)]
    [IntentFilter(new[] { Intent.ActionView }, DataScheme = "fidapp", Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable })]
    public class CustomerFragmentActivity : Android.Support.V7.App.AppCompatActivity,  Android.Support.V7.App.ActionBar.ITabListener, Android.Locations.ILocationListener
	{
		// Set only in the active-circuit branch of OnCreate and null otherwise, which the
		// null-conditional call in OnDestroy allows for.
		public Android.Locations.LocationManager locMgr;
		// How many leading TabList entries become action-bar tabs: 3, or 4 in an active circuit.
		int NumTabs;
		// Indexed by action-bar tab position, so entry order must match tab order; each entry
		// caches its fragment once created.
		Tab[] TabList;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			TabList = new Tab[] { 
				new Tab("CardTab", Resources.GetString(Resource.String.cardTab)), 
				new Tab("BalanceTab", Resources.GetString(Resource.String.balanceTab)),
				new Tab("CatalogueTab", Resources.GetString(Resource.String.catalogueTab)),
				new Tab("PointsOfSaleTab", Resources.GetString(Resource.String.storesTab)) };
			// With 3 tabs the PointsOfSaleTab entry at index 3 is never shown, so its fragment
			// stays null.
			NumTabs = (VFCApp.FCData.IsActiveACircuit) ? 4 : 3;

			SupportActionBar.SetHomeButtonEnabled(false);
			SupportActionBar.SetDisplayShowTitleEnabled(false);
			SupportActionBar.SetDisplayShowHomeEnabled(false);
			SupportActionBar.SetDisplayUseLogoEnabled(false);

            SetContentView(Resource.Layout.CustomerLayout);

			if (VFCApp.FCData.IsActiveACircuit) {
				// Only the label changes; the tag stays CatalogueTab, so OnTabSelected still
				// creates a FragmentCatalogueTab for this position.
				TabList[2].Name = Resources.GetString(Resource.String.offersTab);
					locMgr = GetSystemService(LocationService) as LocationManager;

					Criteria crit = new Criteria ();
					crit.Accuracy = Accuracy.Fine;
					crit.PowerRequirement = Power.NoRequirement;
					// Passing false lets a currently disabled provider be returned; null means
					// none matches, and then no updates are requested.
					string locationProvider = locMgr.GetBestProvider (crit, false);
				
					if (locationProvider != null) {
						// Updates arrive at most every 30000 ms and after at least 1 metre of
						// movement, and are delivered to OnLocationChanged.
						locMgr.RequestLocationUpdates (locationProvider, 30000, 1, this);
						// Seeds the position from a cached fix so distances can be used before the
						// first update arrives.
						Location currentLocation = locMgr.GetLastKnownLocation (locationProvider);
						if (currentLocation != null) {
							VFCApp.FCData.CurrentGeoPosition = new FidelityCardMobileLibrary.API.GeoPosition(currentLocation.Latitude, currentLocation.Longitude);
						}
					}				
			}

			SupportActionBar.NavigationMode = Android.Support.V7.App.ActionBar.NavigationModeTabs;

			for(int i = 0; i < NumTabs; i++) {
				var tab = SupportActionBar.NewTab();
				tab.SetText(TabList[i].Name);
				tab.SetTabListener(this);
				// The tag set here is not read back; OnTabSelected looks entries up in TabList by
				// tab position.
				tab.SetTag(TabList[i].Tag);
				SupportActionBar.AddTab(tab);
			}

			MyFirebaseMessagingService.SendRegistrationToServer(VFCApp.AccountManager.PushRegistrationToken, this);
			VFCApp.SetFragmentActivity(this);
		}

		protected override void OnResume()
		{
			base.OnResume();
        }

        protected override void OnResumeFragments()
		{
			base.OnResumeFragments();
		}

		protected override void OnPause()
		{
			base.OnPause();
		}
		
		public void OnLocationChanged (Android.Locations.Location location)
		{
			// The first fix creates the position object. Later fixes update it in place and
			// refresh only when latitude or longitude actually differs, so repeated identical
			// fixes do no work.
			if (VFCApp.FCData.CurrentGeoPosition == null) {

				VFCApp.FCData.CurrentGeoPosition = new FidelityCardMobileLibrary.API.GeoPosition(location.Latitude, location.Longitude);

				VFCApp.Jobs.UpdateStoresDistance();
				this.UpdatePointsOfSale ();

			} else {
				if (VFCApp.FCData.CurrentGeoPosition.Latitude != location.Latitude || VFCApp.FCData.CurrentGeoPosition.Longitude != location.Longitude) {

					VFCApp.FCData.CurrentGeoPosition.Latitude = location.Latitude;
					VFCApp.FCData.CurrentGeoPosition.Longitude = location.Longitude;

					VFCApp.Jobs.UpdateStoresDistance();
					this.UpdatePointsOfSale ();
				}
			}

		}

		public void OnProviderDisabled (string provider)
		{

		}

		public void OnProviderEnabled (string provider)
		{

		}

		public void OnStatusChanged (string provider, [Android.Runtime.GeneratedEnum] Availability status, Bundle extras)
		{

		}

		protected override void OnStop()
		{
			base.OnStop();
		}

		protected override void OnRestart()
		{
			base.OnRestart();
			// Re-registers so the shared UI and API runner point back at this activity after
			// another activity took over.
			VFCApp.SetFragmentActivity(this);
		}

		protected override void OnStart()
		{
			base.OnStart();
			
			Intent intent = this.Intent;
			String scheme = intent.Scheme;

			// Any non-null scheme, such as a fidapp link matching the intent filter, sets the flag
			// that stops the balance tab opening the reward login page.
			if (scheme != null)
			{
				VFCApp.FCData.CustomerLoginResult.Customer.Flags |= (int)FidelityCardMobileLibrary.Models.CustomerFlags.DontAskForFBLike;
            }
		}
		
		protected override void OnNewIntent(Intent intent) {
	        base.OnNewIntent(intent);
	        // Stores the new intent so the next OnStart reads its scheme; otherwise Intent keeps
	        // returning the launch intent.
	        this.Intent = intent;
	     }
			
		protected override void OnDestroy()
		{
			base.OnDestroy();
			locMgr?.RemoveUpdates(this);
			// UpdateTabs checks this for null before touching any fragment.
			VFCApp.FCData.CustomerLoginResult = null;
		}

		public void UpdateCard()
		{
			// The as cast yields null both before the tab is first selected and for a non-card
			// fragment.
			FragmentCardTab tabCard = TabList[0].fragment as FragmentCardTab;
			if (tabCard != null) {
				tabCard.UpdateTab();
			}
		}

		public void UpdateBalance()
		{
			FragmentBalanceTab tabBalance = (FragmentBalanceTab)TabList[1].fragment;
			if (tabBalance != null) {
				tabBalance.UpdateTab();
			}
		}

		public void UpdatePointsOfSale()
		{
			// Index 3 exists even with three tabs; its fragment is then null and nothing is
			// updated.
			FragmentStoresTab tabPoS = (FragmentStoresTab) TabList [3].fragment;
			if (tabPoS != null) {
				tabPoS.UpdateTab ();
			}
		}

		public void UpdateTabs()
		{
			if (VFCApp.FCData.CustomerLoginResult != null) {

				for (int i = 0; i < TabList.Length; i++) {
					var fragment = TabList [i].fragment;
					if (fragment != null) {
							// Skips fragments that exist but are not currently attached to an
							// activity.
							if (fragment.Activity != null)
								fragment.UpdateTab ();
					}
				}
			} 

		}

		public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
		{		
			this.MenuInflater.Inflate(Resource.Menu.CustomerMenu, menu);
			return base.OnCreateOptionsMenu(menu);
		}

		public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
		{					
			switch (item.ItemId) {
				case Resource.Id.menuItemSheet:
					VFCApp.Jobs.CheckReLoginAndExec(() => 
					{						
						VFCApp.UI.ShowCustomerSheet();
					});
					break;

				case Resource.Id.menuItemChangePassword:
					
					VFCApp.Jobs.CheckReLoginAndExec(() =>
					{						
						var ft = this.SupportFragmentManager.BeginTransaction();
						var frag = new FragmentChangePassword();
						frag.Show(ft, "dialog_fragment_ChangePAssword");
					});
					break;

				case Resource.Id.menuItemLogout:
					VFCApp.Jobs.DoLogout();
					break;
			}
		
			// The base handler runs for every item, including the ones handled above.
			return base.OnOptionsItemSelected(item);
		}

		protected override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
		}
				
		public void OnTabSelected(Android.Support.V7.App.ActionBar.Tab tab, Android.Support.V4.App.FragmentTransaction ft)
		{
			var tag = TabList [tab.Position].Tag;
			var fragment = TabList[tab.Position].fragment;
			
			// A cached fragment is reused rather than recreated, so its state survives tab
			// switches.
			if (fragment != null) {
				ft.Replace(Resource.Id.fragment_container, fragment);
				return;
			}
			
			switch (tag)
			{
			case "CardTab":
				fragment = new FragmentCardTab();
				break;
			case "BalanceTab":
				fragment = new FragmentBalanceTab();
				break;

			case "CatalogueTab":
				fragment = new FragmentCatalogueTab();
				break;

			case "PointsOfSaleTab":
				fragment = new FragmentStoresTab();
				break;
			}
			
			// Caches the new fragment so later selections and the Update methods find it.
			TabList[tab.Position].fragment = fragment;
			ft.Replace(Resource.Id.fragment_container, fragment);
		}

		public void OnTabUnselected(Android.Support.V7.App.ActionBar.Tab tab, Android.Support.V4.App.FragmentTransaction ft)
		{
			this.HideSoftKeyboard ();
			var fragment = TabList[tab.Position].fragment;
			if (fragment != null) {
				// Only hides the fragment; the next OnTabSelected puts the cached instance back
				// with Replace.
				ft.Hide(fragment);
				return;
			}
		}
		
		public void OnTabReselected(Android.Support.V7.App.ActionBar.Tab tab, Android.Support.V4.App.FragmentTransaction transaction)
		{
		}

	}

}
