using System;

using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace VirtualFidelityCard
{
	/// <summary>
	/// Holder of the date picker dialog fragment.
	/// </summary>
	public class DatePickerDialog
	{
		/// <summary>
		/// Shows a DatePicker set to the given date (today when null); "Conferma" stores the picked
		/// day in Date, calls onSet with this fragment as sender and closes the dialog.
		/// </summary>
		public class DatePickerDialogFragment : MyDialogFragment
		{
			public DateTime? Date;

			EventHandler<DialogClickEventArgs> onSet;

			public DatePickerDialogFragment(Context context, DateTime? date, EventHandler<DialogClickEventArgs> onSet)
			{
				this.Date = date;
				this.onSet = onSet;
			}

			public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
			{
				var v = inflater.Inflate(Resource.Layout.DatePickerDialog, container, false);

				var picker = v.FindViewById<DatePicker>(Resource.Id.dpDate);
				var start = Date ?? DateTime.Today;
				// DatePicker months are zero-based.
				picker.Init(start.Year, start.Month - 1, start.Day, null);

				v.FindViewById<Button>(Resource.Id.btDateOk).Click += (sender, e) =>
				{
					Date = new DateTime(picker.Year, picker.Month + 1, picker.DayOfMonth);
					if (onSet != null)
						onSet(this, null);
					Dismiss();
				};

				return v;
			}
		}
	}
}
