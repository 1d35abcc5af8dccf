/*
 * Sends a contract, command and payload request over an RpcClient and returns the raw reply. It
 * also lowercases JSON tokens so they can be compared without regard to case.
 */
using Evritra.Vantage;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json.Linq;

namespace PlugIn_Harmony
{
    public class VsGlobalVar
    {
        public static string HandleRequest(string contractNmae, string commandName, string payloadDesc = "")
        {
            try
            {
                string AADeviceID_NonFocus = "8EEFA2E8-D033-4A08-A484-139C0B09371D";
                RpcClient rpcClient = new RpcClient(AADeviceID_NonFocus);

                Request request = new Request { Contract = contractNmae, Command = commandName, Payload = payloadDesc };
                string response = rpcClient.MakeRequest(request.ToJson(), null, null);
                return response;
            }
            catch (System.Exception)
            {
                // Any exception, including one from the RpcClient constructor, yields null, so
                // null is the only failure signal.
                return null;
            }
        }

        public static string GetJsonLower(JToken jObject)
        {
            // A null token gives an empty string, so callers can compare without a null check.
            if (null == jObject)
                return "";

            return jObject.ToString().ToLower();
        }
    }
}
