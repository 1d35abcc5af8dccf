/*
 * Request envelope serialized as a flat JSON object with "contract", "command" and "payload" keys.
 * Payload is a string, so structured data travels as escaped JSON text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Diagnostics.CodeAnalysis;

namespace PluginsContract {
    [ExcludeFromCodeCoverage]
    [JsonObject("request")]
    public sealed class Request : Serialization<Request> {
        [JsonProperty("contract")]
        public string Contract { get; set; }
        [JsonProperty("command")]
        public string Command { get; set; }
        [JsonProperty("payload")]
        public string Payload { get; set; }
    }
}
