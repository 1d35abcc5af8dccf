/*
 * Builds the two event shapes sent to telemetry, each pairing a fixed event name with an anonymous
 * data object. CreateIdeaITSStatusEvent wraps the JSON text that Program assembles.
 * CreateBatteryUsageEvent carries the seven battery strings from BatteryUsageCollection. The
 * anonymous property names are written out directly and only match the strings in ITSVariableNames
 * and BatteryVariableNames, so changing a constant renames nothing.
 */
using Evritra.Modern.MetircsLibWrapper;

namespace Evritra.Modern.Plugins.EvmeLia.IdeaIntelligentCoolingMetrics.Services
{
    internal class EventFactory
    {
        public static class Constants
        {
            public static class EventNames
            {
                public const string ITSStatusJson = "9D44MKUAG915";
                public const string BatteryUsage  = "BatteryUsage";
            }

            public static class ITSVariableNames
            {
                public const string ITSStatus = "its_status_json";
            }

            public static class BatteryVariableNames
            {
                public const string SlotNumber           = "SlotNumber";
                public const string ChargeCycleCount     = "CycleCount";
                public const string FullChargeCapacity   = "FullChargeCapacity";
                public const string DesignCapacity       = "DesignCapacity";
                public const string RetentionRate        = "RetentionRate";
                public const string FirstUseDate         = "FirstUseDate";
                public const string BatteryAgeInMonths   = "BatteryAgeInMonths";
            }
        }

        /// <summary>
        /// The status JSON stays a plain string in one field and is not parsed here. The
        /// two-argument constructor leaves the SID empty.
        /// </summary>
        public static UserEventObject CreateIdeaITSStatusEvent(string strITSStatusInfo)
        {
            return new UserEventObject(
                Constants.EventNames.ITSStatusJson,
                eData: new
                {
                    its_status_json = strITSStatusInfo
                }
            );
        }

        /// <summary>
        /// Every value arrives already formatted as text, including the retention rate and the age
        /// in months. No user SID is set, so UserSid stays empty.
        /// </summary>
        public static UserEventObject CreateBatteryUsageEvent(string batterySlotNumber, string chargeCycleCount, string fullChargeCapacity, 
                                                string designCapacity, string retentionRate, string firstUseDate, string batteryAgeInMonths)
        {
            return new UserEventObject(
                Constants.EventNames.BatteryUsage,
                new
                {
                    SlotNumber           = batterySlotNumber,
                    CycleCount           = chargeCycleCount,
                    FullChargeCapacity   = fullChargeCapacity,
                    DesignCapacity       = designCapacity,
                    RetentionRate        = retentionRate,
                    FirstUseDate         = firstUseDate,
                    BatteryAgeInMonths   = batteryAgeInMonths,
                }
            );
        }
    }
}
