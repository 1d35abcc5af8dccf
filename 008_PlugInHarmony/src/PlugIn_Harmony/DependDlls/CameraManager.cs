/*
 * Sends requests for the SystemManagement.Camera contract through a ContractSender and turns the
 * reply into text. The methods without the Ex suffix only return a fixed not-supported message.
 * Each Ex method builds a ContractRequest object and blocks on TryToGetBrokerResponse with Wait.
 * It then serializes only the ContractResponse carried in the broker reply. If no usable reply
 * arrives it returns "no response", and if something throws it returns the exception message.
 */
using Evritra.Modern.ImController.ImClient.Models;
using Evritra.Modern.Utilities.Services;
using System;

namespace PlugIn_Harmony.DependDlls
{
    public class CameraManager
    {
        /// <summary>
        /// Shared by every Ex call on this instance. The sender creates its broker agent on the
        /// first request and reuses it after that.
        /// </summary>
        private ContractSender sender = new ContractSender();

        public CameraManager()
        {

        }

        public string isSupport()
        {
            return "No support here<Getting Data from calling imController>";
        }

        public string GetCameraStatus()
        {
            return "No support here<Getting Data from calling imController>";
        }

        public string SetCameraStatus(int state)
        {
            return "No support here<Getting Data from calling imController>";
        }

        //Implemented by Template ID LBGG - Gen 5
        public string isSupportEx()
        {
            ContractRequest contractRequest = new ContractRequest()
            {
                Name = "SystemManagement.Camera",
                Command = new ContractCommandRequest()
                {
                    Name = "Get-Capability",
                    RequestType = "",
                    Parameter = string.Empty
                }
            };

            string resResponse = "no response";
            try
            {
                // Wait blocks the calling thread through up to three tries inside ContractSender,
                // and each try is bounded by its own 120-second token.
                System.Threading.Tasks.Task<BrokerResponse> responseTask = sender.TryToGetBrokerResponse(contractRequest);
                responseTask.Wait();
                // Result is null when every try fails, and the reply then stays "no response".
                if (responseTask.Result != null)
                {
                    // Only the inner ContractResponse is serialized, not the whole broker envelope
                    // that ContractSender checked.
                    resResponse = Serializer.Serialize(responseTask.Result.Task.ContractResponse);
                }
            }
            catch (Exception e)
            {
                // A fault inside the awaited task reaches this catch wrapped in an
                // AggregateException, and that exception's message is what gets returned.
                resResponse = e.Message;
            }

            return resResponse;


        }

        //Implemented by Template ID LBGL - Gen 5
        public string GetCameraStatusEx()
        {
            ContractRequest contractRequest = new ContractRequest()
            {
                Name = "SystemManagement.Camera",
                Command = new ContractCommandRequest()
                {
                    Name = "Get-CameraControlSettings",
                    RequestType = "",
                    Parameter = string.Empty
                }
            };
            
            string resResponse = "no response";
            try
            {
                System.Threading.Tasks.Task<BrokerResponse> responseTask = sender.TryToGetBrokerResponse(contractRequest);
                responseTask.Wait();
                if (responseTask.Result != null)
                {
                    resResponse = Serializer.Serialize(responseTask.Result.Task.ContractResponse);
                }
            }
            catch (Exception e)
            {
                resResponse = e.Message;
            }

            return resResponse;

        }

        //Implemented by Template ID LBKG - Gen 5
        //type:: 0:Disable Front Camera  1:Enable Front Camera   2:Disable Rear Camera  3:Enable Rear Camera
        public string SetCameraStatusEx(int type)
        {
            // Mapping: 0 turns CameraPrivacyOn True for the front camera and 1 turns it False. 2
            // and 3 do the same for the rear camera. Disabling a camera therefore means privacy
            // True. Other values leave the parameter empty.
            string strPara = "";
            if (type == 0)
            {
                strPara = "<CameraRequest><CameraSettingList><Camera Location='Front'><Setting key='CameraPrivacyOn'>True</Setting></Camera></CameraSettingList></CameraRequest>";
            }
            else if (type == 1)
            {
                strPara = "<CameraRequest><CameraSettingList><Camera Location='Front'><Setting key='CameraPrivacyOn'>False</Setting></Camera></CameraSettingList></CameraRequest>";
            }

            // These are separate if statements, but the values are exclusive, so at most one
            // branch assigns strPara.
            if (type == 2)
            {
                strPara = "<CameraRequest><CameraSettingList><Camera Location='Rear'><Setting key='CameraPrivacyOn'>True</Setting></Camera></CameraSettingList></CameraRequest>";
            }

            if (type == 3)
            {
                strPara = "<CameraRequest><CameraSettingList><Camera Location='Rear'><Setting key='CameraPrivacyOn'>False</Setting></Camera></CameraSettingList></CameraRequest>";
            }

            ContractRequest contractRequest = new ContractRequest()
            {

                Name = "SystemManagement.Camera",
                Command = new ContractCommandRequest()
                {
                    Name = "Set-CameraControlSettings",
                    RequestType = "",
                    Parameter = strPara
                }
            };

            string resResponse = "no response";
            try
            {
            System.Threading.Tasks.Task<BrokerResponse> responseTask = sender.TryToGetBrokerResponse(contractRequest);
            responseTask.Wait();
            if (responseTask.Result != null)
            {
                resResponse = Serializer.Serialize(responseTask.Result.Task.ContractResponse);
            }
            // On success the method returns from inside the try. The final return is reached only
            // after an exception.
            return resResponse;

            }
            catch (Exception e)
            {
                resResponse = e.Message;
            }
            return resResponse;
        }



    }
}
