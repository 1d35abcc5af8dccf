// Stand-in for the maker's event hub: the event arguments the Vantage service hands to add-ins,
// and its subscription table, kept in memory.
using System.Collections.Generic;
using System.Linq;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    public enum SessionChangeTrigger
    {
        LogOn,
        LogOff,
        SessionLock,
        SessionUnlock
    }

    public class Event { }

    public class AppxDeploymentEventArgs { }

    public class RegistryChangeEventArgs { }

    public class ProcessMonitorEventArgs { }

    public class DeviceChangeEventArgs { }

    public class NetworkChangeEventArgs { }

    public class PowerEventArgs { }

    public class WlanEventArgs { }

    public class ScheduleEventArgs : Serialization<ScheduleEventArgs> { }

    public class SessionChangeEventArgs : Serialization<SessionChangeEventArgs>
    {
        public SessionChangeTrigger Trigger { get; set; }
    }
}

namespace Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs
{
    public class UndelayedSessionChangeSubArgs
    {
        public SessionChangeTrigger[] Triggers { get; set; }
    }
}

namespace Evritra.VantageService.Utilities.EventHub
{
    public static class EventHelper
    {
        private static readonly Dictionary<int, SessionChangeTrigger[]> _subscriptions = new Dictionary<int, SessionChangeTrigger[]>();
        private static int _lastId;

        public static int RegisterEvent(UndelayedSessionChangeSubArgs args)
        {
            lock (_subscriptions)
            {
                _subscriptions[++_lastId] = args.Triggers ?? new SessionChangeTrigger[0];
                return _lastId;
            }
        }

        /// <summary>Removes the subscription with the same triggers and gives its id, or -1.</summary>
        public static int UnRegisterEvent(UndelayedSessionChangeSubArgs args)
        {
            lock (_subscriptions)
            {
                var triggers = args.Triggers ?? new SessionChangeTrigger[0];
                foreach (var entry in _subscriptions)
                {
                    if (entry.Value.SequenceEqual(triggers))
                    {
                        _subscriptions.Remove(entry.Key);
                        return entry.Key;
                    }
                }
                return -1;
            }
        }
    }
}
