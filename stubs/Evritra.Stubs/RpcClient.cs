// Stand-in for the maker's RPC client of the Vantage service: hands the JSON request to the
// stand-in service (VantageServiceHost) in the caller's process.
using Evritra.Stubs;

namespace Evritra.Vantage
{
    public class RpcClient
    {
        private readonly string _appId;

        public RpcClient(string appId)
        {
            _appId = appId;
        }

        public string MakeRequest(string request, object progress = null, object cancel = null)
        {
            return VantageServiceHost.Handle(request);
        }
    }
}
