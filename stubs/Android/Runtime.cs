// Stands in for Android's runtime (Android.Runtime): the one UI thread with its queue, the activity
// manager with the back stack, the app's resources and the device's stores. One Droid per device start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.Runtime
{
	public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class GeneratedEnumAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class ResourceDesignerAttribute : Attribute
	{
		public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
		public string FullName { get; }
		public bool IsApplication { get; set; }
	}

	// A command the device cannot carry out (unknown id, nothing to press...).
	internal sealed class DeviceError : Exception { internal DeviceError(string m) : base(m) { } }

	internal sealed class UiContext : SynchronizationContext
	{
		readonly Droid d;
		internal UiContext(Droid d) { this.d = d; }
		public override void Post(SendOrPostCallback cb, object s) => d.Post(() => cb(s));
		public override void Send(SendOrPostCallback cb, object s) => d.Invoke(() => { cb(s); return 0; });
		public override SynchronizationContext CreateCopy() => this;
	}

	// Context of the worker threads that run service callbacks: a failure is recorded as the app's crash.
	internal sealed class WorkerContext : SynchronizationContext
	{
		readonly Droid d;
		internal WorkerContext(Droid d) { this.d = d; }
		public override void Post(SendOrPostCallback cb, object s) => ThreadPool.QueueUserWorkItem(_ => d.Worker(() => cb(s)));
		public override SynchronizationContext CreateCopy() => this;
	}

	internal sealed class Droid
	{
		internal static Droid Current;
		internal readonly string Folder, Mac;
		internal readonly bool Network;
		internal readonly Res Res;
		internal readonly Assembly App;
		internal Thread Ui;
		internal volatile bool Stopped, Running;
		internal volatile Activity Resumed;
		readonly object gate = new object();
		readonly List<(long Due, Action A)> queue = new List<(long, Action)>();
		readonly int baseBusy;
		internal readonly List<Activity> Stack = new List<Activity>();
		internal readonly List<string> Records = new List<string>(), Log = new List<string>();
		internal readonly List<Notification> Notifications = new List<Notification>();
		internal readonly HashSet<string> Channels = new HashSet<string>();
		internal readonly Dictionary<string, Prefs> Prefs = new Dictionary<string, Prefs>();
		internal readonly Dictionary<string, PendingIntent> Pending = new Dictionary<string, PendingIntent>();
		internal readonly List<Android.Locations.ILocationListener> LocListeners = new List<Android.Locations.ILocationListener>();
		internal Android.Locations.Location LastLocation;
		internal Application Application;
		internal View Focused;
		internal int Registrations;

		internal Droid(string folder, string mac, bool network, Assembly app)
		{
			Folder = Path.GetFullPath(folder); Mac = string.IsNullOrEmpty(mac) ? null : mac; Network = network; App = app;
			Directory.CreateDirectory(Folder);
			Res = new Res(app);
			baseBusy = Busy();
			Current = this;
		}

		static long Now => Environment.TickCount64;
		internal bool OnUi => Thread.CurrentThread == Ui;
		internal string Token
		{
			get { var f = Path.Combine(Folder, "fcm_token"); return File.Exists(f) ? File.ReadAllText(f) : null; }
			set => File.WriteAllText(Path.Combine(Folder, "fcm_token"), value);
		}

		internal void Record(string s) { lock (Records) Records.Add(s); }
		internal void AddLog(string s) { lock (Log) { Log.Add(s); if (Log.Count > 2000) Log.RemoveAt(0); } }

		// What Android would do with an uncaught exception, recorded instead of ending the device.
		internal void Crash(Exception e)
		{
			while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			Record("crash: " + e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n')[0].Trim());
			AddLog(e.ToString());
		}

		internal void Safe(Action a) { try { a(); } catch (DeviceError) { throw; } catch (Exception e) { Crash(e); } }

		internal void Worker(Action a)
		{
			var old = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(new WorkerContext(this));
			try { a(); } catch (Exception e) { Crash(e); } finally { SynchronizationContext.SetSynchronizationContext(old); }
		}

		internal void Post(Action a, long delay = 0)
		{
			lock (gate)
			{
				if (Stopped) return;
				long due = Now + Math.Max(0, delay);
				int i = queue.FindIndex(q => q.Due > due);
				queue.Insert(i < 0 ? queue.Count : i, (due, a));
				Monitor.PulseAll(gate);
			}
		}

		internal void Start() { Ui = new Thread(Loop) { IsBackground = true, Name = "main" }; Ui.Start(); }
		internal void Stop() { lock (gate) { Stopped = true; queue.Clear(); Monitor.PulseAll(gate); } Ui?.Join(2000); }

		void Loop()
		{
			SynchronizationContext.SetSynchronizationContext(new UiContext(this));
			while (true)
			{
				Action a;
				lock (gate)
				{
					if (Stopped) return;
					if (queue.Count == 0 || queue[0].Due > Now) { Monitor.Wait(gate, queue.Count == 0 ? 100 : (int)Math.Clamp(queue[0].Due - Now, 1, 100)); continue; }
					a = queue[0].A; queue.RemoveAt(0); Running = true;
				}
				try { a(); } catch (Exception e) { Crash(e); }
				bool more;
				lock (gate) more = queue.Count > 0 && queue[0].Due <= Now;
				if (!more) try { Layout(); } catch (Exception e) { Crash(e); }
				Running = false;
			}
		}

		internal T Invoke<T>(Func<T> f)
		{
			if (OnUi) return f();
			if (Stopped) throw new InvalidOperationException("the device is stopped");
			T r = default; Exception ex = null;
			using var done = new ManualResetEventSlim();
			Post(() => { try { r = f(); } catch (Exception e) { ex = e; } finally { done.Set(); } });
			if (!done.Wait(30000)) throw new TimeoutException("the UI thread does not respond");
			if (ex != null) throw ex;
			return r;
		}

		static int Busy()
		{
			ThreadPool.GetMaxThreads(out int max, out _); ThreadPool.GetAvailableThreads(out int av, out _);
			return max - av - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0);
		}

		// Returns once the UI queue and the background work have been still for quietMs (300 ms if no timer
		// started since timersBefore is still pending), or after maxMs.
		internal void WaitQuiet(long timersBefore, int quietMs, int maxMs)
		{
			long start = Now, since = Now;
			while (Now - start < maxMs)
			{
				bool busy;
				lock (gate) busy = Running || queue.Any(q => q.Due <= Now + quietMs);
				if (busy || ThreadPool.PendingWorkItemCount > 0 || Busy() > baseBusy) since = Now;
				else if (Now - since >= quietMs || (Now - since >= 300 && Timer.ActiveCount <= timersBefore)) return;
				Thread.Sleep(10);
			}
		}

		// The layout pass: a spinner reports its selection once it is laid out and whenever it changed.
		void Layout()
		{
			var top = Top;
			if (top?.St >= 2) foreach (var sp in top.Windows().ToList().SelectMany(Shown).OfType<Spinner>().ToList()) sp.Laid();
		}

		internal static IEnumerable<View> Shown(View v)
		{
			if (v == null || v.Visibility != ViewStates.Visible) return Enumerable.Empty<View>();
			return new[] { v }.Concat(v is ViewGroup g ? g.Kids.ToList().SelectMany(Shown) : Enumerable.Empty<View>());
		}

		// ---- activities: the back stack, as ActivityManager keeps it ----
		internal Activity Top => Stack.LastOrDefault(a => !a.IsFinishing) ?? Stack.LastOrDefault();
		internal Type FindType(Func<Type, bool> p) => App.GetTypes().FirstOrDefault(p);
		Type ForScheme(string scheme) => FindType(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.DataScheme == scheme));

		internal void Launch(Intent it)
		{
			var d = it.Data;
			// A web link is only recorded as a browser entry and the app stays resumed, while
			// Android hands it to a browser activity, which pauses and then stops the current one.
			if (it.Action == Intent.ActionView && (d?.Scheme == "http" || d?.Scheme == "https")) { Record("browser: " + d); return; }
			var t = it.Component ?? (d != null ? ForScheme(d.Scheme) : null);
			// When nothing matches, the intent is recorded and ignored; Android's startActivity
			// throws ActivityNotFoundException instead.
			if (t == null) { Record("no activity for " + it); return; }
			var live = Stack.Where(a => !a.IsFinishing).ToList();
			if ((it.Flags & ActivityFlags.ClearTop) != 0 && live.LastOrDefault(a => a.GetType() == t) is Activity x)
			{
				foreach (var a in live.Skip(live.IndexOf(x) + 1)) Remove(a);
				if ((it.Flags & ActivityFlags.SingleTop) != 0) { NewIntent(x, it); return; }
				Remove(x);
			}
			else if ((it.Flags & ActivityFlags.SingleTop) != 0 && live.LastOrDefault()?.GetType() == t) { NewIntent(live.Last(), it); return; }
			var prev = Stack.LastOrDefault(a => !a.IsFinishing);
			if (prev?.St == 3) prev.Pause();
			var n = (Activity)Activator.CreateInstance(t);
			n.Intent = it;
			Stack.Add(n);
			n.Create();
			if (!n.IsFinishing) { n.Start(false); n.Resume(); }
			if (prev?.St == 2) prev.Stop();
		}

		void NewIntent(Activity a, Intent it)
		{
			if (a.St == 3) a.Pause();
			a.NewIntent(it);
			if (a.St < 2) a.Start(true);
			a.Resume();
		}

		void Remove(Activity a) { Stack.Remove(a); a.Destroy(); }

		internal void Finish(Activity a)
		{
			if (!Stack.Contains(a)) return;
			bool shown = a.St == 3;
			if (shown) a.Pause();
			Stack.Remove(a);
			var b = Stack.LastOrDefault(x => !x.IsFinishing);
			if (shown && b != null) { if (b.St < 2) b.Start(b.WasStopped); b.Resume(); }
			a.Destroy();
		}

		internal void Home() { var t = Top; if (t?.St == 3) { t.Pause(); t.Stop(); } }

		// The launcher icon: brings the task back, or starts the MainLauncher activity.
		internal void Bring()
		{
			var t = Top;
			if (t == null) Launch(new Intent(Intent.ActionMain) { Component = FindType(x => x.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true) });
			else if (t.St < 3) { if (t.St < 2) t.Start(true); t.Resume(); }
		}

		// A link opened from another app: the app goes to the background, then the intent arrives.
		internal void Open(Intent it)
		{
			Home();
			if (Top != null && !Top.IsFinishing && Top.GetType() == ForScheme(it.Data?.Scheme)) NewIntent(Top, it); else Launch(it);
		}
	}

	// The app's resources: its Resource class (found by ResourceDesignerAttribute) and the files copied next to it.
	internal sealed class Res
	{
		internal static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
		static Dictionary<string, Type> views;
		readonly string dir;
		readonly Dictionary<string, Dictionary<string, int>> ids = new Dictionary<string, Dictionary<string, int>>();
		readonly Dictionary<string, string> strings = new Dictionary<string, string>();
		readonly Dictionary<string, string[]> arrays = new Dictionary<string, string[]>();

		internal Res(Assembly app)
		{
			dir = Path.GetDirectoryName(app.Location);
			var attr = app.GetCustomAttribute<ResourceDesignerAttribute>();
			foreach (var n in (attr == null ? null : app.GetType(attr.FullName))?.GetNestedTypes() ?? Type.EmptyTypes)
				ids[n.Name.ToLowerInvariant()] = n.GetFields().Where(f => f.IsLiteral && f.FieldType == typeof(int)).ToDictionary(f => f.Name, f => (int)f.GetRawConstantValue());
			var values = Path.Combine(dir, "Resources", "values");
			foreach (var root in Directory.Exists(values) ? Directory.GetFiles(values, "*.xml").Select(XElement.Load) : new XElement[0])
			{
				foreach (var s in root.Elements("string")) strings[(string)s.Attribute("name")] = Unescape(s.Value);
				foreach (var s in root.Elements("string-array")) arrays[(string)s.Attribute("name")] = s.Elements("item").Select(i => Unescape(i.Value)).ToArray();
			}
		}

		static string Unescape(string s)
		{
			s = s.Trim();
			s = s.Length > 1 && s[0] == '"' && s[^1] == '"' ? s[1..^1] : Regex.Replace(s, @"\s+", " ");
			return Regex.Replace(s, @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value);
		}

		internal int Id(string kind, string name) => ids.TryGetValue(kind, out var m) && m.TryGetValue(name, out var v) ? v : 0;
		internal string Name(string kind, int id) => id != 0 && ids.TryGetValue(kind, out var m) ? m.FirstOrDefault(p => p.Value == id).Key : null;

		// "@+id/x", "@string/x"... to the id the Resource class gives the name.
		internal int Ref(string r) { var m = Regex.Match(r ?? "", @"^@\+?(\w+)/(\w+)$"); return m.Success ? Id(m.Groups[1].Value, m.Groups[2].Value) : 0; }
		internal string Text(string s) => s == null ? null : !s.StartsWith("@string/") ? Unescape(s) : strings.TryGetValue(s.Substring(8), out var v) ? v : s;

		internal string GetString(int id) => strings.TryGetValue(Name("string", id) ?? "", out var v) ? v
			: throw new Android.Content.Res.Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));

		internal XElement Xml(string kind, int id)
		{
			var n = Name(kind, id);
			var d = Path.Combine(dir, "Resources", kind);
			var f = n != null && Directory.Exists(d) ? Directory.GetFiles(d, "*.xml").FirstOrDefault(p => Path.GetFileNameWithoutExtension(p).Equals(n, StringComparison.OrdinalIgnoreCase)) : null;
			return f != null ? XElement.Load(f) : throw new Android.Content.Res.Resources.NotFoundException(kind + " resource ID #0x" + id.ToString("x"));
		}

		internal string Asset(string rel) { var p = Path.Combine(dir, "Assets", rel); return File.Exists(p) ? p : null; }
		internal XElement Manifest() { var p = Path.Combine(dir, "Properties", "AndroidManifest.xml"); return File.Exists(p) ? XElement.Load(p) : new XElement("manifest"); }

		internal View Inflate(int layout, Context c) => Make(Xml("layout", layout), c);

		View Make(XElement x, Context c)
		{
			string a(string n) => (string)x.Attribute(A + n);
			if (x.Name.LocalName == "include")
			{
				var inc = Make(Xml("layout", Ref((string)x.Attribute("layout"))), c);
				if (a("id") != null) inc.Id = Ref(a("id"));
				return inc;
			}
			views ??= typeof(View).Assembly.GetTypes().Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && t.IsPublic).ToDictionary(t => t.Name);
			var tag = x.Name.LocalName.Split('.').Last();
			// A tag that names no known view becomes a FrameLayout when it has children and a
			// plain View otherwise, where Android's LayoutInflater throws an InflateException for
			// a class it cannot find.
			var v = views.TryGetValue(tag, out var type) ? (View)Activator.CreateInstance(type, c) : x.HasElements ? new FrameLayout(c) : new View(c);
			v.Id = Ref(a("id"));
			v.Visibility = a("visibility") == "gone" ? ViewStates.Gone : a("visibility") == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
			v.Enabled = a("enabled") != "false";
			if (v is TextView tv) { tv.text = Text(a("text")) ?? ""; tv.Hint = Text(a("hint")); }
			if (v is ToggleButton tb) { tb.TextOn = Text(a("textOn")); tb.TextOff = Text(a("textOff")); }
			if (v is CompoundButton cb) cb.Set(a("checked") == "true");
			if (v is Spinner sp && a("entries") != null) sp.Entries = arrays.TryGetValue(a("entries").Split('/').Last(), out var e) ? e.Select(Text).ToArray() : sp.Entries;
			if (v is ViewGroup g) foreach (var k in x.Elements()) g.AddView(Make(k, c));
			return v;
		}
	}

	// Shared preferences: one XML file per name in the device folder, as Android keeps them.
	internal sealed class Prefs : Java.Lang.Object, ISharedPreferences
	{
		readonly string file;
		readonly Dictionary<string, object> map = new Dictionary<string, object>();

		internal Prefs(string file)
		{
			this.file = file;
			if (!File.Exists(file)) return;
			// Only string and int entries are told apart; any other element, such as Android's
			// long, float or set entries, is read as a boolean from its value attribute.
			foreach (var e in XElement.Load(file).Elements())
				map[(string)e.Attribute("name")] = e.Name == "string" ? e.Value : e.Name == "int" ? (int)e.Attribute("value") : (object)(bool)e.Attribute("value");
		}

		object Get(string k, object def) { lock (map) return map.TryGetValue(k, out var v) ? v : def; }
		public bool GetBoolean(string key, bool defValue) => (bool)Get(key, defValue);
		public int GetInt(string key, int defValue) => (int)Get(key, defValue);
		public string GetString(string key, string defValue) => (string)Get(key, defValue);
		public ISharedPreferencesEditor Edit() => new Editor(this);

		sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly Prefs p;
			readonly Dictionary<string, object> edits = new Dictionary<string, object>();
			internal Editor(Prefs p) { this.p = p; }
			ISharedPreferencesEditor Put(string k, object v) { edits[k] = v; return this; }
			public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
			public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
			public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

			// Writes the file at once, as Android's commit does.
			public bool Commit()
			{
				lock (p.map)
				{
					foreach (var e in edits) if (e.Value == null) p.map.Remove(e.Key); else p.map[e.Key] = e.Value;
					new XElement("map", p.map.Select(e => e.Value is string s ? new XElement("string", new XAttribute("name", e.Key), s)
						: new XElement(e.Value is int ? "int" : "boolean", new XAttribute("name", e.Key), new XAttribute("value", e.Value)))).Save(p.file);
				}
				// Always true: a failed write throws from Save, where Android's commit returns
				// false.
				return true;
			}
		}
	}
}
