using System;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using log4net;

namespace BelbeVia.Data
{
    /// <summary>
    /// Compares the MD5 values held in the session database with the MD5 whitelist and stores the
    /// result in each table's whitelist flag. The whitelist's Uid is kept in SessionInformation, so
    /// a session knows whether its flags were set from the current whitelist.
    /// </summary>
    public class WhitelistingAnalysisEngine : IWhitelistingAnalysisEngine, INotifyPropertyChanging, INotifyPropertyChanged
    {
        #region Fields

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Each entry names a table, an MD5 column and the flag column that receives whether that MD5
        /// is in the whitelist.
        /// </summary>
        private static readonly string[][] md5Columns = new string[][]
        {
            new string[] { "Files", "MD5", "IsMD5InWhitelist" },
            new string[] { "FileStreams", "MD5", "IsMD5InWhitelist" },
            new string[] { "Drivers", "MD5", "IsMD5InWhitelist" },
            new string[] { "ProcessSections", "MD5", "IsMD5InWhitelist" },
            new string[] { "ProcessSections", "MemD5", "IsMemD5InWhitelist" },
            new string[] { "Services", "PathMD5", "PathIsMD5InWhitelist" },
            new string[] { "Services", "ServiceDLLMD5", "ServiceDLLIsMD5InWhitelist" },
            new string[] { "PersistenceItems", "FileMD5", "FileIsMD5InWhitelist" },
            new string[] { "PersistenceItems", "ServicePathMD5", "ServicePathIsMD5InWhitelist" },
            new string[] { "PersistenceItems", "ServiceDLLMD5", "ServiceDLLIsMD5InWhitelist" },
            new string[] { "Tasks", "MD5", "IsMD5InWhitelist" },
            new string[] { "TaskActions", "MD5", "IsMD5InWhitelist" },
            new string[] { "FileWriteAgentEvents", "MD5", "IsMD5InWhitelist" }
        };

        private IDatabaseInterface database;
        private IWhitelistingEngine whitelist;
        private bool isBusy;
        private ProgressData progressData;

        #endregion

        #region Properties

        /// <summary>
        /// The session database whose MD5 values are compared.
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
        /// The MD5 whitelist the values are matched against.
        /// </summary>
        public IWhitelistingEngine Whitelist
        {
            get { return whitelist; }
            set
            {
                if (value != whitelist)
                {
                    OnPropertyChanging("Whitelist");
                    whitelist = value;
                    OnPropertyChanged("Whitelist");
                }
            }
        }

        /// <summary>
        /// True once the whitelist is loaded and can match items.
        /// </summary>
        public bool IsWhitelistReady
        {
            get { return Whitelist != null && Whitelist.IsInitialized; }
        }

        /// <summary>
        /// True while an analysis is running.
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
            private set
            {
                if (value != isBusy)
                {
                    OnPropertyChanging("IsBusy");
                    isBusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }

        /// <summary>
        /// The progress of the running or last analysis.
        /// </summary>
        public ProgressData ProgressData
        {
            get { return progressData; }
            set
            {
                if (value != progressData)
                {
                    OnPropertyChanging("ProgressData");
                    progressData = value;
                    OnPropertyChanged("ProgressData");
                }
            }
        }

        #endregion

        #region Analysis

        /// <summary>
        /// Tells whether the session's whitelist flags were set from the current whitelist, by
        /// comparing the Uid stored in SessionInformation with the whitelist's Uid.
        /// </summary>
        public bool IsMD5WhitelistingUpToDate()
        {
            if (Database == null || !Database.IsOpen || !IsWhitelistReady)
            {
                return false;
            }

            object sessionUid = Database.ExecuteScalar("SELECT WhitelistUID FROM SessionInformation WHERE ID = 1;");
            string uid = sessionUid as string;
            return !string.IsNullOrEmpty(uid) && uid == Whitelist.WhitelistUid;
        }

        /// <summary>
        /// Runs the analysis in its own transaction; the whitelist management screens start it this
        /// way, while the analysis engine calls PerformMD5WhitelistAnalysis inside its transaction.
        /// </summary>
        public void PerformWhitelistAnalysis()
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Please open the database before attempting to Perform Whitelisting");
            }

