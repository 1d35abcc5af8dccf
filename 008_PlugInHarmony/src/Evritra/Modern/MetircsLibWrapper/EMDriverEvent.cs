using System;
using System.Globalization;
using System.Linq;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.DeviceInformation;

namespace Evritra.Modern.MetircsLibWrapper
{
    public class EMDriverEvent
    {
        /// <summary>
        /// Fills the ref arguments in order; if one step throws, the arguments already filled keep
        /// their new values and the rest keep what the caller passed in.
        /// </summary>
        public static void GetDeviceInfo(ref string strFamilyName, ref string strMT, ref string strBiosVersion, ref string strOSVersion, ref string strGEO, ref string strLanguage)
        {
            try
            {
                var smbiosInfo = Device.Smbios;
                strFamilyName = smbiosInfo.Family;
                strMT = smbiosInfo.Mt;          
                strBiosVersion = smbiosInfo.BiosVersion;
                strOSVersion = Device.Os.OsFullVersion;
                strGEO = GetRegionCodeOfHomeGeographic();
                // Two-letter ISO 639-1 code, for example "en" when the UI culture is en-US.
                strLanguage = CultureInfo.CurrentUICulture?.TwoLetterISOLanguageName;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"Get DeviceInfo exception: msg =  {ex.Message}");
            }
        }

        /// <summary>
        /// Uses the Windows Runtime home region first and falls back to the region of the current
        /// culture format only when that value is empty or whitespace.
        /// </summary>
        private static string GetRegionCodeOfHomeGeographic()
        {
            var homeGeographicRegionTmp = Windows.System.UserProfile.GlobalizationPreferences.HomeGeographicRegion;

            if (string.IsNullOrWhiteSpace(homeGeographicRegionTmp))
            {
                homeGeographicRegionTmp = GetRegionCodeOfFormat(); // If the user mode process cannot retrieve the value, then retrieve the value in the format of culture.
            }

            return homeGeographicRegionTmp;
        }

        /// <summary>
        /// Returns the two-letter code of the first specific culture whose English region name
        /// is the current region's English name; for example, "United States" gives "US".
        /// </summary>
        private static string GetRegionCodeOfFormat()
        {
            var regionInfos = CultureInfo.GetCultures(CultureTypes.SpecificCultures).
                              Select(x => new RegionInfo(x.Name));
            var currentRegion = RegionInfo.CurrentRegion.EnglishName;

            return regionInfos.FirstOrDefault(region => region.EnglishName == currentRegion).TwoLetterISORegionName;
        }
    }
}
