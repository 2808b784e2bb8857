/*
 * Turns a JSON message with "action" and "data" fields into an object. The raw text is kept in
 * _json, which the derived recording message returns from ToString.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Mibelix.WebScraping.Web
{
    /// <summary>
    /// Message enthält:
    /// JSON-Message als String
    /// Action (string)
    /// Data (string)
    /// </summary>
    class WebMessage
    {
        #region "Properties"

        public string Source { get; }

        public string Action { get; set; } = "";

        public string Data { get; set; } = "";
        #endregion


        #region "Fields"

        protected readonly string _json = "";
        #endregion


        #region "Constructor"

        public WebMessage(string json)
        {
            _json = json;
        }

        public static WebMessage ParseMessage(string json)
        {
            // Invalid JSON throws here, outside the try, and reaches the caller. A missing field
            // yields null, and a field that cannot be read as a string is caught below, storing
            // the exception text in Data.
            JObject obj = JObject.Parse(json);
            WebMessage message = new WebMessage(json);
            try
            {
                message.Action = obj.Value<string>("action");
                message.Data = obj.Value<string>("data");
            }
            catch (Exception ex)
            {
                message.Data = ex.ToString();
            }

            return message;
        }
        #endregion
    }
}
