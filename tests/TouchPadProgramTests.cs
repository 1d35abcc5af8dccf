using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Evritra.Tests
{
    public class SetThinkTouchPadTests : DeviceTest
    {
        private const string Part = "003_SetThinkTouchPad";
        private const string Contract = "SystemManagement.PointingDevice";

        /// <summary>Runs the program's Main in this process, as the waiting process, and reads what it hands over.</summary>
        private static string RunAsWaitingProcess(string argument, string eventName, string mapName)
        {
            // The event must exist before Main runs. Without it the program prints "No handle of
            // the given name exists." instead of handing over.
            using (var handle = new EventWaitHandle(false, EventResetMode.ManualReset, eventName))
            {
                // Main is static and non-public, so reflection needs BindingFlags.NonPublic.
                var main = Assembly.LoadFrom(Programs.Exe(Part, "SetThinkTouchPad")).GetType("SetThinkTouchPad.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
                // Invoke takes an object[] whose single element is the string[] args.
                var run = Task.Run(() => main.Invoke(null, new object[] { new[] { argument } }));
                // The 30-second bound keeps a program that never signals from hanging the test.
                Assert.True(handle.WaitOne(TimeSpan.FromSeconds(30)));
                using (var map = MemoryMappedFile.OpenExisting(mapName))
                using (var stream = map.CreateViewStream())
                {
                    // The reply is one length-prefixed string, as BinaryReader.ReadString reads
                    // it.
                    string reply = new BinaryReader(stream).ReadString();
                    // Main is allowed to finish before the map and the event are disposed.
                    run.Wait();
                    return reply;
                }
            }
        }

        [Fact]
        public void Job5_FalseAndTrueSetTheTouchPad()
        {
            Programs.Run(Part, "SetThinkTouchPad", "False");
            Assert.Contains(Setting("TouchPadEnabled", "False"), DeviceFile(Contract, "Get-TouchPadSettings"));

            // Lowercase "true" is accepted as well.
            Programs.Run(Part, "SetThinkTouchPad", "true");
            Assert.Contains(Setting("TouchPadEnabled", "True"), DeviceFile(Contract, "Get-TouchPadSettings"));
        }

        [Fact]
        public void Job6_SupportHandsTheCapabilityToTheWaitingProcess()
        {
            string reply = RunAsWaitingProcess("Support", "SupportStateEvent", "TouchpadSupportState");

            Assert.Contains(Capability("IsTouchPadSupported"), reply);
        }

        [Fact]
        public void Job6_SupportWithNoWaitingProcessPrintsWhyItCouldNotHandOver()
        {
            var result = Programs.Run(Part, "SetThinkTouchPad", "Support");

            Assert.Contains("No handle of the given name exists.", result.Output);
        }

        [Fact]
        public void Job7_StateHandsTheSettingsToTheWaitingProcess()
        {
            // Setting the touch pad first gives the state reply a known value.
            Programs.Run(Part, "SetThinkTouchPad", "False");

            string reply = RunAsWaitingProcess("State", "GetStateEvent", "TouchpadState");

            Assert.Contains(Setting("TouchPadEnabled", "False"), reply);
        }
    }
}
