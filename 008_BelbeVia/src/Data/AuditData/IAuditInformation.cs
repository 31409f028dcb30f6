/*
 * Describes one collection of audit data: its collection type, where the memory image, audit and
 * acquisitions are stored, the modules run, their issues, two separate alert lists and an
 * appliance URI.
 */
using System.Collections.Generic;

namespace BelbeVia.Data.AuditData
{
    public interface IAuditInformation
    {
        CollectionType CollectionType { get; set; }

        string MemoryImageLocation { get; set; }
        string AuditLocation { get; set; }
        string AcquisitionsLocation { get; set; }

        SessionAuditModules AuditModules { get; set; }

        AuditIssues Issues { get; set; }

        List<Alert> IocAlerts { get; set; }
        List<Alert> ExdAlerts { get; set; }

        string ApplianceUri { get; set; }
    }
}
