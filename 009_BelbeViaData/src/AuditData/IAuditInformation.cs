/*
 * Declares the audit session contract: the session's locations, modules, issues and alert lists,
 * and the two ways of filling them, from an audit result directory or from a session database.
 */
using System.Collections.Generic;
using BelbeVia.Data;

namespace BelbeVia.Data.AuditData
{
    public interface IAuditInformation
    {
        CollectionType CollectionType { get; set; }
        string AuditLocation { get; set; }
        string MemoryImageLocation { get; set; }
        string AcquisitionsLocation { get; set; }
        SessionAuditModules AuditModules { get; set; }
        /// <summary>
        /// Read-only here; the shown implementation derives it from Issues whenever Issues is
        /// assigned.
        /// </summary>
        bool HasIssues { get; }
        BelbeVia.AuditIssues Issues { get; set; }
        List<Alert> IocAlerts { get; set; }
        List<Alert> ExdAlerts { get; set; }
        string ApplianceUri { get; set; }

        void UpdateFromAuditResultLocation(string locationPath);
        void UpdateFromAuditResultLocation(string locationPath, string memlocation, string acqlocation, string sessionLocation, SourceAuditHandlingMethod auditHandling);
        void UpdateFromDatabase(IDatabaseInterface database);
    }
}
