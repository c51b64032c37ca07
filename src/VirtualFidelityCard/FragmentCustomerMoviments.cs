/*
 * Lists the customer's movements in a dialog, filtered by the period chosen in a spinner.
 * Selecting a period calls LoadMoviments, which builds a PeriodFilterModel from the spinner
 * position and fetches the movements. If the dialog is still attached, it then replaces or clears
 * the adapter's list and refreshes it on the UI thread. The half-second timer, once started, stops
 * itself and reloads after the re-login check. CustomerMovimentsAdapter recycles rows and hides
 * each amount line that has nothing to show.
 */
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

using Timer = System.Timers.Timer;

using FidelityCardMobileLibrary;
using FidelityCardMobileLibrary.Models;


namespace VirtualFidelityCard
{
    public class FragmentCustomerMoviments : MyDialogFragment
    {
        Timer keyTimer;
        CustomerMovimentsAdapter adapter;
        Spinner spPeriodType;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            var v = inflater.Inflate(Resource.Layout.FragmentCustomerMoviments, container, false);

            ListView lvMoviments = v.FindViewById<ListView>(Resource.Id.lvMoviments);

            // The adapter starts with an empty, non-null list, so the Clear in LoadMoviments has a
            // list to work on even before any load has succeeded.
            adapter = new CustomerMovimentsAdapter(this.Activity);
            lvMoviments.Adapter = adapter;

            spPeriodType = v.FindViewById<Spinner>(Resource.Id.spPeriodType);
            // Spinners usually raise ItemSelected for their initial selection too, so this handler
            // also performs the first load.
            spPeriodType.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs e) =>
            {
                LoadMoviments();
            };

            // Window features must be requested before the content is added, so this runs inside
            // OnCreateView, before the view is returned.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);

            keyTimer = new System.Timers.Timer(500);
            keyTimer.Elapsed += (sender, e) => 
            {
                // Stopping first makes the timer one-shot: each Start gives a single reload.
                keyTimer.Stop();
                VFCApp.Jobs.CheckReLoginAndExec(() =>
                {
                    LoadMoviments();
                    });
            };

            return v;
        }

        public void LoadMoviments()
        {
            PeriodFilterModel fp = new PeriodFilterModel();
            // The spinner index is used directly as the period type, so the order of the spinner
            // entries must match the values PeriodType expects.
            fp.PeriodType = spPeriodType.SelectedItemPosition;

            VFCApp.Jobs.DoGetCustomerMoviments(fp, false, (result) =>
            {
                // The dialog may have been closed while the request ran: nothing is left to fill.
                if (Activity == null) return;

                // Any error empties the list instead of leaving the previous period's rows on
                // screen.
                if (result.ErrorMsg == "")
                    adapter.Items = result.ToList<CustomerMoviment>();
                else
                    adapter.Items.Clear();

                // The rows are refreshed on the UI thread in both cases: the callback may run off
                // the UI thread, and an adapter must only be notified from the UI thread.
                Activity.RunOnUiThread(() => { adapter.NotifyDataSetChanged(); });
            });
        }

    }

    #region Adapter
    public class CustomerMovimentsAdapter : BaseAdapter<CustomerMoviment>
    {
        public List<CustomerMoviment> Items;
        /// <summary>
        /// Used only for its LayoutInflater.
        /// </summary>
        Activity context;

        public CustomerMovimentsAdapter(Activity context)
        {
            this.context = context;
            Items = new List<CustomerMoviment>();
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override CustomerMoviment this[int position]
        {
            get { return Items[position]; }
        }

        public override int Count
        {
            get { return Items?.Count ?? 0; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Rows are recycled, so every text and visibility below is set on each call; otherwise
            // values from a previous movement would remain.
            if (convertView == null)
            {
                convertView = context.LayoutInflater.Inflate(Resource.Layout.CustomerMovimentsListRow, null);
            }

            TextView tvMovDate = convertView.FindViewById<TextView>(Resource.Id.tvMovDate);
            TextView tvMovName = convertView.FindViewById<TextView>(Resource.Id.tvMovName);
            TextView tvMovAmountOfPurchase = convertView.FindViewById<TextView>(Resource.Id.tvMovAmountOfPurchase);
            TextView tvMovPointsMoviment = convertView.FindViewById<TextView>(Resource.Id.tvMovPoints);
            TextView tvMovCreditMoviment = convertView.FindViewById<TextView>(Resource.Id.tvMovCredits);
            TextView tvMovDiscountMoviment = convertView.FindViewById<TextView>(Resource.Id.tvMovDiscount);

            CustomerMoviment mov = this.Items[position];

            // The date shows as day/month/two-digit year, followed by the current culture's short
            // time.
            tvMovDate.Text = mov.Date.ToString("dd/MM/yy") + " " + mov.Date.ToShortTimeString();
            tvMovName.Text = mov.OperationTypeDescription;

            // The line shows when the sum is positive. A positive purchase amount wins; otherwise
            // the received amount is shown. For example, a purchase of 0 and a received 12.50 sum
            // to 12.50, so 12.50 is shown in currency format.
            if (mov.AmountOfPurchase + mov.AmountReceived > 0)
            {
                tvMovAmountOfPurchase.Text = "Importo: " + (mov.AmountOfPurchase > 0 ? mov.AmountOfPurchase.ToString("C2") : mov.AmountReceived.ToString("C2"));
                tvMovAmountOfPurchase.Visibility = ViewStates.Visible;
            }
            else
                tvMovAmountOfPurchase.Visibility = ViewStates.Gone;

            tvMovPointsMoviment.Text = "Punti: " + CustomerUtils.PointsToString(mov.PointsMoviment);
            // Points show for any nonzero value, negative ones included.
            tvMovPointsMoviment.Visibility = mov.PointsMoviment > 0 || mov.PointsMoviment < 0 ? ViewStates.Visible : ViewStates.Gone;

            tvMovCreditMoviment.Text = "Credito: " + mov.CreditMoviment.ToString("C2");
            // Credit and discount follow the same nonzero rule; C2 formats with two decimals in
            // the current culture's currency.
            tvMovCreditMoviment.Visibility = mov.CreditMoviment != 0 ? ViewStates.Visible : ViewStates.Gone;

            tvMovDiscountMoviment.Text = "Sconto: " + mov.DiscountMoviment.ToString("C2");
            tvMovDiscountMoviment.Visibility = mov.DiscountMoviment != 0 ? ViewStates.Visible : ViewStates.Gone;


            return convertView;
        }
    }
    #endregion
}
