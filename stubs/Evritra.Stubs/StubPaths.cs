// Stand-in helper: the folders the stand-ins in this library keep their files in.
using System;
using System.IO;

namespace Evritra.Stubs
{
    public static class StubPaths
    {
        public static string CommonData(params string[] parts) => Combine(Environment.SpecialFolder.CommonApplicationData, parts);

        public static string LocalData(params string[] parts) => Combine(Environment.SpecialFolder.LocalApplicationData, parts);

        /// <summary>Appends one line to a file, creating its folder first.</summary>
        public static void AppendLine(string path, string line)
        {
            lock (typeof(StubPaths))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.AppendAllText(path, line + Environment.NewLine);
            }
        }

        private static string Combine(Environment.SpecialFolder folder, string[] parts)
        {
            string path = Environment.GetFolderPath(folder);
            foreach (string part in parts)
            {
                path = Path.Combine(path, part);
            }
            return path;
        }
    }
}
