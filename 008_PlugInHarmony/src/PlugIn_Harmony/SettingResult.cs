/*
 * Maps the JSON property "setting" onto an untyped field, with JSON round-tripping inherited from
 * Serialization.
 */
using Newtonsoft.Json;

namespace PlugIn_Harmony
{
    public sealed class SettingResult : Serialization<SettingResult>
    {
        [JsonProperty("setting")]
        public object Setting;
    }
}
