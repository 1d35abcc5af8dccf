/*
 * Routes contract requests to one of two transports and falls back to the other when the first
 * gives no response. PluginInvokeEx reads a route index, which is cached in _FunctionInvokeIndex,
 * loaded from the current user's registry on first use and defaults to 2. Index 2 sends the
 * request through the ContractSender broker via PluginInvokeEx2; any other value loads a plugin
 * assembly chosen by PluginSeeker and calls its HandleAppRequest via PluginInvokeEx1. Each path
 * sets a static flag asking for the other path, and the switch is written back to the registry
 * before the fallback runs, so later calls start on the new path. The machine brand strings are
 * read once when the type is initialized.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Microsoft.Win32;

using IMCSubReader;
using Evritra.Modern.ImController.ImClient.Models;
using PlugIn_Harmony.DependDlls;
using System.Reflection;

namespace PlugIn_Harmony
{
    [ExcludeFromCodeCoverage]
    public class GlobalVar
    {
        /// <summary>
        /// One broker sender shared by every PluginInvokeEx2 call in the process.
        /// </summary>
        static private ContractSender _ContractSender = new ContractSender();

        /// <summary>
        /// Cached route index. A value of 0 means it has not been read yet, and
        /// GetPluginInvokeIndex goes to the registry only while it is 0.
        /// </summary>
        static private int _FunctionInvokeIndex = 0;
        /// <summary>
        /// Retry flags that one path sets to 1 to ask PluginInvokeEx to run the other path. They
        /// are static, so every caller shares them.
        /// </summary>
        static private int _TryPluginInvokeEx1 = 0;
        static private int _TryPluginInvokeEx2 = 0;

        public static readonly string pluginMethodName_ = "HandleAppRequest";
        /// <summary>
        /// Read once when GlobalVar is initialized; later changes to the machine data are not
        /// picked up.
        /// </summary>
        public static string machineTypeBrand_ = PlugIn_Harmony.DependDlls.MachineInforManager.GetMachineBrand();
        public static string machineTypeSubBrand_ = PlugIn_Harmony.DependDlls.MachineInforManager.GetMachineSubBrand();
        public static string machineTypeFamilyName_ = PlugIn_Harmony.DependDlls.MachineInforManager.GetMachineFamilyName();



        static internal string PluginInvoke(string strXml, string pluginPath, string pluginClassName)
        {
            // The folder path and pluginPath are joined by plain concatenation, so pluginPath has
            // to begin with a path separator.
            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + pluginPath;
            // Stays "no found" when the loaded type has no HandleAppRequest method.
            string pluginInvokeRes = "no found";

            try
            {
                System.Type type = System.Reflection.Assembly.LoadFrom(path).GetType(pluginClassName);
                object obj = Activator.CreateInstance(type);
                MethodInfo m = type.GetMethod(pluginMethodName_);
                if (m != null)
                {
                    // The callback accepts and drops every streamed response; only the return
                    // value of HandleAppRequest is used.
                    Func<string, bool> sendStringCallback = response =>
                    {
                        return true;
                    };
                    // Arguments are matched by position: the request XML, the callback, and null
                    // for the third parameter.
                    object[] ps = { strXml, sendStringCallback, null };
                    // A null return value makes ToString throw, and the catch then returns that
                    // exception's message.
                    pluginInvokeRes = m.Invoke(obj, ps).ToString();
                }
            }
            catch (Exception e)
            {
                // Every failure comes back as the exception's message, so callers cannot tell an
                // error from a result by type. Failures include a missing file and a type that is
                // not found, where CreateInstance receives null and throws.
                pluginInvokeRes = e.Message;
            }
            return pluginInvokeRes;
        }
        
        public static string PluginInvokeEx(string reflectionParameter, string IMCContractRequestName,
                                            string IMCCmdName, string IMCRequestType, string IMCCmdParameter)
        {
            string pluginInvokeRes = "";
            // The retry flags are for this call alone: one left by an earlier call is cleared.
            _TryPluginInvokeEx1 = 0;
            _TryPluginInvokeEx2 = 0;
            // Example: with index 2 and a null broker response, PluginInvokeEx2 sets
            // _TryPluginInvokeEx1. The block below then writes index 1 and calls PluginInvokeEx1,
            // and that result is returned; later calls start on the reflection path.
            if (2 == GetPluginInvokeIndex())
            {
                pluginInvokeRes = PluginInvokeEx2(IMCContractRequestName, IMCCmdName, IMCRequestType, IMCCmdParameter);
            }
            else
            {
                pluginInvokeRes = PluginInvokeEx1(reflectionParameter);
            }

            // The Ex2 check runs before the Ex1 check. If the index is 1, reflection fails and the
            // broker then returns null, both blocks run, and the final result comes from a second
            // reflection call with the index set back to 1. Each block runs at most once per call.
            if ((1 == _TryPluginInvokeEx2))
            {
                _TryPluginInvokeEx2 = 0;
                // The index is written before the fallback runs, whether or not the fallback then
                // succeeds.
                SetPluginInvokeIndex(2);
                pluginInvokeRes = PluginInvokeEx2(IMCContractRequestName, IMCCmdName, IMCRequestType, IMCCmdParameter);
            }
            if ((1 == _TryPluginInvokeEx1))
            {
                _TryPluginInvokeEx1 = 0;
                SetPluginInvokeIndex(1);
                pluginInvokeRes = PluginInvokeEx1(reflectionParameter);
            }

            return pluginInvokeRes;
        }

        static public string PluginInvokeEx1(string strXml)
        {
            // Every failure result starts with this prefix. Failures before the assembly loads (a
            // seeker exception, no match, or a null path) return without setting
            // _TryPluginInvokeEx2, so no broker fallback follows.
            string pluginInvokeRes = "PluginInvokeError1: ";
            
            IMCSubReader.PluginModel pm = null;
            try
            {
                pm = IMCSubReader.PluginSeeker.GetMatchedPlugin(strXml);
            }
            catch (Exception)
            {
                return (pluginInvokeRes + "PluginSeeker.GetMatchedPlugin() catch Exception");
            }

            if (pm == null)
            {
                return (pluginInvokeRes + "pm == null");
            }

            try
            {
                if (null == pm.PluginPath)
                    return (pluginInvokeRes + "pm.PluginPath == null");
                    
                Assembly Asm = Assembly.LoadFrom(pm.PluginPath);
                if (Asm == null)
                    return (pluginInvokeRes + "Assembly.LoadFrom(pm.PluginPath) == null");

                // Every type named PluginEntry is tried, and if several exist the last one's
                // result wins. If none exists, or it has no HandleAppRequest, the bare prefix is
                // returned and no fallback flag is set.
                Type[] types = Asm.GetTypes();
                foreach (Type type in types)
                {
                    if (type.Name == "PluginEntry") //強制是這名稱
                    {
                        object obj = Activator.CreateInstance(type);
                        if (null == obj)
                        {
                            return (pluginInvokeRes + "System.Activator.CreateInstance == null");
                        }

                        MethodInfo m = type.GetMethod(pluginMethodName_);
                        if (m != null)
                        {
                            Func<string, bool> sendStringCallback = response => {
                                return true;
                            };
                            object[] ps = { strXml, sendStringCallback, null };
                            object objRes = m.Invoke(obj, ps);
                            // A null return value counts as a failure and asks PluginInvokeEx to
                            // try the broker.
                            if (null == objRes)
                            {
                                _TryPluginInvokeEx2 = 1; //try other call-back-function
                                pluginInvokeRes = "PluginInvokeError1: Response is empty (HandleAppRequest.Invoke()==null)";
                            }
                            else
                            {
                                pluginInvokeRes = objRes.ToString();
                            }                          
                        }
                    }
                }
            }
            catch(Exception e)
            {
                // Exceptions from reading the types or from the invoked method also request the
                // broker fallback. The message is appended to whatever the result held at that
                // point.
                _TryPluginInvokeEx2 = 1; //try other call-back-function
                pluginInvokeRes += ("catch Exception = " + e.Message);
            }         
            return pluginInvokeRes;
        }

        static public string PluginInvokeEx2(string strContractRequestName, string strCmdName, string strRequestType, string strCmdParameter)
        {
            ContractRequest contractRequest = new ContractRequest
            {
                Name = strContractRequestName,
                Command = new ContractCommandRequest
                {
                    Name = strCmdName,
                    RequestType = strRequestType,
                    Parameter = strCmdParameter
                }
            };            
            // Failures keep this prefix, and a serialized ContractResponse replaces it on success.
            string pluginInvokeRes = "PluginInvokeError2: ";
            try
            {
                var taskRes = _ContractSender.TryToGetBrokerResponse(contractRequest);
                // Wait blocks the calling thread until the broker answers. A faulted task surfaces
                // as an AggregateException and lands in the catch.
                taskRes.Wait();
                var response = taskRes.Result;
                if (null == response)
                {
                    // Only a null response asks for the reflection fallback; an exception does
                    // not.
                    _TryPluginInvokeEx1 = 1;
                    pluginInvokeRes += "_ContractSender.TryToGetBrokerResponse() failed! (response == null)";
                }
                else
                {
                    pluginInvokeRes = Evritra.Modern.Utilities.Services.Serializer.Serialize(response.Task.ContractResponse);
                }
            }
            catch (Exception e)
            {
                pluginInvokeRes += ("catch Exception = " + e.Message);
            }           
            return pluginInvokeRes;
        }

        static int GetPluginInvokeIndex()
        {
            // Any value other than 2 selects the reflection path. A stored 1 gives 1. A missing
            // key or value gives 2, and so does a value that Convert.ToInt32 rejects, such as "x",
            // because the catch handles the throw. A stored 0 is returned as 0, selects the
            // reflection path and leaves the cache unset, so the registry is read again on the
            // next call.
            if (_FunctionInvokeIndex != 0)
                return _FunctionInvokeIndex; 

            try
            {
                RegistryKey Info = Registry.CurrentUser;
                if (Info == null)
                {
                    _FunctionInvokeIndex = 2;
                    return _FunctionInvokeIndex;
                }

                RegistryKey InfoKey = Info.OpenSubKey(@"Software\Evritra\BatteryGauge", true);
                if (InfoKey == null)
                {
                    Info.Close();
                    _FunctionInvokeIndex = 2;
                    return _FunctionInvokeIndex;
                }

                object objRes = InfoKey.GetValue("PluginInvokeIndex");
                InfoKey.Close();
                Info.Close();
                if (objRes == null)
                { 
                     _FunctionInvokeIndex = 2;
                }
                else
                {
                    _FunctionInvokeIndex = Convert.ToInt32(objRes.ToString());
                }
            }
            catch (Exception)
            {
                _FunctionInvokeIndex = 2;
            }
            return _FunctionInvokeIndex;
        }

        static public void SetPluginInvokeIndex(int nFuncIndex)
        {
            // If the key does not exist it is not created, and the cache is forced to 2 whatever
            // nFuncIndex was. A switch to 1 then affects only the current call.
            try
            {
                RegistryKey Info = Registry.CurrentUser;
                if (Info == null)
                {
                    _FunctionInvokeIndex = 2;
                    return;
                }

                RegistryKey InfoKey = Info.OpenSubKey(@"Software\Evritra\BatteryGauge", true);
                if (InfoKey == null)
                {
                    _FunctionInvokeIndex = 2;
                    Info.Close();
                    return;
                }

                // The cache is set before the write, so the new index takes effect in this process
                // even if SetValue throws and the catch discards the error.
                _FunctionInvokeIndex = nFuncIndex;                
                InfoKey.SetValue("PluginInvokeIndex", nFuncIndex, RegistryValueKind.DWord);

                InfoKey.Close();
                Info.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
