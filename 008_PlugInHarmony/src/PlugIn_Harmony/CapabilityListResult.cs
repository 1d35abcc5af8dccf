/*
 * Maps the JSON property "capabilityList" onto an untyped field, with JSON round-tripping
 * inherited from Serialization.
 */
using Newtonsoft.Json;

namespace PlugIn_Harmony
{
    public sealed class CapabilityListResult : Serialization<CapabilityListResult>
    {
        [JsonProperty("capabilityList")]
        public object CapabilityList;
    }
}
