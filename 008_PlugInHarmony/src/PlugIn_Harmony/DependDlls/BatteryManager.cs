/*
 * Wraps battery settings in XML contract requests for the SystemManagement.BatteryMgmt contract
 * and hands each one to GlobalVar.PluginInvokeEx, returning whatever string that call gives back.
 * The methods without the Ex suffix build nothing and only return a fixed not-supported message.
 * Each Ex method builds the same ContractRequest envelope around a Command name and a CDATA
 * Parameter. Setters first map an integer to a fixed settings fragment, and getters leave the
 * Parameter empty. The class has no fields, so calls are independent and may come in any order.
 * One further method reads the machine type model from SMBIOS data instead of sending a request.
 */
using System;
using Evritra.VantageService.Utilities.DeviceInformation.Smbios;

namespace PlugIn_Harmony.DependDlls
{
    public class BatteryManager
    {
        public BatteryManager()
        {
        }

        /// <summary>
        /// Returns the fixed not-supported text without contacting anything. Every method here
        /// without the Ex suffix returns this same text.
        /// </summary>
        public string isSupport()
        {
            return "No support here<Getting Data from calling imController>";
        }

        //获取Battery的状态
        public string GetBatteryStatus()
        {
            return "No support here<Getting Data from calling imController>";
        }

        //获取电池的充电Mode:1.Normal 2.Quick Charge 3.Storage
        public string GetBatteryChargeMode()
        {
            return "No support here<Getting Data from calling imController>";
        }

        //设置电池的充电Mode
        public string SetBatteryChargeMode(int state)
        {
            return "No support here<Getting Data from calling imController>";
        }


        //Implemented by Template ID LBGG - Gen 5
        public string isSupportEx()
        {
            // The contract and command named inside this XML are passed again as separate
            // arguments, so the two copies must be changed together.
            string strRequest = "<ContractRequest name='SystemManagement.BatteryMgmt'>" + "<Command name='Get-Capability' requestType=''>" + "<Parameter><![CDATA[]]></Parameter>" + " </Command>" + "</ContractRequest>";
            return GlobalVar.PluginInvokeEx(strRequest, "SystemManagement.BatteryMgmt", "Get-Capability", "", "");
        }

        //Implemented by Template ID LBGG - Gen 5
        public string GetBatteryStatusEx()
        {
            string strRequest = "<ContractRequest name='SystemManagement.BatteryMgmt'>" + "<Command name='Get-BatteryStatus' requestType=''>" + "<Parameter><![CDATA[]]></Parameter>" + " </Command>" + "</ContractRequest>";
            return GlobalVar.PluginInvokeEx(strRequest, "SystemManagement.BatteryMgmt", "Get-BatteryStatus", "", "");
        }

        //Implemented by Template ID LBGI - Gen 5
        public string GetBatteryChargeModeEx()
        {
            string strRequest = "<ContractRequest name='SystemManagement.BatteryMgmt'>" + "<Command name='Get-BatteryChargeMode' requestType=''>" + "<Parameter><![CDATA[]]></Parameter>" + " </Command>" + "</ContractRequest>";
            return GlobalVar.PluginInvokeEx(strRequest, "SystemManagement.BatteryMgmt", "Get-BatteryChargeMode", "", "");
        }

        //Implemented by Template ID LBKD - Gen 5
        public string SetBatteryChargeModeEx(int type)
        {
            // Mapping: 0 gives Normal, 1 gives Quick and 2 gives Storage. Any other value leaves
            // strPara empty, so the request still goes out, with an empty CDATA parameter.
            string strPara = "";

            if (type == 0)
            {
                strPara = "<BatteryMgmtRequest><SettingList><Setting key='BatteryChargeMode'>Normal</Setting></SettingList></BatteryMgmtRequest>";
            }
            else if (type == 1)
            {
                strPara = "<BatteryMgmtRequest><SettingList><Setting key='BatteryChargeMode'>Quick</Setting></SettingList></BatteryMgmtRequest>";
            }
            else if (type == 2)
            {
                strPara = "<BatteryMgmtRequest><SettingList><Setting key='BatteryChargeMode'>Storage</Setting></SettingList></BatteryMgmtRequest>";
            }

            string strRequest = "<ContractRequest name='SystemManagement.BatteryMgmt'>" + "<Command name='Set-BatteryChargeMode' requestType=''>" + "<Parameter><![CDATA[" + strPara + "]]></Parameter>" + " </Command>" + "</ContractRequest>";
            // Unlike the getters, the settings fragment is passed twice: once inside the request
            // text and once as the last argument.
            return GlobalVar.PluginInvokeEx(strRequest, "SystemManagement.BatteryMgmt", "Set-BatteryChargeMode", "", strPara);
        }

        

        //Implemented by Template ID LBGI - Gen 5
        public string GetChargeThresholdStatusEx()
        {
            string strRequest = "<ContractRequest name='SystemManagement.BatteryMgmt'>" + "<Command name='Get-BatteryChargeThreshold' requestType=''>" + "<Parameter><![CDATA[]]></Parameter>" + " </Command>" + "</ContractRequest>";
            return GlobalVar.PluginInvokeEx(strRequest, "SystemManagement.BatteryMgmt", "Get-BatteryChargeThreshold", "", "");
        }

