/*
 * Wraps audio-profile queries and settings as XML contract requests and hands them to
 * GlobalVar.PluginInvokeEx. That method picks between loading a plugin assembly by reflection and
 * sending the request through a broker, and returns whatever string that path yields. Each Ex
 * method builds the same ContractRequest envelope for "SystemManagement.AudioProfile" and names
 * the command twice: once inside the XML for the reflection path and once as separate arguments
 * for the broker path. The brand checks read the machine strings that GlobalVar fills in when its
 * type is initialized. The class keeps no state of its own, so its methods can be called in any
 * order.
 */
using System;
using System.Linq;
using Evritra.Modern.ImController.ImClient.Models;
using Evritra.Modern.Utilities.Services;

namespace PlugIn_Harmony.DependDlls
{
    public class AudioProfileManager
    {
        public AudioProfileManager()
        {
        }

        /// <summary>
        /// Returns a fixed string and sends no request; isSupportEx is the method that reaches
        /// GlobalVar.
        /// </summary>
        public string isSupport()
        {
            return "No support here<Getting Data from calling imController>";
        }

        public string GetAudioStatus()
        {
            return "No support here<Getting Data from calling imController>";
        }

        /// <summary>
        /// The state argument is not read, and the result is the same fixed string.
        /// </summary>
        public string SetAudioStatus(int state)
        {
            return "No support here<Getting Data from calling imController>";
        }

        public string isSupportEx()
        {
            // The APIFirst setting goes only into the CDATA of the reflection XML. The broker path
            // gets an empty parameter (the last argument is ""), so the two paths do not send the
            // same request.
            string strInput = "<AudioProfileStateRequest><SettingList ><Setting key='APIFirst'> True </Setting></SettingList ></AudioProfileStateRequest>";

            return GlobalVar.PluginInvokeEx("<ContractRequest name='SystemManagement.AudioProfile'>" +
                                                "<Command name='Get-Capability' requestType=''>" +
                                                "<Parameter><![CDATA[" + strInput + "]]></Parameter>" +
                                            " </Command>" +
                                            "</ContractRequest>",
                                            "SystemManagement.AudioProfile",
                                            "Get-Capability", "", "");
        }

        public string checkDolbySupportEx()
        {
            // Calls PluginInvokeEx1 directly, so this method always uses the reflection path,
            // ignores the stored route index and has no broker fallback. A failure comes back as
            // text starting with "PluginInvokeError1: ". Any retry flag this call leaves behind is
            // cleared when the next PluginInvokeEx call starts.
            return GlobalVar.PluginInvokeEx1("<ContractRequest name='SystemManagement.AudioProfile'>" +
                                                "<Command name='Get-Capability' requestType=''>" +
                                                "<Parameter><![CDATA[]]></Parameter>" +
                                            " </Command>" +
                                            "</ContractRequest>");   
        }

        public string isThinkBrandMachine()
        {
            // Returns the raw brand string, not a yes/no flag; isThinkBrandMachineEx does the
            // match.
            return GlobalVar.machineTypeBrand_;
        }
        public int isThinkBrandMachineEx()
        {
            // Returns 1 when any of the brand, sub-brand or family name contains "think" in any
            // letter case and none of them contains "thinkbook", and returns 0 otherwise. Example:
            // brand "thinkabc" with family "ThinkBook 14" gives 0, because the family matches
            // "thinkbook" even though both strings contain "think".
            if ((GlobalVar.machineTypeBrand_.ToLower().Contains("think")) ||
                (GlobalVar.machineTypeSubBrand_.ToLower().Contains("think")) ||
                (GlobalVar.machineTypeFamilyName_.ToLower().Contains("think")))
            {
                // The exclusion checks all three strings, so "thinkbook" in any one of them
                // overrides a plain "think" match in another.
                if ((!GlobalVar.machineTypeBrand_.ToLower().Contains("thinkbook")) &&
                    (!GlobalVar.machineTypeSubBrand_.ToLower().Contains("thinkbook")) &&
                    (!GlobalVar.machineTypeFamilyName_.ToLower().Contains("thinkbook")))
                {
                    return 1;
                }
            }
            return 0;
        }

