/*
 * Provides the customer user interface on Android: it shows AlertDialogs, opens URLs and switches
 * activities through the FragmentActivity stored in context. That field must be set with
 * SetFragmentActivity before any other member is used, and each activity that hosts these dialogs
 * replaces it. The dialog methods post their work with RunOnUiThread, so they can be called from
 * background threads. Message text goes through Html.FromHtml, so any markup in it is interpreted.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using FidelityCardMobileLibrary.DataProvider;
using FidelityCardMobileLibrary.Models;
using FidelityCardMobileLibrary.UI;
using Newtonsoft.Json;
using Android.Util;
using Android.Text;
using Android.Support.V4.App;

namespace VirtualFidelityCard.PlatformSpecific {

    public class AndroidCustomerUserInterface : CustomerUserInterface {

        /// <summary>
        /// The current host activity; every dialog, string lookup and activity switch goes through
        /// it.
        /// </summary>
        public FragmentActivity context;

        /// <summary>
        /// Maps three message keys to localized resource strings; any other key returns the literal
        /// fallback text.
        /// </summary>
        public override string Translate(Msg msg) {
            switch (msg) {
                case Msg.NoInternetConnection:
                    return context.Resources.GetString(Resource.String.Connection_failed);
                case Msg.AccessInProgress:
                    return context.Resources.GetString(Resource.String.Access_in_progress);
                case Msg.PassworDoesntMatch:
                    return context.Resources.GetString(Resource.String.Passwords_do_not_match);
                default:
                    return "Key not found!";
            }
        }
        
        // Apis
       
        public void CallReLogin() {
            // Pressing OK sends the user back to the login screen, which also finishes the current
            // activity.
            context.RunOnUiThread(() => {
                new AlertDialog.Builder(context)
                .SetMessage(context.Resources.GetString(Resource.String.Please_re_login)).SetPositiveButton("OK", (c, e) => {
                    GoBackToLoginScreen();
                }).Show();
            });
        }

        // Common

        public void SetFragmentActivity(FragmentActivity frag) {
            context = frag;
        }

        /// <summary>
        /// Shows the message.
        /// </summary>
        /// <param name="msg">Message.</param>
        public override void ShowMessage(string msg, Action onClose = null) {
            // Null or empty text shows nothing, and onClose is not called in that case; onClose
            // itself is optional and checked for null.
            if (msg != null && msg != "") {
                context.RunOnUiThread(() => {
                    new AlertDialog.Builder(context).SetMessage(Html.FromHtml(msg)).SetPositiveButton("OK", (c, e) => {
                        if (onClose != null) onClose();
                    }).Show();
                });
            }
        }

        /// <summary>
        /// Shows the notification.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="msg">Message.</param>
        /// <param name="actionOnClose">Action on close.</param>
        public override void ShowNotification(string title, string msg, Action actionOnClose) {
            // Both the title and the message are required; actionOnClose is invoked on OK with no
            // null check.
            if (msg != null && title != null) {
                context.RunOnUiThread(() => {
                    new AlertDialog.Builder(context).SetMessage(Html.FromHtml(msg)).SetTitle(Html.FromHtml(title)).SetPositiveButton("OK", (c, e) => {
                        actionOnClose();
                    }).Show();
                });
            }
        }

        /// <summary>
        /// Navigates the specified URL.
        /// </summary>
        /// <param name="url">URL.</param>
        public override void Navigate(string url) {
            if (!string.IsNullOrEmpty(url)) {
                context.RunOnUiThread(() => {
                    // Opens the URL with an ACTION_VIEW intent, so the system chooses the browser
                    // or app that handles it.
                    Intent browserIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
                    context.StartActivity(browserIntent);
                });
            }
        }

        /// <summary>
        /// Shows the web page in app.
        /// </summary>
        /// <param name="url">URL.</param>
        public override void ShowWebPageInApp(string url) {
            if (!string.IsNullOrEmpty(url)) {
                // No in-app page view exists here; the URL goes to the external handler through
                // Navigate.
                Navigate(url);
            }
        }

        /// <summary>
        /// Confirms the message.
        /// </summary>
        /// <param name="msg">Message.</param>
        /// <param name="actionOnConfirm">Action on confirm.</param>
        public override void ConfirmMessage(string msg, Action actionOnConfirm) {
            if (msg != null && msg != "") {
                context.RunOnUiThread(() => {
                    // The cancel button closes the dialog without running any action.
                    new AlertDialog.Builder(context).SetMessage(Html.FromHtml(msg)).SetPositiveButton(context.Resources.GetString(Resource.String.Accept), (c, e) => {
                        actionOnConfirm();
                    }).SetNegativeButton(context.Resources.GetString(Resource.String.Cancel), (c, e) => { }).Show();
                });
            }
        }

        /// <summary>
        /// Asks a yes/no question.
        /// </summary>
        /// <param name="msg">Message.</param>
        /// <param name="actionOnYes">Action on yes.</param>
        public override void YesNoMessage(string msg, Action actionOnYes) {
            if (msg != null && msg != "") {
                context.RunOnUiThread(() => {
                    new AlertDialog.Builder(context).SetMessage(Html.FromHtml(msg)).SetPositiveButton(context.Resources.GetString(Resource.String.Yes), (c, e) => {
                        actionOnYes();
                    }).SetNegativeButton(context.Resources.GetString(Resource.String.No), (c, e) => { }).Show();
                });
            }
        }

        /// <summary>
        /// Asks the user to choose one of two options.
        /// </summary>
        /// <param name="msg">Message.</param>
        /// <param name="option1">Text of the first option.</param>
        /// <param name="option2">Text of the second option.</param>
        /// <param name="actionOn1">Action on the first option.</param>
        /// <param name="actionOn2">Action on the second option.</param>
        public override void TwoChanceConfirmMessage(string msg, string option1, string option2, Action actionOn1, Action actionOn2) {
            // Option 1 is the positive button and option 2 the neutral one. There is no negative
            // button, so dismissing the dialog any other way runs neither action.
            if (msg != null && msg != "") {
                context.RunOnUiThread(() => {
                    new AlertDialog.Builder(context).SetMessage(Html.FromHtml(msg)).SetPositiveButton(option1, (c, e) => {
                        actionOn1();
                    }).SetNeutralButton(option2, (c, e) => {
                        actionOn2();
                    }).Show();
                });
            }
        }
                
        /// <summary>
        /// The result is ignored; any unauthorized call leads to the re-login prompt.
        /// </summary>
        public override void UnauthorizedApiCall<T>(T result) {
            CallReLogin();
        }

        public override void StartCustomerActivity(CustomerLoginResult result) {
            // The login result is stored before the intent starts, because screens such as
            // FragmentEditCustomer read the customer from VFCApp.FCData.
            VFCApp.FCData.CustomerLoginResult = result;
            Intent intent = new Intent(context, typeof(CustomerFragmentActivity));
            // SingleTop reuses an instance already at the top of the stack instead of creating
            // another. The calling activity is then finished, so Back does not return to it.
            intent.SetFlags(ActivityFlags.SingleTop);
            context.StartActivity(intent);
            context.Finish();
        }

        public override void GoBackToLoginScreen() {
            Intent intent = new Intent(context, typeof(LoginActivity));
            // The extra is passed as the string "false", not as a boolean.
            intent.PutExtra("firsttime", "false");
            context.StartActivity(intent);
            context.Finish();
        }

        public override void UpdateBalance() {
            // Acts only when the host is the customer activity. The empty catch swallows
            // exceptions thrown while posting the update. RunOnUiThread runs the action at once
            // when already on the UI thread, and in that case the action's exceptions are
            // swallowed too.
            if (context is CustomerFragmentActivity)
                try {
                    context.RunOnUiThread(() => {
                        (context as CustomerFragmentActivity).UpdateBalance();
                    });
                } catch { }
        }

        public override void ShowCustomerSheet() {
            if (context is CustomerFragmentActivity) {
                try {
                    context.RunOnUiThread(() => {
                        var tranz = context.SupportFragmentManager.BeginTransaction();
                        FragmentEditCustomer myDialogFragment = new FragmentEditCustomer();
                        // NoFrame combined with the full-screen style makes the edit form cover
                        // the whole screen.
                        myDialogFragment.SetStyle((int)DialogFragmentStyle.NoFrame, Resource.Style.Dialog_FullScreen);
                        myDialogFragment.Show(tranz, "dialog_fragment_edit_customer");
                    });
                } catch { }
            }
        }
    }
}
