/*
 * Extension methods that hide or show an Activity's soft keyboard. Both defer their work through a
 * Handler on the calling thread's looper, so they must be called from a thread that has one, such
 * as the UI thread. Hiding runs after the current message; showing waits for a delay, 200 ms by
 * default.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace VirtualFidelityCard.PlatformSpecific {
    public static class ActivityExtensions {
        public static void HideSoftKeyboard(this Activity activity) {
            new Handler().Post(() => {
                View view = activity.CurrentFocus;
                if (view != null) {
                    var inputMethodManager = (Android.Views.InputMethods.InputMethodManager)activity.GetSystemService(Context.InputMethodService);
                    inputMethodManager.HideSoftInputFromWindow(view.WindowToken, 0);
                }
            });
        }

        public static void ShowSoftKeyboard(this Activity activity, View view = null, int delay = 200) {
            new Handler().PostDelayed(() => {
                view = view ?? activity.CurrentFocus;
                if (view != null) {
                    // Clearing focus first makes RequestFocus a real focus change even when the
                    // view already had focus.
                    if (view.HasFocus) {
                        view.ClearFocus();
                    }
                    view.RequestFocus();
                    var inputMethodManager = (Android.Views.InputMethods.InputMethodManager)activity.GetSystemService(Context.InputMethodService);
                    inputMethodManager.ShowSoftInput(view, 0);
                }
            }, delay);
        }
    }
}
