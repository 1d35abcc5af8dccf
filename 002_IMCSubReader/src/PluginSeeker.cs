/*
 * Matches an XML contract request against the plugin list held by the shared ImcSubscriptionLoader
 * instance, and prints that list as a fixed-width console table. Both methods fetch the list from
 * the loader on each call, so they always reflect what the loader currently returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace IMCSubReader
{
    public class PluginSeeker
    {
        private static ImcSubscriptionLoader imcloader = ImcSubscriptionLoader.Instance();

        public static PluginModel GetMatchedPlugin(String ContractString)
        {
            // A null ContractString throws here, outside the try, so callers must pass a string;
            // whitespace-only input returns null without parsing.
            String localString = ContractString.Trim();
            if (localString.Length <= 0)
            {
                return null;
            }

            XmlDocument xmldoc = new XmlDocument();
            try
            {
                xmldoc.LoadXml(localString);
                // If the root element is not ContractRequest, root is null and GetAttribute
                // throws; the catch below turns that, like malformed XML, into a logged message
                // and a null result.
                XmlNode root = xmldoc.SelectSingleNode("ContractRequest");
                // A missing name attribute yields an empty string, which matches no contract.
                String contractName = ((XmlElement)root).GetAttribute("name");
                List<PluginModel> matchedPlugins = imcloader.GetApplicablePluginList();
                foreach (PluginModel plugin in matchedPlugins)
                {
                    // The name must equal one of the plugin's contracts (ContractName joins them
                    // with ','); the first plugin in list order wins.
                    if (plugin.ContractName != null && plugin.ContractName.Split(',').Contains(contractName))
                    {
                        return plugin;
                    }

                }
            }
            catch (Exception e)
            {
                Console.WriteLine("XML load error! " + e.ToString());
                return null;
            }
            

            // Reached when the XML parses but no plugin lists the requested contract name.
            return null;
        }

        public static void PrintApplicablePlugins()
        {
            Console.WriteLine(new string('-', 130));
            string header = string.Format("|{0,5}|{1,40}|{2,40}|{3,40}|",
                                           "Item",
                                          "Plugin Name",
                                          "Contracts Names",
                                          "Plugin Path");
            Console.WriteLine(header);
            Console.WriteLine(new string('-', 130));

            // Pre-incremented below, so rows are numbered from 1.
            int index = 0;
            List<PluginModel> matchedPlugins = imcloader.GetApplicablePluginList();
            foreach (PluginModel plugin in matchedPlugins)
            {
                // Alignment widths only pad, so values longer than 40 characters push later
                // columns right; shortening the plugin folder prefix helps paths fit.
                string msgPlugins = string.Format("|{0,5}|{1,40}|{2,40}|{3,40}",
                                                  ++index,
                                                  plugin.PluginName,
                                                  plugin.ContractName,
                                                  plugin.PluginPath.Replace(
                                                  "C:\\ProgramData\\Evritra\\ImController\\Plugins" ,
                                                  "C:\\..."));
                Console.WriteLine(msgPlugins);
            }
        }
    }
}
