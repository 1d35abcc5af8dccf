// Stand-in for the Vantage service's host part, a host program: hands a request to the stand-in
// service, calls the add-ins' installers, or raises an event in the add-ins.
using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.Stubs;
using Evritra.Vantage.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;

namespace VantageService
{
    public class Program
    {
        private const string Usage = "VantageService request <contract> <command> [payload] | install [previousVersion] | uninstall | event scheduler|session-unlock|undelayed-session-unlock";

        private static readonly Dictionary<string, Action<IAddin>> Events = new Dictionary<string, Action<IAddin>>
        {
            ["scheduler"] = addin => addin.OnSchedulerEvent(new ScheduleEventArgs()),
            ["session-unlock"] = addin => addin.OnSessionChange(new SessionChangeEventArgs { Trigger = SessionChangeTrigger.SessionUnlock }),
            ["undelayed-session-unlock"] = addin => addin.OnUnDelayedSessionChangeEvent(new SessionChangeEventArgs { Trigger = SessionChangeTrigger.SessionUnlock }),
        };

        public static int Main(string[] args)
        {
            string verb = args.FirstOrDefault();
            if (verb == "request" && args.Length >= 3)
            {
                var request = new Request { Contract = args[1], Command = args[2], Payload = args.Length > 3 ? args[3] : string.Empty };
                Console.WriteLine(VantageServiceHost.Handle(request.ToJson()));
                return 0;
            }
            if (verb == "install" || verb == "uninstall")
            {
                foreach (var installer in VantageServiceHost.Exports<IAddinInstallation>())
                {
                    if (verb == "install") installer.Install(args.Length > 1 ? args[1] : null); else installer.Uninstall();
                }
                return 0;
            }
            if (verb == "event" && args.Length == 2 && Events.ContainsKey(args[1]))
            {
                foreach (var addin in VantageServiceHost.Exports<IAddin>())
                {
                    Events[args[1]](addin);
                }
                return 0;
            }
            Console.Error.WriteLine(Usage);
            return 1;
        }
    }
}
