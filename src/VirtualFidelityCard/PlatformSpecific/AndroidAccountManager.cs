/*
 * Persists account manager state in the private shared preferences file "vfcapp". Common data uses
 * fixed keys: the auto-login flag, current account index, push token and account count. Each
 * account's fields use keys suffixed with its index, so account 0 is stored under "username0",
 * "password0" and so on. LoadCommonData returns the count that SaveCommonData wrote from
 * Accounts.Count. Every method catches exceptions and reports them through UI.ShowMessage instead
 * of throwing.
 */
using System;
using FidelityCardMobileLibrary;
using System.Linq;
using FidelityCardMobileLibrary.Models;
using Android.Content;
using Android.Widget;
using Android.Media;
using Android.Graphics;
using Android.Content.Res;
using System.Security.Cryptography.X509Certificates;
using Crypto;
using Xamarin.Essentials;
using Newtonsoft.Json;
using FidelityCardMobileLibrary.UI;

namespace VirtualFidelityCard.PlatformSpecific {
    //-----------------------------------------------------------------------
    // AndroidAccountManager
    //-----------------------------------------------------------------------
    public class AndroidAccountManager : AccountManager {

        public AndroidAccountManager(AndroidCustomerUserInterface ui) : base() { 
            UI = ui;
        }

        /// <summary>
        /// Returns 0 both when no count was ever saved and when reading fails, so either case looks
        /// like there are no saved accounts.
        /// </summary>
        public override int LoadCommonData() {
            try {
                ISharedPreferences shar = (UI as AndroidCustomerUserInterface).context.GetSharedPreferences("vfcapp", FileCreationMode.Private);

                AutoLogin = shar.GetBoolean("autologin", false);
                CurrentAccountInd = shar.GetInt("currentaccountind", 0);
                this.PushRegistrationToken = shar.GetString("pushregistrationtoken", "");

                return shar.GetInt("numaccounts", 0);
            }
            catch {
                UI.ShowMessage("Errore loading preferences");
                return 0;
            }
        }

        public override void SaveCommonData() {
            try {
                ISharedPreferencesEditor edit = (UI as AndroidCustomerUserInterface).context.GetSharedPreferences("vfcapp", FileCreationMode.Private).Edit();

                edit.PutBoolean("autologin", AutoLogin);
                // This stored count is the value LoadCommonData returns later.
                edit.PutInt("numaccounts", Accounts.Count);
                edit.PutInt("currentaccountind", CurrentAccountInd);
                edit.PutString("pushregistrationtoken", PushRegistrationToken);

                // Commit writes synchronously and returns false when the write fails; that failure
                // is reported the same way as an exception.
                if(!edit.Commit()) {                    
                    UI.ShowMessage("Errore saving preferences");
                }
            }
            catch {
                UI.ShowMessage("Errore saving preferences");
            }
        }

        /// <summary>
        /// Writes one account under keys suffixed with ind. An ind outside Accounts throws, and the
        /// exception is reported as a save error.
        /// </summary>
        public override void SaveAccount(int ind) {
            try { 
                // An account without a login result is stored as "", which LoadAccount reads as none.
                string loginResult = Accounts[ind].LoginResult == null ? "" : JsonConvert.SerializeObject(Accounts[ind].LoginResult);

                ISharedPreferencesEditor edit = (UI as AndroidCustomerUserInterface).context.GetSharedPreferences("vfcapp", FileCreationMode.Private).Edit();

                edit.PutInt("bussinessAdministratorID" + ind.ToString(), Accounts[ind].BussinessAdministratorID);
                edit.PutString("customerloginresult" + ind.ToString(), loginResult);

                edit.PutString("username" + ind.ToString(), Accounts[ind].Username);
                // The password is stored encrypted with a fixed key, and LoadAccount decrypts it
                // with the same key.
                edit.PutString("password" + ind.ToString(), Crypto.EncDec.Encrypt(Accounts[ind].Password, "<password-encryption-key>"));

                if (!edit.Commit()) {
                    UI.ShowMessage("Errore saving preferences");
                }
            }
            catch {
                UI.ShowMessage("Errore saving preferences");
            }
        }

        /// <summary>
        /// Carica un account
        /// </summary>
        /// <returns>The account.</returns>
        public override CustomerAccountData LoadAccount(int ind) {
            // On failure the partly filled account is still returned. For example, if decryption
            // throws, Password still holds the stored encrypted text and LoginResult stays unset.
            CustomerAccountData account = new CustomerAccountData();

            try {
                ISharedPreferences shar = (UI as AndroidCustomerUserInterface).context.GetSharedPreferences("vfcapp", FileCreationMode.Private);

                account.Password = shar.GetString("password" + ind.ToString(), "");
                account.Username = shar.GetString("username" + ind.ToString(), "");
                account.BussinessAdministratorID = shar.GetInt("bussinessAdministratorID" + ind.ToString(), 0);

                account.Password = EncDec.Decrypt(account.Password, "<password-encryption-key>");

                string loginResult = shar.GetString("customerloginresult" + ind.ToString(), "");
                if (loginResult != "") {
                    account.LoginResult = JsonConvert.DeserializeObject<CustomerLoginResult>(loginResult);
                    // The session token inside the saved login result is blanked, so a loaded
                    // account carries the customer data but no token.
                    account.LoginResult.Token = "";
                }
                else {
                    account.LoginResult = null;
                }
            }
            catch {
                UI.ShowMessage("Errore loading preferences");
            }

            return account;
        }
    }
}
