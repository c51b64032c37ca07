/*
 * Shows the stores as a tab that switches between a list and a map page in a WebView. Searching is
 * debounced: each edit restarts a one-second timer, whose firing runs DoSearch on the UI thread.
 * DoSearch fetches the stores matching the trimmed text, stores them as the shared current stores
 * and calls UpdateTab. UpdateTab either recomputes distances and hands a distance-sorted list to
 * StoresAdapter, or passes all stores to the map page through a JavaScript call. Tapping a store
 * that has a position opens StoreMapActivity, which loads the same page and initialises it with
 * that store after half a second.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Timer = System.Timers.Timer;


using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;

using FidelityCardMobileLibrary;
using FidelityCardMobileLibrary.Models;


namespace VirtualFidelityCard
{
    public class StoresAdapter : BaseAdapter<Store>
    {
        /// <summary>
        /// Changes only through SetStores, which stores a sorted copy of the list it is given.
        /// </summary>
        List<Store> Items;
        FragmentStoresTab parentFragment;

        public StoresAdapter(FragmentStoresTab parentFragment, List<Store> items)
        {
            this.parentFragment = parentFragment;
            this.Items = items;
        }

        public void SetStores(List<Store> elems)
        {
            // OrderBy is stable, so stores with equal Distance keep their search order; stores
            // with a null Distance sort first. elems must not be null.
            Items = elems.OrderBy(st => st.Distance).ToList();
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override Store this[int position]
        {
            get { return Items[position]; }
        }

        public override int Count
        {
            get { return Items?.Count ?? 0; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var row = convertView as LinearLayout;
            if (row == null)
            {
                row = (LinearLayout)parentFragment.Activity.LayoutInflater.Inflate(Resource.Layout.StoreAdapterRow, null);
            }

            Store s = this.Items[position];

            row.FindViewById<TextView>(Resource.Id.tvStoresHeader).Text = s.StoreName;

            // Null address or city parts concatenate as empty. For example, Address "Main St 1",
            // City "Springfield" and Province "SP" give "Main St 1 - Springfield(SP)".
            string address = s.Address + " - " + s.City;
            if (s.Province != null && s.Province.Trim() != "")
                address = address + "(" + s.Province + ")";

            // With an empty address and city and no province, only the separator is left; trimmed
            // it is "-", and the line is blanked instead.
            if (address.Trim() == "-") address = "";

            row.FindViewById<TextView>(Resource.Id.tvStoresDetail).Text = address;
            TextView tvDistance = row.FindViewById<TextView>(Resource.Id.tvDistance);

            // Distance is shown only when a current position is known and this store has a
            // computed distance.
            if (VFCApp.FCData.CurrentGeoPosition != null && s.Distance != null)
            {
                // Distance is in kilometres. From 1 up it shows at most one decimal, e.g. 2.345
                // gives "2.3 Km". Below 1 it is cut, not rounded, to whole metres, e.g. 0.4567
                // gives 456.7, shown as "456 m".
                if (s.Distance >= 1)
                    tvDistance.Text = s.Distance.Value.ToString("0.#") + " Km";
                else
                    tvDistance.Text = ((int)(s.Distance.Value * 1000)).ToString() + " m";

                tvDistance.Visibility = ViewStates.Visible;
            }
            else
                tvDistance.Visibility = ViewStates.Gone;

            return row;
        }



    }

    public class FragmentStoresTab : FragmentTab
    {
        StoresAdapter storesAdapter;
        Timer keyTimer;

        EditText etFind;
        ListView lvStores;
        WebView wbMap;
        ToggleButton tb;

        public FragmentStoresTab()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        void DoSearch()
        {
            // System.Timers.Timer repeats by default; stopping it here makes each restart give
            // exactly one search.
            keyTimer.Stop();
            VFCApp.Jobs.DoGetStores(false, etFind.Text.Trim(), (result) =>
            {
                // On error the shared stores and the view keep their previous content.
                if (result.ErrorMsg == "")
                {
                    VFCApp.FCData.CurrentStores = result.ToList<Store>();
                    // The callback may run off the UI thread; UpdateTab posts the adapter
                    // notification and the map call to the UI thread itself.
                    UpdateTab();
                }
            });
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            var v = inflater.Inflate(Resource.Layout.FragmentStoresTab, container, false);

            lvStores = v.FindViewById<ListView>(Resource.Id.lvStores);
            lvStores.ItemClick += ListViewItemClick;

            etFind = v.FindViewById<EditText>(Resource.Id.etStFind);

            wbMap = v.FindViewById<WebView>(Resource.Id.webViewMap);
            // JavaScript is needed because UpdateMap drives the page by calling its initialize
            // function through a javascript: URL.
            wbMap.Settings.JavaScriptEnabled = true;
            wbMap.SetWebChromeClient(new WebChromeClient());

            wbMap.LoadUrl("file:///android_asset/WebContent/map.html");

            // Starts with a null list, which Count shows as empty until the first search result
            // arrives.
            storesAdapter = new StoresAdapter(this, null);
            lvStores.Adapter = storesAdapter;

            tb = v.FindViewById<ToggleButton>(Resource.Id.tbStoreDisplay);
            tb.Checked = false;
            // Unchecked means list mode and checked means map mode; in either case UpdateTab
            // redraws the view that has just become visible.
            tb.CheckedChange += (sender, e) =>
            {
                if (!tb.Checked)
                {
                    lvStores.Visibility = ViewStates.Visible;
                    wbMap.Visibility = ViewStates.Gone;

                    UpdateTab();
                    return;
                }

                lvStores.Visibility = ViewStates.Gone;
                wbMap.Visibility = ViewStates.Visible;
                UpdateTab();
            };

            // keyTimer is created just below; this handler runs only after OnCreateView has
            // returned, when it exists. Each edit restarts the countdown, so a search runs only
            // after typing pauses for a second.
            etFind.AfterTextChanged += (sender, args) =>
            {
                keyTimer.Stop();
                keyTimer.Start();
            };

            keyTimer = new System.Timers.Timer(1000);
            keyTimer.Elapsed += (sender, e) =>
            {
                // If the fragment is detached when the timer fires, Activity is null and the search
                // is dropped.
                this.Activity?.RunOnUiThread(() =>
                {
                    DoSearch();
                });
            };

            // The first search, with the field's current text, runs directly after the re-login
            // check, not through the timer.
            VFCApp.Jobs.CheckReLoginAndExec(() =>
            {
                DoSearch();
            });

            return v;
        }

        // The timer belongs to this view: it is stopped with it, so it cannot fire for a view that
        // is gone.
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            keyTimer.Stop();
        }

        void ListViewItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Stores without a position are ignored. The map activity receives the single store's
            // parameters in the "params" extra.
            if (storesAdapter[e.Position].HasPosition)
            {
                Intent i = new Intent(this.Activity, typeof(StoreMapActivity));
                String p = VFCApp.Jobs.GetSingleStoreWebParameters(storesAdapter[e.Position]);
                i.PutExtra("params", p);
                this.StartActivity(i);
            }
        }

        public void UpdateMap()
        {
            // The parameters are placed inside a JavaScript array literal, so
            // GetStoresWebParameters must return text that forms valid array elements.
            wbMap.LoadUrl(string.Format("javascript:initialize([{0}])", VFCApp.Jobs.GetStoresWebParameters()));
        }

        public override void OnResume()
        {
            base.OnResume();
            UpdateTab();
        }

        public override void UpdateTab()
        {
            // Returns early when the fragment is not attached, since Activity is needed to post
            // the updates.
            if (this.Context == null) return;

            if (VFCApp.FCData.CurrentStores != null)
            {
                if (!tb.Checked)
                {
                    // Distances are updated before the list is sorted, so freshly searched stores
                    // are ordered by their distance too.
                    VFCApp.Jobs.UpdateStoresDistance();
                    storesAdapter.SetStores(VFCApp.FCData.CurrentStores);
                    Activity.RunOnUiThread(() => { storesAdapter.NotifyDataSetChanged(); });
                    return;
                }

                // In map mode the list is left as it is, and only the map page is re-initialised
                // with all current stores.
                Activity.RunOnUiThread(() => { UpdateMap(); });


            }
        }
    }

    /// <summary>
    /// Shows a single store on the map page, using the parameters passed in the "params" extra.
    /// </summary>
    [Activity(Label = "Fidelity App", MainLauncher = false, Icon = "@drawable/icon", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class StoreMapActivity : FragmentActivity
	{
		private WebView wbMap;
        private String par;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            RequestWindowFeature(WindowFeatures.NoTitle);
            VFCApp.SetFragmentActivity(this);

            SetContentView(Resource.Layout.StoreMapActivity);

            wbMap = FindViewById<WebView>(Resource.Id.webViewMap);
            wbMap.Settings.JavaScriptEnabled = true;
            wbMap.SetWebChromeClient(new WebChromeClient());
            // A missing extra falls back to "[]", so the initialize call still gets a well-formed
            // argument.
            par = Intent.GetStringExtra("params") ?? "[]";
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Registered again on each start, not only on creation, so the activity is registered
            // again when it returns to the foreground.
            VFCApp.SetFragmentActivity(this);
            wbMap.LoadUrl("file:///android_asset/WebContent/map.html");

            // The page load is not awaited; the half-second timer gives it time before initialize
            // is called, and it stops itself so it fires once per start.
            System.Timers.Timer initTimer = new System.Timers.Timer(500);
            initTimer.Start();
            initTimer.Elapsed += (sender, e) =>
            {
                initTimer.Stop();
                // Elapsed runs on a thread-pool thread, so the WebView call is posted to the UI
                // thread.
                this.RunOnUiThread(() =>
                {
                    update();
                });
            };
        }

        private void update()
        {
            wbMap.LoadUrl(string.Format("javascript:initialize([{0}])", par));
        }
    }
}
