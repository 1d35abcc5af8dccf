/*
 * Maps the JSON property "items" onto an untyped field, with JSON round-tripping inherited from
 * Serialization.
 */
using Newtonsoft.Json;

namespace PlugIn_Harmony
{
    public sealed class ItemsResult : Serialization<ItemsResult>
    {
        [JsonProperty("items")]
        public object Items;
    }
}
