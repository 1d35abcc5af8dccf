// Stand-in for the maker's telemetry client. The telemetry server can't be had: each event is
// appended as one JSON line to LocalApplicationData\Evritra\Telemetry\events.jsonl.
using System.Threading.Tasks;
using Evritra.Stubs;
using Newtonsoft.Json;

namespace Evritra.VantageService.Utilities.TelemetryClient
{
    public class TelemetryLogger
    {
        private readonly string _product;
        private readonly string _version;
        private readonly string _appId;

        public TelemetryLogger(string product, string version, string appId)
        {
            _product = product;
            _version = version;
            _appId = appId;
        }

        public Task<bool> LogEvent(string eventName, object data, string userSid = null)
        {
            string line = JsonConvert.SerializeObject(new { product = _product, version = _version, appId = _appId, name = eventName, data });
            StubPaths.AppendLine(StubPaths.LocalData("Evritra", "Telemetry", "events.jsonl"), line);
            return Task.FromResult(true);
        }
    }
}
