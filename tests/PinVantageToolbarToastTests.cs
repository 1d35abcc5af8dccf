using System;
using System.IO;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evritra.Tests
{
    /// <summary>007: the pin toast and its display rules, kept in HKCU\Software\Evritra\BatteryGaugeToast.</summary>
    public class PinVantageToolbarToastTests : DeviceTest
    {
        private const string ToastKey = @"Software\Evritra\BatteryGaugeToast";
        private const string OfflineMessage = "529387D9-83A2-418E-90A7-3FBBF6E0A12D";
        private const string NewOsMessage = "7CC4E9F6-3753-5150-969D-242F57861FE6";
        private static readonly string MachineInformation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evritra", "ImController", "shared", "MachineInformation.xml");
        private const string GaugeClsid = @"CLSID\{E303DE81-073F-438A-B0D3-11C27526F607}";
        // An old OS unless a test sets a new one.
        private readonly RegistryScope _registry = Service.Os("19045").Set(Registry.ClassesRoot, GaugeClsid, "", "BatteryGauge");

        public PinVantageToolbarToastTests()
        {
            // Each value is held absent and gets back its earlier state when _registry is
            // disposed.
            foreach (string name in new[] { "DisplayTimes", "LastDisplayTime", "NewOsDisplayTimes", "SkipOOBEFirstRun", "NewOsUpdateFlag" })
            {
                _registry.Set(Registry.CurrentUser, ToastKey, name, null);
            }
        }

        public override void Dispose()
        {
            // The registry is restored before the base restores the device folder and the route.
            _registry.Dispose();
            // Removes the whole folder that holds the file, not only the file.
            if (File.Exists(MachineInformation)) Directory.Delete(Path.GetDirectoryName(MachineInformation), true);
            base.Dispose();
        }

        private void Toast(string name, object value, RegistryValueKind kind = RegistryValueKind.DWord) => _registry.Set(Registry.CurrentUser, ToastKey, name, value, kind);

        private static object Stored(string name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(ToastKey))
            {
                return key?.GetValue(name);
            }
        }

        /// <summary>Runs the program once and gives the message it queued, or null.</summary>
        private static JObject Run()
        {
            // Made before the run, so only this run's message counts.
            var queue = new Outbox("Messages", "queue.jsonl");
            Programs.Run("007_PinVantageToolbarToast", "PinVantageToolbarToast");
            var messages = queue.NewLines();
            // A run queues at most one message.
            Assert.True(messages.Count <= 1);
            return messages.Count == 0 ? null : messages[0];
        }

        private static string Image(JObject message) => (string)message["content"]["%_IMAGE_SOURCE_LOCATION_%"];

        [Fact]
        public void Job17_QueuesTheToastOnceThenHoldsBackForSevenDays()
        {
            var message = Run();

            Assert.Equal(OfflineMessage, (string)message["messageId"]);
            Assert.StartsWith("file:///", Image(message));
            Assert.EndsWith("/data/NotebookToast.png", Image(message));
            Assert.True(File.Exists(Image(message).Substring("file:///".Length)));
            Assert.Equal(1, Stored("DisplayTimes"));
            // LastDisplayTime is kept as a FILETIME QWord.
            Assert.True(DateTime.FromFileTime((long)Stored("LastDisplayTime")) > DateTime.Now.AddMinutes(-2));

            // An immediate second run falls inside the seven days, so nothing is queued and the
            // count stays at 1.
            Assert.Null(Run());
            Assert.Equal(1, Stored("DisplayTimes"));
        }

        [Fact]
        public void Job17_NothingWithoutTheGauge()
        {
            _registry.Remove(Registry.ClassesRoot, GaugeClsid);

            Assert.Null(Run());
            Assert.Null(Stored("DisplayTimes"));
        }

        [Fact]
        public void Job17_TheLauncherShortcutStartsIt()
        {
            var queue = new Outbox("Messages", "queue.jsonl");

            Service.Request("SystemManagement.BatteryGauge", "LaunchPinVantageToolbarToast");

            for (int i = 0; i < 100 && queue.NewLines().Count == 0; i++) System.Threading.Thread.Sleep(100);
            Assert.Equal(OfflineMessage, (string)Assert.Single(queue.NewLines())["messageId"]);
        }

        [Fact]
        public void TheThirdDisplayIsStoredAsFourAndEndsTheToasts()
        {
            Toast("DisplayTimes", 2);
            // Eight days back is past the seven-day hold.
            Toast("LastDisplayTime", DateTime.Now.AddDays(-8).ToFileTime(), RegistryValueKind.QWord);

            Assert.NotNull(Run());
            // Stored as 4 rather than 3. The run below is 30 days later and still queues nothing.
            Assert.Equal(4, Stored("DisplayTimes"));

            Toast("LastDisplayTime", DateTime.Now.AddDays(-30).ToFileTime(), RegistryValueKind.QWord);
            Assert.Null(Run());
        }

        [Fact]
        public void ANewOsGetsItsOwnThreeAndItsFirstIgnoresTheSevenDays()
        {
            using (Service.Os("22631"))
            {
                Toast("DisplayTimes", 4);
                // Count 4 and a display just now would stop an old-OS toast; the new OS still gets
                // one.
                Toast("LastDisplayTime", DateTime.Now.ToFileTime(), RegistryValueKind.QWord);

                var message = Run();

                Assert.Equal(NewOsMessage, (string)message["messageId"]);
                Assert.EndsWith("/data/NewOsToast.png", Image(message));
                Assert.Equal(1, Stored("NewOsDisplayTimes"));
                Assert.Equal(1, Stored("NewOsUpdateFlag"));
                Assert.Equal(1, Stored("SkipOOBEFirstRun"));
                Assert.Null(Run());
            }
        }

        [Theory]
        [InlineData("22000", true)]
        [InlineData("19045", false)]
        public void TheBuildIsReducedToItsLeadingDigits(string build, bool newOs)
        {
            using (Service.Os(build))
            {
                Assert.Equal(newOs ? NewOsMessage : OfflineMessage, (string)Run()["messageId"]);
            }
        }

        [Fact]
        public void AnAllInOneGetsTheDesktopImage()
        {
            string device = Path.Combine(DeviceFolder, "Device.json");
            // Changes the enclosure in Device.json; DeviceTest puts the folder back.
            File.WriteAllText(device, File.ReadAllText(device).Replace("\"Notebook\"", "\"EvritraAllInOneCertified\""));

            Assert.EndsWith("/data/AioDesktopToast.png", Image(Run()));
        }

        [Theory]
        [InlineData("<MachineInformation><FirstRunDate>{0:yyyy-MM-ddTHH:mm:ss}</FirstRunDate></MachineInformation>", 0, 0)]
        [InlineData("<MachineInformation FirstRunDate='{0:yyyy-MM-ddTHH:mm:ss}'/>", 0, 0)]
        [InlineData("<MachineInformation><FirstRunDate>{0:yyyy-MM-ddTHH:mm:ss}</FirstRunDate></MachineInformation>", -2, 1)]
        [InlineData("<MachineInformation><FirstRunDate>{0:yyyy-MM-dd}</FirstRunDate></MachineInformation>", 0, 1)]
        public void OnANewOsTheToastWaitsForAnHourAfterTheFirstRun(string format, int hoursAgo, int skipped)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(MachineInformation));
            // hoursAgo -2 puts the first run two hours back. The date-only format drops the time
            // of day.
            File.WriteAllText(MachineInformation, string.Format(format, DateTime.Now.AddHours(hoursAgo)));
            using (Service.Os("22631"))
            {
                Assert.NotNull(Run());

                // 0: the first run is under an hour old, so it waited (the service ends the quiet period at once).
                Assert.Equal(skipped, Stored("SkipOOBEFirstRun"));
            }
        }
    }
}
