/*
 * Maps the JSON property "settings" onto an untyped field, with JSON round-tripping inherited from
 * Serialization.
 */
using Newtonsoft.Json;

namespace PlugIn_Harmony
{
    public sealed class SettingsResult : Serialization<SettingsResult>
    {
        [JsonProperty("settings")]
        public object Settings;
    }
}
