/*
 * A command-line tool that turns a touchpad on or off, or reports its capability or settings, by
 * sending XML contract requests to a plugin assembly loaded from the common application data
 * folder. Main picks one action from the first argument. Each action builds a request string and
 * passes it to PluginInvoke, which searches the assembly for a PluginEntry type and calls its
 * request method. The two report actions then write the reply into a named shared-memory block and
 * set a named event that another process must already have created, so that process can read the
 * result.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Threading;
using System.IO;
using System.Reflection;

namespace SetThinkTouchPad
{
    class Program
    {
        /// <summary>
        /// Name of the method looked up on PluginEntry; it is called with three arguments: the
        /// request XML, a callback, and a third left null.
        /// </summary>
        public static readonly string pluginMethodName_ = "HandleAppRequest";
        /// <summary>
        /// Appended directly to the CommonApplicationData path, so it must begin with a backslash.
        /// </summary>
        public static readonly string thinkTouchPadPluginPath_ = @"\Evritra\ImController\Plugins\ThinkTouchPadPlugin\x64\ThinkTouchPadPlugin.dll";

        /// <summary>
        /// Sends the command with an empty CDATA parameter and returns the plugin's reply, or an
        /// error message from PluginInvoke.
        /// </summary>
        public static string GetCapability()
        {
            string xml = "<ContractRequest name='SystemManagement.PointingDevice'>";
            xml += "<Command name='Get-Capability' requestType=''>";
            xml += "<Parameter><![CDATA[]]></Parameter>";
            xml += " </Command>";
            xml += "</ContractRequest>";
            return PluginInvoke(xml);
        }

        public static string GetTouchPadSettings()
        {
            string xml = "<ContractRequest name='SystemManagement.PointingDevice'>";
            xml += "<Command name='Get-TouchPadSettings' requestType=''>";
            xml += "<Parameter><![CDATA[]]></Parameter>";
            xml += " </Command>";
            xml += "</ContractRequest>";
            return PluginInvoke(xml);
        }

        /// <summary>
        /// Only 0 and 1 produce a setting; any other value sends the command with an empty CDATA
        /// parameter. Main passes 0 for "False" and 1 for "True".
        /// </summary>
        public static string SetTouchPadSettings(int type)
        {
            string settingValue="";

            if (type==0)
            {
                settingValue = "<PointingDeviceRequest><SettingList><Setting key='TouchPadEnabled'>False</Setting></SettingList></PointingDeviceRequest>";
            }
            else if ( type == 1)
            {
                settingValue = "<PointingDeviceRequest><SettingList><Setting key='TouchPadEnabled'>True</Setting></SettingList></PointingDeviceRequest>";
            }

            string xml = "<ContractRequest name='SystemManagement.PointingDevice'>";
            xml += "<Command name='Set-TouchPadSettings' requestType=''>";
            xml += "<Parameter><![CDATA[";
            xml += settingValue;
            xml += "]]></Parameter>";
            xml += " </Command>";
            xml += "</ContractRequest>";
            return PluginInvoke(xml);
        }

        /// <summary>
        /// Returns "no found" if no type named PluginEntry exists or it lacks the method. If
        /// several types share that name, the last one's reply wins. Any exception from loading,
        /// listing types, construction or the call is caught, and its message is returned in place
        /// of a reply.
        /// </summary>
        public static string PluginInvoke(string strXml)
        {
            string dllPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + thinkTouchPadPluginPath_;
            string response = "no found";
            try
            {
                //call PluginEntry API
                Assembly assembly = Assembly.LoadFrom(dllPath);
                Type[] types = assembly.GetTypes();
                    
                foreach (Type type in types)
                {
                    if (type.Name == "PluginEntry")
                    {
                        object instance = Activator.CreateInstance(type);
                        MethodInfo method = type.GetMethod(pluginMethodName_);
                        if (method != null)
                        {
                            // The callback accepts every string and always reports true.
                            Func<string, bool> callback = (o) =>
                            {
                                return true;
                            };

                            object[] args = new object[3];
                            args[0] = strXml;
                            args[1] = callback;
                  
                            response = method.Invoke(instance, args).ToString();
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                response = exception.Message;
            }
            return response;
        }

        public static string GetSupportStatus()
       {
            string strResponse = GetCapability();

            try
            {
                //create memory mapping
                MemoryMappedFile mappedFile = MemoryMappedFile.CreateNew("TouchpadSupportState", 10000);
                using (MemoryMappedViewStream stream = mappedFile.CreateViewStream())
                {
                    BinaryWriter binary = new BinaryWriter(stream);
                    // BinaryWriter writes a length prefix and then UTF-8 bytes, so the reader must
                    // decode the data the same way, for example with BinaryReader.ReadString.
                    binary.Write(strResponse);
                }
                //set Event
                {
                    // OpenExisting throws if the waiting process has not created this event.
                    EventWaitHandle eventWait = EventWaitHandle.OpenExisting("SupportStateEvent");
                    eventWait.Set();
                    // A non-persisted map lives only while some handle to it is open. Pausing 500
                    // ms before returning gives the signalled reader time to open the map before
                    // this process exits.
                    Thread.Sleep(500);
                }
            }
            catch (System.Exception exception)
            {
                strResponse = exception.Message;
            }
            Console.WriteLine(strResponse);
            return strResponse;
        }

        /// <summary>
        /// Uses the same handshake as GetSupportStatus, but with the settings reply, the map
        /// TouchpadState and the event GetStateEvent.
        /// </summary>
        public static string GetTouchPadStatus()
        {
            string strResponse = GetTouchPadSettings();
            try
            {
                //create memory mapping
                MemoryMappedFile mappedFile = MemoryMappedFile.CreateNew("TouchpadState", 10000);
                using (MemoryMappedViewStream stream = mappedFile.CreateViewStream())
                {
                    BinaryWriter binary = new BinaryWriter(stream);
                    binary.Write(strResponse);
                }
                //set Event
                {
                    EventWaitHandle eventWait = EventWaitHandle.OpenExisting("GetStateEvent");
                    eventWait.Set();
                    Thread.Sleep(500);
                }
            }
            catch (System.Exception exception)
            {
                strResponse = exception.Message;
            }
            Console.WriteLine(strResponse);
            return strResponse;
        }

        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                // Comparison ignores case. With no argument or an unrecognised one, nothing runs,
                // and replies from the set actions are never printed.
                if (String.Compare(args[0].ToString(), "False", true) == 0)
                    SetTouchPadSettings(0);
                else if (String.Compare(args[0].ToString(), "True", true) == 0)
                    SetTouchPadSettings(1);
                else if (String.Compare(args[0].ToString(), "Support", true) == 0)
                    GetSupportStatus();
                else if (String.Compare(args[0].ToString(), "State", true) == 0)
                    GetTouchPadStatus();
            }
        }
    }
}
