/*
 * Groups KeyChild entries under one location string, serialized as "location" and "KeyChildren";
 * both start null.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VelraRo.PayloadTypes
{
    public class KeyList : Serialization<KeyList>
    {
        [JsonProperty("location")]
        public string location { get; set; }

        [JsonProperty("KeyChildren")]
        public List<KeyChild> KeyChildren { get; set; }
    }
}
