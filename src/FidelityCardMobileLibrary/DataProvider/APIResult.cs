using System.Collections.Generic;

namespace FidelityCardMobileLibrary.DataProvider {
    /// <summary>
    /// What every answer of the web API carries besides its data.
    /// </summary>
    public interface IAPIResult {
        /// <summary>
        /// "" when the call went through, else the server's or the connection's message.
        /// </summary>
        string ErrorMsg { get; set; }
        /// <summary>
        /// True when the server refused the session token.
        /// </summary>
        bool Unauthorized { get; set; }
    }

    public class APIResult : IAPIResult {
        public string ErrorMsg { get; set; } = "";
        [Newtonsoft.Json.JsonIgnore]
        public bool Unauthorized { get; set; }
    }

    /// <summary>
    /// A list answer: the list itself, carrying ErrorMsg.
    /// </summary>
    public class APIListResult<T> : List<T>, IAPIResult {
        public string ErrorMsg { get; set; } = "";
        public bool Unauthorized { get; set; }
    }
}
