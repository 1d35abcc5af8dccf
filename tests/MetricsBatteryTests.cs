using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace Evritra.Tests
{
    /// <summary>005's BatteryUsage: it sleeps 1 to 29 seconds before it starts.</summary>
    public class MetricsBatteryTests : DeviceTest
    {
        private const string ToastKey = @"Software\Evritra\BatteryGaugeToast";

        /// <summary>
        /// Consent is granted as "1". A null collected value holds CollectBatteryUsage absent,
        /// which counts as not yet collected.
        /// </summary>
        private static RegistryScope Consent(object collected) => new RegistryScope()
            .Set(Registry.CurrentUser, @"Software\Evritra\Metrics", "com.evritra.companion", "1")
            .Set(Registry.CurrentUser, ToastKey, "CollectBatteryUsage", collected, RegistryValueKind.DWord);

        private static object Collected()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(ToastKey))
            {
                return key?.GetValue("CollectBatteryUsage");
            }
        }

        [Fact]
        public void Job9_EachBatteryIsReportedOnceWithItsRetentionRateAndAge()
        {
            using (Consent(null))
            {
                var outbox = Outbox.Telemetry();

                Programs.Run("005_EvritraModern", "IdeaIntelligentCoolingMetrics", "BatteryUsage");

                var data = Assert.Single(outbox.NewLines())["data"];
                Assert.Equal("1-0", (string)data["SlotNumber"]);
                Assert.Equal("152", (string)data["CycleCount"]);
                Assert.Equal("85.94", (string)data["RetentionRate"]);     // 45120 of 52500, rounded
                // Age in months is the whole days since first use, divided by 30, plus 1. For
                // example, 100 days gives 1 + 3 = 4. Convert rounds TotalDays to the nearest whole
                // day.
                long days = Convert.ToInt64(DateTime.Now.Subtract(new DateTime(2023, 4, 17)).TotalDays);
                Assert.Equal((1 + days / 30).ToString(), (string)data["BatteryAgeInMonths"]);
                // After reporting, the flag is 1, which makes a later run send nothing.
                Assert.Equal(1, Collected());
            }
        }

        [Fact]
        public void Job9_ABatteryWithoutItsFullCapacityDoesNotStopTheOthers()
        {
            File.WriteAllText(Path.Combine(DeviceFolder, "SystemInformation.Battery", "Get-BatteryInformation.json"),
                "{\"batteryList\": [{\"batterySlotNumber\": \"0\", \"fullChargeCapacity\": \"\", \"designCapacity\": \"52500\"},"
                + " {\"batterySlotNumber\": \"1\", \"fullChargeCapacity\": \"45120\", \"designCapacity\": \"52500\", \"firstUseDate\": \"2023-04-17T00:00:00\"}]}");
            using (Consent(null))
            {
                var outbox = Outbox.Telemetry();

                Programs.Run("005_EvritraModern", "IdeaIntelligentCoolingMetrics", "BatteryUsage");

                // Only slot 1 is reported; slot 0 has an empty full capacity.
                Assert.Equal("2-1", (string)Assert.Single(outbox.NewLines())["data"]["SlotNumber"]);
                Assert.Equal(1, Collected());
            }
        }

        [Fact]
        public void Job9_NothingIsSentOnceCollected()
        {
            using (Consent(1))
            {
                var outbox = Outbox.Telemetry();

                // Run blocks through the program's start delay of up to 29 seconds, so an empty
                // outbox here means nothing was sent.
                Programs.Run("005_EvritraModern", "IdeaIntelligentCoolingMetrics", "BatteryUsage");

                Assert.Empty(outbox.NewLines());
                Assert.Equal(1, Collected());
            }
        }
    }
}
