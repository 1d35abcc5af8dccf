/*
 * Builds the event objects that EventLogger queues and sends. Each factory method pairs an event
 * name from Constants.EventNames with an anonymous object holding that event's fields, and wraps
 * both in a UserEventObject. The no-driver event first fills its device fields through
 * EMDriverEvent.GetDeviceInfo. The anonymous object is stored as EData and passed on unchanged, so
 * its property names, not the Constants strings, decide the field names. The names used match
 * ItemVariableNames and PageVariableNames only because they are written the same way.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Evritra.Modern.MetircsLibWrapper
{
    public class EventFactory
    {
        public static class Constants
        {
            public static class EventNames
            {
                public const string ItemView = "ItemView";
                public const string ItemClick = "ItemClick";
                public const string PageView = "PageView";
                public const string NoEMDirver = "NoEMDirver";
            }

            public static class ItemVariableNames
            {
                public const string ItemName = "ItemName";
                public const string ItemParent = "ItemParent";
                public const string ItemValue = "ItemValue";
                public const string AppSessionID = "AppSessionID";

            }

            public static class PageVariableNames
            {
                public const string PageName = "PageName";
                public const string PageContext = "PageContext";
                public const string PageDuration = "PageDuration";
                public const string AppSessionID = "AppSessionID";
            }

        }

        /// <summary>
        /// itemValue and itemParent are both strings, so swapping them at a call site compiles but
        /// puts each value under the other field.
        /// </summary>
        public static UserEventObject CreateItemClickEvent(string itemName, string itemValue, string itemParent, string appSessionID)
        {
            return new UserEventObject(Constants.EventNames.ItemClick, new
            {
                ItemName = itemName,
                ItemParent = itemParent,
                ItemValue = itemValue,
                AppSessionID = appSessionID

            });
        }

        public static UserEventObject CreatePageViewEvent(string pageName, string pageContext, string pageDuration, string appSessionID)
        {
            return new UserEventObject(Constants.EventNames.PageView, new
            {
                PageName = pageName,
                PageContext = pageContext,
                PageDuration = pageDuration,
                AppSessionID = appSessionID

            });
        }

        /// <summary>
        /// Unlike the click and page events, the view event carries only two fields and has no
        /// AppSessionID.
        /// </summary>
        public static UserEventObject CreateItemViewEvent(string itemName, string itemParent)
        {
            return new UserEventObject(Constants.EventNames.ItemView, new
            {
                ItemName = itemName,
                ItemParent = itemParent,
            });
        }

        public static UserEventObject CreateNoEmDriverEvent(string strVantageVersion)
        {
            // Start from empty strings because GetDeviceInfo logs and swallows its own exceptions.
            // Any field it has not reached when an exception is thrown keeps this empty value in
            // the event.
            String family = "";
            String mt = "";
            String biosVersion = "";
            String osVersion = "";
            String Geo = "";
            String language = "";

            EMDriverEvent.GetDeviceInfo(ref family, ref mt, ref biosVersion, ref osVersion, ref Geo, ref language);

            return new UserEventObject(Constants.EventNames.NoEMDirver, new
            {
                Family = family,
                VantageVersion = strVantageVersion,
                OSversion = osVersion,
                Geography = Geo,
                Language = language,
                MachineType = mt,
                BIOSversion = biosVersion
            });
        }
    }


    [ExcludeFromCodeCoverage]
    public sealed class UserEventObject
    {
        /// <summary>
        /// An object built this way has an empty EventName, so EventLogger.Log rejects it until a
        /// name is set.
        /// </summary>
        public UserEventObject()
        {
            EventName = "";
            EData = null;
            UserSid = "";
        }

        /// <summary>
        /// UserSid defaults to an empty string; only the three-argument constructor sets it.
        /// </summary>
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
        public Object EData { get; set; }
        public string UserSid { get; set; }
    }

}
