/*
 * Declares a disposable loader that reports progress and property changes while it reads audit
 * files, issues files, audit information and alerts, using the database given through
 * DatabaseInterface.
 */
using System;
using System.ComponentModel;

namespace BelbeVia.Data.AuditData
{
    public interface IAuditDataLoader : INotifyPropertyChanging, INotifyPropertyChanged, IDisposable, IProgressProvider
    {
        IDatabaseInterface DatabaseInterface { get; set; }

        long LoadAuditFile(string file, string generator);
        AuditIssues LoadIssuesFile(string file, string generator);
        bool LoadAuditInformation(IAuditInformation auditInformation);
        bool LoadAuditAlerts(IAuditInformation auditInformation);
    }
}
