/*
 * A dialog for changing the customer's password. The save button passes the old, new and
 * confirmation texts to the password-change job; the callback handed to that job shows the
 * confirmation message and closes the dialog. The texts are not checked here, and cancel only
 * closes the dialog.
 */
using System;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Util;
using Android.Widget;

using FidelityCardMobileLibrary.Models;

namespace VirtualFidelityCard
{
    public class FragmentChangePassword : MyDialogFragment
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            var v = inflater.Inflate(Resource.Layout.FragmentChangePassword, container, false);

            EditText txtOldPassword = v.FindViewById<EditText>(Resource.Id.txtOldPassword);
            EditText txtNewPassword = v.FindViewById<EditText>(Resource.Id.txtNewPassword);
            EditText txtConfPassword = v.FindViewById<EditText>(Resource.Id.txtConfPassword);

            v.FindViewById<Button>(Resource.Id.btSave).Click += (sender, e) =>
            {
                // The texts are read when save is tapped, not when the view is built, so the
                // current input is what gets sent.
                VFCApp.Jobs.DoCustomerChangePassword(txtOldPassword.Text, txtNewPassword.Text, txtConfPassword.Text, () =>
                {
                    VFCApp.UI.ShowMessage(Resources.GetString(Resource.String.PasswordChanged), null);
                    Dismiss();
                });
            };

            v.FindViewById<Button>(Resource.Id.btCancel).Click += (sender, e) =>
            {
                Dismiss();
            };

            // The title is set through Dialog, so this fragment expects to be shown as a dialog.
            Dialog.SetTitle(Resources.GetString(Resource.String.ChangePassword));
            return v;
        }
    }
}
