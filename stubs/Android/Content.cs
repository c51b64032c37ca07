// Stands in for Android's Android.Content, Android.OS, Android.Util, Android.Text, Android.Net and
// Android.Locations (Mono.Android): contexts, intents, preferences and the system services the app asks for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Android.Runtime;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string InputMethodService = "input_method", WifiService = "wifi", ConnectivityService = "connectivity",
			NotificationService = "notification", LocationService = "location", ActivityService = "activity";
		internal readonly Droid D = Droid.Current;

		public virtual Res.Resources Resources => new Res.Resources(D);
		public virtual PM.PackageManager PackageManager => new PM.PackageManager(D);
		public virtual string PackageName => (string)D.Res.Manifest().Attribute("package");
		public virtual Java.IO.File FilesDir { get { var p = Path.Combine(D.Folder, "files"); Directory.CreateDirectory(p); return new Java.IO.File(p); } }
		public string GetString(int resId) => Resources.GetString(resId);

		public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
		{
			var dir = Directory.CreateDirectory(Path.Combine(D.Folder, "shared_prefs")).FullName;
			lock (D.Prefs) return D.Prefs.TryGetValue(name, out var p) ? p : D.Prefs[name] = new Prefs(Path.Combine(dir, name + ".xml"));
		}

		public virtual Java.Lang.Object GetSystemService(string name) => name switch
		{
			InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
			WifiService => new Android.Net.Wifi.WifiManager(D),
			ConnectivityService => new Android.Net.ConnectivityManager(D),
			NotificationService => new Android.App.NotificationManager(D),
			LocationService => new Android.Locations.LocationManager(D),
			ActivityService => new Android.App.ActivityManager(),
			_ => null
		};

		public virtual void StartActivity(Intent intent)
		{
			if (!(this is Android.App.Activity) && (intent.Flags & ActivityFlags.NewTask) == 0)
				throw new InvalidOperationException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
			D.Post(() => D.Launch(intent));
		}

		public void StartActivity(Type type) => StartActivity(new Intent(this, type));
	}

	public class ContextWrapper : Context { }

	public enum FileCreationMode { Private = 0 }

	[Flags]
	public enum ActivityFlags { ClearTop = 0x4000000, SingleTop = 0x20000000, NewTask = 0x10000000 }

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW", ActionMain = "android.intent.action.MAIN",
			CategoryDefault = "android.intent.category.DEFAULT", CategoryBrowsable = "android.intent.category.BROWSABLE";
		readonly Android.OS.Bundle extras = new Android.OS.Bundle();
		internal Type Component;

		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public Intent(Context packageContext, Type type) { Component = type; }

		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public string Scheme => Data?.Scheme;
		public ActivityFlags Flags { get; set; }
		public Android.OS.Bundle Extras => extras.KeySet().Count == 0 ? null : extras;

		public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
		public Intent PutExtra(string name, string value) { extras.PutString(name, value); return this; }
		public string GetStringExtra(string name) => extras.GetString(name);
		public override string ToString() => "Intent { " + (Component?.Name ?? Action) + (Data != null ? " " + Data : "") + " }";
	}

	public interface ISharedPreferences
	{
		bool GetBoolean(string key, bool defValue);
		int GetInt(string key, int defValue);
		string GetString(string key, string defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor PutInt(string key, int value);
		ISharedPreferencesEditor PutString(string key, string value);
		bool Commit();
	}

	public class DialogClickEventArgs : EventArgs
	{
		/// <summary>
		/// The button number is dropped, so handlers here cannot read which button was pressed,
		/// unlike Xamarin's args, which expose Which.
		/// </summary>
		public DialogClickEventArgs(int which) { }
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

	public class PackageInfo : Java.Lang.Object
	{
		public int VersionCode { get; internal set; }
	}

	public class PackageManager : Java.Lang.Object
	{
		readonly Droid d;
		internal PackageManager(Droid d) { this.d = d; }
		public PackageInfo GetPackageInfo(string packageName, int flags)
		{
			var m = d.Res.Manifest();
			// Android throws PackageManager.NameNotFoundException here, not
			// InvalidOperationException.
			if ((string)m.Attribute("package") != packageName) throw new InvalidOperationException("NameNotFoundException: " + packageName);
			return new PackageInfo { VersionCode = (int?)m.Attribute(Android.Runtime.Res.A + "versionCode") ?? 0 };
		}
	}
}

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		readonly Droid d;
		internal Resources(Droid d) { this.d = d; }
		public string GetString(int id) => d.Res.GetString(id);
		public class NotFoundException : Exception { public NotFoundException(string message) : base(message) { } }
	}
}

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, string> map = new Dictionary<string, string>();
		public ICollection<string> KeySet() => map.Keys.ToList();
		public string GetString(string key) => map.TryGetValue(key, out var v) ? v : null;
		public void PutString(string key, string value) => map[key] = value;
	}

	public enum BuildVersionCodes { GingerbreadMr1 = 10, Honeycomb = 11, O = 26, P = 28 }

	public static class Build
	{
		/// <summary>
		/// Fixed at P, whatever device is imitated.
		/// </summary>
		public static class VERSION { public static BuildVersionCodes SdkInt => BuildVersionCodes.P; }
	}

	public class Handler : Java.Lang.Object
	{
		readonly Droid d = Droid.Current;
		/// <summary>
		/// Posts to the stub's single loop; Android's Handler posts to the Looper of the thread
		/// that created it.
		/// </summary>
		public bool Post(Action action) { d.Post(action); return true; }
		public bool PostDelayed(Action action, long delayMillis) { d.Post(action, delayMillis); return true; }
	}

	public interface IBinder { }
	internal sealed class Binder : Java.Lang.Object, IBinder { }
}

