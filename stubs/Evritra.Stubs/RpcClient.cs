// Stand-in for the maker's RPC client of the Vantage service. No Vantage service answers here.
using System;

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
            throw new InvalidOperationException("no Vantage service answers");
        }
    }
}
