// The device (stands in for the Android system's part): starts the app on the Android stand-in, carries out
// the typed commands of DESIGN.md and draws the screen as text. Tests drive the same class in-process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Firebase.Iid;
using Firebase.Messaging;

namespace VirtualFidelityCard.Device
{
	public sealed class DeviceHost : IDisposable
	{
		Droid d;
		int mark;

		public DeviceHost(string folder = ".device", string mac = null, bool network = true) { Folder = folder; Mac = mac; Network = network; }
		public string Folder { get; }
		public string Mac { get; }
		public bool Network { get; }
		public int QuietMs { get; set; } = 1200;
		public int MaxWaitMs { get; set; } = 15000;
		public string TopActivity => d?.Top?.GetType().Name;
		public IReadOnlyList<string> Records { get { lock (d.Records) return d.Records.ToList(); } }
		public IReadOnlyList<string> Log { get { lock (d.Log) return d.Log.ToList(); } }

		// Creates the [Application] class on the UI thread, then starts the MainLauncher activity.
		public void Start()
		{
			d?.Stop();
			d = new Droid(Folder, Mac, Network, Assembly.Load("VirtualFidelityCard"));
			long timers = Timer.ActiveCount;
			d.Start();
			Ui(() =>
			{
				var t = d.FindType(x => typeof(Application).IsAssignableFrom(x) && x.GetCustomAttribute<ApplicationAttribute>() != null);
				(t == null ? new Application() : (Application)Activator.CreateInstance(t, IntPtr.Zero, JniHandleOwnership.DoNotTransfer)).OnCreate();
				d.Bring();
			});
			d.WaitQuiet(timers, QuietMs, MaxWaitMs);
		}

		public void Stop() { d?.Stop(); }
		public void Dispose() => Stop();
		public void WaitQuiet() => d.WaitQuiet(Timer.ActiveCount, QuietMs, MaxWaitMs);

		public string Execute(string commandLine)
		{
			if (d == null) throw new InvalidOperationException("the device is not started");
			var m = Regex.Match(commandLine.Trim(), @"^(\S+)\s*(.*)$");
			string cmd = m.Groups[1].Value.ToLowerInvariant(), rest = m.Groups[2].Value.Trim();
			if (cmd == "quit") { Stop(); return ""; }
			if (cmd != "screen") lock (d.Records) mark = d.Records.Count;
			long timers = Timer.ActiveCount;
			string err = null;
			try { Run(cmd, rest.Split(' ', StringSplitOptions.RemoveEmptyEntries), rest); } catch (DeviceError e) { err = e.Message; }
			d.WaitQuiet(timers, QuietMs, MaxWaitMs);
			return (err == null ? "" : "error: " + err + "\n") + Screen();
		}

