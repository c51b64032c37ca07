using System.Collections.Generic;
using FidelityCardMobileLibrary.Models;
using FidelityCardMobileLibrary.UI;

namespace FidelityCardMobileLibrary {
    /// <summary>
    /// The accounts saved on the device, stored by index by the platform, and the settings
    /// shared by all of them.
    /// </summary>
    public abstract class AccountManager {
        public BaseUserInterface UI;
        public List<CustomerAccountData> Accounts = new List<CustomerAccountData>();
        public bool AutoLogin;
        public int CurrentAccountInd;
        public string PushRegistrationToken = "";

        /// <summary>
        /// Reads the shared settings and returns how many accounts are saved.
        /// </summary>
        public abstract int LoadCommonData();
        public abstract void SaveCommonData();
        public abstract void SaveAccount(int ind);
        public abstract CustomerAccountData LoadAccount(int ind);

        public void Load() {
            int count = LoadCommonData();
            Accounts = new List<CustomerAccountData>();
            for (int i = 0; i < count; i++) {
                Accounts.Add(LoadAccount(i));
            }
            if (CurrentAccountInd < 0 || CurrentAccountInd >= Accounts.Count) {
                CurrentAccountInd = 0;
            }
        }

        /// <summary>
        /// Auto-login needs it switched on and a current account with its password and last login.
        /// </summary>
        public bool CanAutoLogin() {
            var account = GetCurrentAccount();
            return AutoLogin && account != null && account.LoginResult != null && account.Password != "";
        }

        public CustomerAccountData GetCurrentAccount() {
            return CurrentAccountInd >= 0 && CurrentAccountInd < Accounts.Count ? Accounts[CurrentAccountInd] : null;
        }

        public void SetCurrentAccount(int ind) {
            CurrentAccountInd = ind;
            SaveCommonData();
        }

        /// <summary>
        /// The accounts after the deleted one move down an index, so they are saved again.
        /// </summary>
        public void DeleteCustomerAccount(int ind) {
            Accounts.RemoveAt(ind);
            if (CurrentAccountInd > ind || CurrentAccountInd >= Accounts.Count) {
                CurrentAccountInd = CurrentAccountInd > 0 ? CurrentAccountInd - 1 : 0;
            }
            for (int i = ind; i < Accounts.Count; i++) {
                SaveAccount(i);
            }
            SaveCommonData();
        }

        /// <summary>
        /// Replaces the saved account of the same user at the same business, or adds it; it
        /// becomes the current one and all are saved.
        /// </summary>
        public void AddOrUpdateAccount(CustomerAccountData account) {
            int ind = Accounts.FindIndex(a => a.Username == account.Username && a.LoginResult?.Customer?.BussinesAdministratorID == account.LoginResult.Customer.BussinesAdministratorID);
            if (ind < 0) {
                Accounts.Add(account);
                ind = Accounts.Count - 1;
            } else {
                Accounts[ind] = account;
            }
            CurrentAccountInd = ind;
            for (int i = 0; i < Accounts.Count; i++) {
                SaveAccount(i);
            }
            SaveCommonData();
        }
    }
}
