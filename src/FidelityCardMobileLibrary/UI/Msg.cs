/*
 * Identifies a few user messages; members take implicit values 0 to 2.
 */
namespace FidelityCardMobileLibrary.UI {
    public enum Msg {
        AccessInProgress,
        NoInternetConnection,
        PassworDoesntMatch
    };
}
