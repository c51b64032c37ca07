/*
 * Maps each web API operation to one blocking request sent through a single WebApiClient, which
 * turns every answer or failure into a result carrying ErrorMsg. Get and Post join BaseUrl with a
 * relative path. CustomerLogin stores the returned token in the client, so later calls carry it;
 * calls made before a successful login go out without one.
 */
using System;
using System.Net.Http;
using FidelityCardMobileLibrary.DataProvider;
using FidelityCardMobileLibrary.Models;

namespace FidelityCardMobileLibrary.API {
    /// <summary>
    /// The vendor's web API, one method a call. The calls block, so they run through APIRunner;
    /// the token of the last login goes with every later call.
    /// </summary>
    public class APICalls {
        readonly WebApiClient client = new WebApiClient();

        /// <summary>
        /// The API's address: the VFC_API_URL setting, else the vendor's host.
        /// </summary>
        public static string BaseUrl {
            get {
                // The setting is read again on every access, so a changed VFC_API_URL takes effect
                // on the next call. A missing trailing slash is added: a setting ending in :5000
                // becomes :5000/, so "api/login" joins right after it.
                string url = Environment.GetEnvironmentVariable("VFC_API_URL");
                url = string.IsNullOrEmpty(url) ? "https://app.vendor.example/" : url;
                return url.EndsWith("/") ? url : url + "/";
            }
        }

        /// <summary>
        /// The new() constraint lets WebApiClient build an empty result to carry an error when the
        /// request fails.
        /// </summary>
        T Get<T>(string path) where T : IAPIResult, new() {
            return client.Send<T>(HttpMethod.Get, BaseUrl, path);
        }

        T Post<T>(string path, object body) where T : IAPIResult, new() {
            return client.Send<T>(HttpMethod.Post, BaseUrl, path, body);
        }

        public CustomerLoginResult CustomerLogin(CustomerAccount account) {
            // The anonymous object is serialized with its members' names as the JSON keys:
            // Username, Password and BussinessAdministratorID.
            var result = Post<CustomerLoginResult>("api/login", new { account.Username, account.Password, account.BussinessAdministratorID });
            // Only a successful login replaces the token; after a failed one the client keeps
            // sending the previous token.
            if (result.ErrorMsg == "") {
                client.Token = result.Token;
            }
            return result;
        }

        public APIListResult<Reward> GetCustomerRewards() {
            return Get<APIListResult<Reward>>("api/customer/rewards");
        }

        public APIListResult<CustomerSubscription> GetCustomerSubscriptions() {
            return Get<APIListResult<CustomerSubscription>>("api/customer/subscriptions");
        }

        public APIListResult<CustomerRepeatPurchas> GetCustomerRepeatPurchases() {
            return Get<APIListResult<CustomerRepeatPurchas>>("api/customer/repeatpurchases");
        }

        public APIListResult<Reward> GetRewards() {
            return Get<APIListResult<Reward>>("api/rewards");
        }

        public APIListResult<CustomerMoviment> GetCustomerMoviments(PeriodFilterModel filter) {
            return Post<APIListResult<CustomerMoviment>>("api/customer/moviments", filter);
        }

        public APIListResult<Store> GetStores(string text) {
            // Null text is sent as an empty filter, and escaping keeps spaces or '&' in the text
            // from breaking the query.
            return Get<APIListResult<Store>>("api/stores?text=" + Uri.EscapeDataString(text ?? ""));
        }

        public APIResult ChangePassword(string oldPassword, string newPassword) {
            return Post<APIResult>("api/customer/password", new { OldPassword = oldPassword, NewPassword = newPassword });
        }

        public APIResult UpdateCustomer(Customer customer) {
            return Post<APIResult>("api/customer", customer);
        }

        public RewardActionResult Retire_Book_Reward(int rewardID, bool retire, bool book) {
            return Post<RewardActionResult>("api/customer/rewards/" + rewardID, new { Retire = retire, Book = book });
        }
    }
}
