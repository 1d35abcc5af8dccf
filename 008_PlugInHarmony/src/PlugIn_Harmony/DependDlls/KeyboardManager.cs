/*
 * Builds keyboard requests for two contracts. SystemManagement.Keyboard covers backlight, FnLock,
 * prime key and capability, and SystemManagement.KBDManager serves the Think methods. Most methods
 * wrap a command and an optional settings fragment in a ContractRequest XML string for
 * GlobalVar.PluginInvokeEx. The two Think getters instead pass only the contract and command names
 * to GlobalVar.PluginInvokeEx2. isSupport and the two backlight methods without the Ex suffix only
 * return a fixed not-supported message. The class has no fields, so calls are independent.
 */
namespace PlugIn_Harmony.DependDlls
{
    public class KeyboardManager
    {
        public KeyboardManager()
        {
        }

        public string isSupport()
        {
            return "No support here<Getting Data from calling imController>";
        }

        //获取Backlight的状态
        public string GetBacklightStatus()
        {
            return "No support here<Getting Data from calling imController>";
        }

        //设置Keyboard的Backlight的状态
        public string SetBacklightStatus(int state)
        {
            return "No support here<Getting Data from calling imController>";
        }


        //Implemented by Template ID LBGG - Gen 5
        public string isSupportEx()
        {
            string strRequest = "<ContractRequest name='SystemManagement.Keyboard'>" + "<Command name='Get-Capability' requestType=''>" + "<Parameter><![CDATA[]]></Parameter>" + " </Command>" + "</ContractRequest>";
            return GlobalVar.PluginInvokeEx(strRequest, "SystemManagement.Keyboard", "Get-Capability", "", "");
        }

        //Implemented by Template ID LBGI - Gen 5
        public string GetBacklightStatusEx()
        {
            string strRequest = "<ContractRequest name='SystemManagement.Keyboard'>" + "<Command name='Get-Backlight' requestType=''>" + "<Parameter><![CDATA[]]></Parameter>" + " </Command>" + "</ContractRequest>";
            return GlobalVar.PluginInvokeEx(strRequest, "SystemManagement.Keyboard", "Get-Backlight", "", "");
        }

        //Implemented by Template ID LBKD - Gen 5
        public string SetBacklightStatusEx(int type)
        {
            string strPara = "";

            // Mapping: 0 gives Off, 1 gives Level_1, 2 gives Level_2 and 3 gives Auto. Other
            // values send an empty parameter.
            if (type == 0)
            {
                strPara = "<KeyboardSettingsRequest><SettingList><Setting key='KeyboardBacklightStatus'>Off</Setting></SettingList></KeyboardSettingsRequest>";
            }
            else if (type == 1)
            {
                strPara = "<KeyboardSettingsRequest><SettingList><Setting key='KeyboardBacklightStatus'>Level_1</Setting></SettingList></KeyboardSettingsRequest>";
            }
            else if (type == 2)
            {
                strPara = "<KeyboardSettingsRequest><SettingList><Setting key='KeyboardBacklightStatus'>Level_2</Setting></SettingList></KeyboardSettingsRequest>";
            }
            else if (type == 3)
            {
                strPara = "<KeyboardSettingsRequest><SettingList><Setting key='KeyboardBacklightStatus'>Auto</Setting></SettingList></KeyboardSettingsRequest>";
            }

            string strRequest = "<ContractRequest name='SystemManagement.Keyboard'>" + "<Command name='Set-Backlight' requestType=''>" + "<Parameter><![CDATA[" + strPara + "]]></Parameter>" + " </Command>" + "</ContractRequest>";
            return GlobalVar.PluginInvokeEx(strRequest, "SystemManagement.Keyboard", "Set-Backlight", "", strPara);
        }

        public string GetIdeaKBDCapability()
        {
            // Sends the same Get-Capability request on the Keyboard contract as isSupportEx does.
            return isSupportEx();
        }

        public string GetIdeaPrimeKeySettings()
        {
            string strRequest = "<ContractRequest name='SystemManagement.Keyboard'>" + "<Command name='Get-PrimeKey' requestType=''>" + "<Parameter><![CDATA[]]></Parameter>" + " </Command>" + "</ContractRequest>";
            return GlobalVar.PluginInvokeEx(strRequest, "SystemManagement.Keyboard", "Get-PrimeKey", "", "");
        }

