/*
 * Writes rows into SQLite tables for prefetch items, modules, volumes, module results, module
 * parameters and issues, and runs general queries against the same connection. Each table has one
 * INSERT command that is built on first use against the current Connection and then reused, with
 * its parameters overwritten on every call. Each Insert method takes the next value of that
 * table's in-memory counter as the row ID, binds it with the arguments, runs the insert and
 * returns the ID so callers can pass it to later inserts as a reference column value. The query
 * helpers build a fresh command from a query string and QueryParameter list, but only while the
 * database is open, and return a reader, an affected-row count, a scalar, a DataSet or rows. Close
 * and Dispose release the connection, and the property change events notify listeners, with a
 * change to Connection first running OnConnectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using log4net;

using BelbeVia.Data;

namespace BelbeVia.Data.SQLite
{
    public partial class SQLiteDatabaseInterface : IDatabaseInterface, System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.INotifyPropertyChanging, IDisposable
    {
        /// <summary>
        /// Holds an Id together with a Pid and a ParentPid; either of the last two can be null.
        /// </summary>
        private class HierarchicalProcessStub
        {
            public Int64 Id { get; set; }
            public Int64? Pid { get; set; }
            public Int64? ParentPid { get; set; }
        }

        /// <summary>
        /// One logger is shared by all instances and named after the declaring type; the query
        /// helpers log each query's text at debug level, but not its parameter values.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        #region IDatabaseInterface Members

        /// <summary>
        /// Fills the cached prefetch insert command and runs it, then returns the generated ID;
        /// every argument is optional and a null argument goes to its parameter unchanged. Because
        /// the single command object is shared, calls to this method must not overlap, or one
        /// call's values could replace another's before execution.
        /// </summary>
        public Int64 InsertPrefetchItem(string rowid = null, string applicationfilename = null, string fullpath = null, DateTime? lastrun = null, string prefetchhash = null, Int64? reportedsizeinbytes = null, Int64? sizeinbytes = null, Int64? timesexecuted = null, Int64? auditresultid = null)
        {
            // Pre-increment means a counter holding 0 gives this row the ID 1. If ExecuteNonQuery
            // throws, the counter stays advanced and that ID is never written.
            Int64 PrefetchItemID = ++CurrentPrefetchItemID;
            InsertPrefetchItemCommand.Parameters["@id"].Value = PrefetchItemID;
            InsertPrefetchItemCommand.Parameters["@rowid"].Value = rowid;
            InsertPrefetchItemCommand.Parameters["@applicationfilename"].Value = applicationfilename;
            InsertPrefetchItemCommand.Parameters["@fullpath"].Value = fullpath;
            InsertPrefetchItemCommand.Parameters["@lastrun"].Value = lastrun;
            InsertPrefetchItemCommand.Parameters["@prefetchhash"].Value = prefetchhash;
            InsertPrefetchItemCommand.Parameters["@reportedsizeinbytes"].Value = reportedsizeinbytes;
            InsertPrefetchItemCommand.Parameters["@sizeinbytes"].Value = sizeinbytes;
            InsertPrefetchItemCommand.Parameters["@timesexecuted"].Value = timesexecuted;
            InsertPrefetchItemCommand.Parameters["@auditresultid"].Value = auditresultid;
            InsertPrefetchItemCommand.ExecuteNonQuery();
            return PrefetchItemID;
        }

        /// <summary>
        /// Builds the command on first access and returns the cached instance afterwards, so the
        /// SQL is set up once per command object rather than once per insert.
        /// </summary>
        private SQLiteCommand InsertModuleItemCommand
        {
            get
            {
                if (insertModuleItemCommand == null)
                {
                    InitializeInsertModuleItemCommand();
                }
                return insertModuleItemCommand;
            }
        }
        /// <summary>
        /// If Connection is null this returns before assigning the field, so the getter hands back
        /// null and tries again on its next access. Each parameter name added here has to match
        /// both a placeholder in the SQL and a name that InsertModuleItem sets.
        /// </summary>
        private void InitializeInsertModuleItemCommand()
        {
            if (Connection == null)
            {
                return;
            }
            SQLiteCommand command = Connection.CreateCommand();
            command.CommandText = "INSERT INTO ModuleItems( ID, RowId, ModuleAddress, ModuleBase, ModuleInit, ModuleSize, ModuleName, ModulePath, AuditResultId)VALUES ( @id, @rowid, @moduleaddress, @modulebase, @moduleinit, @modulesize, @modulename, @modulepath, @auditresultid);";
            command.Parameters.Add(new SQLiteParameter("@id"));
            command.Parameters.Add(new SQLiteParameter("@rowid"));
            command.Parameters.Add(new SQLiteParameter("@moduleaddress"));
            command.Parameters.Add(new SQLiteParameter("@modulebase"));
            command.Parameters.Add(new SQLiteParameter("@moduleinit"));
            command.Parameters.Add(new SQLiteParameter("@modulesize"));
            command.Parameters.Add(new SQLiteParameter("@modulename"));
            command.Parameters.Add(new SQLiteParameter("@modulepath"));
            command.Parameters.Add(new SQLiteParameter("@auditresultid"));
            insertModuleItemCommand = command;
        }
        /// <summary>
        /// Works like InsertPrefetchItem but for module rows; the four address and size values
        /// arrive as unsigned 64-bit numbers and are converted before binding.
        /// </summary>
        public Int64 InsertModuleItem(string rowid = null, UInt64? moduleaddress = null, UInt64? modulebase = null, UInt64? moduleinit = null, UInt64? modulesize = null, string modulename = null, string modulepath = null, Int64? auditresultid = null)
        {
            Int64 ModuleItemID = ++CurrentModuleItemID;
            InsertModuleItemCommand.Parameters["@id"].Value = ModuleItemID;
            InsertModuleItemCommand.Parameters["@rowid"].Value = rowid;
            // The value is converted to signed Int64, the integer type SQLite stores, and null
            // stays null. In an unchecked context a value above Int64.MaxValue wraps, so
            // 0xFFFFFFFFFFFFFFFF is stored as -1, and a reader must convert back to UInt64 to
            // recover it.
            InsertModuleItemCommand.Parameters["@moduleaddress"].Value = moduleaddress != null ? (Int64?)moduleaddress : null;
            InsertModuleItemCommand.Parameters["@modulebase"].Value = modulebase != null ? (Int64?)modulebase : null;
            InsertModuleItemCommand.Parameters["@moduleinit"].Value = moduleinit != null ? (Int64?)moduleinit : null;
            InsertModuleItemCommand.Parameters["@modulesize"].Value = modulesize != null ? (Int64?)modulesize : null;
            InsertModuleItemCommand.Parameters["@modulename"].Value = modulename;
            InsertModuleItemCommand.Parameters["@modulepath"].Value = modulepath;
            InsertModuleItemCommand.Parameters["@auditresultid"].Value = auditresultid;
            InsertModuleItemCommand.ExecuteNonQuery();
            return ModuleItemID;
        }

        private SQLiteCommand InsertVolumeItemCommand
        {
            get
            {
                if (insertVolumeItemCommand == null)
                {
                    InitializeInsertVolumeItemCommand();
                }
                return insertVolumeItemCommand;
            }
        }
        /// <summary>
        /// Follows the same lazy pattern as the module command, with eighteen parameters that must
        /// match the column list of the VolumeItems insert.
        /// </summary>
        private void InitializeInsertVolumeItemCommand()
        {
            if (Connection == null)
            {
                return;
            }
            SQLiteCommand command = Connection.CreateCommand();
            command.CommandText = "INSERT INTO VolumeItems( ID, RowId, ActualAvailableAllocationUnits, TotalAllocationUnits, VolumeSerialNumber, BytesPerSector, SectorsPerAllocationUnit, CreationTime, IsMounted, DevicePath, DriveLetter, FileSystemFlags, FileSystemName, Name, VolumeName, VolumeType, AuditResultId, PrefetchId)VALUES ( @id, @rowid, @actualavailableallocationunits, @totalallocationunits, @volumeserialnumber, @bytespersector, @sectorsperallocationunit, @creationtime, @ismounted, @devicepath, @driveletter, @filesystemflags, @filesystemname, @name, @volumename, @volumetype, @auditresultid, @prefetchid);";
            command.Parameters.Add(new SQLiteParameter("@id"));
            command.Parameters.Add(new SQLiteParameter("@rowid"));
            command.Parameters.Add(new SQLiteParameter("@actualavailableallocationunits"));
            command.Parameters.Add(new SQLiteParameter("@totalallocationunits"));
            command.Parameters.Add(new SQLiteParameter("@volumeserialnumber"));
            command.Parameters.Add(new SQLiteParameter("@bytespersector"));
            command.Parameters.Add(new SQLiteParameter("@sectorsperallocationunit"));
            command.Parameters.Add(new SQLiteParameter("@creationtime"));
            command.Parameters.Add(new SQLiteParameter("@ismounted"));
            command.Parameters.Add(new SQLiteParameter("@devicepath"));
            command.Parameters.Add(new SQLiteParameter("@driveletter"));
            command.Parameters.Add(new SQLiteParameter("@filesystemflags"));
            command.Parameters.Add(new SQLiteParameter("@filesystemname"));
            command.Parameters.Add(new SQLiteParameter("@name"));
            command.Parameters.Add(new SQLiteParameter("@volumename"));
            command.Parameters.Add(new SQLiteParameter("@volumetype"));
            command.Parameters.Add(new SQLiteParameter("@auditresultid"));
            command.Parameters.Add(new SQLiteParameter("@prefetchid"));
            insertVolumeItemCommand = command;
        }
        /// <summary>
        /// Inserts one volume row with the next volume ID. Sizes, serial number and the two
        /// reference IDs are nullable integers, the creation time is a nullable DateTime, and the
        /// mount state is a nullable bool; all of them are bound as given.
        /// </summary>
        public Int64 InsertVolumeItem(string rowid = null, Int64? actualavailableallocationunits = null, Int64? totalallocationunits = null, Int64? volumeserialnumber = null, Int32? bytespersector = null, Int32? sectorsperallocationunit = null, DateTime? creationtime = null, bool? ismounted = null, string devicepath = null, string driveletter = null, string filesystemflags = null, string filesystemname = null, string name = null, string volumename = null, string volumetype = null, Int64? auditresultid = null, Int64? prefetchid = null)
        {
            Int64 VolumeItemID = ++CurrentVolumeItemID;
            InsertVolumeItemCommand.Parameters["@id"].Value = VolumeItemID;
            InsertVolumeItemCommand.Parameters["@rowid"].Value = rowid;
            InsertVolumeItemCommand.Parameters["@actualavailableallocationunits"].Value = actualavailableallocationunits;
            InsertVolumeItemCommand.Parameters["@totalallocationunits"].Value = totalallocationunits;
            InsertVolumeItemCommand.Parameters["@volumeserialnumber"].Value = volumeserialnumber;
            InsertVolumeItemCommand.Parameters["@bytespersector"].Value = bytespersector;
            InsertVolumeItemCommand.Parameters["@sectorsperallocationunit"].Value = sectorsperallocationunit;
            InsertVolumeItemCommand.Parameters["@creationtime"].Value = creationtime;
            InsertVolumeItemCommand.Parameters["@ismounted"].Value = ismounted;
            InsertVolumeItemCommand.Parameters["@devicepath"].Value = devicepath;
            InsertVolumeItemCommand.Parameters["@driveletter"].Value = driveletter;
            InsertVolumeItemCommand.Parameters["@filesystemflags"].Value = filesystemflags;
            InsertVolumeItemCommand.Parameters["@filesystemname"].Value = filesystemname;
            InsertVolumeItemCommand.Parameters["@name"].Value = name;
            InsertVolumeItemCommand.Parameters["@volumename"].Value = volumename;
            InsertVolumeItemCommand.Parameters["@volumetype"].Value = volumetype;
            InsertVolumeItemCommand.Parameters["@auditresultid"].Value = auditresultid;
            InsertVolumeItemCommand.Parameters["@prefetchid"].Value = prefetchid;
            InsertVolumeItemCommand.ExecuteNonQuery();
            return VolumeItemID;
        }

        private SQLiteCommand InsertModuleResultCommand
        {
            get
            {
                if (insertModuleResultCommand == null)
                {
                    InitializeInsertModuleResultCommand();
                }
                return insertModuleResultCommand;
            }
        }
        /// <summary>
        /// Prepares the ModuleResults insert; moduleparams is a byte array column rather than a
        /// reference to ModuleParams rows.
        /// </summary>
        private void InitializeInsertModuleResultCommand()
        {
            if (Connection == null)
            {
                return;
            }
            SQLiteCommand command = Connection.CreateCommand();
            command.CommandText = "INSERT INTO ModuleResults( ID, Generator, HasIssue, ModuleParams, AuditResultId)VALUES ( @id, @generator, @hasissue, @moduleparams, @auditresultid);";
            command.Parameters.Add(new SQLiteParameter("@id"));
            command.Parameters.Add(new SQLiteParameter("@generator"));
            command.Parameters.Add(new SQLiteParameter("@hasissue"));
            command.Parameters.Add(new SQLiteParameter("@moduleparams"));
            command.Parameters.Add(new SQLiteParameter("@auditresultid"));
            insertModuleResultCommand = command;
        }
        /// <summary>
        /// Returns the new module result ID. Passing it as moduleresultid to InsertModuleParams or
        /// InsertIssue attaches those rows to this result.
        /// </summary>
        public Int64 InsertModuleResult(string generator = null, bool? hasissue = null, byte[] moduleparams = null, Int64? auditresultid = null)
        {
            Int64 ModuleResultID = ++CurrentModuleResultID;
            InsertModuleResultCommand.Parameters["@id"].Value = ModuleResultID;
            InsertModuleResultCommand.Parameters["@generator"].Value = generator;
            InsertModuleResultCommand.Parameters["@hasissue"].Value = hasissue;
            // The byte array is bound as a single value, so its whole contents go into one column.
            InsertModuleResultCommand.Parameters["@moduleparams"].Value = moduleparams;
            InsertModuleResultCommand.Parameters["@auditresultid"].Value = auditresultid;
            InsertModuleResultCommand.ExecuteNonQuery();
            return ModuleResultID;
        }

        private SQLiteCommand InsertModuleParamsCommand
        {
            get
            {
                if (insertModuleParamsCommand == null)
                {
                    InitializeInsertModuleParamsCommand();
                }
                return insertModuleParamsCommand;
            }
        }
        /// <summary>
        /// Prepares the ModuleParams insert, whose rows carry three flags, a name and value pair,
        /// and a ModuleResultId column.
        /// </summary>
        private void InitializeInsertModuleParamsCommand()
        {
            if (Connection == null)
            {
                return;
            }
            SQLiteCommand command = Connection.CreateCommand();
            command.CommandText = "INSERT INTO ModuleParams( ID, IsDeprecated, IsFirstOfRepeating, IsHidden, ParamName, ParamValue, ModuleResultId)VALUES ( @id, @isdeprecated, @isfirstofrepeating, @ishidden, @paramname, @paramvalue, @moduleresultid);";
            command.Parameters.Add(new SQLiteParameter("@id"));
            command.Parameters.Add(new SQLiteParameter("@isdeprecated"));
            command.Parameters.Add(new SQLiteParameter("@isfirstofrepeating"));
            command.Parameters.Add(new SQLiteParameter("@ishidden"));
            command.Parameters.Add(new SQLiteParameter("@paramname"));
            command.Parameters.Add(new SQLiteParameter("@paramvalue"));
            command.Parameters.Add(new SQLiteParameter("@moduleresultid"));
            insertModuleParamsCommand = command;
        }
        /// <summary>
        /// Writes one parameter row. The three nullable flags and moduleresultid are stored as
        /// given, and the method does not check that the referenced module result exists.
        /// </summary>
        public Int64 InsertModuleParams(bool? isdeprecated = null, bool? isfirstofrepeating = null, bool? ishidden = null, string paramname = null, string paramvalue = null, Int64? moduleresultid = null)
        {
            // This counter is separate from CurrentModuleResultID, so parameter IDs and result IDs
            // advance independently of each other.
            Int64 ModuleParamsID = ++CurrentModuleParamID;
            InsertModuleParamsCommand.Parameters["@id"].Value = ModuleParamsID;
            InsertModuleParamsCommand.Parameters["@isdeprecated"].Value = isdeprecated;
            InsertModuleParamsCommand.Parameters["@isfirstofrepeating"].Value = isfirstofrepeating;
            InsertModuleParamsCommand.Parameters["@ishidden"].Value = ishidden;
            InsertModuleParamsCommand.Parameters["@paramname"].Value = paramname;
            InsertModuleParamsCommand.Parameters["@paramvalue"].Value = paramvalue;
            InsertModuleParamsCommand.Parameters["@moduleresultid"].Value = moduleresultid;
            InsertModuleParamsCommand.ExecuteNonQuery();
            return ModuleParamsID;
        }

        private SQLiteCommand InsertIssueCommand
        {
            get
            {
                if (insertIssueCommand == null)
                {
                    InitializeInsertIssueCommand();
                }
                return insertIssueCommand;
            }
        }
        /// <summary>
        /// Prepares the Issues insert, which has eleven placeholders, among them both a
        /// ModuleResultId and an AuditResultId.
        /// </summary>
        private void InitializeInsertIssueCommand()
        {
            if (Connection == null)
            {
                return;
            }
            SQLiteCommand command = Connection.CreateCommand();
            command.CommandText = "INSERT INTO Issues( ID, Generator, Number, Level, Summary, Code, Reference, Context, ContextSummary, ModuleResultId, AuditResultId)VALUES ( @id, @generator, @number, @level, @summary, @code, @reference, @context, @contextsummary, @moduleresultid, @auditresultid);";
            command.Parameters.Add(new SQLiteParameter("@id"));
            command.Parameters.Add(new SQLiteParameter("@generator"));
            command.Parameters.Add(new SQLiteParameter("@number"));
            command.Parameters.Add(new SQLiteParameter("@level"));
            command.Parameters.Add(new SQLiteParameter("@summary"));
            command.Parameters.Add(new SQLiteParameter("@code"));
            command.Parameters.Add(new SQLiteParameter("@reference"));
            command.Parameters.Add(new SQLiteParameter("@context"));
            command.Parameters.Add(new SQLiteParameter("@contextsummary"));
            command.Parameters.Add(new SQLiteParameter("@moduleresultid"));
            command.Parameters.Add(new SQLiteParameter("@auditresultid"));
            insertIssueCommand = command;
        }
        /// <summary>
        /// Stores one issue with the next issue ID. Both reference IDs are optional, so an issue
        /// can be tied to a module result, to an audit result, to both or to neither.
        /// </summary>
        public Int64 InsertIssue(string generator = null, Int64? number = null, string level = null, string summary = null, string code = null, string reference = null, string context = null, string contextsummary = null, Int64? moduleresultid = null, Int64? auditresultid = null)
        {
            Int64 IssueID = ++CurrentIssueID;
            InsertIssueCommand.Parameters["@id"].Value = IssueID;
            InsertIssueCommand.Parameters["@generator"].Value = generator;
            InsertIssueCommand.Parameters["@number"].Value = number;
            InsertIssueCommand.Parameters["@level"].Value = level;
            InsertIssueCommand.Parameters["@summary"].Value = summary;
            InsertIssueCommand.Parameters["@code"].Value = code;
            InsertIssueCommand.Parameters["@reference"].Value = reference;
            InsertIssueCommand.Parameters["@context"].Value = context;
            InsertIssueCommand.Parameters["@contextsummary"].Value = contextsummary;
            InsertIssueCommand.Parameters["@moduleresultid"].Value = moduleresultid;
            InsertIssueCommand.Parameters["@auditresultid"].Value = auditresultid;
            InsertIssueCommand.ExecuteNonQuery();
            return IssueID;
        }

        /// <summary>
        /// Builds a new, unprepared command for an ad hoc query and is shared by all four Execute
        /// helpers; it throws instead of returning null when the database is closed.
        /// </summary>
        private SQLiteCommand GetSQLiteCommand(string strQuery, params QueryParameter[] queryparams)
        {
            // Both the IsOpen flag and a non-null Connection are required, so a connection object
            // that exists while IsOpen is false still stops the query.
            if (!IsOpen || Connection == null)
            {
                throw new ApplicationException("Can not execute query. Database is not yet opened");
            }

            var @sqlitecommand = new SQLiteCommand(Connection);

            sqlitecommand.CommandText = strQuery;

            // A params call with an explicit null array yields a command without parameters. Null
            // entries are skipped, so (q, p1, null, p2) adds exactly two parameters.
            if (queryparams != null)
            {
                foreach(var queryparam in queryparams)
                {
                    if (queryparam != null)
                    {
                        // A parameter without a name is added with only its value, so it is
                        // matched by position to an unnamed placeholder instead of by name.
                        if (queryparam.ParamName == null)
                        {
                            sqlitecommand.Parameters.Add(new SQLiteParameter() { Value = queryparam.ParamValue });
                        }
                        else
                        {
                            sqlitecommand.Parameters.Add(new SQLiteParameter(queryparam.ParamName, queryparam.ParamValue));
                        }
                    }
                }
            }
            return sqlitecommand;
        }

        /// <summary>
        /// Run a query and get back a forward only data reader.
        /// </summary>
        public IDataReader ExecuteReader(string strQuery, params QueryParameter[] queryparams)
        {
            SQLiteCommand sqlitecommand = null;
            sqlitecommand = GetSQLiteCommand(strQuery, queryparams);
            if (sqlitecommand == null)
            {
                throw new ApplicationException("Can not create the query command");
            }
            // Only the query text is written to the log; parameter values never appear there.
            log.DebugFormat("SQLiteDatabaseInterface.ExecuteReader: {0}", strQuery);
            // The reader is returned before any row has been read; rows are fetched as the caller
            // advances it, and the caller is responsible for closing it.
            SQLiteDataReader sqldatareader = sqlitecommand.ExecuteReader();
            log.DebugFormat("SQLiteDatabaseInterface.ExecuteReader: Finished");
            return sqldatareader;
        } // public IDataReader ExecuteReader(string strQuery, params QueryParameter[] queryparams)

        /// <summary>
        /// Runs an INSERT, UPDATE, DELETE or other statement through the shared command builder and
        /// returns the row count that the provider reports. Unlike the other helpers it writes
        /// nothing to the log.
        /// </summary>
        public int ExecuteNonQuery(string strQuery, params QueryParameter[] queryparams)
        {
            SQLiteCommand sqlitecommand = null;
            sqlitecommand = GetSQLiteCommand(strQuery, queryparams);
            if (sqlitecommand == null)
            {
                throw new ApplicationException("Can not create the query command");
            }
            int nResult = sqlitecommand.ExecuteNonQuery();
            
            return nResult;
        } // public int ExecuteNonQuery(string strQuery, params QueryParameter[] queryparams)

        public object ExecuteScalar(string strQuery, params QueryParameter[] queryparams)
        {
            SQLiteCommand sqlitecommand = null;
            sqlitecommand = GetSQLiteCommand(strQuery, queryparams);
            if (sqlitecommand == null)
            {
                throw new ApplicationException("Can not create the query command");
            }
            log.DebugFormat("SQLiteDatabaseInterface.ExecuteScalar: {0}", strQuery);
            // Returns the first column of the first row, null when the query returns no rows, and
            // DBNull when that column's value is NULL.
            object result = sqlitecommand.ExecuteScalar();
            log.DebugFormat("SQLiteDatabaseInterface.ExecuteScalar: Finished");
            return result;
        } // public object ExecuteScalar(string strQuery, params QueryParameter[] queryparams)

        /// <summary>
        /// Run a query and return the results as a dataset.
        /// </summary>
        public DataSet ExecuteQuery(string query, params QueryParameter[] queryParams)
        {
            // Loads the full result of the query into memory at once, unlike ExecuteReader, which
            // streams it.
            SQLiteCommand sqlitecommand = GetSQLiteCommand(query, queryParams);
            if (sqlitecommand == null)
            {
                throw new ApplicationException("Can not create the query command");
            }
            log.DebugFormat("SQLiteDatabaseInterface.ExecuteQuery: {0}", query);
            SQLiteDataAdapter sqldataadapter = new SQLiteDataAdapter();
            sqldataadapter.SelectCommand = sqlitecommand;
            DataSet result = new DataSet();
            // Fill creates one DataTable for each result set, so a query with two SELECT
            // statements gives Tables[0] and Tables[1], and a statement without a result set can
            // leave the DataSet with no tables.
            sqldataadapter.Fill(result);
            log.DebugFormat("SQLiteDatabaseInterface.ExecuteQuery: Finished");
            return result;
        } // public DataSet ExecuteQuery(string query, params QueryParameter[] queryParams)

        /// <summary>
        /// Run a query and return only the first row of the 
        /// first table in the returned dataset as a datarow.
        /// </summary>
        public DataRow ExecuteQueryFirstRowOnly(string query, params QueryParameter[] queryParams)
        {
            // Returns null both for a null or empty query, where no query runs, and for a query
            // that yields no table or no rows, so callers cannot tell these cases apart.
            DataRow firstdatarow = null;
            if (!string.IsNullOrEmpty(query))
            {
                using (var dataset = this.ExecuteQuery(query, queryParams))
                {
                    // Each condition is checked before the indexer that depends on it runs, so an
                    // empty result never reaches Rows[0].
                    if (dataset.Tables != null 
                        && dataset.Tables.Count>0
                        && dataset.Tables[0].Rows != null 
                        && dataset.Tables[0].Rows.Count>0)
                    {
                        firstdatarow = dataset.Tables[0].Rows[0];
                    } // if (dataset.Tables != null && ...
                } // using (DataSet dataset = this.ExecuteQuery(query, queryParams))
            } // if (!string.IsNullOrEmpty(query))
            return firstdatarow;
        } // public DataRow ExecuteQueryFirstRowOnly(string query, params QueryParameter[] queryParams)

        /// <summary>
        /// Run a query and return the results as an enumerable.
        /// </summary>
        public IEnumerable<DataRow> ExecuteQueryEnumerable(string query, params QueryParameter[] queryParams)
        {
            // As an iterator this method runs nothing until enumeration starts, so this log line
            // and the query itself run at the first MoveNext, and every new enumeration runs the
            // query again.
            log.DebugFormat("SQLiteDatabaseInterface.ExecuteQueryEnumerable Query:{0}", query);
            // create a dataset
            using (DataSet dataset = this.ExecuteQuery(query, queryParams))
            {
                // loop through all rows of the first table
                foreach (DataRow datarow in dataset.Tables[0].Rows)
                {
                    // Rows are handed out one at a time, but the whole result has already been
                    // loaded by ExecuteQuery. The DataSet is disposed when the loop ends or the
                    // enumerator is disposed early. A query that returns no result set leaves no
                    // Tables[0] for the loop to read.
                    yield return datarow;
                }
            }
        }

        /// <summary>
        /// Returns a command bound to the current connection but does not require IsOpen, unlike
        /// the Execute helpers; with no connection it throws a NullReferenceException naming
        /// this.Connection.
        /// </summary>
        public IDbCommand CreateCommand()
        {
            if (Connection == null)
            {
                throw new NullReferenceException("this.Connection");
            }
            return Connection.CreateCommand();
        }
        /// <summary>
        /// Creates a parameter that has only its name set; the caller assigns the value and adds it
        /// to a command.
        /// </summary>
        public IDataParameter CreateParameter(string param)
        {
            return new SQLiteParameter(param);
        }

        /// <summary>
        /// Finds the script in the directory of the executing assembly, using a file name taken
        /// from application settings, and passes that path on.
        /// </summary>
        public void ClearMRITables()
        {
            Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            string assemblypath = Path.GetDirectoryName(assembly.Location);
            // With the assembly in directory D and the setting a.sql, the script path becomes
            // D\a.sql; if the setting is an absolute path, Path.Combine returns it unchanged.
            string scriptpath = Path.Combine(assemblypath, Properties.Settings.Default.ClearMRITablesScript);
            ClearMRITables(scriptpath);
        }

        /// <summary>
        /// Runs the whole script file as one command against the open connection.
        /// </summary>
        public void ClearMRITables(string script)
        {
            if (!File.Exists(script))
            {
                throw new FileNotFoundException("Clear MRI Tables Script not found.", script);
            }
            // The file check comes first, so a missing script throws FileNotFoundException even
            // when the database is closed.
            if (!IsOpen || Connection == null)
            {
                throw new ApplicationException("Please open the database before attempting to clear the MRI tables");
            }
            using (var sr = new StreamReader(File.Open(script, FileMode.Open, FileAccess.Read)))
            {
                // The file is read in full into one string, so the script's size is limited only
                // by memory.
                string CommandText = sr.ReadToEnd();
                SQLiteCommand command = new SQLiteCommand(Connection)
                {
                    CommandText = CommandText
                };
                // The SQLite provider runs each semicolon-separated statement in the text in turn.
                // This method opens no transaction of its own, so if a later statement fails, the
                // earlier ones have already run.
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Safe to call more than once: with no connection it only clears IsOpen. Setting
        /// Connection to null goes through the Connection property.
        /// </summary>
        public void Close()
        {
            if (Connection != null)
            {
                Connection.Close();
                Connection = null;
            }
            IsOpen = false;
        }

        #endregion
        #region IDisposable Members
        /// <summary>
        /// Closes only while IsOpen is true, so a second Dispose call after a close does nothing.
        /// </summary>
        public void Dispose()
        {
            if (IsOpen)
            {
                Close();
            }
        }
        #endregion

        #region INotifyPropertyChanging Members
        /// <summary>
        /// The public event stores its subscribers in a separate delegate field through explicit
        /// add and remove accessors.
        /// </summary>
        public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging
        {
            add { propertyChanging += value; }
            remove { propertyChanging -= value; }
        }
		protected virtual void OnPropertyChanging(string property)
		{
            // The delegate is copied into a local, so a handler removed on another thread between
            // the null check and the call cannot leave a null to be invoked.
            System.ComponentModel.PropertyChangingEventHandler evt = propertyChanging;
			if (evt == null)
			{
				return;
			}
			evt(this, new System.ComponentModel.PropertyChangingEventArgs(property));
		}
		#endregion

		#region INotifyPropertyChanged Members
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add { propertyChanged += value; }
            remove { propertyChanged -= value; }
        }
		/// <summary>
		/// Matches property names exactly and case-sensitively; only "Connection" has extra
		/// handling here.
		/// </summary>
		protected virtual void OnPropertyChanged(string property)
		{
			switch (property) 
			{
                case "Connection":
                    // OnConnectionChanged runs before subscribers are notified, so handlers see
                    // the state after that hook has run.
                    OnConnectionChanged();
                    break;
            }

            // Uses the same local-copy pattern as OnPropertyChanging, and does nothing further
            // when no one has subscribed.
            System.ComponentModel.PropertyChangedEventHandler evt = propertyChanged;
			if (evt == null)
			{
				return;
			}
			evt(this, new System.ComponentModel.PropertyChangedEventArgs(property));
		}
		#endregion
	}
}
