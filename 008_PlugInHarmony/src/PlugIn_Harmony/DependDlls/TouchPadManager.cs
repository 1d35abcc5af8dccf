/*
 * Reads and changes touchpad state through one of two routes, chosen on each call. When
 * GlobalVar.machineTypeBrand_ equals "think" ignoring case and the OS is 64-bit, the Ex methods
 * run the helper SetThinkTouchPad.exe from beside the current executable. In that route the read
 * methods wait for the helper to set a named event and then read a length-prefixed string from a
 * named memory-mapped file. Otherwise the Ex methods fall back to the Ex2 methods, which send
 * SystemManagement.PointingDevice requests through GlobalVar.PluginInvokeEx. The non-Ex methods
 * only return a fixed message.
 */
using System;
using System.Linq;
using System.IO.MemoryMappedFiles;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Evritra.CertificateValidation;

namespace PlugIn_Harmony.DependDlls
{
    public class TouchPadManager
    {
        public TouchPadManager()
        {
        }


        public string isSupport()
        {
            return "No support here<Getting Data from calling imController>";
        }

        public string GetTouchPadStatus()
        {
            return "No support here<Getting Data from calling imController>";
        }

        public string SetTouchPadStatus(int state)
        {
            return "No support here<Getting Data from calling imController>";
        }

        /// <summary>
        /// open file to read is support state.
        /// </summary>
       
        [ExcludeFromCodeCoverage]
        public static string ReadIsSupport()
        {
            // Each early return gives a descriptive message in place of a support value, so
            // callers receive text such as "file is null" in the same string they would otherwise
            // read.
            string support = "";
            var path = Process.GetCurrentProcess().MainModule?.FileName;
            if (string.IsNullOrWhiteSpace(path))
            {
                return "file is null";
            }
            // The helper path comes from replacing the executable name, so a path ending in
            // QuickSettingEx.exe becomes one ending in SetThinkTouchPad.exe in the same folder.
            path = path.Replace("QuickSettingEx.exe", "SetThinkTouchPad.exe");

            if (!File.Exists(path))
            {
                return "SetThinkTouchPad.exe file no found";
            }
            // The helper is started only when FileValidator reports TrustStatus.Normal for it; any
            // other status returns the message below.
            if (FileValidator.GetTrustStatus(path) != TrustStatus.Normal)
            {
                return "SetThinkTouchPad.exe file not signed";
            }

            // The event is named so that the helper process can open the same one and set it when
            // its answer is ready.
            using (EventWaitHandle handle = new EventWaitHandle(false, EventResetMode.ManualReset, "SupportStateEvent"))
            {
                // Reset clears any signal left from an earlier run: when a named event already
                // exists, the initial state given to the constructor is ignored, and a
                // manual-reset event stays set until it is reset.
                handle.Reset();
                Process.Start(path, "Support");
                // The wait is bounded like the suite's other waits on a launched helper, one
                // minute, so a helper that exits without signalling leaves the result empty.
                if (handle.WaitOne(60 * 1000))
                {
                    // The mapped file is opened only after the signal, so the helper must have
                    // created it by then.
                    using (var mmf = MemoryMappedFile.OpenExisting("TouchpadSupportState"))
                    using (MemoryMappedViewStream stream = mmf.CreateViewStream())
                    {
                        // ReadString expects the 7-bit encoded length prefix that
                        // BinaryWriter.Write(string) produces, so the helper has to write the
                        // value that way.
                        BinaryReader reader = new BinaryReader(stream);
                        support = reader.ReadString();
                    }
                }
            }

            // This is empty when the wait timed out.
            return support;
        }
       
        /// <summary>
        /// open file to read state.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public static string ReadStatus()
        {
            // ReadStatus uses the same protocol as ReadIsSupport, but with the State argument, the
            // GetStateEvent event and the TouchpadState mapping, which are names separate from
            // those of the support query.
            string state = "";
            var path = Process.GetCurrentProcess().MainModule?.FileName;
            if (string.IsNullOrWhiteSpace(path))
            {
                return "file is null";
            }
            path = path.Replace("QuickSettingEx.exe", "SetThinkTouchPad.exe");

            if (!File.Exists(path))
            {
                return "SetThinkTouchPad.exe file no found";
            }
            if (FileValidator.GetTrustStatus(path) != TrustStatus.Normal)
            {
                return "SetThinkTouchPad.exe file not signed";
            }

            using (EventWaitHandle handle = new EventWaitHandle(false, EventResetMode.ManualReset, "GetStateEvent"))
            {
                handle.Reset();
                Process.Start(path, "State");
                // If the helper does not set the event within 60 seconds, state stays empty and an
                // empty string is returned.
                if (handle.WaitOne(60 * 1000))
                {
                    using (var mmf = MemoryMappedFile.OpenExisting("TouchpadState"))
                    using (MemoryMappedViewStream stream = mmf.CreateViewStream())
                    {
                        BinaryReader reader = new BinaryReader(stream);
                        state = reader.ReadString();
                    }
                }
            }

            return state;
        }
        
