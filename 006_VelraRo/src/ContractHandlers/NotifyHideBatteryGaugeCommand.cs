/*
 * Passes "NotifyHideBatteryGauge" to the notify dispatcher, which unregisters the logon
 * session-change event; the payload is ignored.
 */
using System;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;

namespace VelraRo.ContractHandlers
{
    public class NotifyHideBatteryGaugeCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            return ExecuteBGCtrlCommand.HandleNotifyCommand("NotifyHideBatteryGauge");
        }
    }

}
