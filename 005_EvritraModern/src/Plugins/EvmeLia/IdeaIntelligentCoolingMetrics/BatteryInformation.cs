/*
 * Describes one battery as plain strings, mapped to camel-case JSON keys and Pascal-case XML
 * elements. Capacities and dates stay text here. BatteryUsageCollection converts them to numbers
 * and a DateTime, so a non-numeric value fails there rather than during deserialization. The JSON
 * key firstUseDate pairs with the XML element FirstUsedDate.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace Evritra.Modern.Plugins.EvmeLia.IdeaIntelligentCoolingMetrics
{
    [ExcludeFromCodeCoverage]
    [XmlRoot("BatteryInformation", Namespace = null)]
    public sealed class BatteryInformation
    {
        [JsonProperty("batterySlotNumber")]
        [XmlElement("BatterySlotNumber")]
        public string BatterySlotNumber { get; set; }

        [JsonProperty("cycleCount")]
        [XmlElement("CycleCount")]
        public string CycleCount { get; set; }

        [JsonProperty("fullChargeCapacity")]
        [XmlElement("FullChargeCapacity")]
        public string FullChargeCapacity { get; set; }

        [JsonProperty("designCapacity")]
        [XmlElement("DesignCapacity")]
        public string DesignCapacity { get; set; }

        [JsonProperty("firstUseDate")]
        [XmlElement("FirstUsedDate")]
        public string FirstUsedDate { get; set; }

        [JsonProperty("manufactureDate")]
        [XmlElement("ManufactureDate")]
        public string ManufactureDate { get; set; }
    }
}
