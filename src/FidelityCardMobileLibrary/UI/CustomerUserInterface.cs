using FidelityCardMobileLibrary.Models;

namespace FidelityCardMobileLibrary.UI {
    /// <summary>
    /// The screens of the customer app that the jobs open or refresh.
    /// </summary>
    public abstract class CustomerUserInterface : BaseUserInterface {
        public abstract void StartCustomerActivity(CustomerLoginResult result);
        public abstract void GoBackToLoginScreen();
        public abstract void UpdateBalance();
        public abstract void ShowCustomerSheet();
    }
}
