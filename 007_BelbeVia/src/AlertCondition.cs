/*
 * Plain property bags describing an alert condition. A condition carries its list of tests, each
 * an operator, token, type and value, plus the threats tied to it.
 */
using System;
using System.Collections.Generic;
namespace BelbeVia
{
    public class AlertTestInfo
    {
        public string Operator { get; set; }
        public string Token { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
    }
    public class AlertConditionInfo
    {
        public string Id { get; set; }
        public string Uuid { get; set; }
        public string HashVersion { get; set; }
        /// <summary>
        /// Tests is never created here, so it stays null until a caller assigns a list.
        /// </summary>
        public List<AlertTestInfo> Tests { get; set; }
        public bool Enabled { get; set; }
        public string EventType { get; set; }
        public DateTime TimeStamp { get; set; }
        public string UpdatedBy { get; set; }
        public List<AlertThreatInfo> Threats { get; set; }
    }
}
