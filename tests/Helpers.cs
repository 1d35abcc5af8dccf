using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evritra.Tests
{
    /// <summary>
    /// Sets or removes registry values and keys for one test and puts back what was there before when disposed.
    /// </summary>
    public sealed class RegistryScope : IDisposable
    {
        private readonly List<Action> _undo = new List<Action>();

        /// <summary>Sets a value, or holds it absent when value is null (a missing key stays missing).</summary>
        public RegistryScope Set(RegistryKey hive, string path, string name, object value, RegistryValueKind kind = RegistryValueKind.String)
        {
            MissingKeysGoAgain(hive, path);
            using (var key = value == null ? hive.OpenSubKey(path, true) : hive.CreateSubKey(path))
            {
                if (key == null)
                {
                    return this;
                }
                object old = key.GetValue(name);
                RegistryValueKind oldKind = old == null ? kind : key.GetValueKind(name);
                _undo.Add(() =>
                {
                    using (var k = hive.CreateSubKey(path))
                    {
                        if (old == null) k.DeleteValue(name, false); else k.SetValue(name, old, oldKind);
                    }
                });
                if (value == null) key.DeleteValue(name, false); else key.SetValue(name, value, kind);
                key.Flush();
            }
            return this;
        }

        /// <summary>Removes a key with all below it; it comes back as it was.</summary>
        public RegistryScope Remove(RegistryKey hive, string path)
        {
            MissingKeysGoAgain(hive, path);
            using (var key = hive.OpenSubKey(path))
            {
                if (key != null)
                {
                    var restore = Save(key);
                    _undo.Add(() =>
                    {
                        hive.DeleteSubKeyTree(path, false);
                        using (var k = hive.CreateSubKey(path)) restore(k);
                    });
                }
            }
            hive.DeleteSubKeyTree(path, false);
            return this;
        }

        private static Action<RegistryKey> Save(RegistryKey key)
        {
            var values = key.GetValueNames().Select(name => new { Name = name, Value = key.GetValue(name), Kind = key.GetValueKind(name) }).ToList();
            var children = key.GetSubKeyNames().ToDictionary(name => name, name => { using (var child = key.OpenSubKey(name)) return Save(child); });
            return target =>
            {
                values.ForEach(v => target.SetValue(v.Name, v.Value, v.Kind));
                foreach (var child in children)
                {
                    using (var k = target.CreateSubKey(child.Key)) child.Value(k);
                }
            };
        }

        private void MissingKeysGoAgain(RegistryKey hive, string path)
        {
            // The topmost key of the path that is missing goes again, with all below it.
            string[] parts = path.Split('\\');
            for (int i = 1; i <= parts.Length; i++)
            {
                string prefix = string.Join("\\", parts.Take(i));
                using (var existing = hive.OpenSubKey(prefix))
                {
                    if (existing == null)
                    {
                        _undo.Add(() => hive.DeleteSubKeyTree(prefix, false));
                        break;
                    }
                }
            }
        }

        public void Dispose()
        {
            for (int i = _undo.Count - 1; i >= 0; i--)
            {
                _undo[i]();
            }
        }
    }

    /// <summary>Trusts files through the stand-in signature check's catalog; disposed, the catalog is as it was.</summary>
    public sealed class TrustScope : IDisposable
    {
        private static readonly string Catalog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evritra", "TrustCatalog.txt");
        private readonly string _catalog = File.ReadAllText(Catalog);

        public TrustScope Add(string path)
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                File.AppendAllText(Catalog, BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(path))).Replace("-", "") + "\n");
            }
            return this;
        }

        public void Dispose() => File.WriteAllText(Catalog, _catalog);
    }

    /// <summary>Reads the lines a stand-in outbox got after this object was made.</summary>
    public sealed class Outbox
    {
        private readonly string _path;
        private readonly long _start;

        public Outbox(params string[] parts)
        {
            _path = Path.Combine(new[] { Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Evritra" }.Concat(parts).ToArray());
            _start = File.Exists(_path) ? new FileInfo(_path).Length : 0;
        }

        public static Outbox Telemetry() => new Outbox("Telemetry", "events.jsonl");

        public static Outbox Launches() => new Outbox("Logs", "launches.log");

        public string NewText()
        {
            if (!File.Exists(_path)) return "";
            using (var stream = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(_start, SeekOrigin.Begin);
                return new StreamReader(stream).ReadToEnd();
            }
        }

        /// <summary>Waits up to five seconds for at least count new lines, then gives the new text.</summary>
        public string WaitForText(int count)
        {
            for (int i = 0; i < 50 && NewText().Count(c => c == '\n') < count; i++) Thread.Sleep(100);
            return NewText();
        }

        public List<JObject> NewLines() => NewText().Split('\n').Where(l => l.Trim() != "").Select(JObject.Parse).ToList();

        /// <summary>Waits up to five seconds for at least count new lines.</summary>
        public List<JObject> WaitFor(int count)
        {
            for (int i = 0; i < 50 && NewLines().Count < count; i++) Thread.Sleep(100);
            return NewLines();
        }
    }

    /// <summary>
    /// Keeps the stand-in device's data as it was: a test may change it through the device plugin.
    /// Each test also starts with GlobalVar's route as a new process would read it, with no route
    /// stored, and a route the test stores is undone.
    /// </summary>
    public class DeviceTest : IDisposable
    {
        public static readonly string DeviceFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evritra", "Device");
        private readonly string _copy = Path.Combine(Path.GetTempPath(), "device-" + Guid.NewGuid());
        private readonly RegistryScope _route = new RegistryScope().Set(Registry.CurrentUser, @"Software\Evritra\BatteryGauge", "PluginInvokeIndex", null);

        public DeviceTest()
        {
            Copy(DeviceFolder, _copy);
            ResetRoute();
        }

        public static void ResetRoute()
        {
            typeof(PlugIn_Harmony.GlobalVar).GetField("_FunctionInvokeIndex", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, 0);
        }

        /// <summary>How a reply XML shows one setting's value.</summary>
        public static string Setting(string key, string value) => $"key=\"{key}\">{value}</";

        /// <summary>How a reply XML shows one supported capability.</summary>
        public static string Capability(string key) => $"<Capability key=\"{key}\">True</";

        public static string DeviceFile(string contract, string command) => File.ReadAllText(Path.Combine(DeviceFolder, contract, command + ".xml"));

        public virtual void Dispose()
        {
            _route.Dispose();
            Directory.Delete(DeviceFolder, true);
            Copy(_copy, DeviceFolder);
            Directory.Delete(_copy, true);
        }

        private static void Copy(string from, string to)
        {
            foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(dir.Replace(from, to));
            }
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                File.Copy(file, file.Replace(from, to), true);
            }
        }
    }

    public static class Service
    {
        /// <summary>A request to the stand-in Vantage service, as the parts send it.</summary>
        public static Evritra.VantageService.Utilities.Contract.Response Request(string contract, string command, string payload = "")
        {
            var request = new Evritra.VantageService.Utilities.Contract.Request { Contract = contract, Command = command, Payload = payload };
            return Evritra.VantageService.Utilities.Contract.Response.FromJson(new Evritra.Vantage.RpcClient("tests").MakeRequest(request.ToJson()));
        }

        /// <summary>The OS version where Windows keeps it.</summary>
        public static RegistryScope Os(string build) => new RegistryScope()
            .Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", 10, RegistryValueKind.DWord)
            .Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMinorVersionNumber", 0, RegistryValueKind.DWord)
            .Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuildNumber", build);
    }

    public static class Programs
    {
        public static readonly string Root = FindRoot();

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Evritra.slnx"))) dir = dir.Parent;
            return dir.FullName;
        }

        private static string Configuration => new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')).Parent.Name;

        public static string Exe(string part, string name) => Path.Combine(Root, part, "bin", Configuration, "net48", name + ".exe");

        /// <summary>Runs a program of the project under Mono and gives its exit code and output.</summary>
        public static (int ExitCode, string Output) Run(string part, string name, params string[] args) => RunExe(Exe(part, name), args);

        /// <summary>Runs an executable under Mono, as the start lines do, and gives its exit code and output.</summary>
        public static (int ExitCode, string Output) RunExe(string exe, params string[] args)
        {
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }
    }
}
