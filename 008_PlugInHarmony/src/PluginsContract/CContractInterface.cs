/*
 * Exposes a device-feature facade and a telemetry entry point to COM clients through
 * IContractInterface. The Log*Event methods build an event with EventFactory and hand it to
 * EventLogger.Instance on a thread-pool task, so they return at once and never surface errors.
 * CreateInstance should run before them, because the first Instance access builds the logger from
 * the name and version that CreateInstance stores. The microphone methods return a fixed string.
 * Every other method forwards to one of the static manager objects and returns its result
 * unchanged, passing ref arguments straight through so that the manager's writes reach the caller.
 * All instances share these managers.
 */
using Evritra.Modern.MetircsLibWrapper;
using Evritra.VantageService.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlugIn_Harmony.DependDlls;
using System;
using System.Threading.Tasks;

namespace PluginsContract
{
    /// <summary>
    /// The fixed GUID is the COM class identity clients use to create this object.
    /// ClassInterfaceType.None generates no class interface, so COM clients reach members through
    /// the implemented interface, IContractInterface.
    /// </summary>
    [System.Runtime.InteropServices.Guid("B85D79DD-1341-42CD-882E-2B52C7B27627")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class CContractInterface : IContractInterface
    {
        #region Constructor and Functiion Define

        /// <summary>
        /// The constructor does no work. The managers it depends on are static fields created
        /// during type initialization, not per instance.
        /// </summary>
        public CContractInterface()
        {
        }

        /// <summary>
        /// The version recorded is this assembly's own version string, not productVersion. A null
        /// at any step of the null-conditional chain gives null instead of throwing.
        /// </summary>
        public void CreateInstance(string productName, string productVersion)
        {
            try
            {
                var assembly = System.Reflection.Assembly.GetExecutingAssembly()?.GetName()?.Version?.ToString();
                // This must happen before the first EventLogger.Instance access. Once the
                // singleton exists, calling Init again does not change the name and version it
                // uses. Any exception is swallowed, so the COM caller never sees one.
                EventLogger.Init(productName, assembly);
            }
            catch (Exception)
            {
            }
        }

        public void LogItemViewEvent(string itemName, string parentName)
        {
            // The work runs on a thread-pool task that is not awaited, and the call returns at
            // once. The caller cannot learn whether the event was queued. Any exception, including
            // one raised while creating the logger, is swallowed inside the task.
            Task.Run(() =>
            {
                try
                {
                    var eventObj = Evritra.Modern.MetircsLibWrapper.EventFactory.CreateItemViewEvent(itemName, parentName);

                    EventLogger.Instance.Log(eventObj);
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// The arguments are passed in the factory's parameter order: name, value, parent, session.
        /// </summary>
        public void LogItemClickEvent(string itemName, string itemValue, string itemParent, string appSessionID)
        {
            Task.Run(() =>
            {
                try
                {
                    var eventObj = Evritra.Modern.MetircsLibWrapper.EventFactory.CreateItemClickEvent(itemName, itemValue, itemParent, appSessionID);

                    EventLogger.Instance.Log(eventObj);
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// pageDuration travels as a string. This layer neither formats nor validates it before it
        /// becomes part of the payload.
        /// </summary>
        public void LogPageViewEvent(string pageName, string pageContext, string pageDuration, string appSessionID)
        {
            Task.Run(() =>
            {
                try
                {
                    var eventObj = Evritra.Modern.MetircsLibWrapper.EventFactory.CreatePageViewEvent(pageName, pageContext, pageDuration, appSessionID);

                    EventLogger.Instance.Log(eventObj);
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// CreateNoEmDriverEvent gathers the device details, and it runs on the pool thread. The
        /// SMBIOS, OS and region lookups therefore do not block the COM caller.
        /// </summary>
        public void LogEmDriverEvent(string strVantageVersion)
        {
            Task.Run(() =>
            {
                try
                {
                    var eventObj = Evritra.Modern.MetircsLibWrapper.EventFactory.CreateNoEmDriverEvent(strVantageVersion);

                    EventLogger.Instance.Log(eventObj);
                }
                catch (Exception)
                {
                }
            });
        }
        #endregion

        #region DTS_Interface
        /// <summary>
        /// These managers are created once, in the order written, during type initialization, and
        /// every instance and thread shares them; nothing here locks around calls to them. If any
        /// of these constructors throws, the type fails to initialize. After that, every member
        /// that touches these static fields throws TypeInitializationException.
        /// </summary>
        private static TouchPadManager obj_touchpad_ = new TouchPadManager();
        private static KeyboardManager obj_keyboard_ = new KeyboardManager();
        private static AudioProfileManager obj_dolby_ = new AudioProfileManager();
        private static CameraManager obj_camera_ = new CameraManager();
        private static PaperDisplayManager obj_paperDisplay_ = new PaperDisplayManager();
        private static MicroPhoneManager obj_micphone_ = new MicroPhoneManager();
        private static HotSpotManager obj_hotspot_ = new HotSpotManager();
        private static BatteryManager obj_battery_ = new BatteryManager();
        private static SmartSenseManager obj_SmartSense_ = new SmartSenseManager();
        private static PowerManager obj_power_ = new PowerManager();
        private static WifiSecurity obj_wifisecurity_ = new WifiSecurity();
        private static PrivacyGuardManager obj_PrivacyGuard = new PrivacyGuardManager();
        private static ReadWidgetJson obj_ReadWidgetJson = new ReadWidgetJson();

        /// <summary>
        /// Dolby interfaces
        /// </summary>
      
        public string IsSupportDolbyEx()
        {
            // Dolby group: each method forwards to the shared AudioProfileManager, and the int
            // state goes through unchecked.
            return obj_dolby_.isSupportEx();
        }

        public string GetDolbyStatusEx()
        {
            return obj_dolby_.GetAudioStatusEx();
        }

        public string SetDolbyStatusEx(int state)
        {
            return obj_dolby_.SetAudioStatusEx(state);
        }

        public string GetECourseStatusEx()
        {
            return obj_dolby_.GetECourseStatusEx();
        }

        public string SetECourseStatusEx(int state)
        {
            return obj_dolby_.SetECourseStatusEx(state);
        }

        public string CheckDolbySupportEx()
        {
            return obj_dolby_.checkDolbySupportEx();
        }

        /// <summary>
        /// The brand checks also go through the audio manager. This one returns the string form,
        /// and the Ex variant below returns the int form.
        /// </summary>
        public string IsThinkBrandMachine()
        {
            return obj_dolby_.isThinkBrandMachine();
        }

        public int IsThinkBrandMachineEx()
        {
            return obj_dolby_.isThinkBrandMachineEx();
        }
        /// <summary>
        /// Keyboard interfaces
        /// </summary>

        public string IsSupportBacklightEx()
        {
            // Keyboard group, all on the shared KeyboardManager. Idea* and Think* are separate
            // manager calls, and this layer does not pick between them.
            return obj_keyboard_.isSupportEx();
        }

        public string GetBacklightStatusEx()
        {
             return obj_keyboard_.GetBacklightStatusEx();
        }
        public string SetBacklightStatusEx(int state)
        {
            return obj_keyboard_.SetBacklightStatusEx(state);
        }

        public string GetIdeaKBDCapability()
        {
            return obj_keyboard_.GetIdeaKBDCapability();
        }

        public string GetIdeaPrimeKeySettings()
        {
            return obj_keyboard_.GetIdeaPrimeKeySettings();
        }

        public string GetIdeaFnLockStatus()
        {
            return obj_keyboard_.GetIdeaFnLockStatus();
        }

        public string SetIdeaFnLockStatus(int state)
        {
            return obj_keyboard_.SetIdeaFnLockStatus(state);
        }

        public string GetThinkKBDCapability()
        {
            return obj_keyboard_.GetThinkKBDCapability(); 
        }

        public string GetThinkKBDSettings()
        {
            return obj_keyboard_.GetThinkKBDSettings(); 
        }

        /// <summary>
        /// There is a Think primary-function setter but no Idea prime-key setter here, so through
        /// this interface the Idea prime-key settings can only be read.
        /// </summary>
        public string SetThinkPrimaryFunction(int state)
        {
            return obj_keyboard_.SetThinkPrimaryFunction(state);
        }

        public string SetThinkFnLockStatus(int state)
        {
            return obj_keyboard_.SetThinkFnLockStatus(state);
        }        

        /// <summary>
        /// Touchpad interfaces
        /// </summary>
        public string IsSupportTouchPadEx()
        {
            // Touchpad group: the plain and Ex2 methods call different methods on the same
            // TouchPadManager, so they are not aliases of each other.
            return obj_touchpad_.isSupportEx();
        }

        public string GetTouchPadStatusEx()
        {
            return obj_touchpad_.GetTouchPadStatusEx();
        }
        public string SetTouchPadStatusEx(int state)
        {
            return obj_touchpad_.SetTouchPadStatusEx(state);
        }

        public string IsSupportTouchPadEx2()
        {
            return obj_touchpad_.isSupportEx2();
        }

        public string GetTouchPadStatusEx2()
        {
            return obj_touchpad_.GetTouchPadStatusEx2();
        }
        public string SetTouchPadStatusEx2(int state)
        {
            return obj_touchpad_.SetTouchPadStatusEx2(state);
        }

        /// <summary>
        /// Camera interfaces
        /// </summary>       
        public string IsSupportCameraEx()
        {
            // Camera group: each method forwards directly to the shared CameraManager.
            return obj_camera_.isSupportEx();
        }

        public string GetCameraStatusEx()
        {
            return obj_camera_.GetCameraStatusEx();
        }
        public string SetCameraStatusEx(int state)
        {
            return obj_camera_.SetCameraStatusEx(state);
        }

        /// <summary>
        /// MicroPhone interfaces
        /// </summary>      
        public string IsSupportMicphoneEx()
        {
            // The microphone methods call no manager and always answer with the same fixed string,
            // so the setter's state argument has no effect.
            return "no support";
        }

        public string GetMicphoneStatusEx()
        {
            return "no support";
        }

        public string SetMicphoneStatusEx(int state)
        {
            return "no support";
        }

        /// <summary>
        /// Paper Display & Eyecare interfaces
        /// </summary>        
        public string IsSupportPapaerdisplayEx()
        {
            // Paper display and eye-care group, all on the shared PaperDisplayManager. nVantage3x
            // is passed through as given, and only the manager decides how it is used.
            return obj_paperDisplay_.isSupportEx();
        }

        public string GetPapaerdisplayStatusEx()
        {
            return obj_paperDisplay_.GetPaperDisplayStatusEx();
        }

        public string SetPapaerdisplayStatusEx(int state)
        {
            return obj_paperDisplay_.SetPaperDisplayStatusEx(state);
        }

        public string GetEyeCareModeStatusEx(int nVantage3x)
        {
            return obj_paperDisplay_.GetEyeCareModeStatusEx(nVantage3x);
        }

        public string SetEyeCareModeStatusEx(int state, int nVantage3x)
        {
            return obj_paperDisplay_.SetEyeCareModeStatusEx(state, nVantage3x);
        }

        /// <summary>
        /// Unlike its neighbours, this returns the manager's int result instead of a string.
        /// </summary>
        public int GetDriverAvaliable()
        {
            return obj_paperDisplay_.GetDriverAvaliable();
        }

        /// <summary>
        /// Hot Spot interfaces
        /// </summary>
        public string IsSupportHotSoptEx()
        {
            // Hotspot group on the shared HotSpotManager.
            return obj_hotspot_.isSupportEx();           
        }

        public string GetHotSoptStatusEx()
        {
            return obj_hotspot_.GetHotSpotStatusEx();
        }

        public string SetHotSoptStatusEx(int state, string shareName, string shareKey)
        {
            // shareName and shareKey are forwarded exactly as given, with no checks or trimming at
            // this layer.
            return obj_hotspot_.SetHotSpotStatusEx(state, shareName, shareKey);
        }

        /// <summary>
        /// Battery interfaces
        /// </summary>
        public string IsSupportBatteryEx()
        {
            // Battery group on the shared BatteryManager.
            return obj_battery_.isSupportEx();
        }

        public string GetBatteryStatusEx()
        {
            return obj_battery_.GetBatteryStatusEx();
        }

        public string GetBatteryChargeModeEx()
        {
            return obj_battery_.GetBatteryChargeModeEx();
        }

        public string SetBatteryChargeModeEx(int state)
        {
            return obj_battery_.SetBatteryChargeModeEx(state);
        }

        public string GetChargeThresholdStatusEx()
        {
            return obj_battery_.GetChargeThresholdStatusEx();
        }

        public string SetChargeThresholdStatusEx(int state, string strSlot1, string strSlot2)
        {
            // The slot values are forwarded as unparsed strings, so any format or range check
            // happens only in the manager.
            return obj_battery_.SetChargeThresholdStatusEx(state,strSlot1,strSlot2);
        }

        public string GetDeviceMtmFromSmbios()
        {
            // The machine-type lookup is served by the battery manager, not by a separate
            // device-info object.
            return obj_battery_.GetDeviceMtmFromSmbios();
        }

        public string GetBatteryStorageModeEx()
        {
            return obj_battery_.GetBatteryStorageModeEx();
        }

        public string SetBatteryStorageModeEx(int type)
        {
            return obj_battery_.SetBatteryStorageModeEx(type);
        }

        public string GetBatteryExpressModeEx()
        {
            return obj_battery_.GetBatteryExpressModeEx();
        }

        public string SetBatteryExpressModeEx(int type)
        {
            return obj_battery_.SetBatteryExpressModeEx(type);
        }


        /// <summary>
        /// SmartSense interfaces
        /// </summary>
        public string IsSupportSmartSenseEx()
        {
            // SmartSense group. The automatic keyboard backlight reading comes from the SmartSense
            // manager, not the keyboard manager.
            return obj_SmartSense_.isSupportEx();
        }

        public string GetAutoKBDBacklightEx()
        {
            return obj_SmartSense_.GetAutoKBDBacklightEx();
        }

        public string GetSmartSenseStatusEx()
        {
            return obj_SmartSense_.GetSmartSenseStatusEx();
        }

        public string SetSmartSenseStatusEx(int state)
        {
            return obj_SmartSense_.SetSmartSenseStatusEx(state);
        }

        /// <summary>
        /// Power interfaces
        /// </summary>
        public string GetPowerCapability()
        {
            // Power methods map to differently named manager calls. The capability query calls
            // isSupport, and the settings getter and setter call GetPowerStatus and
            // SetPowerStatus.
            return obj_power_.isSupport();
        }

        public string GetAllPowerSettings()
        {
            return obj_power_.GetPowerStatus();
        }

        public string SetPowerSettings(int state)
        {
            return obj_power_.SetPowerStatus(state);
        }

        public string SetAirplanePowerMode(int state)
        {
            return obj_power_.SetAirplanePowerMode(state);
        }

        /// <summary>
        /// WifiSecurity interfaces
        /// </summary>
        public string GetWifiSecurityStatus()
        {
             // Wifi security group on the shared WifiSecurity object; the assessment getter below
             // forwards to GetWifiAssessmentEx.
             return obj_wifisecurity_.GetWifiSecurityStatusEx();
        }
        public string SetWifiSecurityStatus(int state)
        {
            return obj_wifisecurity_.SetWifiSecurityStatusEx(state);
        }
        public string GetWifiSecurityAssessmnet()
        {
            return obj_wifisecurity_.GetWifiAssessmentEx();
        }

        /// <summary>
        ///privacy guard interfaces
        /// </summary>
        public string IsSupportPrivacyGuard()
        {
            // Privacy guard group. The plain setter and the on-password setter are separate
            // manager calls.
            return obj_PrivacyGuard.isSupport();
        }

        public string GetPrivacyGuardStatus()
        {
            return obj_PrivacyGuard.GetPrivacyGuardStatus();
        }
        public string SetPrivacyGuardStatus(int state)
        {
            return obj_PrivacyGuard.SetPrivacyGuardStatus(state);
        }

        public string SetPrivacyGuardOnPasswordStatus(int state)
        {
            return obj_PrivacyGuard.SetPrivacyGuardOnPasswordStatus(state);
        }

        /// <summary>
        ///Privacy data
        /// </summary>
        public int IsSupportPrivacyData()
        {
            // Privacy data comes from ReadWidgetJson. This support check returns an int, unlike
            // most of the string-returning support checks above.
            return obj_ReadWidgetJson.IsSupportPrivacyData();
        }

        public int GetPrivacyDataFromWidgetJson(ref int vanBreachedAccountsScan,
            ref int vanWebsiteTrackersScan,
            ref int vanNonPrivatePasswordsScan,
            ref int figAccountMonitoredForBreaches,
            ref int figAccountsMaskedEmails,
            ref int figTrackingToolBlocked,
            ref int figSitesConnectedPrivately)
        {
            // All seven counters are forwarded by reference, so the values the reader writes land
            // directly in the caller's variables. The int result is returned as is.
            return obj_ReadWidgetJson.GetPrivacyDataFromWidgetJson(ref vanBreachedAccountsScan,
                                                                   ref vanWebsiteTrackersScan,
                                                                   ref vanNonPrivatePasswordsScan,
                                                                   ref figAccountMonitoredForBreaches,
                                                                   ref figAccountsMaskedEmails,
                                                                   ref figTrackingToolBlocked,
                                                                   ref figSitesConnectedPrivately);
        }
        #endregion


        #region VS_Interface
        /// <summary>
        /// These managers are separate static instances from the ones above. They are initialized
        /// in the same type initializer and shared the same way.
        /// </summary>
        private static VsKeyboardManager obj_keyboard_vs = new VsKeyboardManager();
        private static VsSmartSenseManager obj_SmartSense_vs = new VsSmartSenseManager();
        private static VsBatteryManager obj_battery_vs = new VsBatteryManager();
        private static VsPaperDisplayManager obj_paperDisplay_vs = new VsPaperDisplayManager();
        private static VsPrivacyGuardManager obj_PrivacyGuard_vs = new VsPrivacyGuardManager();
        private static VsMachineInforManager obj_MachineInfo_vs = new VsMachineInforManager();
        private static VsPerformanceManager obj_Performance_vs = new VsPerformanceManager();
        /// <summary>
        /// The Vs methods share one shape: the manager returns an int, and it writes output values
        /// and a response string back through the ref arguments.
        /// </summary>
        public int VsGetAutoKbbStatus(ref int nIsAutoModeEnabled, ref int nIsAutoModeOn, ref String strResponse)
        {
            return obj_SmartSense_vs.VsGetAutoKbbStatus(ref nIsAutoModeEnabled, ref nIsAutoModeOn, ref strResponse);
        }

        public int VsSetSmartSenseStatus(int state, ref String strResponse)
        {
            return obj_SmartSense_vs.VsSetSmartSenseStatus(state, ref strResponse);
        }

        public int VsIsSupportKbb(ref int nSupportKbbControl, ref String strResponse)
        {
            // Keyboard capability, status and Fn-lock calls below all use the shared
            // VsKeyboardManager.
            return obj_keyboard_vs.VsIsSupportKbb(ref  nSupportKbbControl, ref  strResponse);
        }

        public int VsGetKbbStatus(ref String strKbbLevel, ref String strKbbStatus, ref String strResponse)
        {
            return obj_keyboard_vs.VsGetKbbStatus(ref strKbbLevel, ref  strKbbStatus, ref  strResponse);
        }

        public int VsSetKbbStatus(int state, ref String strResponse)
        {
            return obj_keyboard_vs.VsSetKbbStatus(state, ref strResponse);
        }

        public int VsGetIdeaKBDCapability(ref int nSupportPrimeKey, ref int nSupportFnLock, ref String strResponse)
        {
            return obj_keyboard_vs.VsGetIdeaKBDCapability(ref nSupportPrimeKey, ref nSupportFnLock, ref  strResponse);
        }

        public int VsGetIdeaPrimeKeySettings(ref int nFnIsPrimeKey, ref String strResponse)
        {
            return obj_keyboard_vs.VsGetIdeaPrimeKeySettings(ref nFnIsPrimeKey, ref  strResponse);
        }

        public int VsGetIdeaFnLockStatus(ref int nFnLocked, ref String strResponse)
        {
            return obj_keyboard_vs.VsGetIdeaFnLockStatus(ref nFnLocked, ref  strResponse);
        }

        public int VsSetIdeaFnLockStatus(int state, ref String strResponse)
        {
            return obj_keyboard_vs.VsSetIdeaFnLockStatus(state, ref strResponse);
        }

        /// <summary>
        /// The Think capability query reports one more flag than the Idea form, for the Fn sticky
        /// key.
        /// </summary>
        public int VsGetThinkKBDCapability(ref int nSupportPrimeKey, ref int nSupportFnLock, ref int nSupportFnStickKey, ref String strResponse)
        {
            return obj_keyboard_vs.VsGetThinkKBDCapability(ref nSupportPrimeKey, ref nSupportFnLock, ref  nSupportFnStickKey, ref  strResponse);
        }

        public int VsGetThinkKBDSettings(ref int nFnIsPrimeKey, ref int nFnLocked, ref int nThinkFnSticked, ref String strResponse)
        {
            return obj_keyboard_vs.VsGetThinkKBDSettings(ref nFnIsPrimeKey, ref  nFnLocked, ref nThinkFnSticked, ref  strResponse);
        }

        public int VsSetThinkFnLockStatus(int state, ref String strResponse)
        {
            return obj_keyboard_vs.VsSetThinkFnLockStatus(state, ref strResponse);
        }

        /// <summary>
        /// Conservation mode and charge mode calls use the shared VsBatteryManager.
        /// </summary>
        public int VsIsSupportConservationMode(ref int nSupportCM, ref String strResponse)
        {
            return obj_battery_vs.VsIsSupportConservationMode(ref nSupportCM, ref  strResponse);
        }

        public int VsGetBatteryChargeMode(ref String strSupportChargeMode, ref String strCurChargeMode, ref String strResponse)
        {
            return obj_battery_vs.VsGetBatteryChargeMode(ref strSupportChargeMode, ref strCurChargeMode, ref  strResponse);
        }

        public int VsSetBatteryChargeMode(int state, ref String strResponse)
        {
            return obj_battery_vs.VsSetBatteryChargeMode(state, ref strResponse);
        }

        /// <summary>
        /// nIsVantage3x is the only input and is passed by value. Five ints and the response string
        /// come back through ref.
        /// </summary>
        public int VsGetEyeCareModeStatus(int nIsVantage3x, ref int nEyeModeStatus, ref int nEyeModeColorTemperature, ref int nIsEyeModeInSchedule, ref int nIsAPICapability, ref int nSupportEyeMode, ref String strResponse)
        {
            return obj_paperDisplay_vs.VsGetEyeCareModeStatus(nIsVantage3x, ref nEyeModeStatus, ref nEyeModeColorTemperature, ref nIsEyeModeInSchedule, ref nIsAPICapability, ref nSupportEyeMode, ref  strResponse);
        }

        public int VsSetEyeCareModeStatus(int state, int nIsVantage3x, ref String strResponse)
        {
            return obj_paperDisplay_vs.VsSetEyeCareModeStatus(state, nIsVantage3x, ref strResponse);
        }

        /// <summary>
        /// The privacy guard support check reports the plain feature and the password variant as
        /// two separate flags.
        /// </summary>
        public int VsIsSupportPrivacyGuard(ref int nSupportPG, ref int nSupportPGPassword, ref String strResponse)
        {
            return obj_PrivacyGuard_vs.VsIsSupportPrivacyGuard(ref nSupportPG, ref nSupportPGPassword, ref  strResponse);
        }

        public int VsGetPrivacyGuardStatus(ref int nPrivacyGuardOn, ref int nPrivacyGuardPasswordOn, ref String strResponse)
        {
            return obj_PrivacyGuard_vs.VsGetPrivacyGuardStatus(ref nPrivacyGuardOn, ref nPrivacyGuardPasswordOn, ref  strResponse);
        }

        public int VsSetPrivacyGuardStatus(int state, ref String strResponse)
        {
            return obj_PrivacyGuard_vs.VsSetPrivacyGuardStatus(state, ref  strResponse);
        }

        public int VsSetPrivacyGuardOnPasswordStatus(int state, ref String strResponse)
        {
            return obj_PrivacyGuard_vs.VsSetPrivacyGuardOnPasswordStatus(state, ref  strResponse);
        }

        /// <summary>
        /// Both machine-info variants fill the family name, serial number and MTM. This one returns
        /// brand, sub-brand and enclosure as strings, while the Ex form returns three int flags in
        /// their place.
        /// </summary>
        public int VsGetBasicMachineInfo(ref String strBrand, ref String strSubBrand, ref String strEnclosureType, ref String strFamilyName, ref String strSerialnumber, ref String strMTM)
        {
            return obj_MachineInfo_vs.VsGetBasicMachineInfo(ref strBrand, ref strSubBrand, ref strEnclosureType, ref strFamilyName, ref strSerialnumber, ref strMTM);
        }

        public int VsGetBasicMachineInfoEx(ref int nIsThinkMachine, ref int nIsGamingMachine, ref int nIsAioDesktop, ref String strFamilyName, ref String strSerialnumber, ref String strMTM)
        {
            return obj_MachineInfo_vs.VsGetBasicMachineInfoEx(ref nIsThinkMachine, ref nIsGamingMachine, ref nIsAioDesktop, ref strFamilyName, ref strSerialnumber, ref strMTM);
        }

        public int VsGetOsLanguageAndRegionCode(ref string strOsDisplayLanguageCode, ref string strWin32APILanguageName, ref string strHomeGeographicRegionCode)
        {
            // Three codes come back through ref: the display language, the Win32 API language name
            // and the home geographic region.
            return obj_MachineInfo_vs.VsGetOsLanguageAndRegionCode(ref strOsDisplayLanguageCode, ref strWin32APILanguageName, ref strHomeGeographicRegionCode);
        }

        public int VsIsSupportVirtualExpert(ref int nSupportVE, ref String strResponse)
        {
            // Virtual expert support comes from the machine-info manager, not from a dedicated
            // one.
            return obj_MachineInfo_vs.VsIsSupportVirtualExpert(ref  nSupportVE, ref  strResponse);
        }
        #endregion
    }
}
