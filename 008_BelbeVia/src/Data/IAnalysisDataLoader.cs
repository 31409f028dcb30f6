/*
 * Contract for loading audit result files, audit result information and single generator items
 * into Database. Progress is reported through the Progress event and ProgressData, with property
 * change notifications and IDisposable for cleanup.
 */
using System;
using System.ComponentModel;

using log4net;
using ElleRia.Utils;


namespace BelbeVia.Data
{
    public interface IAnalysisDataLoader : INotifyPropertyChanged, INotifyPropertyChanging, IDisposable
    {
        event EventHandler Progress;
        IDatabaseInterface Database { get; set; }
        IAuditResultsInformation AuditResultInfo { get; set; }
        bool LoadIntoDatabase(string file, ProgressData progress);
        void LoadAuditResultInformationIntoDatabase(IAuditResultsInformation auditResultInfo, ProgressData progress);
        bool LoadItemIntoDatabase(object item, string generator, int count, ProgressData progress);
    }
}
