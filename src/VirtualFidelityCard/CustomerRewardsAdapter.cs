/*
 * Fills a list of rewards for the rewards fragment, one row per Reward with its name, its points
 * description and a booking button. Tapping the button asks for confirmation; the confirm callback
 * dismisses the parent fragment and starts the booking job for that reward's ID. Items is held by
 * reference and read on each GetView, so a caller can swap the list and then notify the adapter.
 */
using System;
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
    public class CustomerRewardsAdapter : BaseAdapter<Reward>
    {
        /// <summary>
        /// May be null: Count then reports zero, so the ListView asks for no rows.
        /// </summary>
        public List<Reward> Items;
        FragmentRewards parentFragment;

        public CustomerRewardsAdapter(FragmentRewards parentFragment, List<Reward> items)
        {
            this.parentFragment = parentFragment;
            this.Items = items;
        }

        /// <summary>
        /// The position itself is the ID, so IDs change whenever the list changes.
        /// </summary>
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
            // A fresh row is inflated on every call and convertView is not reused, so each row
            // gets exactly one Click handler, bound to its own reward.
            var customerRewardsAdapterRow = (RelativeLayout)parentFragment.Activity.LayoutInflater.Inflate(Resource.Layout.CustomerRewardsAdapterRow, null);

            Reward rew = this.Items[position];

            customerRewardsAdapterRow.FindViewById<TextView>(Resource.Id.tvListViewItem).Text = rew.Name;
            customerRewardsAdapterRow.FindViewById<TextView>(Resource.Id.tvRewardPoints).Text = "Punti: " + rew.GetPointsDescription();
            Button btBook = customerRewardsAdapterRow.FindViewById<Button>(Resource.Id.btAction);

            btBook.Text = "Prenota";

            string bookMsg = "Confermi la prenotazione del premio?";
            // The handler closes over rew, so the booking targets the reward that was at this
            // position when the row was drawn.
            btBook.Click += delegate (object sender, EventArgs e) 
            {
                VFCApp.UI.ConfirmMessage(bookMsg, () =>
                {
                    // The fragment is dismissed first, inside the confirm callback, and only then
                    // is the booking job started.
                    parentFragment.Dismiss();
                    VFCApp.Jobs.DoRetire_Book_Reward(rew.RewardID, false, true);
                });
            };

            return customerRewardsAdapterRow;
        }
    }
}
