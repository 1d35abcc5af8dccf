using System;
using System.IO;
using Xunit;

namespace Evritra.Tests
{
    public class ToolbarPinIconTests
    {
        private const string Part = "009_ToolbarPinIcon";
        private readonly Outbox _log = new Outbox("Logs", "ToolbarPinIcon.log");

        [Fact]
        public void Job41_NotifyReachesTheAddinAndLogsItsAnswer()
        {
            // Build 22631 counts as a new OS, so the add-in registers its logon event and the
            // payload carries an id.
            using (Service.Os("22631"))
            {
                Programs.Run(Part, "ToolbarPinIcon", "NotifyShowBatteryGauge");

                string log = _log.NewText();
                Assert.Contains("Notify pin status OK: NotifyArgs = NotifyShowBatteryGauge, response = ", log);
                Assert.Contains("\"payload\":\"RegisterEvent = 1\"", log);
            }
        }

        /// <summary>
        /// Runs a copy of the program from a folder whose name holds a backslash: the program cuts
        /// its path there, as on Windows, and looks for x64\EvmeLia.dll beside that.
        /// </summary>
        private static string RunPinFromCopy(bool trustedLibrary)
        {
            string root = Path.Combine(Path.GetTempPath(), "pin-" + Guid.NewGuid());
            string folder = Path.Combine(root, @"Toolbar\Pin");
            Directory.CreateDirectory(folder);
            // The x64 folder sits beside "Toolbar", where the program looks once it cuts its path
            // at the backslash.
            Directory.CreateDirectory(Path.Combine(root, "Toolbar", "x64"));
            try
            {
                foreach (string file in Directory.GetFiles(Path.GetDirectoryName(Programs.Exe(Part, "ToolbarPinIcon"))))
                {
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
                }
                string library = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evritra", "Vantage", "Addins", "VelraRo", "1.0.0.0", "x64", "EvmeLia.dll");
                string copy = Path.Combine(root, "Toolbar", "x64", "EvmeLia.dll");
                File.Copy(library, copy);
                if (!trustedLibrary)
                {
                    // A few appended bytes make the copy fail the trust check, which the log
                    // records as check #3.
                    File.AppendAllText(copy, "changed");
                }

                var launches = Outbox.Launches();
                Programs.RunExe(Path.Combine(folder, "ToolbarPinIcon.exe"));
                // An untrusted library is expected to start nothing, so the wait is for zero
                // launch lines.
                return launches.WaitForText(trustedLibrary ? 1 : 0);
            }
            finally
            {
                // The temporary tree is removed even when the run or an assert throws.
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void Job42_PinStartsTheShortcutWhenTheLibraryBesideIsTrusted()
        {
            Assert.Equal("ShowBatteryGauge.lnk \n", RunPinFromCopy(trustedLibrary: true));
        }

        [Fact]
        public void Job42_AChangedShortcutIsNotStarted()
        {
            string shortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evritra", "Vantage", "AddinData", "VelraRo", "x64", "ShowBatteryGauge.lnk");
            // The shortcut is shared with VelraRoTests, so its exact bytes are kept and written
            // back in finally.
            byte[] trusted = File.ReadAllBytes(shortcut);
            try
            {
                File.AppendAllText(shortcut, "# changed\n");
                // The library here is trusted, so only the changed shortcut keeps the launch from
                // happening.
                Assert.Equal("", RunPinFromCopy(trustedLibrary: true));
            }
            finally
            {
                File.WriteAllBytes(shortcut, trusted);
            }
        }

        [Fact]
        public void Job42_AnUntrustedLibraryStartsNothing()
        {
            Assert.Equal("", RunPinFromCopy(trustedLibrary: false));
            Assert.Contains("IsFileTrusted #3 result: False", _log.NewText());
        }
    }
}
