using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

using log4net;

namespace BelbeVia.Data
{
    /// <summary>
    /// Contract for the evidence database: opening, version checks and upgrade, query caching, raw
    /// data operations, transactions and score rows.
    /// </summary>
    public interface IDatabaseInterface
        : IDisposable
    {
        bool IsOpen { get; set; }

        string Location { get; set; }

        string CacheLocation { get; set; }

        bool IsDatabaseFile(string location);

        bool IsUpgradeRequired(string location);

        void Open(string location);

        void Open(string location, bool createNew);

        void Close();

        //Version value that contains the current version of the database
        System.Version Version { get; set; }

        bool IsExpectedVersion { get; set; }

        //Value that returns whether or not the database supports upgrades
        bool SupportsUpgrade { get; set; }

        //Implements all DB-specific code required to go from one version of the DB schema to the next
        //  This method should throw an exception if upgrading does not succeed
        bool Upgrade();

        /// <summary>
        /// Call after opening and before inserting rows through this interface.
        /// </summary>
        void InitializeInsertIDs();

        /// <summary>
        /// Query text, sort order and parameter values all feed the key, so the same query with a
        /// different sort or different values gets its own cache entry.
        /// </summary>
        string CreateCacheKey(string query, SortDescriptionCollection sort, QueryParameter[] queryparams);

        //Determine if a cached query which matches the given query exists
        string FindCachedQueryTable(string query, SortDescriptionCollection sort, params QueryParameter[] queryparams);

        //Method to find or create a cached query table that we can join on for complex results
        string FindOrCreateCachedQueryTable(string query, string baseQuery, SortDescriptionCollection sort, params QueryParameter[] queryparams);

        //data operations
        IDataReader ExecuteReader(string strQuery, params QueryParameter[] queryparams);
        DataSet ExecuteQuery(string query, params QueryParameter[] queryParams);
        DataRow ExecuteQueryFirstRowOnly(string query, params QueryParameter[] queryParams);
        IEnumerable<DataRow> ExecuteQueryEnumerable(string query, params QueryParameter[] queryParams);
        object ExecuteScalar(string strQuery, params QueryParameter[] queryparams);
        int ExecuteNonQuery(string strQuery, params QueryParameter[] queryparams);

        void UpdateAuditInformation(CollectionType collectionType, string audit, string image, string acquisitions,
                                    string applianceUri);

        IDbCommand CreateCommand();

        IDataParameter CreateParameter(string param);


        void RollBackTransaction();

        /// <summary>
        /// Transactions are not nested here: each BeginTransaction pairs with one CommitTransaction
        /// or RollBackTransaction.
        /// </summary>
        void BeginTransaction(bool preserveBloomFilter = false);

        void CommitTransaction();

        /// <summary>
        /// Every argument is optional and defaults to null, so callers pass only the columns they
        /// know; the returned long identifies the inserted row.
        /// </summary>
        long InsertMRIScore(long? score = new long ? (), long? procID = new long ? ());
        /// <summary>
        /// refineID and procID link a hit to a refinement row and a process row inserted earlier.
        /// </summary>
        long InsertMRIHit(string ruleID = null, string hittype = null, double? modifier = new double ? (), string desc = null, long? refineID = new long ? (), long? procID = new long ? ());
        long InsertMRIHitRefinement(string ruleID = null, string hittype = null, double? modifier = new double ? (), string comment = null, long? procID = new long ? ());
        /// <summary>
        /// Each numeric column has a display string beside it, so the stored number and the text
        /// shown can be set separately.
        /// </summary>
        long InsertMRISection(double? occurence = new double ? (), string occurencedisplay = null, long? count = new long ? (), string countdisplay = null, double? scoremodifier = new double ? (), string truststatus = null, long? sectionID = new long ? (), long? processID = new long ? ());
        long InsertMRISectionRefinement(string truststatus = null, long? procSectionID = new long ? (), long? procID = new long ? ());
        long InsertMRIHandle(string name = null, long? count = new long ? (), string countdisplay = null, string truststatus = null);

        /// <summary>
        /// Removes refinements along with scores; ClearMRIScores below is the narrower call.
        /// </summary>
        void ClearMRIScoresAndRefinements();

        void ClearMRIScores();

        void SetTimelineConfiguration(string serializedConfiguration);
    }
}
