/*
 * Models one alert read from a detection source: identifiers, timestamps, key and value maps, the
 * matched condition with its tests, the threats behind it, analysis details and process data.
 * GenerateType classifies an alert from a flag and its Threats, but it only returns the type; the
 * caller must assign Type, and Token then reads it. Token, Operator and Value show the first
 * condition test as display strings. AlertAnalysisDetails turns JSON-like detail text into plain
 * text for display.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;

namespace BelbeVia.Data
{
    /// <summary>
    /// GenerateType never returns Unknown or Multi; IsExecution and IsPresence compare threat Type
    /// strings against the names of execution and presence, so renaming those members changes which
    /// threats match.
    /// </summary>
    public enum AlertType
    {
        Unknown,
        Multi,
        presence,
        execution,
        IOC,
        XPL
    }

    public class Alert
    {
        private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #region Properties

        public string RawId { get; set; }
        public string AgentId { get; set; }
        public string ConditionId { get; set; }
        public string ThreatId { get; set; }
        public string Marker { get; set; }
        public string MatchHash { get; set; }
        public DateTime? EventAt { get; set; }
        public DateTime? MatchedAt { get; set; }
        public DateTime? ReportedAt { get; set; }
        public bool? Deleted { get; set; }
        /// <summary>
        /// Stays Unknown until a caller stores the result of GenerateType; Token only formats
        /// process and time when this is XPL.
        /// </summary>
        public AlertType Type { get; set; } = AlertType.Unknown;

        /// <summary>
        /// GetEventId looks up the "event_id" entry here.
        /// </summary>
        public Dictionary<string, string> Keys { get; set; }

        public Dictionary<string, string> Values { get; set; }

        public AlertCondition Condition { get; set; }

        /// <summary>
        /// GenerateType scans this list in order, and the first threat that counts as execution or
        /// presence decides the type.
        /// </summary>
        public List<AlertThreat> Threats { get; set; }

        public List<AlertAnalysisDetails> Analysis { get; set; }

        public DateTime? EarliestDetectionTime { get; set; }

        public long? ProcessId { get; set; }
        public long? ParentProcessId { get; set; }
        public string ProcessName { get; set; }

        public long? SummaryId { get; set; }

        public bool IsEventAvailable { get; set; } = false;
        #endregion

        #region Constructors
        public Alert() { }

        #endregion

        #region Methods
        /// <summary>
        /// A flag of exactly "EXD" (case-sensitive) gives XPL; any other flag, null included, gives
        /// IOC unless a threat matches. For each threat, execution is checked before presence:
        /// threats [A detected, B executed] give presence, because A comes first.
        /// </summary>
        public AlertType GenerateType(string flag)
        {
            var alertType = AlertType.Unknown;

            if (flag == "EXD")
            {
                alertType = AlertType.XPL;
            }
            else
            {
                alertType = AlertType.IOC;

                // With null or empty Threats the result stays IOC.
                if (Threats != null)
                {
                    foreach (var threat in Threats)
                    {
                        if (threat.IsExecution())
                        {
                            alertType = AlertType.execution;
                            break;
                        }
                        else if (threat.IsPresence())
                        {
                            alertType = AlertType.presence;
                            break;
                        }
                    }
                }
            }

            return alertType;
        }
        #endregion

        #region Tokens for DataGrid

        /// <summary>
        /// For XPL, " process a.exe at " plus ReportedAt is returned with a leading space; an empty
        /// ProcessName leaves "  at ..." and a null ReportedAt formats as nothing. Other types
        /// return the first condition test's Token, or "" when Condition or Tests is null or empty.
        /// </summary>
        public string Token
        {
            get
            {
                var token = "";

                switch(this.Type)
                {
                    case AlertType.XPL:
                        token = String.Format(" {0} at {1}", String.IsNullOrEmpty(ProcessName) ? "" : "process " + ProcessName, ReportedAt);
                        break;
                    default:
                        if (Condition != null && Condition.Tests != null)
                        {
                            // The break keeps only the first test; later tests never affect the
                            // display.
                            foreach (var test in Condition.Tests)
                            {
                                token = test.Token;
                                break;
                            }
                        }
                    break;
                }
                return token;
            }

        }


        /// <summary>
        /// Returns "" only when there is no test; a first test with a null Operator returns null.
        /// </summary>
        public string Operator
        {
            get
            {
                var op = "";

                if (Condition != null && Condition.Tests != null)
                {
                    foreach (var test in Condition.Tests)
                    {
                        op = test.Operator;
                        break;
                    }
                }
                return op;
            }

        }

        /// <summary>
        /// Same rule as Operator: the first test's Value, or "" when there are no tests.
        /// </summary>
        public string Value
        {
            get
            {
                var value = "";

                if (Condition != null && Condition.Tests != null)
                {
                    foreach (var test in Condition.Tests)
                    {
                        value = test.Value;
                        break;
                    }
                }
                return value;
            }

        }


        #endregion

        /// <summary>
        /// A null Keys gives string.Empty, but when Keys exists and lacks "event_id", TryGetValue
        /// writes null into eventId, so null is returned.
        /// </summary>
        public string GetEventId()
        {
            var eventId = string.Empty;
            if (Keys != null)
            {
                Keys.TryGetValue("event_id", out eventId);
            }
            return eventId;
        }

    }


    /// <summary>
    /// One clause of a condition; Alert's display properties read only the first one in a list.
    /// </summary>
    public class AlertTest
    {
        public string Operator { get; set; }
        public string Token { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }

        public AlertTest() { }

    }

    /// <summary>
    /// Its Threats list is separate from Alert.Threats, which is the list GenerateType reads.
    /// </summary>
    public class AlertCondition
    {
        public string Id { get; set; }
        public string Uuid { get; set; }
        public string HashVersion { get; set; }
        public List<AlertTest> Tests { get; set; }
        public bool? Enabled { get; set; }
        public string EventType { get; set; }
        public DateTime? TimeStamp { get; set; }
        public string UpdatedBy { get; set; }
        public List<AlertThreat> Threats { get; set; }

        public AlertCondition() { }
    }

    public class AlertThreat
    {
        public string Id { get; set; }
        public string UriName { get; set; }
        public string ExternalId { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Type { get; set; }
        public string SubType { get; set; }
        public string Signature { get; set; }
        public string RawSignature { get; set; }
        public string IntelVersion { get; set; }
        public string Meta { get; set; }
        public string InputType { get; set; }
        public DateTime? ActiveSince { get; set; }
        public DateTime? UpdateTime { get; set; }
        public string CreateText { get; set; }
        public string CreateActor { get; set; }
        public string PendingChanges { get; set; }
        public string Revision { get; set; }
        public string Category { get; set; }
        public string UpdateActor { get; set; }
        public string Description { get; set; }
        public string OriginText { get; set; }
        public string OriginActorId { get; set; }
        public bool Executed { get; set; }
        public bool Detected { get; set; }
        public string Origin { get; set; }

        /// <summary>
        /// True when Executed is set or Type equals "execution" exactly; "Execution" would not
        /// match.
        /// </summary>
        public bool IsExecution()
        {
            if (Executed || (!String.IsNullOrEmpty(Type) && Type == AlertType.execution.ToString()))
                return true;
            return false;
        }
        /// <summary>
        /// True when Detected is set or Type equals "presence" exactly; an execution threat can
        /// also be presence, but GenerateType tests IsExecution first.
        /// </summary>
        public bool IsPresence()
        {
            if (Detected || (!String.IsNullOrEmpty(Type) && Type == AlertType.presence.ToString()))
                return true;
            return false;
        }

        public AlertThreat()
        {
        }
    }

    public class AlertAnalysisDetails
    {
        public AlertAnalysisDetails() { }
        public string Type { get; set; }
        public DateTime? Time { get; set; }
        public string Details { get; set; }
        /// <summary>
        /// Removes braces, quotes and commas so the text reads as plain lines; "{\n" and "}\n" are
        /// removed before lone braces so their newlines go too. Trace: "{\n  \"a\": 1,\n}\n"
        /// becomes "  \"a\": 1,\n", then "  a: 1\n", then " a: 1\n". Each pair of spaces is
        /// replaced in one pass, so four spaces become two.
        /// </summary>
        public string DetailsDisplay
        {
            get
            {
                string detailsClean = Details.Replace("{\n", "").Replace("}\n", "").Replace("},\r\n", "")
                    .Replace("\"", "").Replace("{", "").Replace("}", "")
                    .Replace(",", "").Replace("  ", " ").Replace("\r", "");

                // Only a single leading newline is dropped; further ones stay.
                if (detailsClean.StartsWith("\n"))
                {
                    detailsClean = detailsClean.Remove(0, 1);
                }
                return detailsClean;
            }
        }
    }
}
