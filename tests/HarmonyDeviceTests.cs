using System;
using System.IO;
using System.Threading.Tasks;
using Evritra.Modern.ImController.ImClient.Models;
using Microsoft.Win32;
using PlugIn_Harmony;
using PlugIn_Harmony.DependDlls;
using PluginsContract;
using Xunit;

namespace Evritra.Tests
{
    /// <summary>008's contract jobs, answered by the stand-in device through ImController.</summary>
    public class HarmonyDeviceTests : DeviceTest
    {
        /// <summary>
        /// xUnit builds a new test class object for every test, so each test starts with its own
        /// contract object.
        /// </summary>
        private readonly CContractInterface _contract = new CContractInterface();

        [Fact]
        public void Job18_AudioProfile()
        {
            // Assert.Contains on strings only looks for a substring, so a reply may hold other
            // entries around the one checked.
            Assert.Contains(Capability("IsAudioProfileSupported"), _contract.IsSupportDolbyEx());
            Assert.Contains(Capability("IsECourseSupported"), _contract.CheckDolbySupportEx());

            _contract.SetDolbyStatusEx(0);
            _contract.SetECourseStatusEx(1);

            // The setters above are read back here: 0 turns the audio profile to False, while 1
            // turns the e-course status to True.
            Assert.Contains(Setting("IsAudioProfileEnabled", "False"), _contract.GetDolbyStatusEx());
            Assert.Contains(Setting("ECourseStatus", "True"), _contract.GetECourseStatusEx());
        }

        [Fact]
        public void Job19_BrandFromTheMachineInformation()
        {
            Assert.Equal("Idea", _contract.IsThinkBrandMachine());
            Assert.Equal(0, _contract.IsThinkBrandMachineEx());
        }

        [Fact]
        public void Job20_Keyboard()
        {
            Assert.Contains(Capability("IsKeyboardBacklightSupported"), _contract.IsSupportBacklightEx());
            Assert.Contains(Capability("IsFnLockSupported"), _contract.GetIdeaKBDCapability());
            Assert.Contains(Setting("FnAsPrimaryKey", "True"), _contract.GetIdeaPrimeKeySettings());

            _contract.SetBacklightStatusEx(2);
            _contract.SetIdeaFnLockStatus(1);

            // Backlight level 2 reads back as the text "Level_2", not as a number.
            Assert.Contains(Setting("KeyboardBacklightStatus", "Level_2"), _contract.GetBacklightStatusEx());
            Assert.Contains(Setting("FnLock", "True"), _contract.GetIdeaFnLockStatus());
        }

        [Fact]
        public void Job21_ThinkKeyboard()
        {
            Assert.Contains(Capability("IsFnStickySupported"), _contract.GetThinkKBDCapability());

            _contract.SetThinkPrimaryFunction(0);
            _contract.SetThinkFnLockStatus(1);

            string settings = _contract.GetThinkKBDSettings();
            // Primary function 0 reads back as "UnSelect".
            Assert.Contains(Setting("PrimaryFunction", "UnSelect"), settings);
            Assert.Contains(Setting("FnLock", "True"), settings);
        }

        [Fact]
        public void Job22_TouchPadThroughThePointingDeviceContract()
        {
            Assert.Contains(Capability("IsTouchPadSupported"), _contract.IsSupportTouchPadEx());

            _contract.SetTouchPadStatusEx(0);
            Assert.Contains(Setting("TouchPadEnabled", "False"), _contract.GetTouchPadStatusEx());

            // The Ex and Ex2 setters act on the same touch pad state, so this call overrides the 0
            // set above.
            _contract.SetTouchPadStatusEx2(1);
            Assert.Contains(Setting("TouchPadEnabled", "True"), _contract.GetTouchPadStatusEx2());
            Assert.Contains(Capability("IsTouchPadSupported"), _contract.IsSupportTouchPadEx2());
        }

        [Fact]
        public void Job23_Camera()
        {
            Assert.Contains(Capability("IsCameraPrivacySupported"), _contract.IsSupportCameraEx());

            _contract.SetCameraStatusEx(0);

            // Status 0 reads back as privacy on, so the argument and the reported flag run
            // opposite ways.
            Assert.Contains(Setting("CameraPrivacyOn", "True"), _contract.GetCameraStatusEx());
        }

