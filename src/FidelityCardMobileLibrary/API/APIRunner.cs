using System;
using System.Threading.Tasks;
using FidelityCardMobileLibrary.DataProvider;
using FidelityCardMobileLibrary.UI;

namespace FidelityCardMobileLibrary.API {
    /// <summary>
    /// Runs web API calls off the UI thread; the platform shows the progress and brings the
    /// result back to its UI thread.
    /// </summary>
    public abstract class APIRunner {
        protected BaseUserInterface ui;

        public abstract void ShowProgress(String title = "");
        public abstract void CancelProgress();
        public abstract void CallCallBack<T>(Action<T> callback, T result);

        /// <summary>
        /// Runs call on a worker thread and hands its result to callback on the UI thread; an
        /// answer with a refused token goes to ui.UnauthorizedApiCall instead.
        /// </summary>
        public void Run<T>(Func<T> call, Action<T> callback, bool silent, string title = "") where T : IAPIResult {
            if (!silent) {
                ShowProgress(title);
            }
            Task.Run(() => {
                T result = call();
                CallCallBack<T>((r) => {
                    if (!silent) {
                        CancelProgress();
                    }
                    if (r.Unauthorized) {
                        ui.UnauthorizedApiCall(r);
                    } else if (callback != null) {
                        callback(r);
                    }
                }, result);
            });
        }
    }
}
