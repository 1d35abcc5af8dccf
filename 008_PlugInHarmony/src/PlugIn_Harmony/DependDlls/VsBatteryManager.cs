/*
 * Queries and sets battery charge modes on the SystemManagement.BatteryMgmt service through
 * VsGlobalVar.HandleRequest, which takes and returns JSON. Each method reports through its int
 * result, which is 1 when no exception was thrown and 0 otherwise, and returns data through ref
 * parameters. Those parameters are reset first, so a caller's earlier values do not survive.
 * strResponse carries the raw response, or "null" when none arrived, and gets the exception
 * message appended on failure. The two readers accept a list that may or may not be nested under a
 * Capability or Setting object, then walk its key/value entries.
 */
using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using Evritra.VantageService.Utilities.Contract;

namespace PlugIn_Harmony.DependDlls
{
    [ExcludeFromCodeCoverage]
    class VsBatteryManager
    {
        public VsBatteryManager()
        {
        }

        /// <summary>
        /// Returns 1 with nSupportCM 1 only when ChargeMode-Storage is true and
        /// ChargeMode-StorageLimited is not; for example, both true gives 0, and a null response
        /// gives 1 with nSupportCM 0.
        /// </summary>
        public int VsIsSupportConservationMode(ref int nSupportCM, ref string strResponse)
        {
            nSupportCM = 0;
            strResponse = "null";
            bool SupportQB = false;
            bool SupportLS = false;
            try
            {
                string js = VsGlobalVar.HandleRequest("SystemManagement.BatteryMgmt", "Get-Capability", "");
                if (js != null)
                {
                    strResponse = js;
                    Response rsp = Response.FromJson(js);
                    if (rsp.Payload != null)
                    {
                        var caps = Serialization<CapabilityListResult>.FromJson(rsp.Payload).CapabilityList;
                        if (caps != null)
                        {
                            // The list is used as is unless its JSON text mentions Capability, in
                            // which case the inner Capability value is extracted first; either way
                            // the result is parsed below as a JSON array.
                            object cap = caps;
                            string ss = caps.ToString();
                            if (ss.Contains("Capability") || ss.Contains("capability"))
                            {
                                cap = Serialization<CapabilityResult>.FromJson(caps.ToString()).Capability;
                            }
                            if (cap != null)
                            {
                                foreach (var x in Newtonsoft.Json.Linq.JArray.Parse(cap.ToString()))
                                {
                                    // The explicit cast throws for an array element that is not an
                                    // object, and the catch turns that into a 0 result.
                                    Newtonsoft.Json.Linq.JObject jo = (Newtonsoft.Json.Linq.JObject)x;
                                    if (jo != null)
                                    {
                                        if (jo["key"] != null)
                                        {
                                            string key = jo["key"].ToString();
                                            if (key == "ChargeMode-Storage")
                                            {
                                                // If a key appears more than once, the last entry
                                                // wins, and the same holds for the reader below.
                                                SupportQB = (VsGlobalVar.GetJsonLower(jo["value"]) == "true");
                                            }
                                            else if (key == "ChargeMode-StorageLimited")
                                            {
                                                SupportLS = (VsGlobalVar.GetJsonLower(jo["value"]) == "true");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message is appended to whatever strResponse already held, giving "null,
                // Exception error: ..." if the request itself threw.
                strResponse += ", Exception error: " + ex.Message;
                return 0;
            }

            // This runs only after parsing completes, so an exception leaves nSupportCM at the 0
            // set at entry.
            nSupportCM = (SupportQB && !SupportLS) ? 1 : 0;
            return 1;
        }

        /// <summary>
        /// Collects the supported modes and the current mode as the raw ToString text of their
        /// values; entries with other keys are ignored, and a missing value leaves that string
        /// empty.
        /// </summary>
        public int VsGetBatteryChargeMode(ref string strSupportChargeMode, ref string strCurChargeMode, ref string strResponse)
        {
            strSupportChargeMode = "";
            strCurChargeMode = "";
            strResponse = "null";
            try
            {
                string js = VsGlobalVar.HandleRequest("SystemManagement.BatteryMgmt", "Get-BatteryChargeMode", "");
                if (js != null)
                {
                    strResponse = js;
                    Response rsp = Response.FromJson(js);
                    if (rsp.Payload != null)
                    {
                        var setting = Serialization<SettingListResult>.FromJson(rsp.Payload).SettingList;
                        if (setting != null)
                        {
                            object settings = setting;
                            string ss = setting.ToString();
                            // This follows the same unwrapping rule as
                            // VsIsSupportConservationMode, keyed on Setting instead of Capability.
                            if (ss.Contains("Setting") || ss.Contains("setting"))
                            {
                                settings = Serialization<SettingResult>.FromJson(setting.ToString()).Setting;
                            }
                            if (settings != null)
                            {
                                foreach (var x in Newtonsoft.Json.Linq.JArray.Parse(settings.ToString()))
                                {
                                    Newtonsoft.Json.Linq.JObject jo = (Newtonsoft.Json.Linq.JObject)x;
                                    if (jo != null)
                                    {
                                        if (jo["key"] != null)
                                        {
                                            string key = jo["key"].ToString();
                                            if (key == "Supported-BatteryChargeMode")
                                            {
                                                if (jo["value"] != null)
                                                {
                                                    strSupportChargeMode = jo["value"].ToString();
                                                }
                                            }
                                            else if (key == "BatteryChargeMode")
                                            {
                                                if (jo["value"] != null)
                                                {
                                                    strCurChargeMode = jo["value"].ToString();
                                                }
                                            }
                                        }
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

        public int VsSetBatteryChargeMode(int state, ref string strResponse)
        {
            strResponse = "null";

            string wantedMode = "";
            // States 0, 1 and 2 map to Normal, Quick and Storage; any other value sends an empty
            // mode string.
            if (state == 0)
            {
                wantedMode = "Normal";
            }
            else if (state == 1)
            {
                wantedMode = "Quick";
            }
            else if (state == 2)
            {
                wantedMode = "Storage";
            }
            // For state 1 this builds
            // {"SettingList":[{"key":"BatteryChargeMode","value":"Quick"}]}.
            string paraVal = "{\"SettingList\":[{\"key\":\"BatteryChargeMode\",\"value\":\"" + wantedMode + "\"}]}";

            try
            {
                string js = VsGlobalVar.HandleRequest("SystemManagement.BatteryMgmt", "Set-BatteryChargeMode", paraVal);
                // The response is stored but not parsed, so a result of 1 only means the request
                // returned without an exception.
                if (js != null)
                {
                    strResponse = js;
                }
            }
            catch (Exception ex)
            {
                strResponse += ", Exception error: " + ex.Message;
                return 0;
            }
            return 1;
        }
    }
}
