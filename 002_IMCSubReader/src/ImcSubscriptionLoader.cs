using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace IMCSubReader
{
    /// <summary>
    /// Reads the ImController subscription, ProgramData\Evritra\ImController\Subscription.xml:
    /// &lt;Subscription&gt;&lt;Plugin name="N"&gt;&lt;Contract name="C"/&gt;...&lt;/Plugin&gt;...&lt;/Subscription&gt;.
    /// </summary>
    public class ImcSubscriptionLoader
    {
        /// <summary>
        /// The loader keeps no state between calls, so one shared instance serves every caller and
        /// each call reads the subscription file again.
        /// </summary>
        private static readonly ImcSubscriptionLoader _instance = new ImcSubscriptionLoader();

        public static ImcSubscriptionLoader Instance()
        {
            return _instance;
        }

        /// <summary>
        /// The subscription's plugins whose DLL, Plugins\N\&lt;x64|x86&gt;\N.dll, exists; empty when
        /// there is no subscription.
        /// </summary>
        public List<PluginModel> GetApplicablePluginList()
        {
            string imcFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evritra", "ImController");
            string subscriptionPath = Path.Combine(imcFolder, "Subscription.xml");
            var plugins = new List<PluginModel>();
            if (!File.Exists(subscriptionPath))
            {
                return plugins;
            }

            var doc = new XmlDocument();
            // A malformed subscription file throws to the caller here; only a missing file gives
            // the empty list.
            doc.Load(subscriptionPath);
            // The plugin DLL must match the running process, so a 32-bit process on 64-bit Windows
            // looks under x86.
            string bitness = Environment.Is64BitProcess ? "x64" : "x86";
            foreach (XmlElement plugin in doc.SelectNodes("/Subscription/Plugin"))
            {
                string name = plugin.GetAttribute("name");
                string path = Path.Combine(imcFolder, "Plugins", name, bitness, name + ".dll");
                // A plugin whose DLL is missing for this bitness is left out without notice.
                if (File.Exists(path))
                {
                    var contracts = plugin.SelectNodes("Contract").Cast<XmlElement>().Select(contract => contract.GetAttribute("name"));
                    // Contracts "A" and "B" give ContractName "A,B"; a plugin with no Contract
                    // element gives an empty ContractName.
                    plugins.Add(new PluginModel { PluginName = name, ContractName = string.Join(",", contracts), PluginPath = path });
                }
            }
            return plugins;
        }
    }
}