        //Implemented by Template ID LBKD - Gen 5
        public string SetChargeThresholdStatusEx(int state, string strSlot1, string strSlot2)
        {
            string strPara = "";
            // Escape turns characters such as < and & into XML entities, so slot text cannot break
            // the settings fragment it is spliced into.
            string slot1 = System.Security.SecurityElement.Escape(strSlot1);
            string slot2 = System.Security.SecurityElement.Escape(strSlot2);

            // State 0 sends both slots under DisableBatteryChargeThreshold and state 1 sends them
            // under EnableBatteryChargeThreshold. The two Setting elements share one key and
            // differ only by position. Any other state sends an empty parameter.
            if (state == 0)
            {
                strPara = "<BatteryMgmtRequest><SettingList><Setting key='DisableBatteryChargeThreshold'>" + slot1 + "</Setting><Setting key='DisableBatteryChargeThreshold'>" + slot2 + "</Setting></SettingList></BatteryMgmtRequest>";
            }
            else if (state == 1)
            {
                strPara = "<BatteryMgmtRequest><SettingList><Setting key='EnableBatteryChargeThreshold'>" + slot1 + "</Setting><Setting key='EnableBatteryChargeThreshold'>" + slot2 + "</Setting></SettingList></BatteryMgmtRequest>";
            }
            string strRequest = "<ContractRequest name='SystemManagement.BatteryMgmt'>" + "<Command name='Set-BatteryChargeThreshold' requestType=''>" + "<Parameter><![CDATA[" + strPara + "]]></Parameter>" + " </Command>" + "</ContractRequest>";
            return GlobalVar.PluginInvokeEx(strRequest, "SystemManagement.BatteryMgmt", "Set-BatteryChargeThreshold", "", strPara);
        }

        //Implemented by Template ID LBGI - Gen 5
        public string GetBatteryStorageModeEx()
        {
            string strRequest = "<ContractRequest name='SystemManagement.BatteryMgmt'>" + "<Command name='Get-BatteryStorageMode' requestType=''>" + "<Parameter><![CDATA[]]></Parameter>" + " </Command>" + "</ContractRequest>";
            return GlobalVar.PluginInvokeEx(strRequest, "SystemManagement.BatteryMgmt", "Get-BatteryStorageMode", "", "");
        }

        //Implemented by Template ID LBKD - Gen 5
        public string SetBatteryStorageModeEx(int type)
        {
            string strPara = "";

            // Mapping: 0 gives False and 1 gives True for BatteryChargeModeSwitchStatus. Other
            // values send an empty parameter.
            if (type == 0)
            {
                strPara = "<BatteryMgmtRequest><SettingList><Setting key='BatteryChargeModeSwitchStatus'>False</Setting></SettingList></BatteryMgmtRequest>";
            }
            else if (type == 1)
            {
                strPara = "<BatteryMgmtRequest><SettingList><Setting key='BatteryChargeModeSwitchStatus'>True</Setting></SettingList></BatteryMgmtRequest>";
            }

            string strRequest = "<ContractRequest name='SystemManagement.BatteryMgmt'>" + "<Command name='Set-BatteryStorageMode' requestType=''>" + "<Parameter><![CDATA[" + strPara + "]]></Parameter>" + " </Command>" + "</ContractRequest>";
            // Here the fragment travels only inside the request text, and the last argument is
            // empty.
            return GlobalVar.PluginInvokeEx(strRequest, "SystemManagement.BatteryMgmt", "Set-BatteryStorageMode", "", "");
        }

        //Implemented by Template ID LBGI - Gen 5
        public string GetBatteryExpressModeEx()
        {
            string strRequest = "<ContractRequest name='SystemManagement.BatteryMgmt'>" + "<Command name='Get-BatteryExpressMode' requestType=''>" + "<Parameter><![CDATA[]]></Parameter>" + " </Command>" + "</ContractRequest>";
            return GlobalVar.PluginInvokeEx(strRequest, "SystemManagement.BatteryMgmt", "Get-BatteryExpressMode", "", "");
        }

        //Implemented by Template ID LBKD - Gen 5
        public string SetBatteryExpressModeEx(int type)
        {
            string strPara = "";

            // Uses the same BatteryChargeModeSwitchStatus key and the same 0/1 mapping as
            // SetBatteryStorageModeEx. Only the command name Set-BatteryExpressMode differs.
            if (type == 0)
            {
                strPara = "<BatteryMgmtRequest><SettingList><Setting key='BatteryChargeModeSwitchStatus'>False</Setting></SettingList></BatteryMgmtRequest>";
            }
            else if (type == 1)
            {
                strPara = "<BatteryMgmtRequest><SettingList><Setting key='BatteryChargeModeSwitchStatus'>True</Setting></SettingList></BatteryMgmtRequest>";
            }

            string strRequest = "<ContractRequest name='SystemManagement.BatteryMgmt'>" + "<Command name='Set-BatteryExpressMode' requestType=''>" + "<Parameter><![CDATA[" + strPara + "]]></Parameter>" + " </Command>" + "</ContractRequest>";
            return GlobalVar.PluginInvokeEx(strRequest, "SystemManagement.BatteryMgmt", "Set-BatteryExpressMode", "", "");
        }

        public string GetDeviceMtmFromSmbios()
        {
            // The method returns the Mtm text from Device.Smbios. It returns "none" when that
            // object is null and "error" when reading it throws. A null Mtm comes back as null.
            string rtnVal = "none";

            try
            {
                ISmbInfo smbios = Evritra.VantageService.Utilities.DeviceInformation.Device.Smbios;
                if (smbios != null)
                {
                    rtnVal = smbios.Mtm;
                }
            }
            catch (Exception)
            {
                rtnVal = "error";
            }

            return rtnVal;
        }

    }
}
