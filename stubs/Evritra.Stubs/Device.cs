// Stand-in for the maker's device information library: SMBIOS fields and device tags come from
// the stand-in device's CommonApplicationData\Evritra\Device\Device.json, the OS version from the
// registry where Windows keeps it.
using System;
using System.Collections.Generic;
using System.IO;
using Evritra.Stubs;
using Evritra.VantageService.Utilities.DeviceInformation.Smbios;
using Evritra.VantageService.Utilities.DeviceInformation.Smbios.Model;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Evritra.VantageService.Utilities.DeviceInformation.Smbios.Model
{
    public enum BrandType
    {
        Unknown,
        Idea,
        Think,
        Thinkpad
    }

    public enum EnclosureType
    {
        Invalid,
        Notebook,
        AllInOne,
        AllInOneDesktop,
        SFF,
        EvritraAllInOneCertified,
        EvritraDesktopCertified,
        EvritraWorkstationCertified,
        EvritraTowerCertified
    }
}

namespace Evritra.VantageService.Utilities.DeviceInformation.Smbios
{
    public interface ISmbInfo
    {
        BrandType Brand { get; }
        string SubBrand { get; }
        EnclosureType EvritraEnclosureType { get; }
        string Family { get; }
        string Mtm { get; }
        string Mt { get; }
        string BiosVersion { get; }
        string EvritraSerialNumber { get; }
    }
}

namespace Evritra.VantageService.Utilities.DeviceInformation
{
    public static class Device
    {
        public static ISmbInfo Smbios => Load().Smbios;

        public static OsInfo Os { get; } = new OsInfo();

        public static TagInfo Tag => new TagInfo { DeviceTags = Load().DeviceTags ?? new Dictionary<string, string>() };

        private static DeviceData Load()
        {
            return JsonConvert.DeserializeObject<DeviceData>(File.ReadAllText(StubPaths.CommonData("Evritra", "Device", "Device.json")));
        }

        private class DeviceData
        {
            public SmbInfo Smbios { get; set; }
            public Dictionary<string, string> DeviceTags { get; set; }
        }

        private class SmbInfo : ISmbInfo
        {
            public BrandType Brand { get; set; }
            public string SubBrand { get; set; }
            public EnclosureType EvritraEnclosureType { get; set; }
            public string Family { get; set; }
            public string Mtm { get; set; }
            public string Mt { get; set; }
            public string BiosVersion { get; set; }
            public string EvritraSerialNumber { get; set; }
        }
    }

    public class OsInfo
    {
        /// <summary>"major.minor.build" from HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion.</summary>
        public string OsFullVersion
        {
            get
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    return $"{key?.GetValue("CurrentMajorVersionNumber")}.{key?.GetValue("CurrentMinorVersionNumber")}.{key?.GetValue("CurrentBuildNumber")}";
                }
            }
        }

        public string OsBitness => Environment.Is64BitOperatingSystem ? "64" : "32";
    }

    public class TagInfo
    {
        public Dictionary<string, string> DeviceTags { get; set; }
    }
}
