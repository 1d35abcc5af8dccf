/*
 * Payload wrapping a list of KeyList entries under the JSON name "keyList"; the list starts null.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VelraRo.PayloadTypes
{
    public class RegistryRequestResponse : Serialization<RegistryRequestResponse>
    {
        [JsonProperty("keyList")]
        public List<KeyList> keyList { get; set; }
    }
}
