/*
 * Shows the current customer's card code full-screen in landscape, as a Code 39 barcode with the
 * code written below it. OnCreate binds the views and the close button, then CreateBarCode renders
 * the bitmap from the customer held in VFCApp.FCData.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.OS;
using ZXing.Mobile;
using Android.Graphics;
using Android.Widget;
using ZXing.Common;
using ZXing;
using Android.Support.V4.App;

namespace VirtualFidelityCard {

    [Activity(Label = "Virtual Fidelity Card", MainLauncher = false, Theme = "@style/Theme.AppCompat.Light.DarkActionBar", ScreenOrientation = ScreenOrientation.Landscape, WindowSoftInputMode = Android.Views.SoftInput.AdjustPan)]
    public class ShowBarCodeActivity : FragmentActivity {

        ImageView ivBarCode;
        TextView tvCardCode;

        protected override void OnCreate(Bundle bundle) {
            base.OnCreate(bundle);

            RequestWindowFeature(Android.Views.WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.show_barcode);
                        
            ivBarCode = FindViewById<ImageView>(Resource.Id.ivBarCode);
            tvCardCode = FindViewById<TextView>(Resource.Id.tvCardCode);

            ImageButton btn = FindViewById<ImageButton>(Resource.Id.btClose);
            btn.Click += (c, e) => {
                Finish();
            };

            CreateBarCode();
            
        }

        /// <summary>
        /// The code is upper-cased before encoding because Code 39 covers only capital letters,
        /// digits and a few symbols; the label below shows the code as stored.
        /// </summary>
        private void CreateBarCode() {
            BarcodeWriter<Bitmap> writer = new BarcodeWriter<Bitmap> {
                Format = BarcodeFormat.CODE_39,
                Renderer = new BitmapRenderer()
            };
            
            // With PureBarcode false, the renderer draws the encoded text under the bars.
            writer.Options.PureBarcode = false;

            Android.Views.Display display = WindowManager.DefaultDisplay;
            Point size = new Point();
            // Above Honeycomb, the display width is used as the barcode width with a height of
            // 100, or 50 when that width is under 50; older versions use fixed values.
            if (Build.VERSION.SdkInt > BuildVersionCodes.Honeycomb) {

                display.GetSize(size);
                writer.Options.Width = size.X;
                writer.Options.Height = 100;
                if (writer.Options.Width < 50)
                {
                    writer.Options.Height = 50;
                }
            } else  {
                writer.Options.Width = 480;
                writer.Options.Height = 100;
            }

            writer.Options.Margin = 1;
            // This overrides the width chosen in the branch above, so the bitmap is always
            // requested 480 wide; only Height still depends on the branch.
            writer.Options.Width = 480;

            Bitmap bitmap = writer.Write(VFCApp.FCData.CustomerLoginResult.Customer.CardCode.ToUpper());
            ivBarCode.SetImageBitmap(bitmap);
            tvCardCode.Text = Resources.GetString(Resource.String.CardCode) + ": " + VFCApp.FCData.CustomerLoginResult.Customer.CardCode;
        }
    }
}
