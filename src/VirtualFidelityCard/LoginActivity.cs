/*
 * Launcher activity that signs a customer in. OnCreate loads saved accounts, wires the login
 * button, then picks one path. It tries a MAC-based login when there are no accounts and the
 * network is up. Otherwise it shows an account picker for several accounts, auto-logs in the
 * current account when allowed and this is not a first-time launch, or prefills the form. The
 * activity registers itself with VFCApp on create, restart and resume so shared UI calls target
 * it, and it creates the notification channel when Play Services is available.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Gms.Common;
using Android.Text;
using Android.Text.Method;

using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Content.PM;
using Firebase.Iid;
using Xamarin.Essentials;

namespace VirtualFidelityCard
{
	[Activity(MainLauncher = true, Theme = "@style/Theme.AppCompat.Light.DarkActionBar", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = Android.Views.SoftInput.AdjustPan)]
	public class LoginActivity : FragmentActivity
	{
		static readonly string TAG = "VFC";
		
		protected override void OnRestart()
		{
			base.OnRestart();
			VFCApp.SetFragmentActivity(this);
		}
		
		protected override void OnCreate(Bundle savedInstanceState)
		{	
			Log.Debug(TAG, "google app id: " + GetString(Resource.String.google_app_id));

			base.OnCreate(savedInstanceState);

			RequestWindowFeature(WindowFeatures.NoTitle);
			// Registers this activity before accounts load and any login starts, so shared UI
			// calls from those steps target it.
			VFCApp.SetFragmentActivity(this);
			
			VFCApp.AccountManager.Load();
			
			SetContentView(Resource.Layout.Login);
			
			var ll = FindViewById<LinearLayout>(Resource.Id.signInLayout);
			// The sign-in layout stays hidden unless the MAC login attempt shows it.
			ll.Visibility = Android.Views.ViewStates.Gone;
			
			var etPassword = FindViewById<EditText>(Resource.Id.editTextPassword);
			var etUsername = FindViewById<EditText>(Resource.Id.editTextUsername);
			var etBAID = FindViewById<EditText>(Resource.Id.editTextBAID);
			var cbStorePassword = FindViewById<CheckBox>(Resource.Id.checkBoxStorePassword);

			// Get our button from the layout resource,
			// and attach an event to it
			var buttonLogin = FindViewById<Button>(Resource.Id.buttonLogin);
			var consentText = FindViewById<TextView>(Resource.Id.consentText);
			consentText.MovementMethod = LinkMovementMethod.Instance;

			etBAID.Text = "";
			// The BAID field stays hidden unless a saved account has a nonzero ID or the failure
			// callback below reveals it.
			etBAID.Visibility = Android.Views.ViewStates.Gone;
			
			buttonLogin.Click += delegate
			{				
				Log.Debug(TAG, "InstanceID token: " + FirebaseInstanceId.Instance.Token);

				// 0 is sent whenever the field is hidden.
				int baID = 0;
				if (etBAID.Visibility == Android.Views.ViewStates.Visible) {
					// Blank, non-numeric or overflowing input gets the invalidBAID message.
					if (!Int32.TryParse(etBAID.Text, out baID)) {
						VFCApp.UI.ShowMessage(Resources.GetString(Resource.String.invalidBAID), null);
						return;
					}
				}
				
				VFCApp.Jobs.DoCustomerLogin(
						new FidelityCardMobileLibrary.Models.CustomerAccount(etUsername.Text, etPassword.Text, baID),
						cbStorePassword.Checked,
						false,
						(result) => { 
							// Reveals and focuses an empty BAID field, so the next tap parses and
							// sends an ID.
							etBAID.Visibility = Android.Views.ViewStates.Visible;							
							etBAID.Text = "";
							etBAID.RequestFocus();
							VFCApp.UI.ShowMessage(Resources.GetString(Resource.String.invalidBAID), null);
						},
						null
					);
			};

			if (!TryToLoginByMac())
			{
				// More than one saved account opens the picker; zero or one falls through to the
				// auto-login check.
				if (VFCApp.AccountManager.Accounts.Count > 1)
				{
					var ft = this.SupportFragmentManager.BeginTransaction();
					var frag = new FragmentSelectAccount();
					frag.Show(ft, "dialog_fragment_SelectAccount");
				}
				else if (VFCApp.AccountManager.CanAutoLogin() && this.Intent.GetStringExtra("firsttime") == null)
				{
					// Reached only when the intent carries no firsttime extra, so a first-time
					// launch always shows the form.
					VFCApp.UI.StartCustomerActivity(VFCApp.AccountManager.GetCurrentAccount().LoginResult);
				} else {
					var acc = VFCApp.AccountManager.GetCurrentAccount();
					if (acc != null) {
						etUsername.Text = acc.Username;
						etBAID.Text = acc.BussinessAdministratorID.ToString();
						etPassword.Text = acc.Password;
						cbStorePassword.Checked = VFCApp.AccountManager.AutoLogin;
					}
					
					// Hides the field for an empty or zero ID; for example, a stored ID of 0
					// prefills "0" and hides it.
					if (etBAID.Text == "" || etBAID.Text == "0") 
						etBAID.Visibility = Android.Views.ViewStates.Gone;
					else
						etBAID.Visibility = Android.Views.ViewStates.Visible;
				}
			}

			if (Intent.Extras != null) {
				foreach (var key in Intent.Extras.KeySet())
				{
					var value = Intent.Extras.GetString(key);
					Log.Debug(TAG, "Key: {0} Value: {1}", key, value);
				}
			}
					
			if (IsPlayServicesAvailable())
			{
				CreateNotificationChannel();
			} 

		}

		public bool TryToLoginByMac()
		{
			try
			{
            	// Attempted only with no saved accounts and a network. The MAC is used as both
            	// username and password with ID 0, and the password is stored.
            	if (VFCApp.AccountManager.Accounts.Count == 0 && VFCApp.Utils.IsNetworkAvailable())
            	{				
					var mac = VFCApp.Utils.GetMacAddress();
					// An empty MAC falls back to GetMacFromCoova, but only when IsCoovaIP is true.
					if (mac == "" && VFCApp.Utils.IsCoovaIP())
					{
						mac = VFCApp.Utils.GetMacFromCoova();					
					}
					if (mac != "")
					{
						var ll = FindViewById<LinearLayout>(Resource.Id.signInLayout);
						var ll2 = FindViewById<LinearLayout>(Resource.Id.splashLayout);
						// Swaps the splash for the sign-in layout during the attempt; the callback
						// below swaps them back.
						ll2.Visibility = Android.Views.ViewStates.Gone;
						ll.Visibility = Android.Views.ViewStates.Visible;
						
						VFCApp.Jobs.DoCustomerLogin(
								new FidelityCardMobileLibrary.Models.CustomerAccount(mac, mac, 0),
								true,
								false,
								null,
								(result) => 
								{
									var llSignIn = FindViewById<LinearLayout>(Resource.Id.signInLayout);
									var llSplash = FindViewById<LinearLayout>(Resource.Id.splashLayout);
									llSplash.Visibility = Android.Views.ViewStates.Visible;
									llSignIn.Visibility = Android.Views.ViewStates.Gone;
								}
							);
						
						// True means an attempt started, not that it succeeded, and it makes
						// OnCreate skip its other paths.
						return true;
					}
				}
			} catch { }
			// Reached on any exception or when no MAC was found, so OnCreate goes on with the
			// normal paths.
			return false;
		}
			
		protected override void OnResume()
		{
			base.OnResume();
			VFCApp.SetFragmentActivity(this);
		}
		
		protected override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
		}
			
		protected override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
		{            
            base.OnActivityResult(requestCode, resultCode, data);			
		}
	
		protected override void OnPause()
		{
			base.OnPause();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
		}

		public bool IsPlayServicesAvailable()
		{
			return GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this) == ConnectionResult.Success;
		}

		void CreateNotificationChannel()
		{
			// Notification channels exist only from Android 8.0 (API 26), so earlier versions skip
			// this.
			if (Build.VERSION.SdkInt < BuildVersionCodes.O)
				return;

			// Uses the channel id shared with ShowNotificationActivity, so notifications posted
			// there go to this channel.
			var channel = new NotificationChannel (ShowNotificationActivity.CHANNEL_ID, "FCM Notifications", NotificationImportance.Default) {
				Description = "VFC Firebase Cloud Messages channel"
			};

			var notificationManager = (NotificationManager)GetSystemService (NotificationService);
			notificationManager.CreateNotificationChannel (channel);
		}
	}
}
