/*
 * Android side of the API runner: it shows a progress dialog and delivers callbacks on the UI
 * thread. SetFragmentActivity must be called before ShowProgress, CancelProgress or CallCallBack,
 * because all three use the dialog and activity it sets. Calling it again replaces both.
 */
using System;
using Android.App;
using Android.Content;
using FidelityCardMobileLibrary;
using Android.OS;
using FidelityCardMobileLibrary.API;
using FidelityCardMobileLibrary.UI;

namespace VirtualFidelityCard.PlatformSpecific {
    public class AndroidAPIRunner: APIRunner{
        ProgressDialog progress;
        Android.Support.V4.App.FragmentActivity fa;

        public AndroidAPIRunner() {
        }

        public AndroidAPIRunner(BaseUserInterface ui) {
            this.ui =  ui;
        }

        public void SetFragmentActivity(Android.Support.V4.App.FragmentActivity fa) {
            // The old dialog belongs to the previous activity, so it is cancelled before a new one
            // is built for the new activity.
            if (progress != null) {
                progress.Cancel();
            }

            progress = new ProgressDialog(fa);

            this.fa = fa;
        }

        public override void CancelProgress() {
            progress.Cancel();
        }

        //-----------------------------------------------------------------------
        // ShowProgress
        //-----------------------------------------------------------------------
        public override void ShowProgress(String title = "") {
            // An empty title, which is the default, falls back to the localized in-progress
            // string.
            if (title == "") {
                title = fa.Resources.GetString(Resource.String.progress_in_progress);
            }

            progress.SetMessage(title);
            progress.Show();
        }

        //-----------------------------------------------------------------------
        // CallCallBack
        //-----------------------------------------------------------------------
        public override void CallCallBack<T>(Action<T> callback, T result) {
            fa.RunOnUiThread(() => {
                callback(result);
            });
        }
    }
}
