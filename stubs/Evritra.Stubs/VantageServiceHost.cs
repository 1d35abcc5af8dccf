// Stand-in for the Vantage service, a host program, run in the caller's process behind
// RpcClient: the registry contract, the app launcher, the contracts that the stand-in device's
// JSON data answers, and every other contract handed to the add-ins that MEF composes from
// CommonApplicationData\Evritra\Vantage\Addins\<name>\<version>\.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Evritra.Vantage.Addin;
using Evritra.VantageService.Utilities.Contract;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evritra.Stubs
{
    public static class VantageServiceHost
    {
        private static readonly Lazy<CompositionContainer> _addins = new Lazy<CompositionContainer>(Compose);
        private static readonly object _deviceLock = new object();

        /// <summary>The add-ins' exports of one contract type.</summary>
        public static IEnumerable<T> Exports<T>() => _addins.Value.GetExportedValues<T>();

        public static string Handle(string requestJson)
        {
            var request = Request.FromJson(requestJson);
            Response response;
            try
            {
                response = Dispatch(request);
            }
            catch (Exception ex)
            {
                response = new Response { ErrorCode = -1, ErrorDesc = ex.Message };
            }
            response.Type = ResponseType.FINAL;
            return response.ToJson();
        }

        private static Response Dispatch(Request request)
        {
            string deviceFolder = StubPaths.CommonData("Evritra", "Device", request.Contract ?? "");
            if (request.Contract == "SystemUtilities.Registry-Get-KeyChildren")
            {
                return Succeed(GetKeyChildren(request.Payload));
            }
            if (request.Contract == "SystemUtilities.AppLauncher")
            {
                return Launch(request.Payload);
            }
            if (request.Contract != null && Directory.Exists(deviceFolder))
            {
                lock (_deviceLock)
                {
                    return FromDevice(deviceFolder, request);
                }
            }
            foreach (var addin in Exports<IAddin>())
            {
                var response = addin.HandleRequest(request, null);
                if (response != null && response.ErrorCode != 404)
                {
                    return response;
                }
            }
            return NotSupported(request);
        }

        private static Response Succeed(string payload) => new Response { ErrorCode = 0, ErrorDesc = "Succeed", Payload = payload };

        private static Response NotSupported(Request request) => new Response { ErrorCode = 404, ErrorDesc = $"{request.Contract}-{request.Command} is not supported" };

        /// <summary>Each keyList location's values, hive name first: Type 0 for text, 1 for a DWORD.</summary>
        private static string GetKeyChildren(string payload)
        {
            var keyList = (JArray)JObject.Parse(payload)["keyList"];
            foreach (JObject location in keyList)
            {
                string path = (string)location["location"];
                string hiveName = path.Split('\\')[0];
                RegistryKey hive = hiveName == "HKEY_LOCAL_MACHINE" ? Registry.LocalMachine : hiveName == "HKEY_CLASSES_ROOT" ? Registry.ClassesRoot : Registry.CurrentUser;
                var children = new JArray();
                using (var key = hive.OpenSubKey(path.Substring(hiveName.Length).TrimStart('\\')))
                {
                    foreach (string name in key?.GetValueNames() ?? new string[0])
                    {
                        int type = key.GetValueKind(name) == RegistryValueKind.DWord ? 1 : 0;
                        children.Add(new JObject { ["Type"] = type, ["Name"] = name, ["Value"] = key.GetValue(name).ToString() });
                    }
                }
                location["KeyChildren"] = children;
            }
            return new JObject { ["keyList"] = keyList }.ToString(Formatting.None);
        }

        private static Response Launch(string payload)
        {
            var details = JObject.Parse(payload)["DesktopAppLaunchDetails"];
            string path = ((string)details["PathToLnkFile"]).Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(path))
            {
                return new Response { ErrorCode = 2, ErrorDesc = "File not found: " + path };
            }
            Process.Start(new ProcessStartInfo(path, (string)details["Arguments"] ?? "") { UseShellExecute = false });
            return Succeed(string.Empty);
        }

        /// <summary>
        /// The device's JSON data: calc answers the stored result of the payload's "var"; a command
        /// with a file answers that file; one that carries settings (objects with "key" and "value")
        /// changes those keys in the contract's files, Capability files aside; a key that holds True
        /// or False keeps that form when it is sent 1 or 0.
        /// </summary>
        private static Response FromDevice(string folder, Request request)
        {
            string file = Path.Combine(folder, request.Command + ".json");
            if (request.Contract == "Utilities.DeviceFilter" && request.Command == "calc")
            {
                var stored = JObject.Parse(File.ReadAllText(file))[(string)JObject.Parse(request.Payload)["var"]];
                return stored == null ? NotSupported(request) : Succeed(new JObject { ["result"] = stored }.ToString(Formatting.None));
            }
            if (File.Exists(file))
            {
                return Succeed(File.ReadAllText(file));
            }

            var settings = new List<JObject>();
            try
            {
                settings = JToken.Parse(request.Payload ?? "").SelectTokens("$..[?(@.key)]").OfType<JObject>().Where(s => s["value"] != null).ToList();
            }
            catch (JsonException)
            {
            }
            if (settings.Count == 0)
            {
                return NotSupported(request);
            }

            var files = Directory.GetFiles(folder, "*.json").Where(f => !Path.GetFileName(f).Contains("Capability")).ToDictionary(f => f, f => JToken.Parse(File.ReadAllText(f)));
            var touched = new HashSet<string>();
            foreach (var setting in settings)
            {
                string key = (string)setting["key"];
                var held = files.SelectMany(f => f.Value.SelectTokens("$..[?(@.key)]").OfType<JObject>().Where(o => (string)o["key"] == key).Select(o => new { File = f.Key, Setting = o })).ToList();
                if (held.Count == 0)
                {
                    return new Response { ErrorCode = 404, ErrorDesc = "The device holds no setting " + key };
                }
                foreach (var h in held)
                {
                    string sent = setting["value"].ToString();
                    h.Setting["value"] = bool.TryParse(h.Setting["value"].ToString(), out _) && (sent == "1" || sent == "0") ? new JValue((sent == "1").ToString()) : setting["value"].DeepClone();
                    touched.Add(h.File);
                }
            }
            foreach (string path in touched)
            {
                File.WriteAllText(path, files[path].ToString(Formatting.Indented));
            }
            var changed = new JArray(settings.Select(s => new JObject { ["key"] = s["key"], ["value"] = s["value"] }));
            return Succeed(new JObject { ["settingList"] = new JObject { ["setting"] = changed } }.ToString(Formatting.None));
        }

        private static CompositionContainer Compose()
        {
            var catalog = new AggregateCatalog();
            string addins = StubPaths.CommonData("Evritra", "Vantage", "Addins");
            if (Directory.Exists(addins))
            {
                foreach (string version in Directory.GetDirectories(addins).SelectMany(Directory.GetDirectories))
                {
                    catalog.Catalogs.Add(new DirectoryCatalog(version));
                }
            }
            return new CompositionContainer(catalog);
        }
    }
}
