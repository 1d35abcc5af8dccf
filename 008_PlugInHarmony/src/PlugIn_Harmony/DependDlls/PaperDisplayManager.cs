/*
 * Builds requests for the SystemManagement.VisionProtection contract, hands them to GlobalVar and
 * returns whatever text comes back; it also runs one local WMI check on the video controllers. The
 * methods without the Ex suffix do no work and return a fixed "No support here" message, so real
 * data comes only from the Ex variants. The paper display Ex methods wrap a parameter in a
 * ContractRequest envelope and call PluginInvokeEx. The EyeCareMode methods pass only the
 * contract, command and inner settings XML to PluginInvokeEx2. No state is kept between calls, so
 * the methods can be called in any order.
 */
using System;
using System.Management;
using System.Linq;

namespace PlugIn_Harmony.DependDlls
{
    public class PaperDisplayManager
    {
        public PaperDisplayManager()
        {
        }

        /// <summary>
        /// This is a stub that returns the same fixed message as the other non-Ex methods;
        /// isSupportEx makes the real capability query.
        /// </summary>
        public string isSupport()
        {
            return "No support here<Getting Data from calling imController>";
        }

        public string GetPaperDisplayStatus()
        {
            return "No support here<Getting Data from calling imController>";
        }

        /// <summary>
        /// The state argument is ignored; SetPaperDisplayStatusEx is the method that sends a
        /// request that changes the setting.
        /// </summary>
        public string SetPaperDisplayStatus(int state)
        {
            return "No support here<Getting Data from calling imController>";
        }

        public string isSupportEx()
        {
            // The CDATA section is empty because Get-Capability is sent with no parameter; the
            // contract name appears both inside the XML and as the second argument to
            // PluginInvokeEx.
            string s = "<ContractRequest name='SystemManagement.VisionProtection'>" +
                           "<Command name='Get-Capability' requestType=''>" +
                           "<Parameter><![CDATA[]]></Parameter>" +
                           " </Command>" +
                        "</ContractRequest>";

            return GlobalVar.PluginInvokeEx(s, "SystemManagement.VisionProtection", "Get-Capability", "", "");
        }

        public string GetPaperDisplayStatusEx()
        {
            // This is the Get counterpart of the Set-CTempSettings command used by the setters
            // below, and it is sent with no filtering parameter.
            string s = "<ContractRequest name='SystemManagement.VisionProtection'>" +
                           "<Command name='Get-CTempSettings' requestType=''>" +
                           "<Parameter><![CDATA[]]></Parameter>" +
                           " </Command>" +
                        "</ContractRequest>";

            return GlobalVar.PluginInvokeEx(s, "SystemManagement.VisionProtection", "Get-CTempSettings", "", "");
        }

        public string SetPaperDisplayStatusEx(int type)
        {
            // Only 0 and 1 are mapped: 0 sends IsOneTime False and 1 sends IsOneTime True; any
            // other value leaves s1 empty, so the envelope carries an empty CDATA and an empty
            // last argument.
            string s1 = "";
            if (type == 0)
                s1 = "<CTempSettingsRequest><CTempSettings><Settings key='IsOneTime'>False</Settings></CTempSettings></CTempSettingsRequest>";
            else if (type == 1)
                s1 = "<CTempSettingsRequest><CTempSettings><Settings key='IsOneTime'>True</Settings></CTempSettings></CTempSettingsRequest>";

            // s1 is embedded in CDATA so its angle brackets are not parsed as part of the outer
            // envelope, and it is also passed separately as the last argument.
            string s = "<ContractRequest name='SystemManagement.VisionProtection'>" +
                           "<Command name='Set-CTempSettings' requestType=''>" +
                           "<Parameter><![CDATA[" + s1 + "]]></Parameter>" +
                           " </Command>" +
                        "</ContractRequest>";

            return GlobalVar.PluginInvokeEx(s, "SystemManagement.VisionProtection", "Set-CTempSettings", "", s1);
        }

        public string GetEyeCareModeStatusEx(int nVantage3x)
        {
            // Source defaults to BG3.X; nVantage3x == 0 switches it to BG, while any other value,
            // for example 1 or 2, keeps BG3.X. OsVersion is always sent as False.
            string s1 = "<CTempSettingsRequest><CTempSettings><Settings key='OsVersion' preview=''>False</Settings><Settings key='Source' preview=''>BG3.X</Settings></CTempSettings></CTempSettingsRequest>";
            if (nVantage3x == 0)
            {
                s1 = "<CTempSettingsRequest><CTempSettings><Settings key='OsVersion' preview=''>False</Settings><Settings key='Source' preview=''>BG</Settings></CTempSettings></CTempSettingsRequest>";
            }

            // No ContractRequest envelope is built here; PluginInvokeEx2 receives only the
            // contract, the command and the settings XML.
            return GlobalVar.PluginInvokeEx2("SystemManagement.VisionProtection", "Get-CTempSettings", "", s1);
        }

