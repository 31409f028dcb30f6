/*
 * Groups incoming rows in SQLite so that records agreeing on a set of merge columns share one
 * summary or master item id, and one row per group carries Constituents = 1 while the other
 * members carry 0. EqualityMergeRule names a merge column and its parameter. sqlMergeStrat builds
 * INSERT, SELECT and UPDATE texts from those rules and from the column list given to
 * MakeInsertCommandText, and its Merge methods drive the insert command. Duplicates are found
 * through Quicklookup, an in-memory map from an MD5 key of the merge values to a summary id and
 * member count, or through db.MasterList confirmed by a table query. A periodic MemoryFailPoint
 * probe can switch an instance into a low-memory mode that stops adding keys and asks the table
 * instead. MakeInsertCommandText must run before the merge methods, since they read the lists it
 * fills, and Init must run before any key is built.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Runtime;
using System.Security.Cryptography;

using BelbeVia.Data;

namespace BelbeVia.Data.SQLite
{
    public partial class SQLiteDatabase : IDatabaseInterface
    {
        public struct EqualityMergeRule
        {
            public SQLiteDatabase.Variable sourceVariable;
            SQLiteDatabase.Variable targetVariable; // if variable doesnt specify, default to sourcevariable
            /// <summary>
            /// Only testExists reads this flag; there each value is lower-cased before hashing, so
            /// "ABC" and "abc" give one key, while the Quicklookup paths hash values as given.
            /// </summary>
            bool caseInsensitive;
            public EqualityMergeRule(string _Column, bool _caseInsensitive=false)
            {
                this.caseInsensitive = _caseInsensitive;
                this.sourceVariable = new Variable();
                this.sourceVariable.Value = "@" + _Column.ToLower();
                this.sourceVariable.ColumnName = _Column;
                // The target starts equal to the source, so TargetVariable yields the same column
                // unless targetVariable is changed later.
                targetVariable = this.sourceVariable;
            }
            public bool CaseInsensitive
            {
                get
                {
                    return this.caseInsensitive;
                }
            }
            public Variable TargetVariable
            {
                get
                {
                    // Falls back to the source variable whenever the target carries no Value.
                    if (targetVariable.Value == null)
                    {
                        return sourceVariable;
                    }
                    else
                    {
                        return targetVariable;
                    }
                }
            }
        }
        public partial class sqlMergeStrat : IDisposable
        {
            private bool disposed = false;
            /// <summary>
            /// TargetTable is spliced unquoted into every SQL text built below, and
            /// MergeComparisons supplies both the WHERE clauses and the hash keys; an empty list is
            /// filled in by the Merge methods from the inserted columns on first use.
            /// </summary>
            public string TargetTable;
            public List<EqualityMergeRule> MergeComparisons;
            /// <summary>
            /// Both commands are created lazily on the insert command's connection;
            /// resetItemCommand gets fresh text on every call, while updateItemCommand keeps the
            /// text built on its first call.
            /// </summary>
            SQLiteCommand resetItemCommand;
            SQLiteCommand updateItemCommand;

            /// <summary>
            /// Set by Init to the number of rules.
            /// </summary>
            public long NumKeys;
            /// <summary>
            /// Reused buffer for the concatenated merge values; Init creates it, so it must have
            /// run before any lookup method builds a key.
            /// </summary>
            StringBuilder currentKey;
            /// <summary>
            /// Maps the uppercase MD5 hex of a key to (summary id, member count); Init replaces it
            /// with an empty map, so re-running Init forgets every group seen so far.
            /// </summary>
            Dictionary<string, Tuple<long,long>> Quicklookup;

            /// <summary>
            /// Countdown between MemoryFailPoint probes; it starts at zero, so Merge first probes
            /// on its second call and MergeWithBloomFilter on its first.
            /// </summary>
            long InsertsTillMemoryDanger;
            /// <summary>
            /// Once set, nothing in these methods clears it: from then on no new keys go into
            /// Quicklookup or MasterList, and unknown values are looked up in the table.
            /// </summary>
            bool hasLowMemory;


            public void Dispose()
            {
                Dispose(true);
                System.GC.SuppressFinalize(this);
            }
            protected virtual void Dispose(bool disposing)
            {
                // Repeated calls return early; the only effect is recording that disposal
                // happened.
                if (disposed)
                    return;
                
                disposed = true;
            }
            ~sqlMergeStrat()
            {
                 Dispose(false);
            }
            /// <summary>
            /// Adds one unvalued parameter per ParamList entry, so a command built from the
            /// inserted columns can later receive values copied by name from the insert command.
            /// </summary>
            public void addParams(SQLiteCommand command) 
            {
                foreach (var iterator in ParamList)
                {
                    command.Parameters.Add(new SQLiteParameter("@" + iterator)); 
                }

            }
            public static string convertColToParam(string col)
            {
                return "@" + col.ToLower();
            }
            public string MakeInsertCommandText(string CommaDelimitedColumnNames)
            {
                string InsertColumns = CommaDelimitedColumnNames;
                // All whitespace is removed, including any inside a name, before splitting on
                // commas.
                InsertColumns = Regex.Replace(InsertColumns, @"\r|\n|\s|\t", "");
                // InsertionList keeps the given casing; UpdateRow uses it for column names and
                // Merge and MergeWithBloomFilter compare against it case-sensitively.
                InsertionList = InsertColumns.Trim().Split(',').ToList();
                string cmdTxtInsert = @"Insert INTO " + TargetTable + "(" + string.Join(@", ", InsertionList) + @")";

                // ParamList is lower-cased to match EqualityMergeRule and convertColToParam, and
                // is what addParams and MergeWithMasterID iterate.
                ParamList= InsertColumns.ToLower().Trim().Split(',').ToList();
                // The SELECT form lets ModifyInsertSQLstring append a WHERE clause after dropping
                // the final semicolon.
                cmdTxtInsert += @" SELECT @" + string.Join(@", @", ParamList) + ";";
                return cmdTxtInsert;
            }
            /// <summary>
            /// Builds a one-row query whose aggregate column TotalCountFromMaster counts stored
            /// rows matching the current non-null merge values, with the other columns taken from a
            /// matching row. Because of the aggregate, SQLite returns a row even when nothing
            /// matches, with a count of 0, which is why the Merge methods test the count and not
            /// only the presence of a row.
            /// </summary>
            public string MakeGetSummaryIDCommandText(SQLiteCommand cmd)
            {
                SQLiteParameterCollection paramaters = cmd.Parameters;
                string cmdTxtSelect = @"SELECT *, Count(*) as TotalCountFromMaster FROM " + TargetTable + @" tt ";
                int counter = 0;
                foreach (var rule in MergeComparisons)
                {
                    
                    // Rules whose value is null are left out, since "= NULL" never matches in SQL;
                    // if every value is null no WHERE is added and the whole table is counted.
                    if (paramaters[rule.sourceVariable.Value.ToString()].Value != null)
                    {
                        Variable variable=rule.sourceVariable;
                        if (counter == 0)
                        {
                            cmdTxtSelect += " WHERE ";
                        }
                        else
                        {
                            cmdTxtSelect += " AND ";
                        }
                        counter++;
                        // The value enters as its placeholder, e.g. " tt.Name = @name"; callers
                        // bind it from the insert command's parameters when they run the query.
                        cmdTxtSelect += @" tt." + variable.ColumnName + @" = " + rule.sourceVariable.Value.ToString();
                    }
                }
                cmdTxtSelect += " Limit 1;";
                return cmdTxtSelect;
            }

            /// <summary>
            /// Same filter as MakeGetSummaryIDCommandText, but the query returns only the count.
            /// </summary>
            public string MakeGetCountCommandText(SQLiteCommand cmd)
            {
                SQLiteParameterCollection paramaters = cmd.Parameters;
                string cmdTxtSelect = @"SELECT Count(*) FROM " + TargetTable + @" tt ";
                int counter = 0;
                foreach (var rule in MergeComparisons)
                {
                    
                    if (paramaters[rule.sourceVariable.Value.ToString()].Value != null)
                    {
                        Variable variable = rule.sourceVariable;
                        if (counter == 0)
                        {
                            cmdTxtSelect += " WHERE ";
                        }
                        else
                        {
                            cmdTxtSelect += " AND ";
                        }
                        counter++;
                        cmdTxtSelect += @" tt." + variable.ColumnName + @" = " + rule.sourceVariable.Value.ToString();
                    }
                }
                cmdTxtSelect += " Limit 1;";
                return cmdTxtSelect;
            }

            public string existSQLstring()
            {
                string cmdTxtSelect = @"Select * from " + TargetTable + @"WHERE NOT EXISTS (SELECT * FROM " + TargetTable + @" tt";
                cmdTxtSelect = "Select EXISTS (SELECT * FROM " + TargetTable + @" tt";
                cmdTxtSelect = "Select * FROM " + TargetTable + @" tt";
                int counter = 0;
                foreach (var rule in MergeComparisons)
                {
                    Variable variable=rule.sourceVariable;
                    if (counter == 0)
                    {
                        cmdTxtSelect += " WHERE ";
                    }
                    else
                    {
                        cmdTxtSelect += " AND ";
                    }
                    counter++;
                    cmdTxtSelect += @" tt." + variable.ColumnName + @" = " + variable.Value;
                }
                cmdTxtSelect += " LIMIT 1 ;";


                return cmdTxtSelect;
            }
            /// <summary>
            /// An UPDATE takes no alias here, so columns are unqualified; every rule is used
            /// whatever its value.
            /// </summary>
            private string ResetFirstExistingDataBasedOnCurrentRules()
            {
                string updateTxt = "UPDATE "+TargetTable+" SET Constituents=0 ";
                int counter = 0;
                foreach (var rule in MergeComparisons)
                {
                    Variable variable = rule.sourceVariable;
                    if (counter == 0)
                    {
                        updateTxt += " WHERE ";
                    }
                    else
                    {
                        updateTxt += " AND ";
                    }
                    counter++;
                    updateTxt += variable.ColumnName + @" = " + variable.Value;
                }
                updateTxt += ";";
                return updateTxt;
            }
            /// <summary>
            /// Like the method above, but a rule only joins the WHERE when a parameter named "@"
            /// plus its column is present with a non-null value, so null columns never become "=
            /// NULL" tests.
            /// </summary>
            private string ResetFirstExistingDataBasedOnCurrentRulesandvalues(SQLiteParameterCollection paramaters)
            {
                string updateTxt = "UPDATE " + TargetTable + " SET Constituents=0 ";
                int counter = 0;
                foreach (var rule in MergeComparisons)
                {
                    Variable variable = rule.sourceVariable;
                    if (paramaters.Contains("@" + variable.ColumnName.ToString()) && paramaters["@" + variable.ColumnName.ToString()].Value != null)
                    {
                        if (counter == 0)
                        {
                            updateTxt += " WHERE ";
                        }
                        else
                        {
                            updateTxt += " AND ";
                        }
                        counter++;
                        updateTxt += variable.ColumnName + @" = " + variable.Value;
                    }
                }
                updateTxt += ";";
                return updateTxt;
            }
            /// <summary>
            /// Sets Constituents to 0 on every stored row matching the insert command's non-null
            /// merge values. The Merge methods call it when a group's second member arrives, so the
            /// first row stops being the group's counting row before a fresh Constituents = 1 row
            /// is written.
            /// </summary>
            public void ResetProgenitor(SQLiteCommand InsertCommand)
            {
                if (this.resetItemCommand == null)
                {
                    this.resetItemCommand = InsertCommand.Connection.CreateCommand();
                }
                // Rebuilt on every call because which merge values are null can change from row to
                // row.
                this.resetItemCommand.CommandText = ResetFirstExistingDataBasedOnCurrentRulesandvalues(InsertCommand.Parameters);
                // Cleared and re-added per call so only the current rules' names are bound; each
                // slot then takes the insert command's parameter, carrying its current value.
                this.resetItemCommand.Parameters.Clear();
                foreach (var rule in MergeComparisons)
                {
                    this.resetItemCommand.Parameters.Add(new SQLiteParameter(rule.sourceVariable.Value));
                    this.resetItemCommand.Parameters[rule.sourceVariable.Value] = 
                        InsertCommand.Parameters[rule.sourceVariable.Value];
                }
                this.resetItemCommand.ExecuteNonQuery();
            }
            public bool UpdateRow(SQLiteCommand InsertCommand, long existingcount, bool excludeNulls = true)
            {
                // updateItemCommand is shared with the other overload, so whichever UpdateRow runs
                // first on an instance fixes the SQL text for both.
                if (this.updateItemCommand == null)
                {
                    this.updateItemCommand = InsertCommand.Connection.CreateCommand();
                    string updateTxt = "UPDATE " + TargetTable + " SET ";
                    int thecounter = 0;
                    foreach (var item in InsertionList)
                    {
                        thecounter++;
                        if (convertColToParam(item) != "@id")
                        {
                            updateTxt += item;
                            updateTxt += " = IFNULL(";
                            updateTxt += convertColToParam(item);
                            updateTxt += ", ";
                            updateTxt += item;
                            updateTxt += ")";
                            if (thecounter != InsertionList.Count)
                            {
                                updateTxt += ",";
                            }
                        }
                    }
                    thecounter = 0;
                    foreach (var rule in MergeComparisons)
                    {
                        Variable variable = rule.sourceVariable;
                        // Which merge columns enter the WHERE is decided by the values present on
                        // this first call and kept for all later calls.
                        if (InsertCommand.Parameters.Contains("@" + variable.ColumnName.ToString()) && InsertCommand.Parameters["@" + variable.ColumnName.ToString()].Value != null)
                        {
                        Variable variableM = rule.sourceVariable;
                            if (thecounter == 0)
                            {
                                updateTxt += " WHERE ";
                            }
                            else
                            {
                                updateTxt += " AND ";
                            }
                            thecounter++;
                            updateTxt += variableM.ColumnName + @" = " + variableM.Value;
                        }
                    }
                    updateTxt += " AND Constituents > 0;";
                    this.updateItemCommand.CommandText = updateTxt;
                    addParams(updateItemCommand);
                }
                // Every call copies the current values by parameter name from the insert command
                // onto the cached command.
                foreach (SQLiteParameter parameter in updateItemCommand.Parameters)
            {
                    parameter.Value=InsertCommand.Parameters[parameter.ParameterName].Value;
                }
                updateItemCommand.ExecuteNonQuery();
                return true;
            }
            public bool UpdateRow(SQLiteCommand InsertCommand, long existingcount,long? summaryid, long? masteritemid , bool excludeNulls = true)
            {
                if (this.updateItemCommand == null)
                {
                    this.updateItemCommand = InsertCommand.Connection.CreateCommand();
                    string updateTxt = "UPDATE " + TargetTable + " SET ";
                    int thecounter = 0;
                    foreach (var item in InsertionList)
                    {
                        thecounter++;
                        if (convertColToParam(item) != "@id")
                        {
                            updateTxt += item;
                            updateTxt += " = IFNULL(";
                            updateTxt += convertColToParam(item);
                            updateTxt += ", ";
                            updateTxt += item;
                            updateTxt += ")";
                            if (thecounter != InsertionList.Count)
                            {
                                updateTxt += ",";
                            }
                        }
                    }
                    thecounter = 0;
                    updateTxt += " WHERE ItemSummaryID = @summaryID";
                    updateTxt += " AND Constituents > 0;";
                    this.updateItemCommand.CommandText = updateTxt;
                    addParams(updateItemCommand);
                    // The Contains checks avoid a second parameter of the same name when ParamList
                    // already holds it.
                    if (!updateItemCommand.Parameters.Contains("@summaryID")) updateItemCommand.Parameters.Add(new SQLiteParameter("@summaryID"));
                    if (!updateItemCommand.Parameters.Contains("@constituents")) updateItemCommand.Parameters.Add(new SQLiteParameter("@constituents"));
                }
                foreach (SQLiteParameter parameter in updateItemCommand.Parameters)
                {
                    // Only names the insert command also has are copied; the two extra parameters
                    // are set just below.
                    if (InsertCommand.Parameters.Contains(parameter.ParameterName)) parameter.Value = InsertCommand.Parameters[parameter.ParameterName].Value;
                }
                updateItemCommand.Parameters["@summaryID"].Value = summaryid;
                updateItemCommand.Parameters["@constituents"].Value = existingcount+1;
                updateItemCommand.ExecuteNonQuery();
                return true;
            }
            /// <summary>
            /// Performs no work and returns true whatever its arguments.
            /// </summary>
            public bool SkipRowUpdate(SQLiteCommand InsertCommand, long existingcount, long? summaryid)
            {
                return true;
            }
            public string ModifyInsertSQLstring(string oldString)
            {
                string TheWhere = " WHERE NOT EXISTS ( SELECT 1 FROM " + TargetTable + @" tt ";
                int counter = 0;
                foreach (var rule in MergeComparisons)
                {
                    Variable variable = rule.sourceVariable;
                    if (counter == 0)
                    {
                        TheWhere += " WHERE ";
                    }
                    else
                    {
                        TheWhere += " AND ";
                    }
                    counter++;
                    TheWhere += @" tt." + variable.ColumnName + @" = " + variable.Value;
                }
                // Substring drops the last character, expected to be the semicolon; an empty
                // oldString makes Substring throw.
                TheWhere = oldString.Substring(0, oldString.Length - 1) + TheWhere + ");";
                return TheWhere;
            }
            public void Init(SQLiteConnection connection = null)
            {
                // The StringBuilder argument is only an initial capacity; connection is not read.
                // The Merge methods call this after filling an empty MergeComparisons, which also
                // empties Quicklookup.
                currentKey = new StringBuilder(MergeComparisons.Count);
                this.Quicklookup = new Dictionary<string, Tuple<long,long>>();
                this.NumKeys = MergeComparisons.Count;
            }
            public void clearLookupList()
            {
                this.Quicklookup.Clear();
            }
            /// <summary>
            /// Asks MemoryFailPoint whether the given number of megabytes could be had; it throws
            /// InsufficientMemoryException when not. After a failure the method forces a garbage
            /// collection and probes once more, returning false only if that second probe also
            /// fails.
            /// </summary>
            private static bool isSpaceAvail(int MBofMemoryNeeded)
            {
                int MB = MBofMemoryNeeded; //		// Needed Size in MB
                try
                {

                    MemoryFailPoint failPoint = new MemoryFailPoint(MB);
                    return true;
                }
                catch (InsufficientMemoryException)
                {
                    GC.Collect();
                }
                catch (NotImplementedException)
                {
                    // Mono has no MemoryFailPoint (its constructor throws NotImplementedException);
                    // there the memory cannot be checked ahead, so it is taken as available.
                    return true;
                }
                try
                {

                    MemoryFailPoint failPoint = new MemoryFailPoint(MB);
                    return true;
                }
                catch (InsufficientMemoryException)
                {
                    return false;
                }

            }
            /// <summary>
            /// Returns true and records the key with (1, 1) the first time a combination of merge
            /// values is seen, and false for any repeat. The key is the values appended in rule
            /// order with no separator, and a null value adds nothing.
            /// </summary>
            public bool conditionalAdd(SQLiteParameterCollection testvals)
            {
                currentKey.Clear();
                foreach (var rule in MergeComparisons)
                {
                    currentKey.Append( testvals[rule.sourceVariable.Value].Value);
                }
                var check = CalculateMD5Hash(currentKey.ToString());
                if (this.Quicklookup.ContainsKey(check))
                {
                    return false;
                }
                else
                {
                    this.Quicklookup.Add(check, new Tuple<long, long>(1, 1));
                    return true;
                }
            }
            /// <summary>
            /// Records summaryID with count 1 for the current values; an existing entry and its
            /// count are left as they are.
            /// </summary>
            public void setSummaryID(SQLiteParameterCollection testvals,long summaryID)
            {
                currentKey.Clear();
                foreach (var rule in MergeComparisons)
                {
                    currentKey.Append(testvals[rule.sourceVariable.Value].Value);
                }

                var check = CalculateMD5Hash(currentKey.ToString());
                if (!this.Quicklookup.ContainsKey(check))
                {
                    //add to dictionary
                    this.Quicklookup.Add(check, new Tuple<long, long>(summaryID, 1));
                }
            }
            /// <summary>
            /// Adds one to the member count of an existing entry; unknown values are ignored, so
            /// setSummaryID must come first for a new group.
            /// </summary>
            public void increaseSummaryCount(SQLiteParameterCollection testvals)
            {
                currentKey.Clear();
                foreach (var rule in MergeComparisons)
                {
                    currentKey.Append(testvals[rule.sourceVariable.Value].Value);
                }
                var check = CalculateMD5Hash(currentKey.ToString());
                if (this.Quicklookup.ContainsKey(check))
                {
                    var current = this.Quicklookup[check];
                    this.Quicklookup[check] = new Tuple<long, long>(current.Item1 , current.Item2+1);
                }
            }

            /// <summary>
            /// Returns the remembered summary id and sets count to the member count, or returns 0
            /// with count 0 for unknown values. With no rules it returns at once with an empty hash
            /// and never touches currentKey. Its hash is the Quicklookup key, computed without
            /// TargetTable and without case folding.
            /// </summary>
            public long getSummaryID(SQLiteParameterCollection testvals, out long count,out string hash)
            {
                count = 0;
                if (MergeComparisons.Count == 0)
                {
                    hash = "";
                    return 0;
                }
                currentKey.Clear();
                foreach (var rule in MergeComparisons)
                {
                    currentKey.Append(testvals[rule.sourceVariable.Value].Value);
                }
                hash = CalculateMD5Hash(currentKey.ToString());
                if (this.Quicklookup.ContainsKey(hash))
                {
                    var thecount = this.Quicklookup[hash];
                    
                    long summaryID = thecount.Item1;
                    count= thecount.Item2;
                    return summaryID;
                }
                return 0;
            }

            /// <summary>
            /// Hashes the merge values plus TargetTable, so equal values in different tables give
            /// different master-list entries, then asks the list for that hash.
            /// MergeWithBloomFilter follows a positive answer with a table query, so it serves as a
            /// hint, while a negative answer leads straight to a new group.
            /// </summary>
            bool testExists(SQLiteParameterCollection testvals, out string hash, BelbeVia.BloomFilter masterlist)
            {
                if (MergeComparisons.Count == 0)
                {
                    hash = "";
                    return false;
                }
                currentKey.Clear();

                foreach (var rule in MergeComparisons)
                {
                        if (rule.CaseInsensitive)
                        {
                            currentKey.Append(testvals[rule.sourceVariable.Value].Value.ToString().ToLower());
                        }
                        else
                        {
                        currentKey.Append(testvals[rule.sourceVariable.Value].Value);
                        }
                }
                hash = CalculateMD5Hash(currentKey.ToString() + TargetTable);
                if (masterlist.contains_item(hash))
                {

                    return true;
                }
                return false;
            }

            public long MergeWithMasterID(long currentID, SQLiteCommand insertCommand, BelbeVia.BloomFilter masterList , SQLiteConnection connection)
            {
                long summaryID = 0;
                string hash;
                // The out variable named summaryID receives the member count, and TheSummaryID the
                // remembered id; a count of 0 means the values are new.
                long TheSummaryID = this.getSummaryID(insertCommand.Parameters, out summaryID, out hash);
                long NewId = currentID;

                insertCommand.Parameters["@id"].Value = NewId;
                // With no rules, every lower-case parameter except id, constituents and
                // itemsummaryid becomes an equality rule; the lookup above already ran with zero
                // rules, so this first row always starts a new group.
                if (this.MergeComparisons.Count == 0)
                {
                    foreach (var item in ParamList)
                    {
                        if (!((string.Equals(item, "id"))) && !((string.Equals(item, "constituents"))) && !((string.Equals(item, "itemsummaryid"))))
                        {
                            this.MergeComparisons.Add(new EqualityMergeRule(item, false));
                        }
                    }
                    Init(connection);
                }
                if (summaryID == 0)
                {
                    TheSummaryID = currentID;
                    insertCommand.Parameters["@constituents"].Value = 1;
                    insertCommand.Parameters["@masteritemid"].Value = TheSummaryID;
                    insertCommand.ExecuteNonQuery();
                    this.setSummaryID(insertCommand.Parameters, TheSummaryID);
                }
                else
                {
                    // Constituents is set to 1 and then 0 around the count update; only the 0
                    // reaches the stored row.
                    insertCommand.Parameters["@constituents"].Value = 1;
                    this.increaseSummaryCount(insertCommand.Parameters);
                    insertCommand.Parameters["@constituents"].Value = 0;
                    insertCommand.Parameters["@id"].Value = NewId;
                    insertCommand.Parameters["@masteritemid"].Value = TheSummaryID;
                    insertCommand.ExecuteNonQuery();
                }
                return currentID;
            }
            /// <param name="SummaryID">returns the summaryID of the record</param>
            /// <returns>the NewID of the StringMerge, if the currentID was successfully inserted into the table</returns>
            public long Merge(long currentID, SQLiteCommand insertCommand, DSummaryInsertion insertSummaryCommand, ItemSummary _summary, out long SummaryID,SQLiteDatabase db, bool skipUpgrade=false)
            {
                // The post-decrement compare lets the countdown run from 200 down through 0, so
                // after a successful probe the next one comes 202 calls later; a failed probe sets
                // hasLowMemory, and probing stops.
                if (this.InsertsTillMemoryDanger-- < 0 && !this.hasLowMemory)
                {
                    if (!isSpaceAvail(20))
                    {
                        this.hasLowMemory = true;
                    }
                    else
                    {
                        this.InsertsTillMemoryDanger = 200;
                    }
                }
                // Assigns the row to a group and writes it through insertCommand, which needs @id,
                // @constituents and @itemsummaryid. A new group gets its id from
                // insertSummaryCommand and is stored with Constituents = 1. When a group's second
                // member arrives, the stored rows are reset to 0, the incoming values are inserted
                // under currentID with Constituents = 1, and the member itself goes in under
                // currentID + 1 with 0; later members are inserted with 0.
                long count = 0;
                string hash;
                long NewId;
                List<QueryParameter> results;
                string resultsQuery;
                DataRow thesum;
                DataRow result;
                long? summID;
                long? masterID;
                long TheSummaryID = this.getSummaryID(insertCommand.Parameters, out count, out hash);
                // _summary carries the Quicklookup key into insertSummaryCommand.
                _summary.Hash = hash;
                NewId = currentID;

                insertCommand.Parameters["@id"].Value = NewId;
                // An empty rule list is filled from InsertionList, excluding "ID", "Constituents"
                // and "ItemSummaryID" by case-sensitive match, unlike the lower-case names in
                // MergeWithMasterID.
                if (MergeComparisons.Count == 0)
                {
                    foreach (var item in InsertionList)
                    {
                        if (!((string.Equals(item, "ID"))) && !((string.Equals(item, "Constituents"))) && !((string.Equals(item, "ItemSummaryID"))))
                        {

                            this.MergeComparisons.Add(new EqualityMergeRule(item, false));
                        }

                    }
                    Init();
                }

                // In low-memory mode, values absent from Quicklookup are looked up in the table
                // instead, and no new key is stored.
                if (this.hasLowMemory && TheSummaryID==0)
                {
                    results = new List<QueryParameter>();
                    resultsQuery = MakeGetSummaryIDCommandText(insertCommand);
                    // @constituents gets a value before parameters are collected, so it is passed
                    // with the others; null values are skipped, as in the query text.
                    insertCommand.Parameters["@constituents"].Value = 0;
                    foreach (SQLiteParameter parameter in insertCommand.Parameters)
                    {
                        if (parameter.Value != null)
                        {
                            results.Add(new QueryParameter(parameter.ParameterName, parameter.Value));
                        }
                    }
                    var arr = results.ToArray();
                    thesum = db.ExecuteQueryFirstRowOnly(resultsQuery,arr);
                    // An empty result or a zero count means no stored row matches on the merge columns, so this
                    // record starts a new group as its own summary entry with Constituents = 1.
                    if (thesum == null || thesum.Table == null || thesum.Table.Rows == null || thesum.Table.Rows.Count == 0
                        || (long?)thesum.Table.Rows[0]["TotalCountFromMaster"] == 0)
                    {
                        TheSummaryID = insertSummaryCommand.Invoke(NewId, _summary);
                        insertCommand.Parameters["@constituents"].Value = 1;
                        insertCommand.Parameters["@itemsummaryid"].Value = TheSummaryID;
                        insertCommand.ExecuteNonQuery();

                    }
                    else
                    {
                        result = thesum.Table.Rows[0];
                        // The matching row supplies the group's ItemSummaryID and the query's
                        // count; a count of exactly 1 means the stored group has a single member,
                        // which is upgraded as in the in-memory path.
                        summID = result["ItemSummaryID"] as long?;
                        masterID = result["TotalCountFromMaster"] as long?;
                        TheSummaryID = (summID == null) ? 0 : (long)summID;
                        insertCommand.Parameters["@itemsummaryid"].Value = TheSummaryID;

                        if (masterID == 1 && masterID != null)
                        {
                            ResetProgenitor(insertCommand);
                            insertCommand.Parameters["@constituents"].Value = 1;
                            insertCommand.ExecuteNonQuery();
                            // The extra Constituents = 1 row used currentID, so the member takes
                            // the next id and the incremented value is returned.
                            NewId = currentID = currentID + 1;
                        }
                        insertCommand.Parameters["@constituents"].Value = 0;
                        insertCommand.Parameters["@id"].Value = NewId;
                        insertCommand.ExecuteNonQuery();
                        this.SkipRowUpdate(insertCommand, (masterID==null)?0:(long)masterID, TheSummaryID);
                    }
                    SummaryID = TheSummaryID;
                    return currentID;
                }
                if (TheSummaryID == 0)
                {
                    TheSummaryID = insertSummaryCommand.Invoke(NewId, _summary);
                    insertCommand.Parameters["@constituents"].Value = 1;
                    insertCommand.Parameters["@itemsummaryid"].Value = TheSummaryID;
                    insertCommand.ExecuteNonQuery();
                    if (!this.hasLowMemory)
                    {
                        this.setSummaryID(insertCommand.Parameters, TheSummaryID);
                    }

                }
                else
                {
                    // Known group: the row defaults to Constituents 0 and is tied to the
                    // remembered summary id.
                    insertCommand.Parameters["@constituents"].Value = 0;
                    insertCommand.Parameters["@itemsummaryid"].Value = TheSummaryID;
                    // Trace: member one is stored as id 10 with Constituents 1, giving entry (S,
                    // 1). Member two arrives with currentID 11: matching rows are reset to 0, row
                    // 11 goes in with Constituents 1, currentID becomes 12, the entry becomes (S,
                    // 2), the member is stored as 12 with 0, and 12 is returned. A third member is
                    // only inserted with 0.
                    if (count == 1)
                    {
                        // With skipUpgrade true no SQL runs in this branch, yet the id still
                        // advances when count is 1 and the Quicklookup count still grows.
                        if (skipUpgrade==false)
                        {
                            ResetProgenitor(insertCommand);
                        }
                        insertCommand.Parameters["@constituents"].Value = 1;
                        if (skipUpgrade==false)
                        {
                            insertCommand.ExecuteNonQuery();
                        }
                        NewId = currentID = currentID + 1;
                    }
                    this.increaseSummaryCount(insertCommand.Parameters);
                    insertCommand.Parameters["@constituents"].Value = 0;
                    insertCommand.Parameters["@id"].Value = NewId;
                    if (skipUpgrade == false)
                    {
                        insertCommand.ExecuteNonQuery();
                    }
                    if (skipUpgrade==false)
                    {
                    this.SkipRowUpdate(insertCommand, count, TheSummaryID);
                    }
                }
                SummaryID = TheSummaryID;
                return currentID;
            }
            /// <summary>
            /// Returns the 32-character uppercase hex form of the input's MD5 digest, the key used
            /// by Quicklookup and the master list.
            /// </summary>
            public string CalculateMD5Hash( string input)
            {
                // step 1, calculate MD5 hash from input
                MD5 md5 = System.Security.Cryptography.MD5.Create();
                // UTF-8 keeps every character, so keys that differ only in non-ASCII characters
                // hash apart; an ASCII-only key gives the same bytes as before.
                byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
                byte[] hash = md5.ComputeHash(inputBytes);

                // step 2, convert byte array to hex string
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("X2"));
                }
                return sb.ToString();
            }

            /// <summary>
            /// Works like Merge, but finds duplicates through db.MasterList and the table instead
            /// of Quicklookup. The probe compares with &lt;= 0, so it runs on the first call and
            /// then every 201 calls, writing its result to hasLowMemory each time; once that is
            /// true, probing stops.
            /// </summary>
            public long MergeWithBloomFilter(long currentID, SQLiteCommand insertCommand, DSummaryInsertion insertSummaryCommand, ItemSummary _summary, out long SummaryID, SQLiteDatabase db)
            {
                if (this.InsertsTillMemoryDanger-- <= 0 && !this.hasLowMemory)
                {
                    this.hasLowMemory = !isSpaceAvail(20);
                    this.InsertsTillMemoryDanger = 200;
                }
                string hash = "";
                long NewId=currentID;
                long TheSummaryID;
                bool testOutcome = false;
                // In low-memory mode testExists is skipped, the hash stays empty and every row
                // goes through the table query.
                testOutcome = this.hasLowMemory || testExists(insertCommand.Parameters, out hash, db.MasterList);
                _summary.Hash = hash;
                insertCommand.Parameters["@id"].Value = NewId;
                if (MergeComparisons.Count == 0)
                {
                    foreach (var item in InsertionList)
                    {
                        if (!((string.Equals(item, "ID"))) && !((string.Equals(item, "Constituents"))) && !((string.Equals(item, "ItemSummaryID"))))
                        {
                            this.MergeComparisons.Add(new EqualityMergeRule(item, false));
                        }
                    }
                    Init();
                }
                // A master-list miss is treated as a new group without querying the table; the
                // hash is then added so later rows with these values register as hits.
                if (!testOutcome && !this.hasLowMemory)
                {
                    TheSummaryID = insertSummaryCommand.Invoke(NewId, _summary);
                    insertCommand.Parameters["@constituents"].Value = 1;
                    insertCommand.Parameters["@itemsummaryid"].Value = TheSummaryID;
                    insertCommand.ExecuteNonQuery();
                    db.MasterList.insert_item(hash);
                }
                else
                {
                    // On a master-list hit or in low-memory mode, the table decides, using the
                    // same count query as Merge.
                    List<QueryParameter> results = new List<QueryParameter>();
                    string resultsQuery = MakeGetSummaryIDCommandText(insertCommand);
                    insertCommand.Parameters["@constituents"].Value = 0;
                    foreach (SQLiteParameter parameter in insertCommand.Parameters)
                    {
                        if (parameter.Value != null)
                        {
                            results.Add(new QueryParameter(parameter.ParameterName, parameter.Value));
                        }
                    }
                    var arr = results.ToArray();
                    var thesum = db.ExecuteQueryFirstRowOnly(resultsQuery, arr);

                    if (thesum == null || thesum.Table == null || thesum.Table.Rows == null || thesum.Table.Rows.Count == 0
                        || (long?)thesum.Table.Rows[0]["TotalCountFromMaster"] == 0)
                    {
                        TheSummaryID = insertSummaryCommand.Invoke(NewId, _summary);
                        insertCommand.Parameters["@constituents"].Value = 1;
                        insertCommand.Parameters["@itemsummaryid"].Value = TheSummaryID;
                        insertCommand.ExecuteNonQuery();
                        if (!this.hasLowMemory)
                        {
                            db.MasterList.insert_item(hash);
                        }
                    }
                    else
                    {
                        DataRow result = thesum.Table.Rows[0];
                        Nullable<long> summID = result["ItemSummaryID"] as long?;
                        Nullable<long> masterID = result["TotalCountFromMaster"] as long?;

                        TheSummaryID = (summID == null) ? 0 : (long)summID;
                        insertCommand.Parameters["@itemsummaryid"].Value = TheSummaryID;

                        // The single-member upgrade is skipped in low-memory mode; the member is
                        // then only inserted with Constituents 0.
                        if (masterID == 1 && !this.hasLowMemory)
                        {
                            ResetProgenitor(insertCommand);
                            insertCommand.Parameters["@constituents"].Value = 1;
                            insertCommand.ExecuteNonQuery();
                            NewId = currentID = currentID + 1;
                        }
                        insertCommand.Parameters["@constituents"].Value = 0;
                        insertCommand.Parameters["@id"].Value = NewId;
                        insertCommand.ExecuteNonQuery();
                        this.SkipRowUpdate(insertCommand, (masterID==null)?0:(long)masterID, TheSummaryID);
                    }
                }
                SummaryID = TheSummaryID;
                return currentID;
            }
        }
    }    
}
