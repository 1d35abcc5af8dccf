/*
 * Launches battery gauge commands and manages a logon event subscription for the notify commands.
 * HandleCommand passes a command name to DoHandleCommandByContract. That method turns the name
 * into a shortcut path under the common application data folder and the OS bitness folder, checks
 * the signatures of the gauge library and of that shortcut, and only then asks an RPC app-launcher
 * contract to open the shortcut. HandleNotifyCommand maps two notify names onto registering or
 * unregistering an undelayed session-change event, while DoHandleCommand is a second route that
 * starts the shortcut or rundll32 in this process. Both public entries return a Response with
 * ErrorCode -1 and an ExceptionResponse payload when an exception reaches them.
 */
using VelraRo.PayloadTypes.Response;
using VelraRo.Util;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using Evritra.VantageService.Utilities.Impersonate;

namespace VelraRo.ContractHandlers
{
    /// <summary>
    /// Static helpers only; the command handler classes call HandleCommand or HandleNotifyCommand
    /// with a fixed command name.
    /// </summary>
    public class ExecuteBGCtrlCommand
    {
        /// <summary>
        /// Execute Battery Gauge Commands (without paramater)
        /// </summary>
        /// <param name="strBGCommandName">Battery Gagues Command Name. (eg. "ShowBatteryGauge")</param>
        /// <returns>The response: ErrorCode = 0-Succeed; Others - Failed. ErrorDesc= "Succeed" or "Failed".</returns>
        public static Response HandleCommand(string strBGCommandName)
        {
            LogUtil.Logger.Info($"[Handle] {strBGCommandName} Command Handle begin.");

            // ErrorCode and ErrorDesc are not set here; on the normal path they come from the
            // response that the contract path returns.
            var response = new Response { Payload = string.Empty, Type = ResponseType.None };
            try
            {
                // The contract path catches its own exceptions and reports them in its returned
                // response; this catch covers only what still escapes.
                response = DoHandleCommandByContract(strBGCommandName);
            }
            catch (Exception ex)
            {
                response.Payload = new ExceptionResponse { Message = ex.Message }.ToJson();
                response.ErrorCode = -1;
                response.ErrorDesc = "Failed";
                LogUtil.Logger.Error($"[Handle] {strBGCommandName} Command failed error: {ex.Message}");
            }

            return response;
        }

        /// <summary>
        /// Execute Battery Gauge Notify Commands
        /// </summary>
        /// <param name="strNotifyCommand">Notify Command Name. (eg. "NotifyShowBatteryGauge")</param>
        /// <returns>The response: ErrorCode = 0-Succeed; Others - Failed. ErrorDesc= "Succeed" or "Failed".</returns>
        public static Response HandleNotifyCommand(string strNotifyCommand)
        {
            LogUtil.Logger.Info($"[Handle] {strNotifyCommand} Command Handle begin.");

            // Starts as success and only an unknown name or an exception changes the code, so a
            // recognized name returns 0 even when the event helper's -1 appears in the payload
            // text.
            var response = new Response { ErrorCode = 0, ErrorDesc = "Succeed", Payload = string.Empty, Type = ResponseType.None };
            try
            {                
                // Names are matched exactly and case-sensitively; for example
                // "notifyShowBatteryGauge" falls to the default branch.
                switch (strNotifyCommand)
                {
                    case "NotifyShowBatteryGauge":
                        response.Payload = RegisterUndelayedSessionChangeEvent();
                        break;
                    case "NotifyHideBatteryGauge":
                        response.Payload = UnRegisterUndelayedSessionChangeEvent();
                        break;
                    default:
                        // Unknown names get 404 with "CommandNotSupported" and an empty payload.
                        response.ErrorCode = 404;
                        response.ErrorDesc = "CommandNotSupported";
                        break;
                }
            }
            catch (Exception ex)
            {
                response.Payload = new ExceptionResponse { Message = ex.Message }.ToJson();
                response.ErrorCode = -1;
                response.ErrorDesc = "Failed";
                LogUtil.Logger.Error($"[Handle] {strNotifyCommand} Command failed error: {ex.Message}");
            }

            return response;
        }

