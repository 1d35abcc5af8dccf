/*
 * Reports battery gauge capability as a CapabilityResponse JSON payload with three parts: an
 * installed flag from a key under HKEY_CLASSES_ROOT, the ShowInTaskbar value read through a
 * registry contract over RPC, and this assembly's version. The contract read sends one HKCU key
 * location to the Get-KeyChildren operation and scans the returned children for a named value, and
 * IsNewOsUpdateFromWin10 repeats that pattern for a toast counter. GetBatteryGaugeDisplayStatus
 * and GetDisplayStatusFromReg read the same display value straight from HKEY_CURRENT_USER,
 * impersonating first when elevated. Read failures fall back to 0 or false rather than failing the
 * response.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using VelraRo.PayloadTypes;
using VelraRo.PayloadTypes.Response;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.Impersonate;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Reflection;

namespace VelraRo.ContractHandlers
{
    // Command Handler
    public class GetBatteryGaugeStatusCommand
    {
        /// <summary>
        /// payload and progressCallback are not used; the install and display helpers catch their
        /// own exceptions, so one failed read does not fail the whole response.
        /// </summary>
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            LogUtil.Logger.Info($"[Handle] GetBatteryGaugeCapability Command Handle begin.");

            var response = new Response { Payload = string.Empty, Type = ResponseType.None };
            try
            {
                var oRes = new CapabilityResponse();
                oRes.BGIsInstalled = IsBatteryGaugeInstalled();
                // Holds the raw registry number, or 0 when the value is missing or the RPC call
                // fails.
                oRes.ShowInTaskbar = GetDisplayStatusByContract();
                oRes.AddinVersion = GetBatteryGaugeAddVersion();
                response.Payload = oRes.ToJson();
                response.ErrorCode = 0;
                response.ErrorDesc = "Succeed";
                LogUtil.Logger.Info($"[Handle] GetBatteryGaugeCapability result: {response.Payload}");
            }
            catch (Exception ex)
            {
                response.Payload = new ExceptionResponse { Message = ex.Message }.ToJson();
                response.ErrorCode = -1;
                response.ErrorDesc = "Failed";
                LogUtil.Logger.Error($"[Handle] GetBatteryGaugeCapability Command failed error: {ex.Message}");
            }

            return response;
        }

        public static bool IsBatteryGaugeShowInTaskbar()
        {
            // True only for the value 1; 0, a missing value and a failed call all give false.
            return GetDisplayStatusByContract() == 1;
        }
        [ExcludeFromCodeCoverage]
        private static bool IsBatteryGaugeInstalled()
        {
            bool bInstalled = false;
            try
            {
                // Only the key's existence matters and no value under it is read; an exception
                // while opening is caught below and also yields false.
                var key = Registry.ClassesRoot.OpenSubKey(Constants.BatteryGaugeInstallSubKey);
                if (key != null)
                {
                    bInstalled = true;
                    key.Close();
                }
                else
                {
                    LogUtil.Logger.Info($"Check BG installation failed! {Constants.BatteryGaugeInstallSubKey} not exist or can't open");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"Check BG install status exception: {ex.Message}");
            }
            return bInstalled;
        }

        private static int GetBatteryGaugeDisplayStatus()
        {
            int nResult;
            // Impersonation is tried only for SYSTEM or administrator callers; the read runs
            // inside the using block so the helper is disposed right after it.
            if (ImpersonateHelper.IsSystem() || ImpersonateHelper.IsAdministrator())
            {
                using (var impersonateHelper = new ImpersonateHelper())
                {
                    // Logs whether impersonation took effect; the read goes ahead either way.
                    LogUtil.Logger.Info($"Get BG status: impersonate successful = {impersonateHelper.SuccefullyImpersonated}");
                    nResult = GetDisplayStatusFromReg();
                }
            }
            else
            {
                nResult = GetDisplayStatusFromReg();
            }
            return nResult;
        }

        [ExcludeFromCodeCoverage]
        private static int GetDisplayStatusFromReg()
        {
            int nShow = 0;
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(Constants.BatteryGaugeUserSubKey);
                if (null == key)
                {
                    LogUtil.Logger.Info($"Get BG display status: failed to open registry - HKCU:{Constants.BatteryGaugeUserSubKey}");
                    // A missing key returns 0 before any value is read.
                    return 0;//no key, show as default value
                }

                object showObj = key.GetValue(Constants.BatteryGaugeShowInTaskbar);
                if (null != showObj)
                {
                    LogUtil.Logger.Info($"Get BG display status: showObj = {showObj}");
                    // Converting through ToString accepts both a DWORD and a numeric string, e.g.
                    // "1" gives 1; non-numeric text throws, and the catch returns the 0 still in
                    // nShow.
                    nShow = Convert.ToInt32(showObj?.ToString());//String can't convert to int directly. Need convert to string at first
                    LogUtil.Logger.Info($"Get BG display status: showObj = {showObj}. nShow={nShow}");
                }
                else
                {
                    LogUtil.Logger.Info("Get BG display status: registry key not found!");
                }
                //enumerate the key values and log them
                string[] valueNames = key.GetValueNames();
                foreach (var nameTest in valueNames)
                {
                    // Every value under the key is logged, with "xx" logged for a name whose value
                    // cannot be found.
                    var valueTest = key.GetValue(nameTest, "xx");//if the valueName nameTest is not found, return "xx"
                    LogUtil.Logger.Info($"Enumerate valuename test: name = {nameTest}, value={valueTest}");
                }
                key.Close();

                LogUtil.Logger.Info($"Get BG display status result = {nShow}");
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"Get BG display status exception: {ex.Message}");
            }
            return nShow;
        }

        private static string GetBatteryGaugeAddVersion()
        {
            // May be null if the assembly, its name or its version is unavailable.
            return Assembly.GetAssembly(typeof(GetBatteryGaugeStatusCommand))?.GetName()?.Version?.ToString();
        }

        //This method is used to get if the registry value exist in SOFTWARE\Evritra\BatteryGauge by Contract RpcClient
        [ExcludeFromCodeCoverage]
        private static int GetDisplayStatusByContract()
        {
            LogUtil.Logger.Info("Get BG display status by contract");
            // 0 is also the result when the value is absent, the response is empty or the call
            // fails.
            int nShow = 0;//0 is displayed by default
            bool bExistKeyItem = false;
            try
            {
                string strRegPath = "HKEY_CURRENT_USER\\SOFTWARE\\Evritra\\BatteryGauge";
                // The request names a single key, so the reply is scanned for the children of that
                // one location.
                var requestObject = new RegistryRequestResponse { keyList = new List<KeyList> { new KeyList { location = strRegPath } } };
                var rpcClient = new Evritra.Vantage.RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
                var request = new Request
                {
                    Contract = "SystemUtilities.Registry-Get-KeyChildren",
                    Command = "Get-KeyChildren",
                    Payload = requestObject.ToJson()
                };

                string repJson = rpcClient.MakeRequest(request.ToJson(), null, null);
                Response response = Response.FromJson(repJson);
                LogUtil.Logger.Info($"Get BG display status by contract: response = {repJson}");

                // A null response or payload skips the scan and returns 0.
                if (response != null && response.Payload != null)
                {
                    List<KeyList> keylist = RegistryRequestResponse.FromJson(response.Payload).keyList;
                    LogUtil.Logger.Info($"Get BG display status response #1: keylist = {keylist}, response.Payload = {response.Payload}");
                    if (keylist != null && keylist.Count > 0)
                    {
                        LogUtil.Logger.Info($"Get BG display status response #2: {keylist}");
                        foreach (KeyList list in keylist)
                        {
                            foreach (KeyChild keyChild in list.KeyChildren)
                            {
                                LogUtil.Logger.Info($"Get BG display status response #4: keychild = {keyChild}");
                                // The name match is exact and case-sensitive; the first
                                // ShowInTaskbar child wins, and the flag breaks both loops.
                                if (keyChild != null && keyChild.Name == "ShowInTaskbar")
                                {
                                    // A null value counts as "0"; a non-numeric value throws and
                                    // ends in the catch, which returns 0.
                                    nShow = Convert.ToInt32(keyChild.Value ?? "0");
                                    bExistKeyItem = true;
                                    break;
                                }
                            }
                            if (bExistKeyItem)
                            {
                                break;
                            }
                        }//foreach
                    }//keylist.Count > 0
                }//reponse.Payload

                LogUtil.Logger.Info($"Get BG display status by contract: ShowInTaskbar = [{nShow}], ExistKeyItem = [{bExistKeyItem}]");
            }
            catch (Exception ex)
            {
                nShow = 0; //In order to display taskbar, set default value 0
                LogUtil.Logger.Info($"Get BG display status by contract Exception! Msg: {ex.Message}");
            }
            return nShow;
        }

        [ExcludeFromCodeCoverage]
        public static bool IsNewOsUpdateFromWin10()
        {
            LogUtil.Logger.Info("Get BG toast status by contract");
            int nShow = 0; //first Win10 to Win11 toast time - 0 
            bool bExistKeyItem = false;
            try
            {
                // Reads the NewOsDisplayTimes child of the BatteryGaugeToast key with the same
                // contract request pattern as GetDisplayStatusByContract.
                string strRegPath = "HKEY_CURRENT_USER\\SOFTWARE\\Evritra\\BatteryGaugeToast";
                string strNewOsDisplayTimes = "NewOsDisplayTimes";
                var requestObject = new RegistryRequestResponse { keyList = new List<KeyList> { new KeyList { location = strRegPath } } };
                var rpcClient = new Evritra.Vantage.RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
                var request = new Request
                {
                    Contract = "SystemUtilities.Registry-Get-KeyChildren",
                    Command = "Get-KeyChildren",
                    Payload = requestObject.ToJson()
                };

                string repJson = rpcClient.MakeRequest(request.ToJson(), null, null);
                Response response = Response.FromJson(repJson);
                LogUtil.Logger.Info($"Get BG toast status by contract: response = {repJson}");

                if (response?.Payload != null)
                {
                    List<KeyList> keylist = RegistryRequestResponse.FromJson(response.Payload).keyList;
                    if (keylist != null && keylist.Count > 0)
                    {
                        foreach (KeyList list in keylist)
                        {
                            foreach (KeyChild keyChild in list.KeyChildren)
                            {
                                if (keyChild != null && keyChild.Name == strNewOsDisplayTimes )
                                {
                                    // Same conversion rule as the display read: null becomes "0",
                                    // and non-numeric text ends in the catch.
                                    nShow = Convert.ToInt32(keyChild.Value ?? "0");; 
                                    bExistKeyItem = true;
                                    break;
                                }
                            }
                            if (bExistKeyItem)
                            {
                                break;
                            }
                        }//foreach
                    }//keylist.Count > 0
                }//reponse.Payload

                LogUtil.Logger.Info($"Get BG toast status by contract: nNewOsDisplayTimes = [{nShow}], ExistKeyItem = [{bExistKeyItem}]");
            }
            catch (Exception ex)
            {
                nShow = 0; //In order to display toast, set default value 0
                LogUtil.Logger.Info($"Get BG display status by contract Exception! Msg: {ex.Message}");
            }
            // Counts below 3 show the toast: 0, 1 and 2 return true, and 3 or more return false. A
            // missing value or failed call counts as 0 and returns true.
            return nShow < 3;  //value = 0 means read toast first time, just return true to show toast
        }
    }
}
