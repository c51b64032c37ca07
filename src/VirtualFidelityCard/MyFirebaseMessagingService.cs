/*
 * Receives Firebase Cloud Messaging data messages and shows each one to the user, either as a
 * system notification when the app isn't in the foreground or by opening ShowNotificationActivity
 * directly, with every data entry copied into the intent's extras. When the token changes, it
 * stores and saves the token through VFCApp.AccountManager. It then registers the token with an
 * Azure Notification Hub, tagging the registration with IDs from the current customer login when
 * one exists. That registration runs on a thread-pool task and isn't awaited by OnNewToken.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Firebase.Iid;
using Firebase.Messaging;
using VirtualFidelityCard;
using Android.Util;

namespace VirtualFidelityCard
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        private const string TAG = "VFC";

        // Reads this process's own memory state, so any importance other than Foreground counts as
        // background, including states where the app is visible but not in front.
        private bool isApplicationInTheBackground()
        {
            var runningAppProcessInfo = new ActivityManager.RunningAppProcessInfo();
            ActivityManager.GetMyMemoryState(runningAppProcessInfo);
            return runningAppProcessInfo.Importance != Importance.Foreground;
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            Log.Debug(TAG, "From: " + message.From);

            // Only the data payload is read; a message lacking either "body" or "title" is logged
            // by sender and otherwise dropped without any notification.
            message.Data.TryGetValue("body", out var messageBody);
            message.Data.TryGetValue("title", out var title);

            if (messageBody != null && title != null) { 
                Log.Debug(TAG, "Notification Message Body: " + messageBody);
                SendNotification(messageBody, title, message.Data);
            }
        }

        void SendNotification(string messageBody, string title, IDictionary<string, string> data)
        {
            var intent = new Intent(this, typeof(ShowNotificationActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            // Every data entry becomes an extra, and the "title" and "body" set afterward
            // overwrite the same keys with the same values taken from the data.
            foreach (var key in data.Keys)
            {
                intent.PutExtra(key, data[key]);
            }
            intent.PutExtra("title", title);
            intent.PutExtra("body", messageBody);
         
                if (isApplicationInTheBackground())
                {
                    // The notification ID doubles as the request code, so each new notification
                    // replaces the previous notification, and UpdateCurrent puts its extras in the
                    // previous pending intent.
                    var pendingIntent = PendingIntent.GetActivity(this, ShowNotificationActivity.NOTIFICATION_ID, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent);

                    var notificationBuilder = new NotificationCompat.Builder(this, ShowNotificationActivity.CHANNEL_ID)
                        .SetSmallIcon(Resource.Drawable.logo)
                        .SetContentTitle(title)
                        .SetContentText(messageBody)
                        .SetAutoCancel(true)
                        .SetContentIntent(pendingIntent);

                    var notificationManager = NotificationManagerCompat.From(this);
                    notificationManager.Notify(ShowNotificationActivity.NOTIFICATION_ID, notificationBuilder.Build());
                    return;
                }
                // A Service has no activity task of its own, so NewTask is required to start an
                // activity from here, and the ClearTop flag set earlier reuses an existing
                // ShowNotificationActivity instance instead of stacking another.
                intent.AddFlags(ActivityFlags.NewTask);
                StartActivity(intent);

        }

        /// <summary>
        /// Processes the token when the App Registration servie connects to FCM.
        /// </summary>
        /// <param name="token"></param>
        public override void OnNewToken(string token)
        {
            // The token is persisted before hub registration is attempted, so it survives even
            // when registration fails.
            VFCApp.AccountManager.PushRegistrationToken = token;
            VFCApp.AccountManager.SaveCommonData();
            Log.Debug(TAG, "FCM token: " + token);
            SendRegistrationToServer(VFCApp.AccountManager.PushRegistrationToken, this);
        }

        // async void: the method returns before registration finishes, and a failed registration
        // is logged here, since no caller could observe it.
        public static async void SendRegistrationToServer(string token, Context context)
        {
            WindowsAzure.Messaging.NotificationHub notificationHub = new WindowsAzure.Messaging.NotificationHub(Constants.NotificationHubName, Constants.ListenConnectionString, context);
            List<string> regTags = new List<string>();
            // Without a login result, regTags stays empty and the device registers with no tags at
            // all, not even "tg:android".
            if (VFCApp.FCData.CustomerLoginResult != null)
            {
                regTags.Add("cu_id:" + VFCApp.FCData.CustomerLoginResult.Customer.CustomerID.ToString());
                regTags.Add("gr_id:" + VFCApp.FCData.CustomerLoginResult.Customer.CustomersGroupID.ToString());
                regTags.Add("re_id:" + VFCApp.FCData.CustomerLoginResult.BAResellerID.ToString());
                regTags.Add("ba_id:" + VFCApp.FCData.CustomerLoginResult.Customer.BussinesAdministratorID.ToString());
                regTags.Add("co_id:" + VFCApp.FCData.CustomerLoginResult.Customer.CompanyOwnerID.ToString());
                regTags.Add("tg:android");
            }
            try
            {
                // Register blocks, so it runs on a thread-pool task; an exception thrown inside it
                // is rethrown at the await and reaches the catch below.
                await System.Threading.Tasks.Task.Run(() =>
                {
                    var regID = notificationHub.Register(token, regTags.ToArray()).RegistrationId;
                    Log.Debug(TAG, "Successful update registration of ID " + regID);
                });
            }
            catch (Exception e)
            {
                Log.Debug(TAG, "Registration failed: " + e.Message);
            }
        }
    }
}
