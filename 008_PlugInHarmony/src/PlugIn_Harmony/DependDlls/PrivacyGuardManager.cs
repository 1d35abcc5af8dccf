/*
 * Queries and changes privacy guard settings on the SystemManagement.KBDManager contract through
 * GlobalVar.PluginInvokeEx2. Only the contract, command and settings XML are passed, without an
 * envelope. Both setters use the same Set-PrivacyGuardSettings command and differ only in the key
 * they write.
 */
namespace PlugIn_Harmony.DependDlls
{
    class PrivacyGuardManager
    {
        public PrivacyGuardManager()
        {
        }

        public string isSupport()
        {
            return GlobalVar.PluginInvokeEx2("SystemManagement.KBDManager", "Get-PrivacyGuardCapability", "", "");
        }
        public string GetPrivacyGuardStatus()
        {
            return GlobalVar.PluginInvokeEx2("SystemManagement.KBDManager", "Get-PrivacyGuardSettings", "", "");
        }
        public string SetPrivacyGuardStatus(int state)
        {
            string s1 = "";
            // PrivacyGuard is sent as 0 or 1, while PrivacyGuardOnPassword below uses False and
            // True; any other state value leaves s1 empty, and the request is still sent.
            if (state == 0)
                s1 = "<PrivacyGuardSettingsRequest><SettingList><Setting key='PrivacyGuard'>0</Setting></SettingList></PrivacyGuardSettingsRequest>";
            else if (state == 1)
                s1 = "<PrivacyGuardSettingsRequest><SettingList><Setting key='PrivacyGuard'>1</Setting></SettingList></PrivacyGuardSettingsRequest>";

            return GlobalVar.PluginInvokeEx2("SystemManagement.KBDManager", "Set-PrivacyGuardSettings", "", s1);
        }
        public string SetPrivacyGuardOnPasswordStatus(int state)
        {
            string s1 = "";
            if (state == 0)
                s1 = "<PrivacyGuardSettingsRequest><SettingList><Setting key='PrivacyGuardOnPassword'>False</Setting></SettingList></PrivacyGuardSettingsRequest>";
            else if (state == 1)
                s1 = "<PrivacyGuardSettingsRequest><SettingList><Setting key='PrivacyGuardOnPassword'>True</Setting></SettingList></PrivacyGuardSettingsRequest>";

            return GlobalVar.PluginInvokeEx2("SystemManagement.KBDManager", "Set-PrivacyGuardSettings", "", s1);
        }
    }
}
