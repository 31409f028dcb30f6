using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.IO;
using ElleRia;
using ElleRia.Utils;
using BelbeVia.Data.SQLite;
using BelbeVia.Data.SQLite.Properties;
using BelbeVia.Core;
using BelbeVia.Data;
using BelbeVia;

namespace BelbeVia.Data.SQLite
{
    public partial class SQLiteDatabase : IDatabaseInterface, System.ComponentModel.INotifyPropertyChanging, System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        #region Sqlite3MergeStrat
        /// <summary>
        /// Contains a collection of operations that jointly represent a strategy for merging SQLite database tables. Serves as an indication of what
        /// circumstances are accounted for in a merge, and what questions should be asked to jointly determine a merge.
        /// </summary>
        public partial class sqlMergeStrat : IDisposable
        {
            public delegate long DSummaryInsertion(long id, ItemSummary _summary);

            private List<string> InsertionList = new List<string>();

            private List<string> ParamList = new List<string>();

            float targetFalsePostive = 0.00000001f;

            private DataSet data = new DataSet();

            /// <summary>Initializes a new instance of this .NET data type</summary>
            public sqlMergeStrat()
            {

            }

            public long InsertWithBloomFilter(long currentID, SQLiteCommand insertCommand, DSummaryInsertion insertSummaryCommand, ItemSummary _summary, out long SummaryID, SQLiteDatabase db)
            {
                string hash = "";
                long id_tmp = currentID;

                // Every 200 inserts the free space is rechecked; once hasLowMemory is set it is
                // never rechecked here, so every later row counts as a duplicate.
                if (InsertsTillMemoryDanger-- <= 0 && !(hasLowMemory))
                {
                    hasLowMemory = !(isSpaceAvail(20));
                    InsertsTillMemoryDanger = 200;
                }
                bool isDupe = false;

                // With low memory the hash test is skipped and the row is marked duplicate, so
                // hash stays empty and no new hash goes into the master list.
                isDupe = this.hasLowMemory || testExists(insertCommand.Parameters, out hash, db.MasterList);
                _summary.Hash = hash;

                insertCommand.Parameters["@id"].Value = id_tmp;
                // The merge rules are built once, on the first insert, from every inserted column
                // except ID, Constituents and ItemSummaryID, so all other columns must match for a
                // merge.
                if (this.MergeComparisons.Count == 0)
                {
                    foreach (string s in InsertionList)
                    {

                        if (!(String.Equals(s, "ID")) && !(String.Equals(s, "Constituents")) && !(String.Equals(s, "ItemSummaryID"))) MergeComparisons.Add(new EqualityMergeRule(s, false));
                    }

                    this.Init(null);
                }

                long localsummaryid;
                if (!(isDupe))
                {

                    _summary.IsDuplicate = false;

                    // The summary row is written first because its id must be bound to
                    // @itemsummaryid before the item row is executed.
                    localsummaryid = insertSummaryCommand(id_tmp, _summary);
                    insertCommand.Parameters["@itemsummaryid"].Value = localsummaryid;
                    insertCommand.ExecuteNonQuery();
                    // The hash is recorded only after the item row is written, so a failed insert
                    // leaves the master list unchanged.
                    db.MasterList.insert_item(hash);
                }
                else
                {
                    _summary.IsDuplicate = true;
                    localsummaryid = insertSummaryCommand(id_tmp, _summary);
                    insertCommand.Parameters["@itemsummaryid"].Value = localsummaryid;
                    insertCommand.ExecuteNonQuery();
                    // In low memory the hash is empty and is not added to the master list.
                    if (!(hasLowMemory))
                    {
                        db.MasterList.insert_item(hash);
                    }

                }

                SummaryID = localsummaryid;
                // Returns the id it was given, not a new one; the caller advances the id itself.
                return currentID;
            }

            /// <summary>
            /// Same body as InsertWithBloomFilter, including the summary delegate call, despite the
            /// name.
            /// </summary>
            public long InsertWithBloomFilterNoSummary(long currentID, SQLiteCommand insertCommand, DSummaryInsertion insertSummaryCommand, ItemSummary _summary, out long SummaryID, SQLiteDatabase db)
            {
                string hash = "";
                long id_tmp = currentID;

                // Recheck of free space every 200 inserts; see InsertWithBloomFilter.
                if (InsertsTillMemoryDanger-- <= 0 && !(hasLowMemory))
                {
                    hasLowMemory = !(isSpaceAvail(20));
                    InsertsTillMemoryDanger = 200;
                }
                bool isDupe = false;

                isDupe = this.hasLowMemory || testExists(insertCommand.Parameters, out hash, db.MasterList);
                _summary.Hash = hash;

                insertCommand.Parameters["@id"].Value = id_tmp;
                if (this.MergeComparisons.Count == 0)
                {
                    foreach (string s in InsertionList)
                    {

                        if (!(String.Equals(s, "ID")) && !(String.Equals(s, "Constituents")) && !(String.Equals(s, "ItemSummaryID"))) MergeComparisons.Add(new EqualityMergeRule(s, false));
                    }

                    this.Init(null);
                }

                long localsummaryid;
                if (!(isDupe))
                {

                    _summary.IsDuplicate = false;

                    localsummaryid = insertSummaryCommand(id_tmp, _summary);
                    insertCommand.Parameters["@itemsummaryid"].Value = localsummaryid;
                    insertCommand.ExecuteNonQuery();
                    db.MasterList.insert_item(hash);
                }
                else
                {
                    _summary.IsDuplicate = true;
                    localsummaryid = insertSummaryCommand(id_tmp, _summary);
                    insertCommand.Parameters["@itemsummaryid"].Value = localsummaryid;
                    insertCommand.ExecuteNonQuery();
                    if (!(hasLowMemory))
                    {
                        db.MasterList.insert_item(hash);
                    }

                }

                SummaryID = localsummaryid;
                return currentID;
            }

