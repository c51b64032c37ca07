// Stands in for the Android Support Library bindings (Android.Support.V4.App, Android.Support.V7.App):
// fragment activities, fragments and dialog fragments with their lifecycle, the action bar's tabs, NotificationCompat.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Support.V4.App;

namespace Android.Support.V4.App
{
	using AView = Android.Views.View;

	public class FragmentActivity : Android.App.Activity
	{
		FragmentManager fm;
		public FragmentManager SupportFragmentManager => fm ??= new FragmentManager(this);
		protected virtual void OnResumeFragments() => SupportFragmentManager.MoveTo(3);
		internal override void Frags(int state) { if (state > 0) SupportFragmentManager.Exec(); SupportFragmentManager.MoveTo(state); }
		internal override void Resumed() => OnResumeFragments();
	}

	public class Fragment : Java.Lang.Object
	{
		internal FragmentActivity Act;
		internal FragmentManager Fm;
		internal int St, ContainerId;
		internal bool Hidden;

		public FragmentActivity Activity => Act;
		public Context Context => Act;
		public Android.Content.Res.Resources Resources => (Act ?? throw new InvalidOperationException("Fragment " + GetType().Name + " not attached to a context.")).Resources;
		public AView View { get; internal set; }
		public string Tag { get; internal set; }
		public void StartActivity(Intent intent) => (Act ?? throw new InvalidOperationException("Fragment " + GetType().Name + " not attached to Activity")).StartActivity(intent);

		public virtual void OnCreate(Bundle savedInstanceState) { }
		public virtual AView OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
		public virtual void OnResume() { }
		public virtual void OnDestroyView() { }
	}

	public class DialogFragment : Fragment
	{
		public const int StyleNormal = 0;
		internal bool Dismissed;
		public Android.App.Dialog Dialog { get; private set; }
		internal bool ShowsDialog => ContainerId == 0;
		/// <summary>
		/// Both arguments are ignored; the real call sets the dialog's style and theme for when it
		/// is created.
		/// </summary>
		public void SetStyle(int style, int theme) { }

		public int Show(FragmentTransaction transaction, string tag) { Dismissed = false; return transaction.Add(this, tag).Commit(); }

		public virtual void Dismiss()
		{
			if (Dismissed) return;
			Dismissed = true;
			Dialog?.Dismiss();
			Fm?.BeginTransaction().Remove(this).Commit();
		}

		internal void MakeDialog() { Dialog = new Android.App.Dialog(Act); Dialog.Dismissed = () => { if (!Dismissed) Dismiss(); }; }
		internal void Drop() { var d = Dialog; Dismissed = true; Dialog = null; d?.Dismiss(); }
	}

	public class FragmentManager : Java.Lang.Object
	{
		readonly FragmentActivity a;
		internal readonly List<Fragment> Added = new List<Fragment>();
		readonly List<List<(char Op, int C, Fragment F, string Tag)>> pending = new List<List<(char, int, Fragment, string)>>();

		internal FragmentManager(FragmentActivity a) { this.a = a; }
		public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

		internal void Commit(List<(char, int, Fragment, string)> ops) { pending.Add(ops); a.D.Post(() => { if (a.St > 0) { Exec(); MoveTo(a.St); } }); }

		internal void Exec()
		{
			while (pending.Count > 0)
			{
				var ops = pending[0];
				pending.RemoveAt(0);
				foreach (var (op, c, f, tag) in ops)
				{
					if (op == 'r') foreach (var g in Added.Where(g => g.ContainerId == c && g != f).ToList()) Remove(g);
					if (op != 'd' && op != 'h' && !Added.Contains(f)) { f.Fm = this; f.ContainerId = c; f.Tag = tag; Added.Add(f); }
					if (op == 'd') Remove(f);
					if (op == 'h') { f.Hidden = true; if (f.View != null) f.View.Visibility = ViewStates.Gone; }
				}
			}
		}

		void Remove(Fragment f) { if (!Added.Remove(f)) return; Move(f, 0); f.Fm = null; f.Hidden = false; }

		internal void MoveTo(int state) { foreach (var f in Added.ToList()) Move(f, state); }

		// Brings a fragment to the activity's state: created (with its view, or its dialog), started, resumed.
		void Move(Fragment f, int s)
		{
			var df = f as DialogFragment;
			bool dialog = df != null && df.ShowsDialog;
			if (f.St < 1 && s >= 1)
			{
				f.Act = a; f.St = 1;
				f.OnCreate(null);
				var box = f.ContainerId == 0 ? null : a.FindViewById(f.ContainerId) as ViewGroup
					?? throw new ArgumentException("No view found for id 0x" + f.ContainerId.ToString("x") + " for fragment " + f.GetType().Name);
				if (dialog) df.MakeDialog();
				f.View = f.OnCreateView(a.LayoutInflater, box, null);
				if (dialog) df.Dialog.SetContentView(f.View); else if (f.View != null) box.AddView(f.View);
				if (f.Hidden && f.View != null) f.View.Visibility = ViewStates.Gone;
			}
			if (f.St < 2 && s >= 2) { f.St = 2; if (dialog && !df.Dismissed) df.Dialog.Show(); }
			if (f.St < 3 && s >= 3) { f.St = 3; f.OnResume(); }
			// Dropping below resumed or started calls nothing, where a real fragment gets OnPause
			// and then OnStop.
			if (f.St > 2 && s < 3) f.St = 2;
			if (f.St > 1 && s < 2) { f.St = 1; df?.Dialog?.Hide(); }
			if (f.St > 0 && s < 1)
			{
				df?.Drop();
				if (f.View != null) f.OnDestroyView();
				f.View?.parent?.RemoveView(f.View);
				f.View = null; f.St = 0; f.Act = null;
			}
		}
	}

