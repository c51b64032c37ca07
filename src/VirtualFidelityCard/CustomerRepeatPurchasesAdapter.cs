/*
 * Adapts a list of customer repeat-purchase records to list rows, each showing the purchase name
 * and the count of products consumed. Rows are inflated through the parent fragment's activity, so
 * the fragment must be attached while the list draws. A null Items list is shown as empty.
 */
using System.Collections.Generic;

using Android.Support.V4.View;
using Android.Views;
using Android.Widget;

using VirtualFidelityCard.PlatformSpecific;
using FidelityCardMobileLibrary;
using FidelityCardMobileLibrary.Models;
using FidelityCardMobileLibrary.API;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

using Android.Support.V4.App;
using Android.Support.V4.Content.Res;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;

namespace VirtualFidelityCard {
	public class CustomerRepeatPurchasesAdapter : BaseAdapter<CustomerRepeatPurchas>{
		public List<CustomerRepeatPurchas> Items;
		FragmentCustomerRepeatedPurchases parentFragment;

		public CustomerRepeatPurchasesAdapter(FragmentCustomerRepeatedPurchases parentFragment, List<CustomerRepeatPurchas> items)
		{
			this.parentFragment = parentFragment;
			Items = items;
		}

		public override long GetItemId(int position)
		{
			// The row position doubles as the id, so ids shift if Items is reordered.
			return position;
		}

		public override CustomerRepeatPurchas this[int position]
		{
			get { return Items[position]; }
		}
			
		public override int Count
		{
			get 
			{
				if (this.Items != null)
					return Items.Count;

				return 0;
			}
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var view = (RelativeLayout) parentFragment.Activity.LayoutInflater.Inflate(Resource.Layout.CustomerRepeatedPurchasesRow, null);
			
			var item = Items[position];

			view.FindViewById<TextView>(Resource.Id.ListText1).Text = item.RepeatPurchas.Name;
			// The count is appended by concatenation, so 3 reads "Acquistati: 3".
			view.FindViewById<TextView>(Resource.Id.ListText0).Text = "Acquistati: " + item.ProductsConsumed;

			return view;
		}
	}
}
