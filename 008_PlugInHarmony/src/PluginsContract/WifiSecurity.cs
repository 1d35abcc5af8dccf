/*
 * Sends Wi-Fi security contract requests straight through a ContractSender broker, with no
 * reflection path and no fallback. Each method builds a ContractRequest for
 * "SystemManagement.WiFiSecurity", blocks until the task completes and returns the serialized
 * ContractResponse. Any exception, including one caused by a null response, comes back as the
 * exception message in place of a result, so callers get a string either way. Each instance uses
 * its own sender.
 */
using System.Threading.Tasks;
using Evritra.Modern.ImController.ImClient.Models;
using Evritra.Modern.Utilities.Services;
using PlugIn_Harmony.DependDlls;

namespace PluginsContract
{
    public class WifiSecurity
    {
        /// <summary>
        /// Each WifiSecurity instance creates its own sender, separate from the one GlobalVar
        /// shares.
        /// </summary>
        private ContractSender sender = new ContractSender();        

        public WifiSecurity()
        {
        }

        //SystemManagement.WiFiSecurity
        public string GetWifiSecurityStatusEx()
        {
            ContractRequest contractRequest = new ContractRequest
            {
                Name = "SystemManagement.WiFiSecurity",
                Command = new ContractCommandRequest
                {
                    Name = "Get-State",
                    RequestType = "",
                    Parameter = string.Empty
                }
            };

            string m_PipeResponse = "no response";
            try
            {
                var task = sender.TryToGetBrokerResponse(contractRequest);
                task.Wait();
                var response = task.Result;
                // Unlike GlobalVar.PluginInvokeEx2, this does not check for a null response;
                // dereferencing one throws, and the catch returns the exception's message.
                m_PipeResponse = Serializer.Serialize(response.Task.ContractResponse);
            }
            catch (System.Exception e)
            {
                m_PipeResponse = e.Message;
            }
            return m_PipeResponse;
        }

        public string SetWifiSecurityStatusEx(int type)
        {
            string strInput = "";
            // Only 0 turns the preference off. Every other value, including 2 or -1, turns it on,
            // unlike the audio setters, which send no setting for values other than 0 and 1.
            if (type == 0)//off
            {
                strInput = "<WiFiSecurityStateRequest><SettingList><Setting key='UserPreference'>false</Setting></SettingList></WiFiSecurityStateRequest>";
            }
            else//on
            {
                strInput = "<WiFiSecurityStateRequest><SettingList><Setting key='UserPreference'>true</Setting></SettingList></WiFiSecurityStateRequest>";
            }

            ContractRequest contractRequest = new ContractRequest
            {
                Name = "SystemManagement.WiFiSecurity",
                Command = new ContractCommandRequest
                {
                    Name = "Set-State",
                    RequestType = "",
                    Parameter = strInput
                }
            };

            string m_PipeResponse = "no response";
            try
            {
               
                // Wait blocks the caller, and a faulted task throws an AggregateException whose
                // message becomes the result.
                var task = sender.TryToGetBrokerResponse(contractRequest);
                task.Wait();
                var response = task.Result;
                m_PipeResponse = Serializer.Serialize(response.Task.ContractResponse);
            }
            catch (System.Exception e)
            {
                m_PipeResponse = e.Message;
            }
            return m_PipeResponse;
        }
        /// <summary>
        /// Follows the same pattern as GetWifiSecurityStatusEx, using the Get-WiFiAssessment
        /// command with no parameter.
        /// </summary>
        public string GetWifiAssessmentEx()
        {
            ContractRequest contractRequest = new ContractRequest
            {
                Name = "SystemManagement.WiFiSecurity",
                Command = new ContractCommandRequest
                {
                    Name = "Get-WiFiAssessment",
                    RequestType = "",
                    Parameter = string.Empty
                }
            };

            string m_PipeResponse = "no response";
            try
            {
                var task = sender.TryToGetBrokerResponse(contractRequest);
                task.Wait();
                var response = task.Result;
                m_PipeResponse = Serializer.Serialize(response.Task.ContractResponse);
            }
            catch (System.Exception e)
            {
                m_PipeResponse = e.Message;
            }
            return m_PipeResponse;
        }
    }
}
