/*
 * Adapter that shows each string of Items in a ListOperationsRow row and reuses recycled rows.
 * Items is read on each call, so a replaced array shows at the next NotifyDataSetChanged.
 */
using Android.App;
using Android.Views;
using Android.Widget;

namespace VirtualFidelityCard
{
	/// <summary>
	/// One text row per entry of Items; callers may rewrite Items and then call NotifyDataSetChanged.
	/// </summary>
	public class ListOperationsAdapter : BaseAdapter<string>
	{
		public string[] Items;
		Activity context;

		public ListOperationsAdapter(Activity context, string[] items)
		{
			this.context = context;
			Items = items;
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override string this[int position]
		{
			get { return Items[position]; }
		}

		public override int Count
		{
			// A null Items counts as empty, so the list never asks the indexer or GetView for a
			// row.
			get { return Items?.Length ?? 0; }
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			if (convertView == null)
			{
				convertView = context.LayoutInflater.Inflate(Resource.Layout.ListOperationsRow, null);
			}

			convertView.FindViewById<TextView>(Resource.Id.tvOperation).Text = Items[position];
			return convertView;
		}
	}
}