namespace Android.Util
{
	public class SuperNotCalledException : Exception { public SuperNotCalledException(string message) : base(message) { } }

	public static class Log
	{
		/// <summary>
		/// Returns 0; Android's Log methods return the number of bytes written.
		/// </summary>
		static int Write(string level, string tag, string msg) { Droid.Current?.AddLog(level + "/" + tag + ": " + msg); return 0; }
		public static int Debug(string tag, string msg) => Write("D", tag, msg);
		public static int Debug(string tag, string format, params object[] args) => Write("D", tag, string.Format(format, args));
	}
}

namespace Android.Text
{
	public interface ISpanned : Java.Lang.ICharSequence { }
	public interface IEditable : Java.Lang.ICharSequence { }

	internal sealed class Spanned : Java.Lang.Object, ISpanned
	{
		readonly string text;
		/// <summary>
		/// Plain text only: tags are stripped, br and closing p become single newlines, entities
		/// are decoded and the ends trimmed; Android keeps links and styles as spans and ends
		/// paragraphs with a blank line.
		/// </summary>
		internal Spanned(string html) { text = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html ?? "", @"<br\s*/?>|</p>", "\n", RegexOptions.IgnoreCase), "<[^>]*>", "")).Trim(); }
		public override string ToString() => text;
	}

	public static class Html { public static ISpanned FromHtml(string source) => new Spanned(source); }

	public class AfterTextChangedEventArgs : EventArgs
	{
		public AfterTextChangedEventArgs(IEditable editable) { }
	}
}

namespace Android.Text.Method
{
	public interface IMovementMethod { }
	public class LinkMovementMethod : Java.Lang.Object, IMovementMethod { public static IMovementMethod Instance { get; } = new LinkMovementMethod(); }
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string s;
		Uri(string s) { this.s = s; }
		public static Uri Parse(string uriString) => new Uri(uriString);
		public string Scheme => s.IndexOf(':') > 0 ? s.Substring(0, s.IndexOf(':')) : null;
		public override string ToString() => s;
	}

	public class NetworkInfo : Java.Lang.Object
	{
		public bool IsConnected { get; internal set; }
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		readonly Droid d;
		internal ConnectivityManager(Droid d) { this.d = d; }
		/// <summary>
		/// One entry reflecting the stub's network flag; Android returns one per network type.
		/// </summary>
		public NetworkInfo[] GetAllNetworkInfo() => new[] { new NetworkInfo { IsConnected = d.Network } };
	}
}

namespace Android.Net.Wifi
{
	public class WifiInfo : Java.Lang.Object { public string MacAddress { get; internal set; } }

	public class WifiManager : Java.Lang.Object
	{
		readonly Droid d;
		internal WifiManager(Droid d) { this.d = d; }
		/// <summary>
		/// Android 6 and later give apps a fixed placeholder here, not the device's address.
		/// </summary>
		public WifiInfo ConnectionInfo => new WifiInfo { MacAddress = d.Mac?.Replace('-', ':').ToLowerInvariant() };
	}
}

namespace Android.Locations
{
	public enum Accuracy { NoRequirement = 0, Fine = 1, Coarse = 2 }
	public enum Power { NoRequirement = 0, Low = 1 }
	public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }

	public class Criteria : Java.Lang.Object
	{
		public Accuracy Accuracy { get; set; }
		public Power PowerRequirement { get; set; }
	}

	public class Location : Java.Lang.Object
	{
		public Location(string provider) { }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	public interface ILocationListener
	{
		void OnLocationChanged(Location location);
		void OnProviderDisabled(string provider);
		void OnProviderEnabled(string provider);
		void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Android.OS.Bundle extras);
	}

	public class LocationManager : Java.Lang.Object
	{
		readonly Droid d;
		internal LocationManager(Droid d) { this.d = d; }
		/// <summary>
		/// Always "gps", whatever the criteria or whether it is enabled; Android may return another
		/// provider or null.
		/// </summary>
		public string GetBestProvider(Criteria criteria, bool enabledOnly) => "gps";
		/// <summary>
		/// minTime and minDistance are ignored, so updates are not throttled here as on Android.
		/// </summary>
		public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener) { lock (d.LocListeners) if (!d.LocListeners.Contains(listener)) d.LocListeners.Add(listener); }
		public void RemoveUpdates(ILocationListener listener) { lock (d.LocListeners) d.LocListeners.Remove(listener); }
		public Location GetLastKnownLocation(string provider) => d.LastLocation;
	}
}

namespace Android.Media { internal class ImportedOnly { } }
namespace Android.Provider { internal class ImportedOnly { } }
namespace Android.Animation { internal class ImportedOnly { } }
