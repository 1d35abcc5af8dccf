// Stand-in for the maker's add-in contract: the interfaces that the Vantage service composes
// add-ins by (MEF exports), and the base class add-ins derive from.
using System;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;

namespace Evritra.Vantage.Addin
{
    public interface IAddin
    {
        string Name { get; }

        Response HandleRequest(Request req, Action<Response> progressCallback);

        void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs);

        void OnRegistryChange(RegistryChangeEventArgs eventArgs);

        void OnProcMonEvent(ProcessMonitorEventArgs eventArgs);

        void OnCustomEvents(Event e);

        void OnDeviceChange(DeviceChangeEventArgs eventArgs);

        void OnNetworkChange(NetworkChangeEventArgs eventArgs);

        void OnPowerEvent(PowerEventArgs eventArgs);

        void OnSchedulerEvent(ScheduleEventArgs eventArgs);

        void OnSessionChange(SessionChangeEventArgs eventArgs);

        void OnWlanEvent(WlanEventArgs eventArgs);

        void OnUnDelayedSessionChangeEvent(SessionChangeEventArgs eventArgs);
    }

    public interface IAddinInstallation
    {
        void Install(string previousVersion);

        void Uninstall();
    }
}

namespace Evritra.VantageService.Utilities.Addin
{
    using Evritra.Vantage.Addin;

    public abstract class AddinBase : IAddin
    {
        public abstract string Name { get; }

        public abstract Response HandleRequest(Request req, Action<Response> progressCallback);

        public virtual void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs) { }

        public virtual void OnRegistryChange(RegistryChangeEventArgs eventArgs) { }

        public virtual void OnProcMonEvent(ProcessMonitorEventArgs eventArgs) { }

        public virtual void OnCustomEvents(Event e) { }

        public virtual void OnDeviceChange(DeviceChangeEventArgs eventArgs) { }

        public virtual void OnNetworkChange(NetworkChangeEventArgs eventArgs) { }

        public virtual void OnPowerEvent(PowerEventArgs eventArgs) { }

        public virtual void OnSchedulerEvent(ScheduleEventArgs eventArgs) { }

        public virtual void OnSessionChange(SessionChangeEventArgs eventArgs) { }

        public virtual void OnWlanEvent(WlanEventArgs eventArgs) { }

        public virtual void OnUnDelayedSessionChangeEvent(SessionChangeEventArgs eventArgs) { }
    }
}
