/*
 * Declares the plug-in contract under a fixed interop GUID, plus a small ResponseType enum. Many
 * features appear in two shapes. One is a string-returning method, usually ending in Ex. The other
 * is an int-returning Vs method that passes its results back through ref parameters, usually with
 * a strResponse string. Several Vs members have exactly the signatures of VsSmartSenseManager and
 * VsPrivacyGuardManager methods, which return 1 when no exception occurred and 0 otherwise.
 */
using System;

namespace PluginsContract
{
    /// <summary>
    /// The GUID fixes the interface identity for COM interop. Changing it, or reordering members,
    /// changes what existing COM clients bind to.
    /// </summary>
    [System.Runtime.InteropServices.Guid("8014C9CD-5A15-41F0-889C-CB9EE0CC2284")]
    public interface IContractInterface
    {
        string IsSupportDolbyEx();
        string GetDolbyStatusEx();
        string SetDolbyStatusEx(int state);
        string GetECourseStatusEx();
        string SetECourseStatusEx(int state);
        string CheckDolbySupportEx();

        string IsThinkBrandMachine();
        int IsThinkBrandMachineEx();
        string IsSupportBacklightEx();
        string GetBacklightStatusEx();
        string SetBacklightStatusEx(int state);
        string GetIdeaKBDCapability();
        string GetIdeaPrimeKeySettings();
        string GetIdeaFnLockStatus();
        string SetIdeaFnLockStatus(int state);
        string GetThinkKBDCapability();
        string GetThinkKBDSettings();
        string SetThinkPrimaryFunction(int state);
        string SetThinkFnLockStatus(int state);
        string IsSupportTouchPadEx();
        string GetTouchPadStatusEx();
        string SetTouchPadStatusEx(int state);
        /// <summary>
        /// A second TouchPad trio alongside the Ex members above; an implementer has to provide
        /// both sets.
        /// </summary>
        string IsSupportTouchPadEx2();
        string GetTouchPadStatusEx2();
        string SetTouchPadStatusEx2(int state);
        string IsSupportCameraEx();
        string GetCameraStatusEx();
        string SetCameraStatusEx(int state);
        string IsSupportMicphoneEx();
        string GetMicphoneStatusEx();
        string SetMicphoneStatusEx(int state);
        string IsSupportPapaerdisplayEx();
        string GetPapaerdisplayStatusEx();
        string SetPapaerdisplayStatusEx(int state);
        string GetEyeCareModeStatusEx(int nVantage3x);
        string SetEyeCareModeStatusEx(int state, int nVantage3x);
        int GetDriverAvaliable();

        string IsSupportHotSoptEx();
        string GetHotSoptStatusEx();
        string SetHotSoptStatusEx(int state, string shareName, string shareKey);
        string IsSupportBatteryEx();
        string GetBatteryStatusEx();
        string GetBatteryChargeModeEx();
        string SetBatteryChargeModeEx(int state);
        string GetBatteryStorageModeEx();
        string SetBatteryStorageModeEx(int type);
        string GetBatteryExpressModeEx();
        string SetBatteryExpressModeEx(int type);
        string GetChargeThresholdStatusEx();
        string SetChargeThresholdStatusEx(int state, string strSlot1, string strSlot2);

        string GetDeviceMtmFromSmbios();

        string IsSupportSmartSenseEx();
        string GetAutoKBDBacklightEx();
        string GetSmartSenseStatusEx();
        string SetSmartSenseStatusEx(int state);

        // power slider
        string GetPowerCapability();
        string GetAllPowerSettings();
        string SetPowerSettings(int state);
        string SetAirplanePowerMode(int state);

        // wifi security
        string GetWifiSecurityStatus();
        string SetWifiSecurityStatus(int state);
        string GetWifiSecurityAssessmnet();

        // privacyguard
        string IsSupportPrivacyGuard();
        string GetPrivacyGuardStatus();
        string SetPrivacyGuardStatus(int state);

        /// <summary>
        /// In VsPrivacyGuardManager the matching Vs method sends "True"/"False", whereas the main
        /// PrivacyGuard switch sends "1"/"0".
        /// </summary>
        string SetPrivacyGuardOnPasswordStatus(int state);

        // Privacy data
        int IsSupportPrivacyData();
        /// <summary>
        /// As with every ref parameter here, callers must assign the seven counters before the
        /// call.
        /// </summary>
        int GetPrivacyDataFromWidgetJson(ref int vanBreachedAccountsScan, ref int vanWebsiteTrackersScan, ref int vanNonPrivatePasswordsScan,
            ref int figAccountMonitoredForBreaches, ref int figAccountsMaskedEmails, ref int figTrackingToolBlocked, ref int figSitesConnectedPrivately);

