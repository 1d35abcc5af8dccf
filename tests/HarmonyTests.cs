using System.Globalization;
using System.Linq;
using System.Reflection;
using Evritra.Modern.MetircsLibWrapper;
using Microsoft.Win32;
using PluginsContract;
using Xunit;

namespace Evritra.Tests
{
    public class HarmonyTelemetryTests
    {
        private static void ResetEventLogger()
        {
            // Clears the static g_eventLogger instance so each test starts without the logger an
            // earlier test left behind.
            typeof(EventLogger).GetField("g_eventLogger", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        private static void LogAllFour(CContractInterface contract)
        {
            contract.CreateInstance("Harmony", "9.9");
            contract.LogItemViewEvent("Item", "Parent");
            contract.LogItemClickEvent("Item", "Value", "Parent", "S1");
            contract.LogPageViewEvent("Page", "Context", "12", "S1");
            contract.LogEmDriverEvent("4.0");
        }

        [Fact]
        public void Job34_TheFourLogCallsReachTheOutboxWithConsent()
        {
            using (new RegistryScope().Set(Registry.CurrentUser, @"Software\Evritra\Metrics", "com.evritra.companion", "1"))
            {
                // Runs after the consent value is set, so any logger made from here on is made
                // under this test's consent.
                ResetEventLogger();
                // The outbox is made before logging, so only lines written after this point count.
                var outbox = Outbox.Telemetry();

                LogAllFour(new CContractInterface());

                var events = outbox.WaitFor(4);
                Assert.Equal(4, events.Count);
                Assert.All(events, e => Assert.Equal("Harmony", (string)e["product"]));
                // Four distinct names show that each call gives its own event rather than one
                // event repeated.
                Assert.Equal(4, events.Select(e => (string)e["name"]).Distinct().Count());
            }
        }

        [Fact]
        public void Job34_NothingIsSentWithoutConsent()
        {
            using (new RegistryScope().Set(Registry.CurrentUser, @"Software\Evritra\Metrics", "com.evritra.companion", "0"))
            {
                ResetEventLogger();
                var outbox = Outbox.Telemetry();

                LogAllFour(new CContractInterface());

                // With no consent there is no count to wait for, so a fixed second gives any late
                // write time to land before the empty check.
                System.Threading.Thread.Sleep(1000);
                Assert.Empty(outbox.NewLines());
            }
        }
    }

    public class HarmonyMachineTests
    {
        [Fact]
        public void Job26_NoVideoControllersWithoutWmi()
        {
            Assert.Equal(0, new CContractInterface().GetDriverAvaliable());
        }

        [Fact]
        public void Job40_BasicMachineInfoComesFromTheDevice()
        {
            string brand = "", subBrand = "", enclosure = "", family = "", serial = "", mtm = "";

            int result = new CContractInterface().VsGetBasicMachineInfo(ref brand, ref subBrand, ref enclosure, ref family, ref serial, ref mtm);

            Assert.Equal(1, result);
            Assert.Equal(new[] { "Idea", "IdeaPad", "Notebook", "IdeaPad 5 14ALC05", "PF2ABC12", "82LM00ABUS" }, new[] { brand, subBrand, enclosure, family, serial, mtm });
        }

        [Fact]
        public void Job40_BasicMachineInfoExFlagsANotebookOfNoThinkOrGamingBrand()
        {
            int isThink = -1, isGaming = -1, isAio = -1;
            string family = "", serial = "", mtm = "";

            int result = new CContractInterface().VsGetBasicMachineInfoEx(ref isThink, ref isGaming, ref isAio, ref family, ref serial, ref mtm);

            Assert.Equal(1, result);
            Assert.Equal(new[] { 0, 0, 0 }, new[] { isThink, isGaming, isAio });
            Assert.Equal("82LM00ABUS", mtm);
        }

        [Fact]
        public void Job40_LanguageFromTheUiCultureAndRegionFromTheHomeGeo()
        {
            using (new RegistryScope().Set(Registry.CurrentUser, @"Control Panel\International\Geo", "Name", "DE"))
            {
                string language = "", win32Language = "", region = "";

                int result = new CContractInterface().VsGetOsLanguageAndRegionCode(ref language, ref win32Language, ref region);

                Assert.Equal(1, result);
                // Expected values come from the current UI culture, so the test holds under any
                // machine locale.
                Assert.Equal(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, language);
                Assert.Equal(CultureInfo.CurrentUICulture.ThreeLetterWindowsLanguageName, win32Language);
                Assert.Equal("DE", region);
            }
        }
    }
}
