using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using FidelityCardMobileLibrary.API;
using FidelityCardMobileLibrary.DataProvider;
using FidelityCardMobileLibrary.Models;
using FidelityCardMobileLibrary.UI;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace FidelityCardMobileLibrary.Jobs {
    /// <summary>
    /// What the customer app does: each job calls the web API through the runner and puts the
    /// answer into the global data or hands it to the screen's callback.
    /// </summary>
    public class CustomerJobs {
        readonly CustomerUserInterface ui;
        readonly APIRunner runner;
        readonly APICalls api;
        readonly CustomerGlobalData data;
        readonly CustomerUtils utils;
        readonly AccountManager accountManager;

        /// <summary>
        /// The business's web page is shown at most once per login made in this session; a
        /// saved account's auto-login is none, so it starts as shown.
        /// </summary>
        bool webPageShown = true;

        public CustomerJobs(CustomerUserInterface ui, APIRunner runner, APICalls api, CustomerGlobalData data, CustomerUtils utils, AccountManager accountManager) {
            this.ui = ui;
            this.runner = runner;
            this.api = api;
            this.data = data;
            this.utils = utils;
            this.accountManager = accountManager;
        }

        /// <summary>
        /// Runs an API call unless there is no network; false when it was not run.
        /// </summary>
        bool Exec<T>(Func<T> call, Action<T> onResult, bool silent, string title = "") where T : IAPIResult {
            if (!utils.IsNetworkAvailable()) {
                ui.ShowMessage(ui.Translate(Msg.NoInternetConnection));
                return false;
            }
            runner.Run(call, onResult, silent, title);
            return true;
        }

        /// <summary>
        /// Shows the error of a failed call, unless the call is silent; true when it went through.
        /// </summary>
        bool Succeeded(IAPIResult result, bool silent) {
            if (result.ErrorMsg == "") {
                return true;
            }
            if (!silent) {
                ui.ShowMessage(result.ErrorMsg);
            }
            return false;
        }

        public void DoCustomerLogin(CustomerAccount account, bool storePassword, bool silent, Action<CustomerLoginResult> onBAIDNeeded, Action<CustomerLoginResult> onFailed) {
            bool started = Exec(() => api.CustomerLogin(account), (result) => {
                if (result.ErrorMsg != "") {
                    if (result.BAIDRequired && onBAIDNeeded != null) {
                        onBAIDNeeded(result);
                    } else {
                        ui.ShowMessage(result.ErrorMsg);
                        onFailed?.Invoke(result);
                    }
                    return;
                }
                accountManager.AutoLogin = storePassword;
                accountManager.AddOrUpdateAccount(new CustomerAccountData {
                    Username = account.Username,
                    Password = storePassword ? account.Password : "",
                    BussinessAdministratorID = account.BussinessAdministratorID,
                    LoginResult = result
                });
                webPageShown = false;
                utils.LoadCardAndStartCustomerActivity(result);
            }, silent, ui.Translate(Msg.AccessInProgress));
            if (!started) {
                onFailed?.Invoke(null);
            }
        }

        /// <summary>
        /// Runs action at once while the session is valid; a saved account's session has no
        /// token, so it logs in again with the saved credentials first.
        /// </summary>
        public void CheckReLoginAndExec(Action action) {
            if (data.CustomerLoginResult != null && !string.IsNullOrEmpty(data.CustomerLoginResult.Token)) {
                action();
                return;
            }
            var account = accountManager.GetCurrentAccount();
            if (account == null || account.Password == "") {
                ui.GoBackToLoginScreen();
                return;
            }
            Exec(() => api.CustomerLogin(new CustomerAccount(account.Username, account.Password, account.BussinessAdministratorID)), (result) => {
                if (result.ErrorMsg != "") {
                    ui.ShowMessage(result.ErrorMsg, () => ui.GoBackToLoginScreen());
                    return;
                }
                data.CustomerLoginResult = result;
                account.LoginResult = result;
                accountManager.SaveAccount(accountManager.CurrentAccountInd);
                action();
            }, false, ui.Translate(Msg.AccessInProgress));
        }

        public void DoLogout() {
            accountManager.AutoLogin = false;
            accountManager.SaveCommonData();
            ui.GoBackToLoginScreen();
        }

        /// <summary>
        /// Loads one of the customer's lists into the global data, then refreshes the balance.
        /// </summary>
        void DoGetCustomerList<T>(Func<APIListResult<T>> call, Action<APIListResult<T>> store, bool silent) {
            Exec(call, (result) => {
                if (Succeeded(result, silent)) {
                    store(result);
                    ui.UpdateBalance();
                }
            }, silent);
        }

        public void DoGetCustomerRewards(bool silent) {
            DoGetCustomerList(api.GetCustomerRewards, (list) => data.CurrentCustomerRewards = list, silent);
        }

        public void DoGetCustomerSubscriptions(bool silent) {
            DoGetCustomerList(api.GetCustomerSubscriptions, (list) => data.CurrentCustomerSubscriptions = list, silent);
        }

        public void DoGetCustomerRepeatPurchases(bool silent) {
            DoGetCustomerList(api.GetCustomerRepeatPurchases, (list) => data.CurrentCustomerRepeatPurchases = list, silent);
        }

        /// <summary>
        /// Hands a list answer to the screen's callback, after showing its error if any.
        /// </summary>
        void DoGetList<T>(Func<APIListResult<T>> call, bool silent, Action<APIListResult<T>> callback) {
            Exec(call, (result) => {
                Succeeded(result, silent);
                callback(result);
            }, silent);
        }

        public void DoGetRewards(bool silent, Action<APIListResult<Reward>> callback) {
            DoGetList(api.GetRewards, silent, callback);
        }

        /// <summary>
        /// Downloads, off the UI thread, each catalogue image that is not on the device yet.
        /// </summary>
        public void DoDownloadCatalogueImages() {
            if (data.CurrentCatalogue == null) {
                return;
            }
            var files = data.CurrentCatalogue.Where(r => r.Product != null && r.Product.ImageID > 0)
                .Select(r => r.Product.ImageID).Distinct()
                .Select(id => new { id, file = utils.ImageIDFilename(id) })
                .Where(f => !File.Exists(f.file)).ToList();
            string baseUrl = APICalls.BaseUrl;
            Task.Run(() => {
                foreach (var f in files) {
                    try {
                        using (var client = new WebClient()) {
                            client.DownloadFile(baseUrl + "images/" + f.id, f.file);
                        }
                    } catch (WebException) {
                    }
                }
            });
        }

        public void DoGetCustomerMoviments(PeriodFilterModel filter, bool silent, Action<APIListResult<CustomerMoviment>> callback) {
            DoGetList(() => api.GetCustomerMoviments(filter), silent, callback);
        }

        public void DoGetStores(bool silent, string text, Action<APIListResult<Store>> callback) {
            DoGetList(() => api.GetStores(text), silent, callback);
        }

        /// <summary>
        /// Kilometres from the device to each store; null without a position on either side.
        /// </summary>
        public void UpdateStoresDistance() {
            if (data.CurrentStores == null) {
                return;
            }
            var position = data.CurrentGeoPosition;
            foreach (var store in data.CurrentStores) {
                store.Distance = position != null && store.HasPosition
                    ? Location.CalculateDistance(position.Latitude, position.Longitude, store.Latitude.Value, store.Longitude.Value, DistanceUnits.Kilometers)
                    : (double?)null;
            }
        }

        /// <summary>
        /// The stores with a position, as the comma-separated arrays that map.html's initialize
        /// takes.
        /// </summary>
        public string GetStoresWebParameters() {
            if (data.CurrentStores == null) {
                return "";
            }
            return string.Join(",", data.CurrentStores.Where(s => s.HasPosition).Select(GetSingleStoreWebParameters));
        }

        /// <summary>
        /// One store as a JSON array: name, latitude, longitude, address.
        /// </summary>
        public string GetSingleStoreWebParameters(Store store) {
            return JsonConvert.SerializeObject(new object[] { store.StoreName, store.Latitude, store.Longitude, store.Address + " - " + store.City });
        }

        public void DoCustomerChangePassword(string oldPassword, string newPassword, string confirmPassword, Action onDone) {
            if (newPassword != confirmPassword) {
                ui.ShowMessage(ui.Translate(Msg.PassworDoesntMatch));
                return;
            }
            Exec(() => api.ChangePassword(oldPassword, newPassword), (result) => {
                if (!Succeeded(result, false)) {
                    return;
                }
                var account = accountManager.GetCurrentAccount();
                if (account != null && account.Password != "") {
                    account.Password = newPassword;
                    accountManager.SaveAccount(accountManager.CurrentAccountInd);
                }
                onDone();
            }, false);
        }

        public void DoUpdateCustomer(Customer customer, Action<APIResult> callback) {
            Exec(() => api.UpdateCustomer(customer), (result) => {
                if (Succeeded(result, false)) {
                    callback(result);
                }
            }, false);
        }

        /// <summary>
        /// Books or retires a reward, then refreshes the points, the rewards and the balance.
        /// </summary>
        public void DoRetire_Book_Reward(int rewardID, bool retire, bool book) {
            Exec(() => api.Retire_Book_Reward(rewardID, retire, book), (result) => {
                if (!Succeeded(result, false)) {
                    return;
                }
                data.CustomerLoginResult.Customer.Points = result.Points;
                ui.UpdateBalance();
                DoGetCustomerRewards(true);
            }, false);
        }

        /// <summary>
        /// Shows the business's web page as its ShowWebPageMode says, at most once per login.
        /// </summary>
        public void DoActionOnCardAppears() {
            var login = data.CustomerLoginResult;
            if (login == null || webPageShown) {
                return;
            }
            webPageShown = true;
            if (login.ShowWebPageMode == ShowWebPageMode.Always || (login.ShowWebPageMode == ShowWebPageMode.OnFirstLogin && login.LoginCount <= 1)) {
                ui.ShowWebPageInApp(login.WebPageUrl);
            }
        }
    }
}
