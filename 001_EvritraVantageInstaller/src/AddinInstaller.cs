/*
 * Installs and uninstalls an add-in by running a version-specific PowerShell script kept under the
 * common application data folder, after checking that the script exists and passes a signature
 * trust check. Install and Uninstall both log the privilege state first. They then take the
 * version from this assembly's own version, build the script path from it, and start a hidden
 * PowerShell process through LaunchProcess, which waits a bounded time. Install then records
 * success or failure, with a timestamp, under a version-named key in HKLM. Uninstall records
 * nothing and pauses after the script. Exceptions from these steps are logged, not rethrown.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Evritra.Vantage.Addin;
using Evritra.VantageService.Utilities.Impersonate;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;
using System.ComponentModel.Composition;
using Evritra.VantageService.Utilities;
using Microsoft.Win32;
using Evritra.CertificateValidation;

namespace Evritra.Vantage.Installer
{
    /// <summary>
    /// MEF exports this class under the IAddinInstallation contract, so a composition container can
    /// find it without a direct reference.
    /// </summary>
    [Export(typeof(IAddinInstallation))]
    public class AddinInstaller : IAddinInstallation
    {
        #region Constant

        private static readonly string PowerShellPartialPath = @"\WindowsPowerShell\v1.0\powershell.exe";
        /// <summary>
        /// The script path is appended straight after "-File ", so this prefix must keep its
        /// trailing space. Bypass and NoProfile let the script run whatever the machine's execution
        /// policy or the user's profile.
        /// </summary>
        private static readonly string PowerShellScriptCmdLineWithSecurityDisabled = @"-ExecutionPolicy bypass -NoProfile -NonInteractive -WindowStyle Hidden -File ";
            
        #endregion

        #region Interface implement

        /// <summary>
        /// previousVersion is only logged. The flag becomes true only if InstallCurrentVersion
        /// returns. If SetInstallFlag(true) itself throws, the catch still tries to write false.
        /// </summary>
        public void Install(string previousVersion)
        {
            try
            {
                LogUtil.Logger.Info("BatteryGauge begin to install. PreviousVersion = [" + previousVersion + "]");

                // CheckRunningPrivilege only logs, so installation continues even without SYSTEM
                // or administrator rights.
                CheckRunningPrivilege();

                InstallCurrentVersion();

                LogUtil.Logger.Info("BatteryGauge is triggered to install successfully. Set install flag into registry.");

                SetInstallFlag(true);
            }
            catch (Exception exception)
            {
                LogUtil.Logger.Error("BatteryGauge install failed!  Set install flag into registry. Exception Msg: " + exception.Message);

                SetInstallFlag(false);
            }

            LogUtil.Logger.Info("BatteryGauge install done!!!");
        }

        public void Uninstall()
        {
            try
            {
                LogUtil.Logger.Info("BatteryGauge begin to Uninstall.");

                CheckRunningPrivilege();

                // Unlike install, a script that is missing, untrusted or fails to start is only
                // logged here. If an exception occurs before it, the 30-second wait below is
                // skipped.
                UninstallCurrentVersion();

                // wait 30 seconds for Clearup BG task in PS to be finished
                Thread.Sleep(30 * 1000);
            }
            catch (Exception exception)
            {
                LogUtil.Logger.Error("BatteryGauge Uninstall failed! Exception Msg: " + exception.Message);
            }

            LogUtil.Logger.Info("BatteryGauge Uninstall done!!!");
        }

        #endregion
        #region BatteryGauge Related

        private void InstallCurrentVersion()
        {
            LogUtil.Logger.Info("BatteryGauge: try to install current version");

            string addinVersion = GetAddinCurrentVersion();

            string scriptPath = GetPowerShellScriptPath(addinVersion, "Install.ps1");

            // A script that is missing, untrusted or could not be started throws, so Install
            // records failure.
            if (!ExecutePsScript(scriptPath))
            {
                throw new InvalidOperationException("BatteryGauge install script did not run: [" + scriptPath + "]");
            }
        }

        private void UninstallCurrentVersion()
        {
            LogUtil.Logger.Info("BatteryGauge: try to uninstall current version");

            string addinVersion = GetAddinCurrentVersion();

            string scriptPath = GetPowerShellScriptPath(addinVersion, "Uninstall.ps1");
            
            // The result is ignored, so uninstall goes on to its wait whether or not the script
            // ran.
            ExecutePsScript(scriptPath);
        }

        #endregion
        #region Utile

        /// <summary>
        /// Returns false for a blank name, a missing or untrusted file, or a failed start. It
        /// returns true once the process has been started and waited on, whatever its exit code and
        /// even if it outlived the wait.
        /// </summary>
        private bool ExecutePsScript(string strScriptFileName, string strExtraArgments = "")
        {
            if (string.IsNullOrWhiteSpace(strScriptFileName))
            {
                LogUtil.Logger.Error("BatteryGauge: script file name invalid. FileName = [" + strScriptFileName + "]");

                return false;
            }

            // File.Exists is checked first, so the trust check only runs on a file that is
            // present.
            if (!File.Exists(strScriptFileName) || !IsFileTrusted(strScriptFileName))
            {
                LogUtil.Logger.Error("BatteryGauge run script failed! Because file not exist or not signed: [" + strScriptFileName + "]");

                return false;
            }

            string cmdFileFullPath = GetPsCmdFileFullPath();

            // strExtraArgments is joined with no separator, so any caller passing it must supply a
            // leading space. Both callers leave it empty.
            string cmdLineArg = PowerShellScriptCmdLineWithSecurityDisabled + strScriptFileName + strExtraArgments;

            LogUtil.Logger.Info("BatteryGauge Ps script arguments: cmdFileFullPath = [" + cmdFileFullPath + "], cmdLineArg = [" + cmdLineArg + "]");

            if (!LaunchProcess(cmdFileFullPath, cmdLineArg))
            {
                return false;
            }

            LogUtil.Logger.Info("BatteryGauge: run script file finished! FilePath = [" + strScriptFileName + "]");

            return true;
        }

        private string GetPsCmdFileFullPath()
        {
            string cmdFileFullPath = string.Empty;

            string windowsPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows);

            // A 32-bit process on 64-bit Windows has system32 redirected to the 32-bit folder, so
            // Sysnative is used to reach the 64-bit PowerShell; a 64-bit process, or any process
            // on 32-bit Windows, uses system32 directly.
            if (!Environment.Is64BitProcess && Environment.Is64BitOperatingSystem)
            {
                // For example, with Windows at C:\Windows a 32-bit installer on 64-bit Windows
                // gets C:\Windows\Sysnative\WindowsPowerShell\v1.0\powershell.exe.
                cmdFileFullPath = windowsPath + @"\Sysnative" + PowerShellPartialPath;
            }
            else
            {
                cmdFileFullPath = windowsPath + @"\system32" + PowerShellPartialPath;
            }

            return cmdFileFullPath;
        }

        private string GetPowerShellScriptPath(string strAddinVersion, string strPsFileName)
        {
            return GetAddinBaseDirectory() + "\\" + strAddinVersion + "\\" + strPsFileName;
        }

        private string GetAddinBaseDirectory()
        {
            string strCommonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            return strCommonAppData + @"\Evritra\Vantage\Addins\VelraRo";
        }

        private string GetAddinCurrentVersion()
        {
            // The null-conditional chain yields null if the assembly, name or version is missing,
            // and every caller concatenates it into a path or key.
            return Assembly.GetAssembly(typeof(AddinInstaller))?.GetName()?.Version?.ToString();
        }

        private bool IsFileTrusted(string strFilePath)
        {
            TrustStatus result = FileValidator.GetTrustStatus(strFilePath);

            LogUtil.Logger.Info($"File signature: result = [{result}], FilePath = {strFilePath}");

            // Only TrustStatus_OK counts as trusted; every other status rejects the file.
            return result == TrustStatus.TrustStatus_OK;
        }

        private void CheckRunningPrivilege()
        {
            bool isSystem = ImpersonateHelper.IsSystem();

            bool isAdministrator = ImpersonateHelper.IsAdministrator();

            LogUtil.Logger.Info($"BatteryGauge: Ps will run. IsSystem = [{isSystem}], IsAdministrator = [{isAdministrator}]");
        }

        private void UnloadBatteryGaugeFromExplorer(string strAddinVersion)
        {
            string strCpuArch = Environment.Is64BitProcess ? "x64" : "x86";

            string strBgDirFullPath = GetAddinBaseDirectory() + "\\" + strAddinVersion + "\\" + strCpuArch;

            string strBinaryFilePath = strBgDirFullPath + "\\BGHelper.exe";

            string strLibraryFilePath = strBgDirFullPath + "\\EvmeLia.dll";

            if (!File.Exists(strBinaryFilePath) || !IsFileTrusted(strBinaryFilePath) || !File.Exists(strLibraryFilePath) || !IsFileTrusted(strLibraryFilePath))
            {
                LogUtil.Logger.Error("BatteryGauge unload BG failed! Because file not exist or not signed: Helper = [" + strBinaryFilePath + "], Dll = [" + strLibraryFilePath + "]");

                return;
            }

            string strCmdLineArg = @" UnloadBatteryGaugeFromExplorer";

            LaunchProcess(strBinaryFilePath, strCmdLineArg);
        }

        /// <summary>
        /// UseShellExecute = false starts the file directly as an executable, with no shell
        /// association. CreateNoWindow and Hidden keep any console out of view. The default wait is
        /// 60000 ms.
        /// </summary>
        private bool LaunchProcess(string strExeFullPath, string strCmdLineArg, int nTimeoutMilliSecs = 60000)
        {
            LogUtil.Logger.Info("BatteryGauge: create process for [" + strExeFullPath + "] with args = [" + strCmdLineArg + "]");

            ProcessStartInfo si = new ProcessStartInfo
            {
                FileName = strExeFullPath,
                Arguments = strCmdLineArg,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false
            };

            try
            {
                using (Process process = Process.Start(si))
                {
                    // The result of WaitForExit is not checked, so after a timeout the method
                    // still returns true. Disposing the Process only releases its handle and
                    // leaves the process running. The ?. covers Process.Start returning null when
                    // no new process was started.
                    process?.WaitForExit(nTimeoutMilliSecs);

                    LogUtil.Logger.Info($"BatteryGauge run process finished, PID = [{process?.Id}]. ExePath = [{strExeFullPath}], Args = [{strCmdLineArg}]");
                }
                return true;
            }
            catch (Exception ex)
            {
                // Start failures are logged and returned as false, so callers can tell a launched
                // process from a failed one.
                LogUtil.Logger.Error("BatteryGauge error in: failed to create process for [" + strExeFullPath + "] with args = [" + strCmdLineArg + "], Error Msg = " + ex.Message);
                return false;
            }
        }

        #region Write install flag into registry

        /// <summary>
        /// Writes two string values under HKLM\SOFTWARE\Evritra\QuickSetting\&lt;version&gt;:
        /// "true" or "false", and the local time formatted by the current culture. A 32-bit process
        /// on 64-bit Windows has this SOFTWARE path redirected by the registry to the 32-bit view.
        /// </summary>
        private void SetInstallFlag(bool bInstallSuccess)
        {
            var strAddinVersion = GetAddinCurrentVersion();

            string strRegPath = "SOFTWARE\\Evritra\\QuickSetting\\" + strAddinVersion;

            RegistryKey hklm = Registry.LocalMachine;
            // OpenSubKey returns null when the key is absent. CreateSubKey then creates it, along
            // with any missing parent keys, and opens it for writing.
            RegistryKey quickSetting = hklm.OpenSubKey(strRegPath, true) ?? hklm.CreateSubKey(strRegPath);

            // Calling SetValue on an existing key overwrites the previous value, so only the
            // latest run is kept per version.
            quickSetting?.SetValue("AddinInstallerRunSuccess", bInstallSuccess ? "true" : "false", RegistryValueKind.String);
            quickSetting?.SetValue("AddinInstallerTriggerTime", DateTime.Now.ToString(), RegistryValueKind.String);

            quickSetting?.Close();

            hklm.Close();
        }

        #endregion

        #endregion
    }
}
