/*
 * Reads machine identity from the SystemInformation.Machine contract and cuts single fields out of
 * the reply text. GetMachineInformation sends a sync Get-MachineInformation request through
 * GlobalVar.PluginInvokeEx. The brand, sub-brand and family getters each call it again and slice
 * between the first opening tag and the first closing tag of their field, without parsing the XML.
 * On failure they return text starting with "Error:".
 */
using System;

namespace PlugIn_Harmony.DependDlls
{
    public class MachineInforManager
    {
        public MachineInforManager()
        {
        }

        static internal string GetMachineInformation()
        {
            return GlobalVar.PluginInvokeEx("<ContractRequest name='SystemInformation.Machine'>"
                                                + "<Command name='Get-MachineInformation' requestType='sync'>"
                                                + "<Parameter><![CDATA[]]></Parameter>"
                                                + " </Command>"
                                                + "</ContractRequest>", "SystemInformation.Machine", "Get-MachineInformation", "sync", "");
        }

        static internal String GetMachineBrand()
        {
            try
            {
                String infoStr = GetMachineInformation();

                // 7 is the length of "<Brand>", and a <SubBrand> tag does not match it. If the tag
                // is absent, IndexOf gives -1 and s_index becomes 6, so the range check then
                // depends on the closing tag. Example: "<Brand>X</Brand>" gives s_index 7 and
                // e_index 8, and Substring returns "X".
                int s_index = infoStr.IndexOf("<Brand>") + 7;
                int e_index = infoStr.IndexOf("</Brand>");
                if (s_index > 0 && e_index > s_index)
                {
                    return infoStr.Substring(s_index, e_index - s_index);
                }
                else
                {
                    // The failure text carries the whole reply after the Error: prefix. A null
                    // reply throws in IndexOf and ends in the catch instead.
                    return "Error:" + infoStr;
                }


            }
            catch (Exception ex)
            {
                return "Error:" + ex.Message;
            }

        }

        static internal String GetMachineSubBrand()
        {
            try
            {
                String infoStr = GetMachineInformation();

                // 10 is the length of "<SubBrand>", so the slice starts just after that tag.
                int s_index = infoStr.IndexOf("<SubBrand>") + 10;
                int e_index = infoStr.IndexOf("</SubBrand>");
                if (s_index > 0 && e_index > s_index)
                {
                    return infoStr.Substring(s_index, e_index - s_index);
                }
                else
                {
                    return "Error:" + infoStr;
                }


            }
            catch (Exception ex)
            {
                return "Error:" + ex.Message;
            }

        }

        static internal String GetMachineFamilyName()
        {
            try
            {
                String infoStr = GetMachineInformation();

                // 12 is the length of "<FamilyName>", so the slice starts just after the opening
                // tag.
                int s_index = infoStr.IndexOf("<FamilyName>") + 12;
                int e_index = infoStr.IndexOf("</FamilyName>");
                if (s_index > 0 && e_index > s_index)
                {
                    return infoStr.Substring(s_index, e_index - s_index);
                }
                else
                {
                    return "Error:" + infoStr;
                }
            }
            catch (Exception ex)
            {
                return "Error:" + ex.Message;
            }
        }
    }
}
