// Stand-in for the ImController plugins that reach the device's hardware. The device is the
// stand-in device's data under CommonApplicationData\Evritra\Device\<Contract>\<Command>.xml:
// a command with a file is answered with that file; a command without one that carries settings
// (elements with a key attribute in its parameter) changes the value of those keys in the
// contract's files (Capability files aside), saves them and answers with the settings changed;
// a key that holds True or False keeps that form when it is sent 1 or 0.
// Anything else, or a key the device does not hold, gets
// <ContractResponse><Error code="404">...</Error></ContractResponse>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace DevicePlugin
{
    public class PluginEntry
    {
        private static readonly object _lock = new object();

        public string HandleAppRequest(string contractRequestXml, Func<string, bool> callback, object context)
        {
            var request = new XmlDocument();
            request.LoadXml(contractRequestXml);
            var command = (XmlElement)request.SelectSingleNode("/ContractRequest/Command");
            string contract = request.DocumentElement.GetAttribute("name");
            string commandName = command?.GetAttribute("name") ?? "";
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evritra", "Device", contract);
            string file = Path.Combine(folder, commandName + ".xml");

            lock (_lock)
            {
                if (commandName != "" && File.Exists(file))
                {
                    return File.ReadAllText(file);
                }

                var settings = ReadSettings(command?.SelectSingleNode("Parameter")?.InnerText);
                if (settings.Count == 0 || !Directory.Exists(folder))
                {
                    return Error($"{contract} {commandName} is not supported");
                }
                return Change(folder, settings);
            }
        }

        /// <summary>The key/value pairs a parameter carries, in order; none when it is no XML.</summary>
        private static List<KeyValuePair<string, string>> ReadSettings(string parameter)
        {
            var settings = new List<KeyValuePair<string, string>>();
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(parameter);
                foreach (XmlElement setting in doc.SelectNodes("//*[@key]"))
                {
                    settings.Add(new KeyValuePair<string, string>(setting.GetAttribute("key"), setting.InnerText));
                }
            }
            catch (XmlException)
            {
            }
            return settings;
        }

        private static string Change(string folder, List<KeyValuePair<string, string>> settings)
        {
            var files = Directory.GetFiles(folder, "*.xml").Where(path => !Path.GetFileName(path).Contains("Capability")).ToDictionary(path => path, path => { var doc = new XmlDocument(); doc.Load(path); return doc; });
            var reply = new XmlDocument();
            reply.LoadXml("<ContractResponse><SettingsResponse><SettingList/></SettingsResponse></ContractResponse>");
            var touched = new HashSet<XmlDocument>();
            foreach (var setting in settings)
            {
                var held = files.Values.SelectMany(doc => doc.SelectNodes("//*[@key]").Cast<XmlElement>()).Where(e => e.GetAttribute("key") == setting.Key).ToList();
                if (held.Count == 0)
                {
                    return Error($"the device holds no setting {setting.Key}");
                }
                held.ForEach(e => { e.InnerText = AsHeld(e.InnerText, setting.Value); touched.Add(e.OwnerDocument); });
                var changed = reply.CreateElement("Setting");
                changed.SetAttribute("key", setting.Key);
                changed.InnerText = setting.Value;
                reply.SelectSingleNode("//SettingList").AppendChild(changed);
            }
            foreach (var file in files.Where(f => touched.Contains(f.Value)))
            {
                file.Value.Save(file.Key);
            }
            return reply.OuterXml;
        }

        /// <summary>A boolean setting keeps its form: 1 or 0 sent to a key that holds True or False is stored as True or False.</summary>
        private static string AsHeld(string held, string sent) => bool.TryParse(held, out _) && (sent == "1" || sent == "0") ? (sent == "1").ToString() : sent;

        private static string Error(string text)
        {
            var reply = new XmlDocument();
            reply.LoadXml("<ContractResponse><Error code=\"404\"/></ContractResponse>");
            reply.DocumentElement.FirstChild.InnerText = text;
            return reply.OuterXml;
        }
    }
}
