/*
 * Sends UserEventObject events through one TelemetryLogger, created lazily under a lock and tagged
 * with the product name and this assembly's version. Log rejects a null event or a blank name
 * before sending. It blocks on the logger's asynchronous result and turns a false result or any
 * exception into a log line rather than an error for the caller.
 */
using System;
using Evritra.Modern.MetircsLibWrapper;
using LogUtil = Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using Evritra.VantageService.Utilities.TelemetryClient;
using System.Diagnostics.CodeAnalysis;

namespace Evritra.Modern.Plugins.EvmeLia.IdeaIntelligentCoolingMetrics.Services
{
    internal class EventLogger
    {
        /// <summary>
        /// Locking around the null check and the creation in Instance ensures that concurrent first
        /// calls still build only one TelemetryLogger.
        /// </summary>
        private static readonly object g_lockObj = new object();
        private static EventLogger g_eventLogger;
        /// <summary>
        /// Cached after the first successful lookup. If the lookup yields null, it stays null and
        /// the lookup repeats on the next read.
        /// </summary>
        private static string _evmeLiaversion;

        private readonly TelemetryLogger _companionTelemetryLogger;

        private const string TelemetryProductName = "EvmeLia";

        /// <summary>
        ///     Prevents a default instance of the <see cref="EventLogger" /> class from being created.
        /// </summary>
        private EventLogger()
        {
            _companionTelemetryLogger = new TelemetryLogger(TelemetryProductName, EvmeLiaVersion, "YOUR_TELEMETRY_APP_ID");
        }

        /// <summary>
        ///     Gets an instance of the <see cref="EventLogger" /> class.
        /// </summary>
        public static EventLogger Instance
        {
            get
            {
                lock (g_lockObj)
                {
                    if (g_eventLogger == null)
                    {
                        g_eventLogger = new EventLogger();
                    }

                    return g_eventLogger;
                }
            }
        }

        /// <summary>
        /// Gets the EvmeLiaVersion
        /// </summary>
        private static string EvmeLiaVersion
        {
            get
            {
                if (_evmeLiaversion == null)
                {
                    _evmeLiaversion = typeof(EventLogger).Assembly?.GetName()?.Version?.ToString();
                }
                return _evmeLiaversion ?? "0.0.0.0";
            }
        }

        ///<Method>
        /// Log the Event
        ///</Method>
        [ExcludeFromCodeCoverage]
        public void Log(UserEventObject userEvent)
        {
            try
            {
                if (userEvent == null || string.IsNullOrWhiteSpace(userEvent.EventName))
                {
                    // Interpolating a null event gives empty text, and the null-conditional access
                    // keeps this message from throwing.
                    LogUtil.Logger.Error($"EventLogger: Telemetry parameter invalid or not allowed. Event: {userEvent}, Name: {userEvent?.EventName}");
                    return;
                }

                // Reading Result blocks until the telemetry call finishes. If the task faults, the
                // AggregateException is caught below and only its outer message is logged.
                if (!_companionTelemetryLogger.LogEvent(userEvent.EventName, data: userEvent.EData).Result)
                {
                    LogUtil.Logger.Info("EventLogger: " + userEvent.EventName + " was NOT logged");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("EventLogger: Exception while logging a telemetry event. Msg: " + ex.Message);
            }
        }
    }
}
