/*
 * Reads privacy data from two sources. IsSupportPrivacyData asks the device-filter contract over
 * RpcClient whether the privacy tab is enabled. GetPrivacyDataFromWidgetJson reads widget_data
 * JSON files from package folders under local app data: GetWidgetJsonByFigleaf fills four counters
 * from the first folder, and only when that yields nothing does the method fall through to
 * GetWidgetJsonByVantage for the second or third. Both readers take numbers from a "counters"
 * object through GetTokenValue, which maps a missing value to -1, so -1 in any output means "not
 * read". Progress is written to Trace throughout.
 */
using System.Diagnostics.CodeAnalysis;
using System;
using System.Diagnostics;

using Evritra.Vantage;
using System.IO;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace PluginsContract
{
    [ExcludeFromCodeCoverage]
    public sealed class ReadWidgetJson
    {
        public ReadWidgetJson()
        {            
        }

        public int IsSupportPrivacyData()
        {
            // Returns 1 only when the filter's result is exactly the string "enabled", with
            // matching case. A null reply, null payload, null result, other text or any exception
            // gives 0.
            Trace.WriteLine("BGIcon - IsSupportPrivacyData #1");
            try
            {
                string AADeviceID_NonFocus = "8EEFA2E8-D033-4A08-A484-139C0B09371D";
                RpcClient rpcClient = new RpcClient(AADeviceID_NonFocus);

                // The payload is itself JSON carried as a string, so the reply's payload has to be
                // parsed a second time below.
                PluginsContract.Request req = new PluginsContract.Request { Contract = "Utilities.DeviceFilter", Command = "calc", Payload = "{\"var\":\"HypothesisGroups.PrivacyTab\"}" };
                string response = rpcClient.MakeRequest(req.ToJson(), null, null);
                if (null != response)
                {
                    Trace.WriteLine("BGIcon - IsSupportPrivacyData #2 response=" + response);
                    PluginsContract.Response res = PluginsContract.Response.FromJson(response);
                    string sPayload = res.Payload;
                    if (null != sPayload)
                    {
                        // If sPayload is the text "null", FromJson returns null and reading
                        // devObj.Result throws; the catch turns that into 0.
                        DeviceFilterResult devObj = DeviceFilterResult.FromJson(sPayload);

                        if (null != devObj.Result)
                        {
                            Trace.WriteLine("BGIcon - IsSupportPrivacyData #3 result=" + devObj.Result.ToString() );
                            if (devObj.Result.ToString() == "enabled")
                                return 1;
                            else
                                return 0;
                        }
                        else
                        {
                            Trace.WriteLine("BGIcon - IsSupportPrivacyData #4 result=null @@@");
                        }
                    }
                    else
                    {
                        Trace.WriteLine("BGIcon - IsSupportPrivacyData #5 Response.FromJson(response).Payload = null");
                    }
                }
            }
            catch(Exception e)
            {
                Trace.WriteLine("BGIcon - IsSupportPrivacyData #6 cause exception!!! Message=" + e.Message);
            }
            return 0;
        }

        public int GetPrivacyDataFromWidgetJson(
                  ref int vanBreachedAccountsScan,
                  ref int vanWebsiteTrackersScan,
                  ref int vanNonPrivatePasswordsScan,
                  ref int figAccountMonitoredForBreaches,
                  ref int figAccountsMaskedEmails,
                  ref int figTrackingToolBlocked,
                  ref int figSitesConnectedPrivately
                   )
        {
            // Returns 2 when the first file gave at least one counter, 1 when a later file did,
            // and 0 when nothing usable was found. It returns -1 on an exception in this method or
            // in a later-file read. The fig outputs are written only from the first file, and the
            // van outputs only from the second or third.
            Trace.WriteLine("BGIcon - begin to retrieve json data..");

            // All seven outputs start at -1, so any counter that is not found stays at -1 for the
            // caller.
            vanBreachedAccountsScan = -1;
            vanWebsiteTrackersScan = -1;
            vanNonPrivatePasswordsScan = -1;
            figAccountMonitoredForBreaches = -1;
            figAccountsMaskedEmails = -1;
            figSitesConnectedPrivately = -1;
            figTrackingToolBlocked = -1;
            string strAppData;

            try
            {
                strAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (null == strAppData)
                {
                    Trace.WriteLine("BGIcon - null == strAppData");
                    return 0;
                }

                string strJsonFile_Figleaf = strAppData + @"\Packages\Evritra.FigLeaf_e83k4pgknp69a\LocalState\widget_data";
                string strJsonFile_VantageRetail = strAppData + @"\Packages\E046963F.EvritraCompanion_k1h2ywk1493x8\LocalState\widget_data";
                string strJsonFile_VantageDev = strAppData + @"\Packages\E046963F.EvritraCompanionBeta_k1h2ywk1493x8\LocalState\widget_data";

                // Each path is tried first without an extension, and if that file is absent the
                // ".json" name is used instead. Existence is checked again below, so a file
                // missing under both names is simply skipped.
                if (false == File.Exists(strJsonFile_Figleaf))
                    strJsonFile_Figleaf = strJsonFile_Figleaf + ".json";
                if (false == File.Exists(strJsonFile_VantageRetail))
                    strJsonFile_VantageRetail = strJsonFile_VantageRetail + ".json";
                if (false == File.Exists(strJsonFile_VantageDev))
                    strJsonFile_VantageDev = strJsonFile_VantageDev + ".json";
                
                
                Trace.WriteLine("BGIcon - begin to read file...");

                int result = -1;
                if (true == File.Exists(strJsonFile_Figleaf))
                {
                    result = GetWidgetJsonByFigleaf(strJsonFile_Figleaf, ref figAccountMonitoredForBreaches, ref figAccountsMaskedEmails, ref figTrackingToolBlocked, ref figSitesConnectedPrivately);
                }
                // Only a result of 2 stops here. A 0 or -1 from the first file falls through to
                // the other files, so its -1 is not returned, and the fig outputs may still hold
                // values read before an exception.
                if (2 == result)
                    return result;

                // The second path wins over the third; the third is read only when the second file
                // is absent under both names.
                if (true == File.Exists(strJsonFile_VantageRetail))
                {
                    return GetWidgetJsonByVantage(strJsonFile_VantageRetail, ref vanBreachedAccountsScan, ref vanWebsiteTrackersScan, ref vanNonPrivatePasswordsScan);
                }
                else if (true == File.Exists(strJsonFile_VantageDev))
                {
                    return GetWidgetJsonByVantage(strJsonFile_VantageDev, ref vanBreachedAccountsScan, ref vanWebsiteTrackersScan, ref vanNonPrivatePasswordsScan);                    
                }
            }
            catch(Exception e)
            {
                Trace.WriteLine("BGIcon - @@@@Exception Message=" + e.Message);
                return -1;
            }       
            // Reached when the first file did not give 2 and neither later file exists.
            return 0;
        }

        //result: -1:exception 0:fail 2:figleaf
        private int GetWidgetJsonByFigleaf(string strJsonFile, ref int accountsMonitoredForBreaches, ref int accountsMaskedEmails, ref int trackersBlocked, ref int sitesConnectedPrivately)
        {
            // Reads the four counters under the top-level "counters" object into the ref outputs.
            // A counter absent from the file sets its output to -1 through GetTokenValue, while a
            // missing "counters" object leaves all four as the caller passed them.
            Trace.WriteLine("BGIcon - fig #1 file=" + strJsonFile);
            if (false == File.Exists(strJsonFile))
                return 0;

            try
            {
                Trace.WriteLine("BGIcon - fig #2 try begin");
                using (StreamReader oFile = File.OpenText(strJsonFile))
                {
                    Trace.WriteLine("BGIcon - fig #3 OpenText successful");
                    using (JsonTextReader oReader = new JsonTextReader(oFile))
                    {
                        Trace.WriteLine("BGIcon - fig #4 JsonTextReader successful");
                        // The root has to be a JSON object and "counters" has to be an object. An
                        // array root or a non-object "counters" fails the cast, and the method
                        // returns -1.
                        JToken jToken = ((JObject)JToken.ReadFrom(oReader))["counters"];
                        if (null != jToken)
                        {
                            Trace.WriteLine("BGIcon - fig #5 PropertyName = counters exist");
                            JObject _jObject = (JObject)jToken;
                            if (null != _jObject)
                            {
                                Trace.WriteLine("BGIcon - fig #6 convert...");
                                accountsMonitoredForBreaches = GetTokenValue(_jObject["accountsMonitoredForBreaches"]);
                                accountsMaskedEmails = GetTokenValue(_jObject["accountsMaskedEmails"]);
                                trackersBlocked = GetTokenValue(_jObject["trackersBlocked"]);
                                sitesConnectedPrivately = GetTokenValue(_jObject["sitesConnectedPrivately"]);
                                Trace.WriteLine("BGIcon - fig #7 read file successful@@@@@@@@@@");
                            }
                        }                        
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("BGIcon - fig #8.... @@@@Exception Message=" + ex.Message);
                return -1;
            }

            // Returns 0 only when all four counters are negative. Example: counters
            // {"accountsMaskedEmails":"3"} sets that output to 3 and the other three to -1, so the
            // result is 2. A counter stored as "-5" counts as missing.
            if ( (accountsMonitoredForBreaches < 0) && (accountsMaskedEmails < 0) && (trackersBlocked < 0)
                 && (sitesConnectedPrivately < 0) )
                 return 0;

            return 2;
        }

        //result: -1:exception 0:fail 1:vantage
        private int GetWidgetJsonByVantage(string strJsonFile, ref int breachedAccountsScan, ref int websiteTrackersScan, ref int nonPrivatePasswordsScan)
        {
            // Reads the same "counters" object as GetWidgetJsonByFigleaf but with three other
            // counter names, and returns 1 instead of 2 on success.
            Trace.WriteLine("BGIcon - van #1 file=" + strJsonFile);
            if (false == File.Exists(strJsonFile))
                return 0;

            try
            {
                Trace.WriteLine("BGIcon - van #2 try begin");
                using (StreamReader oFile = File.OpenText(strJsonFile))
                {
                    Trace.WriteLine("BGIcon - van #3 OpenText successful");
                    using (JsonTextReader oReader = new JsonTextReader(oFile))
                    {
                        Trace.WriteLine("BGIcon - van #4 JsonTextReader successful");
                        JToken jToken = ((JObject)JToken.ReadFrom(oReader))["counters"];
                        if (null != jToken)
                        {
                            Trace.WriteLine("BGIcon - van #5 PropertyName = counters exist");
                            JObject _jObject = (JObject)jToken;
                            if (null != _jObject)
                            {
                                Trace.WriteLine("BGIcon - van #6 convert...");
                                breachedAccountsScan = GetTokenValue(_jObject["breachedAccountsScan"]);
                                websiteTrackersScan = GetTokenValue(_jObject["websiteTrackersScan"]);
                                nonPrivatePasswordsScan = GetTokenValue(_jObject["nonPrivatePasswordsScan"]);
                                Trace.WriteLine("BGIcon - van #7 read file successful@@@@@@@@@@");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("BGIcon - van #8.... @@@@Exception Message=" + ex.Message);
                return -1;
            }
            
            // Example: {"counters":{"websiteTrackersScan":0}} gives 0 for that counter and -1 for
            // the others, so the result is 1; a zero counts as read.
            if ( (breachedAccountsScan < 0) && (websiteTrackersScan < 0) && (nonPrivatePasswordsScan < 0) )
                return 0;
            
            return 1;
        }

        private int GetTokenValue(JToken token)
        {
            // Converts a counter to int through its string form, so both 7 and "7" give 7. A
            // missing token or a JSON null gives -1. Text that is not a whole number, such as
            // "abc" or 2.5, makes Int32.Parse throw, and the calling reader then returns -1.
            if (null != token)
            {
                string tVal = token.Value<String>();
                if (null != tVal)
                {
                    Trace.WriteLine("BGIcon - val #1.... tVal == " + tVal.ToString());
                    return Int32.Parse(tVal.ToString());
                }
                Trace.WriteLine("BGIcon - val #2.... tVal == null");
            }
            else
            {
                Trace.WriteLine("BGIcon - val #3.... token == null");
            }
            return -1;
        }
    }
}
