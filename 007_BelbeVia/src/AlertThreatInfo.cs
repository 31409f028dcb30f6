/*
 * Describes one threat as plain settable properties: identity and naming strings, signature text,
 * revision and origin details, two nullable timestamps and two flags. It has no behaviour of its
 * own; AlertConditionInfo and AlertInfo each hold lists of it.
 */
using System;
namespace BelbeVia
{
    public class AlertThreatInfo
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
        /// <summary>
        /// ActiveSince and UpdateTime are nullable, so absent times stay null instead of taking a
        /// default date.
        /// </summary>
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
        /// <summary>
        /// Executed and Detected read false when never set.
        /// </summary>
        public bool Executed { get; set; }
        public bool Detected { get; set; }
        public string Origin { get; set; }
    }
}
