using System;
using System.IO;
using IMCSubReader;
using Xunit;

namespace Evritra.Tests
{
    public class PluginSeekerTests
    {
        [Fact]
        public void Job3_TheSubscribedPluginServesTheRequestedContract()
        {
            // The contract is named by the name attribute of ContractRequest.
            PluginModel plugin = PluginSeeker.GetMatchedPlugin("<ContractRequest name='SystemManagement.Keyboard'><Command name='Get-Backlight'/></ContractRequest>");

            Assert.Equal("DevicePlugin", plugin.PluginName);
            Assert.True(File.Exists(plugin.PluginPath));
        }

        [Fact]
        public void GetMatchedPlugin_MatchesWholeContractNamesOnly()
        {
            // A part of a contract name that a plugin holds matches no plugin.
            Assert.Null(PluginSeeker.GetMatchedPlugin("<ContractRequest name='Keyboard'/>"));
        }

        [Theory]
        [InlineData("   ")]
        [InlineData("<Request name='SystemManagement.Keyboard'/>")]
        [InlineData("<ContractRequest name='SystemManagement.Keyboard'")]
        public void GetMatchedPlugin_GivesNullForBlankOrOtherRequests(string request)
        {
            // Blank text, a different root element and unclosed XML all give null rather than an
            // exception.
            Assert.Null(PluginSeeker.GetMatchedPlugin(request));
        }

        [Fact]
        public void Job4_PrintsTheApplicablePlugins()
        {
            var output = new StringWriter();
            var console = Console.Out;
            // Output is captured through Console.Out and restored in finally, even if the call
            // throws, so later tests write to the real console.
            Console.SetOut(output);
            try
            {
                PluginSeeker.PrintApplicablePlugins();
            }
            finally
            {
                Console.SetOut(console);
            }

            // Empty lines are dropped, so index 1 is the header row and index 3 is the only plugin
            // row of four lines.
            string[] lines = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Contains("Plugin Name", lines[1]);
            Assert.StartsWith("|    1|                            DevicePlugin|", lines[3]);
            Assert.Contains("SystemManagement.PointingDevice", lines[3]);
            Assert.Equal(4, lines.Length);
        }
    }
}
