// Stand-in for the maker's logging library: appends "time LEVEL text" lines to
// LocalApplicationData\Evritra\Logs\<name>.log. The callers reach Logger as LogUtil.Logger with
// the namespace Evritra.VantageService.Utilities imported, so LogUtil is a class.
using System;
using System.Reflection;
using Evritra.Stubs;

namespace Evritra.VantageService.Utilities
{
    public static class LogUtil
    {
        public static class Logger
        {
            private static string _name = Assembly.GetEntryAssembly()?.GetName().Name ?? "Evritra";

            public static void Setup(string name)
            {
                _name = name;
            }

            public static void Info(string text) => Write("INFO", text);

            public static void Error(string text) => Write("ERROR", text);

            private static void Write(string level, string text)
            {
                StubPaths.AppendLine(StubPaths.LocalData("Evritra", "Logs", _name + ".log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {text}");
            }
        }
    }
}
