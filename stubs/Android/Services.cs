// Stands in for the Firebase (Firebase.Iid, Firebase.Messaging), Google Play services (Android.Gms.Common)
// and Azure notification hub (WindowsAzure.Messaging) bindings: tokens and messages come from the device's
// commands, and a hub registration is only recorded (it fails without a network, as the hub's call does).
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Runtime;

namespace Firebase.Iid
{
	public class FirebaseInstanceId : Java.Lang.Object
	{
		public static FirebaseInstanceId Instance => new FirebaseInstanceId();
		public string Token => Droid.Current?.Token;
	}

	public class FirebaseInstanceIdService : Android.App.Service { public virtual void OnTokenRefresh() { } }
}

namespace Firebase.Messaging
{
	public class RemoteMessage : Java.Lang.Object
	{
		internal RemoteMessage(string from, IDictionary<string, string> data) { From = from; Data = data; }
		public string From { get; }
		public IDictionary<string, string> Data { get; }
	}

	public class FirebaseMessagingService : Android.App.Service
	{
		public virtual void OnMessageReceived(RemoteMessage message) { }
		public virtual void OnNewToken(string token) { }
	}
}

namespace Android.Gms.Common
{
	public class ConnectionResult : Java.Lang.Object { public const int Success = 0; }

	public class GoogleApiAvailability : Java.Lang.Object
	{
		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
		/// <summary>
		/// Always reports Success whatever the context; the real check returns an error code when
		/// Play services are missing, disabled or out of date.
		/// </summary>
		public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
	}
}

namespace WindowsAzure.Messaging
{
	public class Registration : Java.Lang.Object { public string RegistrationId { get; internal set; } }

	public class NotificationHub : Java.Lang.Object
	{
		readonly string name;
		readonly Droid d;
		public NotificationHub(string notificationHubPath, string connectionString, Context context) { name = notificationHubPath; d = context?.D ?? Droid.Current; }

		public Registration Register(string pnsHandle, params string[] tags)
		{
			if (!d.Network) throw new System.Net.Http.HttpRequestException("Unable to resolve host: the notification hub needs a network");
			int n = Interlocked.Increment(ref d.Registrations);
			d.Record("hub: " + name + " " + (string.IsNullOrEmpty(pnsHandle) ? "(no token)" : pnsHandle) + " " + (tags.Length == 0 ? "(no tags)" : string.Join(",", tags)));
			return new Registration { RegistrationId = "reg-" + n };
		}
	}
}
