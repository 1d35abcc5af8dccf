/*
 * Decides whether to queue a toast asking the user to pin a toolbar, queues it through a messaging
 * helper, and records each display in the current user's registry. Main first caches whether
 * Windows counts as new, meaning the build number's first two digits are 21 or more. It stops
 * unless a COM class key is registered and the per-user display counters and last-display time
 * allow another toast. On a new OS it may first poll an RPC quiet-period query once a minute until
 * setup's quiet time ends. It then picks a message id and image by OS and enclosure type, queues
 * the toast and increments the counters, with the cached OS flag and one per-user registry key
 * shared by every step.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.Win32;
using Newtonsoft.Json;
using Evritra.Vantage;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.Messaging;
using Evritra.VantageService.Utilities.DeviceInformation;

namespace PinVantageToolbarToast
{
    /// <summary>
    /// Payload of the quiet-period RPC reply. Only the isQuietPeriod JSON field is read.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class QuietPeriodResponse : Evritra.VantageService.Utilities.SerializeUtil.Serialization<QuietPeriodResponse>
    {
        [JsonProperty("isQuietPeriod")]
        public bool IsQuietPeriod { get; set; }
    }

    /// <summary>
    /// Runs once per process. Every helper reads _IsNewWindowsOS, which Main sets before calling
    /// any of them, and the toast helpers share the per-user key under _BatteryGaugeToastPath.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class Program
    {
        /// <summary>
        /// Message ids passed to MessagingHelper.QueueMessage. ShowToastMessage picks one of the
        /// three.
        /// </summary>
        private static readonly string _OnlineToastMessageId = "B5E6ED0C-3AE8-4435-B6F1-596F946450B6";
        private static readonly string _OfflineToastMessageId = "529387D9-83A2-418E-90A7-3FBBF6E0A12D";
        private static readonly string _NewOsToastMessageId = "7CC4E9F6-3753-5150-969D-242F57861FE6";
        private static readonly string _ToastFriendName = "HardwareSettings.PinVantageToolbarToast";
        private static readonly string _AssociatedAppId = "E046963F.EvritraCompanion_k1h2ywk1493x8";
        private static readonly string _RequestingComponentName = "EvritraCompanionAppPlugin";

        /// <summary>
        /// Key under HKEY_CLASSES_ROOT. The toast is shown only when this key exists.
        /// </summary>
        private static readonly string _BatteryGaugeClsID = "CLSID" + Path.DirectorySeparatorChar + "{E303DE81-073F-438A-B0D3-11C27526F607}";
        /// <summary>
        /// Per-user key that holds the display counters, the last display time and the new-OS flags
        /// named below.
        /// </summary>
        private static readonly string _BatteryGaugeToastPath = "Software" + Path.DirectorySeparatorChar + "Evritra" + Path.DirectorySeparatorChar + "BatteryGaugeToast";
        private static readonly string _DisplayTimes = "DisplayTimes";
        private static readonly string _NewOsDisplayTimes = "NewOsDisplayTimes";
        /// <summary>
        /// Set to 1 once setup is judged complete, so the new-OS setup check runs no more. It stays
        /// 0 while a wait is still needed.
        /// </summary>
        private static readonly string _SkipOOBEFirstRun = "SkipOOBEFirstRun";
        private static readonly string _LastDisplayTime = "LastDisplayTime";
        private static readonly string _NewOsUpdateFlag = "NewOsUpdateFlag";

        private static readonly string _BatteryGaugePath = "Software" + Path.DirectorySeparatorChar + "Evritra" + Path.DirectorySeparatorChar + "BatteryGauge";
        private static readonly string _ShowInTaskbar = "ShowInTaskbar";
        /// <summary>
        /// Cached by Main before any other step, because the validity check, the counters and the
        /// image choice all branch on it.
        /// </summary>
        private static bool _IsNewWindowsOS = false;

        /// <summary>
        /// Queues the pin toast when the gauge is installed and the display rules allow it, then
        /// counts the display. Arguments are ignored.
        /// </summary>
        static void Main(string[] args)
        {
            LogUtil.Logger.Setup("PinVantageToolbarToast");
            // Must run before IsValidToShowToast, which reads the new-OS counter only when this
            // flag is set.
            _IsNewWindowsOS = IsNewWindowsOS();
            if (!IsBGInstalled() || !IsValidToShowToast())
            {
                return;
            }

            // True only on a new OS when setup looks less than an hour old or still in its quiet
            // period. The wait then blocks for up to about an hour.
            if (SkipOOBEForNewOS())
            {
                WaitNewOSQuietTimeEnd();
            }

            // Raised before the display is counted, since it looks for a new-OS count of 0.
            SetNewOsUpdateFlag();
            // The display is counted only when no exception escaped while queuing. A false result
            // from QueueMessage is still counted.
            if (ShowToastMessage())
            {
                UpdateRegDisplayInfo();
            }
        }

        /// <summary>
        /// Reports whether the CLSID key can be opened read-only. The subkey is closed again at
        /// once, because only its existence matters.
        /// </summary>
        private static bool IsBGInstalled()
        {
            bool bInstalled = false;
            RegistryKey topKey = Registry.ClassesRoot;
            RegistryKey subKey = topKey.OpenSubKey(_BatteryGaugeClsID);
            if (null != subKey)
            {
                subKey.Close();
                bInstalled = true;
            }
            topKey.Close();
            return bInstalled;
        }

        /// <summary>
        /// Returns true when the per-user key is missing, taken to mean the toast was never shown.
        /// Otherwise a toast is allowed while fewer than 3 displays are recorded, or on a new OS
        /// fewer than 3 new-OS displays, and the last display is over 7 days old.
        /// </summary>
        private static bool IsValidToShowToast()
        {
            bool bShowRet = false;
            RegistryKey curUserKey = Registry.CurrentUser;
            RegistryKey subKey = curUserKey.OpenSubKey(_BatteryGaugeToastPath);
            if (null != subKey)
            {
                int nDisplayTimes = 0;
                long nLastDisplayTime = 0;
                // Values are read through ToString before conversion, so a DWORD or a numeric
                // string both parse. Missing values stay 0.
                Object objDisplayTimes = subKey.GetValue(_DisplayTimes);
                if (null != objDisplayTimes)
                {
                    nDisplayTimes = Convert.ToInt32(objDisplayTimes.ToString());
                }

                Object objLastDisplayTime = subKey.GetValue(_LastDisplayTime);
                if (null != objLastDisplayTime)
                {
                    nLastDisplayTime = Convert.ToInt64(objLastDisplayTime.ToString());
                }

                int nNewOsDisplayTimes = 0;
                if (_IsNewWindowsOS)
                {
                    Object objNewOsDisplayTimes = subKey.GetValue(_NewOsDisplayTimes);
                    if (null != objNewOsDisplayTimes)
                    {
                        nNewOsDisplayTimes = Convert.ToInt32(objNewOsDisplayTimes.ToString());
                    }
                }

                // Example: DisplayTimes 4, new OS, NewOsDisplayTimes 0. The first test fails but
                // the new-OS test passes, and the zero count below allows the toast whatever the
                // date.
                if (nDisplayTimes < 3 || (_IsNewWindowsOS && nNewOsDisplayTimes < 3))
                {
                    DateTime cur = DateTime.Now;
                    // LastDisplayTime is a FILETIME. A missing value of 0 maps to the FILETIME
                    // epoch, so the day span is far above 7.
                    DateTime last = DateTime.FromFileTime(nLastDisplayTime);
                    TimeSpan span = cur.Subtract(last);
                    double days = span.TotalDays;
                    bShowRet = (days > 7.0);
                    // The first toast after moving to a new OS skips the 7-day wait.
                    if (_IsNewWindowsOS && 0 == nNewOsDisplayTimes)
                    {
                        bShowRet = true;
                    }
                }
                subKey.Close();
                LogUtil.Logger.Info(string.Format("IsValidToShowToast: Valid = {0}, Times = {1}, NewOsTimes = {2}, IsNewWindowsOS = {3}", bShowRet, nDisplayTimes, nNewOsDisplayTimes, _IsNewWindowsOS));
            }
            else
            {
                LogUtil.Logger.Info("IsValidToShowToast: reg not exist because never shown before");
                return true;
            }
            curUserKey.Close();
            return bShowRet;
        }

        /// <summary>
        /// Increments both counters after a successful toast, creating the key if it is missing. It
        /// also stamps LastDisplayTime with the current FILETIME as a QWORD, which
        /// IsValidToShowToast compares against.
        /// </summary>
        private static void UpdateRegDisplayInfo()
        {
            RegistryKey curUserKey = Registry.CurrentUser;
            RegistryKey subKey = curUserKey.OpenSubKey(_BatteryGaugeToastPath, true);
            if (null == subKey)
            {
                subKey = curUserKey.CreateSubKey(_BatteryGaugeToastPath);
            }
            if (null == subKey)
            {
                LogUtil.Logger.Error("UpdateRegDisplayInfo: failed to open registry");
                return;
            }
            int nDisplayTimes = 0;
            Object objDisplayTimes = subKey.GetValue(_DisplayTimes);
            if (null != objDisplayTimes)
            {
                nDisplayTimes = Convert.ToInt32(objDisplayTimes);
            }

            // A count that reaches 3 or more is stored as 4, so the stored values run 1, 2, 4. The
            // < 3 test in IsValidToShowToast fails from then on.
            nDisplayTimes = nDisplayTimes + 1;
            if (nDisplayTimes >= 3)
            {
                nDisplayTimes = 4;
            }
            subKey.SetValue(_DisplayTimes, nDisplayTimes, RegistryValueKind.DWord);
            subKey.SetValue(_LastDisplayTime, DateTime.Now.ToFileTime(), RegistryValueKind.QWord);

            // The new-OS counter is kept only on a new OS and follows the same cap: 0 becomes 1,
            // then 2, then 4.
            if (_IsNewWindowsOS)
            {
                int nNewOsDisplayTimes = 0;
                Object objNewOsDisplayTimes = subKey.GetValue(_NewOsDisplayTimes);
                if (null != objNewOsDisplayTimes)
                {
                    nNewOsDisplayTimes = Convert.ToInt32(objNewOsDisplayTimes);
                }

                nNewOsDisplayTimes = nNewOsDisplayTimes + 1;
                if (nNewOsDisplayTimes >= 3)
                {
                    nNewOsDisplayTimes = 4;
                }
                subKey.SetValue(_NewOsDisplayTimes, nNewOsDisplayTimes, RegistryValueKind.DWord);
                LogUtil.Logger.Info(string.Format("UpdateRegDisplayInfo: Times = {0}, NewOsTimes = {1}, IsNewWindowsOS = {2}", nDisplayTimes, nNewOsDisplayTimes, _IsNewWindowsOS));
            }

            subKey.Close();
            curUserKey.Close();
            LogUtil.Logger.Info(string.Format("UpdateRegDisplayInfo: Times = {0}, IsNewWindowsOS = {1}", nDisplayTimes, _IsNewWindowsOS));
        }

        /// <summary>
        /// True when the SMBIOS enclosure type is one of the four certified all-in-one, desktop,
        /// workstation or tower values. Any other type returns false.
        /// </summary>
        private static bool IsAioDesktopFromSmbios()
        {
            Evritra.VantageService.Utilities.DeviceInformation.Smbios.Model.EnclosureType enclosureType = Device.Smbios.EvritraEnclosureType;
            if (enclosureType == Evritra.VantageService.Utilities.DeviceInformation.Smbios.Model.EnclosureType.EvritraAllInOneCertified
                || enclosureType == Evritra.VantageService.Utilities.DeviceInformation.Smbios.Model.EnclosureType.EvritraDesktopCertified
                || enclosureType == Evritra.VantageService.Utilities.DeviceInformation.Smbios.Model.EnclosureType.EvritraWorkstationCertified
                || enclosureType == Evritra.VantageService.Utilities.DeviceInformation.Smbios.Model.EnclosureType.EvritraTowerCertified)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tries SMBIOS first, then falls back to the enclosure type in a shared
        /// MachineInformation.xml. A missing file or node leaves the type empty, which returns
        /// false. Any exception, such as a root without the EnclosureType attribute, also returns
        /// false.
        /// </summary>
        private static bool IsAioDesktopDevice()
        {
            string enclosureType = "";
            string enclosureTypeLower;
            try
            {
                if (IsAioDesktopFromSmbios())
                {
                    LogUtil.Logger.Info("IsAioDesktopFromSmbios = true");
                    return true;
                }
                // The same XML file is read by IsOneHourAfterOOBE for FirstRunDate.
                string strPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + 
                    @"Evritra\ImController\shared" + Path.DirectorySeparatorChar + "MachineInformation.xml";
                if (File.Exists(strPath))
                {
                    string strDoc = File.ReadAllText(strPath);
                    XmlDocument xmlOfflineDoc = new XmlDocument();
                    xmlOfflineDoc.LoadXml(strDoc);
                    XmlNode xmlNode = xmlOfflineDoc.SelectSingleNode("MachineInformation/EnclosureType");
                    if (null != xmlNode)
                    {
                        enclosureType = xmlNode.InnerText;
                    }
                    else
                    {
                        //try to find from root node
                        xmlNode = xmlOfflineDoc.SelectSingleNode("MachineInformation");
                        if (null != xmlNode)
                        {
                            enclosureType = xmlNode.Attributes["EnclosureType"].Value;
                        }
                    }
                }
                else
                {
                    LogUtil.Logger.Info("IsAioDesktopFromSmbios: MachineInformation.xml file not found");
                }
            }
            catch (Exception)
            {
                LogUtil.Logger.Error("IsAioDesktopFromSmbios: failed to retrieve EnclosureType");
                return false;
            }
            LogUtil.Logger.Info("IsAioDesktopFromSmbios: EnclosureType = " + enclosureType);
            // Matching is on lowercase substrings. For example "AllInOne" becomes "allinone" and
            // matches, and "Mini Tower" matches "tower".
            enclosureTypeLower = enclosureType.ToLower();
            if (enclosureTypeLower.Contains("allinone")
                 || enclosureTypeLower.Contains("desktop")
                 || enclosureTypeLower.Contains("tower")
                 || enclosureTypeLower.Contains("workstation"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends one JSON request naming the OOBE contract and the Calc-QuietPeriod command with a
        /// null payload, then reads isQuietPeriod from the reply payload. A non-zero ErrorCode is
        /// thrown and caught like any other failure, so every error reports "not quiet".
        /// </summary>
        private static bool IsNewWindowsQuietTimeByContract()
        {
            try
            {
                RpcClient rpc = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
                string strContract = "VantageService.OOBE";
                string strCmd = "Calc-QuietPeriod";
                string request = "{\"contract\":\"" + strContract + "\",\"command\":\"" + strCmd + "\",\"payload\":null}";
                string strRepsone = rpc.MakeRequest(request, null, null);
                Response objResponse = Response.FromJson(strRepsone);
                if (objResponse.ErrorCode != 0)
                {
                    throw new Exception(string.Format("ErrCode: {0}, ErrDesc: {1}", objResponse.ErrorCode, objResponse.ErrorDesc));
                }
                QuietPeriodResponse response = QuietPeriodResponse.FromJson(objResponse.Payload);
                return response.IsQuietPeriod;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("failed to get QuietTime: error msg = " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Adds a second catch around the contract call, so callers always get a bool. Any failure
        /// counts as not quiet, which ends the wait loop.
        /// </summary>
        private static bool IsNewWindowsQuietTime()
        {
            bool bQuietTime = false;
            try
            {
                bQuietTime = IsNewWindowsQuietTimeByContract();
            }
            catch (Exception)
            {

            }
            return bQuietTime;
        }

        /// <summary>
        /// nRetryCount runs 1 to 61, so there are at most 61 checks with a 60-second sleep after
        /// each quiet answer, about an hour in all. The loop stops at the first non-quiet answer.
        /// If every check is quiet the loop ends with nRetryCount 62, and the toast flow continues
        /// anyway.
        /// </summary>
        private static void WaitNewOSQuietTimeEnd()
        {
            int nRetryCount = 0;
            while (++nRetryCount < 62)
            {
                if (!IsNewWindowsQuietTime())
                {
                    LogUtil.Logger.Info("IsNewWindowsQuietTime: OOBE complete after one hour. not in quiet time anymore");
                    break;
                }
                Thread.Sleep(60000);
            }
            LogUtil.Logger.Info(string.Format("WaitNewOSQuietTimeEnd: check times(minutes) = {0}", nRetryCount));
        }

        /// <summary>
        /// Reads FirstRunDate from the XML file, as an element or as a root attribute, and returns
        /// whether it is at least an hour before local now. A missing file or an empty date returns
        /// true. A read or parse error returns false, which makes SkipOOBEForNewOS request the
        /// wait.
        /// </summary>
        private static bool IsOneHourAfterOOBE()
        {
            string strFirstRunDate = "";
            try
            {
                string strPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar +
                    @"Evritra\ImController\shared" + Path.DirectorySeparatorChar + "MachineInformation.xml";
                if (File.Exists(strPath))
                {
                    string strDoc = File.ReadAllText(strPath);
                    XmlDocument xmlOfflineDoc = new XmlDocument();
                    xmlOfflineDoc.LoadXml(strDoc);
                    XmlNode xmlNode = xmlOfflineDoc.SelectSingleNode("MachineInformation/FirstRunDate");
                    if (null != xmlNode)
                    {
                        strFirstRunDate = xmlNode.InnerText;
                    }
                    else
                    {
                        xmlNode = xmlOfflineDoc.SelectSingleNode("MachineInformation");
                        if (null != xmlNode)
                        {
                            strFirstRunDate = xmlNode.Attributes["FirstRunDate"].Value;
                        }
                    }
                }
                else
                {
                    LogUtil.Logger.Info("IsOneHourAfterOOBE: MachineInformation.xml file not found");
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("IsOneHourAfterOOBE: failed to check OOBE in file. Msg = " + e.Message);
                return false;
            }
            if ("" == strFirstRunDate)
            {
                LogUtil.Logger.Info("IsOneHourAfterOOBE: FirstRunDate = null");
                return true;
            }

            //FirstRunDate example: 2022-02-21T10:53:13  
            char[] charSeparators = new char[] { '-', 'T', ':', '+', '.', 'Z' };
            String[] strSpl = strFirstRunDate.Split(charSeparators);
            // "2022-02-21T10:53:13" splits on '-', 'T' and ':' into six parts: year, month, day,
            // hour, minute, second. A value with fewer parts is treated as an hour past. A value
            // with extra parts, such as a zone offset or fractional seconds (split off at '+',
            // '.' or 'Z'), still uses only the first six.
            if (strSpl.Length < 6)
            {
                return true;
            }
            // The parts are parsed as Int16 and built as local time with no zone applied. An
            // unparsable part throws here, outside the try, and is not caught in this method.
            DateTime firstTime = new DateTime(Convert.ToInt16(strSpl[0]), Convert.ToInt16(strSpl[1]), Convert.ToInt16(strSpl[2]), Convert.ToInt16(strSpl[3]), Convert.ToInt16(strSpl[4]), Convert.ToInt16(strSpl[5]));
            DateTime now = DateTime.Now;
            TimeSpan diff = now.Subtract(firstTime);
            return (diff.TotalHours >= 1.0);
        }

        /// <summary>
        /// Returns true when the caller should wait for the setup quiet time to end. The check is
        /// made only while SkipOOBEFirstRun is 0, and then creates the toast key if needed.
        /// </summary>
        private static bool SkipOOBEForNewOS()
        {
            if (false == _IsNewWindowsOS)
            {
                return false;
            }
            bool bRet = false;
            try
            {
                RegistryKey curUserKey = Registry.CurrentUser;
                RegistryKey subKey = curUserKey.OpenSubKey(_BatteryGaugeToastPath, true);
                if (null == subKey)
                {
                    subKey = curUserKey.CreateSubKey(_BatteryGaugeToastPath);
                }
                if (null == subKey)
                {
                    LogUtil.Logger.Error("SkipOOBEForNewOS: failed to open registry: " + _BatteryGaugeToastPath);
                    return bRet;
                }
                int nSkipOOBEFirstRun = 0;
                Object objSkipOOBEFirstRun = subKey.GetValue(_SkipOOBEFirstRun);
                if (null != objSkipOOBEFirstRun)
                {
                    nSkipOOBEFirstRun = Convert.ToInt32(objSkipOOBEFirstRun);
                }
                if (0 == nSkipOOBEFirstRun)
                {
                    // Wait when setup is under an hour old or the RPC still reports quiet time.
                    // The stored 1 marks "no wait needed", so later runs return false without
                    // checking. A stored 0 means the check repeats on the next run.
                    bRet = (!IsOneHourAfterOOBE()) || IsNewWindowsQuietTime();
                    subKey.SetValue(_SkipOOBEFirstRun, bRet ? 0 : 1, RegistryValueKind.DWord);
                    LogUtil.Logger.Info(string.Format("SkipOOBEForNewOS: Skip = {0}. 0: need to wait for OOBE complete. 1: Skip, because OOBE is already complete", bRet));
                }
                subKey.Close();
                curUserKey.Close();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("SkipOOBEForNewOS: error Msg = " + e.Message);
                return false;
            }
            return bRet;
        }

        /// <summary>
        /// On a new OS, writes NewOsUpdateFlag = 1 while no new-OS display has been counted yet.
        /// The key is opened but never created here, so a missing key just logs and returns false.
        /// </summary>
        private static bool SetNewOsUpdateFlag()
        {
            if (false == _IsNewWindowsOS)
            {
                return false;
            }
            bool bRet = false;
            try
            {
                RegistryKey curUserKey = Registry.CurrentUser;
                RegistryKey subKey = curUserKey.OpenSubKey(_BatteryGaugeToastPath, true);
                if (null == subKey)
                {
                    LogUtil.Logger.Error("SetNewOsUpdateFlag: failed to open registry: " + _BatteryGaugeToastPath);
                    return bRet;
                }
                int nNewOsDisplayTimes = 0;
                Object objNewOsDisplayTimes = subKey.GetValue(_NewOsDisplayTimes);
                if (null != objNewOsDisplayTimes)
                {
                    nNewOsDisplayTimes = Convert.ToInt32(objNewOsDisplayTimes);
                }
                if (0 == nNewOsDisplayTimes)
                {
                    bRet = true;
                    subKey.SetValue(_NewOsUpdateFlag, 1, RegistryValueKind.DWord);
                }
                subKey.Close();
                curUserKey.Close();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("SetNewOsUpdateFlag: error Msg = " + e.Message);
                return false;
            }
            return bRet;
        }

        /// <summary>
        /// Writes nShow as the ShowInTaskbar DWORD under the BatteryGauge key. It returns false
        /// when that key does not exist, since the key is not created, or when the write throws.
        /// </summary>
        private static bool UpdateRegShowStatus(int nShow)
        {
            try
            {
                RegistryKey curUserKey = Registry.CurrentUser;
                RegistryKey subKey = curUserKey.OpenSubKey(_BatteryGaugePath, true);
                if (null == subKey)
                {
                    LogUtil.Logger.Error("UpdateRegShowStatus: failed to open registry: " + _BatteryGaugePath);
                    return false;
                }
                subKey.SetValue(_ShowInTaskbar, nShow, RegistryValueKind.DWord);
                subKey.Close();
                curUserKey.Close();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("UpdateRegShowStatus: error Msg = " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the major version and build from the NT CurrentVersion key, falling back from
        /// CurrentBuildNumber to CurrentBuild. A build counts as new only when the major version is
        /// 10 or more. Any error gives false.
        /// </summary>
        private static bool IsNewOSInReg()
        {
            bool bNewOs = false;
            try
            {
                RegistryKey localMachine = Registry.LocalMachine;
                RegistryKey keyVer = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                if (null == keyVer)
                {
                    LogUtil.Logger.Error("IsNewOSInReg: failed to open registry to get OS version");
                    return bNewOs;
                }
                long nMajorVer = 0;
                long nBuildNum = 0;
                Object objMajorVer = keyVer.GetValue("CurrentMajorVersionNumber");
                if (null != objMajorVer)
                {
                    nMajorVer = Convert.ToInt64(objMajorVer);
                }
                Object objBuildNum = keyVer.GetValue("CurrentBuildNumber");
                if (null != objBuildNum)
                {
                    nBuildNum = Convert.ToInt64(objBuildNum);
                }
                else
                {
                    Object objBuild = keyVer.GetValue("CurrentBuild");
                    if (null != objBuild)
                    {
                        nBuildNum = Convert.ToInt64(objBuild);
                    }
                }
                if (nMajorVer >= 10)
                {
                    // Keeps the first two digits of the build. For example 22000 becomes 2200,
                    // 220, 22, which is new, while 19045 becomes 1904, 190, 19, which is not.
                    while (nBuildNum > 100)
                    {
                        nBuildNum = nBuildNum / 10;
                    }
                    bNewOs = (nBuildNum >= 21);
                }

                keyVer.Close();
                localMachine.Close();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("IsNewOSInReg: error Msg = " + e.Message);
                return false;
            }
            LogUtil.Logger.Info(string.Format("IsNewOSInReg bNewOs = {0}", bNewOs));
            return bNewOs;
        }

        /// <summary>
        /// Falls back to the device OS string when the registry check fails or says not new. The
        /// third dot-separated part is reduced to two digits the same way, so a value such as
        /// 10.0.22621 gives 22 and true. Parse errors are logged and give false.
        /// </summary>
        private static bool IsNewWindowsOS()
        {
            if (true == IsNewOSInReg())
            {
                return true;
            }
            bool bWin11Os = false;
            try
            {
                String strOsVersion = Device.Os.OsFullVersion;
                char[] charSeparators = new char[] { '.' };
                String[] strSpl = strOsVersion.Split(charSeparators);
                if (strSpl.Length >= 3)
                {
                    long nOsVersion = Convert.ToInt64(strSpl[2]);
                    while (nOsVersion > 100)
                    {
                        nOsVersion = nOsVersion / 10;
                    }
                    bWin11Os = (nOsVersion >= 21);
                }

            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("IsNewWindowsOS: error Msg = " + e.Message);
            }
            LogUtil.Logger.Info(string.Format("IsNewWindowsOS: bWin11Os = {0}. Retrieve OS version from VantageService", bWin11Os));
            return bWin11Os;
        }

        /// <summary>
        /// Builds &lt;assembly folder&gt;\data\ plus an image name chosen by priority: new OS, then
        /// all-in-one or desktop, then notebook. A missing or separator-less location returns an
        /// empty string, which the caller treats as no image.
        /// </summary>
        private static string GetOfflineImagePathByEnclosureType()
        {
            string path = System.Reflection.Assembly.GetAssembly(typeof(Program))?.Location;
            if (String.IsNullOrWhiteSpace(path))
            {
                LogUtil.Logger.Info("GetOfflineImagePathByEnclosureType: Location = null");
                return String.Empty;
            }
            int nIndex = path.LastIndexOf(Path.DirectorySeparatorChar);
            // nIndex <= 0 also rejects a path whose only separator is its first character, which
            // would leave an empty folder.
            if (nIndex <= 0 || nIndex >= path.Length)
            {
                LogUtil.Logger.Info("GetOfflineImagePathByEnclosureType: invalid location");
                return String.Empty;
            }
            string strDataFolder = path.Substring(0, nIndex) + Path.DirectorySeparatorChar + "data" + Path.DirectorySeparatorChar;
            string strFilePath = "";
            if (_IsNewWindowsOS)
            {
                strFilePath = strDataFolder + "NewOsToast.png";
            } else if (IsAioDesktopDevice())
            {
                strFilePath = strDataFolder + "AioDesktopToast.png";
            } else
            {
                strFilePath = strDataFolder + "NotebookToast.png";
            }
            LogUtil.Logger.Info("GetOfflineImagePathByEnclosureType: Path = " + strFilePath);
            return strFilePath;
        }

        private static bool ShowToastMessage()
        {
            try
            {
                String strMsgId = _OnlineToastMessageId;
                if (_IsNewWindowsOS)
                {
                    strMsgId = _NewOsToastMessageId;
                }

                String strImagePath = GetOfflineImagePathByEnclosureType();
                if (System.IO.File.Exists(strImagePath))
                {
                    strMsgId = _OfflineToastMessageId;
                    if (_IsNewWindowsOS)
                    {
                        strMsgId = _NewOsToastMessageId;
                    }
                    strImagePath = "file:///" + strImagePath;
                }
                LogUtil.Logger.Info("ShowToastMessage MsgId=" + strMsgId + ", path=" + strImagePath);
                // The queue call runs on a pool thread and Wait blocks until it finishes. An
                // exception inside arrives wrapped by Wait and is caught below, so the method
                // returns false.
                Task.Run(() =>
                {
                    using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(300)))
                    {
                        Dictionary<String, String> dicCustomContent = new Dictionary<string, string>();
                        
                        // The placeholder key is replaced by the image location in the queued
                        // message's content.
                        dicCustomContent["%_IMAGE_SOURCE_LOCATION_%"] = strImagePath;

                        bool bQResult = MessagingHelper.QueueMessage(strMsgId, dicCustomContent, _AssociatedAppId);
                        LogUtil.Logger.Info(String.Format("ShowToastMessage: QueueMessage result = [{0}]", bQResult));
                    }
                }).Wait();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("ShowToastMessage Error!! Exception Msg: " + e.Message);
                return false;
            }

            return true;
        }
    }
}
