/*
 * Holds one alert record as settable properties with no logic: identifiers linking it to an agent,
 * condition and threat, nullable times, keyed string values, and the nested condition, threats and
 * analysis details it refers to.
 */
using System;
using System.Collections.Generic;

namespace BelbeVia
{
    public class AlertInfo
    {
        public string Id { get; set; }

        public string AgentId { get; set; }

        public string ConditionId { get; set; }

        public string ThreatId { get; set; }

        public string Marker { get; set; }

        public string MatchHash { get; set; }

        /// <summary>
        /// These timestamps are nullable, so an unset time reads as null rather than
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? EventAt { get; set; }

        public DateTime? MatchedAt { get; set; }

        public DateTime? ReportedAt { get; set; }

        public bool Deleted { get; set; }

        public string Source { get; set; }

        public Dictionary<string, string> Keys { get; set; }

        public Dictionary<string, string> Values { get; set; }

        public AlertConditionInfo Condition { get; set; }

        public List<AlertThreatInfo> Threats { get; set; }

        public List<AnalysisDetails> AnalysisDetails { get; set; }

        public DateTime? EarliestDetectionTime { get; set; }

        public long? ProcessId { get; set; }

        public long? ParentProcessId { get; set; }

        public string ProcessName { get; set; }
    }
}