        public string GetIdeaFnLockStatus()
        {
            string strRequest = "<ContractRequest name='SystemManagement.Keyboard'>" + "<Command name='Get-FnLockStatus' requestType=''>" + "<Parameter><![CDATA[]]></Parameter>" + " </Command>" + "</ContractRequest>";
            return GlobalVar.PluginInvokeEx(strRequest, "SystemManagement.Keyboard", "Get-FnLockStatus", "", "");
        }


        public string SetIdeaFnLockStatus(int state)
        {
            string strPara = "";

            // Only 0 turns FnLock off; every other value, negative ones included, turns it on. The
            // Setting carries enabled='True' whichever value is sent.
            if (state == 0)
            {
                strPara += "<KeyboardSettingsRequest><SettingList><Setting key='FnLock' enabled='True'>False</Setting></SettingList></KeyboardSettingsRequest>";
            }
            else
            {
                strPara += "<KeyboardSettingsRequest><SettingList><Setting key='FnLock' enabled='True'>True</Setting></SettingList></KeyboardSettingsRequest>";
            }

            string strRequest = "<ContractRequest name='SystemManagement.Keyboard'>" + "<Command name='Set-FnLockStatus' requestType=''>" + "<Parameter><![CDATA[" + strPara + "]]></Parameter>" + " </Command>" + "</ContractRequest>";
            return GlobalVar.PluginInvokeEx(strRequest, "SystemManagement.Keyboard", "Set-FnLockStatus", "", strPara);
        }

        public string GetThinkKBDCapability()
        {
            // No request XML is built here. Only the contract, the command and two empty strings
            // are passed to PluginInvokeEx2.
            return GlobalVar.PluginInvokeEx2("SystemManagement.KBDManager", "Get-Capability", "", "");
        }

        public string GetThinkKBDSettings()
        {
            return GlobalVar.PluginInvokeEx2("SystemManagement.KBDManager", "Get-KBDManagerSettings", "", "");
        }

        public string SetThinkPrimaryFunction(int state)
        {
            // The fragment is built in three parts: the opening tag, a SettingList chosen by
            // state, and then a fixed tail of empty RequestList and UDKTypeList elements. State 0
            // gives UnSelect and anything else gives Select.
            string strPara = "<KBDManagerSettingsRequest>";

            if (state == 0)
            {
                strPara += "<SettingList><Setting key='PrimaryFunction'>UnSelect</Setting></SettingList>";
            }
            else
            {
                strPara += "<SettingList><Setting key='PrimaryFunction'>Select</Setting></SettingList>";
            }
            strPara += "<RequestList /><UDKTypeList><UDKType><SettingList/><FileList/></UDKType></UDKTypeList></KBDManagerSettingsRequest>";

            string strRequest = "<ContractRequest name='SystemManagement.KBDManager'>" + "<Command name='Set-KBDManagerSettings' requestType='sync'>" + "<Parameter><![CDATA[" + strPara + "]]></Parameter>" + " </Command>" + "</ContractRequest>";
            return GlobalVar.PluginInvokeEx(strRequest, "SystemManagement.KBDManager", "Set-KBDManagerSettings", "", strPara);
        }

        public string SetThinkFnLockStatus(int state)
        {
            // Uses the same Set-KBDManagerSettings envelope and tail as SetThinkPrimaryFunction.
            // State 0 sends FnLock False and any other value sends True. Unlike
            // SetIdeaFnLockStatus, no enabled attribute is added.
            string strPara = "<KBDManagerSettingsRequest>";

            if (state == 0)
            {
                strPara += "<SettingList><Setting key='FnLock'>False</Setting></SettingList>";
            }
            else
            {
                strPara += "<SettingList><Setting key='FnLock'>True</Setting></SettingList>";
            }
            strPara += "<RequestList /><UDKTypeList><UDKType><SettingList/><FileList/></UDKType></UDKTypeList></KBDManagerSettingsRequest>";

            string strRequest = "<ContractRequest name='SystemManagement.KBDManager'>" + "<Command name='Set-KBDManagerSettings' requestType='sync'>" + "<Parameter><![CDATA[" + strPara + "]]></Parameter>" + " </Command>" + "</ContractRequest>";
            return GlobalVar.PluginInvokeEx(strRequest, "SystemManagement.KBDManager", "Set-KBDManagerSettings", "", strPara);
        }
    }
}
