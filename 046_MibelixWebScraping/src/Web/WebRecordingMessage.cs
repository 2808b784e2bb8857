/*
 * Extends WebMessage with the element type and tag name, so recorded page events can be parsed
 * from JSON and compared. Equality looks only at action, tag name and data. ToString gives back
 * the original JSON, or "" for an instance made with the parameterless constructor.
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
    /// Type (string)
    /// TagName (string)
    /// </summary>
    class WebRecordingMessage : WebMessage, IEquatable<WebRecordingMessage>
    {
        #region "Properties"

        public string Type { get; set; }

        public string TagName { get; set; }
        #endregion


        #region "Constructor"

        public WebRecordingMessage() : base("")
        {
        }

        public WebRecordingMessage(string json) : base(json)
        {
        }

        public static new WebRecordingMessage ParseMessage(string json)
        {
            // Same parsing rules as WebMessage.ParseMessage: bad JSON throws to the caller, absent
            // fields become null, and a read failure puts the exception text into Data while
            // keeping the fields read so far.
            JObject obj = JObject.Parse(json);
            WebRecordingMessage message = new WebRecordingMessage(json);
            try
            {
                message.Action = obj.Value<string>("action");
                message.Type = obj.Value<string>("type");
                message.TagName = obj.Value<string>("tagName");
                message.Data = obj.Value<string>("data");
            }
            catch (Exception ex)
            {
                message.Data = ex.ToString();
            }

            return message;
        }

        /// <summary>
        /// Type is not compared, so two messages that differ only in type count as equal. The
        /// comparison is ordinal, and two null fields match.
        /// </summary>
        public bool Equals(WebRecordingMessage obj)
        {
            if (obj == null)
                return false;
            return string.Equals(Action, obj.Action) && string.Equals(TagName, obj.TagName) && string.Equals(Data, obj.Data);
        }

        public override string ToString()
        {
            return _json;
        }
        #endregion
    }
}
