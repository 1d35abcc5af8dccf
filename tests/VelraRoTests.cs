using System;
using System.IO;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evritra.Tests
{
    /// <summary>006, the battery gauge add-in, as the stand-in Vantage service composes it.</summary>
    public class VelraRoTests
    {
        private const string Contract = "SystemManagement.BatteryGauge";
        private const string GaugeClsid = @"CLSID\{E303DE81-073F-438A-B0D3-11C27526F607}";
        /// <summary>
        /// This library and the shortcut below are shared with ToolbarPinIconTests.
        /// </summary>
        private static readonly string EvmeLia = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evritra", "Vantage", "Addins", "VelraRo", "1.0.0.0", "x64", "EvmeLia.dll");
        private static readonly string ShowShortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evritra", "Vantage", "AddinData", "VelraRo", "x64", "ShowBatteryGauge.lnk");

        /// <summary>
        /// The stub service's standard output is the JSON response.
        /// </summary>
        private static (int ExitCode, string Output) Host(params string[] args) => Programs.Run("stubs/VantageService", "VantageService", args);

        [Fact]
        public void Job11_ShowBatteryGaugeStartsItsShortcutThroughTheAppLauncher()
        {
            var launches = Outbox.Launches();

            var result = Host("request", Contract, "ShowBatteryGauge");

            Assert.Equal(0, (int)JObject.Parse(result.Output)["errorcode"]);
            // The launcher writes each started file name followed by " \n".
            Assert.Equal("ShowBatteryGauge.lnk \n", launches.WaitForText(1));
        }

        [Fact]
        public void Job11_EveryGaugeCommandHasItsShortcut()
        {
            var launches = Outbox.Launches();
            string[] commands = { "HideBatteryGauge", "UnpinFromTaskbar", "UnloadBatteryGaugeFromExplorer", "UpdateBatteryGaugeToastInfo", "SetMenuItemNameofBatteryGauge" };

            // Every command must answer 0 before the launches are counted.
            foreach (string command in commands)
            {
                Assert.Equal(0, Service.Request(Contract, command).ErrorCode);
            }

            string launched = launches.WaitForText(commands.Length);
            Assert.All(commands, command => Assert.Contains(command + ".lnk", launched));
        }

        [Fact]
        public void Job11_AMissingOrUntrustedLibraryOrShortcutLaunchesNothing()
        {
            // Both files are kept byte for byte and written back in finally, because other tests
            // rely on them.
            byte[] library = File.ReadAllBytes(EvmeLia);
            byte[] shortcut = File.ReadAllBytes(ShowShortcut);
            var launches = Outbox.Launches();
            try
            {
                // With the library intact, a changed shortcut alone is enough for the
                // InvalidDllFile refusal.
                File.AppendAllText(ShowShortcut, "# changed\n");
                Assert.Equal("InvalidDllFile", Service.Request(Contract, "ShowBatteryGauge").Payload);
                // The shortcut is restored first, so the next refusal comes from the library
                // alone.
                File.WriteAllBytes(ShowShortcut, shortcut);

                File.AppendAllText(EvmeLia, "changed");
                var refused = Service.Request(Contract, "ShowBatteryGauge");
                Assert.Equal("InvalidDllFile", refused.Payload);
                // A refusal carries error code -1.
                Assert.Equal(-1, refused.ErrorCode);

                // A missing library is refused the same way, for HideBatteryGauge too.
                File.Delete(EvmeLia);
                Assert.Equal("InvalidDllFile", Service.Request(Contract, "HideBatteryGauge").Payload);
            }
            finally
            {
                File.WriteAllBytes(EvmeLia, library);
                File.WriteAllBytes(ShowShortcut, shortcut);
            }
            // None of the three refusals may have launched anything.
            Assert.Equal("", launches.NewText());
        }

        [Fact]
        public void Job12_StatusFromTheClassKeyTheRegistryContractAndTheVersion()
        {
            // A default value on the class key is what makes BGIsInstalled true.
            using (new RegistryScope()
                .Set(Registry.ClassesRoot, GaugeClsid, "", "BatteryGauge")
                .Set(Registry.CurrentUser, @"SOFTWARE\Evritra\BatteryGauge", "ShowInTaskbar", 1, RegistryValueKind.DWord))
            {
                var result = Host("request", Contract, "GetBatteryGaugeStatus");

                var status = JObject.Parse((string)JObject.Parse(result.Output)["payload"]);
                Assert.True((bool)status["BGIsInstalled"]);
                Assert.Equal(1, (int)status["ShowInTaskbar"]);
                // The same version appears as a folder name in the EvmeLia path.
                Assert.Equal("1.0.0.0", (string)status["AddinVersion"]);
            }
        }

        /// <summary>
        /// A string "2" still reads as 2, and a null value reads as 0.
        /// </summary>
        [Theory]
        [InlineData("2", RegistryValueKind.String, 2)]
        [InlineData(null, RegistryValueKind.DWord, 0)]
        public void Job12_ShowInTaskbarAsTheRegistryContractReadsIt(object value, RegistryValueKind kind, int expected)
        {
            // Without the class key, BGIsInstalled is false.
            using (new RegistryScope().Remove(Registry.ClassesRoot, GaugeClsid).Set(Registry.CurrentUser, @"SOFTWARE\Evritra\BatteryGauge", "ShowInTaskbar", value, kind))
            {
                var status = JObject.Parse(Service.Request(Contract, "GetBatteryGaugeStatus").Payload);

                Assert.False((bool)status["BGIsInstalled"]);
                Assert.Equal(expected, (int)status["ShowInTaskbar"]);
            }
        }

        [Theory]
        [InlineData("22631", true)]
        [InlineData("19045", false)]
        [InlineData("1000", true)]      // reduced to 100, which counts as new
        public void Job13_TheLogonEventIsRegisteredOnANewOsOnly(string build, bool newOs)
        {
            using (Service.Os(build))
            {
                string registered = Service.Request(Contract, "NotifyShowBatteryGauge").Payload;
                string unregistered = Service.Request(Contract, "NotifyHideBatteryGauge").Payload;

                if (newOs)
                {
                    // Registration answers "RegisterEvent = <id>", and unregistration names the
                    // same id. On an older OS both answer -1.
                    int id = int.Parse(registered.Substring("RegisterEvent = ".Length));
                    Assert.True(id > 0);
                    Assert.Equal("UnRegisterEvent = " + id, unregistered);
                }
                else
                {
                    Assert.Equal("RegisterEvent = -1", registered);
                    Assert.Equal("UnRegisterEvent = -1", unregistered);
                }
            }
        }

        [Fact]
        public void Job14_OtherContractsAndCommandsAreNotSupported()
        {
            var result = Host("request", Contract, "PinBatteryGauge");

            var response = JObject.Parse(result.Output);
            Assert.Equal(404, (int)response["errorcode"]);
            Assert.Equal("SystemManagement.BatteryGauge-PinBatteryGauge is not supported", (string)response["errordesc"]);
            // An unknown contract also answers 404, even with a known command.
            Assert.Equal(404, Service.Request("SystemManagement.Gauge", "ShowBatteryGauge").ErrorCode);
        }

        [Fact]
        public void Job14_ACommandThatFailsAnswersWithItsError()
        {
            // A null command fails, and the error code is the HResult of ArgumentNullException.
            var response = Service.Request(Contract, null);

            Assert.Equal(new ArgumentNullException().HResult, response.ErrorCode);
        }

        [Theory]
        [InlineData("session-unlock")]
        [InlineData("scheduler")]
        public void Job15_MaintenanceWritesTheMachineAndStartsTheHelper(string trigger)
        {
            // Brand, Region and MTM start as null, so the asserted values must come from the
            // maintenance run. Region comes from the user's Geo name.
            using (new RegistryScope()
                .Set(Registry.CurrentUser, @"Control Panel\International\Geo", "Name", "DE")
                .Set(Registry.LocalMachine, @"SOFTWARE\Evritra\QuickSetting", "Brand", null)
                .Set(Registry.LocalMachine, @"SOFTWARE\Evritra\QuickSetting", "Region", null)
                .Set(Registry.LocalMachine, @"SOFTWARE\Evritra\QuickSetting", "MTM", null))
            {
                var launches = Outbox.Launches();

                Host("event", trigger);

                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\QuickSetting"))
                {
                    Assert.Equal("Idea", key.GetValue("Brand"));
                    Assert.Equal("DE", key.GetValue("Region"));
                    Assert.Equal("82LM00ABUS", key.GetValue("MTM"));
                }
                // Both triggers also start the helper once.
                Assert.Equal("BGHelper.exe \n", launches.WaitForText(1));
            }
        }

        /// <summary>
        /// The gauge shows only on a new OS build, with ShowInTaskbar 1 and NewOsDisplayTimes 4.
        /// Changing any one of these suppresses it.
        /// </summary>
        [Theory]
        [InlineData("22631", 1, 4, true)]
        [InlineData("19045", 1, 4, false)]     // not a new OS
        [InlineData("22631", 0, 4, false)]     // not shown in the taskbar
        [InlineData("22631", 1, 2, false)]     // just moved from Windows 10
        public void Job16_UndelayedUnlockShowsTheGaugeOnANewOs(string build, int showInTaskbar, int newOsToasts, bool shown)
        {
            using (Service.Os(build)
                .Set(Registry.CurrentUser, @"SOFTWARE\Evritra\BatteryGauge", "ShowInTaskbar", showInTaskbar, RegistryValueKind.DWord)
                .Set(Registry.CurrentUser, @"SOFTWARE\Evritra\BatteryGaugeToast", "NewOsDisplayTimes", newOsToasts, RegistryValueKind.DWord))
            {
                var launches = Outbox.Launches();

                Host("event", "undelayed-session-unlock");

                // When nothing should show, the wait is for zero launch lines.
                Assert.Equal(shown ? "ShowBatteryGauge.lnk \n" : "", launches.WaitForText(shown ? 1 : 0));
            }
        }
    }
}
