/*
 * Sends telemetry events through a single background worker. Log queues events, and the worker
 * thread takes them one at a time and passes each to TelemetryLogger. The singleton is created
 * lazily by Instance, and its constructor reads the product name and version stored by Init, so
 * Init must run before the first Instance access. Whether collection is allowed is read from the
 * current user's registry once, when the singleton is built. If collection is off, Log drops every
 * event, and nothing is sent for the life of that instance.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.TelemetryClient;
using Microsoft.Win32;

namespace Evritra.Modern.MetircsLibWrapper
{
    [ExcludeFromCodeCoverage]
    public class EventLogger
    {
        private const string TelemetryAppId = "YOUR_TELEMETRY_APP_ID";
        private const string MetricsRegistryPath = "Software\\Evritra\\Metrics";
        private const string MetricsRegistryValueName = "com.evritra.companion";

        /// <summary>
        /// The singleton is created and published only inside the lock in Instance.
        /// </summary>
        private static EventLogger g_eventLogger;
        private static object g_lockObj = new object();
        /// <summary>
        /// Set by Init and read only by the constructor, so Init calls made after the singleton
        /// exists do not change its TelemetryLogger.
        /// </summary>
        private static string _productName;
        private static string _productVersion;

        private readonly TelemetryLogger _companionTelemetryLogger;
        /// <summary>
        /// An unbounded first-in, first-out queue shared by callers of Log and the worker thread;
        /// Take blocks the worker while the queue is empty.
        /// </summary>
        private readonly BlockingCollection<UserEventObject> _eventQueue;
        private readonly SemaphoreSlim _logInSerialSemaphore;
        private Thread _workerThread;
        private CancellationToken _cancellationToken;
        /// <summary>
        /// Checked together with the token on each pass of the worker loop.
        /// </summary>
        private bool _shouldBeWorking;
        /// <summary>
        /// Cached result of the registry check, tested both when an event is queued and again
        /// before it is sent.
        /// </summary>
        private bool _isAllowCollectMetrics;

        private EventLogger()
        {
            _companionTelemetryLogger = new TelemetryLogger(_productName, _productVersion, TelemetryAppId);
            _logInSerialSemaphore = new SemaphoreSlim(1);
            _eventQueue = new BlockingCollection<UserEventObject>(new ConcurrentQueue<UserEventObject>());
            _isAllowCollectMetrics = IsAllowCollectMetrics();
        }

        /// <summary>
        /// First access creates the logger and starts its worker thread inside the lock, so only
        /// one worker ever starts, and it uses a token that is never cancelled. The worker is a
        /// background thread, so it does not keep the process alive.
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
                        g_eventLogger.StartThread(default(CancellationToken));
                    }
                    return g_eventLogger;
                }
            }
        }

        public static void Init(string productName, string productVersion)
        {
            _productName = productName;
            _productVersion = productVersion;
        }

        public void StartThread(CancellationToken cancelToken)
        {
            LogUtil.Logger.Info("EventLogger: Worker requested to start");
            try
            {
                _shouldBeWorking = true;
                _cancellationToken = cancelToken;
                // The lambda captures cancelToken, so the loop watches the token passed here, not
                // the field.
                _workerThread = new Thread(() => LogOnADifferentThread(cancelToken))
                {
                    Name = "BatteryGaugeEventLoggerThread",
                    IsBackground = true
                };
                _workerThread.Start();
                LogUtil.Logger.Info("EventLogger: Worker start complete");
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"EventLogger: Exception while starting or resuming. Msg: {ex.Message}");
            }
        }

        public void Log(UserEventObject userEvent)
        {
            try
            {
                // A null event or a blank name is thrown into the catch below, logged as an error
                // and dropped; the caller never sees the exception.
                if (userEvent == null || string.IsNullOrWhiteSpace(userEvent.EventName))
                {
                    throw new ArgumentNullException($"EventLogger: The BatteryGauge Telemetry was null. Event: {userEvent}, Name: {userEvent?.EventName}");
                }

                if (_isAllowCollectMetrics)
                {
                    // Add only enqueues the event. The send happens later on the worker thread, so
                    // Log returns before delivery.
                    _eventQueue.Add(userEvent);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"EventLogger: Exception while adding a BatteryGauge telemetry event to log. Msg: {ex.Message}");
            }
        }

        private void LogEvent(UserEventObject userEvent)
        {
            try
            {
                if (!_isAllowCollectMetrics || userEvent == null || string.IsNullOrWhiteSpace(userEvent.EventName))
                {
                    LogUtil.Logger.Error($"EventLogger: Telemetry parameter invalid or not allowed. Allow: {_isAllowCollectMetrics}, Event: {userEvent}, Name: {userEvent?.EventName}");
                    return;
                }

                // Blocking on Result makes the worker finish one send before it takes the next
                // event, so events go out in queue order. A false result is only logged; the event
                // is not queued again.
                bool logged = _companionTelemetryLogger.LogEvent(userEvent.EventName, userEvent.EData, null).Result;
                if (!logged)
                {
                    LogUtil.Logger.Info($"EventLogger: {userEvent.EventName} was NOT logged");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"EventLogger: Exception while logging a telemetry event. Msg: {ex.Message}");
            }
        }

        private void LogOnADifferentThread(CancellationToken cancelToken)
        {
            try
            {
                while (_shouldBeWorking && !cancelToken.IsCancellationRequested)
                {
                    try
                    {
                        // The semaphore has a single slot, so only one pass at a time takes and
                        // sends an event.
                        _logInSerialSemaphore.Wait(cancelToken);
                        if (cancelToken.IsCancellationRequested)
                        {
                            continue;
                        }

                        // Take waits until an event is queued or the token is cancelled.
                        // Cancellation throws OperationCanceledException, which is caught, and the
                        // while condition then ends the loop.
                        var userEvent = _eventQueue.Take(cancelToken);
                        if (userEvent != null)
                        {
                            LogEvent(userEvent);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (Exception ex)
                    {
                        // An error while handling one event is logged, and the loop goes on to the
                        // next event.
                        LogUtil.Logger.Error($"EventLogger: Exception while handling particular event. Msg: {ex.Message}");
                    }
                    finally
                    {
                        _logInSerialSemaphore.Release();
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"EventLogger: exception thrown when logging events on a different thread. Msg: {ex.Message}");
            }
        }

        private bool IsAllowCollectMetrics()
        {
            try
            {
                // Collection is allowed only when the value under the current user's key is the
                // string "1". A missing key, a missing value (which defaults to "0") or any other
                // string gives false. So does a non-string value: its cast throws, and the
                // exception is caught.
                using (var key = Registry.CurrentUser.OpenSubKey(MetricsRegistryPath))
                {
                    if (key != null)
                    {
                        var value = (string)key.GetValue(MetricsRegistryValueName, "0");
                        key.Close();
                        if (value == "1")
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"EventLogger: IsAllowCollectMetrics exception error. Msg: {ex.Message}");
            }

            return false;
        }
    }
}