        /// <summary>
        /// open another program to set  process.
        /// </summary>
        /// <param name="type"> 0: close; 1 : open</param>
        [ExcludeFromCodeCoverage]
        public static string SetStatus(int type)
        {
            // Unlike the two read methods, this does not wait for the helper or read any result
            // back.
            var path = Process.GetCurrentProcess().MainModule?.FileName;
            if (string.IsNullOrWhiteSpace(path))
            {
                return "file is null";
            }
            path = path.Replace("QuickSettingEx.exe", "SetThinkTouchPad.exe");

            if (!File.Exists(path))
            {
                return "SetThinkTouchPad.exe file no found";
            }
            if (FileValidator.GetTrustStatus(path) != TrustStatus.Normal)
            {
                return "SetThinkTouchPad.exe file not signed";
            }

            // type 0 passes "False" and 1 passes "True" on the helper's command line; any other
            // value starts no process.
            if (type == 0)
            {
                Process.Start(path, "False");
            }
            else if (type == 1)
            {
                Process.Start(path, "True");
            }

            // This message is returned for every type once the checks pass, including values that
            // started nothing, and it does not report whether the helper succeeded.
            return "Machine type is think, starting x64 setting process.";
        }

        public string isSupportEx()
        {
            // The brand comparison ignores case, so "Think" or "THINK" also takes the helper
            // route; other brands, or a 32-bit OS, use the contract request.
            if (string.Compare(GlobalVar.machineTypeBrand_, "think", true) == 0 && Environment.Is64BitOperatingSystem )
            {
                return ReadIsSupport();
            }

            return isSupportEx2();
        }
        public string isSupportEx2()
        {
            string s = "<ContractRequest name='SystemManagement.PointingDevice'>" +
                           "<Command name='Get-Capability' requestType=''>" +
                           "<Parameter><![CDATA[]]></Parameter>" +
                           " </Command>" +
                        "</ContractRequest>";

            return GlobalVar.PluginInvokeEx(s, "SystemManagement.PointingDevice", "Get-Capability", "", "");
        }

        public string GetTouchPadStatusEx()
        {
            if (string.Compare(GlobalVar.machineTypeBrand_, "think", true) == 0 && Environment.Is64BitOperatingSystem)
            {
                return ReadStatus();
            }

            return GetTouchPadStatusEx2();
        }

       public string GetTouchPadStatusEx2()
        {
            string s = "<ContractRequest name='SystemManagement.PointingDevice'>" +
                           "<Command name='Get-TouchPadSettings' requestType=''>" +
                           "<Parameter><![CDATA[]]></Parameter>" +
                           " </Command>" +
                        "</ContractRequest>";

            return GlobalVar.PluginInvokeEx(s, "SystemManagement.PointingDevice", "Get-TouchPadSettings", "", "");
        }

        public string SetTouchPadStatusEx(int type)
        {
            if (string.Compare(GlobalVar.machineTypeBrand_, "think", true) == 0 && Environment.Is64BitOperatingSystem)
            {
                return SetStatus(type);
            }
            return SetTouchPadStatusEx2(type) ;
        }

        public string SetTouchPadStatusEx2(int type)
        {
            string s1 = "";
            // 0 sends TouchPadEnabled False and 1 sends True; other values send an empty
            // parameter.
            if (type == 0)
                s1 = "<PointingDeviceRequest><SettingList><Setting key='TouchPadEnabled'>False</Setting></SettingList></PointingDeviceRequest>";
            else if (type == 1)
                s1 = "<PointingDeviceRequest><SettingList><Setting key='TouchPadEnabled'>True</Setting></SettingList></PointingDeviceRequest>";

            string s = "<ContractRequest name='SystemManagement.PointingDevice'>" +
                           "<Command name='Set-TouchPadSettings' requestType=''>" +
                           "<Parameter><![CDATA[" + s1 + "]]></Parameter>" +
                           " </Command>" +
                        "</ContractRequest>";

            return GlobalVar.PluginInvokeEx(s, "SystemManagement.PointingDevice", "Set-TouchPadSettings", "", s1);
        }
    }
}
