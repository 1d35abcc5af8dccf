/*
 * Shared names: the command strings that RequestDispatcher uses as keys for the
 * "SystemManagement.BatteryGauge" contract, plus registry subkey paths and value names.
 */
namespace VelraRo
{
    public class Constants
    {
        /// <summary>
        /// These are const, so their values are compiled into every assembly that references them,
        /// and changing one means rebuilding those callers. Each must also stay unique, because
        /// RequestDispatcher adds them all as keys to one dictionary.
        /// </summary>
        public const string ShowBatteryGauge = "ShowBatteryGauge";
        public const string HideBatteryGauge = "HideBatteryGauge";
        public const string UnpinFromTaskbar = "UnpinFromTaskbar";
        public const string UnloadBatteryGaugeFromExplorer = "UnloadBatteryGaugeFromExplorer";
        public const string UpdateBatteryGaugeToastInfo = "UpdateBatteryGaugeToastInfo";
        public const string LaunchPinVantageToolbarToast = "LaunchPinVantageToolbarToast";
        public const string SetMenuItemNameofBatteryGauge = "SetMenuItemNameofBatteryGauge";
        public const string GetBatteryGaugeStatus = "GetBatteryGaugeStatus";
        public const string NotifyShowBatteryGauge = "NotifyShowBatteryGauge";
        public const string NotifyHideBatteryGauge = "NotifyHideBatteryGauge";

        /// <summary>
        /// The subkey paths carry no hive, so whatever code opens them has to supply the base key.
        /// </summary>
        public static readonly string BatteryGaugeInstallSubKey = @"CLSID\{E303DE81-073F-438A-B0D3-11C27526F607}";
        public static readonly string BatteryGaugeUserSubKey = @"SOFTWARE\Evritra\BatteryGauge";
        public static readonly string BatteryGaugeShowInTaskbar = @"ShowInTaskbar";

        public static readonly string BatteryGaugeToastSubKey = @"Software\Evritra\BatteryGaugeToast";
        public static readonly string ToastDisplayTimes = @"DisplayTimes";
        public static readonly string ToastLastDisplayTime = @"LastDisplayTime";
        public static readonly string ToastLastDisplayDateTime = @"LastDisplayDateTime";
        public static readonly string ToastSkipOOBEFirstRun = @"SkipOOBEFirstRun";

        public static readonly string BatteryWidgetHostName = @"BatteryWidgetHost";
        /// <summary>
        /// This is the standard Windows Run key, whose values name programs started at user logon.
        /// </summary>
        public static readonly string BatteryWidgetHostStartupKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
    }
}
