// Stands in for Android's Android.App (Mono.Android): application, activities with their lifecycle,
// dialogs stacked over the activity, notifications and the manifest attributes the device reads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public string Theme { get; set; }
		public string Icon { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; } = ScreenOrientation.Unspecified;
		public SoftInput WindowSoftInputMode { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { }
		public string[] Categories { get; set; }
		public string DataScheme { get; set; }
	}

	public enum Result { Canceled = 0, FirstUser = 1, Ok = -1 }

	public class Application : ContextWrapper
	{
		public Application() { D.Application = this; }
		public Application(IntPtr javaReference, JniHandleOwnership transfer) : this() { }
		public static Context Context => Droid.Current?.Application;
		public virtual void OnCreate() { }
	}

	public class Service : ContextWrapper
	{
		public virtual void OnCreate() { }
		public virtual void OnDestroy() { }
	}

	public class Activity : ContextWrapper
	{
		internal int St;
		internal bool WasStopped, Destroyed;
		internal View Content;
		internal readonly List<Dialog> Dialogs = new List<Dialog>();
		internal Menu Menu;

		public Intent Intent { get; set; }
		public bool IsFinishing { get; private set; }
		public LayoutInflater LayoutInflater => new LayoutInflater(this);
		public MenuInflater MenuInflater => new MenuInflater(this);
		public IWindowManager WindowManager => new Wm(GetType().GetCustomAttribute<ActivityAttribute>()?.ScreenOrientation == ScreenOrientation.Landscape);
		public View CurrentFocus => D.Focused != null && Windows().Contains(D.Focused.Root) ? D.Focused : null;

		string called;
		protected virtual void OnCreate(Bundle savedInstanceState) { called = "onCreate"; }
		protected virtual void OnStart() { called = "onStart"; }
		protected virtual void OnRestart() { called = "onRestart"; }
		protected virtual void OnResume() { called = "onResume"; }
		protected virtual void OnPause() { called = "onPause"; }
		protected virtual void OnStop() { called = "onStop"; }
		protected virtual void OnDestroy() { called = "onDestroy"; }
		protected virtual void OnNewIntent(Intent intent) { }
		protected virtual void OnSaveInstanceState(Bundle outState) { }
		protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
		public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
		public virtual void OnBackPressed() => Finish();

		public void SetContentView(int layoutResID) => Content = LayoutInflater.Inflate(layoutResID, null);
		public void SetContentView(View view) => Content = view;
		public View FindViewById(int id) => Content?.FindViewById(id);
		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
		/// <summary>
		/// Always true in this stub, even after SetContentView; Android throws when a window
		/// feature is requested after content has been added.
		/// </summary>
		public bool RequestWindowFeature(WindowFeatures featureId) => true;
		public void Finish() { IsFinishing = true; D.Post(() => D.Finish(this)); }
		public void RunOnUiThread(Action action) { if (D.OnUi) action(); else D.Post(action); }

		internal IEnumerable<View> Windows() => new[] { Content }.Concat(Dialogs.Select(d => d.Root)).Where(v => v != null);

		// As Android does, a lifecycle method that does not call through to its base fails.
		void Super(Action on, string name)
		{
			called = null;
			on();
			if (called != name) throw new Android.Util.SuperNotCalledException("Activity " + GetType().Name + " did not call through to super." + name + "()");
		}

		/// <summary>
		/// OnCreate always gets a null bundle here, so saved state is never restored, unlike
		/// Android when it recreates an activity.
		/// </summary>
		internal void Create() { St = 1; Super(() => OnCreate(null), "onCreate"); Frags(1); }
		internal void Start(bool restart) { if (restart) Super(OnRestart, "onRestart"); Frags(2); Super(OnStart, "onStart"); St = 2; }
		internal void Resume()
		{
			Super(OnResume, "onResume"); St = 3; D.Resumed = this; Resumed();
			if (Menu == null) { Menu = new Menu(); OnCreateOptionsMenu(Menu); }
		}
		internal void Pause() { Frags(2); Super(OnPause, "onPause"); St = 2; if (D.Resumed == this) D.Resumed = null; }
		internal void Stop() { Frags(1); Super(OnStop, "onStop"); St = 1; WasStopped = true; }
		internal void Destroy()
		{
			if (St == 3) Pause();
			if (St == 2) Stop();
			Frags(0); Super(OnDestroy, "onDestroy"); St = 0; Destroyed = true; Dialogs.Clear();
		}
		internal void NewIntent(Intent intent) => OnNewIntent(intent);
		internal virtual void Frags(int state) { }
		internal virtual void Resumed() { }
	}

	public class Dialog : Java.Lang.Object
	{
		internal readonly Activity Owner;
		internal string Title;
		internal View Root;
		internal Action Dismissed;
		Window window;

		public Dialog(Context context) { Owner = context as Activity; }
		public Window Window => window ??= new Window();
		public bool IsShowing => Owner != null && Owner.Dialogs.Contains(this);
		public void SetTitle(string title) => Title = title;
		public void SetContentView(View view) => Root = view;

		public void Show()
		{
			// A dialog made from a context that is not an Activity silently never shows in this
			// stub; Android throws a BadTokenException for such a window.
			if (Owner == null || IsShowing) return;
			// This stub throws InvalidOperationException where Android throws
			// WindowManager.BadTokenException.
			if (Owner.Destroyed) throw new InvalidOperationException("BadTokenException: Unable to add window -- is your activity running?");
			Owner.Dialogs.Add(this);
		}

		public void Dismiss() { if (Owner != null && Owner.Dialogs.Remove(this)) Dismissed?.Invoke(); }
		public void Cancel() => Dismiss();
		internal void Hide() => Owner?.Dialogs.Remove(this);
	}

	public class AlertDialog : Dialog
	{
		internal string Message;
		internal readonly List<(int Which, string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons = new List<(int, string, EventHandler<DialogClickEventArgs>)>();

		internal AlertDialog(Context context) : base(context) { }

		internal void Press(int which)
		{
			var b = Buttons.First(x => x.Which == which);
			b.Handler?.Invoke(this, new DialogClickEventArgs(which));
			Dismiss();
		}

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog d;
			public Builder(Context context) { d = new AlertDialog(context); }
			public Builder SetTitle(Java.Lang.ICharSequence title) { d.Title = title?.ToString(); return this; }
			public Builder SetMessage(string message) { d.Message = message; return this; }
			public Builder SetMessage(Java.Lang.ICharSequence message) { d.Message = message?.ToString(); return this; }
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(-1, text, handler);
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(-2, text, handler);
			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(-3, text, handler);
			Builder AddButton(int which, string text, EventHandler<DialogClickEventArgs> h)
			{
				d.Buttons.RemoveAll(x => x.Which == which);
				d.Buttons.Add((which, text, h));
				d.Buttons.Sort((a, b) => b.Which.CompareTo(a.Which));
				return this;
			}
			public AlertDialog Show() { d.Show(); return d; }
		}
	}

	public class ProgressDialog : AlertDialog
	{
		public ProgressDialog(Context context) : base(context) { }
		public void SetMessage(string message) => Message = message;
	}

	public enum DialogFragmentStyle { Normal = 0, NoTitle = 1, NoFrame = 2, NoInput = 3 }

	public class Notification : Java.Lang.Object
	{
		internal string Title, Text, Channel;
		internal PendingIntent Intent;
		internal bool AutoCancel;
		internal int Id;

		internal static void Post(Droid d, int id, Notification n)
		{
			lock (d.Channels)
				if (!d.Channels.Contains(n.Channel)) { d.Record("notification dropped: no channel " + n.Channel); return; }
			n.Id = id;
			lock (d.Notifications) { d.Notifications.RemoveAll(x => x.Id == id); d.Notifications.Add(n); }
			d.Record("notification: " + n.Title + " / " + n.Text);
		}
	}

	public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

	public class NotificationChannel : Java.Lang.Object
	{
		/// <summary>
		/// Name and importance are dropped by this stub; Android keeps them and shows the name in
		/// the app's notification settings.
		/// </summary>
		public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; }
		public string Id { get; }
		public string Description { get; set; }
	}

	public class NotificationManager : Java.Lang.Object
	{
		readonly Droid d;
		internal NotificationManager(Droid d) { this.d = d; }
		public void CreateNotificationChannel(NotificationChannel channel) { lock (d.Channels) d.Channels.Add(channel.Id); }
	}

	[Flags]
	public enum PendingIntentFlags { UpdateCurrent = 0x8000000, CancelCurrent = 0x10000000, NoCreate = 0x20000000, OneShot = 0x40000000 }

	// As Android keeps them: one per request code and intent (extras aside), reused with its first extras
	// unless UpdateCurrent or CancelCurrent is given; a OneShot one is cancelled once sent.
	public class PendingIntent : Java.Lang.Object
	{
		internal Intent Intent;
		bool oneShot;
		string key;

		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			var d = context.D;
			// The key leaves out categories, type and package, which Android's intent matching
			// also compares.
			string key = requestCode + " " + intent.Component?.FullName + " " + intent.Action + " " + intent.Data;
			lock (d.Pending)
			{
				// NoCreate is ignored: a new pending intent is made, where Android returns null
				// when none exists.
				if (!d.Pending.TryGetValue(key, out var p) || (flags & PendingIntentFlags.CancelCurrent) != 0)
					d.Pending[key] = p = new PendingIntent { Intent = intent, oneShot = (flags & PendingIntentFlags.OneShot) != 0, key = key };
				else if ((flags & PendingIntentFlags.UpdateCurrent) != 0) p.Intent = intent;
				return p;
			}
		}

		internal Intent Send(Droid d)
		{
			if (oneShot) lock (d.Pending) if (d.Pending.TryGetValue(key, out var p) && p == this) d.Pending.Remove(key);
			return Intent;
		}
	}

	public enum Importance { Foreground = 100, Background = 400 }

	public class ActivityManager : Java.Lang.Object
	{
		public static void GetMyMemoryState(RunningAppProcessInfo outState) =>
			outState.Importance = Droid.Current?.Resumed != null ? Importance.Foreground : Importance.Background;

		public class RunningAppProcessInfo : Java.Lang.Object { public Importance Importance { get; set; } }
	}
}
