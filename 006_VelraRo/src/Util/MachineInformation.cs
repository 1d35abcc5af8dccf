/*
 * Reads device fields from Device.Smbios, plus a region code, and writes them as string values
 * under the QuickSetting key in HKLM. UpdateMachineInfoToReg is the only public entry. It logs and
 * swallows any exception, so a failure partway through leaves whatever values were already
 * written.
 */
using System;
using System.Globalization;
using System.Linq;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.DeviceInformation;
using Microsoft.Win32;
using Windows.System.UserProfile;

namespace VelraRo.Util
{
    public class MachineInformation
    {
        private static readonly string _QuickSettingPath = @"SOFTWARE\Evritra\QuickSetting";

        public static void UpdateMachineInfoToReg()
        {
            try
            {
                LogUtil.Logger.Info("MachineInfo: update info to reg");
                RetrieveNSaveMachineInfoToReg();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("MachineInfo exception: failed to update info. " + e.Message);
            }
        }

        private static void RetrieveNSaveMachineInfoToReg()
        {
            // Brand and the enclosure type are stored as their ToString text; the other fields are
            // stored as returned.
            var smbInfo = Device.Smbios;
   
            string brand = smbInfo.Brand.ToString();
            string subBrand = smbInfo.SubBrand;
            string region = GetRegionCodeOfHomeGeographic();
            string enclosureType = smbInfo.EvritraEnclosureType.ToString();
            string family = smbInfo.Family;
            string mtm = smbInfo.Mtm;
            string serialnumber = smbInfo.EvritraSerialNumber;

            SetRegInfo(brand, subBrand, region, enclosureType, family, mtm, serialnumber);
        }
        
        private static void SetRegInfo(string brand, string subBrand, string region,
            string enclosureType, string family, string mtm, string serialnumber)
        {
            RegistryKey localMachine = Registry.LocalMachine;

            // Opens the key for writing, or creates it when it is absent. The process must be able
            // to write under HKLM; an access failure throws, and UpdateMachineInfoToReg catches
            // it.
            using (RegistryKey quickSettingKey = localMachine.OpenSubKey(_QuickSettingPath, true) ?? localMachine.CreateSubKey(_QuickSettingPath))
            if (quickSettingKey != null)
            {
                LogUtil.Logger.Info("Set basice machine info to HKLM");
                // RegistryKey.SetValue throws on a null value, so a null field stops the remaining
                // writes, while the earlier ones stay.
                quickSettingKey.SetValue("Brand", brand, RegistryValueKind.String);
                quickSettingKey.SetValue("SubBrand", subBrand, RegistryValueKind.String);
                quickSettingKey.SetValue("Region", region, RegistryValueKind.String);
                quickSettingKey.SetValue("EnclosureType", enclosureType, RegistryValueKind.String);
                quickSettingKey.SetValue("Family", family, RegistryValueKind.String);
                quickSettingKey.SetValue("MTM", mtm, RegistryValueKind.String);
                quickSettingKey.SetValue("Serialnumber", serialnumber, RegistryValueKind.String);

                // The key is closed here, or by the using when a write throws.
                quickSettingKey.Close();
            }

            localMachine.Close();
        }

        /// <summary>
        /// Prefers the user's home geographic region, and falls back to the current region when
        /// that value is null or blank.
        /// </summary>
        private static string GetRegionCodeOfHomeGeographic()
        {
            string geo = GlobalizationPreferences.HomeGeographicRegion;
            if (string.IsNullOrWhiteSpace(geo))
            {
                geo = GetRegionCodeOfFormat();
            }

            return geo;
        }

        private static string GetRegionCodeOfFormat()
        {
            // Builds a RegionInfo for each specific culture lazily and stops at the first match.
            // If none matches, targetRegion is null and the property access throws, which
            // UpdateMachineInfoToReg catches.
            var regions = CultureInfo.GetCultures(CultureTypes.SpecificCultures).Select(x => new RegionInfo(x.Name));
            var currentRegion = RegionInfo.CurrentRegion.EnglishName;
            // Takes the first specific culture whose region English name is the current one.
            var targetRegion = regions.FirstOrDefault(region => region.EnglishName == currentRegion);

            return targetRegion.TwoLetterISORegionName;
        }
    }
}
