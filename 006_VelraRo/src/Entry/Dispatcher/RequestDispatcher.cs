/*
 * Routes a request to a command handler by two string lookups: the request's Contract selects a
 * command table, and its Command selects the handler. That handler receives the payload and the
 * progress callback and supplies the Response. Only the "SystemManagement.BatteryGauge" contract
 * is registered.
 */
using System;
using System.Collections.Generic;

using Evritra.VantageService.Utilities.Contract;
using VelraRo.ContractHandlers;

namespace VelraRo.Entry.Dispatcher
{
    using CommandHandlerMap = Dictionary<string, CommandHandler>;

    public static class RequestDispatcher
    {
        /// <summary>
        /// The map is built once in the static initializer. The collection initializer adds each
        /// entry, so a repeated key throws there and the type fails to initialise. Keys use the
        /// default case-sensitive comparison.
        /// </summary>
        public static readonly Dictionary<string, CommandHandlerMap> ContractHandlerMap = new Dictionary<string, CommandHandlerMap>()
        {
      
            {
                "SystemManagement.BatteryGauge", new CommandHandlerMap()
                {
                    { Constants.ShowBatteryGauge,  ShowBatteryGaugeCommand.Handle },
                    { Constants.HideBatteryGauge,  HideBatteryGaugeCommand.Handle },
                    { Constants.UnpinFromTaskbar,  UnpinFromTaskbarCommand.Handle },
                    { Constants.UnloadBatteryGaugeFromExplorer, UnloadBatteryGaugeFromExplorerCommand.Handle },
                    { Constants.UpdateBatteryGaugeToastInfo, UpdateBatteryGaugeToastInfoCommand.Handle },
                    { Constants.LaunchPinVantageToolbarToast, LaunchPinVantageToolbarToastCommand.Handle },
                    { Constants.SetMenuItemNameofBatteryGauge, SetMenuItemNameofBatteryGaugeCommand.Handle },
                    { Constants.GetBatteryGaugeStatus, GetBatteryGaugeStatusCommand.Handle },
                    { Constants.NotifyShowBatteryGauge, NotifyShowBatteryGaugeCommand.Handle },
                    { Constants.NotifyHideBatteryGauge, NotifyHideBatteryGaugeCommand.Handle }
                }
            }
        };


        public static Response HandleRequest(Request req, Action<Response> progressCallback = null)
        {
            try
            {
                // An unknown contract or command yields error code 404 with a FINAL response. For
                // example, contract "X" with command "Y" gives the text "X-Y is not supported".
                if (
                    ContractHandlerMap.ContainsKey(req.Contract)
                    && ContractHandlerMap[req.Contract].ContainsKey(req.Command)
                    )
                    return ContractHandlerMap[req.Contract][req.Command](req.Payload, progressCallback);

                return new Response
                {
                    ErrorDesc = req.Contract + "-" + req.Command + " is not supported",
                    ErrorCode = 404,
                    Type = ResponseType.FINAL
                };
            }
            catch (Exception ex)
            {
                // A null request, a null Contract or Command, or a throwing handler ends up here,
                // and the exception's HResult and message become the error code and description.
                return new Response
                {
                    ErrorCode = ex.HResult,
                    ErrorDesc = ex.Message
                };
            }
        }
    }
}
