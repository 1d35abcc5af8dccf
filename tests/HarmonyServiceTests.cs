using System;
using System.IO;
using PluginsContract;
using Xunit;

namespace Evritra.Tests
{
    /// <summary>008's Vs methods and privacy data, answered by the stand-in Vantage service.</summary>
    public class HarmonyServiceTests : DeviceTest
    {
        private readonly CContractInterface _contract = new CContractInterface();
        /// <summary>
        /// Each Vs call writes its raw reply here by ref; the tests only check the parsed values.
        /// </summary>
        private string _response = "";

        [Fact]
        public void Job33_PrivacyDataIsSupportedWhenTheDeviceFilterEnablesIt()
        {
            Assert.Equal(1, _contract.IsSupportPrivacyData());
        }

        [Fact]
        public void Job33_WidgetCountersPreferFigLeafOverVantage()
        {
            string packages = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages");
            string figLeaf = Path.Combine(packages, "Evritra.FigLeaf_e83k4pgknp69a", "LocalState");
            string vantage = Path.Combine(packages, "E046963F.EvritraCompanion_k1h2ywk1493x8", "LocalState");
            // Cleanup removes the whole Packages folder only when this test created it.
            bool existed = Directory.Exists(packages);
            Directory.CreateDirectory(figLeaf);
            Directory.CreateDirectory(vantage);
            try
            {
                File.WriteAllText(Path.Combine(vantage, "widget_data.json"), "{\"counters\": {\"breachedAccountsScan\": \"3\", \"websiteTrackersScan\": \"41\", \"nonPrivatePasswordsScan\": \"2\"}}");
                int[] counters = new int[7];

                Assert.Equal(1, _contract.GetPrivacyDataFromWidgetJson(ref counters[0], ref counters[1], ref counters[2], ref counters[3], ref counters[4], ref counters[5], ref counters[6]));
                // With only the Vantage file present the call returns 1 and fills the first three
                // counters, leaving -1 in the four it does not supply.
                Assert.Equal(new[] { 3, 41, 2, -1, -1, -1, -1 }, counters);

                // The FigLeaf file name has no extension, unlike the Vantage one.
                File.WriteAllText(Path.Combine(figLeaf, "widget_data"), "{\"counters\": {\"accountsMonitoredForBreaches\": \"5\", \"accountsMaskedEmails\": \"1\", \"trackersBlocked\": \"120\", \"sitesConnectedPrivately\": \"9\"}}");

                Assert.Equal(2, _contract.GetPrivacyDataFromWidgetJson(ref counters[0], ref counters[1], ref counters[2], ref counters[3], ref counters[4], ref counters[5], ref counters[6]));
                // With both files present the call returns 2 and FigLeaf wins: all seven counters
                // are overwritten, and the three Vantage ones go back to -1.
                Assert.Equal(new[] { -1, -1, -1, 5, 1, 120, 9 }, counters);
            }
            finally
            {
                Directory.Delete(existed ? Path.GetDirectoryName(figLeaf) : packages, true);
                if (existed) Directory.Delete(Path.GetDirectoryName(vantage), true);
            }
        }

        [Fact]
        public void Job35_Keyboard()
        {
            int support = 0, primeKey = 0, fnLock = 0, sticky = -1, fnIsPrime = 0, locked = 0;
            string level = "", status = "";

            Assert.Equal(1, _contract.VsIsSupportKbb(ref support, ref _response));
            Assert.Equal(1, support);
            Assert.Equal(1, _contract.VsGetIdeaKBDCapability(ref primeKey, ref fnLock, ref _response));
            Assert.Equal(new[] { 1, 1 }, new[] { primeKey, fnLock });
            Assert.Equal(1, _contract.VsGetIdeaPrimeKeySettings(ref fnIsPrime, ref _response));
            Assert.Equal(1, fnIsPrime);

            _contract.VsSetKbbStatus(3, ref _response);
            _contract.VsSetIdeaFnLockStatus(1, ref _response);

            _contract.VsGetKbbStatus(ref level, ref status, ref _response);
            // Backlight value 3 reads back as the status "Auto".
            Assert.Equal("Auto", status);
            _contract.VsGetIdeaFnLockStatus(ref locked, ref _response);
            Assert.Equal(1, locked);
        }

        [Fact]
        public void Job35_ThinkKeyboard()
        {
            int primeKey = 0, fnLock = 0, sticky = -1, fnIsPrime = 0, locked = 0, sticked = -1;

            _contract.VsGetThinkKBDCapability(ref primeKey, ref fnLock, ref sticky, ref _response);
            // sticky starts at -1 so that the 0 read here shows it was written.
            Assert.Equal(new[] { 1, 1, 0 }, new[] { primeKey, fnLock, sticky });

            _contract.VsSetThinkFnLockStatus(1, ref _response);

            Assert.Equal(1, _contract.VsGetThinkKBDSettings(ref fnIsPrime, ref locked, ref sticked, ref _response));
            Assert.Equal(new[] { 1, 1, 0 }, new[] { fnIsPrime, locked, sticked });
        }

