/*
 * Talks to the SystemManagement.SmartSense contract by wrapping command names in a ContractRequest
 * envelope, passing it to GlobalVar.PluginInvokeEx and returning the response text as is. The four
 * methods without the Ex suffix only return a fixed "No support here" message and never contact
 * the contract, so the Ex methods are the ones that reach it. Nothing is stored between calls.
 */
using System.Linq;

namespace PlugIn_Harmony.DependDlls
{
    public class SmartSenseManager
    {
        public SmartSenseManager()
        {
        }

        public string isSupport()
        {
            return "No support here<Getting Data from calling imController>";
        }

        public string GetAutoKBDBacklight()
        {
            return "No support here<Getting Data from calling imController>";
        }

        public string GetSmartSenseStatus()
        {
            return "No support here<Getting Data from calling imController>";
        }

        /// <summary>
        /// state is ignored here; SetSmartSenseStatusEx is the variant that sends a request.
        /// </summary>
        public string SetSmartSenseStatus(int state)
        {
            return "No support here<Getting Data from calling imController>";
        }

        public string isSupportEx()
        {
            string s = "<ContractRequest name='SystemManagement.SmartSense'>" +
                           "<Command name='Get-Capability' requestType=''>" +
                           "<Parameter><![CDATA[]]></Parameter>" +
                           " </Command>" +
                        "</ContractRequest>";

            return GlobalVar.PluginInvokeEx(s, "SystemManagement.SmartSense", "Get-Capability", "", "");
        }

        public string GetAutoKBDBacklightEx()
        {
            // Get-AutoKBDBacklight is a command separate from the SmartSense setting read below,
            // and this class has no setter for it.
            string s = "<ContractRequest name='SystemManagement.SmartSense'>" +
                           "<Command name='Get-AutoKBDBacklight' requestType=''>" +
                           "<Parameter><![CDATA[]]></Parameter>" +
                           " </Command>" +
                        "</ContractRequest>";

            return GlobalVar.PluginInvokeEx(s, "SystemManagement.SmartSense", "Get-AutoKBDBacklight", "", "");
        }

        public string GetSmartSenseStatusEx()
        {
            string s = "<ContractRequest name='SystemManagement.SmartSense'>" +
                           "<Command name='Get-SmartSenseSetting' requestType=''>" +
                           "<Parameter><![CDATA[]]></Parameter>" +
                           " </Command>" +
                        "</ContractRequest>";

            return GlobalVar.PluginInvokeEx(s, "SystemManagement.SmartSense", "Get-SmartSenseSetting", "", "");
        }

        public string SetSmartSenseStatusEx(int type)
        {
            string s1 = "";
            // 0 sends IsAutoModeOn False and 1 sends True; any other value leaves s1 empty, so
            // Set-SmartSenseSetting is sent with an empty CDATA and an empty last argument.
            if (type == 0)
                s1 = "<SmartSenseSettingsRequest><SettingList><Setting key='IsAutoModeOn'>False</Setting></SettingList></SmartSenseSettingsRequest>";
            else if (type == 1)
                s1 = "<SmartSenseSettingsRequest><SettingList><Setting key='IsAutoModeOn'>True</Setting></SettingList></SmartSenseSettingsRequest>";

            string s = "<ContractRequest name='SystemManagement.SmartSense'>" +
                           "<Command name='Set-SmartSenseSetting' requestType=''>" +
                           "<Parameter><![CDATA[" + s1 + "]]></Parameter>" +
                           " </Command>" +
                        "</ContractRequest>";

            return GlobalVar.PluginInvokeEx(s, "SystemManagement.SmartSense", "Set-SmartSenseSetting", "", s1);
        }
    }
}