		void Run(string cmd, string[] a, string rest)
		{
			string A(int i) => i < a.Length ? a[i] : throw new DeviceError("missing argument " + (i + 1) + " of " + cmd);
			double N(int i) => double.TryParse(A(i), NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : throw new DeviceError("not a number: " + a[i]);
			switch (cmd)
			{
				case "type": A(0); Ui(() => TypeText(Find(a[0]), rest.Substring(a[0].Length).Trim())); break;
				case "tap": A(0); Ui(() => Tap(Find(a[0]))); break;
				case "select":
					Ui(() =>
					{
						var sp = Find(A(0)) as Spinner ?? throw new DeviceError(a[0] + " is not a Spinner");
						int p = (int)N(1);
						sp.SetSelection(p >= 0 && p < sp.Count ? p : throw new DeviceError("no position " + p + " in " + a[0]));
					});
					break;
				case "item": Ui(() => { var lv = List(A(0)); lv.ClickItem((int)N(1), Row(lv, (int)N(1))); }); break;
				case "row": Ui(() => Tap(Droid.Shown(Row(List(A(0)), (int)N(1))).FirstOrDefault(v => v.Id == Id(A(2))) ?? throw new DeviceError("no " + a[2] + " in row " + a[1]))); break;
				case "tab":
					Ui(() =>
					{
						var bar = (Shown() as AppCompatActivity)?.SupportActionBar;
						int n = (int)N(0);
						bar.SelectTab(bar != null && n >= 0 && n < bar.Tabs.Count ? bar.Tabs[n] : throw new DeviceError("no tab " + n));
					});
					break;
				case "menu": Ui(() => Shown().OnOptionsItemSelected(Shown().Menu?.Items.FirstOrDefault(i => i.ItemId == Id(A(0))) ?? throw new DeviceError("no menu item " + a[0]))); break;
				case "press":
					Ui(() =>
					{
						var dl = Shown().Dialogs.LastOrDefault() as AlertDialog;
						// A ProgressDialog here never has a button pressed, unlike Android, where
						// ProgressDialog extends AlertDialog and can carry buttons.
						var b = dl is ProgressDialog ? default : dl?.Buttons.FirstOrDefault(x => string.Equals(x.Text, rest, StringComparison.OrdinalIgnoreCase)) ?? default;
						dl.Press(b.Text != null ? b.Which : throw new DeviceError(dl == null ? "no alert dialog on top" : "no button " + rest));
					});
					break;
				case "back": Ui(() => { var dl = Shown().Dialogs.LastOrDefault(); if (dl == null) Shown().OnBackPressed(); else dl.Cancel(); }); break;
				case "push":
					var data = Regex.Matches(rest, @"(\S+?)=(""[^""]*""|\S*)").ToDictionary(x => x.Groups[1].Value, x => x.Groups[2].Value.Trim('"'));
					string from = data.Remove("from", out var f) ? f : "fcm";
					Services<FirebaseMessagingService>(s => s.OnMessageReceived(new RemoteMessage(from, data)));
					break;
				case "token":
					d.Token = A(0);
					Services<FirebaseInstanceIdService>(s => s.OnTokenRefresh(), () => Services<FirebaseMessagingService>(s => s.OnNewToken(a[0])));
					break;
				case "location":
					var loc = new Android.Locations.Location("gps") { Latitude = N(0), Longitude = N(1) };
					d.LastLocation = loc;
					lock (d.LocListeners) foreach (var l in d.LocListeners) d.Post(() => l.OnLocationChanged(loc));
					break;
				case "home": Ui(d.Home); break;
				case "launch": Ui(d.Bring); break;
				case "notification":
					Ui(() =>
					{
						Notification n;
						lock (d.Notifications) n = d.Notifications.LastOrDefault() ?? throw new DeviceError("no notification");
						if (n.AutoCancel) lock (d.Notifications) d.Notifications.Remove(n);
						if (n.Intent != null) d.Launch(n.Intent.Send(d).AddFlags(ActivityFlags.NewTask));
					});
					break;
				case "open": Ui(() => d.Open(new Intent(Intent.ActionView, Android.Net.Uri.Parse(A(0))).AddFlags(ActivityFlags.NewTask))); break;
				case "wait": Thread.Sleep((int)N(0)); break;
				case "screen": break;
				default: throw new DeviceError("unknown command " + cmd);
			}
		}

		void Ui(Action a) => d.Invoke(() => { d.Safe(a); return 0; });

		// Service callbacks run on a worker thread, with a fresh service instance each, as Android does.
		void Services<T>(Action<T> call, Action then = null) where T : Service
		{
			var types = d.App.GetTypes().Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<ServiceAttribute>() != null).ToList();
			Task.Run(() =>
			{
				foreach (var t in types) d.Worker(() => { var s = (T)Activator.CreateInstance(t); s.OnCreate(); call(s); s.OnDestroy(); });
				then?.Invoke();
			});
		}

		Activity Shown() { var t = d.Top; return t != null && t.St == 3 ? t : throw new DeviceError(t == null ? "the app is closed" : "the app is in the background"); }

		int Id(string name) { int id = d.Res.Id("id", name); return id != 0 ? id : throw new DeviceError("unknown id " + name); }

		// A view of the window on top; only it takes touches.
		View Find(string name)
		{
			int id = Id(name);
			var dl = Shown().Dialogs.LastOrDefault();
			if (dl != null && dl.Root == null) throw new DeviceError("a dialog is on top");
			var root = dl?.Root ?? Shown().Content;
			return Droid.Shown(root).FirstOrDefault(v => v.Id == id) ?? throw new DeviceError(root?.FindViewById(id) != null ? name + " is not visible" : "no " + name + " on screen");
		}

		ListView List(string name) => Find(name) as ListView ?? throw new DeviceError(name + " is not a ListView");

		View Row(ListView lv, int p)
		{
			if (p < 0 || p >= (lv.Adapter?.Count ?? 0)) throw new DeviceError("no row " + p);
			return (lv.Rows.Count > p ? lv.Rows : lv.Draw())[p];
		}

		static void TypeText(View v, string text)
		{
			if (v is DatePicker dp && DateTime.TryParse(text, CultureInfo.GetCultureInfo("it-IT"), DateTimeStyles.None, out var t)) { dp.UpdateDate(t.Year, t.Month - 1, t.Day); return; }
			var tv = v as EditText ?? throw new DeviceError("cannot type into " + v.GetType().Name);
			tv.RequestFocus();
			tv.Text = text;
		}

		static void Tap(View v)
		{
			if (!v.Enabled) return;
			if (v.Focusable && v.FocusableInTouchMode && !v.HasFocus && v.RequestFocus()) return;
			v.PerformClick();
		}

