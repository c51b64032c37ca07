/*
 * Shows the customer's card as a CODE_39 barcode of the card code, the card image and the code as
 * text. UpdateTab runs on each resume and from the hosting activity. It redraws all three and then
 * tells the shared jobs that the card has appeared. Barcode size follows the screen, and a narrow
 * barcode gets a tap handler that opens a full-screen barcode activity.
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

using ZXing;
using ZXing.Mobile;
using Java.IO;
using Android.Media;


namespace VirtualFidelityCard
{
    public class FragmentCardTab : FragmentTab
	{
		ImageView ivBarCode;
		ImageView ivCard;
		TextView tvCardCode;

		public FragmentCardTab()
		{
			
		}

		public override void OnCreate (Bundle savedInstanceState)
		{			
			base.OnCreate (savedInstanceState);
		}
	
		public override View OnCreateView (LayoutInflater inflater, ViewGroup container,
									Bundle savedInstanceState)
		{
			var view = inflater.Inflate (Resource.Layout.CardTab, container, false);

			ivBarCode = view.FindViewById<ImageView>(Resource.Id.imageViewBarcode);
			ivCard = view.FindViewById<ImageView>(Resource.Id.imageViewCard);
			tvCardCode = view.FindViewById<TextView>(Resource.Id.TextViewCardCode);
			view.SetBackgroundColor (Android.Graphics.Color.Black);

            return view;
		}

		public override void OnResume()
		{
			base.OnResume ();

			this.UpdateTab ();
        }
		
		public override void UpdateTab()
		{
			// Both checks guard CreateBarCode, which reads the window manager through Activity and
			// strings through Resources.
			if (Activity == null) {
				return;
            }

			if (Context == null) {
				return;
			}

			CreateBarCode();

			(VFCApp.Utils as PlatformSpecific.AndroidCustomerUtils).LoadImageView(ivCard, VFCApp.Utils.CardImageFilename(VFCApp.FCData.CustomerLoginResult.Customer.BussinesAdministratorID));
			VFCApp.Jobs.DoActionOnCardAppears();
		}

		void CreateBarCode() {
			var writer = new BarcodeWriter<Bitmap> { 
				Format = BarcodeFormat.CODE_39,
				Renderer = new BitmapRenderer()
			};
			
			writer.Options.PureBarcode = false;
			
			//workaround to min height of code bar (can only generate with less than 134 px, on my htc desire >700 needed
			var display = Activity.WindowManager.DefaultDisplay;
			Android.Graphics.Point size = new Point();
			
			// On newer devices the width is the screen width but at least 480, and the height is a
			// sixteenth of the screen height but at least 50; for example, 720x1280 gives 720x80.
			if (Build.VERSION.SdkInt > BuildVersionCodes.Honeycomb) { 
				
				display.GetSize(size);
				writer.Options.Width = (size.X<480)?480:size.X;
				writer.Options.Height = size.Y/16;
				
				if(writer.Options.Height<50)
					writer.Options.Height = 50;
				
			} else {
				// Older devices get a fixed 240x50 barcode, which always qualifies for the tap
				// handler.
				writer.Options.Width = 240;
				writer.Options.Height = 50;
			}

			writer.Options.Margin = 0;
			// Upper-cased because CODE_39 encodes only upper-case letters; the text label below
			// shows the code unchanged.
			var barBitmap = writer.Write(VFCApp.FCData.CustomerLoginResult.Customer.CardCode.ToUpper());
			ivBarCode.SetImageBitmap(barBitmap);
			
			tvCardCode.Text = this.Resources.GetString(Resource.String.codiceCliente) + ": " + VFCApp.FCData.CustomerLoginResult.Customer.CardCode;
			
			// Only narrow barcodes open the full-screen view on tap. UpdateTab runs on every resume,
			// so the handler is taken off before it is added, and a tap starts the view once.
			if (writer.Options.Width <= 480)
			{
				ivBarCode.Click -= BarCodeClick;
				ivBarCode.Click += BarCodeClick;
			}			
		}

		void BarCodeClick(object sender, EventArgs e)
		{
			this.Activity.StartActivity(typeof(ShowBarCodeActivity));
		}
	}
}
