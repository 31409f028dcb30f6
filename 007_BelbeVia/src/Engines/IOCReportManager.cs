using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Reflection;
using BelbeVia.Data;
using log4net;

namespace BelbeVia
{
    /// <summary>
    /// The IOC reports of the open session: runs the IOC finder over the session's audit through
    /// IOCFinderDelegator and keeps each finished report, with its hit summaries, in the session
    /// database (IOCReportsHistory, IOCHitSummaries), so the list comes back when the session is
    /// opened again.
    /// </summary>
    public class IOCReportManager : INotifyPropertyChanging, INotifyPropertyChanged, IProgressProvider
    {
        #region Fields

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The tables as the session upgrade creates them; a session made with the current schema
        /// gets them with its first report.
        /// </summary>
        private const string CreateReportsTable = "CREATE TABLE IF NOT EXISTS IOCReportsHistory ( [ID] INTEGER NOT NULL PRIMARY KEY, [Title] TEXT NULL, [IOCDirectory] TEXT NULL, [HTMLReportLocation] TEXT NULL, [DocReportLocation] TEXT NULL, [CreationDate] TIMESTAMP NULL, [IocCount] INT NULL);";
        private const string CreateHitSummariesTable = "CREATE TABLE IF NOT EXISTS IOCHitSummaries ( [ID] INTEGER NOT NULL PRIMARY KEY, [IOCLocation] TEXT NULL, [HitCount] INT NULL, [IOCReportId] INTEGER NULL, FOREIGN KEY(IOCReportId) REFERENCES IOCReportsHistory(ID) ON DELETE SET NULL );";

        private IDatabaseInterface database;
        private string auditLocation;
        private ObservableCollection<IOCFinderReport> reports = new ObservableCollection<IOCFinderReport>();

        #endregion

        #region Properties

        /// <summary>
        /// The session database; setting it reloads Reports.
        /// </summary>
        public IDatabaseInterface Database
        {
            get { return database; }
            set
            {
                if (value != database)
                {
                    OnPropertyChanging("Database");
                    database = value;
                    OnPropertyChanged("Database");
                }
            }
        }

        /// <summary>
        /// The folder of the session's audit, which the IOC finder searches.
        /// </summary>
        public string AuditLocation
        {
            get { return auditLocation; }
            set
            {
                if (value != auditLocation)
                {
                    OnPropertyChanging("AuditLocation");
                    auditLocation = value;
                    OnPropertyChanged("AuditLocation");
                }
            }
        }

