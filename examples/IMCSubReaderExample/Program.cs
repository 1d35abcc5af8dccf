using System;
using IMCSubReader;

namespace IMCSubReaderExample
{
    /// <summary>
    /// Prints the applicable plugins, then the one that serves the contract request XML given as
    /// the argument.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            PluginSeeker.PrintApplicablePlugins();
            if (args.Length > 0)
            {
                PluginModel plugin = PluginSeeker.GetMatchedPlugin(args[0]);
                Console.WriteLine(plugin == null ? "No plugin matched." : $"Matched: {plugin.PluginName} at {plugin.PluginPath}");
            }
        }
    }
}