        public string GetAudioStatusEx()
        {
            // Sends Get-AudioProfileState with an empty parameter on both paths.
            return GlobalVar.PluginInvokeEx("<ContractRequest name='SystemManagement.AudioProfile'>" +
                                                "<Command name='Get-AudioProfileState' requestType=''>" +
                                                "<Parameter><![CDATA[]]></Parameter>" +
                                            " </Command>" +
                                            "</ContractRequest>",
                                             "SystemManagement.AudioProfile",
                                             "Get-AudioProfileState", "", "");          
        }
        public string SetAudioStatusEx(int type)
        {
            string strInput = "";
            // Only 0 and 1 build a setting. Any other value leaves strInput empty, so the command
            // goes out with no setting at all on both paths.
            if (type == 0)//off
            {
                strInput = "<AudioProfileStateRequest><SettingList><Setting key='IsAudioProfileEnabled'>False</Setting></SettingList></AudioProfileStateRequest>";
            }
            else if (type == 1)//on
            {
                strInput = "<AudioProfileStateRequest><SettingList><Setting key='IsAudioProfileEnabled'>True</Setting></SettingList></AudioProfileStateRequest>";
            }

            // Unlike the Get methods, this passes the same strInput as the broker parameter, so
            // both paths carry the setting.
            return GlobalVar.PluginInvokeEx("<ContractRequest name='SystemManagement.AudioProfile'>" +
                                                "<Command name='Set-AudioProfileState' requestType=''>" +
                                                "<Parameter><![CDATA[" + strInput + "]]></Parameter>" +
                                               " </Command>" +
                                            "</ContractRequest>",
                                            "SystemManagement.AudioProfile",
                                            "Set-AudioProfileState", "", strInput);
        }
      
        public string GetECourseStatusEx()
        {
            // The command is the same as in GetAudioStatusEx. The APIFirst setting is again only
            // in the reflection XML, so on the broker path the two methods send identical
            // requests.
            string strInput = "<AudioProfileStateRequest><SettingList ><Setting key='APIFirst'> True </Setting></SettingList ></AudioProfileStateRequest>";

            return GlobalVar.PluginInvokeEx("<ContractRequest name='SystemManagement.AudioProfile'>" +
                                                "<Command name='Get-AudioProfileState' requestType=''>" +
                                                "<Parameter><![CDATA[" + strInput + "]]></Parameter>" +
                                            " </Command>" +
                                            "</ContractRequest>",
                                            "SystemManagement.AudioProfile",
                                            "Get-AudioProfileState", "", "");
        }
        public string SetECourseStatusEx(int type)
        {
            string strInput = "";
            // Each setting list also carries Source = BG next to ECourseStatus. Values other than
            // 0 and 1 leave strInput empty, so the command is sent with no settings.
            if (type == 0)//off
            {
                strInput = "<AudioProfileStateRequest><SettingList><Setting key='Source'>BG</Setting><Setting key='ECourseStatus'>False</Setting></SettingList></AudioProfileStateRequest>";
            }
            else if (type == 1)//on
            {
                strInput = "<AudioProfileStateRequest><SettingList><Setting key='Source'>BG</Setting><Setting key='ECourseStatus'>True</Setting></SettingList></AudioProfileStateRequest>";
            }

            return GlobalVar.PluginInvokeEx("<ContractRequest name='SystemManagement.AudioProfile'>" +
                                                "<Command name='Set-AudioProfileState' requestType=''>" +
                                                "<Parameter><![CDATA[" + strInput + "]]></Parameter>" +
                                               " </Command>" +
                                            "</ContractRequest>",
                                            "SystemManagement.AudioProfile",
                                            "Set-AudioProfileState", "", strInput);
        }
    }   
}
