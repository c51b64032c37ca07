/*
 * Displays a pushed notification's title and body as a dialog over a plain red screen. The
 * activity registers itself with VFCApp so the shared UI draws the dialog on it. When the user
 * presses OK, the screen turns black, the account list is reloaded and the activity finishes.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.OS;
using Android.Graphics;
using Android.Widget;
using Android.Text;
using Android.Media;
using Android.Support.V4.App;

namespace VirtualFidelityCard {
    [Activity(Label = "Virtual Fidelity Card", MainLauncher = false, Theme = "@style/Theme.AppCompat.Light.DarkActionBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustPan)]
	public class ShowNotificationActivity : FragmentActivity {

        #region Properties

        /// <summary>
        /// These are internal, so other classes in the assembly can share the same notification id
        /// and channel name.
        /// </summary>
        internal static readonly int NOTIFICATION_ID = 100;
        internal static readonly string CHANNEL_ID = "vfc_notification_channel";

        #endregion

        protected override void OnCreate (Bundle bundle) {
            base.OnCreate (bundle);

            RequestWindowFeature(WindowFeatures.NoTitle);

            var lLayout = new LinearLayout(this);
            lLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            lLayout.SetBackgroundColor(Color.Red);
            this.SetContentView(lLayout);

            VFCApp.SetFragmentActivity(this);

            var extras = Intent.Extras;
            // With no extras, or with a missing title or body, no dialog is shown and the activity
            // stays open on the red screen.
            if (extras != null) {
                var body = extras.GetString("body");
                var title = extras.GetString("title");

                if (body != null && title != null) {
                    VFCApp.UI.ShowNotification(title, body, () => {
                        lLayout.SetBackgroundColor(Color.Black);
                        VFCApp.AccountManager.Load();
                        Finish();
                    });
                }
            }
        }
    }
}
