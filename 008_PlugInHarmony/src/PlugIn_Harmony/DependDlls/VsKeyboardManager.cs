/*
 * Wraps keyboard requests to a local service behind methods that return an int status. Each method
 * sends a namespace, a command and a JSON argument string through VsGlobalVar.HandleRequest, and
 * keeps the raw reply in strResponse. The read methods then unwrap the reply's Payload, then a
 * list object, then an inner array of key/value objects, and set ref flags or strings from the
 * keys they recognise. Each method returns 1 when no exception was caught and 0 when one was, so 1
 * does not mean a feature was found. The methods share no state and need no call order.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.DeviceInformation.Smbios;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlugIn_Harmony.DependDlls
{
    /// <summary>
    /// Holds no state. Each public method first resets its ref outputs, so callers see 0, an empty
    /// string or "null" rather than stale values whenever a step finds nothing.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class VsKeyboardManager
    {
        public VsKeyboardManager() { }
        #region Service namespace "SystemManagement.Keyboard"
        /// <summary>
        /// Sends Get-Capability to SystemManagement.Keyboard and walks the Items array.
        /// nSupportKbbControl becomes 1 only when an entry with key KeyboardBacklightControl has a
        /// value that VsGlobalVar.GetJsonLower returns as exactly "true".
        /// </summary>
        public int VsIsSupportKbb(ref int nSupportKbbControl, ref string strResponse)
        {
            nSupportKbbControl = 0;
            // The literal text "null" keeps strResponse readable when the service returns nothing,
            // and gives the exception branch something to append to.
            strResponse = "null";
            try
            {
                string strGetResponse = VsGlobalVar.HandleRequest("SystemManagement.Keyboard", "Get-Capability", "");
                if (strGetResponse != null)
                {
                    strResponse = strGetResponse;
                    // Each unwrap step below is null-guarded. A missing Payload, CapabilityList or
                    // Items leaves nSupportKbbControl at 0, yet the method still returns 1.
                    string payload = Evritra.VantageService.Utilities.Contract.Response.FromJson(strGetResponse).Payload;
                    if (payload != null)
                    {
                        var capabilityList = Serialization<CapabilityListResult>.FromJson(payload).CapabilityList;
                        if (capabilityList != null)
                        {
                            // The list object is turned back into JSON text with ToString and
                            // parsed again as ItemsResult, so the nested object must hold the
                            // array that ItemsResult maps to Items.
                            var items = Serialization<ItemsResult>.FromJson(capabilityList.ToString()).Items;
                            if (items != null)
                            {
                                JArray parameters = JArray.Parse(items.ToString());
                                foreach (var individual in parameters)
                                {
                                    // The hard cast throws InvalidCastException for any array
                                    // element that is not a JSON object. The catch turns that into
                                    // a 0 return, so a single non-object element ends the whole
                                    // read.
                                    JObject jsonInd = (JObject)individual;
                                    if (jsonInd is null)
                                    {
                                        continue;
                                    }
                                    // The loop never breaks, so if several entries carry this key
                                    // the last one decides the flag.
                                    if (jsonInd["key"] != null && jsonInd["key"].ToString() == "KeyboardBacklightControl")
                                    {
                                        string strValue = VsGlobalVar.GetJsonLower(jsonInd["value"]);
                                        nSupportKbbControl = (strValue == "true") ? 1 : 0;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The message is added to whatever strResponse holds. That gives "null, Exception
                // error: ..." when the request itself threw, or the raw reply followed by the
                // message when parsing threw.
                strResponse = strResponse + ", Exception error: " + e.Message;
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Sends Get-Backlight and walks the Setting array inside SettingList. The raw value text
        /// of the KeyboardBacklightLevel and KeyboardBacklightStatus entries is copied into the two
        /// ref strings without lowercasing; a missing key leaves its string empty.
        /// </summary>
        public int VsGetKbbStatus(ref string strKbbLevel, ref string strKbbStatus, ref string strResponse)
        {
            strKbbLevel = "";
            strKbbStatus = "";
            strResponse = "null";
            try
            {
                string strGetResponse = VsGlobalVar.HandleRequest("SystemManagement.Keyboard", "Get-Backlight", "");
                if (strGetResponse != null)
                {
                    strResponse = strGetResponse;
                    string payload = Evritra.VantageService.Utilities.Contract.Response.FromJson(strGetResponse).Payload;
                    if (payload != null)
                    {
                        var settingsList = Serialization<SettingListResult>.FromJson(payload).SettingList;
                        if (settingsList != null)
                        {
                            // The SettingList object is parsed a second time as SettingResult to
                            // reach its Setting array. A reply that carries Items instead of
                            // Setting yields nothing here, unlike the KBDManager readers further
                            // down.
                            var settings = Serialization<SettingResult>.FromJson(settingsList.ToString()).Setting;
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
                                        if (key == "KeyboardBacklightLevel")
                                        {
                                            if (jsonInd["value"] != null)
                                            {
                                                // ToString on a JSON string value gives its text
                                                // without quotes, for example Level_1. A nested
                                                // object or array would come back as its JSON text
                                                // instead.
                                                strKbbLevel = (jsonInd["value"]).ToString();
                                            }
                                        }
                                        else if (key == "KeyboardBacklightStatus")
                                        {
                                            if (jsonInd["value"] != null)
                                            {
                                                strKbbStatus = (jsonInd["value"]).ToString();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                strResponse = strResponse + ", Exception error: " + e.Message;
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Turns state into a level name using the mapping in the comment below and sends it as
        /// KeyboardBacklightStatus via Set-Backlight. The reply is stored but not parsed, so a
        /// return of 1 only means no exception occurred.
        /// </summary>
        public int VsSetKbbStatus(int state, ref string strResponse)
        {
            strResponse = "null";
            string strLevel = "";
            //Off=0,Level_1=1,Level_2=2,Auto=3,DisabledOff=4
            if (state == 0)
            {
                strLevel = "Off";
            }
            else if (state == 1)
            {
                strLevel = "Level_1";
            }
            else if (state == 2)
            {
                strLevel = "Level_2";
            }
            else if (state == 3)
            {
                strLevel = "Auto";
            }
            else if (state == 4)
            {
                strLevel = "DisabledOff";
            }
            // The body is built by concatenation. For state 3 it is
            // {"settingList":[{"setting":[{"key":"KeyboardBacklightStatus","value":"Auto"}]}]}.
            // These property names are camel-case, unlike the Set-FnLockStatus and
            // Set-KBDManagerSettings bodies in this class.
            string strArgs = "{\"settingList\":[" +
                                                    "{\"setting\":[" +
                                                        "{\"key\":\"KeyboardBacklightStatus\",\"value\":\"" + strLevel + "\"}" +
                                                        "]" +
                                                    "}" + "]}";
            try
            {
                string strGetResponse = VsGlobalVar.HandleRequest("SystemManagement.Keyboard", "Set-Backlight", strArgs);
                if (strGetResponse != null)
                {
                    // The reply is kept only for the caller to inspect; nothing here checks it for
                    // a failure indication.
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

        #region Service namespace "SystemManagement.Keyboard" for Variant machines
        /// <summary>
        /// Uses the same Get-Capability request and Items walk as VsIsSupportKbb, but reads the
        /// PrimeKey and FnLock entries, each set to 1 only for a value of "true". Each method sends
        /// its own request, so a caller that wants all three capability flags queries the service
        /// twice.
        /// </summary>
        public int VsGetIdeaKBDCapability(ref int nSupportPrimeKey, ref int nSupportFnLock, ref string strResponse)
        {
            nSupportPrimeKey = 0;
            nSupportFnLock = 0;
            strResponse = "null";
            try
            {
                string strGetResponse = VsGlobalVar.HandleRequest("SystemManagement.Keyboard", "Get-Capability", "");
                if (strGetResponse != null)
                {
                    strResponse = strGetResponse;
                    string payload = Evritra.VantageService.Utilities.Contract.Response.FromJson(strGetResponse).Payload;
                    if (payload != null)
                    {
                        var capabilityList = Serialization<CapabilityListResult>.FromJson(payload).CapabilityList;
                        if (capabilityList != null)
                        {
                            var items = Serialization<ItemsResult>.FromJson(capabilityList.ToString()).Items;
                            if (items != null)
                            {
                                JArray parameters = JArray.Parse(items.ToString());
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
                                        if (key == "PrimeKey")
                                        {
                                            string strValue = VsGlobalVar.GetJsonLower(jsonInd["value"]);
                                            nSupportPrimeKey = (strValue == "true") ? 1 : 0;
                                        }
                                        else if (key == "FnLock")
                                        {
                                            string strValue = VsGlobalVar.GetJsonLower(jsonInd["value"]);
                                            nSupportFnLock = (strValue == "true") ? 1 : 0;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                strResponse = strResponse + ", Exception error: " + e.Message;
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Sends Get-PrimeKey. nFnIsPrimeKey is set to 1 only when the PrimeKey setting's value
        /// comes back from GetJsonLower as "fnkey"; any other value, or no such entry, gives 0.
        /// </summary>
        public int VsGetIdeaPrimeKeySettings(ref int nFnIsPrimeKey, ref string strResponse)
        {
            nFnIsPrimeKey = 0;
            strResponse = "null";
            try
            {
                string strGetResponse = VsGlobalVar.HandleRequest("SystemManagement.Keyboard", "Get-PrimeKey", "");
                if (strGetResponse != null)
                {
                    strResponse = strGetResponse;
                    string payload = Evritra.VantageService.Utilities.Contract.Response.FromJson(strGetResponse).Payload;
                    if (payload != null)
                    {
                        var settingsList = Serialization<SettingListResult>.FromJson(payload).SettingList;
                        if (settingsList != null)
                        {
                            var settings = Serialization<SettingResult>.FromJson(settingsList.ToString()).Setting;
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
                                    if (jsonInd["key"] != null && jsonInd["key"].ToString() == "PrimeKey")
                                    {
                                        string strValue = VsGlobalVar.GetJsonLower(jsonInd["value"]);
                                        nFnIsPrimeKey = (strValue == "fnkey") ? 1 : 0;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                strResponse = strResponse + ", Exception error: " + e.Message;
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Sends Get-FnLockStatus to SystemManagement.Keyboard. nFnLocked is 1 only when the FnLock
        /// setting's value is "true".
        /// </summary>
        public int VsGetIdeaFnLockStatus(ref int nFnLocked, ref string strResponse)
        {
            nFnLocked = 0;
            strResponse = "null";
            try
            {
                string strGetResponse = VsGlobalVar.HandleRequest("SystemManagement.Keyboard", "Get-FnLockStatus", "");
                if (strGetResponse != null)
                {
                    strResponse = strGetResponse;
                    string payload = Evritra.VantageService.Utilities.Contract.Response.FromJson(strGetResponse).Payload;
                    if (payload != null)
                    {
                        var settingsList = Serialization<SettingListResult>.FromJson(payload).SettingList;
                        if (settingsList != null)
                        {
                            var settings = Serialization<SettingResult>.FromJson(settingsList.ToString()).Setting;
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
                                    if (jsonInd["key"] != null && jsonInd["key"].ToString() == "FnLock")
                                    {
                                        string strValue = VsGlobalVar.GetJsonLower(jsonInd["value"]);
                                        nFnLocked = (strValue == "true") ? 1 : 0;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                strResponse = strResponse + ", Exception error: " + e.Message;
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Sends FnLock as the string "False" for state 0 or "True" for state 1 through
        /// Set-FnLockStatus. As with the other setters, the reply is stored but not parsed.
        /// </summary>
        public int VsSetIdeaFnLockStatus(int state, ref string strResponse)
        {
            strResponse = "null";
            string strFnLock = "";
            if (state == 0)
            {
                strFnLock = "False";
            }
            else if (state == 1)
            {
                strFnLock = "True";
            }
            // This body uses the capitalised SettingList and Setting names. For state 1 it reads
            // {"SettingList":[{"Setting":[{"key":"FnLock","value":"True"}]}]}.
            string strArgs = "{\"SettingList\":[" +
                                                    "{\"Setting\":[" +
                                                        "{\"key\":\"FnLock\",\"value\":\"" + strFnLock + "\"}" +
                                                        "]" +
                                                    "}" + "]}";
            try
            {
                string strGetResponse = VsGlobalVar.HandleRequest("SystemManagement.Keyboard", "Set-FnLockStatus", strArgs);
                if (strGetResponse != null)
                {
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

        #region Service namespace "SystemManagement.KBDManager" for Think machines
        /// <summary>
        /// Queries the SystemManagement.KBDManager namespace instead of SystemManagement.Keyboard
        /// and reports three capability flags. The PrimaryFunction entry feeds nSupportPrimeKey,
        /// and FnLock and FnStickKey feed their own flags; each flag is 1 only for the value
        /// "true".
        /// </summary>
        public int VsGetThinkKBDCapability(ref int nSupportPrimeKey, ref int nSupportFnLock, ref int nSupportFnStickKey, ref string strResponse)
        {
            nSupportPrimeKey = 0;
            nSupportFnLock = 0;
            nSupportFnStickKey = 0;
            strResponse = "null";
            try
            {
                string strGetResponse = VsGlobalVar.HandleRequest("SystemManagement.KBDManager", "Get-Capability", "");
                if (strGetResponse != null)
                {
                    strResponse = strGetResponse;
                    string payload = Evritra.VantageService.Utilities.Contract.Response.FromJson(strGetResponse).Payload;
                    if (payload != null)
                    {
                        var capabilityList = Serialization<CapabilityListResult>.FromJson(payload).CapabilityList;
                        if (capabilityList != null)
                        {
                            // The array is looked up first as CapabilityResult's Capability and,
                            // only when that is null, as ItemsResult's Items. Replies of either
                            // shape can therefore be read, and Capability wins if both are
                            // present.
                            var capability = Serialization<CapabilityResult>.FromJson(capabilityList.ToString()).Capability;
                            if (capability == null)
                            {
                                capability = Serialization<ItemsResult>.FromJson(capabilityList.ToString()).Items;
                            }
                            if (capability != null)
                            {
                                JArray parameters = JArray.Parse(capability.ToString());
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
                                        if (key == "PrimaryFunction")
                                        {
                                            string strValue = VsGlobalVar.GetJsonLower(jsonInd["value"]);
                                            nSupportPrimeKey = (strValue == "true") ? 1 : 0;
                                        }
                                        else if (key == "FnLock")
                                        {
                                            string strValue = VsGlobalVar.GetJsonLower(jsonInd["value"]);
                                            nSupportFnLock = (strValue == "true") ? 1 : 0;
                                        }
                                        else if (key == "FnStickKey")
                                        {
                                            string strValue = VsGlobalVar.GetJsonLower(jsonInd["value"]);
                                            nSupportFnStickKey = (strValue == "true") ? 1 : 0;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                strResponse = strResponse + ", Exception error: " + e.Message;
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Sends Get-KBDManagerSettings to SystemManagement.KBDManager. PrimaryFunction sets
        /// nFnIsPrimeKey to 1 only for the value "select", while FnLock and FnStickKey use "true".
        /// </summary>
        public int VsGetThinkKBDSettings(ref int nFnIsPrimeKey, ref int nFnLocked, ref int nThinkFnSticked, ref string strResponse)
        {
            nFnIsPrimeKey = 0;
            nFnLocked = 0;
            nThinkFnSticked = 0;
            strResponse = "null";
            try
            {
                string strGetResponse = VsGlobalVar.HandleRequest("SystemManagement.KBDManager", "Get-KBDManagerSettings", "");
                if (strGetResponse != null)
                {
                    strResponse = strGetResponse;
                    string payload = Evritra.VantageService.Utilities.Contract.Response.FromJson(strGetResponse).Payload;
                    if (payload != null)
                    {
                        var settingsList = Serialization<SettingListResult>.FromJson(payload).SettingList;
                        if (settingsList != null)
                        {
                            var settings = Serialization<SettingResult>.FromJson(settingsList.ToString()).Setting;
                            // As in the capability reader, this falls back to an Items array when
                            // the Setting member is absent.
                            if (settings == null)
                            {
                                settings = Serialization<ItemsResult>.FromJson(settingsList.ToString()).Items;
                            }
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
                                        if (key == "PrimaryFunction")
                                        {
                                            string strValue = VsGlobalVar.GetJsonLower(jsonInd["value"]);
                                            nFnIsPrimeKey = (strValue == "select") ? 1 : 0;
                                        }
                                        else if (key == "FnLock")
                                        {
                                            string strValue = VsGlobalVar.GetJsonLower(jsonInd["value"]);
                                            nFnLocked = (strValue == "true") ? 1 : 0;
                                        }
                                        else if (key == "FnStickKey")
                                        {
                                            string strValue = VsGlobalVar.GetJsonLower(jsonInd["value"]);
                                            nThinkFnSticked = (strValue == "true") ? 1 : 0;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                strResponse = strResponse + ", Exception error: " + e.Message;
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Sends the same FnLock body as VsSetIdeaFnLockStatus, but as Set-KBDManagerSettings to
        /// the SystemManagement.KBDManager namespace.
        /// </summary>
        public int VsSetThinkFnLockStatus(int state, ref string strResponse)
        {
            strResponse = "null";
            string strFnLock = "";
            if (state == 0)
            {
                strFnLock = "False";
            }
            else if (state == 1)
            {
                strFnLock = "True";
            }
            string strArgs = "{\"SettingList\":[" +
                                                    "{\"Setting\":[" +
                                                        "{\"key\":\"FnLock\",\"value\":\"" + strFnLock + "\"}" +
                                                        "]" +
                                                    "}" + "]}";
            try
            {
                string strGetResponse = VsGlobalVar.HandleRequest("SystemManagement.KBDManager", "Set-KBDManagerSettings", strArgs);
                if (strGetResponse != null)
                {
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
