/*
 * Shows the reward catalogue as a tab. The view starts with an empty adapter; after the re-login
 * check the rewards are fetched and stored as the shared current catalogue. On success, image
 * downloads are started on the UI thread and UpdateTab copies the shared list into the adapter and
 * notifies it. OnResume repeats UpdateTab, so the tab redraws from the shared catalogue whenever
 * it returns. CatalogueAdapter recycles rows and shows a reward's product image only when its file
 * is already on disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;

using Newtonsoft.Json;

using Java.Util;
using Java.IO;

using Xamarin.Essentials;

using VirtualFidelityCard.PlatformSpecific;

using FidelityCardMobileLibrary;
using FidelityCardMobileLibrary.Models;


namespace VirtualFidelityCard
{
    public class FragmentCatalogueTab : FragmentTab
    {
        CatalogueAdapter adapter;

        public FragmentCatalogueTab()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            var v = inflater.Inflate(Resource.Layout.FragmentCatalogueTab, container, false);

            ListView lvCatalogue = v.FindViewById<ListView>(Resource.Id.lvCatalogue);

            // Built with a null list so the ListView can attach at once; Count reports zero until
            // UpdateTab supplies the catalogue.
            adapter = new CatalogueAdapter(this, null);
            lvCatalogue.Adapter = adapter;

            VFCApp.Jobs.CheckReLoginAndExec(() =>
            {
                VFCApp.Jobs.DoGetRewards(false, (result) =>
                {
                    // Only an empty ErrorMsg counts as success; on any error the shared catalogue
                    // and the list keep their previous content.
                    if (result.ErrorMsg == "")
                    {
                        // The shared catalogue is stored before the Activity check, so a result
                        // that arrives after the fragment is detached still updates the shared
                        // data.
                        VFCApp.FCData.CurrentCatalogue = result.ToList<Reward>();

                        // A detached fragment has no Activity to post to, so the UI step is
                        // skipped.
                        if (this.Activity == null) return;

                        this.Activity.RunOnUiThread(() =>
                        {
                            // Downloads are started before the redraw; a row whose image file is
                            // not on disk at draw time shows no image until a later redraw.
                            VFCApp.Jobs.DoDownloadCatalogueImages();
                            UpdateTab(); 

                        });
                    }
                });
            });

            return v;
        }

        public override void OnResume()
        {
            base.OnResume();
            UpdateTab();
        }

        public override void UpdateTab()
        {
            // Returns early when the fragment is not attached, since Activity is needed to post
            // the notification.
            if (this.Context == null) return;

            // Any exception while updating is logged and swallowed, so the tab keeps showing its
            // previous rows.
            try
            {

                // The adapter takes the shared list by reference, not a copy; a null catalogue
                // shows as an empty list.
                adapter.Items = VFCApp.FCData.CurrentCatalogue;
                Activity.RunOnUiThread(() => { adapter.NotifyDataSetChanged(); });

            }
            catch (Exception)
            {
                Log.Debug("Update tab catalogue error", "");
                return;
            }
        }
    }

    public class CatalogueAdapter : BaseAdapter<Reward>
    {
        public List<Reward> Items;
        FragmentCatalogueTab parentFragment;

        public CatalogueAdapter(FragmentCatalogueTab parentFragment, List<Reward> items)
        {
            this.parentFragment = parentFragment;
            this.Items = items;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override Reward this[int position]
        {
            get { return Items[position]; }
        }

        public override int Count
        {
            get { return Items?.Count ?? 0; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row is reused when it is a LinearLayout; otherwise a new one is inflated.
            var row = convertView as LinearLayout;

            if (row == null)
            {
                row = (LinearLayout)parentFragment.Activity.LayoutInflater.Inflate(Resource.Layout.CatalogueAdapterRow, null);
            }

            Reward rew = this.Items[position];

            row.FindViewById<TextView>(Resource.Id.tvListViewItem).Text = rew.Name;
            row.FindViewById<TextView>(Resource.Id.tvMovName).Text = "Punti: " + rew.GetPointsDescription();

            // The image is set only when the file exists. A recycled row whose reward has no image
            // is cleared of the image from its previous use.
            ImageView img = row.FindViewById<ImageView>(Resource.Id.ivImg);
            // rew.Product is read directly, so each reward needs a Product; an ImageID of zero or
            // less means the reward has no image.
            if (rew.Product.ImageID > 0 && System.IO.File.Exists(VFCApp.Utils.ImageIDFilename(rew.Product.ImageID)))
            {
                // LoadImageView is reached through a cast to AndroidCustomerUtils, so VFCApp.Utils
                // must be that type here.
                parentFragment.Activity.RunOnUiThread(() => (VFCApp.Utils as AndroidCustomerUtils).LoadImageView(img, VFCApp.Utils.ImageIDFilename(rew.Product.ImageID)));
            }
            else
                img.SetImageBitmap(null);

            return row;
        }
    }


}
