using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace Evritra.Tests
{
    /// <summary>001, the add-in installer, as the stand-in Vantage service's host program calls it.</summary>
    public class InstallerTests : IDisposable
    {
        private const string FlagKey = @"SOFTWARE\Evritra\QuickSetting\1.0.0.0";
        private static readonly string CommonData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        private static readonly string AddinFolder = Path.Combine(CommonData, "Evritra", "Vantage", "Addins", "VelraRo", "1.0.0.0");
        /// <summary>
        /// xUnit makes a new instance per test, so each test snapshots the catalog and starts with
        /// both flags absent.
        /// </summary>
        private readonly TrustScope _trust = new TrustScope();
        private readonly RegistryScope _flags = new RegistryScope()
            .Set(Registry.LocalMachine, FlagKey, "AddinInstallerRunSuccess", null)
            .Set(Registry.LocalMachine, FlagKey, "AddinInstallerTriggerTime", null);
        private readonly Outbox _log = new Outbox("Logs", "VantageService.log");

        /// <summary>Writes a script beside the add-in, trusted or not.</summary>
        private void Script(string name, bool trusted)
        {
            string path = Path.Combine(AddinFolder, name);
            File.WriteAllText(path, "Write-Output " + name);
            if (trusted)
            {
                _trust.Add(path);
            }
        }

        public void Dispose()
        {
            // The catalog is restored and the scripts deleted before the flags are put back.
            _trust.Dispose();
            foreach (string script in new[] { "Install.ps1", "Uninstall.ps1" }.Select(s => Path.Combine(AddinFolder, s)))
            {
                File.Delete(script);
            }
            _flags.Dispose();
        }

        private static string Flag(string name)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(FlagKey))
            {
                return key?.GetValue(name) as string;
            }
        }

        [Fact]
        public void Job1_InstallRunsTheTrustedScriptAndRecordsTheRun()
        {
            Script("Install.ps1", trusted: true);

            // Run blocks until the program exits, so the log and flags below are read after the
            // run.
            Programs.Run("stubs/VantageService", "VantageService", "install", "1.0.0.0");

            string log = _log.NewText();
            Assert.Contains("PreviousVersion = [1.0.0.0]", log);
            // The path is built with backslashes from CommonData, in the form the log writes it.
            Assert.Contains("-File " + CommonData + @"\Evritra\Vantage\Addins\VelraRo\1.0.0.0\Install.ps1", log);
            // No PowerShell at the Windows path here: the failed start is recorded.
            Assert.Contains(@"failed to create process for [\system32\WindowsPowerShell\v1.0\powershell.exe]", log);
            Assert.Equal("false", Flag("AddinInstallerRunSuccess"));
            // Parsed with the current culture. The time must fall within the last two minutes.
            Assert.True(DateTime.Parse(Flag("AddinInstallerTriggerTime")) > DateTime.Now.AddMinutes(-2));
        }

        [Fact]
        public void Job1_AnUntrustedScriptIsNotRunAndTheFailureIsRecorded()
        {
            Script("Install.ps1", trusted: false);

            Programs.Run("stubs/VantageService", "VantageService", "install");

            string log = _log.NewText();
            Assert.Contains("run script failed! Because file not exist or not signed", log);
            Assert.DoesNotContain("powershell.exe", log);
            Assert.Equal("false", Flag("AddinInstallerRunSuccess"));
        }

        [Fact]
        public void Job2_UninstallRunsTheTrustedScriptThenWaits()
        {
            Script("Uninstall.ps1", trusted: true);
            var started = DateTime.Now;

            Programs.Run("stubs/VantageService", "VantageService", "uninstall");

            string log = _log.NewText();
            Assert.Contains(@"\Uninstall.ps1", log);
            Assert.Contains("powershell.exe", log);
            Assert.Contains("BatteryGauge Uninstall done!!!", log);
            // Run blocks until exit, so the elapsed time covers the wait after the script.
            Assert.True(DateTime.Now - started >= TimeSpan.FromSeconds(30));
            // Uninstall leaves the success flag absent.
            Assert.Null(Flag("AddinInstallerRunSuccess"));
        }
    }
}
