/*
 * Receives host events forwarded by AddinEntry and turns two of them into BatteryGaugeMaintenance
 * runs. A scheduler event, or a session unlock through OnSessionChange, logs the event and calls
 * ExecuteMaintenance(false), which is the full maintenance path. An unlock through
 * OnUnDelayedSessionChangeEvent calls ExecuteMaintenance(true), which runs only the pinning step.
 * Each active handler catches every exception and logs its message, so failures do not reach the
 * host caller.
 */
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.SerializeUtil;
using static Evritra.VantageService.Utilities.LogUtil;

using VelraRo.Util;

namespace VelraRo.Entry.Dispatcher
{
    public static class EventDispatcher
    {
        /// <summary>
        /// Custom events are accepted and ignored, as are the events of the other empty handlers
        /// below.
        /// </summary>
        public static void OnCustomEvents(Event @event)
        {
        }

        public static void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
        {
        }

        public static void OnRegistryChange(RegistryChangeEventArgs eventArgs)
        {
        }

        public static void OnProcMonEvent(ProcessMonitorEventArgs eventArgs)
        {
        }

        public static void OnDeviceChange(DeviceChangeEventArgs eventArgs)
        {
        }

        public static void OnNetworkChange(NetworkChangeEventArgs eventArgs)
        {
        }

        public static void OnPowerEvent(PowerEventArgs eventArgs)
        {
        }

        public static void OnSchedulerEvent(ScheduleEventArgs eventArgs)
        {
            try
            {
                Logger.Info(eventArgs?.ToIntentedJson());
                BGMaintenance(true);
            }
            catch (System.Exception e)
            {
                Logger.Error("OnSchedulerEvent exception. Msg = " + e.Message);
            }
        }

        public static void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            try
            {
                Logger.Info(eventArgs?.ToIntentedJson());
        
                // A null argument, or any trigger other than SessionUnlock, is only logged and
                // runs no maintenance.
                if ((eventArgs != null) && (eventArgs.Trigger == SessionChangeTrigger.SessionUnlock))
                {
                    BGMaintenance(false);
                }
            }
            catch (System.Exception e)
            {
                Logger.Error("OnSessionChange exception. Msg = " + e.Message);
            }
        }

        public static void OnWlanEvent(WlanEventArgs eventArgs)
        {
        }

        public static void OnUnDelayedSessionChangeEvent(SessionChangeEventArgs eventArgs)
        {
            try
            {
                Logger.Info("Received UnDelayedSessionChangeEvent: " + eventArgs?.ToIntentedJson());

                if ((eventArgs != null) && (eventArgs.Trigger == SessionChangeTrigger.SessionUnlock))
                {
                    BatteryGaugeMaintenance.ExecuteMaintenance(true);
                }
            }
            catch (System.Exception e)
            {
                Logger.Error("OnUnDelayedSessionChangeEvent exception. Msg = " + e.Message);
            }
        }

        /// <summary>
        /// The flag only chooses the log text. Both callers end in ExecuteMaintenance(false), so a
        /// scheduler event and a delayed unlock do the same work.
        /// </summary>
        private static void BGMaintenance(bool bIsSchedulerEvent)
        {
            Logger.Info((bIsSchedulerEvent ? "SchedulerEvent" : "SessionChange") + " trigger BG maintenance");
            BatteryGaugeMaintenance.ExecuteMaintenance(false);
        }
    }
}