        void CreateInstance(string productName, string productVersion);
        void LogItemViewEvent(string itemName, string parentName);
        void LogItemClickEvent(string itemName, string itemValue, string itemParent, string appSessionID);
        void LogPageViewEvent(string pageName, string pageContext, string pageDuration, string appSessionID);

        // Log Emdriver
        void LogEmDriverEvent(string strVantageVersion);

        /// <summary>
        /// This and the next member match the VsSmartSenseManager methods signature for signature,
        /// so an implementation can forward to them unchanged.
        /// </summary>
        int VsGetAutoKbbStatus(ref int nIsAutoModeEnabled, ref int nIsAutoModeOn, ref string strResponse);
        int VsSetSmartSenseStatus(int state, ref string strResponse);


        // Kbb
        int VsIsSupportKbb(ref int nSupportKbbControl, ref string strResponse);
        int VsGetKbbStatus(ref string strKbbLevel, ref string strKbbStatus, ref string strResponse);
        int VsSetKbbStatus(int state, ref string strResponse);

        int VsGetIdeaKBDCapability(ref int nSupportPrimeKey, ref int nSupportFnLock, ref string strResponse);
        int VsGetIdeaPrimeKeySettings(ref int nFnIsPrimeKey, ref string strResponse);
        int VsGetIdeaFnLockStatus(ref int nFnLocked, ref string strResponse);
        int VsSetIdeaFnLockStatus(int state, ref string strResponse);

        /// <summary>
        /// The Think variants differ from the Idea ones by an extra sticky Fn flag:
        /// nSupportFnStickKey in the capability call and nThinkFnSticked in the settings call.
        /// </summary>
        int VsGetThinkKBDCapability(ref int nSupportPrimeKey, ref int nSupportFnLock, ref int nSupportFnStickKey, ref string strResponse);
        int VsGetThinkKBDSettings(ref int nFnIsPrimeKey, ref int nFnLocked, ref int nThinkFnSticked, ref string strResponse);
        int VsSetThinkFnLockStatus(int state, ref string strResponse);

        // chm
        int VsIsSupportConservationMode(ref int nSupportCM, ref string strResponse);
        int VsGetBatteryChargeMode(ref string strSupportChargeMode, ref string strCurChargeMode, ref string strResponse);
        int VsSetBatteryChargeMode(int state, ref string strResponse);

        // eye
        int VsGetEyeCareModeStatus(int nIsVantage3x, ref int nEyeModeStatus, ref int nEyeModeColorTemperature, ref int nIsEyeModeInSchedule, ref int nIsAPICapability, ref int nSupportEyeMode, ref string strResponse);
        int VsSetEyeCareModeStatus(int state, int nIsVantage3x, ref string strResponse);

        // privacyguard
        int VsIsSupportPrivacyGuard(ref int nSupportPG, ref int nSupportPGPassword, ref string strResponse);
        /// <summary>
        /// This and the neighbouring PrivacyGuard Vs members match VsPrivacyGuardManager's methods
        /// signature for signature.
        /// </summary>
        int VsGetPrivacyGuardStatus(ref int nPrivacyGuardOn, ref int nPrivacyGuardPasswordOn, ref string strResponse);
        int VsSetPrivacyGuardStatus(int state, ref string strResponse);
        int VsSetPrivacyGuardOnPasswordStatus(int state, ref string strResponse);

        // SystemManagement serals query for contract layer
        int VsGetBasicMachineInfo(ref string strBrand, ref string strSubBrand, ref string strEnclosureType, ref string strFamilyName, ref string strSerialnumber, ref string strMTM);
        /// <summary>
        /// The Ex form replaces the brand, sub-brand and enclosure strings with three int flags but
        /// keeps family name, serial number and MTM; neither form has a strResponse parameter.
        /// </summary>
        int VsGetBasicMachineInfoEx(ref int nIsThinkMachine, ref int nIsGamingMachine, ref int nIsAioDesktop, ref string strFamilyName, ref string strSerialnumber, ref string strMTM);

        int VsGetOsLanguageAndRegionCode(ref string strOsDisplayLanguageCode, ref string strWin32APILanguageName, ref string strHomeGeographicRegionCode);

        int VsIsSupportVirtualExpert(ref int nSupportVE, ref string strResponse);

    }

    /// <summary>
    /// No member of the interface refers to this enum; by default numbering, Result is 0 and
    /// Progress is 1.
    /// </summary>
    public enum ResponseType
    {
        Result, Progress
    }
}
