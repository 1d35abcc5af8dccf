/*
 * Reads machine identity and locale facts for callers that take results through ref parameters and
 * an int status. Brand, enclosure, family, serial number and MTM come from Device.Smbios, and the
 * gaming flag comes from Device.Tag.DeviceTags. Language codes come from the current UI culture
 * and the home region from GlobalizationPreferences. Virtual Expert support comes from a
 * Utilities.DeviceFilter "calc" request through VsGlobalVar.HandleRequest, whose result field
 * DeviceFilterResult maps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Security.Principal;
using System.Management;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Windows.System.UserProfile;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.DeviceInformation.Smbios;
using Smbios = Evritra.VantageService.Utilities.DeviceInformation.Smbios;

namespace PlugIn_Harmony.DependDlls
{
    [ExcludeFromCodeCoverage]
    class VsMachineInforManager
    {
        public VsMachineInforManager( ) { }
        #region Service Brand
        /// <summary>
        /// Copies six SMBIOS fields into the ref strings, with the brand and enclosure enums
        /// rendered by ToString. The assignments run one after another, so an exception part-way
        /// returns 0 with the earlier outputs already overwritten.
        /// </summary>
        public int VsGetBasicMachineInfo(ref string strBrand, ref string strSubBrand, ref string strEnclosureType, ref string strFamilyName, ref string strSerialnumber, ref string strMTM)
        {
            try {
                ISmbInfo readisbinfo = Device.Smbios;
                strBrand = readisbinfo.Brand.ToString();
                strSubBrand = readisbinfo.SubBrand;
                strEnclosureType = readisbinfo.EvritraEnclosureType.ToString();
                strFamilyName = readisbinfo.Family;
                strSerialnumber = readisbinfo.EvritraSerialNumber;
                strMTM = readisbinfo.Mtm;
            } catch (Exception) { return 0; }
            return 1;
        }

        /// <summary>
        /// Derives three 0/1 flags through the private helpers before reading family, serial number
        /// and MTM. IsGamingMachine catches its own exceptions, but an exception from the other two
        /// helpers or the SMBIOS reads lands in the catch here and returns 0.
        /// </summary>
        public int VsGetBasicMachineInfoEx(ref int nIsThinkMachine, ref int nIsGamingMachine, ref int nIsAioDesktop, ref string strFamilyName, ref string strSerialnumber, ref string strMTM)
        {
            try
            {
                nIsThinkMachine = IsThinkMachine( );
                nIsGamingMachine = IsGamingMachine( );
                nIsAioDesktop = IsAioDesktop( );

                ISmbInfo readisbinfo = Device.Smbios;
                strFamilyName = readisbinfo.Family;
                strSerialnumber = readisbinfo.EvritraSerialNumber;
                strMTM = readisbinfo.Mtm;
            }
            catch (Exception) { return 0; }
            return 1;
        }

        public int VsGetOsLanguageAndRegionCode(ref string strOsDisplayLanguageCode, ref string strWin32APILanguageName, ref string strHomeGeographicRegionCode)
        {
            //CurrentCulture --> Windows\DateFormat: English-United States, think about value not find in the machines
            strOsDisplayLanguageCode = "en";
            strWin32APILanguageName = "ENU";
            strHomeGeographicRegionCode = "us";
            try {
                // The defaults above only survive if nothing here is reached. A null
                // CurrentUICulture yields null through ?. rather than en or ENU, and if
                // GlobalizationPreferences throws, the method returns 0 with the two culture
                // values already assigned. An en-US UI culture gives "en" and "ENU".
                strOsDisplayLanguageCode = System.Globalization.CultureInfo.CurrentUICulture?.TwoLetterISOLanguageName;
                strWin32APILanguageName = System.Globalization.CultureInfo.CurrentUICulture?.ThreeLetterWindowsLanguageName;
                strHomeGeographicRegionCode = GlobalizationPreferences.HomeGeographicRegion;
                System.Diagnostics.Trace.WriteLine("BG  OsDisplayLanguage = " + strOsDisplayLanguageCode +
                    ", Win32APILanguageName = " + strWin32APILanguageName +
                    ", HomeGeographicRegion = " + strHomeGeographicRegionCode);
            } catch (Exception) { return 0; }
            return 1;
        }

        /// <summary>
        /// Asks the device filter to evaluate HypothesisGroups.VirtualExpert. nSupportVE is 1 when
        /// the result text equals "true" in any casing. The method returns nSupportVE itself, so 0
        /// covers unsupported, an empty reply and a caught exception alike.
        /// </summary>
        public int VsIsSupportVirtualExpert(ref int nSupportVE, ref string strResponse)
        {
            nSupportVE = 0;
            strResponse = "null";
            try {
                string argsValue = "{\"var\":\"HypothesisGroups.VirtualExpert\"}";
                string strResult = VsGlobalVar.HandleRequest("Utilities.DeviceFilter", "calc", argsValue);
                if (strResult != null) {
                    strResponse = strResult;
                    // The envelope is parsed with PluginsContract's Response type here, whereas
                    // the keyboard and vision methods use the Contract Response type.
                    string plStrResponse = PluginsContract.Serialization<PluginsContract.Response>.FromJson(strResult).Payload;
                    if (plStrResponse != null) {
                        var result = Serialization<DeviceFilterResult>.FromJson(plStrResponse).Result;
                        if (result != null) {
                            nSupportVE = (String.Equals(result.ToString(), "true", StringComparison.InvariantCultureIgnoreCase)) ? 1 : 0;
                        }
                    }
                }
            } catch (Exception) { return 0; }
            return nSupportVE;
        }

        /* Add for Gaming* AIO machines */
        private int IsThinkMachine()
        {
            return (Device.Smbios.Brand == Smbios.Model.BrandType.Thinkpad) ? 1 : 0;
        }
        /// <summary>
        /// Returns 1 when any tag key or tag value is "Gaming" or "System.Profile.Gaming". An empty
        /// dictionary, or an exception while reading the tags, gives 0.
        /// </summary>
        private int IsGamingMachine()
        {
            int nIsGaming = 0;
            try
            {
                Dictionary<string, string> deviceTag = Device.Tag.DeviceTags;//Gaming:Gaming, "System.Profile.Gaming",
                if (deviceTag.Count > 0)
                {
                    string strGaming = "System.Profile.Gaming";
                    if (deviceTag.ContainsKey("Gaming") || deviceTag.ContainsKey(strGaming))
                    {
                        nIsGaming = 1;
                    }
                    else if (deviceTag.ContainsValue("Gaming") || deviceTag.ContainsValue(strGaming))
                    {
                        nIsGaming = 1;
                    }
                }
            }
            catch (Exception) { return 0; }
            return nIsGaming;
        }
        /// <summary>
        /// Returns 1 for the Invalid, AllInOne, AllInOneDesktop and SFF enclosure types, so Invalid
        /// counts as 1 here as well.
        /// </summary>
        private int IsAioDesktop()
        {
            Smbios.Model.EnclosureType evritraEnclosureType = Device.Smbios.EvritraEnclosureType;
            if ((evritraEnclosureType == Smbios.Model.EnclosureType.Invalid)
                || (evritraEnclosureType == Smbios.Model.EnclosureType.AllInOne)
                || (evritraEnclosureType == Smbios.Model.EnclosureType.AllInOneDesktop)
                || (evritraEnclosureType == Smbios.Model.EnclosureType.SFF)
                )
            {
                return 1;
            }
            return 0;
        }
        #endregion

    }

    /// <summary>
    /// Target for the device filter payload. Result is typed as object so that any JSON value
    /// deserializes, and the caller compares its ToString text.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class DeviceFilterResult : Serialization<DeviceFilterResult>
    {
        [JsonProperty("result")]
        public Object Result;
    }
}
