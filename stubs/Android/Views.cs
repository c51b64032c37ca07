// Stands in for Android's Android.Views, Android.Widget and Android.Webkit (Mono.Android): the view tree
// inflated from the app's layouts, the events a user's touches and typing raise, and adapters.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
	public enum WindowFeatures { NoTitle = 1 }
	[Flags] public enum SoftInput { AdjustResize = 16, AdjustPan = 32 }

	public class View : Java.Lang.Object
	{
		internal readonly Droid D = Droid.Current;
		internal ViewGroup parent;

		public View(Context context) { }
		public int Id { get; set; }
		public ViewStates Visibility { get; set; }
		public Java.Lang.Object Tag { get; set; }
		public bool Enabled { get; set; } = true;
		public bool Focusable { get; set; }
		public bool FocusableInTouchMode { get; set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public IBinder WindowToken { get; } = new Binder();
		public bool HasFocus => D.Focused == this;
		public event EventHandler Click;
		public event EventHandler<FocusChangeEventArgs> FocusChange;

		internal View Root { get { var v = this; while (v.parent != null) v = v.parent; return v; } }

		public bool RequestFocus()
		{
			// A hidden view, or one that is only Focusable, can still take focus here; Android
			// refuses a view that is not visible, and in touch mode one that is not focusable in
			// touch mode.
			if (!Focusable && !FocusableInTouchMode) return false;
			var old = D.Focused;
			if (old == this) return true;
			D.Focused = this;
			old?.FocusChange?.Invoke(old, new FocusChangeEventArgs(false));
			FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
			return true;
		}

		public void ClearFocus()
		{
			if (D.Focused != this) return;
			D.Focused = null;
			FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
		}

		public virtual bool PerformClick() { if (Click == null) return false; Click(this, EventArgs.Empty); return true; }
		public void SetBackgroundColor(Color color) { }
		public View FindViewById(int id) => id == 0 ? null : Find(id);
		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
		internal virtual View Find(int id) => Id == id ? this : null;

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
			public bool HasFocus { get; }
		}
	}

	public class ViewGroup : View
	{
		internal readonly List<View> Kids = new List<View>();
		public ViewGroup(Context context) : base(context) { }
		public void AddView(View child) { child.parent?.RemoveView(child); Kids.Add(child); child.parent = this; }
		public void RemoveView(View child) { if (Kids.Remove(child)) child.parent = null; }
		internal override View Find(int id) => base.Find(id) ?? Kids.Select(k => k.Find(id)).FirstOrDefault(v => v != null);

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1, WrapContent = -2;
			public LayoutParams(int width, int height) { }
		}
	}

	public class LayoutInflater : Java.Lang.Object
	{
		readonly Context c;
		internal LayoutInflater(Context c) { this.c = c; }
		public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var v = c.D.Res.Inflate(resource, c);
			if (root == null || !attachToRoot) return v;
			root.AddView(v);
			return root;
		}
	}

	public interface IMenuItem { int ItemId { get; } }
	public interface IMenu { }

	internal sealed class MenuItem : Java.Lang.Object, IMenuItem
	{
		public int ItemId { get; internal set; }
		internal string Title;
	}

	internal sealed class Menu : Java.Lang.Object, IMenu
	{
		internal readonly List<MenuItem> Items = new List<MenuItem>();
	}

	public class MenuInflater : Java.Lang.Object
	{
		readonly Context c;
		internal MenuInflater(Context c) { this.c = c; }
		public void Inflate(int menuRes, IMenu menu)
		{
			foreach (var i in c.D.Res.Xml("menu", menuRes).Descendants("item"))
				((Menu)menu).Items.Add(new MenuItem { ItemId = c.D.Res.Ref((string)i.Attribute(Res.A + "id")), Title = c.D.Res.Text((string)i.Attribute(Res.A + "title")) });
		}
	}

	public class Window : Java.Lang.Object
	{
		internal Window() { }
		/// <summary>
		/// Always true and never checked; Android returns whether the feature is supported and
		/// throws once content has been added to the window.
		/// </summary>
		public bool RequestFeature(WindowFeatures featureId) => true;
	}

	public interface IWindowManager { Display DefaultDisplay { get; } }

	internal sealed class Wm : Java.Lang.Object, IWindowManager
	{
		/// <summary>
		/// The display is 480 by 800 pixels, or 800 by 480 in landscape, whatever device is
		/// imitated; Android reports the real screen size.
		/// </summary>
		internal Wm(bool landscape) { DefaultDisplay = new Display(landscape ? 800 : 480, landscape ? 480 : 800); }
		public Display DefaultDisplay { get; }
	}

	public class Display : Java.Lang.Object
	{
		readonly int w, h;
		internal Display(int w, int h) { this.w = w; this.h = h; }
		public void GetSize(Point outSize) { outSize.X = w; outSize.Y = h; }
	}
}

