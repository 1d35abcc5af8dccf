/*
 * Queries and changes the PrivacyGuard feature by sending string requests to the
 * "SystemManagement.KBDManager" target through VsGlobalVar.HandleRequest. The two read methods
 * unwrap the JSON reply layer by layer: first the Response payload, then a list property, then an
 * array of key/value objects. They turn the "PrivacyGuard" and "PrivacyGuardOnPassword" entries
 * into 0/1 flags. The two write methods build a one-setting JSON body by concatenation. Every
 * method first resets its outputs, passes the raw reply back through strResponse, and returns 1
 * unless an exception was thrown, in which case it returns 0 with the message appended to
 * strResponse.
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
using System.Linq;

namespace PlugIn_Harmony.DependDlls
{
    [ExcludeFromCodeCoverage]
    class VsPrivacyGuardManager
    {
        public VsPrivacyGuardManager()
        {
        }


        /// <summary>
        /// Reports whether the device advertises PrivacyGuard and its on-password variant as 1 or
        /// 0. A return of 1 only means no exception occurred: a null reply, payload, list or items
        /// value skips the parsing and leaves both flags at 0.
        /// </summary>
        public int VsIsSupportPrivacyGuard(ref int nSupportPG, ref int nSupportPGPassword, ref string strResponse)
        {
            nSupportPG = 0;
            nSupportPGPassword = 0;
            // This is the literal text "null", not a null reference, so callers always receive a
            // string; an exception before any reply gives "null, Exception error: ..." .
            strResponse = "null";

            try
            {
                // get privacyguard capability
                string getPrivacyGuardCapability = VsGlobalVar.HandleRequest("SystemManagement.KBDManager", "Get-PrivacyGuardCapability", "");
                if (getPrivacyGuardCapability != null)
                {
                    // The reply is stored before parsing, so a later parse exception appends its
                    // message after the raw reply.
                    strResponse = getPrivacyGuardCapability;
                    // get response string
                    string payload = Response.FromJson(getPrivacyGuardCapability).Payload;
                    if (payload != null)
                    {
                        // Serialize the response to the object
                        object capabilityList = Serialization<CapabilityListResult>.FromJson(payload).CapabilityList;
                        if (capabilityList != null)
                        {
                            object items = capabilityList;
                            // Three shapes are accepted: a list wrapped in Items, a list wrapped
                            // in Capability, or the bare array. The test is a substring search
                            // over the whole serialized text, so any occurrence of "items", even
                            // inside a value, selects the Items branch.
                            if (capabilityList.ToString().Contains("Items") || capabilityList.ToString().Contains("items"))
                            {
                                items = Serialization<ItemsResult>.FromJson(capabilityList.ToString()).Items;
                            }
                            else if (capabilityList.ToString().Contains("Capability") || capabilityList.ToString().Contains("capability"))
                            {
                                items = Serialization<CapabilityResult>.FromJson(capabilityList.ToString()).Capability;
                            }
                            if (items != null)
                            {
                                JArray arr = JArray.Parse(items.ToString());
                                // Each element is cast to JObject, so an element that is not an
                                // object throws and the method returns 0; if a key repeats, the
                                // last matching entry wins.
                                foreach (JObject obj in arr)
                                {
                                    if (obj != null && obj["key"] != null)
                                    {
                                        string key = obj["key"].ToString();
                                        if (key == "PrivacyGuard")
                                        {
                                            string jsonValue = VsGlobalVar.GetJsonLower(obj["value"]);
                                            // Only a GetJsonLower result equal to "true" gives 1;
                                            // every other string gives 0.
                                            nSupportPG = (jsonValue == "true" ? 1 : 0);
                                        }
                                        else if (key == "PrivacyGuardOnPassword")
                                        {
                                            string jsonValue = VsGlobalVar.GetJsonLower(obj["value"]);
                                            nSupportPGPassword = (jsonValue == "true" ? 1 : 0);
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


        /// <summary>
        /// Reads the current on/off state using the same 0/1 rules as VsIsSupportPrivacyGuard. The
        /// reply path is fixed, with no substring detection: Payload, then SettingList, then
        /// Setting, then the key/value array.
        /// </summary>
        public int VsGetPrivacyGuardStatus(ref int nPrivacyGuardOn, ref int nPrivacyGuardPasswordOn, ref string strResponse)
        {
            nPrivacyGuardOn = 0;
            nPrivacyGuardPasswordOn = 0;
            strResponse = "null";

            try
            {
                string getPrivacyGuardSetting = VsGlobalVar.HandleRequest("SystemManagement.KBDManager", "Get-PrivacyGuardSettings", "");
                if (getPrivacyGuardSetting != null)
                {
                    strResponse = getPrivacyGuardSetting;
                    string payload = Response.FromJson(getPrivacyGuardSetting).Payload;
                    if (payload != null)
                    {
                        object settingListStr = Serialization<SettingListResult>.FromJson(payload).SettingList;
                        if (settingListStr != null)
                        {
                            // The SettingList text is deserialized a second time to reach its
                            // Setting property.
                            object settings = Serialization<SettingResult>.FromJson(settingListStr.ToString()).Setting;
                            if (settings != null)
                            {
                                JArray arr = JArray.Parse(settings.ToString());
                                foreach (JObject obj in arr)
                                {
                                    if (obj != null && obj["key"] != null)
                                    {
                                        string key = obj["key"].ToString();
                                        if (key == "PrivacyGuard")
                                        {
                                            string value = VsGlobalVar.GetJsonLower(obj["value"]);
                                            nPrivacyGuardOn = (value == "true" ? 1 : 0);
                                        }
                                        else if (key == "PrivacyGuardOnPassword")
                                        {
                                            string value = VsGlobalVar.GetJsonLower(obj["value"]);
                                            nPrivacyGuardPasswordOn = (value == "true" ? 1 : 0);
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


        /// <summary>
        /// Switches PrivacyGuard off for state 0 and on for state 1. Unlike
        /// VsSetPrivacyGuardOnPasswordStatus, it sends the value as "0" or "1" rather than
        /// "False"/"True".
        /// </summary>
        public int VsSetPrivacyGuardStatus(int state, ref string strResponse)
        {
            strResponse = "null";

            string stateValue = "";
            // Any state other than 0 or 1 leaves stateValue empty, so the request still goes out
            // with "value":"".
            if (state == 0)
            {
                stateValue = "0";
            }
            else if (state == 1)
            {
                stateValue = "1";
            }

            // stateValue can only be "", "0" or "1", so it never holds a quote. For state 1 the
            // body is {"SettingList":[{"Setting":[{"key":"PrivacyGuard","value":"1"}]}]}.
            string inputString = "{\"SettingList\":[{\"Setting\":[{\"key\":\"PrivacyGuard\",\"value\":\"" + stateValue + "\"}]}]}";
            try
            {
                string setPrivacyGuardStatus = VsGlobalVar.HandleRequest("SystemManagement.KBDManager", "Set-PrivacyGuardSettings", inputString);
                // The reply is passed back unparsed, so an error reported inside it still returns
                // 1.
                if (setPrivacyGuardStatus != null)
                {
                    strResponse = setPrivacyGuardStatus;
                }
            }
            catch (Exception ex)
            {
                // If HandleRequest throws, strResponse still holds "null", so the result reads
                // "null, Exception error: " followed by the message.
                strResponse += ", Exception error: " + ex.Message;
                return 0;
            }
            return 1;
        }


        /// <summary>
        /// Sends the same Set-PrivacyGuardSettings request for the PrivacyGuardOnPassword key, with
        /// state 0 sent as "False" and 1 as "True"; other states send an empty value.
        /// </summary>
        public int VsSetPrivacyGuardOnPasswordStatus(int state, ref string strResponse)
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

            string inputString = "{\"SettingList\":[{\"Setting\":[{\"key\":\"PrivacyGuardOnPassword\",\"value\":\"" + stateValue + "\"}]}]}";
            try
            {
                string setPrivacyGuardStatus = VsGlobalVar.HandleRequest("SystemManagement.KBDManager", "Set-PrivacyGuardSettings", inputString);
                if (setPrivacyGuardStatus != null)
                {
                    strResponse = setPrivacyGuardStatus;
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
