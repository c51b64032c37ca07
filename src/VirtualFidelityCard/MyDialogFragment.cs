/*
 * Dialog fragment base that applies the AppCompat light dialog theme only on API 10 and below.
 */
using Android.OS;

namespace VirtualFidelityCard
{
	public class MyDialogFragment : Android.Support.V4.App.DialogFragment
	{
		public MyDialogFragment()
		{
			if (Build.VERSION.SdkInt <= BuildVersionCodes.GingerbreadMr1)
			{
				SetStyle(StyleNormal, Resource.Style.Theme_AppCompat_Light_Dialog);
			}
		}
	}
}
