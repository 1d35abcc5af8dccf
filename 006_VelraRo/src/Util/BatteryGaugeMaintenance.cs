/*
 * Runs BG maintenance under one static lock, so overlapping triggers run one after another. With
 * the flag true, it only calls ShowBatteryGaugeCommand when the OS check, the taskbar setting and
 * the update check all agree. With the flag false, it waits a random delay, logs the process
 * privileges, writes machine information to the registry, and then launches BGHelper.exe from the
 * add-in's versioned folder. That launch happens only once BGHelper.exe and EvmeLia.dll both exist
 * and pass the signature check. Every failure is logged and swallowed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Threading;

using Evritra.CertificateValidation;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.Impersonate;

using VelraRo.ContractHandlers;


namespace VelraRo.Util
{
    public class BatteryGaugeMaintenance
    {
        /// <summary>
        /// The lock is shared by all callers, so a second trigger blocks here until the running one
        /// finishes, including any helper wait of up to a minute.
        /// </summary>
        private static object _MaintenanceLock = new object();

        public static void ExecuteMaintenance(bool bIsUnDelayedSessionChangeEvent)
        {
            lock (_MaintenanceLock)
            {
                try
                {
                    if (bIsUnDelayedSessionChangeEvent)
                    {
                        PinSysTrayIconOnNewOs();
                    }

                    // The two flag branches exclude each other, so one call never both pins and
                    // runs the helper.
                    if (!bIsUnDelayedSessionChangeEvent)
                    {
                        Thread.Sleep(new Random().Next(3, 25) * 100);  // 300 - 2400 ms

                        // CheckRunningPrivilege only logs the identity and does not stop the run.
                        CheckRunningPrivilege();

                        // Retrieve machine info and save path to reg
                        MachineInformation.UpdateMachineInfoToReg();

                        // Do maintenance by BGHelper
                        BGMaintenanceByBGHelper();
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Error("BG Maintenance exception. Msg = " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Reads the third dot-separated part of the OS version as a number, divides it by 10 until
        /// it is at most 100, then compares it with 21. For "10.0.22631", 22631 becomes 2263, then
        /// 226, then 22, which gives true; 19045 ends at 19, which gives false. A missing or
        /// non-numeric part leaves the result false.
        /// </summary>
        public static bool IsNewWindowsOS()
        {
            bool bIsNewOS = false;
            try
            {
                string strOsVersion = Device.Os.OsFullVersion;
                char[] delimiters = { '.' };
                string[] parts = strOsVersion.Split(delimiters);
                if (parts.Length >= 3)
                {
                    long lVal = Convert.ToInt64(parts[2]);
                    // Remove last 2 digits if it has ((maybe for Windows11 Canary))
                    while (lVal > 100)
                    {
                        lVal /= 10;
                    }

                    bIsNewOS = (lVal >= 21);
                }
            }
            catch (Exception)
            {
                // No need to output error msg
            }

            LogUtil.Logger.Info($"IsNewOS = [{bIsNewOS}]");
            return bIsNewOS;
        }

        private static void CheckRunningPrivilege()
        {
            bool bIsSystem = ImpersonateHelper.IsSystem();
            bool bIsAdministrator = ImpersonateHelper.IsAdministrator();
            LogUtil.Logger.Info($"BG Maintenance: Ps will run. IsSystem = [{bIsSystem}], IsAdministrator = [{bIsAdministrator}]");
        }

        private static void BGMaintenanceByBGHelper()
        {
            LogUtil.Logger.Info("BG Maintenance by helper  --> begin");
            string strBitness = (Environment.Is64BitProcess ? "x64" : "x86");
            string strBGHelperDir = GetAddinBaseDirectory() + @"\" + GetAddinCurrentVersion() + @"\" + strBitness;

            string strHelperExeFullPath = strBGHelperDir + @"\BGHelper.exe";
            string strBGDllFullPath = strBGHelperDir + @"\EvmeLia.dll";

            LogUtil.Logger.Info("BG Maintenance by helper: Helper = [" + strHelperExeFullPath + "], Dll = [" + strBGDllFullPath + "]");

            // BG helper and BG dll should both exist and signed
            if (!System.IO.File.Exists(strHelperExeFullPath) || !IsFileTrusted(strHelperExeFullPath)
              || !System.IO.File.Exists(strBGDllFullPath) || !IsFileTrusted(strBGDllFullPath))
            {
                LogUtil.Logger.Error("BatteryGauge unload BG failed! Because file not exist or not signed: Helper = [" + strHelperExeFullPath + "], Dll = [" + strBGDllFullPath + "]");
                return;
            }

            string strHelperArgs = $@"";
            LaunchProcess(strHelperExeFullPath, strHelperArgs);
            LogUtil.Logger.Info($"BG Maintenance: by helper --> done");
        }

        /// <summary>
        /// Waits at most nTimeoutMilliSecs, 60000 by default, for the process. If it is still
        /// running after that, the method stops waiting and logs anyway, and nothing here ends the
        /// process. A start failure is logged instead of thrown.
        /// </summary>
        private static void LaunchProcess(string strExeFullPath, string strCmdLineArg, int nTimeoutMilliSecs = 1 * 1000 * 60)
        {
            LogUtil.Logger.Info("BatteryGauge: create process for [" + strExeFullPath + "] with args = [" + strCmdLineArg + "]");
            var startInfo = new System.Diagnostics.ProcessStartInfo
            {
                FileName = strExeFullPath,
                Arguments = strCmdLineArg,
                CreateNoWindow = true,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                UseShellExecute = false, // start the executable as the child of the service
            };

            try
            {
                using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(startInfo))
                {
                    p?.WaitForExit(nTimeoutMilliSecs);

                    LogUtil.Logger.Info($"BatteryGauge run process finished, PID = [{p?.Id}]. ExePath = [{strExeFullPath}], Args = [{strCmdLineArg}]");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("BatteryGauge error in: failed to create process for [" + strExeFullPath + "] with args = [" + strCmdLineArg + "], Error Msg = " + ex.Message);
            }
        }

        private static bool IsFileTrusted(string strFilePath)
        {
            TrustStatus result = FileValidator.GetTrustStatus(strFilePath);
            LogUtil.Logger.Info($"File signature: result = [{result}], FilePath = {strFilePath}");

            // Any status other than Trusted counts as untrusted.
            return (result == TrustStatus.Trusted);
        }


        private static string GetAddinBaseDirectory()
        {
      
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\Evritra\Vantage\Addins\VelraRo";
        }

        private static string GetAddinCurrentVersion()
        {
            // Each step is null-conditional, so a missing assembly name or version yields null
            // instead of throwing.
            return System.Reflection.Assembly.GetAssembly(typeof(VelraRo.Util.BatteryGaugeMaintenance))?.GetName()?.Version?.ToString();
        }


        [ExcludeFromCodeCoverage]
        private static void PinSysTrayIconOnNewOs()
        {
            LogUtil.Logger.Info("Try to pin SysTrayIcon on NewOS");

            if (IsNewWindowsOS() && 
                GetBatteryGaugeStatusCommand.IsBatteryGaugeShowInTaskbar() &&
                !GetBatteryGaugeStatusCommand.IsNewOsUpdateFromWin10())
            {
                ShowBatteryGaugeCommand.Handle(string.Empty, null);
            }
        }
    }
}
