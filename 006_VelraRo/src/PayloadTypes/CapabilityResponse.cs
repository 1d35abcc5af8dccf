/*
 * Result payload giving the BG install state, the ShowInTaskbar value and the add-in version,
 * serialized under the JSON names shown.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace VelraRo.PayloadTypes
{
    public class CapabilityResponse : Serialization<CapabilityResponse>
    {
        [JsonProperty("BGIsInstalled")]
        public bool BGIsInstalled { get; set; }

        [JsonProperty("ShowInTaskbar")]
        public int ShowInTaskbar { get; set; }

        [JsonProperty("AddinVersion")]
        public string AddinVersion { get; set; }

        /// <summary>
        /// Defaults are not installed and 0; AddinVersion stays null until set.
        /// </summary>
        public CapabilityResponse()
        {
            BGIsInstalled = false;
            ShowInTaskbar = 0;
        }
    }
}
