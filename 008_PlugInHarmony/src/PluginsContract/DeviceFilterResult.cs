/*
 * Holds the "result" value of a device-filter payload, which IsSupportPrivacyData compares with
 * "enabled".
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace PluginsContract
{
    [ExcludeFromCodeCoverage]
    public sealed class DeviceFilterResult : Serialization<DeviceFilterResult>
    {        
        [JsonProperty("result")]
        public object Result;
    }
}
