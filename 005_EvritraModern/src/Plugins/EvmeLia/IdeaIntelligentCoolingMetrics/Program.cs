/*
 * Runs as a command-line tool that turns its first argument into one telemetry event, but only
 * when the user's metrics setting is "1". The argument "BatteryUsage" hands off to
 * BatteryUsageCollection. Any other argument must hold four comma- or bar-separated parts: a
 * packed mode word, the last mode's start time, the event time and a session id. Main decodes the
 * mode word into current and last mode names through GetModeString and classifies the switch
 * through GetSwitchWay. It maps the ITS version from HKEY_LOCAL_MACHINE and stores each attribute
 * in a shared dictionary. That dictionary is written out as a JSON array of name/value pairs and
 * logged through EventLogger.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Text;
using Evritra.Modern.MetircsLibWrapper;
using Evritra.Modern.Plugins.EvmeLia.IdeaIntelligentCoolingMetrics.Services;
using Microsoft.Win32;
using LogUtil = Evritra.VantageService.Utilities.LogUtil;

namespace Evritra.Modern.Plugins.EvmeLia.IdeaIntelligentCoolingMetrics
{
    public class Program
    {
        /// <summary>
        /// Holds 3, 4 or 5 from ITSVersion, or 0 when the version is unknown, in which case Main
        /// stops before building the event.
        /// </summary>
        private static int _nITSVersion = 0;
        public static class ITSNames
        {
            public const string SessinId = "SessinId";
            public const string CurrentMode = "CurrentMode";
            public const string LastMode = "LastMode";
            public const string LastModeStartTime = "LastModeStartTime";
            public const string Event_time = "Event_time";
            public const string ModeSwitchWay = "ModeSwitchWay";
            public const string ITSVersion = "ITSVersion";
        }
        /// <summary>
        /// Doubled braces are literal braces in String.Format, so inserting X as the first argument
        /// yields {"ITS_status": [X]}.
        /// </summary>
        private static string _attributeStatusFormat = "{{\"ITS_status\": [{0}]}}";
        /// <summary>
        /// Each pair ends with a comma, and Main trims the final one before wrapping the pairs.
        /// </summary>
        private static string _attributeFormat = "{{\"name\":\"{0}\",\"value\":\"{1}\"}},";
        /// <summary>
        /// Main fills this once per run. A second fill in the same process would throw, because
        /// Dictionary.Add rejects repeated keys.
        /// </summary>
        private static Dictionary<string, string> _attributesDictionary = new Dictionary<string, string>();

        /// <summary>
        /// Each early exit logs a line and returns, and the catch logs any exception's message. The
        /// only visible result is the log and the telemetry event.
        /// </summary>
        private static void Main(string[] args)
        {
            LogUtil.Logger.Setup("IdeaIntelligentCoolingMetrics");
            LogUtil.Logger.Info("BGXX 0. enter main....xxxxxx");
            //we don't collect any metrics for ITS, if the option is OFF
            if (!IsAllowCollectMetrics())
            {
                LogUtil.Logger.Info("It\'s not allowed to collect metrics");
                return;
            }

            try
            {
                string strLaunchArgs = (args.Length > 0) ? args[0] : "";
                LogUtil.Logger.Info(string.Format("Receiving event length = {0}, arguememt = {1}", args.Length, strLaunchArgs));
                if (args.Length <= 0)
                {
                    LogUtil.Logger.Info("error input: args.Length <= 0");
                    return;
                }

                LogUtil.Logger.Info("BGXX 1. args=" + strLaunchArgs);
                // The match is exact and case-sensitive. Any other argument continues to the
                // mode-word path.
                if (strLaunchArgs == @"BatteryUsage")
                {
                    LogUtil.Logger.Info("BGXX 1. ---collect BatteryUsage");
                    var colectbattery = new BatteryUsageCollection();
                    if (colectbattery != null) { colectbattery.GetBatteryUsage(); }
                    return;
                }

                //exepmple   args[0]========="1152921775227001968,1660317597943,1660317681537,1113120300"
                //*******unpack data**begin*******
                char[] delimiterChars = { ',', '|' };
                // Empty parts are kept and still count toward the four. An empty or non-numeric
                // first or third part makes Convert.ToUInt64 throw, and the catch below handles
                // it.
                string[] words = strLaunchArgs.Split(delimiterChars);
                if (words.Length != 4)
                {
                    LogUtil.Logger.Info("error args list: strLaunchArgs.Length != 4");
                    return;
                }

                // The version is read only after the argument has the right shape, so a malformed
                // argument never opens the HKEY_LOCAL_MACHINE key.
                _nITSVersion = ITSVersion();
                if (_nITSVersion == 0)
                {
                    LogUtil.Logger.Info("error ITS version: 0 == _nITSVersion");
                    return;
                }
                bool suspendFlag = false;
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(300)))
                {
                    UInt64 nMode = Convert.ToUInt64(words[0]);
                    // The current mode's flags sit 30 bits above the last mode's in the same word,
                    // so shifting right by 30 aligns them with the bits GetModeString tests. The
                    // switch-way flag at bit 60 lands on bit 30, which GetModeString ignores.
                    string strCurMode = GetModeString(nMode >> 30);
                    // The unshifted word works here because GetModeString reads only bits 0 to 10
                    // and 29, all below the current mode's block.
                    string strLastMode = GetModeString(nMode);
                    string strModeSwitchWay = GetSwitchWay(words[0], words[2]);
                    // A version of 5 or more gives "5.0", 4 gives "4.0", and 3 gives "3.0"; 0 was
                    // ruled out above.
                    string strITSversion = (5 <= _nITSVersion) ? "5.0" : ((4 <= _nITSVersion) ? "4.0" : "3.0");
                    // The mode strings are comma-joined lists, so this equality holds only when
                    // SESSIONOUT is the sole flag in that half of the word.
                    if (strCurMode == @"SESSIONOUT" || strLastMode == @"SESSIONOUT")
                    {
                        suspendFlag = true;
                    }
                    _attributesDictionary.Add(ITSNames.SessinId, words[3]);
                    _attributesDictionary.Add(ITSNames.CurrentMode, strCurMode);
                    _attributesDictionary.Add(ITSNames.LastMode, strLastMode);
                    _attributesDictionary.Add(ITSNames.LastModeStartTime, words[1]);
                    _attributesDictionary.Add(ITSNames.Event_time, words[2]);
                    _attributesDictionary.Add(ITSNames.ModeSwitchWay, strModeSwitchWay);
                    _attributesDictionary.Add(ITSNames.ITSVersion, strITSversion);
                }
                //*******unpack data**end*******

                if (suspendFlag)
                {
                    LogUtil.Logger.Info("warning: don't handle SESSIONOUT event currently");
                    return;
                }

                //*****collect event data***********
                LogUtil.Logger.Info("BGXX 2. try to record event...._nITSVersion=" + _nITSVersion.ToString());
                var sb = new StringBuilder();
                var sb0 = new StringBuilder();
                foreach (var attribute in _attributesDictionary)
                {
                    sb0.AppendFormat(_attributeFormat, attribute.Key, attribute.Value);
                }

                // TrimEnd removes only the comma after the last pair, so two pairs end up as
                // {...},{...} inside the brackets.
                sb.AppendFormat(_attributeStatusFormat, sb0.ToString().TrimEnd(','));
                var userEvent = EventFactory.CreateIdeaITSStatusEvent(sb.ToString());
                EventLogger.Instance.Log(userEvent);
                LogUtil.Logger.Info("Recording event data: " + sb.ToString());
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("Exception error@@@ message = " + ex.Message);
            }
        }

        /// <summary>
        /// Appends strCur when bit nBit of nMode is set, adding a comma only when strLast already
        /// holds a name. With bits 0 and 2 set, this builds "ISTD" and then "ISTD,EP".
        /// </summary>
        private static string GetSubMode(string strLast, UInt64 nMode, int nBit, string strCur)
        {
            if (1 == ((nMode >> nBit) & 1))
            {
                if (0 != strLast.Length && null != strCur)
                {
                    strLast += ",";
                }
                strLast += strCur;
            }
            return strLast;
        }

        /// <summary>
        /// Tests bits 0 through 10 and then bit 29, so names come out in bit order. For example, 9
        /// (bits 0 and 3) gives "ISTD,BS", and a word with none of these bits set gives an empty
        /// string.
        /// </summary>
        private static string GetModeString(UInt64 nMode)
        {
            string strMode = "";
            strMode = GetSubMode(strMode, nMode, 0, "ISTD");
            strMode = GetSubMode(strMode, nMode, 1, "SESSIONOUT");
            strMode = GetSubMode(strMode, nMode, 2, "EP");
            strMode = GetSubMode(strMode, nMode, 3, "BS");
            strMode = GetSubMode(strMode, nMode, 4, "IAP");
            strMode = GetSubMode(strMode, nMode, 5, "IAQ");
            strMode = GetSubMode(strMode, nMode, 6, "IMYHP");
            strMode = GetSubMode(strMode, nMode, 7, "IMYHS");
            strMode = GetSubMode(strMode, nMode, 8, "iEPM");
            strMode = GetSubMode(strMode, nMode, 9, "iBSM");
            strMode = GetSubMode(strMode, nMode, 10, "CQL");
            strMode = GetSubMode(strMode, nMode, 29, "others");
            return strMode;
        }

        /// <summary>
        /// Returns "AUTO" unless bit 60 of the mode word is set. In that case it returns "TRAY"
        /// when the trigger time meets the toolbar times below, and "FNQ" otherwise, including when
        /// the key or the init time is missing.
        /// </summary>
        private static string GetSwitchWay(string strMode, string strTriggerTime)
        {
            string strType = "AUTO";
            UInt64 stateflag = Convert.ToUInt64(strMode);
            if (1 == ((stateflag >> 60) & 1))
            {
                strType = "FNQ";
                RegistryKey info = Registry.CurrentUser;
                using (var date = info.OpenSubKey(@"Software\Evritra\BatteryGauge"))
                if (date != null)
                {
                    UInt64 itsinit = 0, itsexit = 0;
                    object os_start = date.GetValue("IdeaITSToolbarInitTime");
                    if (os_start != null)
                    {
                        itsinit = Convert.ToUInt64(os_start.ToString());
                    }
                    object os_end = date.GetValue("IdeaITSToolbarExitTime");
                    if (os_end != null)
                    {
                        itsexit = Convert.ToUInt64(os_end.ToString());
                    }
                    UInt64 mtime = Convert.ToUInt64(strTriggerTime);
                    // The init time is checked positive before subtracting one, so the subtraction
                    // cannot wrap. With init 100 and exit 200, a trigger of 99 to 205 gives TRAY,
                    // while 98 or 206 gives FNQ.
                    if (0 < itsinit && (itsinit - 1) <= mtime)
                    {
                        UInt64 interval = 5;
                        // When init is not earlier than exit, for example init 300 and exit 200,
                        // every trigger from 299 on gives TRAY whatever the exit time.
                        if (mtime <= (itsexit + interval) || itsinit >= itsexit)
                        {
                            strType = "TRAY";
                        }
                    }
                    date.Close();
                }
                info.Close();
            }
            return strType;
        }

        /// <summary>
        /// Parses the Version value's text as a decimal integer and maps it to a band. At least
        /// 0x6000 gives 5, 0x5000 to 0x5FFF gives 4, and 0x4000 to 0x4FFF gives 3. A lower value, a
        /// missing key or value, or a parse failure gives 0.
        /// </summary>
        private static int ITSVersion()
        {
            int bVersion = 0;
            try
            {
                RegistryKey local = Registry.LocalMachine;
                if (local == null) { return 0; }

                var item = local.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\LITSSVC\LNBITS\IC");
                if (item == null) { return 0; }

                object collectflag = item.GetValue("Version");
                if (collectflag != null)
                {
                    int nVersion = Convert.ToInt32(collectflag.ToString());
                    if (0x6000 <= nVersion)
                    {
                        bVersion = 5;
                    }
                    else
                    {
                        if (0x5000 <= nVersion && nVersion < 0x6000)
                        {
                            bVersion = 4;
                        }
                        else
                        {
                            if (0x4000 <= nVersion && nVersion < 0x5000)
                            {
                                bVersion = 3;
                            }
                        }
                    }
                }
                item.Close();
                local.Close();
            }
            catch (Exception)
            {
                bVersion = 0;
            }
            return bVersion;
        }

        /// <summary>
        /// Only a string value of exactly "1" enables collection, and a missing key or value counts
        /// as off. A value of another registry type makes the string cast throw, and the empty
        /// catch turns that into false.
        /// </summary>
        private static bool IsAllowCollectMetrics()
        {
            try
            {
                String strRegKeyMetrics = @"Software\Evritra\Metrics";
                String strRegKeyMetricsAdvertisingId = @"com.evritra.companion";
                using (var regMetrics = Registry.CurrentUser.OpenSubKey(strRegKeyMetrics))
                {
                    if (regMetrics != null)
                    {
                        string strEnableAd = (string)regMetrics.GetValue(strRegKeyMetricsAdvertisingId, "0");
                        regMetrics.Close();
                        if ((string)strEnableAd == "1")
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            { }

            return false;
        }
    }
}