            Database.BeginTransaction();
            try
            {
                PerformMD5WhitelistAnalysis();
                Database.CommitTransaction();
            }
            catch
            {
                Database.RollBackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Sets every whitelist flag of the session from the whitelist, then records the whitelist's
        /// Uid in SessionInformation and raises WhitelistUpdated.
        /// </summary>
        public void PerformMD5WhitelistAnalysis()
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Please open the database before attempting to Perform Whitelisting");
            }
            if (!IsWhitelistReady)
            {
                throw new ApplicationException("Please Initialize Whitelisting Engine before attempting to Perform Whitelisting");
            }

            IsBusy = true;
            StartProgress(md5Columns.Length);
            try
            {
                foreach (string[] column in md5Columns)
                {
                    UpdateProgress(string.Format("Comparing {0}.{1} against the MD5 whitelist", column[0], column[1]));
                    WhitelistColumn(column[0], column[1], column[2]);
                }

                Database.ExecuteNonQuery("UPDATE SessionInformation SET WhitelistUID = @uid WHERE ID = 1;",
                                         new QueryParameter("@uid", Whitelist.WhitelistUid));
                FinishProgress(null);
            }
            catch (Exception ex)
            {
                FinishProgress(ex);
                throw;
            }
            finally
            {
                IsBusy = false;
            }

            OnWhitelistUpdated();
        }

        /// <summary>
        /// Each distinct MD5 is matched once and all rows holding it are updated together.
        /// </summary>
        private void WhitelistColumn(string table, string md5Column, string flagColumn)
        {
            string update = string.Format("UPDATE {0} SET {1} = @inwhitelist WHERE {2} = @md5;", table, flagColumn, md5Column);
            foreach (DataRow row in Database.ExecuteQueryEnumerable(string.Format("SELECT DISTINCT {0} FROM {1} WHERE {0} IS NOT NULL AND {0} <> '';", md5Column, table)))
            {
                string md5 = row[0] as string;
                if (md5 == null)
                {
                    continue;
                }

                Database.ExecuteNonQuery(update, new QueryParameter("@inwhitelist", Whitelist.MatchItem(md5)), new QueryParameter("@md5", md5));
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised after the session's whitelist flags were set again, so views showing MD5 values
        /// can refresh.
        /// </summary>
        public event EventHandler WhitelistUpdated;

        protected virtual void OnWhitelistUpdated()
        {
            EventHandler handler = WhitelistUpdated;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Progress

        /// <summary>
        /// Reports the progress of an analysis.
        /// </summary>
        public event ProgressEventHandler Progress;

        protected virtual void OnProgress()
        {
            log.Debug(ProgressData);
            ProgressEventHandler handler = Progress;
            if (handler != null)
            {
                handler(this, new ProgressEventArgs(ProgressData));
            }
        }

        private void StartProgress(long total)
        {
            ProgressData = new ProgressData
            {
                Title = "Comparing MD5 Values Against MD5 Whitelist",
                Description = "Preparing the data for MD5 whitelist analysis",
                State = ProgressState.Running,
                StartTime = DateTime.Now,
                CompletedCount = 0,
                TotalCount = total
            };
            OnProgress();
        }

        private void UpdateProgress(string description)
        {
            ProgressData.Description = description;
            ProgressData.CompletedCount += 1;
            OnProgress();
        }

        private void FinishProgress(Exception ex)
        {
            ProgressData.CompletionTime = DateTime.Now;
            ProgressData.Exception = ex;
            if (ex != null)
            {
                ProgressData.State = ProgressState.Failed;
                ProgressData.Description = ex.Message;
                log.Error("MD5 whitelist analysis failed", ex);
            }
            else
            {
                ProgressData.State = ProgressState.Completed;
                ProgressData.CompletedCount = ProgressData.TotalCount;
                ProgressData.Description = "MD5 whitelist analysis completed";
            }
            OnProgress();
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

        protected virtual void OnPropertyChanged(string property)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion
    }
}
