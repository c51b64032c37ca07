/*
 * Android service that receives Firebase instance ID refresh events. On each refresh it reads the
 * new token, logs it, stores it in the shared account manager and persists the common preferences.
 * It then hands the token to the messaging service for server registration.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Util;

using Firebase.Iid;
using VirtualFidelityCard;
using WindowsAzure.Messaging;
using VirtualFidelityCard.PlatformSpecific;

namespace FCMClient {
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseIIDService : FirebaseInstanceIdService {
        const string TAG = "MyFirebaseIIDService";

        public override void OnTokenRefresh() {
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            Log.Debug(TAG, "Refreshed token: " + refreshedToken);
            SendRegistrationToServer(refreshedToken);
        }

        void SendRegistrationToServer(string token) {
            VFCApp.AccountManager.PushRegistrationToken = token;
            VFCApp.AccountManager.SaveCommonData();
            MyFirebaseMessagingService.SendRegistrationToServer(token, this);
        }
    }
}
