/*
 * AddinEntry is exported to MEF as an IAddin and reports the add-in name "VelraRo". It hands every
 * request to RequestDispatcher.HandleRequest and forwards each host event override, unchanged, to
 * the EventDispatcher method of the same name. No state is kept here: all behaviour lives in the
 * dispatchers, and there only the scheduler, session-change and undelayed session-change handlers
 * do any work.
 */
using System.ComponentModel.Composition;
using Evritra.Vantage.Addin;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;

using VelraRo.Entry.Dispatcher;

namespace VelraRo.Entry
{
    /// <summary>
    /// Export registers the class under the IAddin contract type, so a MEF container importing
    /// IAddin can compose it. Without the attribute, such a container would not find the add-in.
    /// </summary>
    [Export(typeof(IAddin))]
    public class AddinEntry : AddinBase

    {
        static AddinEntry() { }

        public override string Name => "VelraRo";

        /// <summary>
        /// Handler exceptions do not escape from here, because RequestDispatcher turns them into an
        /// error Response.
        /// </summary>
        public override Response HandleRequest(Request req, System.Action<Response> progressCallback)
        {
            return RequestDispatcher.HandleRequest(req, progressCallback);
        }

        #region Event Handlers

        public override void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
        {
            EventDispatcher.OnAppxDeploymentEvent(eventArgs);
        }

        public override void OnRegistryChange(RegistryChangeEventArgs eventArgs)
        {
            EventDispatcher.OnRegistryChange(eventArgs);
        }

        public override void OnProcMonEvent(ProcessMonitorEventArgs eventArgs)
        {
            EventDispatcher.OnProcMonEvent(eventArgs);
        }

        public override void OnCustomEvents(Event e)
        {
            EventDispatcher.OnCustomEvents(e);
        }

        public override void OnDeviceChange(DeviceChangeEventArgs eventArgs)
        {
            EventDispatcher.OnDeviceChange(eventArgs);
        }

        public override void OnNetworkChange(NetworkChangeEventArgs eventArgs)
        {
            EventDispatcher.OnNetworkChange(eventArgs);
        }

        public override void OnPowerEvent(PowerEventArgs eventArgs)
        {
            EventDispatcher.OnPowerEvent(eventArgs);
        }

        public override void OnSchedulerEvent(ScheduleEventArgs eventArgs)
        {
            EventDispatcher.OnSchedulerEvent(eventArgs);
        }

        public override void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            EventDispatcher.OnSessionChange(eventArgs);
        }

        public override void OnWlanEvent(WlanEventArgs eventArgs)
        {
            EventDispatcher.OnWlanEvent(eventArgs);
        }

        /// <summary>
        /// This is kept apart from OnSessionChange: an unlock arriving here runs only the pinning
        /// step of maintenance, with no random delay.
        /// </summary>
        public override void OnUnDelayedSessionChangeEvent(SessionChangeEventArgs eventArgs)
        {
            EventDispatcher.OnUnDelayedSessionChangeEvent(eventArgs);
        }

        #endregion Event Handlers
    }
}
