/*
 * Android implementations of the customer helpers: network checks, the MAC address, image storage
 * and loading, and the step that stores a login result, downloads the card and opens the customer
 * screen. Each method takes its Android context from the AndroidCustomerUserInterface passed in,
 * so that context must be set first. Only IsNetworkAvailable checks it for null.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using FidelityCardMobileLibrary;
using Android.Widget;
using Android.Locations;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Net.Wifi;
using FidelityCardMobileLibrary.Models;
using Android.Runtime;
using System.ComponentModel;
using Android.OS;
using Android.Support.V4.App;
using FidelityCardMobileLibrary.API;
using FidelityCardMobileLibrary.UI;
using Android.Net;
using System.IO;

namespace VirtualFidelityCard.PlatformSpecific {
    public class AndroidCustomerUtils : CustomerUtils {
        public AndroidCustomerUserInterface ui;

        public AndroidCustomerUtils(PlatformSpecific.AndroidCustomerUserInterface ui) {
            this.ui = ui;
        }

        public override bool IsCoovaIP() {
            foreach (IPAddress ip in Dns.GetHostAddresses(Dns.GetHostName())) {
                if (ip.ToString().StartsWith("192.168.182")) {
                    return true;
                }
            }

            return false;
        }

        public override string GetMacAddress() {
            try {
                WifiInfo wifiInfo = ((WifiManager)ui.context.GetSystemService(Context.WifiService)).ConnectionInfo;

                // Colons become dashes and letters are upper-cased, so "ab:cd:ef:01:23:45" becomes
                // "AB-CD-EF-01-23-45". A null address or any exception yields an empty string.
                return wifiInfo.MacAddress == null? "" : wifiInfo.MacAddress.Replace(':', '-').ToUpper();
            }
            catch {
                return "";
            }
        }

        public override bool IsNetworkAvailable() {
            bool ok = false;
            if (ui.context != null) {
                ConnectivityManager connectivityManager = (ConnectivityManager)ui.context.GetSystemService(Context.ConnectivityService);

                // The result is true if at least one network reported by the connectivity manager
                // is connected.
                NetworkInfo[] networkInfos = connectivityManager.GetAllNetworkInfo();
                foreach (NetworkInfo ni in networkInfos) {
                    if (ni.IsConnected) {
                        ok = true;
                        break;
                    }
                }
            }

            return ok;
        }

        public override void LoadCardAndStartCustomerActivity(CustomerLoginResult result) {
            VFCApp.FCData.CustomerLoginResult = result;

            ProgressDialog progress = new ProgressDialog(ui.context);
            progress.SetMessage(
                ui.context.Resources.GetString(Resource.String.progress_downloading_virtualfidelitycard)
            );
            progress.Show();
            // The download starts from the UI thread. Its completion handler closes the dialog,
            // opens CustomerFragmentActivity and finishes the current activity.
            ui.context.RunOnUiThread(() => {
                DoDownloadCard(
                new AsyncCompletedEventHandler(
                    (sender, e) => {
                        progress.Cancel();
                        ui.context.StartActivity(typeof(CustomerFragmentActivity));
                        ui.context.Finish();
                    }
                ), VFCApp.FCData.CustomerLoginResult.Customer.BussinesAdministratorID);
            });
        }

        override public string BaseImagesFilename() {
            return ui.context.FilesDir.Path;
        }

        public void LoadImageView(ImageView iv, string fileName) {
            BitmapFactory.Options options = new BitmapFactory.Options();
            // A sample size of 2 decodes at half the width and height. For example, a 1000x800
            // image becomes a 500x400 bitmap, using a quarter of the memory.
            options.InSampleSize = 2;
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read)) {
                Bitmap bitmap = BitmapFactory.DecodeStream(fs, null, options);
                iv.SetImageBitmap(bitmap);
            }
        }
    }
}
