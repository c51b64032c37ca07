/*
 * Base fragment for customer tabs; UpdateTab is a no-op hook the host activity calls to refresh.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Android.Content;


namespace VirtualFidelityCard
{
	public class FragmentTab : Android.Support.V4.App.Fragment
	{
		public virtual void UpdateTab()
		{
		}
	}
}
