/*
 * Passes "NotifyShowBatteryGauge" to the notify dispatcher, which registers the logon
 * session-change event; the incoming payload is ignored.
 */
using System;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;

namespace VelraRo.ContractHandlers
{
    public class NotifyShowBatteryGaugeCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            return ExecuteBGCtrlCommand.HandleNotifyCommand("NotifyShowBatteryGauge");
        }
    }

}