        [Fact]
        public void Job24_MicrophoneIsNotSupported()
        {
            // Without support these methods answer with the literal text "no support" rather than
            // an XML reply.
            Assert.Equal("no support", _contract.IsSupportMicphoneEx());
            Assert.Equal("no support", _contract.GetMicphoneStatusEx());
            Assert.Equal("no support", _contract.SetMicphoneStatusEx(1));
        }

        [Fact]
        public void Job25_PaperDisplayAndEyeCare()
        {
            Assert.Contains(Capability("IsPaperDisplaySupported"), _contract.IsSupportPapaerdisplayEx());

            _contract.SetPapaerdisplayStatusEx(1);
            _contract.SetEyeCareModeStatusEx(1, 1);
            // After both calls the mode reads on and the temperature reads 5000, so the second
            // call keeps the state set by the first.
            _contract.SetEyeCareModeStatusEx(5000, 1);

            // These replies use the element name Settings, so the helper's text is changed to
            // match.
            Assert.Contains(Setting("IsOneTime", "True").Replace("Setting", "Settings"), _contract.GetPapaerdisplayStatusEx());
            string eyeCare = _contract.GetEyeCareModeStatusEx(1);
            Assert.Contains(Setting("EyeModeState", "True").Replace("Setting", "Settings"), eyeCare);
            Assert.Contains(Setting("ColorTemperature", "5000").Replace("Setting", "Settings"), eyeCare);
            Assert.Contains(Setting("Source", "BG3.X").Replace("Setting", "Settings"), eyeCare);
        }

        [Fact]
        public void Job27_Hotspot()
        {
            Assert.Contains(Capability("IsMobileHotspotSupported"), _contract.IsSupportHotSoptEx());

            _contract.SetHotSoptStatusEx(1, "Cafe & Co", "secret-key");

            string settings = _contract.GetHotSoptStatusEx();
            // The ampersand comes back escaped, so the share name passes through XML both ways.
            Assert.Contains(Setting("ShareName", "Cafe &amp; Co"), settings);
            // This reply spells the flag in lower case, unlike the "True" of most settings.
            Assert.Contains(Setting("MobileHotspotStart", "true"), settings);
        }

        [Fact]
        public void Job28_Battery()
        {
            Assert.Contains(Capability("IsBatteryChargeModeSupported"), _contract.IsSupportBatteryEx());
            Assert.Contains(Setting("BatteryPercentage", "80"), _contract.GetBatteryStatusEx());
            Assert.Equal("82LM00ABUS", _contract.GetDeviceMtmFromSmbios());

            _contract.SetBatteryChargeModeEx(1);
            // Of the two values passed, the reply below carries 60.
            _contract.SetChargeThresholdStatusEx(1, "55", "60");
            _contract.SetBatteryExpressModeEx(1);

            Assert.Contains(Setting("BatteryChargeMode", "Quick"), _contract.GetBatteryChargeModeEx());
            Assert.Contains(Setting("EnableBatteryChargeThreshold", "60"), _contract.GetChargeThresholdStatusEx());
            Assert.Contains(Setting("BatteryChargeModeSwitchStatus", "True"), _contract.GetBatteryExpressModeEx());
            // Setting express mode makes both the express and the storage getters report the
            // switch as on.
            Assert.Contains(Setting("BatteryChargeModeSwitchStatus", "True"), _contract.GetBatteryStorageModeEx());
        }

        [Fact]
        public void Job29_SmartSense()
        {
            Assert.Contains(Capability("IsSmartSenseSupported"), _contract.IsSupportSmartSenseEx());
            Assert.Contains(Setting("AutoKBDBacklight", "True"), _contract.GetAutoKBDBacklightEx());

            _contract.SetSmartSenseStatusEx(0);

            Assert.Contains(Setting("IsAutoModeOn", "False"), _contract.GetSmartSenseStatusEx());
        }

        [Fact]
        public void Job30_Power()
        {
            Assert.Contains(Capability("IsIntelligentCoolingSupported"), _contract.GetPowerCapability());

            _contract.SetPowerSettings(7);
            _contract.SetAirplanePowerMode(1);

            string settings = _contract.GetAllPowerSettings();
            Assert.Contains(Setting("IsIntelligentCoolingEnabled", "False"), settings);
            Assert.Contains(Setting("AirplanePowerMode", "True"), settings);
        }

