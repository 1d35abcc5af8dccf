/*
 * Sends requests for the SystemManagement.Power contract through GlobalVar.PluginInvokeEx and
 * returns the response text unchanged. Each method wraps a command name and a CDATA parameter in a
 * ContractRequest envelope. The two setters each write a single Boolean setting through the same
 * Set-PowerSettings command. No state is held, so calls are independent of each other.
 */
namespace PlugIn_Harmony.DependDlls
{
    public class PowerManager
    {
        public PowerManager()
        {
        }

        public string isSupport()
        {
            string s = "<ContractRequest name='SystemManagement.Power'>" +
                           "<Command name='Get-Capability' requestType=''>" +
                           "<Parameter><![CDATA[]]></Parameter>" +
                           " </Command>" +
                        "</ContractRequest>";

            return GlobalVar.PluginInvokeEx(s, "SystemManagement.Power", "Get-Capability", "", "");
        }

        public string GetPowerStatus()
        {
            string s = "<ContractRequest name='SystemManagement.Power'>" +
                           "<Command name='Get-AllPowerSettings' requestType=''>" +
                           "<Parameter><![CDATA[]]></Parameter>" +
                           " </Command>" +
                        "</ContractRequest>";

            return GlobalVar.PluginInvokeEx(s, "SystemManagement.Power", "Get-AllPowerSettings", "", "");
        }

        public string SetPowerStatus(int type)
        {
            string s1 = "";
            // Only 1 means True; every other value, such as 0, 2 or -1, sends False. Unlike most
            // setters in the other managers, this one never sends an empty parameter.
            if (type == 1)
                s1 = "<PowerSettingsRequest><SettingList><Setting key='IsIntelligentCoolingEnabled'>True</Setting></SettingList></PowerSettingsRequest>";
            else
                s1 = "<PowerSettingsRequest><SettingList><Setting key='IsIntelligentCoolingEnabled'>False</Setting></SettingList></PowerSettingsRequest>";

            string s = "<ContractRequest name='SystemManagement.Power'>" +
                           "<Command name='Set-PowerSettings' requestType=''>" +
                           "<Parameter><![CDATA[" + s1 + "]]></Parameter>" +
                           " </Command>" +
                        "</ContractRequest>";

            // The inner PowerSettingsRequest is passed both embedded in the envelope and as the
            // last argument.
            return GlobalVar.PluginInvokeEx(s, "SystemManagement.Power", "Set-PowerSettings", "", s1);
        }

        public string SetAirplanePowerMode(int type)
        {
            string s1 = "";
            // This follows the same rule as SetPowerStatus: type 1 sends AirplanePowerMode True
            // and anything else sends False, so a call always writes one of the two values.
            if (type == 1)
                s1 = "<PowerSettingsRequest><SettingList><Setting key='AirplanePowerMode'>True</Setting></SettingList></PowerSettingsRequest>";
            else
                s1 = "<PowerSettingsRequest><SettingList><Setting key='AirplanePowerMode'>False</Setting></SettingList></PowerSettingsRequest>";

            string s = "<ContractRequest name='SystemManagement.Power'>" +
                           "<Command name='Set-PowerSettings' requestType=''>" +
                           "<Parameter><![CDATA[" + s1 + "]]></Parameter>" +
                           " </Command>" +
                        "</ContractRequest>";

            return GlobalVar.PluginInvokeEx(s, "SystemManagement.Power", "Set-PowerSettings", "", s1);
        }
    }
}
