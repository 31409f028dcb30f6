/*
 * A manifest lists audit modules, maps string keys to per-file audit info, and collects issues,
 * each with an integer level and a message.
 */
using System.Collections.Generic;
namespace BelbeVia
{
    public class ManifestInfo
    {
        public List<string> AuditModules { get; set; }
        public Dictionary<string, AuditFileInfo> AuditFilesInfo { get; set; }
        public List<AuditIssueInfo> Issues { get; set; }
    }
    public class AuditIssueInfo
    {
        public int Level { get; set; }
        public string Message { get; set; }
    }
}
