/*
 * Describes one audit module's output: its generator, item count, audit file location, issues file
 * and issues, plus the parameters it was configured with.
 */
namespace BelbeVia.Data.AuditData
{
    public interface IModuleInformation
    {
        string Generator { get; set; }
        long AuditItemsCount { get; set; }
        string AuditFileLocation { get; set; }
        bool HasIssues { get; set; }
        string IssuesFileLocation { get; set; }
        AuditIssues Issues { get; set; }

        SessionAuditModuleParameters Configuration { get; set; }

    }
}