        [Fact]
        public void Job36_SmartSense()
        {
            int enabled = 0, on = 0;

            _contract.VsSetSmartSenseStatus(0, ref _response);

            Assert.Equal(1, _contract.VsGetAutoKbbStatus(ref enabled, ref on, ref _response));
            // Turning smart sense off leaves the auto backlight capability at 1 and turns only its
            // on flag to 0.
            Assert.Equal(new[] { 1, 0 }, new[] { enabled, on });
        }

        [Fact]
        public void Job37_Battery()
        {
            int conservation = 0;
            string supported = "", current = "";

            Assert.Equal(1, _contract.VsIsSupportConservationMode(ref conservation, ref _response));
            Assert.Equal(1, conservation);

            _contract.VsSetBatteryChargeMode(2, ref _response);

            _contract.VsGetBatteryChargeMode(ref supported, ref current, ref _response);
            Assert.Equal("Normal,Quick,Storage", supported);
            // Mode 2 reads back as Storage, the entry at zero-based position 2 in the supported
            // list.
            Assert.Equal("Storage", current);
        }

        private int[] EyeCare()
        {
            int[] values = new int[5];
            Assert.Equal(1, _contract.VsGetEyeCareModeStatus(1, ref values[0], ref values[1], ref values[2], ref values[3], ref values[4], ref _response));
            return values;
        }

        [Fact]
        public void Job38_EyeCare()
        {
            _contract.VsSetEyeCareModeStatus(1, 1, ref _response);
            _contract.VsSetEyeCareModeStatus(5200, 1, ref _response);
            _contract.VsSetEyeCareModeStatus(4, 1, ref _response);

            // Status, colour temperature, in schedule (InSchedule and MyScheduleState), API capability, support.
            Assert.Equal(new[] { 1, 5200, 0, 1, 1 }, EyeCare());
            Assert.Contains("\"value\": \"BG3.X\"", File.ReadAllText(Path.Combine(DeviceFolder, "SystemManagement.VisionProtection", "Get-CTempSettings.json")));
        }

        [Theory]
        [InlineData("Support", false, 1)]
        [InlineData("NotAvailable", false, 2)]
        [InlineData("NotSupport", false, 0)]
        [InlineData("Support", true, 3)]
        [InlineData("NotAvaliable", true, 4)]
        [InlineData("NotSupport", true, 5)]
        public void Job38_EyeCareCapabilityCodesWithAndWithoutTheWhiteList(string capability, bool whiteList, int expected)
        {
            string file = Path.Combine(DeviceFolder, "SystemManagement.VisionProtection", "Get-CTempSettings.json");
            // Every quoted "Support" value in the file is replaced, and for "Support" itself the
            // file stays as it was.
            File.WriteAllText(file, File.ReadAllText(file).Replace("\"Support\"", "\"" + capability + "\""));
            string manifest = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evritra", "Vantage", "Addins", "SmartInteractAddin", "AddinManifest.xml");
            if (whiteList)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(manifest));
                // The manifest's presence with this minimal content is enough to move the codes
                // from 0–2 to 3–5.
                File.WriteAllText(manifest, "<AddinManifest/>");
            }
            try
            {
                Assert.Equal(expected, EyeCare()[4]);
            }
            finally
            {
                if (whiteList) Directory.Delete(Path.GetDirectoryName(manifest), true);
            }
        }

        [Fact]
        public void Job39_PrivacyGuard()
        {
            // on starts at -1 so that the values read below show they were written by the call.
            int supported = 0, onPasswordSupported = 0, on = -1, onPassword = 0;

            Assert.Equal(1, _contract.VsIsSupportPrivacyGuard(ref supported, ref onPasswordSupported, ref _response));
            Assert.Equal(new[] { 1, 1 }, new[] { supported, onPasswordSupported });

            _contract.VsSetPrivacyGuardStatus(1, ref _response);
            _contract.VsSetPrivacyGuardOnPasswordStatus(1, ref _response);

            Assert.Equal(1, _contract.VsGetPrivacyGuardStatus(ref on, ref onPassword, ref _response));
            Assert.Equal(new[] { 1, 1 }, new[] { on, onPassword });

            _contract.VsSetPrivacyGuardStatus(0, ref _response);

            Assert.Equal(1, _contract.VsGetPrivacyGuardStatus(ref on, ref onPassword, ref _response));
            // Only the guard's own state is checked after turning it off; the on-password flag is
            // not read again.
            Assert.Equal(0, on);
        }

        [Fact]
        public void Job40_VirtualExpertFromTheDeviceFilter()
        {
            int supported = 0;

            Assert.Equal(1, _contract.VsIsSupportVirtualExpert(ref supported, ref _response));
            Assert.Equal(1, supported);
        }
    }
}