		public View FindView(string idName)
		{
			int id = d.Res.Id("id", idName);
			return d.Invoke(() => d.Top?.Windows().Reverse().SelectMany(Droid.Shown)
				.SelectMany(v => v is ListView lv ? new[] { v }.Concat(lv.Rows.SelectMany(Droid.Shown)) : new[] { v })
				.FirstOrDefault(v => id != 0 && v.Id == id));
		}

		public T FindView<T>(string idName) where T : View => FindView(idName) as T;

		public string Screen() => d.Invoke(() =>
		{
			var sb = new StringBuilder();
			d.Safe(() => Draw(sb));
			lock (d.Records) foreach (var r in d.Records.Skip(mark)) sb.AppendLine(r);
			return sb.ToString();
		});

		// The top activity with its tabs, menu and views, then the dialogs stacked over it.
		void Draw(StringBuilder sb)
		{
			var top = d.Top;
			if (top == null) { sb.AppendLine("(no activity: the app is closed)"); return; }
			sb.AppendLine("[" + top.GetType().Name + "]" + (top.St < 3 ? " (in the background)" : ""));
			var bar = (top as AppCompatActivity)?.SupportActionBar;
			if (bar?.Tabs.Count > 0) sb.AppendLine("tabs: " + string.Join(" | ", bar.Tabs.Select(t => t.Text + (t == bar.SelectedTab ? "*" : ""))));
			if (top.Menu?.Items.Count > 0) sb.AppendLine("menu: " + string.Join(" | ", top.Menu.Items.Select(i => d.Res.Name("id", i.ItemId) + " \"" + i.Title + "\"")));
			Tree(sb, top.Content, "");
			foreach (var dl in top.Dialogs.ToList())
			{
				var alert = dl as AlertDialog;
				var frag = (top as FragmentActivity)?.SupportFragmentManager.Added.OfType<DialogFragment>().FirstOrDefault(x => x.Dialog == dl);
				sb.AppendLine("== " + (dl is ProgressDialog ? "progress" : alert != null ? "alert" : "dialog " + frag?.GetType().Name)
					+ (dl.Title != null ? " \"" + dl.Title + "\"" : "") + (alert?.Message != null ? ": " + Flat(alert.Message) : ""));
				Tree(sb, dl.Root, "  ");
				if (alert?.Buttons.Count > 0) sb.AppendLine("  buttons: " + string.Join(" ", alert.Buttons.Select(b => "[" + b.Text + "]")));
			}
		}

		void Tree(StringBuilder sb, View v, string ind)
		{
			if (v == null || v.Visibility != ViewStates.Visible) return;
			var line = Line(v);
			if (line != null) sb.Append(ind).AppendLine(line);
			if (v is ListView lv)
			{
				var rows = lv.Draw();
				for (int i = 0; i < rows.Count; i++) sb.Append(ind).Append("  #" + i + " ").AppendLine(string.Join(" | ", Droid.Shown(rows[i]).Select(Line).Where(x => x != null)));
			}
			else if (v is ViewGroup g && !(v is DatePicker)) foreach (var k in g.Kids.ToList()) Tree(sb, k, ind);
		}

		static string Flat(string s) => s.Replace("\n", " / ");

		string Line(View v)
		{
			string id = d.Res.Name("id", v.Id), type = v.GetType().Name;
			string s = v switch
			{
				ListView lv => type + " (" + (lv.Adapter?.Count ?? 0) + ")",
				Spinner sp => type + " " + sp.SelectedItemPosition + (sp.Count > 0 ? " \"" + sp.Entries[sp.SelectedItemPosition] + "\"" : "")
					+ (sp.Open ? " open: " + string.Join(" | ", sp.Entries.Select((e, i) => i + " " + e)) : ""),
				DatePicker dp => type + " " + new DateTime(dp.Year, dp.Month + 1, dp.DayOfMonth).ToString("dd/MM/yyyy"),
				WebView w => type + " " + (w.Page ?? "(blank)") + (w.Js != null ? " js: " + (w.Js.Length > 80 ? w.Js.Substring(0, 80) + "..." : w.Js) : ""),
				CompoundButton c => type + " \"" + Flat(c.Text) + "\" [" + (c.Checked ? "x" : " ") + "]",
				EditText e => type + " \"" + Flat(e.Text) + "\"" + (e.Text == "" && e.Hint != null ? " hint \"" + e.Hint + "\"" : ""),
				TextView t => id == null && t.Text == "" ? null : type + " \"" + Flat(t.Text) + "\"",
				ImageView iv => (iv.Drawable as BitmapDrawable)?.Bitmap is Android.Graphics.Bitmap b ? type + " " + b.Width + "x" + b.Height : id == null ? null : type,
				_ => id == null ? null : type
			};
			return s == null ? null : (id != null ? id + ": " : "") + s + (v.Enabled ? "" : " (disabled)") + (v.HasFocus ? " (focus)" : "");
		}
	}
}
