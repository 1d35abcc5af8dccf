// Stand-in for the maker's service contract types: the JSON request and response that pass
// between a client and the Vantage service.
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Evritra.VantageService.Utilities.Contract
{
    public enum ResponseType
    {
        None,
        FINAL
    }

    public class Request : Serialization<Request>
    {
        [JsonProperty("contract")]
        public string Contract { get; set; }

        [JsonProperty("command")]
        public string Command { get; set; }

        [JsonProperty("payload")]
        public string Payload { get; set; }
    }

    public class Response : Serialization<Response>
    {
        [JsonProperty("type")]
        public ResponseType Type { get; set; }

        [JsonProperty("errorcode")]
        public int ErrorCode { get; set; }

        [JsonProperty("errordesc")]
        public string ErrorDesc { get; set; }

        [JsonProperty("payload")]
        public string Payload { get; set; }
    }
}
