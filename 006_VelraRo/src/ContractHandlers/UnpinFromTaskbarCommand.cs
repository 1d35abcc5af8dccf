/*
 * Passes "UnpinFromTaskbar" to the shared launch path, which opens UnpinFromTaskbar.lnk after the
 * signature checks; payload unused.
 */
using System;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;

namespace VelraRo.ContractHandlers
{
    // Command Handler
    public class UnpinFromTaskbarCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            return ExecuteBGCtrlCommand.HandleCommand("UnpinFromTaskbar");
        }
    }
}
