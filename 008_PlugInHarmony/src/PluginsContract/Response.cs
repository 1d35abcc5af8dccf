/*
 * Reply envelope deserialized from RpcClient output, plus the JSON base class that the
 * PluginsContract types use. Payload is a string that callers parse again into their own result
 * type, as IsSupportPrivacyData does with DeviceFilterResult.
 */
using System;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace PluginsContract {

    [ExcludeFromCodeCoverage]
    [JsonObject("response")]
    public sealed class Response : Serialization<Response> {
        [JsonProperty("type")]
        public ResponseType Type { get; set; }
        [Obsolete("Percentage is deprecated, Only for SUPlugin in the time being.")]
        [JsonProperty("percentage")]
        public int Percentage { get; set; }
        [JsonProperty("errorcode")]
        public int ErrorCode { get; set; }
        [JsonProperty("errordesc")]
        public string ErrorDesc { get; set; }
        [JsonProperty("payload")]
        public string Payload { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public abstract class Serialization<T> {

        /// <summary>
        /// Returns null for the text "null" and throws on null or malformed input, so callers check
        /// the result and catch exceptions.
        /// </summary>
        public static T FromJson(string jsonPayload) {
            return JsonConvert.DeserializeObject<T>(jsonPayload);
        }

        public string ToJson() {
            return JsonConvert.SerializeObject(this);
        }

        public string ToIntentedJson() {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