        public string SetEyeCareModeStatusEx(int type, int nVantage3x)
        {
            // Source is BG when nVantage3x is 0 or when type is 2 (the IsReset request), and BG3.X
            // otherwise; for example, type 1 with nVantage3x 1 sends BG3.X, but type 2 with
            // nVantage3x 1 sends BG.
            string ss = "<Settings key='Source' preview=''>BG3.X</Settings>";
            if (nVantage3x == 0 || type == 2)
                ss = "<Settings key='Source' preview=''>BG</Settings>";

            string s1 = "";
            // type selects the keys that are sent: 0 and 1 set EyeModeState to False and True, 2
            // sends IsReset, 3 sends DisplayCTReset, 4 turns MyScheduleState off, and 5 sends a
            // combined reset that also adds RemoveECM. Any other value, negative ones included, is
            // sent as a ColorTemperature number, so 4500 becomes a ColorTemperature setting of
            // 4500. Every branch appends OsVersion False and the Source element chosen above.
            if (type == 0)
                s1 = "<CTempSettingsRequest> <CTempSettings><Settings key='EyeModeState' preview=''>False</Settings><Settings key='OsVersion' preview=''>False</Settings>" + ss + "</CTempSettings> </CTempSettingsRequest>";
            else if (type == 1)
                s1 = "<CTempSettingsRequest> <CTempSettings><Settings key='EyeModeState' preview=''>True</Settings><Settings key='OsVersion' preview=''>False</Settings>" + ss + "</CTempSettings> </CTempSettingsRequest>";
            else if (type == 2)
                s1 = "<CTempSettingsRequest> <CTempSettings><Settings key='IsReset' preview=''>True</Settings><Settings key='OsVersion' preview=''>False</Settings>" + ss + "</CTempSettings> </CTempSettingsRequest>";
            else if (type == 3)
                s1 = "<CTempSettingsRequest> <CTempSettings><Settings key='DisplayCTReset' preview=''>True</Settings><Settings key='OsVersion' preview=''>False</Settings>" + ss + "</CTempSettings> </CTempSettingsRequest>";
            else if (type == 4)
                s1 = "<CTempSettingsRequest> <CTempSettings><Settings key='MyScheduleState' preview=''>False</Settings><Settings key='OsVersion' preview=''>False</Settings>" + ss + "</CTempSettings> </CTempSettingsRequest>";
            else if (type == 5)
                s1 = "<CTempSettingsRequest> <CTempSettings><Settings key='DisplayCTReset' preview=''>True</Settings><Settings key='EyeModeState' preview=''>False</Settings><Settings key='MyScheduleState' preview=''>False</Settings><Settings key='IsReset' preview=''>True</Settings><Settings key='OsVersion' preview=''>False</Settings><Settings key='RemoveECM' preview=''>True</Settings>" + ss + "</CTempSettings> </CTempSettingsRequest>";
            else
                s1 = "<CTempSettingsRequest> <CTempSettings><Settings key='ColorTemperature' preview=''>" + type.ToString() + "</Settings><Settings key='OsVersion' preview=''>False</Settings>" + ss + "</CTempSettings> </CTempSettingsRequest>";

            return GlobalVar.PluginInvokeEx2("SystemManagement.VisionProtection", "Set-CTempSettings", "", s1);
        }

        /// <summary>
        /// Returns 1 as soon as a video controller whose Name contains "intel" or "amd" reports
        /// Availability 3. It returns 0 when none does, or when the WMI query, a property read or
        /// int.Parse throws; controllers that fail the name filter are skipped whatever their
        /// Availability.
        /// </summary>
        public int GetDriverAvaliable()
        {
            try
            {
                // The using block disposes the searcher even when the return inside the loop exits
                // early.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_VideoController"))
                {
                    foreach (ManagementObject searchObj in searcher.Get())
                    {
                        // Lowercasing the name makes the match case-insensitive, so names such as
                        // "Intel(R) UHD" and "AMD Radeon" both qualify.
                        if (searchObj["Name"].ToString().ToLower().Contains("intel") || searchObj["Name"].ToString().ToLower().Contains("amd"))
                        {
                            if (int.Parse(searchObj["Availability"].ToString()) == 3)
                            {
                                return 1;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception is treated the same as finding no available controller.
                return 0;
            }

            return 0;
        }
    }
}