        [Fact]
        public void Job31_WifiSecurity()
        {
            Assert.Contains("<Network name=\"Home\"", _contract.GetWifiSecurityAssessmnet());

            _contract.SetWifiSecurityStatus(0);

            Assert.Contains(Setting("UserPreference", "false"), _contract.GetWifiSecurityStatus());
        }

        [Fact]
        public void Job32_PrivacyGuard()
        {
            Assert.Contains(Capability("IsPrivacyGuardSupported"), _contract.IsSupportPrivacyGuard());

            _contract.SetPrivacyGuardStatus(1);
            _contract.SetPrivacyGuardOnPasswordStatus(1);

            string settings = _contract.GetPrivacyGuardStatus();
            Assert.Contains(Setting("PrivacyGuard", "True"), settings);
            Assert.Contains(Setting("PrivacyGuardOnPassword", "True"), settings);
        }
    }

    /// <summary>The rules the contract jobs rest on.</summary>
    public class HarmonyRouteTests : DeviceTest
    {
        private const string IndexKey = @"Software\Evritra\BatteryGauge";

        private static string GetBacklight() => new KeyboardManager().GetBacklightStatusEx();

        private static int StoredIndex()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(IndexKey))
            {
                // This casts straight to int, so it is only usable once a route index has been
                // stored as a DWORD.
                return (int)key.GetValue("PluginInvokeIndex");
            }
        }

        [Fact]
        public void PluginInvokeEx_UsesTheBrokerUnlessThePluginRouteIsStored()
        {
            // The broker's answer is the serialized ContractResponse; the plugin's is its reply as it stands.
            Assert.StartsWith("<?xml", GetBacklight());

            using (new RegistryScope().Set(Registry.CurrentUser, IndexKey, "PluginInvokeIndex", 1, RegistryValueKind.DWord))
            {
                ResetRoute();
                // With index 1 stored, the reply is the plugin's own text rather than the
                // serialized broker answer.
                Assert.StartsWith("<ContractResponse>", GetBacklight());
            }
        }

        [Fact]
        public void PluginInvokeEx_SwitchesToThePluginWhenTheBrokerHasNoAnswerAndStoresIt()
        {
            // The broker route sends Set-BatteryStorageMode without its settings, so the device
            // refuses it; the plugin route carries them.
            using (new RegistryScope().Set(Registry.CurrentUser, IndexKey, "PluginInvokeIndex", 2, RegistryValueKind.DWord))
            {
                string reply = new BatteryManager().SetBatteryStorageModeEx(1);

                // IndexOf gives -1 when "<Settings" is missing, and Substring then throws, which
                // also fails the test.
                Assert.StartsWith("<SettingsResponse>", reply.Substring(reply.IndexOf("<Settings")));
                Assert.DoesNotContain("<?xml", reply);
                // The switch rewrites the stored index from 2 to 1, and later calls follow it.
                Assert.Equal(1, StoredIndex());
                Assert.StartsWith("<ContractResponse>", GetBacklight());
            }
        }

        [Fact]
        public void PluginInvokeEx_AFailedSwitchBackLeavesNoRetryForTheNextCall()
        {
            using (new RegistryScope().Set(Registry.CurrentUser, IndexKey, "PluginInvokeIndex", 1, RegistryValueKind.DWord))
            {
                ResetRoute();
                // A broken data file makes the plugin throw on a setter; the broker has no answer
                // for Get-Nothing, and the plugin is tried again and throws again.
                string broken = Path.Combine(DeviceFolder, "SystemManagement.Keyboard", "Broken.xml");
                File.WriteAllText(broken, "<");
                // The XML names Set-Backlight while the command argument is Get-Nothing: the
                // broker sees the command, which it cannot answer, and the plugin sees the setter,
                // which throws on the broken file.
                GlobalVar.PluginInvokeEx("<ContractRequest name='SystemManagement.Keyboard'><Command name='Set-Backlight' requestType=''><Parameter><![CDATA[<KeyboardRequest><Setting key='KeyboardBacklightStatus'>Level_1</Setting></KeyboardRequest>]]></Parameter></Command></ContractRequest>",
                    "SystemManagement.Keyboard", "Get-Nothing", "", "");
                File.Delete(broken);

                // After two failures the route and the stored index both stay on the plugin.
                Assert.StartsWith("<ContractResponse>", GetBacklight());
                Assert.Equal(1, StoredIndex());
            }
        }

        [Fact]
        public void PluginInvokeEx_KeepsTheBrokerWhenNoKeyHoldsTheRoute()
        {
            using (new RegistryScope().Remove(Registry.CurrentUser, IndexKey))
            {
                new BatteryManager().SetBatteryStorageModeEx(1);

                // Even though the broker refuses the storage mode call, no key is created and the
                // route stays on the broker.
                Assert.StartsWith("<?xml", GetBacklight());
                Assert.Null(Registry.CurrentUser.OpenSubKey(IndexKey));
            }
        }

        private static BrokerResponse Send(string contract, string command)
        {
            var request = new ContractRequest { Name = contract, Command = new ContractCommandRequest { Name = command, RequestType = "", Parameter = "" } };
            // Blocks on the task; null stands for both an unknown command and a reply with no
            // usable content.
            return new ContractSender().TryToGetBrokerResponse(request).Result;
        }

        [Fact]
        public void ContractSender_GivesTheAnswerOrNullForNoSupportAndMalformedReplies()
        {
            Assert.Equal(0, Send("SystemManagement.Keyboard", "Get-Backlight").ResultCode);
            Assert.Null(Send("SystemManagement.Keyboard", "Get-Nothing"));

            File.WriteAllText(Path.Combine(DeviceFolder, "SystemManagement.Keyboard", "Get-Empty.xml"), "<ContractResponse><KeyboardResponse/></ContractResponse>");
            Assert.Null(Send("SystemManagement.Keyboard", "Get-Empty"));
        }

        [Fact]
        public void TouchPadManager_UsesTheHelperProgramOnlyOnAThinkMachine()
        {
            string brand = GlobalVar.machineTypeBrand_;
            try
            {
                // The brand is a static shared with other tests, so it is restored in the finally
                // block.
                GlobalVar.machineTypeBrand_ = "THINK";
                // Under Mono the host program is mono itself, which is no signed helper.
                Assert.Equal("SetThinkTouchPad.exe file not signed", new TouchPadManager().isSupportEx());

                // Upper case THINK takes the helper route, while ThinkPad does not.
                GlobalVar.machineTypeBrand_ = "ThinkPad";
                Assert.Contains("IsTouchPadSupported", new TouchPadManager().isSupportEx());
            }
            finally
            {
                GlobalVar.machineTypeBrand_ = brand;
            }
        }

        [Fact]
        public async Task TouchPadManager_AHelperThatNeverSignalsLeavesTheReplyEmpty()
        {
            string brand = GlobalVar.machineTypeBrand_;
            // Under Mono the host program is mono itself: trusted, it is started as the helper,
            // finds no program "Support" or "State" to run, and exits without signalling.
            using (new TrustScope().Add(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName))
            {
                try
                {
                    GlobalVar.machineTypeBrand_ = "Think";
                    var support = Task.Run(() => new TouchPadManager().isSupportEx());
                    var state = Task.Run(() => new TouchPadManager().GetTouchPadStatusEx());

                    var both = Task.WhenAll(support, state);
                    // The 90-second race makes a helper that hangs fail the test instead of
                    // blocking it; WhenAny returns the first task to finish.
                    Assert.Same(both, await Task.WhenAny(both, Task.Delay(TimeSpan.FromSeconds(90))));
                    Assert.Equal("", await support);
                    Assert.Equal("", await state);
                }
                finally
                {
                    GlobalVar.machineTypeBrand_ = brand;
                }
            }
        }

        [Theory]
        [InlineData("Idea", "IdeaPad", "ThinkPad X1", 1)]
        [InlineData("Think", "ThinkBook", "ThinkBook 14", 0)]
        [InlineData("Idea", "IdeaPad", "IdeaPad 5", 0)]
        public void IsThinkBrandMachineEx_CountsThinkButNotThinkBook(string brand, string subBrand, string family, int expected)
        {
            string[] saved = { GlobalVar.machineTypeBrand_, GlobalVar.machineTypeSubBrand_, GlobalVar.machineTypeFamilyName_ };
            try
            {
                GlobalVar.machineTypeBrand_ = brand;
                GlobalVar.machineTypeSubBrand_ = subBrand;
                GlobalVar.machineTypeFamilyName_ = family;

                Assert.Equal(expected, new CContractInterface().IsThinkBrandMachineEx());
            }
            finally
            {
                GlobalVar.machineTypeBrand_ = saved[0];
                GlobalVar.machineTypeSubBrand_ = saved[1];
                GlobalVar.machineTypeFamilyName_ = saved[2];
            }
        }
    }
}
