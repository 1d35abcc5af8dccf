using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace Evritra.Tests
{
    public class ShowBatteryLowToastNotificationTests
    {
        [Fact]
        public void Job8_StartsAndExitsAtOnce()
        {
            // The program is expected to exit with code 0 and print nothing.
            var result = Programs.Run("004_ShowBatteryLowToastNotification", "ShowBatteryLowToastNotification");

            Assert.Equal(0, result.ExitCode);
            Assert.Equal("", result.Output);
        }
    }

    public class IdeaIntelligentCoolingMetricsTests
    {
        private const string Part = "005_EvritraModern";
        private const string Program = "IdeaIntelligentCoolingMetrics";
        private const string ItsKey = @"SYSTEM\CurrentControlSet\Services\LITSSVC\LNBITS\IC";

        /// <summary>
        /// Consent writes both conditions the event needs. Job10_SendsNothing shows that consent
        /// "0" or a version below 0x4000 each suppresses the event.
        /// </summary>
        private static RegistryScope Consent(string value, int itsVersion) => new RegistryScope()
            .Set(Registry.CurrentUser, @"Software\Evritra\Metrics", "com.evritra.companion", value)
            .Set(Registry.LocalMachine, ItsKey, "Version", itsVersion, RegistryValueKind.DWord);

        [Fact]
        public void Job10_ItsStatusEventCarriesModesSwitchWayAndVersion()
        {
            using (Consent("1", 0x5000))
            {
                var outbox = Outbox.Telemetry();

                // The argument has four fields: the modes word, two times and the session id.
                // 1073741825 is (1 << 30) | 1, so the current and last mode are both code 1, which
                // reports as ISTD.
                Programs.Run(Part, Program, "1073741825,1660317597943,1660317681537,1113120300");

                var evt = Assert.Single(outbox.NewLines());
                Assert.Equal("9D44MKUAG915", (string)evt["name"]);
                string status = (string)evt["data"]["its_status_json"];
                // "SessinId" is matched exactly as the event spells it.
                Assert.Contains("{\"name\":\"SessinId\",\"value\":\"1113120300\"}", status);
                Assert.Contains("{\"name\":\"CurrentMode\",\"value\":\"ISTD\"}", status);
                Assert.Contains("{\"name\":\"LastMode\",\"value\":\"ISTD\"}", status);
                Assert.Contains("{\"name\":\"ModeSwitchWay\",\"value\":\"AUTO\"}", status);
                // Version 0x5000 reports as 4.0, while 0x6000 in the next test reports as 5.0.
                Assert.Contains("{\"name\":\"ITSVersion\",\"value\":\"4.0\"}", status);
            }
        }

        [Fact]
        public void Job10_ManualSwitchWithinToolbarTimeIsTrayAndNewestVersionIsFive()
        {
            // Bit 60 marks a manual switch; a trigger after the toolbar started and before it exited is TRAY.
            using (Consent("1", 0x6000)
                .Set(Registry.CurrentUser, @"Software\Evritra\BatteryGauge", "IdeaITSToolbarInitTime", "100")
                .Set(Registry.CurrentUser, @"Software\Evritra\BatteryGauge", "IdeaITSToolbarExitTime", "90"))
            {
                var outbox = Outbox.Telemetry();
                // The current mode sits in the low bits and the last mode starts at bit 30. Here 8
                // gives EP and 4 gives BS.
                string modes = ((1UL << 60) | (4UL << 30) | 8UL).ToString();

                // '|' separates the fields here, as ',' does elsewhere. The trigger time 150 comes
                // after the init time 100.
                Programs.Run(Part, Program, modes + "|1|150|7");

                string status = (string)Assert.Single(outbox.NewLines())["data"]["its_status_json"];
                Assert.Contains("{\"name\":\"CurrentMode\",\"value\":\"EP\"}", status);
                Assert.Contains("{\"name\":\"LastMode\",\"value\":\"BS\"}", status);
                Assert.Contains("{\"name\":\"ModeSwitchWay\",\"value\":\"TRAY\"}", status);
                Assert.Contains("{\"name\":\"ITSVersion\",\"value\":\"5.0\"}", status);
            }
        }

        /// <summary>
        /// Each row breaks one condition that the ITS status test meets. 1073741826 is (1 &lt;&lt;
        /// 30) | 2, so the last mode is code 2.
        /// </summary>
        [Theory]
        [InlineData("1", 0x5000, "1073741826,1,2,3")]          // SESSIONOUT as the last mode
        [InlineData("0", 0x5000, "1073741825,1,2,3")]          // no metrics consent
        [InlineData("1", 0x3FFF, "1073741825,1,2,3")]          // ITS version below 0x4000
        [InlineData("1", 0x5000, "1073741825,1,2")]            // not four fields
        public void Job10_SendsNothing(string consent, int itsVersion, string argument)
        {
            using (Consent(consent, itsVersion))
            {
                var outbox = Outbox.Telemetry();

                var result = Programs.Run(Part, Program, argument);

                Assert.Equal(0, result.ExitCode);
                Assert.Empty(outbox.NewLines());
            }
        }
    }
}