        /// <summary>
        /// The reports of the session, oldest first.
        /// </summary>
        public ObservableCollection<IOCFinderReport> Reports
        {
            get { return reports; }
            set
            {
                if (value != reports)
                {
                    OnPropertyChanging("Reports");
                    reports = value;
                    OnPropertyChanged("Reports");
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the session's reports; empty without an open database.
        /// </summary>
        public void LoadReports()
        {
            var loaded = new ObservableCollection<IOCFinderReport>();
            if (Database != null && Database.IsOpen)
            {
                EnsureTables();
                foreach (DataRow row in Database.ExecuteQueryEnumerable("SELECT * FROM IOCReportsHistory ORDER BY ID;"))
                {
                    var report = new IOCFinderReport()
                    {
                        ID = Convert.ToInt64(row["ID"], CultureInfo.InvariantCulture),
                        Title = row["Title"] as string,
                        IocDirectoryLocation = row["IOCDirectory"] as string,
                        DocOutputLocation = row["DocReportLocation"] as string,
                        Created = row["CreationDate"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(row["CreationDate"], CultureInfo.InvariantCulture),
                        IocCount = row["IocCount"] == DBNull.Value ? (int?)null : Convert.ToInt32(row["IocCount"], CultureInfo.InvariantCulture),
                        HtmlOutputLocation = row["HTMLReportLocation"] as string
                    };

                    foreach (DataRow hit in Database.ExecuteQueryEnumerable("SELECT IOCLocation, HitCount FROM IOCHitSummaries WHERE IOCReportId = @id ORDER BY ID;",
                                                                            new QueryParameter("@id", report.ID)))
                    {
                        report.AddSummary(new IOCHitSummary()
                        {
                            IocPath = hit["IOCLocation"] as string,
                            Count = hit["HitCount"] == DBNull.Value ? 0 : Convert.ToInt32(hit["HitCount"], CultureInfo.InvariantCulture)
                        });
                    }
                    loaded.Add(report);
                }
            }
            Reports = loaded;
        }

        /// <summary>
        /// Stores a finished report in the session and adds it to Reports.
        /// </summary>
        public void AddReport(IOCFinderReport report)
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Please open the database before attempting to store an IOC Report");
            }

            EnsureTables();
            Database.ExecuteNonQuery("INSERT INTO IOCReportsHistory (Title, IOCDirectory, HTMLReportLocation, DocReportLocation, CreationDate, IocCount) VALUES (@title, @iocdirectory, @html, @doc, @created, @ioccount);",
                                     new QueryParameter("@title", report.Title),
                                     new QueryParameter("@iocdirectory", report.IocDirectoryLocation),
                                     new QueryParameter("@html", report.HtmlOutputLocation),
                                     new QueryParameter("@doc", report.DocOutputLocation),
                                     new QueryParameter("@created", report.Created),
                                     new QueryParameter("@ioccount", report.IocCount));
            report.ID = Convert.ToInt64(Database.ExecuteScalar("SELECT MAX(ID) FROM IOCReportsHistory;"), CultureInfo.InvariantCulture);

            if (report.HitSummaries != null)
            {
                foreach (IOCHitSummary summary in report.HitSummaries)
                {
                    Database.ExecuteNonQuery("INSERT INTO IOCHitSummaries (IOCLocation, HitCount, IOCReportId) VALUES (@ioc, @count, @report);",
                                             new QueryParameter("@ioc", summary.IocPath),
                                             new QueryParameter("@count", summary.Count),
                                             new QueryParameter("@report", report.ID));
                }
            }

            Reports.Add(report);
        }

        /// <summary>
        /// Runs the IOC finder with the given indicator files over the session's audit, writing the
        /// report under reportFolder, and keeps the report when it finished. Returns the report, or
        /// null when the run was cancelled; a failed run throws its error.
        /// </summary>
        public IOCFinderReport RunReport(List<string> iocLocations, string reportFolder, string title)
        {
            if (string.IsNullOrEmpty(AuditLocation))
            {
                throw new ApplicationException("The session has no audit to run an IOC Report on");
            }

            IOCFinderDelegator delegator = new IOCFinderDelegator() { AuditLocation = AuditLocation };
            delegator.Progress += Delegator_Progress;
            try
            {
                delegator.RunReportGeneration(iocLocations, AuditLocation, reportFolder, title);
            }
            finally
            {
                delegator.Progress -= Delegator_Progress;
            }

            if (delegator.Cancelled)
            {
                return null;
            }
            if (delegator.Report == null)
            {
                Exception error = delegator.ProgressData != null ? delegator.ProgressData.Exception : null;
                throw new ApplicationException("The IOC Report was not generated", error);
            }

            delegator.Report.Title = title;
            AddReport(delegator.Report);
            log.InfoFormat("IOC Report '{0}' added to the session", title);
            return delegator.Report;
        }

        private void EnsureTables()
        {
            Database.ExecuteNonQuery(CreateReportsTable);
            Database.ExecuteNonQuery(CreateHitSummariesTable);
        }

        #endregion

        #region Progress

        /// <summary>
        /// Passes on the IOC finder's progress while a report runs.
        /// </summary>
        public event ProgressEventHandler Progress;

        private void Delegator_Progress(object sender, ProgressEventArgs args)
        {
            ProgressEventHandler handler = Progress;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        #endregion

        #region INotifyPropertyChanging / INotifyPropertyChanged

        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanging(string property)
        {
            PropertyChangingEventHandler handler = PropertyChanging;
            if (handler != null)
            {
                handler(this, new PropertyChangingEventArgs(property));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A new database reloads the report list before listeners are told.
        /// </summary>
        protected virtual void OnPropertyChanged(string property)
        {
            switch (property)
            {
                case "Database":
                    LoadReports();
                    break;
            }

            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion
    }
}
