/*
 * Maps the JSON property "capability" onto an untyped field, with JSON round-tripping inherited
 * from Serialization.
 */
using Newtonsoft.Json;

namespace PlugIn_Harmony
{
    public sealed class CapabilityResult : Serialization<CapabilityResult>
    {
        [JsonProperty("capability")]
        public object Capability;
    }
}