            /// <summary>To insert the item in the DB, a connection must be open already.</summary>
            /// <param name="currentID">the current record id</param>
            /// <param name="insertCommand"></param>
            /// <returns>returns the id of the last record inserted</returns>
            public long MergeNoSummary(long currentID, SQLiteCommand insertCommand)
            {
                Int64 summaryid = 0;
                string hash;
                // summaryid comes back as 0 for a record not seen before, 1 for a record seen
                // once, and another value for a record already merged.
                long retSummaryID = getSummaryID(insertCommand.Parameters, out summaryid, out hash);

                //we're either first, second, or many
                long localid = currentID;
                insertCommand.Parameters["@id"].Value = localid;
                // First occurrence: written with one constituent and its summary id set to 1, so
                // the next match takes the "second" branch.
                if (summaryid == 0)
                {
                    retSummaryID = 1;
                    insertCommand.Parameters["@constituents"].Value = 1;
                    insertCommand.ExecuteNonQuery();
                    //new Object!
                    //update the property object to match ours

                    setSummaryID(insertCommand.Parameters, retSummaryID);
                }
                else
                {
                    insertCommand.Parameters["@constituents"].Value = 0;

                    // On the second occurrence the first row is reset and written again with one
                    // constituent before the new row is added.
                    if (summaryid == 1)
                    {
                        //its a second - make the progenitor score, and increment it.
                        ResetProgenitor(insertCommand);
                        insertCommand.Parameters["@constituents"].Value = 1;
                        insertCommand.ExecuteNonQuery();
                        insertCommand.Parameters["@constituents"].Value = 0;
                    }

                    //increment the count on the property object to match.
                    increaseSummaryCount(insertCommand.Parameters);

                    //Insert the new object
                    localid = ++currentID;
                    insertCommand.Parameters["@id"].Value = localid;
                    insertCommand.ExecuteNonQuery();


                    //Update the parent
                    UpdateRow(insertCommand, summaryid, true);
                }

                // The caller must continue from the returned id, because a merge uses two ids.
                return currentID;
            }
        }
        #endregion

        #region Storage structs
        /// <summary>
        /// Contains database-independent storage equivalent to a SQL row that could be inserted into a summary table
        /// </summary>
        public class ItemSummary
        {
            /// <summary>
            /// What type of forensic item this row represents
            /// </summary>
            public AuditType AuditType { get; set; }
            /// <summary>
            /// Unique ID
            /// </summary>
            public String RowGUID { get; set; }
            /// <summary>
            /// First defined summary
            /// </summary>
            public object Summary1 { get; set; }
            /// <summary>
            /// Second defined summary
            /// </summary>
            public object Summary2 { get; set; }
            /// <summary>
            /// Third defined summary
            /// </summary>
            public object Summary3 { get; set; }
            /// <summary>
            /// Fourth defined summary
            /// </summary>
            public object Summary4 { get; set; }
            /// <summary>
            /// Fifth defined summary
            /// </summary>
            public object Summary5 { get; set; }
            /// <summary>
            /// Sixth defined summary
            /// </summary>
            public object Summary6 { get; set; }
            /// <summary>
            /// Seventh defined summary
            /// </summary>
            public object Summary7 { get; set; }
            /// <summary>
            /// Eighth defined summary
            /// </summary>
            public object Summary8 { get; set; }
            /// <summary>
            /// String of username which this data item corresponds to
            /// </summary>
            public string Username { get; set; }
            /// <summary>
            /// Numeric PID corresponding to the first process item
            /// </summary>
            public Nullable<long> PID1 { get; set; }
            /// <summary>
            /// Numeric PID corresponding to a second process
            /// </summary>
            public Nullable<long> PID2 { get; set; }
            /// <summary>
            /// File hash. Can be an MD5 hash or a PE_imphash. 
            /// </summary>
            public string Hash { get; set; }
            /// <summary>
            /// File path
            /// </summary>
            public string Path { get; set; }
            /// <summary>
            /// Whether there are duplicates
            /// </summary>
            public bool IsDuplicate { get; set; }
        }

        /// <summary>
        /// Contains database-independent storage equivalent to a SQL row that could be inserted into the Audit master table.
        /// </summary>
        public struct Variable
        {
            /// <summary>
            /// The variable's current value
            /// </summary>
            public string Value;
            /// <summary>
            /// The column name that should contain this value
            /// </summary>
            public string ColumnName;
        }
        #endregion


        /// <summary>
        /// Executes a SQLite query safely. Use this whenever possible instead of OleDBHelper.ExecuteQuery. Returns expandable list.
        /// The easy way to get a table.
        /// </summary>
        /// <param name="query"></param>
        /// <param name="queryParams"></param>
        /// <returns></returns>
        private IEnumerable<DataRow> ExecuteQueryLive(String query, QueryParameter[] queryParams)
        {
            // A null or empty query yields no rows rather than throwing.
            if (!String.IsNullOrEmpty(query))
            {
                // The DataSet is disposed only when enumeration ends or the enumerator is
                // disposed, so callers must finish or dispose the loop.
                using (DataSet results = ExecuteQuery(query, queryParams))
                {
                    if (results.Tables != null && results.Tables.Count > 0 && results.Tables[0].Rows != null && results.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow row in results.Tables[0].Rows)
                        {
                            yield return row;
                        }
                    }
                }
            }

            yield break;
        }
    }
}
