using System;

namespace FidelityCardMobileLibrary.UI {
    /// <summary>
    /// What the shared jobs need from a platform's screens: messages, questions and navigation.
    /// </summary>
    public abstract class BaseUserInterface {
        public abstract string Translate(Msg msg);
        public abstract void ShowMessage(string msg, Action onClose = null);
        public abstract void ShowNotification(string title, string msg, Action actionOnClose);
        public abstract void Navigate(string url);
        public abstract void ShowWebPageInApp(string url);
        public abstract void ConfirmMessage(string msg, Action actionOnConfirm);
        public abstract void YesNoMessage(string msg, Action actionOnYes);
        public abstract void TwoChanceConfirmMessage(string msg, string option1, string option2, Action actionOn1, Action actionOn2);
        /// <summary>
        /// Called with any answer whose session token the server refused.
        /// </summary>
        public abstract void UnauthorizedApiCall<T>(T result);
    }
}
