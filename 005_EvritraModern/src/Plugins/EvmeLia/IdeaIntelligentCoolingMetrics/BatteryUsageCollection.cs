/*
 * Reads battery data over RPC, logs one telemetry event per battery, and records the outcome in
 * the current user's registry. GetBatteryUsage runs the work on a pool thread and blocks until it
 * ends. It checks the CollectBatteryUsage flag first through IsAlreadyCollected and writes it last
 * through SetCollectFlag. WriteEventLog derives the retention rate and the age in months from each
 * battery's strings and hands the event to EventLogger. Only a flag of 1 stops later runs, so a
 * run that logged no battery writes 999 and is attempted again next time.
 */
using Evritra.Modern.Plugins.EvmeLia.IdeaIntelligentCoolingMetrics.Services;
using Evritra.Vantage;
using Evritra.VantageService.Utilities.Contract;
using LogUtil = Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Evritra.Modern.Plugins.EvmeLia.IdeaIntelligentCoolingMetrics
{
    public class BatteryUsageCollection
    {
        /// <summary>
        /// Both names locate one value under HKEY_CURRENT_USER; IsAlreadyCollected reads it and
        /// SetCollectFlag writes it.
        /// </summary>
        private static readonly string _BatteryGaugeToastPath = @"Software\Evritra\BatteryGaugeToast";
        private static readonly string _CollectBatteryUsage = "CollectBatteryUsage";

        /// <summary>
        /// Exceptions thrown inside the task reach Wait wrapped in an AggregateException, which is
        /// why the handler logs the inner exception's message. None of them reach the caller.
        /// </summary>
        public void GetBatteryUsage()
        {
            Trace.WriteLine("BGXX GetBatteryUsage #1");
            try
            {
                #region code
                Task.Run(async () =>
                    {
                        // Waits a random 1 to 29 seconds before touching the registry or RPC,
                        // since the upper bound of Random.Next is exclusive.
                        System.Threading.Thread.Sleep(new Random().Next(1, 30) * 1000);
                        if (IsAlreadyCollected())
                        {
                            return;
                        }

                        using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(300)))
                        {
                            var client = new RpcClient(@"8EEFA2E8-D033-4A08-A484-139C0B09371D");
                            var request = new Request() { Contract = "SystemInformation.Battery", Command = "Get-BatteryInformation", Payload = string.Empty };
                            var response = client.MakeRequest(request.ToJson());
                            LogUtil.Logger.Info("Get-BatteryInformation response: " + (response ?? ""));
                            // A null response or a missing payload becomes an empty string, so the
                            // parse below receives text rather than null.
                            var responseBody = Response.FromJson(response ?? "")?.Payload ?? "";
                            var responsejson = Serialization<BatteryInformationResponse>.FromJson(responseBody);
                            // Returning here leaves the registry flag as it was, so the next run
                            // tries again.
                            if (responsejson == null)
                            {
                                LogUtil.Logger.Info("BGXX response battery info is NULL. so exit.");
                                return;
                            }

                            const string strFormat = @"{0}-{1}";
                            bool bCollectData = false;
                            foreach (var item in responsejson.BatteryInformationList)
                            {
                                // The slot label puts the battery count first. For example, two
                                // batteries and slot "1" give "2-1", and a missing slot number
                                // gives "2-".
                                string batterySlotNumber = String.Format(strFormat, responsejson.BatteryInformationList.Length, item.BatterySlotNumber ?? "");
                                string chargeCycleCount = item.CycleCount ?? "";
                                string fullChargeCapacity = item.FullChargeCapacity ?? "";
                                string designCapacity = item.DesignCapacity ?? "";
                                string firstUseDate = item.FirstUsedDate ?? "";
                                string manufactureDate = item.ManufactureDate ?? "";
                                // A missing first-use date falls back to the manufacture date. If
                                // that is also empty, the event carries an empty age.
                                if (firstUseDate == "")
                                {
                                    firstUseDate = manufactureDate;
                                }
                                Trace.WriteLine("BGXX GetBatteryUsage #2 --> write event log");
                                bool bRead = WriteEventLog(batterySlotNumber, chargeCycleCount, fullChargeCapacity, designCapacity, firstUseDate);
                                // The result latches true once any battery is logged, so one
                                // success among several marks the whole run as collected.
                                if (!bCollectData) { bCollectData = bRead; }
                            }
                            SetCollectFlag(bCollectData);
                        }
                    }).Wait();
                #endregion code
            }
            catch (Exception ex)
            {
                Trace.WriteLine("BGXX GetBatteryUsage #3 ---> InnerException error!!!");
                LogUtil.Logger.Info("BGXX GetBatteryUsage InnerException: " + (ex.InnerException?.Message));
            }
        }

        /// <summary>
        /// Returns false without logging when no retention rate can be worked out. An empty date
        /// does not skip the event; it only leaves the age empty.
        /// </summary>
        private bool WriteEventLog(string batterySlotNumber, string chargeCycleCount,
            string fullChargeCapacity, string designCapacity, string firstUseDate)
        {
            string retentionRate = GetRetentionRate(fullChargeCapacity, designCapacity);
            if (retentionRate == "") { return false; }

            string batteryAgeInMonths = GetBatteryAgeInMonths(firstUseDate);
            var batteryUsageEvent = EventFactory.CreateBatteryUsageEvent(batterySlotNumber, chargeCycleCount, fullChargeCapacity,
                                                        designCapacity, retentionRate, firstUseDate, batteryAgeInMonths);
            EventLogger.Instance.Log(batteryUsageEvent);
            return true;
        }

        /// <summary>
        /// Returns full over design capacity as a percentage with two decimals, e.g. 4500 over 5000
        /// gives 9000 and "90.00". An empty full capacity or a design capacity of "0" gives no
        /// rate, "".
        /// </summary>
        private string GetRetentionRate(string fullChargeCapacity, string designCapacity)
        {
            if (designCapacity == null || designCapacity == "" || fullChargeCapacity == null || fullChargeCapacity == "") { return ""; }

            const long nRate = 10000;
            // Non-numeric text makes Convert.ToInt64 throw. The exception leaves through
            // WriteEventLog, ends the task before the flag is written, and is logged by
            // GetBatteryUsage.
            long lFullChargeCapacity = Convert.ToInt64(fullChargeCapacity);
            long lDesignCapacity = Convert.ToInt64(designCapacity);
            if (lDesignCapacity == 0) { return ""; }
            // Adding 0.5 before the truncating cast rounds to the nearest hundredth of a percent.
            // For example, 2 over 3 is 6666.67, plus 0.5 is 6667.17, which becomes 6667.
            long lRetentionRate = ((long)(0.5 + nRate * (double)(lFullChargeCapacity) / lDesignCapacity));
            // Division and remainder by 100 split the value, so 6667 gives "66.67". D2 pads the
            // remainder, so 9005 gives "90.05" rather than "90.5".
            return String.Format(@"{0}.{1:D2}", lRetentionRate / 100, lRetentionRate % 100);
        }

        /// <summary>
        /// Convert.ToInt64 rounds the elapsed days to a whole number, integer division by 30 counts
        /// whole 30-day periods, and one is added. So 45 days give 1 + 1 = 2, and a date of today
        /// gives 1.
        /// </summary>
        private string GetBatteryAgeInMonths(string firstUseDate)
        {
            if (firstUseDate == null || firstUseDate == "") { return ""; }

            DateTime today = DateTime.Now;
            // Only the first ten characters are parsed, with the current culture's rules, which
            // drops any time part. A string shorter than ten characters makes Substring throw.
            DateTime useddatetime = Convert.ToDateTime(firstUseDate.Substring(0, 10));
            var timespane = today.Subtract(useddatetime);
            return (1 + Convert.ToInt64(timespane.TotalDays) / 30).ToString();
        }

        /// <summary>
        /// Opens the key writable, creating it when missing. It stores 1 when at least one battery
        /// was logged and 999 otherwise.
        /// </summary>
        private void SetCollectFlag(bool bCollected)
        {
            RegistryKey key = Registry.CurrentUser;
            var battery = key.OpenSubKey(_BatteryGaugeToastPath, true);
            if (battery == null) { battery = key.CreateSubKey(_BatteryGaugeToastPath); }
            if (battery == null) { return; }

            battery.SetValue(_CollectBatteryUsage, (bCollected) ? 1 : 999, RegistryValueKind.DWord);
            battery.Close();
            key.Close();
        }

        /// <summary>
        /// A missing key or value counts as not collected. A value that isn't a non-negative number
        /// makes Convert.ToUInt32 throw, which ends the task before any RPC call.
        /// </summary>
        private bool IsAlreadyCollected()
        {
            bool bCollected = false;
            RegistryKey key = Registry.CurrentUser;
            var date = key.OpenSubKey(_BatteryGaugeToastPath);
            if (date != null)
            {
                object collectflag = date.GetValue(_CollectBatteryUsage);
                if (collectflag != null)
                {
                    bCollected = (Convert.ToUInt32(collectflag.ToString()) == 1);
                }
                date.Close();
                key.Close();
            }
            return bCollected;
        }
    }
}
