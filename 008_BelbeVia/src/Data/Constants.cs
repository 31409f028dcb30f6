using System.Collections.Generic;

namespace BelbeVia.Data
{
    /// <summary>
    /// The three tables must stay in step: every entry in KnownEventTypes is a key of
    /// AgentToTimelineEvents.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// The list of all known events for a timeline.
        /// </summary>
        public static string[] KnownEventTypes = { "fileWriteEvent", "regKeyEvent", "addressNotificationEvent", 
                                                       "ipv4NetworkEvent","ipv6NetworkEvent","imageLoadEvent", "dnsLookupEvent",
                                                       "processEvent","urlMonitorEvent","ExploitAlert/Generated","unknownEvent"};

        /// <summary>
        /// The list of all known events for a timeline and their mapping to the 
        /// corresponding timeline element name
        /// </summary>
        public static Dictionary<string, string> AgentToTimelineEvents = new Dictionary<string,string>
        {
                     { "fileWriteEvent", "FileWriteAgentEvent" },
                     { "regKeyEvent", "RegKeyAgentEvent" },
                     { "addressNotificationEvent", "AddressNotificationAgentEvent" },
                     { "ipv4NetworkEvent", "NetworkAgentEvent" },
                     { "ipv6NetworkEvent", "NetworkAgentEvent" },
                     { "imageLoadEvent", "ImageLoadAgentEvent" },
                     { "dnsLookupEvent", "DNSLookupAgentEvent" },
                     { "processEvent", "ProcessAgentEvent" },
                     { "urlMonitorEvent", "UrlMonitorAgentEvent" },
                     { "ExploitAlert/Generated", "ExploitAlert/Generated" },
                     { "unknownEvent", "OtherAgentEvent" }
        };

        /// <summary>
        /// The same data iun <see cref="AgentToTimelineEvents"/> but in reverse
        /// </summary>
        public static Dictionary<string, string> TimelineToAgentEvents = new Dictionary<string,string>
        {
                    { "FileWriteAgentEvent",        "fileWriteEvent" }, 
                    { "RegKeyAgentEvent",           "regKeyEvent" }, 
                    { "AddressNotificationAgentEvent","addressNotificationEvent" },
                    { "NetworkAgentEvent",           "NetworkEvent"},
                    { "ImageLoadAgentEvent", 	     "imageLoadEvent" },
                    { "DNSLookupAgentEvent", 	     "dnsLookupEvent" },
                    { "ProcessAgentEvent",		     "processEvent" },
                    { "UrlMonitorAgentEvent", 	     "urlMonitorEvent" },
                    { "ExploitAlert/Generated", 	 "ExploitAlert/Generated" },
                    { "OtherAgentEvent", 			 "unknownEvent" }
        };

        /// <summary>
        /// The string value Alert Source where value defined the alert source as
        /// Indicator of Compromise
        /// </summary>
        public const string AlertSource_IOC = "IOC";
        /// <summary>
        /// The string value Alert Source where value defined the alert source as
        /// Exploit Detection
        /// </summary>
        public const string AlertSource_ExD = "EXD";

        ///<summary>
        /// The event name for the Exploit Alert event
        /// </summary>
        public const string AgentEventType_ExploitAlert_Generated = "ExploitAlert/Generated";

        public const string ThreatType_Execution = "execution";

        /// <summary>
        /// These markers are text values, so a real field value with the same text cannot be told
        /// apart from them.
        /// </summary>
        public const string ValueForNullFilter = "<null>";
        public const string ValueForNotNullFilter = "<not null>";
    }
}
