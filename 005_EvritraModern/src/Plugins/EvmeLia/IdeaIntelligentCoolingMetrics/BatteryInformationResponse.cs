/*
 * Wraps the battery array returned for the Get-BatteryInformation request. The Serialization base
 * supplies FromJson, which BatteryUsageCollection uses on the response payload. In XML the array
 * sits inside a BatteryList element.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Plugins.EvmeLia.IdeaIntelligentCoolingMetrics
{
    [ExcludeFromCodeCoverage]
    [XmlRoot("BatteryInformationResponse", Namespace = null)]
    public sealed class BatteryInformationResponse : Serialization<BatteryInformationResponse>
    {
        [XmlArray("BatteryList")]
        [XmlArrayItem("BatteryInformation", typeof(BatteryInformation))]
        [JsonProperty("batteryList")]
        public BatteryInformation[] BatteryInformationList { get; set; }
    }
}
