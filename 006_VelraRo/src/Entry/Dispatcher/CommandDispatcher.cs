/*
 * Declares the handler signature that the command classes' static Handle methods match.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;

namespace VelraRo.Entry.Dispatcher
{
    public delegate Response CommandHandler(string payload, System.Action<Response> progressCallback = null);
}
