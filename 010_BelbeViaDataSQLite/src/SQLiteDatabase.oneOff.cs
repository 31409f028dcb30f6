/*
 * Extends the partial SQLiteDatabase class with narrowly used helpers: writing session audit and
 * timeline settings, inserting audit-module, system-information and network-adapter rows, and
 * general query execution over the open connection. Each insert or update method fills the
 * parameters of a command that is created on first use, cached in CommandLookup under the
 * property's own name, and reused on every later call. Insert methods take the next ID from a
 * per-table counter held on the instance, bind it as @id and return it to the caller so child rows
 * can reference it. The system-information insert is passed through a merge strategy registered in
 * StrategyLookup, and some date fields are also written as timeline entries. The Execute* methods
 * build a fresh command per call through GetSQLiteCommand, which refuses to run unless the
 * database is open.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Data;  // for DataTable object
using System.Reflection;  // for PropertyInfo
using System.Xml.Serialization; // for SerializeToXMLFile
using System.Runtime.Serialization; // for DataContract, DataMember
using System.Runtime.Serialization.Formatters.Binary;

using System.Windows;

using System.Xml;
using log4net;
using System.Data.SQLite;

using BelbeVia.Data;
using ElleRia;

/// <summary>
/// This file is for storing methods for single-purpose uses.  Please do not add future methods.
/// </summary>

namespace BelbeVia.Data.SQLite
{
public partial class SQLiteDatabase : IDatabaseInterface, INotifyPropertyChanging, INotifyPropertyChanged, IDisposable
{

#region RemoveBackup

    /// <summary>
    /// Deletes a backup file from disk. It throws ApplicationException when the instance has no
    /// connection, or when the path is null, empty or names no existing file; only when all checks
    /// pass is the file removed.
    /// </summary>
    private void RemoveBackup(string backupLocation)
    {
        if (this.Connection == null)
            throw new System.ApplicationException("No connection availble to close");

        if (String.IsNullOrEmpty(backupLocation) || !File.Exists(backupLocation))
            throw new System.ApplicationException("No database location found");

        // File.Delete can still throw, for example when the file is locked or access is denied;
        // nothing here catches that.
        File.Delete(backupLocation);
    }

#endregion

#region UpdateAuditInformation

    // last modified: April 2012 use in XSL_Client and IndexAudit where create database a little different
    public void UpdateAuditInformation(CollectionType collectionType, string audit, string image, string acquisitions, string applianceuri)
    {
        // Overwrites the audit columns of the SessionInformation row whose ID is '1'. The
        // collection type is stored as the enum member's name text, not its numeric value. If that
        // row does not exist, no row is changed and no error is raised.
        UpdateAuditInformationCommand.Parameters["@type"].Value = collectionType.ToString();
        UpdateAuditInformationCommand.Parameters["@audit"].Value = audit;
        UpdateAuditInformationCommand.Parameters["@image"].Value = image;
        UpdateAuditInformationCommand.Parameters["@acquisitions"].Value = acquisitions;
        UpdateAuditInformationCommand.Parameters["@applianceuri"].Value = applianceuri;

        // The cached command is shared, so its parameter values stay set after this call until the
        // next call overwrites them; two calls on the same instance must not overlap.
        UpdateAuditInformationCommand.ExecuteNonQuery();
    }

    // last modified: March 2012 - add new prepared command
    public SQLiteCommand UpdateAuditInformationCommand
    {
        // Lazy accessor: the first read builds and caches the command, and every later read
        // returns that same object from CommandLookup.
        get
        {
            // The key checked here must match the key used in the Add inside
            // InitializeUpdateAuditInformationCommand, or the lookup below fails.
            if (!CommandLookup.ContainsKey("UpdateAuditInformationCommand"))
                InitializeUpdateAuditInformationCommand();

            return CommandLookup["UpdateAuditInformationCommand"];
        }
    }

    // last modified: March 2012 - add new prepared command
    private void InitializeUpdateAuditInformationCommand()
    {
        // With no connection nothing is created or cached, so the lookup in the getter finds no
        // entry for this key.
        if (this.Connection == null)
            return;

        SQLiteCommand sqlCommand = this.Connection.CreateCommand();
        // The statement targets a single fixed session row with ID '1', so every call rewrites the
        // same record.
        sqlCommand.CommandText = @"Update SessionInformation SET CollectionType = @type, AuditLocation = @audit, MemoryImageLocation = @image, AcquisitionsLocation = @acquisitions, ApplianceUri = @applianceuri WHERE ID = '1';";

        // create database parameters for the command
        sqlCommand.Parameters.Add(new SQLiteParameter("@type"));
        // Parameter names added here must match those assigned in UpdateAuditInformation, because
        // values are set by name.
        sqlCommand.Parameters.Add(new SQLiteParameter("@audit"));
        sqlCommand.Parameters.Add(new SQLiteParameter("@image"));
        sqlCommand.Parameters.Add(new SQLiteParameter("@acquisitions"));
        sqlCommand.Parameters.Add(new SQLiteParameter("@applianceuri"));

        // Caching under the property's name makes the ContainsKey test in the getter true from now
        // on, so the command is built only once per instance.
        CommandLookup.Add("UpdateAuditInformationCommand", sqlCommand);
    }


    #endregion


//------------------------------------------------------


#region 2012April -- support for the audit viewer -- XSL_Client

    #region InsertAuditModule


    public long InsertAuditModule(string generator, long? count, string auditlocation, string issueslocation, bool? hasissues, bool? suppress)
    {
        // Pre-increments the in-memory counter. For example, if CurrentAuditModuleID is 4, the row
        // is written with ID 5 and 5 is returned. The counter advances even if the insert below
        // throws.
        long newID = ++CurrentAuditModuleID;

        // Nullable arguments are bound as they come, so a null count, flag or location is passed
        // on as a null parameter value.
        InsertAuditModuleCommand.Parameters["@id"].Value = newID;
        InsertAuditModuleCommand.Parameters["@generator"].Value = generator;
        InsertAuditModuleCommand.Parameters["@count"].Value = count;
        InsertAuditModuleCommand.Parameters["@auditlocation"].Value = auditlocation;
        InsertAuditModuleCommand.Parameters["@issueslocation"].Value = issueslocation;
        InsertAuditModuleCommand.Parameters["@hasissues"].Value = hasissues;
        InsertAuditModuleCommand.Parameters["@suppress"].Value = suppress;

        // The returned ID is the value the caller passes as moduleid to
        // InsertAuditModuleConfiguration, linking configuration rows to this module.
        InsertAuditModuleCommand.ExecuteNonQuery();

        return newID;
    }

    // last modified: April 2012 - add new prepared command
    private SQLiteCommand InsertAuditModuleCommand
    {
        // Built on first read and reused afterwards, like the other prepared-command properties in
        // this class.
        get
        {
            if (!CommandLookup.ContainsKey("InsertAuditModuleCommand"))
                InitializeInsertAuditModuleCommand();

            return CommandLookup["InsertAuditModuleCommand"];
        }
    }

    // last modified: April 2012 - add new prepared command
    private void InitializeInsertAuditModuleCommand()
    {
        // Without a connection nothing is cached, and the getter's lookup then has no entry.
        if (this.Connection == null)
            return;

        SQLiteCommand sqlCommand = this.Connection.CreateCommand();
        // Every column value, including the primary key, comes from a parameter; the database does
        // not generate the ID.
        sqlCommand.CommandText = @"INSERT INTO AuditModules
( ID, Generator, AuditItemsCount, AuditFileLocation, IssuesFileLocation, HasIssues, SuppressAudit)
VALUES (
@id, @generator, @count, @auditlocation, @issueslocation, @hasissues, @suppress);";

        // create database parameters for the command
        sqlCommand.Parameters.Add(new SQLiteParameter("@id"));
        sqlCommand.Parameters.Add(new SQLiteParameter("@generator"));
        sqlCommand.Parameters.Add(new SQLiteParameter("@count"));
        sqlCommand.Parameters.Add(new SQLiteParameter("@auditlocation"));
        sqlCommand.Parameters.Add(new SQLiteParameter("@issueslocation"));
        sqlCommand.Parameters.Add(new SQLiteParameter("@hasissues"));
        sqlCommand.Parameters.Add(new SQLiteParameter("@suppress"));


        // Caching here ensures later inserts only rebind parameter values instead of rebuilding
        // the SQL.
        CommandLookup.Add("InsertAuditModuleCommand", sqlCommand);
    }

    #endregion


    #region InsertAuditModuleConfiguration

    /// <summary>
    /// Stores one name/value setting for an audit module and returns the new row's ID, taken from
    /// CurrentAuditModuleConfigurationID in the same way as InsertAuditModule.
    /// </summary>
    public long InsertAuditModuleConfiguration(string name, object val, long? moduleid)
    {
        // For example, if the counter is 0 before the first call, the first configuration row gets
        // ID 1.
        long newID = ++CurrentAuditModuleConfigurationID;

        InsertAuditModuleConfigurationCommand.Parameters["@id"].Value = newID;
        InsertAuditModuleConfigurationCommand.Parameters["@name"].Value = name;
        // The value is passed through as an object, so a string, a number or null can all be
        // stored in the same column.
        InsertAuditModuleConfigurationCommand.Parameters["@val"].Value = val;
        InsertAuditModuleConfigurationCommand.Parameters["@moduleid"].Value = moduleid;

        InsertAuditModuleConfigurationCommand.ExecuteNonQuery();

        return newID;
    }


    // last modified: April 2012 - add new prepared command
    private SQLiteCommand InsertAuditModuleConfigurationCommand
    {
        get
        {
            if (!CommandLookup.ContainsKey("InsertAuditModuleConfigurationCommand"))
                InitializeInsertAuditModuleConfigurationCommand();

            return CommandLookup["InsertAuditModuleConfigurationCommand"];
        }
    }

    // last modified: April 2012 - add new prepared command
    private void InitializeInsertAuditModuleConfigurationCommand()
    {
        if (this.Connection == null)
            return;

        SQLiteCommand sqlCommand = this.Connection.CreateCommand();
        sqlCommand.CommandText = @"INSERT INTO AuditModuleConfiguration
( ID, ParameterName, ParameterValue, AuditModuleID)
VALUES (
@id, @name, @val, @moduleid);";

        // create database parameters for the command
        sqlCommand.Parameters.Add(new SQLiteParameter("@id"));
        sqlCommand.Parameters.Add(new SQLiteParameter("@name"));
        // Declaring @val as DbType.Object lets the provider infer the storage type from each
        // runtime value instead of fixing it once.
        sqlCommand.Parameters.Add(new SQLiteParameter("@val", DbType.Object));
        sqlCommand.Parameters.Add(new SQLiteParameter("@moduleid"));


        // Registered under the same key the getter tests, so initialization runs only once per
        // instance.
        CommandLookup.Add("InsertAuditModuleConfigurationCommand", sqlCommand);
    }

    #endregion


    //---------------------------------------------------------


    #region SetTimelineConfiguration


    public void SetTimelineConfiguration(string serializedConfiguration)
    {

        // Always targets session row 1; unlike UpdateAuditInformation, that key is bound through
        // @id rather than written into the SQL text.
        SetTimelineConfigurationCommand.Parameters["@id"].Value = 1;
        SetTimelineConfigurationCommand.Parameters["@timelineconfiguration"].Value = serializedConfiguration;

        // The serialized configuration is stored as given; if row 1 does not exist, nothing is
        // updated and no error is raised.
        SetTimelineConfigurationCommand.ExecuteNonQuery();

    }

    #endregion

    // last modified: April 2012 - add new prepared command
    private SQLiteCommand SetTimelineConfigurationCommand
    {
        get
        {
            // The initializer's name differs from the key pattern used elsewhere, but the key it
            // caches under matches the one tested here.
            if (!CommandLookup.ContainsKey("SetTimelineConfigurationCommand"))
                InitializeSetTimelineConfiguration();

            return CommandLookup["SetTimelineConfigurationCommand"];
        }
    }
    // last modified: April 2012 - add new prepared command
    private void InitializeSetTimelineConfiguration()
    {
        if (this.Connection == null)
            return;

        SQLiteCommand sqlCommand = this.Connection.CreateCommand();
        // Only the TimelineConfiguration column is changed; the other session columns keep their
        // values.
        sqlCommand.CommandText = @"UPDATE SessionInformation
SET TimelineConfiguration = @timelineconfiguration
WHERE ID = @id;";

        // create database parameters for the command
        sqlCommand.Parameters.Add(new SQLiteParameter("@id"));
        sqlCommand.Parameters.Add(new SQLiteParameter("@timelineconfiguration"));

        // After this, repeated SetTimelineConfiguration calls reuse one command and just rebind
        // @id and the configuration text.
        CommandLookup.Add("SetTimelineConfigurationCommand", sqlCommand);
    }


    #endregion  // 2012April -- support for the audit viewer -- XSL_Client



//---------------------------------------------------------------
//---------------------------------------------------------------
//---------------------------------------------------------------
//---------------------------------------------------------------
//---------------------------------------------------------------
//---------------------------------------------------------------
//---------------------------------------------------------------

#region ExecuteQuery - 2012.


    /// <summary>
    /// Executes a given query through the SQLite engine and returns the resultant DataSet.
    /// </summary>
    /// <param name="query">A valid SQLite query string</param>
    /// <returns>Tables of records from query</returns>
    public DataSet ExecuteQuery(string query, params QueryParameter[] queryParams)
    {
        // Runs any SQL with optional parameters and returns all result sets in one DataSet. The
        // caller owns the returned DataSet.
        DataSet dataSet = new DataSet();

        // A new command is created per call, unlike the cached insert commands, and the using
        // block disposes it after the adapter has filled the DataSet.
        using (SQLiteCommand command = GetSQLiteCommand(query, queryParams))
        {
            // GetSQLiteCommand throws itself when the database is not open, so this check only
            // covers a null result.
            if (command == null)
                throw new System.ApplicationException("Can not create the query command");

            log.DebugFormat("SQLiteDatabase.ExecuteQuery: {0}", query);

            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter())
            {
                adapter.SelectCommand = command;
                // Fill adds one DataTable per result set. A statement that returns no rows still
                // produces a table with zero rows, while one that returns no result set at all
                // adds no table.
                adapter.Fill(dataSet);
            }
        }

        return dataSet;

    } // ExecuteQuery




    /// <summary>
    /// Executes the given query and returns the first record from the first table.
    /// 
    /// This is more efficient than just the ExecuteQuery method if you only need the single result.
    /// </summary>
    /// <param name="query"></param>
    /// <returns></returns>
    public DataRow ExecuteQueryFirstRowOnly(string query, params QueryParameter[] queryParams)
    {
        // Returns null when the query is null or empty, or when no table or no row comes back; in
        // the empty-query case the database is never touched.
        DataRow row = null;

        if (!String.IsNullOrEmpty(query))
            using (DataSet result = ExecuteQuery(query, queryParams))
            {
                // Every level is checked before indexing, so a query that yields nothing returns
                // null instead of throwing.
                if (result.Tables != null && result.Tables.Count > 0 && result.Tables[0].Rows != null && result.Tables[0].Rows.Count > 0)
                    row = result.Tables[0].Rows[0];
            }

        return row;

    } // ExecuteQueryFirstRowOnly


    /// <summary>
    /// Iterator method: the query does not run when this is called, only when enumeration first
    /// starts, and it runs again if the result is enumerated a second time.
    /// </summary>
    public IEnumerable<DataRow> ExecuteQueryEnumerable(string query, params QueryParameter[] queryParams)
    {
        // The DataSet is disposed when the foreach over the result completes or is stopped early,
        // because the iterator's Dispose runs the using block's cleanup.
        using (DataSet dataSet = ExecuteQuery(query, queryParams))
        {
            // Only the first table's rows are yielded; rows from any further result sets are
            // dropped.
            if (dataSet.Tables.Count > 0)
                foreach (DataRow dataRow in dataSet.Tables[0].Rows)
                    yield return dataRow;
        }
    }

#endregion


#region ExecuteScalar - 2012.

    /// <summary>
    /// Optimized execution of a query string and getting back only the first value
    /// </summary>
    /// 
    /// <param name="strQuery">Query string to be executed on database</param>
    /// <returns>Returns the first value returned by the query</returns>
    /// 
    /// <remarks>
    /// Optimized for excuting a scalar value with limited overhead - possibly leaves connection open after completion
    /// </remarks>
    public object ExecuteScalar(string strQuery, params QueryParameter[] queryparams)
    {
        // Returns the first column of the first row, or null when the query yields no rows; a
        // database NULL in that cell comes back as DBNull.Value, not null.
        object objectVal = null;

        using (SQLiteCommand command = GetSQLiteCommand(strQuery, queryparams))
        {
            if (command == null)
                throw new System.ApplicationException("Can not create the query command");

            log.DebugFormat("SQLiteDatabase.ExecuteScalar: {0}", strQuery);

            // The command is disposed by the using block as soon as the value has been read.
            objectVal = command.ExecuteScalar();
        }

        return objectVal;

    }

#endregion


#region ExecuteNonQuery - 2012.

    /// <summary>
    /// Optimized execution of a query string that does not return any results
    /// </summary>
    /// 
    /// <param name="strQuery">Query string to be executed on database</param>
    /// <returns>Returns the value returned by the last call to NCommand.ExecuteNonQuery</returns>
    /// 
    /// <remarks>
    /// Optimized for non querying returning executes
    /// </remarks>
    public int ExecuteNonQuery(string strQuery, params QueryParameter[] queryparams)
    {
        // Runs a statement that returns no rows and gives back the provider's count of affected
        // rows.
        SQLiteCommand command = null;
        command = GetSQLiteCommand(strQuery, queryparams);
        
        if (command == null)
            throw new System.ApplicationException("Can not create the query command");
            
        log.DebugFormat("SQLiteDatabase.ExecuteNonQuery: {0}", strQuery);

        // If execution throws, the Dispose call below is skipped and the exception propagates to
        // the caller.
        int intVal = command.ExecuteNonQuery();
        command.Dispose();
        return intVal;
    } // ExecuteNonQuery

#endregion

#region ExecuteReader() ... was:  ExecuteDataReader - 2012.

    /// <summary>
    /// Provides a .NET DataReader to extract the data returned by a query from the SQLite engine
    /// </summary>
    /// 
    /// <param name="strQuery">SQLite compliant query string</param>
    /// 
    /// <returns>System.Data.IDataReader</returns>
    public IDataReader ExecuteReader(string strQuery, params QueryParameter[] queryparams)
    {
        // Returns a live reader over the query results. The caller must read and dispose it,
        // because the reader is what keeps the results available.
        SQLiteCommand pCommand = null;

        pCommand = GetSQLiteCommand(strQuery, queryparams);
        if (pCommand == null)
            throw new System.ApplicationException("Can not create the query command");

        log.DebugFormat("SQLiteDatabase.ExecuteReader: {0}", strQuery);

        // The command is disposed immediately after the reader is created; the reader is returned
        // still open.
        SQLiteDataReader dataReader = pCommand.ExecuteReader();
        pCommand.Dispose();
       
        // RecordsAffected reports changed rows for data-modifying statements; for a plain SELECT
        // it is -1.
        log.DebugFormat("SQLiteDatabase.ExecuteReader: Finished. Affected Records count - {0}", dataReader.RecordsAffected);

        return dataReader;
    }

#endregion

#region GetSQLiteCommand - 2012-03-29
    /// <summary>
    /// Shared builder for the Execute* methods: it checks that the database is open and binds the
    /// supplied parameters to a new command.
    /// </summary>
    private SQLiteCommand GetSQLiteCommand(string strQuery, params QueryParameter[] queryparams)
    {
        // Both an open flag and a connection object are required, so a closed but non-null
        // connection is refused too.
        if (!this.IsOpen || this.Connection == null)
            throw new System.ApplicationException("Can not execute query. Database is not yet opened");

        // The command is attached to the shared connection but is not cached, so each caller
        // disposes its own command.
        SQLiteCommand pCommand = new SQLiteCommand(this.Connection);
        pCommand.CommandText = strQuery;

        // A null parameter array gives a command with no parameters, and null entries inside the
        // array are skipped.
        if (queryparams != null)
            foreach (QueryParameter param in queryparams)
                if (param != null)
                {
                    // Each parameter's name and value are written to the log. A parameter with no
                    // name is added without one, so it binds by position to a '?' placeholder; a
                    // named parameter binds to the matching @name or :name in the SQL.
                    log.Info("*** ParamName = " + param.ParamName + "; ParamValue = " + param.ParamValue);   // 2012.06.01

                    // most cases
                    if (param.ParamName == null)
                        pCommand.Parameters.Add(new SQLiteParameter() { Value = param.ParamValue });
                    else
                        pCommand.Parameters.Add(new SQLiteParameter(param.ParamName, param.ParamValue));
                }

        // The returned command is not executed here; the caller decides how to run it.
        return pCommand;
    }
#endregion


    #region CreateCommand

    /// <summary>
    /// Creates a SQLite command
    /// </summary>
    /// 
    /// <returns>System.Data.IDbCommand</returns>
    public IDbCommand CreateCommand()
    {
        // Unlike GetSQLiteCommand, this only requires a connection object and does not check that
        // the database is open.
        if (Connection == null)
            throw new NullReferenceException("this.Connection");

        // The returned command is bound to this instance's connection and has no text or
        // parameters; the caller fills and disposes it.
        return Connection.CreateCommand();
    }

 #endregion

    #region CreateParameter

    /// <summary>
    /// Creates a new parameter to use with a SQLite command
    /// </summary>
    /// 
    /// <param name="param">The paramter name to create</param>
    /// 
    /// <returns>System.Data.IDataParameter</returns>
    public IDataParameter CreateParameter(string param)
    {
        // Creates a parameter with a name only. Its value and type stay unset until the caller
        // assigns them, and it is not attached to any command.
        return new SQLiteParameter(param);
    }

    #endregion



    #region InsertSystemInformationItem - 2012.

    /// <summary>
    /// Inserts one system-information row through the SysInfoStrat merge strategy, then adds
    /// timeline entries for the system and install dates. It returns the ID the strategy gives
    /// back. Every field is optional, so callers can name just the fields they have.
    /// </summary>
    public long InsertSystemInformationItem(
        SQLiteDatabase.ItemSummary summary,
         ulong? availablephysicalmemory = null,
         string availablephysicalmemorydisplay = null,
         string biosdate = null,
         string biosversion = null,
         string domain = null,
         string hostname = null,
         DateTime? installdate = null,
         string loggedinuser = null,
         string machineName = null,
         string osbitness = null,
         string osbuild = null,
         string osstring = null,
         string patchlevel = null,
         string networkadapter = null,
         string processoridentity = null,
         string processortype = null,
         string productid = null,
         string productname = null,
         string organization = null,
         string owner = null,
         DateTime? systemdate = null,
         string systemdirectory = null,
         string timezonedst = null,
         string timezonestandard = null,
         ulong? totalphysicalmemory = null,
         string totalphysicalmemorydisplay = null,
         TimeSpan? uptime = null,
         string litmusscriptid = null,
         string containmentstate = null,
         TimeSpan? clockskew = null,
         string stateagentstatus = null,
         string primaryipaddress = null,
         string appversion = null,
         string appconfighash = null,
        string drives = null,
        string loggedonuser = null
        )
    {
        // The counter is advanced first, and the strategy receives that new candidate ID; the
        // value the strategy returns then replaces the counter.
        CurrentSystemInformationID++;

        // Starts at 0 and is bound to @itemsummaryid with that value; the strategy sets it through
        // its out argument, and only that later value reaches the timeline entries.
        long newItemSummaryID = 0;

        // The first read of the command property builds the command and also registers
        // SysInfoStrat, so the StrategyLookup access below depends on these assignments coming
        // first.
        InsertSystemInformationItemCommand.Parameters["@availablephysicalmemory"].Value = availablephysicalmemory;
        InsertSystemInformationItemCommand.Parameters["@availablephysicalmemoryasdisplayed"].Value = availablephysicalmemorydisplay;
        InsertSystemInformationItemCommand.Parameters["@biosdate"].Value = biosdate;
        InsertSystemInformationItemCommand.Parameters["@biosversion"].Value = biosversion;
        InsertSystemInformationItemCommand.Parameters["@domain"].Value = domain;
        InsertSystemInformationItemCommand.Parameters["@hostname"].Value = hostname;
        InsertSystemInformationItemCommand.Parameters["@installdate"].Value = installdate;
        InsertSystemInformationItemCommand.Parameters["@loggedinuser"].Value = loggedinuser;
        InsertSystemInformationItemCommand.Parameters["@machinename"].Value = machineName;
        InsertSystemInformationItemCommand.Parameters["@osbitness"].Value = osbitness;
        InsertSystemInformationItemCommand.Parameters["@osbuild"].Value = osbuild;
        InsertSystemInformationItemCommand.Parameters["@osstring"].Value = osstring;
        InsertSystemInformationItemCommand.Parameters["@patchlevel"].Value = patchlevel;
        InsertSystemInformationItemCommand.Parameters["@networkadapter"].Value = networkadapter;
        InsertSystemInformationItemCommand.Parameters["@processoridentity"].Value = processoridentity;
        InsertSystemInformationItemCommand.Parameters["@processortype"].Value = processortype;
        InsertSystemInformationItemCommand.Parameters["@productid"].Value = productid;
        InsertSystemInformationItemCommand.Parameters["@productname"].Value = productname;
        InsertSystemInformationItemCommand.Parameters["@organization"].Value = organization;
        InsertSystemInformationItemCommand.Parameters["@owner"].Value = owner;
        InsertSystemInformationItemCommand.Parameters["@systemdate"].Value = systemdate;
        InsertSystemInformationItemCommand.Parameters["@systemdirectory"].Value = systemdirectory;
        InsertSystemInformationItemCommand.Parameters["@timezonedst"].Value = timezonedst;
        InsertSystemInformationItemCommand.Parameters["@timezonestandard"].Value = timezonestandard;
        InsertSystemInformationItemCommand.Parameters["@totalphysicalmemory"].Value = totalphysicalmemory;
        InsertSystemInformationItemCommand.Parameters["@totalphysicalmemoryasdisplayed"].Value = totalphysicalmemorydisplay;
        InsertSystemInformationItemCommand.Parameters["@uptime"].Value = uptime;
        InsertSystemInformationItemCommand.Parameters["@litmusscriptid"].Value = litmusscriptid;
        InsertSystemInformationItemCommand.Parameters["@containmentstate"].Value = containmentstate;
        InsertSystemInformationItemCommand.Parameters["@clockskew"].Value = clockskew;
        InsertSystemInformationItemCommand.Parameters["@stateagentstatus"].Value = stateagentstatus;
        InsertSystemInformationItemCommand.Parameters["@primaryipaddress"].Value = primaryipaddress;
        InsertSystemInformationItemCommand.Parameters["@applicationversion"].Value = appversion;
        InsertSystemInformationItemCommand.Parameters["@applicationconfighash"].Value = appconfighash;
        // Values are set by name, so each name here must exist among the parameters that the
        // strategy's addParams created on the command.
        InsertSystemInformationItemCommand.Parameters["@itemsummaryid"].Value = newItemSummaryID;
        InsertSystemInformationItemCommand.Parameters["@drives"].Value = drives;
        InsertSystemInformationItemCommand.Parameters["@loggedonuser"].Value = loggedonuser;



        // HACK -- strategy
        CurrentSystemInformationID =
            StrategyLookup["SysInfoStrat"].InsertWithBloomFilter(
                CurrentSystemInformationID,
                InsertSystemInformationItemCommand,
                InsertItemSummary,
                summary,
                out newItemSummaryID,
                this
            );



        // Timeline entries are added only after the strategy call, because they need the
        // item-summary ID it hands back; a missing date adds no entry.
        if (systemdate.HasValue)
            InsertTimelineItem(systemdate, @"System/SystemDate", newItemSummaryID);

        if (installdate.HasValue)
            InsertTimelineItem(installdate, @"System/InstallDate", newItemSummaryID);

        // The strategy's result is returned, not necessarily the value the counter held before the
        // call.
        return CurrentSystemInformationID;
    }




    /// <summary>
    /// Lazy accessor for the system-information command; building it also registers SysInfoStrat in
    /// StrategyLookup as a side effect.
    /// </summary>
    private SQLiteCommand InsertSystemInformationItemCommand
    {
        get
        {
            if (!CommandLookup.ContainsKey("InsertSystemInformationItemCommand"))
                InitializeInsertSystemInformationItemCommand();

            return CommandLookup["InsertSystemInformationItemCommand"];
        }
    }

    // last modified: March 2012 - add new prepared command
    private void InitializeInsertSystemInformationItemCommand()
    {
        // With no connection, neither the command nor the strategy is registered, so the lookups
        // in InsertSystemInformationItem find no entries.
        if (this.Connection == null)
            return;

        // The command text and parameters come from the strategy, not from literal SQL in this
        // method.
        SQLiteCommand sqlCommand = this.Connection.CreateCommand();

        // define the Strategy object like in the InitializeInsertNetworkAdapterCommand below...
        sqlMergeStrat sysInfoStrat = new sqlMergeStrat();
        // The empty MergeComparisons list means no equality rules are configured for this table.
        sysInfoStrat.TargetTable = "SystemInformation";
        sysInfoStrat.MergeComparisons = new List<EqualityMergeRule>();
        string insertables = @"ID, AvailablePhysicalMemory, AvailablePhysicalMemoryAsDisplayed, BiosDate, BiosVersion, Domain, Hostname, InstallDate, LoggedInUser, MachineName, OsBitness, " +
            "OsBuild, OsString, PatchLevel, NetworkAdapter, ProcessorIdentity, ProcessorType, ProductID, ProductName, Organization, Owner, SystemDate, SystemDirectory, TimeZoneDST, " +
            "TimeZoneStandard, TotalPhysicalMemory, TotalPhysicalMemoryAsDisplayed, Uptime, LitmusScriptID, ContainmentState, ClockSkew, StateAgentStatus, " +
            "PrimaryIPAddress, ApplicationVersion, ApplicationConfigHash, ItemSummaryID, Drives, LoggedOnUser";

        // The column list must match the parameter names InsertSystemInformationItem assigns. For
        // example, adding a column here without also setting its parameter there leaves that
        // parameter unassigned.
        sqlCommand.CommandText = sysInfoStrat.MakeInsertCommandText(insertables);

        // create database parameters for the command
        sysInfoStrat.addParams(sqlCommand);
        // Init is called after the command text and parameters are in place, with null as its
        // argument.
        sysInfoStrat.Init(null);

        // Both the command and its strategy are cached, and the getter's ContainsKey test keeps
        // either from being registered twice.
        CommandLookup.Add("InsertSystemInformationItemCommand", sqlCommand);

        // adding strategy to the list of possible strategies
        StrategyLookup.Add("SysInfoStrat", sysInfoStrat);
    }

    #endregion  

    
    //-----------------------------------------------

    #region NetworkAdapter  

    #region InsertNetworkAdapter - 2012.

    public long InsertNetworkAdapter(
         string adapter,
         string description,
         DateTime? dhcpleaseexpires,
         DateTime? dhcpleaseobtained,
         string macaddress,
         long? systemid = null)
         
    {
        // The adapter ID is taken from its own counter. For example, if CurrentNetworkAdapterID is
        // 2, this row gets 3, and 3 is returned for use as networkid in the address, DHCP-server
        // and gateway inserts.
        long newID = ++CurrentNetworkAdapterID;
        // The current item-summary ID is read without being incremented, so the timeline entries
        // attach to the most recently created summary.
        long newItemSummaryID = CurrentItemSummaryID;

        InsertNetworkAdapterCommand.Parameters["@id"].Value = newID;
        InsertNetworkAdapterCommand.Parameters["@adapter"].Value = adapter;
        InsertNetworkAdapterCommand.Parameters["@description"].Value = description;
        InsertNetworkAdapterCommand.Parameters["@dhcpleaseexpires"].Value = dhcpleaseexpires;
        InsertNetworkAdapterCommand.Parameters["@dhcpleaseobtained"].Value = dhcpleaseobtained;
        InsertNetworkAdapterCommand.Parameters["@macaddress"].Value = macaddress;
        InsertNetworkAdapterCommand.Parameters["@systemid"].Value = systemid;

        // Unlike the system-information insert, this runs the command directly rather than through
        // the registered strategy.
        InsertNetworkAdapterCommand.ExecuteNonQuery();


        // add to timeline
        if (dhcpleaseexpires != null)
        {
            // Each DHCP lease date is added to the timeline only when present, under a fixed path
            // that identifies the field.
            InsertTimelineItem(dhcpleaseexpires, @"System/NetworkInfo/DHCPLeaseExpires", newItemSummaryID);
        }
        if (dhcpleaseobtained != null)
        {
            InsertTimelineItem(dhcpleaseobtained, @"System/NetworkInfo/DHCPLeaseObtained", newItemSummaryID);
        }

        // Returns the adapter ID even when no timeline entries were written.
        return newID;
    }


    /// <summary>
    /// The first read builds the command and registers NetworkAdapterStrat.
    /// </summary>
    private SQLiteCommand InsertNetworkAdapterCommand
    {
        get
        {
            if (!CommandLookup.ContainsKey("InsertNetworkAdapterCommand"))
                InitializeInsertNetworkAdapterCommand();

            return CommandLookup["InsertNetworkAdapterCommand"];
        }
    }

    // last modified: March 2012 - add new prepared command
    private void InitializeInsertNetworkAdapterCommand()
    {
        // With no connection, nothing is cached and no strategy is registered.
        if (this.Connection == null)
            return;

        SQLiteCommand sqlCommand = this.Connection.CreateCommand();


        // define the Strategy object
        sqlMergeStrat networkAdapterStrat = new sqlMergeStrat();
        networkAdapterStrat.TargetTable = "NetworkAdapters";
        networkAdapterStrat.MergeComparisons = new List<EqualityMergeRule>();
        // These columns must correspond to the parameter names InsertNetworkAdapter assigns, such
        // as @macaddress and @systemid.
        string insertables = " ID, Adapter, Description, DHCPLeaseExpires, DHCPLeaseObtained, MACAddress, SystemId";  // all fields to insert
        sqlCommand.CommandText = networkAdapterStrat.MakeInsertCommandText(insertables);

        // create database parameters for the command
        networkAdapterStrat.addParams(sqlCommand);
        // Init follows the same order as the system-information setup: command text, then
        // parameters, then Init.
        networkAdapterStrat.Init(null);

        CommandLookup.Add("InsertNetworkAdapterCommand", sqlCommand);


        // The strategy is stored under NetworkAdapterStrat, while the command goes into
        // CommandLookup under its own key.
        StrategyLookup.Add("NetworkAdapterStrat", networkAdapterStrat);

    }

    #endregion

    #region InsertNetworkAdapterIPAddress  

    /// <summary>
    /// Adds one IP address and subnet mask for an adapter, linked through networkid, which is the
    /// ID returned by InsertNetworkAdapter.
    /// </summary>
    public long InsertNetworkAdapterIPAddress(string ipaddress, string subnetmask, long? networkid = null)
    {
        long newID = ++CurrentNetworkAdapterIPAddressID;

        InsertNetworkAdapterIPAddressCommand.Parameters["@id"].Value = newID;
        InsertNetworkAdapterIPAddressCommand.Parameters["@ipaddress"].Value = ipaddress;
        InsertNetworkAdapterIPAddressCommand.Parameters["@subnetmask"].Value = subnetmask;
        InsertNetworkAdapterIPAddressCommand.Parameters["@networkid"].Value = networkid;

        // A null networkid is bound as is, so the row carries no adapter link.
        InsertNetworkAdapterIPAddressCommand.ExecuteNonQuery();

        return newID;
    }


    private SQLiteCommand InsertNetworkAdapterIPAddressCommand
    {
        get
        {
            if (!CommandLookup.ContainsKey("InsertNetworkAdapterIPAddressCommand"))
                InitializeInsertNetworkAdapterIPAddressCommand();

            return CommandLookup["InsertNetworkAdapterIPAddressCommand"];
        }
    }

    // last modified: April 2012 - add new prepared command
    private void InitializeInsertNetworkAdapterIPAddressCommand()
    {
        if (this.Connection == null)
            return;

        SQLiteCommand sqlCommand = this.Connection.CreateCommand();
        sqlCommand.CommandText = @"INSERT INTO NetworkAdapterIPAddresses
( ID, IPAddress, SubnetMask, NetworkAdapterID )
VALUES (
@id, @ipaddress, @subnetmask, @networkid );";

        // create database parameters for the command
        sqlCommand.Parameters.Add(new SQLiteParameter("@id"));
        sqlCommand.Parameters.Add(new SQLiteParameter("@ipaddress"));
        sqlCommand.Parameters.Add(new SQLiteParameter("@subnetmask"));
        sqlCommand.Parameters.Add(new SQLiteParameter("@networkid"));


        CommandLookup.Add("InsertNetworkAdapterIPAddressCommand", sqlCommand);
    }
    #endregion
    
    #region InsertNetworkAdapterDHCPServer  

    /// <summary>
    /// Adds one DHCP server address for an adapter, with an ID taken from its own counter, and
    /// returns that ID.
    /// </summary>
    public long InsertNetworkAdapterDHCPServer(string address, long? networkid = null)
    {
        long newID = ++CurrentNetworkAdapterDHCPServerID;

        InsertNetworkAdapterDHCPServerCommand.Parameters["@id"].Value = newID;
        InsertNetworkAdapterDHCPServerCommand.Parameters["@address"].Value = address;
        InsertNetworkAdapterDHCPServerCommand.Parameters["@networkid"].Value = networkid;

        // Each call reuses the cached command with the parameter values bound just above.
        InsertNetworkAdapterDHCPServerCommand.ExecuteNonQuery();

        return newID;
    }

    // last modified: March 2012 - add new prepared command
    private SQLiteCommand InsertNetworkAdapterDHCPServerCommand
    {
        get
        {
            if (!CommandLookup.ContainsKey("InsertNetworkAdapterDHCPServerCommand"))
                InitializeInsertNetworkAdapterDHCPServerCommand();

            return CommandLookup["InsertNetworkAdapterDHCPServerCommand"];
        }
    }

    // last modified: March 2012 - add new prepared command
    private void InitializeInsertNetworkAdapterDHCPServerCommand()
    {
        if (this.Connection == null)
            return;

        SQLiteCommand sqlCommand = this.Connection.CreateCommand();

        sqlCommand.CommandText = @"INSERT INTO NetworkAdapterDHCPServers
( ID, IPAddress, NetworkAdapterID )
VALUES (
@id, @address, @networkid );";

        // create database parameters for the command
        sqlCommand.Parameters.Add(new SQLiteParameter("@id"));
        sqlCommand.Parameters.Add(new SQLiteParameter("@address"));
        sqlCommand.Parameters.Add(new SQLiteParameter("@networkid"));


        CommandLookup.Add("InsertNetworkAdapterDHCPServerCommand", sqlCommand);
    }
    #endregion

    #region InsertNetworkAdapterIPGateway  

    /// <summary>
    /// Adds one gateway address for an adapter. Its ID counter is separate from the DHCP-server
    /// counter, so the two tables can hold the same ID values.
    /// </summary>
    public long InsertNetworkAdapterIPGateway(string address, long? networkid = null)
    {
        long newID = ++CurrentNetworkAdapterIPGatewayID;

        InsertNetworkAdapterIPGatewayCommand.Parameters["@id"].Value = newID;
        InsertNetworkAdapterIPGatewayCommand.Parameters["@address"].Value = address;
        InsertNetworkAdapterIPGatewayCommand.Parameters["@networkid"].Value = networkid;

        InsertNetworkAdapterIPGatewayCommand.ExecuteNonQuery();

        return newID;
    }


    private SQLiteCommand InsertNetworkAdapterIPGatewayCommand
    {
        get
        {
            // Same lazy build-once pattern as the other cached commands in this class.
            if (!CommandLookup.ContainsKey("InsertNetworkAdapterIPGatewayCommand"))
                InitializeInsertNetworkAdapterIPGatewayCommand();

            return CommandLookup["InsertNetworkAdapterIPGatewayCommand"];
        }
    }

    // last modified: March 2012 - add new prepared command
    private void InitializeInsertNetworkAdapterIPGatewayCommand()
    {
        if (this.Connection == null)
            return;

        SQLiteCommand sqlCommand = this.Connection.CreateCommand();
        // The address is bound from @address into the IPAddress column, and the adapter link goes
        // into NetworkAdapterID.
        sqlCommand.CommandText = @"INSERT INTO NetworkAdapterIPGateways
( ID, IPAddress, NetworkAdapterID )
VALUES (
@id, @address, @networkid );";

        // create database parameters for the command
        sqlCommand.Parameters.Add(new SQLiteParameter("@id"));
        sqlCommand.Parameters.Add(new SQLiteParameter("@address"));
        sqlCommand.Parameters.Add(new SQLiteParameter("@networkid"));


        // Cached once per instance; a second build for the same key is prevented by the getter's
        // ContainsKey check.
        CommandLookup.Add("InsertNetworkAdapterIPGatewayCommand", sqlCommand);
    }


    #endregion  // END NETWORK ADAPTERS

#endregion




}

}