namespace Android.Views.InputMethods
{
	public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }
	public enum ShowFlags { Implicit = 1, Forced = 2 }

	public class InputMethodManager : Java.Lang.Object
	{
		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
		public bool ShowSoftInput(View view, ShowFlags flags) => true;
	}
}

namespace Android.Views.Animations { internal class ImportedOnly { } }

namespace Android.Widget
{
	public class TextView : View
	{
		internal string text = "";
		public TextView(Context context) : base(context) { }
		/// <summary>
		/// AfterTextChanged gets a null Editable here, where Android passes the view's new text.
		/// </summary>
		public string Text { get => text; set { text = value ?? ""; AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(null)); } }
		public string Hint { get; set; }
		public IMovementMethod MovementMethod { get; set; }
		public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
	}

	public class EditText : TextView { public EditText(Context context) : base(context) { Focusable = FocusableInTouchMode = true; } }
	public class Button : TextView { public Button(Context context) : base(context) { Focusable = true; } }

	public class CompoundButton : Button
	{
		internal bool on;
		public CompoundButton(Context context) : base(context) { }
		public bool Checked { get => on; set { if (on == value) return; Set(value); CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value)); } }
		internal void Set(bool value) { on = value; if (this is ToggleButton t) text = (on ? t.TextOn : t.TextOff) ?? text; }
		public event EventHandler<CheckedChangeEventArgs> CheckedChange;
		public override bool PerformClick() { Checked = !Checked; base.PerformClick(); return true; }

		public class CheckedChangeEventArgs : EventArgs
		{
			/// <summary>
			/// The value is dropped; the real event args expose it as IsChecked.
			/// </summary>
			public CheckedChangeEventArgs(bool isChecked) { }
		}
	}

	public class CheckBox : CompoundButton { public CheckBox(Context context) : base(context) { } }

	public class ToggleButton : CompoundButton
	{
		internal string TextOn, TextOff;
		public ToggleButton(Context context) : base(context) { }
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }
		public Drawable Drawable { get; private set; }
		public void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new BitmapDrawable(bm);
	}

	public class ImageButton : ImageView { public ImageButton(Context context) : base(context) { Focusable = true; } }
	public class LinearLayout : ViewGroup { public LinearLayout(Context context) : base(context) { } }
	public class RelativeLayout : ViewGroup { public RelativeLayout(Context context) : base(context) { } }
	public class FrameLayout : ViewGroup { public FrameLayout(Context context) : base(context) { } }
	public class ScrollView : FrameLayout { public ScrollView(Context context) : base(context) { } }

	public interface IAdapter
	{
		int Count { get; }
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
	}
	public interface IListAdapter : IAdapter { }
	public interface ISpinnerAdapter : IAdapter { }

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		public abstract int Count { get; }
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		public virtual void NotifyDataSetChanged() { }
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }
	}

	public abstract class AdapterView : ViewGroup
	{
		protected AdapterView(Context context) : base(context) { }
		public event EventHandler<ItemClickEventArgs> ItemClick;
		public event EventHandler<ItemSelectedEventArgs> ItemSelected;

		internal bool ClickItem(int position, View row)
		{
			if (ItemClick == null) return false;
			ItemClick(this, new ItemClickEventArgs(this, row, position, position));
			return true;
		}
		internal void SelectItem(int position) => ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, position, position));

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Position = position; }
			public int Position { get; }
		}

		public class ItemSelectedEventArgs : EventArgs
		{
			/// <summary>
			/// Nothing is kept; the real args expose Parent, View, Position and Id.
			/// </summary>
			public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { }
		}
	}

	public class ListView : AdapterView
	{
		IListAdapter adapter;
		internal readonly List<View> Rows = new List<View>();
		public ListView(Context context) : base(context) { }
		public IListAdapter Adapter { get => adapter; set { adapter = value; Rows.Clear(); } }

		// The rows as the list draws them: through the adapter's GetView, recycling the previous row views.
		internal List<View> Draw()
		{
			int n = Math.Min(adapter?.Count ?? 0, 100);
			var rows = Enumerable.Range(0, n).Select(i => adapter.GetView(i, i < Rows.Count ? Rows[i] : null, this)).ToList();
			Rows.Clear(); Rows.AddRange(rows);
			return rows;
		}
	}

	public class Spinner : AdapterView
	{
		int sel, told = -1;
		internal string[] Entries = new string[0];
		internal bool Open;
		public Spinner(Context context) : base(context) { Focusable = true; }
		public int Count => Entries.Length;
		public int SelectedItemPosition => Count == 0 ? -1 : Math.Clamp(sel, 0, Count - 1);
		public void SetSelection(int position) { sel = position; Open = false; }
		public override bool PerformClick() { Open = true; return true; }
		internal void Laid() { int p = SelectedItemPosition; if (p == told || p < 0) return; told = p; SelectItem(p); }
	}

	public class DatePicker : FrameLayout
	{
		public DatePicker(Context context) : base(context) { var t = System.DateTime.Today; UpdateDate(t.Year, t.Month - 1, t.Day); }
		public int Year { get; private set; }
		public int Month { get; private set; }
		public int DayOfMonth { get; private set; }
		/// <summary>
		/// The listener is not registered, so no OnDateChanged call ever comes, unlike Android's
		/// Init.
		/// </summary>
		public void Init(int year, int monthOfYear, int dayOfMonth, IOnDateChangedListener onDateChangedListener) => UpdateDate(year, monthOfYear, dayOfMonth);
		public void UpdateDate(int year, int month, int dayOfMonth) { Year = year; Month = month; DayOfMonth = dayOfMonth; }
		public interface IOnDateChangedListener { void OnDateChanged(DatePicker view, int year, int monthOfYear, int dayOfMonth); }
	}
}

