#region using

using System;
using System.ComponentModel;

using BelbeVia.Data.SQLite;

#endregion

namespace BelbeVia.Data.AuditData
{
    /// <summary>
    /// Base of the audit data loaders: holds the session database the loader writes into, the
    /// cancellation flag and the progress and property-change events of IAuditDataLoader. The
    /// load methods are left to the concrete loader.
    /// </summary>
    public abstract class AuditDataLoaderBase : IAuditDataLoader
    {
        #region Properties

        private IDatabaseInterface databaseInterface;
        /// <summary>
        /// The session database the loader writes into; set by the caller before any Load method.
        /// </summary>
        public IDatabaseInterface DatabaseInterface
        {
            get { return this.databaseInterface; }
            set
            {
                if (value != this.databaseInterface)
                {
                    OnPropertyChanging("DatabaseInterface");
                    OnPropertyChanging("Database");
                    this.databaseInterface = value;
                    OnPropertyChanged("DatabaseInterface");
                    OnPropertyChanged("Database");
                }
            }
        }

        /// <summary>
        /// The session database as the SQLite implementation, for the insert methods that are not
        /// part of IDatabaseInterface. Null when no database, or another implementation, is set.
        /// </summary>
        public SQLiteDatabase Database
        {
            get { return this.databaseInterface as SQLiteDatabase; }
        }

        private bool cancelled;
        /// <summary>
        /// Set to stop a running load; the load methods check it between items.
        /// </summary>
        public bool Cancelled
        {
            get { return this.cancelled; }
            set
            {
                if (value != this.cancelled)
                {
                    OnPropertyChanging("Cancelled");
                    this.cancelled = value;
                    OnPropertyChanged("Cancelled");
                }
            }
        }

        #endregion

        #region Load Methods

        /// <summary>
        /// Loads the items of one audit file written by the given generator.
        /// </summary>
        public abstract long LoadAuditFile(string file, string generator);

        /// <summary>
        /// Loads the issues file of the given generator.
        /// </summary>
        public abstract AuditIssues LoadIssuesFile(string file, string generator);

        /// <summary>
        /// Stores the session information and the audit modules.
        /// </summary>
        public abstract bool LoadAuditInformation(IAuditInformation auditInformation);

        /// <summary>
        /// Stores the IOC and EXD alerts of the audit.
        /// </summary>
        public abstract bool LoadAuditAlerts(IAuditInformation auditInformation);

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases the reference to the session database; the database itself belongs to the
        /// caller and stays open. A loader with its own resources implements IDisposable again.
        /// </summary>
        void IDisposable.Dispose()
        {
            DatabaseInterface = null;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised with the loader's progress.
        /// </summary>
        public event ProgressEventHandler Progress;

        /// <summary>
        /// Raised before a property value changes.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Raised after a property value changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanging for the named property.
        /// </summary>
        protected virtual void OnPropertyChanging(string property)
        {
            var handler = PropertyChanging;
            if (handler != null)
            {
                handler(this, new PropertyChangingEventArgs(property));
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the named property.
        /// </summary>
        protected virtual void OnPropertyChanged(string property)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion
    }
}