	public class FragmentTransaction : Java.Lang.Object
	{
		readonly FragmentManager fm;
		readonly List<(char, int, Fragment, string)> ops = new List<(char, int, Fragment, string)>();
		internal FragmentTransaction(FragmentManager fm) { this.fm = fm; }
		FragmentTransaction O(char op, int c, Fragment f, string tag) { ops.Add((op, c, f, tag)); return this; }

		public FragmentTransaction Add(Fragment fragment, string tag) => O('a', 0, fragment, tag);
		public FragmentTransaction Replace(int containerViewId, Fragment fragment) => O('r', containerViewId, fragment, null);
		public FragmentTransaction Remove(Fragment fragment) => O('d', 0, fragment, null);
		public FragmentTransaction Hide(Fragment fragment) => O('h', 0, fragment, null);
		internal bool IsEmpty => ops.Count == 0;
		public int Commit() { fm.Commit(ops); return -1; }
	}

	public class NotificationCompat : Java.Lang.Object
	{
		public class Builder : Java.Lang.Object
		{
			readonly Notification n = new Notification();
			public Builder(Context context, string channelId) { n.Channel = channelId; }
			/// <summary>
			/// The icon is dropped, so nothing rejects a notification without one, where Android's
			/// notify throws an IllegalArgumentException for a missing small icon.
			/// </summary>
			public Builder SetSmallIcon(int icon) => this;
			public Builder SetContentTitle(string title) { n.Title = title; return this; }
			public Builder SetContentText(string text) { n.Text = text; return this; }
			public Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
			public Builder SetContentIntent(PendingIntent intent) { n.Intent = intent; return this; }
			public Notification Build() => n;
		}
	}

	public class NotificationManagerCompat : Java.Lang.Object
	{
		readonly Droid d;
		NotificationManagerCompat(Droid d) { this.d = d; }
		public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat(context.D);
		public void Notify(int id, Notification notification) => Notification.Post(d, id, notification);
	}
}

namespace Android.Support.V7.App
{
	public class AppCompatActivity : FragmentActivity
	{
		ActionBar bar;
		public ActionBar SupportActionBar => bar ??= new ActionBar(this);
	}

	public class ActionBar : Java.Lang.Object
	{
		public const int NavigationModeTabs = 2;
		readonly AppCompatActivity a;
		internal readonly List<Tab> Tabs = new List<Tab>();
		internal ActionBar(AppCompatActivity a) { this.a = a; }

		public int NavigationMode { get; set; }
		internal Tab SelectedTab;
		/// <summary>
		/// These display options are accepted and not kept.
		/// </summary>
		public void SetHomeButtonEnabled(bool enabled) { }
		public void SetDisplayShowTitleEnabled(bool showTitle) { }
		public void SetDisplayShowHomeEnabled(bool showHome) { }
		public void SetDisplayUseLogoEnabled(bool useLogo) { }
		public Tab NewTab() => new Tab();
		public void AddTab(Tab tab) { tab.Position = Tabs.Count; Tabs.Add(tab); if (SelectedTab == null) SelectTab(tab); }

		/// <summary>
		/// Listeners run whatever NavigationMode holds; Android's action bar only saves the tab's
		/// position and calls no listener when the mode is not tabs.
		/// </summary>
		public void SelectTab(Tab tab)
		{
			var ft = a.SupportFragmentManager.BeginTransaction();
			if (SelectedTab == tab) tab?.Listener?.OnTabReselected(tab, ft);
			else
			{
				var old = SelectedTab;
				old?.Listener?.OnTabUnselected(old, ft);
				SelectedTab = tab;
				tab?.Listener?.OnTabSelected(tab, ft);
			}
			if (!ft.IsEmpty) ft.Commit();
		}

		public class Tab : Java.Lang.Object
		{
			internal ITabListener Listener;
			public int Position { get; internal set; } = -1;
			public string Text { get; private set; }
			public Tab SetText(string text) { Text = text; return this; }
			public Tab SetTabListener(ITabListener listener) { Listener = listener; return this; }
			/// <summary>
			/// The tag is dropped; the real tab keeps it for its Tag property.
			/// </summary>
			public Tab SetTag(Java.Lang.Object tag) => this;
		}

		public interface ITabListener
		{
			void OnTabSelected(Tab tab, FragmentTransaction ft);
			void OnTabUnselected(Tab tab, FragmentTransaction ft);
			void OnTabReselected(Tab tab, FragmentTransaction ft);
		}
	}
}

namespace Android.Support.V4.Widget { internal class ImportedOnly { } }
namespace Android.Support.V4.View { internal class ImportedOnly { } }
namespace Android.Support.V4.Content.Res { internal class ImportedOnly { } }
namespace Android.Support.V7.Widget { internal class ImportedOnly { } }
