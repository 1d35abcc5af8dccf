/*
 * Holds one telemetry event as a name, an arbitrary data object and a user SID. The two shorter
 * constructors set the SID to an empty string rather than null. The parameterless one also sets
 * the name to an empty string and leaves the data null.
 */
using Newtonsoft.Json.Linq;
using System.Diagnostics.CodeAnalysis;

namespace Evritra.Modern.MetircsLibWrapper
{
    [ExcludeFromCodeCoverage]
    public sealed class UserEventObject
    {
        public UserEventObject()
        {
            EventName = "";
            EData = null;
            UserSid = "";
        }
        public UserEventObject(string eventName, object eData)
        {
            EventName = eventName;
            EData = eData;
            UserSid = "";
        }

        public UserEventObject(string eventName, object eData, string userSid)
        {
            EventName = eventName;
            EData = eData;
            UserSid = userSid;
        }
        
        public string EventName { get; set; }
        
        public object EData { get; set; }
        
        public string UserSid { get; set; }
    }
}
