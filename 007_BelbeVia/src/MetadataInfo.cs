/*
 * Metadata wrapping one alert as HitInfo, with a version, an appliance URL and an optional triage
 * number.
 */
namespace BelbeVia
{
    public class MetadataInfo
    {
        public string Version { get; set; }
        public string ApplianceUrl { get; set; }
        public int? TriageId { get; set; }

        public object AgentInfo { get; set; }
        public AlertInfo HitInfo { get; set; }
    }
}
