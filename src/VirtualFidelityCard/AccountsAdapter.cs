/*
 * Binds the stored customer accounts to a list, one row per entry in
 * VFCApp.AccountManager.Accounts. Each row shows the administrator description and code, plus a
 * select button and a delete button whose Tag holds the row position. Select dismisses the owning
 * dialog fragment, makes that account current and opens the customer screen. Delete removes the
 * account and redraws the list.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using FidelityCardMobileLibrary.Models;

namespace VirtualFidelityCard {
    public class AccountsAdapter : BaseAdapter<CustomerAccountData> {

        FragmentSelectAccount parentFragment;

        /// <summary>
        /// The fragment is kept so the adapter can reach its Activity's inflater and dismiss it
        /// once an account is chosen.
        /// </summary>
        public AccountsAdapter(FragmentSelectAccount parentFragment) : base() {
            this.parentFragment = parentFragment;
        }

        #region implemented abstract members of BaseAdapter

        /// <summary>
        /// Ids are the positions themselves, so they shift after a delete.
        /// </summary>
        public override long GetItemId(int position) {
            return position;
        }

        public override CustomerAccountData this[int position] {
            get { return VFCApp.AccountManager.Accounts[position]; }
        }

        public override int Count {
            get { return VFCApp.AccountManager.Accounts.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent) {

            // A new row is inflated on every call and convertView is not reused, so the click
            // handlers below are attached once to each fresh row.
            var row = parentFragment.Activity.LayoutInflater.Inflate(Resource.Layout.today_account_row, null) as LinearLayout;

            var acc = VFCApp.AccountManager.Accounts[position];
            var adminDesc = row.FindViewById<TextView>(Resource.Id.tvAdminDescription);
            adminDesc.Text = acc.LoginResult.BADescription;

            var adminCode = row.FindViewById<TextView>(Resource.Id.tvAdminCode);
            // Only a positive administrator ID is shown; zero or a negative value leaves the label
            // empty.
            if (acc.BussinessAdministratorID > 0) {
                adminCode.Text = "Codice: " + acc.BussinessAdministratorID.ToString();
            } else {
                adminCode.Text = "";
            }

            var btSelect = row.FindViewById<Button>(Resource.Id.btSelectAccount);
            var btDelete = row.FindViewById<ImageButton>(Resource.Id.btDeleteAccount);

            btSelect.Tag = position;
            btDelete.Tag = position;

            btSelect.Click += (sender, e) => {
                parentFragment.Dismiss();
                VFCApp.AccountManager.SetCurrentAccount((int)(sender as Button).Tag);
                VFCApp.UI.StartCustomerActivity(VFCApp.AccountManager.GetCurrentAccount().LoginResult);
            };

            btDelete.Click += (sender, e) => {
                VFCApp.AccountManager.DeleteCustomerAccount((int)(sender as ImageButton).Tag);
                this.NotifyDataSetChanged();
            };

            return row;
        }
        #endregion
    }
}
