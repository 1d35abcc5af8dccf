/*
 * Sealed payload carrying only an exception message, serialized under the JSON name "Message".
 */
using Newtonsoft.Json;
namespace VelraRo.PayloadTypes.Response
{
    public sealed class ExceptionResponse : Evritra.VantageService.Utilities.SerializeUtil.Serialization<ExceptionResponse>
    {
        [JsonProperty("Message")]
        public string Message { get; set; }
    }
}
