/*
 * Builds XML contract requests for the SystemManagement.MobileHotspot contract and passes each one
 * to GlobalVar.PluginInvokeEx, returning that call's string. The methods without the Ex suffix
 * only return a fixed not-supported message. The setter chooses between a stop fragment and a
 * start fragment that also carries the share name and key.
 */
namespace PlugIn_Harmony.DependDlls
{
    public class HotSpotManager
    {
        public HotSpotManager()
        {
        }

        public string isSupport()
        {
            return "No support here<Getting Data from calling imController>";
        }

        //获取HotSpot的状态
        public string GetHotSpotStatus()
        {
            return "No support here<Getting Data from calling imController>";
        }

        //设置HotSpot的状态
        public string SetHotSpotStatus(int state)
        {
            return "No support here<Getting Data from calling imController>";
        }


        //Implemented by Template ID LBGG - Gen 5
        public string isSupportEx()
        {
            string strRequest = "<ContractRequest name='SystemManagement.MobileHotspot'>" + "<Command name='Get-Capability' requestType=''>" + "<Parameter><![CDATA[]]></Parameter>" + " </Command>" + "</ContractRequest>";
            return GlobalVar.PluginInvokeEx(strRequest, "SystemManagement.MobileHotspot", "Get-Capability", "", "");
        }

        //Implemented by Template ID LBGJ - Gen 5
        public string GetHotSpotStatusEx()
        {
            string strRequest = "<ContractRequest name='SystemManagement.MobileHotspot'>" + "<Command name='Get-HotspotSettings' requestType=''>" + "<Parameter><![CDATA[]]></Parameter>" + " </Command>" + "</ContractRequest>";
            return GlobalVar.PluginInvokeEx(strRequest, "SystemManagement.MobileHotspot", "Get-HotspotSettings", "", "");
        }

        //Implemented by Template ID LBKD - Gen 5
        public string SetHotSpotStatusEx(int type, string shareName, string shareKey)
        {
            string strPara = "";

            // Type 0 only stops the hotspot. Type 1 puts ShareName and ShareKey, escaped for XML,
            // ahead of MobileHotspotStart true in the same setting list. Any other value sends an
            // empty parameter.
            if (type == 0)
            {
                strPara = "<MobileHotspotRequest><SettingList><Setting key='MobileHotspotStart'>false</Setting></SettingList></MobileHotspotRequest>";
            }
            else if (type == 1)
            {
                strPara = "<MobileHotspotRequest><SettingList><Setting key='ShareName'>" + System.Security.SecurityElement.Escape(shareName) + "</Setting><Setting key='ShareKey'>" + System.Security.SecurityElement.Escape(shareKey) + "</Setting><Setting key='MobileHotspotStart'>true</Setting></SettingList></MobileHotspotRequest>";
            }
            string strRequest = "<ContractRequest name='SystemManagement.MobileHotspot'>" + "<Command name='StartStopHotspot' requestType=''>" + "<Parameter><![CDATA[" + strPara + "]]></Parameter>" + " </Command>" + "</ContractRequest>";
            // The same StartStopHotspot command is used for both directions. The fragment goes
            // inside the request text and also as the last argument.
            return GlobalVar.PluginInvokeEx(strRequest, "SystemManagement.MobileHotspot", "StartStopHotspot", "", strPara);
        }


    }
}
