/*
 * Sends requests over one HttpClient shared by all instances, blocking on each async step until
 * the answer or the 30-second timeout; the bearer token belongs to each instance. A success answer
 * is deserialized straight into T, and any other status or exception yields a new T with ErrorMsg
 * set, so callers test ErrorMsg instead of catching.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FidelityCardMobileLibrary.DataProvider {
    /// <summary>
    /// Sends one JSON request to the web API and turns any answer, or a failed connection, into
    /// a result carrying ErrorMsg.
    /// </summary>
    public class WebApiClient {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// The session token of the last login; sent with every call.
        /// </summary>
        public string Token = "";

        public T Send<T>(HttpMethod method, string baseUrl, string path, object body = null) where T : IAPIResult, new() {
            T result = new T();
            try {
                var request = new HttpRequestMessage(method, baseUrl + path);
                if (!string.IsNullOrEmpty(Token)) {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                }
                if (body != null) {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                }
                var response = http.SendAsync(request).GetAwaiter().GetResult();
                string text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode) {
                    return JsonConvert.DeserializeObject<T>(text);
                }

                // This is set before PopulateObject, which cannot overwrite it because APIResult
                // marks Unauthorized with JsonIgnore.
                result.Unauthorized = response.StatusCode == HttpStatusCode.Unauthorized;
                try {
                    // A list result would be filled from a JSON array, so only ErrorMsg is read
                    // from the error object; a body that is not JSON is ignored.
                    if (result is IList) {
                        result.ErrorMsg = (string)JObject.Parse(text)["ErrorMsg"];
                    } else {
                        JsonConvert.PopulateObject(text, result);
                    }
                } catch (JsonException) {
                }
                // This is the fallback when the body gave no message. For example, a list call
                // answered 401 with an empty body fails to parse and gets the reason phrase.
                if (string.IsNullOrEmpty(result.ErrorMsg)) {
                    result.ErrorMsg = response.ReasonPhrase ?? response.StatusCode.ToString();
                }
            } catch (Exception ex) {
                // Connection failures and the timeout end here with the exception's message,
                // leaving Unauthorized false.
                result.ErrorMsg = ex.Message;
            }
            return result;
        }
    }
}
