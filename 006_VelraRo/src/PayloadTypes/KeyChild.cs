/*
 * One child entry of a KeyList: a RegistryKind, a name and a string value, serialized as "Type",
 * "Name" and "Value".
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System;

namespace VelraRo.PayloadTypes
{
    public class KeyChild : Serialization<KeyChild>
    {
        [JsonProperty("Type")]
        public RegistryKind Type { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Value")]
        public string Value { get; set; }
    }
}
