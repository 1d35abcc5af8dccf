/*
 * Reads and sets the automatic keyboard-backlight options by sending requests to the
 * "SystemManagement.SmartSense" target through VsGlobalVar.HandleRequest. It follows the same
 * contract as VsPrivacyGuardManager: outputs are reset to 0 and "null", the raw reply is echoed in
 * strResponse, and the method returns 1 unless an exception occurs.
 */
using Evritra.Modern.ImController.ImClient;
using Evritra.Modern.Utilities;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.Vantage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics.CodeAnalysis;

namespace PlugIn_Harmony.DependDlls
{
    [ExcludeFromCodeCoverage]
    public class VsSmartSenseManager
    {
        public VsSmartSenseManager()
        {
        }


        /// <summary>
        /// Sets nIsAutoModeEnabled and nIsAutoModeOn to 1 when the matching entry's GetJsonLower
        /// value is "true", otherwise 0. SettingList itself is parsed as the key/value array, with
        /// no inner Setting layer as in the PrivacyGuard reader. A non-object element throws, and
        /// the method returns 0.
        /// </summary>
        public int VsGetAutoKbbStatus(ref int nIsAutoModeEnabled, ref int nIsAutoModeOn, ref string strResponse)
        {
            nIsAutoModeEnabled = 0;
            nIsAutoModeOn = 0;
            strResponse = "null";

            try
            {
                string getAutoKBDBacklightSetting = VsGlobalVar.HandleRequest("SystemManagement.SmartSense", "Get-AutoKBDBacklight", "");
                if (getAutoKBDBacklightSetting != null)
                {
                    strResponse = getAutoKBDBacklightSetting;
                    string payload = Response.FromJson(getAutoKBDBacklightSetting).Payload;
                    if (payload != null)
                    {
                        object settingListStr = Serialization<SettingListResult>.FromJson(payload).SettingList;
                        if (settingListStr != null)
                        {
                            JArray arr = JArray.Parse(settingListStr.ToString());
                            foreach (JObject obj in arr)
                            {
                                if (obj != null && obj["key"] != null)
                                {
                                    string key = obj["key"].ToString();
                                    if (key == "IsAutoModeEnabled")
                                    {
                                        string jsonValue = VsGlobalVar.GetJsonLower(obj["value"]);
                                        nIsAutoModeEnabled = (jsonValue == "true" ? 1 : 0);
                                    }
                                    else if (key == "IsAutoModeOn")
                                    {
                                        string jsonValue = VsGlobalVar.GetJsonLower(obj["value"]);
                                        nIsAutoModeOn = (jsonValue == "true" ? 1 : 0);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                strResponse += ", Exception error: " + ex.Message;
                return 0;
            }
            return 1;
        }


        /// <summary>
        /// Writes IsAutoModeOn through Set-SmartSenseSetting: state 0 sends "False", 1 sends
        /// "True", and any other state sends an empty value. For state 1 the body is
        /// {"SettingList":[{"Setting":[{"key":"IsAutoModeOn","value":"True"}]}]}.
        /// </summary>
        public int VsSetSmartSenseStatus(int state, ref string strResponse)
        {
            strResponse = "null";

            string stateValue = "";
            if (state == 0)
            {
                stateValue = "False";
            }
            else if (state == 1)
            {
                stateValue = "True";
            }

            string inputString = "{\"SettingList\":[{\"Setting\":[{\"key\":\"IsAutoModeOn\",\"value\":\"" + stateValue + "\"}]}]}";
            try
            {
                string setSmartSenseStatus = VsGlobalVar.HandleRequest("SystemManagement.SmartSense", "Set-SmartSenseSetting", inputString);
                if (setSmartSenseStatus != null)
                {
                    // The reply is not parsed, so an error reported inside it still returns 1.
                    strResponse = setSmartSenseStatus;
                }
            }
            catch (Exception ex)
            {
                // If HandleRequest throws, strResponse still holds "null", so the result becomes
                // "null, Exception error: " plus the message.
                strResponse += ", Exception error: " + ex.Message;
                return 0;
            }
            return 1;
        }
    }

}
