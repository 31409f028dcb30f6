using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using log4net;
using BelbeVia.Data;
using BelbeVia.UI.ViewModel.Properties;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// The tags of the session: their names (index 0 is "no tag"), and the tag and comment of
    /// each item summary. A tag or comment set in this run is also kept as an override, so grids
    /// that still show cached rows show the new value.
    /// </summary>
    public class TagManager : INotifyPropertyChanging, INotifyPropertyChanged
    {
        #region Logging

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Singleton

        private static readonly TagManager manager = new TagManager();

        /// <summary>
        /// The application's tag manager.
        /// </summary>
        public static TagManager Manager
        {
            get { return manager; }
        }

        #endregion

        #region Private Data Members

        private IDatabaseInterface database;
        private List<string> tags;
        private readonly Dictionary<string, long?> tagOverrides = new Dictionary<string, long?>();
        private readonly Dictionary<string, string> commentOverrides = new Dictionary<string, string>();
        private readonly object overrideLock = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// Loads the tag names from the settings.
        /// </summary>
        public TagManager()
        {
            StringCollection saved = Settings.Default.TagNames;
            tags = saved != null ? saved.Cast<string>().ToList() : new List<string>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The session database; a new session drops the overrides of the last one.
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
                    lock (overrideLock)
                    {
                        tagOverrides.Clear();
                        commentOverrides.Clear();
                    }
                    OnPropertyChanged("Database");
                }
            }
        }

        /// <summary>
        /// The tag names by tag index.
        /// </summary>
        public List<string> Tags
        {
            get { return tags; }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when the tag names were saved.
        /// </summary>
        public event EventHandler TagsUpdated;

        /// <summary>
        /// Raised when the tag or comment of an item changed.
        /// </summary>
        public event EventHandler TagOverrideUpdated;

        #endregion

        #region Methods

        /// <summary>
        /// Saves the tag names.
        /// </summary>
        public void SaveTags()
        {
            StringCollection saved = new StringCollection();
            saved.AddRange(tags.ToArray());
            Settings.Default.TagNames = saved;
            Settings.Default.Save();
            EventHandler handler = TagsUpdated;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sets the tag and/or the comment (a null leaves it as it is) of the item summaries of an
        /// item: the summary with the given summary ID, or else every summary of the item (its
        /// ItemID) of that audit type.
        /// </summary>
        public void CreateOrUpdateTagRelation(long? itemID, AuditType auditType, long? tag, string comment, long? summaryID)
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Can not tag, database not yet opened.");
            }
            if (!itemID.HasValue && !summaryID.HasValue)
            {
                return;
            }

            List<long> summaryIDs = new List<long>();
            if (summaryID.HasValue)
            {
                summaryIDs.Add(summaryID.Value);
            }
            else
            {
                foreach (DataRow row in Database.ExecuteQueryEnumerable("SELECT ID FROM ItemSummaries WHERE ItemID = @itemID AND AuditType = @auditType;",
                    new QueryParameter("@itemID", itemID.Value), new QueryParameter("@auditType", auditType.ToString())))
                {
                    summaryIDs.Add(Convert.ToInt64(row["ID"]));
                }
            }

            foreach (long id in summaryIDs)
            {
                if (tag.HasValue)
                {
                    Database.ExecuteNonQuery("UPDATE ItemSummaries SET Tag = @tag WHERE ID = @id;", new QueryParameter("@tag", tag.Value), new QueryParameter("@id", id));
                }
                if (comment != null)
                {
                    Database.ExecuteNonQuery("UPDATE ItemSummaries SET Comment = @comment WHERE ID = @id;", new QueryParameter("@comment", comment), new QueryParameter("@id", id));
                }
                lock (overrideLock)
                {
                    if (tag.HasValue)
                    {
                        tagOverrides[CreateKey(id, auditType)] = tag;
                    }
                    if (comment != null)
                    {
                        commentOverrides[CreateKey(id, auditType)] = comment;
                    }
                }
            }

            // The tagged and commented items (the Tags grid) are selected by tag and comment, so
            // their cached rows are stale now.
            CachedVirtualizedGridViewModel.CacheManager.NotifyCacheInvalidated(this, AuditType.Tags);

            EventHandler handler = TagOverrideUpdated;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The Tag and Comment of an item (its ItemID, a row of its audit type's table, as
        /// CreateOrUpdateTagRelation takes it), from its first item summary; null when it has none.
        /// </summary>
        public DataRow GetTagAndComment(long itemID, AuditType auditType)
        {
            return Database.ExecuteQueryFirstRowOnly("SELECT Tag, Comment FROM ItemSummaries WHERE ItemID = @itemID AND AuditType = @auditType ORDER BY ID;",
                new QueryParameter("@itemID", itemID), new QueryParameter("@auditType", auditType.ToString()));
        }

        /// <summary>
        /// The tag set in this run for an item summary, or null.
        /// </summary>
        public long? GetOverridenTag(long? summaryID, AuditType auditType)
        {
            long? tag;
            lock (overrideLock)
            {
                return summaryID.HasValue && tagOverrides.TryGetValue(CreateKey(summaryID.Value, auditType), out tag) ? tag : null;
            }
        }

        /// <summary>
        /// Whether a comment was set in this run for an item summary.
        /// </summary>
        public bool HasOverridenComment(long? summaryID, AuditType auditType)
        {
            lock (overrideLock)
            {
                return summaryID.HasValue && commentOverrides.ContainsKey(CreateKey(summaryID.Value, auditType));
            }
        }

        /// <summary>
        /// The comment set in this run for an item summary, or null.
        /// </summary>
        public string GetOverridenComment(long? summaryID, AuditType auditType)
        {
            string comment;
            lock (overrideLock)
            {
                return summaryID.HasValue && commentOverrides.TryGetValue(CreateKey(summaryID.Value, auditType), out comment) ? comment : null;
            }
        }

        private static string CreateKey(long summaryID, AuditType auditType)
        {
            return string.Format("{0}_{1}", auditType, summaryID);
        }

        #endregion

        #region INotifyPropertyChanging / INotifyPropertyChanged Members

        /// <summary>
        /// Raised before a property changes.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Raised after a property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanging(string property)
        {
            PropertyChangingEventHandler handler = PropertyChanging;
            if (handler != null)
            {
                handler(this, new PropertyChangingEventArgs(property));
            }
        }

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
