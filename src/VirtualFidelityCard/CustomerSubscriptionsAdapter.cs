/*
 * Fills a list of customer subscriptions for the subscriptions fragment, one row per
 * CustomerSubscription showing the subscription's name and its remaining product count. The
 * adapter only reads Items and has no click handling; the owning fragment supplies both the list
 * and the Activity whose inflater builds the rows.
 */
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;

using Java.Util;

using FidelityCardMobileLibrary.Models;


namespace VirtualFidelityCard
{
    public class CustomerSubscriptionsAdapter : BaseAdapter<CustomerSubscription>
    {
        public List<CustomerSubscription> Items;
        FragmentCustomerSubscriptions parentFragment;

        public CustomerSubscriptionsAdapter(FragmentCustomerSubscriptions parentFragment, List<CustomerSubscription> items)
        {
            this.parentFragment = parentFragment;
            this.Items = items;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override CustomerSubscription this[int position]
        {
            get { return Items[position]; }
        }

        public override int Count
        {
            // A null Items list shows as an empty list instead of failing when the ListView asks
            // for the count.
            get { return Items?.Count ?? 0; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Each call inflates a new row and convertView is not reused, so nothing from a
            // previously shown subscription carries over.
            var customerSubscriptionsAdapterRow = (RelativeLayout)parentFragment.Activity.LayoutInflater.Inflate(Resource.Layout.CustomerSubscriptionsAdapterRow, null);

            CustomerSubscription cs = this.Items[position];

            // cs.Subscription is read directly, so each entry needs a non-null Subscription.
            customerSubscriptionsAdapterRow.FindViewById<TextView>(Resource.Id.tvSubscriptionName).Text = cs.Subscription.Name;
            customerSubscriptionsAdapterRow.FindViewById<TextView>(Resource.Id.tvSubscriptionAvailable).Text = "Residuo: " + cs.AvailableProducts.ToString();

            return customerSubscriptionsAdapterRow;

        }
    }
}
