/*
 * Reads and changes the eye-mode and colour-temperature settings of the
 * SystemManagement.VisionProtection service through VsGlobalVar.HandleRequest. It follows the same
 * ref-output, raw-reply and 0/1 status pattern as the other managers. Both public methods add an
 * OsVersion setting of False and a Source setting chosen by nIsVantage3x. Reading the Capability
 * value also probes the file system: IsPluginSupportWhiteList looks for a manifest file or a
 * plugin DLL whose version must exceed a fixed reference. That answer switches which set of codes
 * nSupportEyeMode uses.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.IO;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.DeviceInformation.Smbios;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlugIn_Harmony.DependDlls
{
    [ExcludeFromCodeCoverage]
    public class VsPaperDisplayManager
    {
        public VsPaperDisplayManager() { }
        #region Service namespace "SystemManagement.VisionProtection/PaperDisplay"
        private bool IsNewEcmPlugin(string strFilePath)
        {
            try
            {
                Version strVerionRef = new Version("1.2.92.14");

                Version pluginVersion = new Version(System.Diagnostics.FileVersionInfo.GetVersionInfo(strFilePath).FileVersion);

                if (pluginVersion > strVerionRef)
                {
                    return true;
                }          
            }
            catch (Exception) { return false; }
            return false;
        }

        /// <summary>
        /// Checks paths under CommonApplicationData in a fixed order, with no caching. If the
        /// manifest exists, the answer is true. Otherwise the x64 DLL, when present, decides by its
        /// version and the x86 DLL is never examined; the x86 DLL decides only when the x64 one is
        /// absent.
        /// </summary>
        private bool IsPluginSupportWhiteList()
        {
            string strCommonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string strProductionLocation = strCommonAppData + "\\Evritra\\Vantage\\Addins\\SmartInteractAddin\\AddinManifest.xml"; //Harmony white list is exist or not? delivered with Vantage38.3.35.37

            string strEcmpluginX64 = strCommonAppData + "\\Evritra\\ImController\\Plugins\\EvritraVisionProtectionPlugin\\x64\\EvritraVisionProtectionPlugin.dll";
            string strEcmpluginX86 = strCommonAppData + "\\Evritra\\ImController\\Plugins\\EvritraVisionProtectionPlugin\\x86\\EvritraVisionProtectionPlugin.dll";

            if (File.Exists(strProductionLocation))
            {
                return true;
            }
            if (File.Exists(strEcmpluginX64))
            {
                return IsNewEcmPlugin(strEcmpluginX64);   //Harmony white list is exist or not? delivered with the latest ECM plugin
            }
            if (File.Exists(strEcmpluginX86))
            {
                return IsNewEcmPlugin(strEcmpluginX86);    //Harmony white list is exist or not? delivered with the latest ECM plugin
            }
            return false;
        }

        /// <summary>
        /// Sends Get-CTempSettings and reads the Settings array under CtempSettings. EyeModeState
        /// and APICapability map to 0/1, ColorTemperature to an int, and Capability to a support
        /// code. nIsEyeModeInSchedule is 1 only when InSchedule and MyScheduleState are both true.
        /// </summary>
        public int VsGetEyeCareModeStatus(int nIsVantage3x, ref int nEyeModeStatus, ref int nEyeModeColorTemperature, ref int nIsEyeModeInSchedule, ref int nIsAPICapability, ref int nSupportEyeMode, ref string strResponse)
        {
            nEyeModeStatus = 0;
            nEyeModeColorTemperature = 0;
            nIsEyeModeInSchedule = 0;
            nIsAPICapability = 0;
            nSupportEyeMode = 0;
            strResponse = "null";
            bool bInSchedule = false;
            bool bMySchduleState = false;
            // The Source entry defaults to BG3.X. Any nIsVantage3x other than 0 keeps that
            // default, and only 0 switches it to BG.
            string strArgsSource = "{\"key\":\"Source\",\"preview\":\"\",\"value\":\"BG3.X\"}";

            if (nIsVantage3x == 0)
            {
                strArgsSource = "{\"key\":\"Source\",\"preview\":\"\",\"value\":\"BG\"}";
            }
            // For nIsVantage3x 0 the request is
            // {"ctempSettings":{"settings":[{"key":"OsVersion","preview":"","value":"False"},{"key":"Source","preview":"","value":"BG"}]}}.
            string strArgs = "{\"ctempSettings\":{\"settings\":[" +
                                    "{\"key\":\"OsVersion\",\"preview\":\"\",\"value\":\"False\"}," +
                                    strArgsSource +
                                    "]}}";
            try
            {
                string strGetResponse = VsGlobalVar.HandleRequest("SystemManagement.VisionProtection", "Get-CTempSettings", strArgs);
                if (strGetResponse != null)
                {
                    strResponse = strGetResponse;
                    string payload = Evritra.VantageService.Utilities.Contract.Response.FromJson(strGetResponse).Payload;
                    if (payload != null)
                    {
                        var ctempSettingsList = Serialization<CtempSettingsResult>.FromJson(payload).CtempSettings;
                        if (ctempSettingsList != null)
                        {
                            var settings = Serialization<SettingsResult>.FromJson(ctempSettingsList.ToString()).Settings;
                            if (settings != null)
                            {
                                JArray parameters = JArray.Parse(settings.ToString());
                                foreach (var individual in parameters)
                                {
                                    JObject jsonInd = (JObject)individual;
                                    if (jsonInd is null)
                                    {
                                        continue;
                                    }
                                    if (jsonInd["key"] != null)
                                    {
                                        string key = (jsonInd["key"]).ToString();
                                        if (key == "EyeModeState")
                                        {
                                            string strValue = VsGlobalVar.GetJsonLower(jsonInd["value"]);
                                            nEyeModeStatus = (strValue == "true") ? 1 : 0;
                                        }
                                        else if (key == "ColorTemperature")
                                        {
                                            string strValue = VsGlobalVar.GetJsonLower(jsonInd["value"]);
                                            // Convert.ToInt32 gives 0 for a null string and throws
                                            // FormatException for non-numeric text, which the
                                            // catch turns into a 0 return. A value of "4500" gives
                                            // 4500.
                                            nEyeModeColorTemperature = Convert.ToInt32(strValue);
                                        }
                                        else if (key == "InSchedule")
                                        {
                                            bInSchedule = (VsGlobalVar.GetJsonLower(jsonInd["value"]) == "true");
                                        }
                                        else if (key == "MyScheduleState")
                                        {
                                            bMySchduleState = (VsGlobalVar.GetJsonLower(jsonInd["value"]) == "true");
                                        }
                                        else if (key == "APICapability")
                                        {
                                            string strValue = VsGlobalVar.GetJsonLower(jsonInd["value"]);
                                            nIsAPICapability = (strValue == "true") ? 1 : 0;
                                        }
                                        else if (key == "Capability")
                                        {
                                            // The "true" test runs first and sets 1. Without the
                                            // whitelist, "support" gives 1 and either spelling of
                                            // not-available gives 2. With it, "support" gives 3,
                                            // not-available gives 4 and "notsupport" gives 5. Any
                                            // other value keeps the "true" result, so "true" stays
                                            // 1 and unknown text stays 0.
                                            string strValue = VsGlobalVar.GetJsonLower(jsonInd["value"]);
                                            nSupportEyeMode = (strValue == "true") ? 1 : 0;

                                            // This runs the file checks again for every Capability
                                            // entry in the reply.
                                            if (!IsPluginSupportWhiteList())
                                            {
                                                if ((strValue == "support"))
                                                {
                                                    nSupportEyeMode = 1;
                                                }
                                                else if ((strValue == "notavaliable" || strValue == "notavailable"))
                                                {
                                                    nSupportEyeMode = 2;
                                                }
                                            }
                                            else
                                            {
                                                if ((strValue == "support"))
                                                {
                                                    nSupportEyeMode = 3;
                                                }
                                                else if ((strValue == "notavaliable" || strValue == "notavailable"))
                                                {
                                                    nSupportEyeMode = 4;
                                                }
                                                else if ((strValue == "notsupport"))
                                                {
                                                    nSupportEyeMode = 5;
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                }

                // Computed after the loop, so the order of InSchedule and MyScheduleState in the
                // array does not matter. It is also reached when the reply or payload is null,
                // which gives 0.
                nIsEyeModeInSchedule = ((bInSchedule & bMySchduleState) ? 1 : 0);
            }
            catch (Exception e)
            {
                strResponse = strResponse + ", Exception error: " + e.Message;
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Builds one Set-CTempSettings request whose middle entries depend on state. States 0 and
        /// 1 set EyeModeState, 2 sets IsReset, 3 sets DisplayCTReset, 4 turns MyScheduleState off,
        /// and 5 sends five entries at once. Any other value, including negatives, is sent as
        /// ColorTemperature, so state 4500 sends "4500".
        /// </summary>
        public int VsSetEyeCareModeStatus(int state, int nIsVantage3x, ref string strResponse)
        {
            strResponse = "null";
            string strArgsSource = "{\"key\":\"Source\",\"preview\":\"\",\"value\":\"BG3.X\"}";
            if (nIsVantage3x == 0)
            {
                strArgsSource = "{\"key\":\"Source\",\"preview\":\"\",\"value\":\"BG\"}";
            }

            string strState = "";
            if (state == 0)
            {
                // Each state fragment ends with a comma because the Source entry always follows
                // it, which keeps the array valid JSON.
                strState = "{\"key\":\"EyeModeState\",\"preview\":\"\",\"value\":\"False\"},";
            }
            else if (state == 1)
            {
                strState = "{\"key\":\"EyeModeState\",\"preview\":\"\",\"value\":\"True\"},";
            }
            else if (state == 2)    //Reset
            {
                strState = "{\"key\":\"IsReset\",\"preview\":\"\",\"value\":\"True\"},";
            }
            else if (state == 3)    //DisplayCTReset
            {
                strState = "{\"key\":\"DisplayCTReset\",\"preview\":\"\",\"value\":\"True\"},";
            }
            else if (state == 4)    //MyScheduleState
            {
                strState = "{\"key\":\"MyScheduleState\",\"preview\":\"\",\"value\":\"False\"},";
            }
            else if (state == 5)    //DisableECM
            {
                // All five entries travel in one array in this order, so one request both resets
                // the display settings and asks for RemoveECM.
                strState = "{\"key\":\"DisplayCTReset\",\"preview\":\"\",\"value\":\"True\"}," +
                                            "{\"key\":\"EyeModeState\",\"preview\":\"\",\"value\":\"False\"}," +
                                            "{\"key\":\"MyScheduleState\",\"preview\":\"\",\"value\":\"False\"}," +
                                            "{\"key\":\"IsReset\",\"preview\":\"\",\"value\":\"True\"}," +
                                            "{\"key\":\"RemoveECM\",\"preview\":\"\",\"value\":\"True\"},";
            }
            else
            {
                strState = "{\"key\":\"ColorTemperature\",\"preview\":\"\",\"value\":\"" + state.ToString() + "\"},";
            }
            // For state 1 with nIsVantage3x 1 the settings array holds OsVersion False,
            // EyeModeState True and Source BG3.X, in that order.
            string strArgs = "{\"ctempSettings\":{\"settings\":[" +
                                    "{\"key\":\"OsVersion\",\"preview\":\"\",\"value\":\"False\"}," +
                                    strState +
                                    strArgsSource +
                                    "]}}";
            try
            {
                string strGetResponse = VsGlobalVar.HandleRequest("SystemManagement.VisionProtection", "Set-CTempSettings", strArgs);
                if (strGetResponse != null)
                {
                    // As in the keyboard setters, the reply is stored but not parsed, so a return
                    // of 1 only means no exception reached the catch.
                    strResponse = strGetResponse;
                }
            }
            catch (Exception e)
            {
                strResponse = strResponse + ", Exception error: " + e.Message;
                return 0;
            }
            return 1;
        }

        #endregion
    }
}