namespace Android.Webkit
{
	public class WebSettings : Java.Lang.Object { public bool JavaScriptEnabled { get; set; } }
	public class WebChromeClient : Java.Lang.Object { }

	public class WebView : View
	{
		internal string Page, Html, Js;
		public WebView(Context context) : base(context) { }
		public WebSettings Settings { get; } = new WebSettings();
		public void SetWebChromeClient(WebChromeClient client) { }

		// An asset page loads only if the file exists; a javascript: call runs on the loaded page.
		public void LoadUrl(string url)
		{
			const string asset = "file:///android_asset/";
			if (url.StartsWith("javascript:"))
			{
				Js = url.Substring(11);
				var fn = Regex.Match(Js, @"^\s*(\w+)\s*\(").Groups[1].Value;
				string err = !Settings.JavaScriptEnabled ? "javascript disabled" : Html == null ? "no page loaded"
					: fn != "" && !Regex.IsMatch(Html, @"function\s+" + fn + @"\b") ? fn + " is not defined" : null;
				D.Record("js: " + (Js.Length > 100 ? Js.Substring(0, 100) + "..." : Js) + (err == null ? "" : " (" + err + ")"));
				return;
			}
			// Any other URL is only recorded as the page, without fetching it, and Html stays
			// null, so a later javascript: call reports that no page is loaded.
			var path = url.StartsWith(asset) ? D.Res.Asset(url.Substring(asset.Length)) : null;
			Page = url.StartsWith(asset) ? (path == null ? null : url.Substring(asset.Length)) : url;
			Html = path == null ? null : File.ReadAllText(path);
			Js = null;
			D.Record(Page == null ? "page not found: " + url : "page: " + Page);
		}
	}
}
