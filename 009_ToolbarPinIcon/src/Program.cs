/*
 * Runs as a console program that, based on its first argument, either sends a battery gauge show
 * or hide command over RPC or starts a shortcut that pins the gauge icon to the taskbar. Before
 * starting the shortcut, it checks the signatures of that shortcut and a matching DLL. Main runs
 * the chosen path on a pool task and blocks until it ends. Each helper catches and logs its own
 * exceptions, so failures land in the log rather than ending the process with an error.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Evritra.CertificateValidation;
using Evritra.Vantage;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;

namespace ToolbarPinIcon
{
    [ExcludeFromCodeCoverage]
    public class Program
    {
        private static void Main(string[] args)
        {
            try
            {
                // Setup comes before any other call because every later step writes through this
                // logger.
                LogUtil.Logger.Setup("ToolbarPinIcon");
                LogUtil.Logger.Info("BGXX enter main function");

                // Wait keeps Main from returning, and so the process from exiting, until the work
                // finishes; anything the task throws would come out of Wait and be logged by the
                // catch below.
                Task task = Task.Run(() => {
                    string strArgs = string.Empty;
                    if (args.Length > 0)
                    {
                        strArgs = args[0];
                    }
                    LogUtil.Logger.Info($"BGXX PinIconToTaskbar main args.Length = {args.Length}, Args = {strArgs}");

                    // Only these two exact, case-sensitive strings take the notify path; no
                    // argument or any other value falls through to pinning, e.g.
                    // "NotifyHideBatteryGauge" notifies while "pin" starts the shortcut.
                    if (strArgs == "NotifyShowBatteryGauge" || strArgs == "NotifyHideBatteryGauge")
                    {
                        LogUtil.Logger.Info("BGXX PinIconToTaskbar try to notify BG status...");
                        NotifyToolbarPinStatus(strArgs);
                    }
                    else
                    {
                        LogUtil.Logger.Info("BGXX PinIconToTaskbar try to pin BG...");
                        // pin BG icon to Windows Taskbar
                        PinIconToTaskbar();
                    } 
                });
                task.Wait();
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("PinIconToTaskbar main function error: " + ex.Message);
            }
        }

        private static void PinIconToTaskbar()
        {
            try
            {
                LogUtil.Logger.Info("PinIconToTaskbar #1");

                string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) ?? @"C:\ProgramData";
                string strEvritraBGAddinFolder = $@"{AppDataPath}\Evritra\Vantage\AddinData\VelraRo";
                string strSubFolder = "";
                // The same subfolder string is reused for the DLL path below, so the shortcut and
                // the DLL checked together always share one bitness.
                strSubFolder = Environment.Is64BitOperatingSystem ? "\\x64\\" : "\\x86\\";

                
                // On 64-bit Windows this gives, for example,
                // C:\ProgramData\Evritra\Vantage\AddinData\VelraRo\x64\ShowBatteryGauge.lnk.
                string strEvritraBGLinkFilePath = $@"{strEvritraBGAddinFolder}{strSubFolder}ShowBatteryGauge.lnk";

                // GetAssembly returning null or an empty Location both end the method here without
                // a log entry.
                string AssemblyPath = Assembly.GetAssembly(typeof(Program))?.Location;
                if (string.IsNullOrWhiteSpace(AssemblyPath))
                {
                    return;
                }

                // For example, "C:\App\ToolbarPinIcon.exe" gives index 6, so the directory becomes
                // "C:\App".
                int nEndSlash = AssemblyPath.LastIndexOf('\\');
                // Go to Current Directory
                string strCurrentPathDir = AssemblyPath.Substring(0, nEndSlash);
                if (nEndSlash <= 0 || nEndSlash >= AssemblyPath.Length)
                {
                    return;
                }
                // Continuing the example on 64-bit Windows, this is C:\App\x64\EvmeLia.dll.
                string strEvritraBGDllPath = $@"{strCurrentPathDir}{strSubFolder}EvmeLia.dll";

                if (File.Exists(strEvritraBGLinkFilePath)
                    && File.Exists(strEvritraBGDllPath))
                {
                    // The signature check is on the package DLL beside this executable and on the
                    // shortcut in the ProgramData folder. Both are picked with the same bitness
                    // subfolder.
                    if (IsFileTrusted(strEvritraBGDllPath) && IsFileTrusted(strEvritraBGLinkFilePath))
                    {
                        // Starting a .lnk path runs it through the shell, so whatever target the
                        // shortcut holds is what runs: only a trusted shortcut is started.
                        Process.Start(strEvritraBGLinkFilePath);
                    }
                }
                else
                {
                    // This is reached only when one of the files is missing. An unsigned DLL or
                    // shortcut is logged by IsFileTrusted instead.
                    LogUtil.Logger.Info("PinIconToTaskbar #2 err: file not exist or not signed");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("PinIconToTaskbar #3 err: " + ex.Message);
            }
        }

        /// <summary>
        /// Treats a file as trusted only when the validator reports SIGNED_CATALOG; any other
        /// status, or an exception from the validator, leaves the result false, and the final
        /// result is logged either way.
        /// </summary>
        private static bool IsFileTrusted(string filePath)
        {
            bool isTrusted = false;

            try
            {
                DateTime nDtStart = DateTime.Now;
                TrustStatus ret = FileValidator.GetTrustStatus(filePath);
                LogUtil.Logger.Info($"IsFileTrusted #1 {ret}");
                if (ret == TrustStatus.SIGNED_CATALOG)
                {
                    isTrusted = true;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("IsFileTrusted #2 " + ex.Message);
            }

            LogUtil.Logger.Info($"IsFileTrusted #3 result: {isTrusted}");
            return isTrusted;
        }

        /// <summary>
        /// Forwards the argument unchanged as the Command of a SystemManagement.BatteryGauge
        /// request with an empty payload; the reply string is only logged and never inspected, so
        /// any reply that returns without throwing is reported as OK.
        /// </summary>
        private static void NotifyToolbarPinStatus(string strNotifyArgs)
        {
            // In the shown code Main passes only one of the two notify strings, so this guard
            // matters only for other callers.
            if (string.IsNullOrWhiteSpace(strNotifyArgs))
            {
                return;
            }

            try
            {
                RpcClient rpcClient = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
                Request request = new Request { Contract = "SystemManagement.BatteryGauge", Command = strNotifyArgs, Payload = string.Empty };

                string result = rpcClient.MakeRequest(request.ToJson(), null, null);

                LogUtil.Logger.Info("Notify pin status OK: NotifyArgs = " + strNotifyArgs + ", response = " + result);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Notify pin status exception error! NotifyArgs = " + strNotifyArgs + ", Msg = " + ex.Message);
            }
        }
    }
}
