using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Http;
using FidelityCardMobileLibrary.API;
using FidelityCardMobileLibrary.Models;
using Newtonsoft.Json.Linq;

namespace FidelityCardMobileLibrary {
    /// <summary>
    /// Device services the jobs need, and the files of the downloaded images.
    /// </summary>
    public abstract class CustomerUtils {
        public abstract bool IsCoovaIP();
        public abstract string GetMacAddress();
        public abstract bool IsNetworkAvailable();
        public abstract void LoadCardAndStartCustomerActivity(CustomerLoginResult result);
        public abstract string BaseImagesFilename();

        /// <summary>
        /// Points with at most two decimals, e.g. 150 gives "150" and 12.5 gives "12,5" in Italian.
        /// </summary>
        public static string PointsToString(decimal points) {
            return points.ToString("#,##0.##");
        }

        public string CardImageFilename(int baID) {
            return Path.Combine(BaseImagesFilename(), "card_" + baID + ".png");
        }

        public string ImageIDFilename(int imageID) {
            return Path.Combine(BaseImagesFilename(), "image_" + imageID + ".png");
        }

        /// <summary>
        /// Downloads the card image of the business into CardImageFilename; handler runs when
        /// the download ends, well or not.
        /// </summary>
        public void DoDownloadCard(AsyncCompletedEventHandler handler, int baID) {
            var client = new WebClient();
            client.DownloadFileCompleted += handler;
            client.DownloadFileAsync(new Uri(APICalls.BaseUrl + "images/card/" + baID), CardImageFilename(baID));
        }

        /// <summary>
        /// This client's MAC address as the Coova captive portal's JSON status page tells it, at
        /// the VFC_COOVA_URL setting; "" on any failure.
        /// </summary>
        public string GetMacFromCoova() {
            try {
                string url = Environment.GetEnvironmentVariable("VFC_COOVA_URL");
                using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) }) {
                    string text = http.GetStringAsync(string.IsNullOrEmpty(url) ? "http://192.168.182.1:3990/json/status" : url).GetAwaiter().GetResult();
                    // The page may come wrapped in a JSONP callback.
                    text = text.Substring(text.IndexOf('{'), text.LastIndexOf('}') - text.IndexOf('{') + 1);
                    return (string)JObject.Parse(text)["redir"]["macAddress"] ?? "";
                }
            } catch {
                return "";
            }
        }
    }
}
