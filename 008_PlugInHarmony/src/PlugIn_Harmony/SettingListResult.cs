/*
 * Maps the JSON property "settingList" onto an untyped field, with JSON round-tripping inherited
 * from Serialization.
 */
using Newtonsoft.Json;

namespace PlugIn_Harmony
{
    public sealed class SettingListResult : Serialization<SettingListResult>
    {
        [JsonProperty("settingList")]
        public object SettingList;
    }
}