        /// <summary>
        /// Local launch path. It runs the shortcut directly, or rundll32 on the gauge library when
        /// the shortcut is absent or not trusted. The signature check runs before either launch.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private static bool DoHandleCommand(string strBGCommandName)
        {
            // Stays false on every early exit and on any exception thrown before a process starts.
            bool result = false;
            LogUtil.Logger.Info($"Begin to run BG Cmd = {strBGCommandName} ...");
            try
            {
                // The command name doubles as the shortcut file name, for example
                // "ShowBatteryGauge" gives "...\VelraRo\x64\ShowBatteryGauge.lnk".
                string strLinkPath = GetShortcutCmdPath() + strBGCommandName + ".lnk";
                string dllFile = GetBGDllFullPath();
                LogUtil.Logger.Info($"Run BG Cmd: LinkFile = [{strLinkPath}], DllFile = [{dllFile}]");
                // The library must exist and pass the signature check before either launch route
                // is tried; an empty path from GetBGDllFullPath fails File.Exists here.
                if (false == File.Exists(dllFile) ||
                    false == IsFileTrusted(dllFile))
                {
                    LogUtil.Logger.Info($"Failed to run BG Cmd = {strBGCommandName} because of invalid path or signature! FilePath = {dllFile}");
                    return result;
                }
                // IsFileTrusted also checks existence, so a missing shortcut and one that fails
                // the check both take the rundll32 route.
                if (File.Exists(strLinkPath) && IsFileTrusted(strLinkPath))
                {
                    LogUtil.Logger.Info($"Run BG Cmd: --> Process.Start()");
                    System.Diagnostics.Process.Start(strLinkPath);
                    result = true;
                }
                else
                {
                    LogUtil.Logger.Info($"File path invalid! Try to run BG Cmd = {strBGCommandName} again...");
                    // The rundll32 route runs only when this process is SYSTEM or an
                    // administrator; otherwise the method returns false.
                    if (false == (ImpersonateHelper.IsSystem() || ImpersonateHelper.IsAdministrator()))
                    {
                        LogUtil.Logger.Info($"Failed! Not elevated to run BG Cmd = {strBGCommandName}.");
                        return result;
                    }
                    // Process.Start runs while this helper is alive, and the using block disposes
                    // it right after.
                    using (ImpersonateHelper t_ImpersonateHelper = new ImpersonateHelper())
                    {
                        string cmdFile = GetRundll32FullPath();
                        // If rundll32 is not found, result stays false and no success is logged.
                        if (File.Exists(cmdFile))
                        {
                            string cmdArgs = $"{dllFile},{strBGCommandName}";
                            System.Diagnostics.Process.Start(cmdFile, cmdArgs);
                            result = true;
                            LogUtil.Logger.Info($"Run BG Cmd = {strBGCommandName} successfully! ExecuteArgument = {cmdArgs}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged; the caller sees false.
                LogUtil.Logger.Error($"Run BG Cmd = {strBGCommandName} Exception! Msg: {ex.Message}");
            }
            return result;
        }

        [ExcludeFromCodeCoverage]
        private static string GetShortcutCmdPath()
        {
            string strPath = string.Empty;
            try
            {
                // Builds "<CommonApplicationData>\Evritra\Vantage\AddinData\VelraRo\x<bits>\"; the
                // trailing backslash lets callers append the command name and ".lnk" directly.
                string strCommPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                strPath = strCommPath + "\\Evritra\\Vantage\\AddinData\\VelraRo";
                if (false == Directory.Exists(strPath))
                {
                    // The fallback folder is used without checking that it exists.
                    strPath = "C:\\ProgramData\\Evritra\\Vantage\\AddinData\\VelraRo";
                }
                strPath += $"\\{GetOsPlatform()}\\";
                return strPath;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"Get BG path Exception! Msg: {ex.Message}");
            }
            // On an exception the result is empty, so callers end up with a bare relative name
            // such as "ShowBatteryGauge.lnk".
            return string.Empty;
        }

        [ExcludeFromCodeCoverage]
        private static string GetBGDllFullPath()
        {
            string strFile = string.Empty;
            try
            {
                // Builds the library path from this assembly's own location. It cuts the path at
                // the first occurrence of the version string, then rebuilds it as
                // "<prefix><version>\x<bits>\EvmeLia.dll".
                string strDllPath = Assembly.GetAssembly(typeof(ExecuteBGCtrlCommand))?.Location;
                string strBGAddinVersion = Assembly.GetAssembly(typeof(ExecuteBGCtrlCommand))?.GetName()?.Version?.ToString();
                if (false == string.IsNullOrEmpty(strDllPath) && false == string.IsNullOrEmpty(strBGAddinVersion))
                {
                    int nPos = strDllPath.IndexOf(strBGAddinVersion);//"1.0.5.5" 
                    if (nPos >= 0 && nPos < strDllPath.Length)
                    {
                        string strPath = strDllPath.Substring(0, nPos);
                        strFile = $"{strPath}{strBGAddinVersion}\\{GetOsPlatform()}\\EvmeLia.dll";
                    }
                }
                LogUtil.Logger.Info($"BG dll path: {strFile}");
                return strFile;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"Get BG dll path Exception! Msg: {ex.Message}");
            }
            // Empty on failure; callers then fail their File.Exists check and do not launch.
            return string.Empty;//fail
        }

        private static string GetOsPlatform()
        {
            // The OS bitness string is prefixed with "x", so "64" gives "x64", matching the folder
            // names used in both built paths.
            string strBit = Evritra.VantageService.Utilities.DeviceInformation.Device.Os.OsBitness;
            return "x" + strBit;
        }

        /// <summary>
        /// Check file signature trust status
        /// </summary>
        /// <param name="strFilePath">The file fullname with path</param>
        /// <returns>true-trusted; false-untrusted</returns>
        private static bool IsFileTrusted(string strFilePath)
        {
            // A null or empty path is rejected before touching the file system.
            if (string.IsNullOrEmpty(strFilePath))
            {//invalid file path
                return false;
            }

            // Existence is checked here too, so a missing file returns false without calling the
            // validator.
            if (true == File.Exists(strFilePath))
            {//the file exist
                Evritra.CertificateValidation.TrustStatus etrustStatus = Evritra.CertificateValidation.FileValidator.GetTrustStatus(strFilePath);
                LogUtil.Logger.Info($"Check signature validation result:[{etrustStatus}]. FilePath = {strFilePath}");
                return etrustStatus == Evritra.CertificateValidation.TrustStatus.Trusted;//true-trusted; false-not trusted status for this app. expired, mismatch
            }
            else
            {//the file does not exist
                return false;//false - not trusted for file not exist, dont launch dll file
            }
        }

        private static string GetRundll32FullPath()
        {
            string cmdFile = string.Empty;
            string sys32Path = Environment.SystemDirectory;//"C:\\Windows\\System32"
            // Falls back to the fixed folder when the reported system folder does not exist.
            if (false == Directory.Exists(sys32Path))
            {
                sys32Path = "C:\\Windows\\System32";
            }
            int nLen = sys32Path.Length;
            // Adds a backslash only when the folder does not already end with one, and a path of
            // length 0 or 1 is joined as is. Example: "C:\Windows\System32" gives
            // "C:\Windows\System32\rundll32.exe".
            if (nLen > 1 && sys32Path.Substring(nLen - 1, 1) != "\\")
            {
                cmdFile = sys32Path + "\\rundll32.exe";
            }
            else
            {
                cmdFile = sys32Path + "rundll32.exe";
            }

            return cmdFile;
        }

        /// <summary>
        /// Execute Battery Gauge Commands (without paramater) by contract
        /// </summary>
        /// <param name="strBGCommandName">Battery Gagues Command Name. (eg. "ShowBatteryGauge")</param>
        /// <returns>The response: ErrorCode = 0-Succeed; Others - Failed. ErrorDesc= "Succeed" or "Failed".</returns>
        private static Response DoHandleCommandByContract(string strBGCommandName)
        {
            LogUtil.Logger.Info($"Use contract to run BG Cmd = {strBGCommandName}");
            var response = new Response { Payload = string.Empty, Type = ResponseType.None };
            try
            {
                // Same shortcut path as the local route: "ShowBatteryGauge" becomes
                // "...\VelraRo\x<bits>\ShowBatteryGauge.lnk".
                string strLinkPath = GetShortcutCmdPath() + strBGCommandName + ".lnk";
                // The launch request carries only the shortcut path and empty arguments,
                // serialized with Json.NET into the contract payload.
                string payload =
                    Newtonsoft.Json.JsonConvert.SerializeObject(
                        new Evritra.Modern.CoreTypes.Contracts.AppLauncher.DesktopAppLaunchRequest
                        {
                            DesktopAppLaunchDetails =
                                new Evritra.Modern.CoreTypes.Contracts.AppLauncher.DesktopAppLaunchDetails
                                {
                                    PathToLnkFile = strLinkPath,
                                    Arguments = string.Empty,
                                }
                        });

                // The client is created before the signature gate, but no request is sent unless
                // the gate passes.
                var rpcClient = new Evritra.Vantage.RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D"); //LVAP service app.guid
                // The contract and command strings select the app-launcher operation on the
                // service side.
                var request = new Request
                {
                    Contract = "SystemUtilities.AppLauncher",
                    Command = "Launch-DesktopApp",
                    Payload = payload,
                };
                // The signature gate, on the library and on the shortcut, runs before the request
                // is sent. On failure the response carries ErrorCode -1, "Failed" and
                // "InvalidDllFile" in the payload.
                string dllFile = GetBGDllFullPath();
                if (false == File.Exists(dllFile) ||
                    false == IsFileTrusted(dllFile) ||
                    false == IsFileTrusted(strLinkPath))
                {
                    LogUtil.Logger.Info($"Dont run BG Cmd = {strBGCommandName} because of invalid path or signature! FilePath = {dllFile}, LinkFile = {strLinkPath}");
                    response.Payload = "InvalidDllFile";
                    response.ErrorCode = -1;
                    response.ErrorDesc = "Failed";
                }
                else
                {
                    // The service's JSON response replaces the local one wholesale, so its
                    // ErrorCode, ErrorDesc and Payload are what the caller sees.
                    response = Response.FromJson(rpcClient.MakeRequest(request.ToJson(), null, null));
                    LogUtil.Logger.Info($"Use contract to run BG Cmd = [{strBGCommandName}] result: [{response.ErrorDesc}]. LinkFile = [{strLinkPath}]");
                }
                
            }
            catch (Exception ex)
            {
                response.Payload = new ExceptionResponse { Message = ex.Message }.ToJson();
                response.ErrorCode = -1;
                response.ErrorDesc = "Failed";
                LogUtil.Logger.Error($"Use contract to Run BG Cmd = {strBGCommandName} Exception! Msg: {ex.Message}");
            }
            return response;
        }

        private static string RegisterUndelayedSessionChangeEvent()
        {
            // Stays -1 when IsNewWindowsOS is false, giving the payload "RegisterEvent = -1" while
            // ErrorCode stays 0.
            int nRegisterId = -1;
            if (BatteryGaugeMaintenance.IsNewWindowsOS())
            {
                var undSessSubArg = new UndelayedSessionChangeSubArgs();
                undSessSubArg.Triggers = new[] { SessionChangeTrigger.LogOn };//only handle point of logon event, no logout event
                // The id returned by the event helper is only reported as text in the payload;
                // nothing here stores it.
                nRegisterId = Evritra.VantageService.Utilities.EventHub.EventHelper.RegisterEvent(undSessSubArg);//sub the win task event - logon task
            }
            return $"RegisterEvent = {nRegisterId}";
        }

        private static string UnRegisterUndelayedSessionChangeEvent()
        {
            int nUnRegisterId = -1;
            if (BatteryGaugeMaintenance.IsNewWindowsOS())
            {
                // Builds an argument with the same single LogOn trigger as the registration so the
                // helper can match it.
                var undSessSubArg = new UndelayedSessionChangeSubArgs();
                undSessSubArg.Triggers = new[] { SessionChangeTrigger.LogOn };//unreg the event that was registered before
                nUnRegisterId = Evritra.VantageService.Utilities.EventHub.EventHelper.UnRegisterEvent(undSessSubArg);
            }
            // -1 when IsNewWindowsOS is false; otherwise the helper's return value.
            return $"UnRegisterEvent = {nUnRegisterId}";
        }
    }
}
