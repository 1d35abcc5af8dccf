/*
 * Maps the JSON property "ctempSettings" onto an untyped field, with JSON round-tripping inherited
 * from Serialization.
 */
using Newtonsoft.Json;

namespace PlugIn_Harmony
{
    public sealed class CtempSettingsResult : Serialization<CtempSettingsResult>
    {
        [JsonProperty("ctempSettings")]
        public object CtempSettings;
    }
}
