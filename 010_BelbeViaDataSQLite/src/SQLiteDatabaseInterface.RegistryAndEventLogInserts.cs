/*
 * Inserts registry, event-log and driver records into SQLite tables through parameterized INSERT
 * commands that are built once and then reused. Each command is created lazily: its property
 * getter calls an initializer on first access, which writes the SQL text, registers one named
 * parameter per placeholder and stores the command in a field. An insert method takes the next
 * value of a per-table ID counter, overwrites every parameter by name, runs the command and
 * returns the ID it assigned. The counters and the cached commands are shared state of the partial
 * class, so each insert depends on the counter's current value and on an open Connection.
 */
using System;
using System.ComponentModel;
using System.Data.SQLite;
using log4net;

namespace BelbeVia.Data.SQLite
{
    public partial class SQLiteDatabaseInterface : IDatabaseInterface, INotifyPropertyChanged, INotifyPropertyChanging, IDisposable
    {
        #region RegistryItems

        /// <summary>
        /// Every argument is optional and defaults to null, but the method assigns every parameter
        /// on each call, so a call that names only a few fields still clears whatever values an
        /// earlier call left in the reused command.
        /// </summary>
        public long InsertRegistryItem(string rowid = null, string hive = null, string keypath = null, DateTime? modified = null, int? numsubkey = null, int? numvalues = null, string path = null, long? reportedlength = null, string registrytype = null, string username = null, string valuename = null, byte[] value = null, long? auditresultid = null, long? persistenceid = null)
        {
            // The counter is pre-incremented, so a counter at 41 gives this row ID 42, and 42 is
            // both stored in the field and returned. The generated ID goes to @id, while the
            // caller's rowid string goes to the separate @rowid parameter. The increment happens
            // before execution, so if ExecuteNonQuery throws, that ID stays consumed and the next
            // call gets 43.
            long rowId = ++CurrentRegistryItemID;
            InsertRegistryItemCommand.Parameters["@id"].Value = rowId;
            InsertRegistryItemCommand.Parameters["@rowid"].Value = rowid;
            InsertRegistryItemCommand.Parameters["@hive"].Value = hive;
            InsertRegistryItemCommand.Parameters["@keypath"].Value = keypath;
            InsertRegistryItemCommand.Parameters["@modified"].Value = modified;
            InsertRegistryItemCommand.Parameters["@numsubkey"].Value = numsubkey;
            InsertRegistryItemCommand.Parameters["@numvalues"].Value = numvalues;
            InsertRegistryItemCommand.Parameters["@path"].Value = path;
            InsertRegistryItemCommand.Parameters["@reportedlength"].Value = reportedlength;
            InsertRegistryItemCommand.Parameters["@registrytype"].Value = registrytype;
            InsertRegistryItemCommand.Parameters["@username"].Value = username;
            InsertRegistryItemCommand.Parameters["@valuename"].Value = valuename;
            InsertRegistryItemCommand.Parameters["@value"].Value = value;
            InsertRegistryItemCommand.Parameters["@auditresultid"].Value = auditresultid;
            InsertRegistryItemCommand.Parameters["@persistenceid"].Value = persistenceid;
            // The affected-row count that ExecuteNonQuery returns is discarded. The caller only
            // learns the ID chosen in this method, not a value read back from the database.
            InsertRegistryItemCommand.ExecuteNonQuery();
            return rowId;
        }

        #endregion
        #region EventLogitems

        /// <summary>
        /// The command is built on first use and cached in insertEventLogitemCommand. If the
        /// initializer could not build it, the field stays null and the next access tries again.
        /// </summary>
        SQLiteCommand InsertEventLogitemCommand { get { if (insertEventLogitemCommand == null) InitializeInsertEventLogitemCommand(); return insertEventLogitemCommand; } }

        /// <summary>
        /// Builds the event-log INSERT once. The parameter names registered here must match the
        /// placeholders in the SQL text and the names InsertEventLogitem looks up, character for
        /// character.
        /// </summary>
        void InitializeInsertEventLogitemCommand()
        {
            // Without a connection the method returns before any command exists, so
            // insertEventLogitemCommand is left unset instead of holding a command bound to
            // nothing.
            if (Connection == null)
                return;
            SQLiteCommand command = Connection.CreateCommand();
            // There are 21 columns, and they pair with the 21 placeholders by position, so adding
            // a column means adding its placeholder at the same position. Placeholder names need
            // not match column names: @index feeds EventLogIndex, and
            // @correlationrelatedcctivityid feeds CorrelationRelatedActivityId.
            command.CommandText = "INSERT INTO EventLogitems(" +
                " ID, RowId, Blob, Category, CategoryNum, CorrelationActivityID, CorrelationRelatedActivityId, EID, ExecutionProcessId, ExecutionThreadId, GenTime, EventLogIndex, Log, Machine, Message, Reserved, Source, Type, User, WriteTime, AuditResultId" +
                ")VALUES ( " +
                "@id, @rowid, @blob, @category, @categorynum, @correlationactivityid, @correlationrelatedcctivityid, @eid, @executionprocessid, @executionthreadid, @gentime, @index, @log, @machine, @message, @reserved, @source, @type, @user, @writetime, @auditresultid);";
            // Each parameter is created with only a name and no value. InsertEventLogitem fills in
            // every value before each execution.
            command.Parameters.Add(new SQLiteParameter("@id"));
            command.Parameters.Add(new SQLiteParameter("@rowid"));
            command.Parameters.Add(new SQLiteParameter("@blob"));
            command.Parameters.Add(new SQLiteParameter("@category"));
            command.Parameters.Add(new SQLiteParameter("@categorynum"));
            command.Parameters.Add(new SQLiteParameter("@correlationactivityid"));
            command.Parameters.Add(new SQLiteParameter("@correlationrelatedcctivityid"));
            command.Parameters.Add(new SQLiteParameter("@eid"));
            command.Parameters.Add(new SQLiteParameter("@executionprocessid"));
            command.Parameters.Add(new SQLiteParameter("@executionthreadid"));
            command.Parameters.Add(new SQLiteParameter("@gentime"));
            command.Parameters.Add(new SQLiteParameter("@index"));
            command.Parameters.Add(new SQLiteParameter("@log"));
            command.Parameters.Add(new SQLiteParameter("@machine"));
            command.Parameters.Add(new SQLiteParameter("@message"));
            command.Parameters.Add(new SQLiteParameter("@reserved"));
            command.Parameters.Add(new SQLiteParameter("@source"));
            command.Parameters.Add(new SQLiteParameter("@type"));
            command.Parameters.Add(new SQLiteParameter("@user"));
            command.Parameters.Add(new SQLiteParameter("@writetime"));
            command.Parameters.Add(new SQLiteParameter("@auditresultid"));
            // The field is assigned only after the text and all 21 parameters are in place, so the
            // getter never hands out a half-built command.
            insertEventLogitemCommand = command;
        }


        /// <summary>
        /// This follows the same pattern as InsertRegistryItem: all 20 caller values are optional,
        /// every parameter is overwritten on each call, and the method returns the ID it generated.
        /// The two DateTime? arguments, gentime and writetime, go straight into the parameters
        /// unchanged.
        /// </summary>
        public long InsertEventLogitem(string rowid = null, byte[] blob = null, string category = null, long? categorynum = null, string correlationactivityid = null, string correlationrelatedcctivityid = null, long? eid = null, string executionprocessid = null, string executionthreadid = null, DateTime? gentime = null, long? index = null, string log = null, string machine = null, string message = null, long? reserved = null, string source = null, string type = null, string user = null, DateTime? writetime = null, long? auditresultid = null)
        {
            // CurrentEventLogitemID is a separate counter from the registry counter, so IDs rise
            // independently per table. Two event-log inserts starting from 7 get 8 and 9, no
            // matter how many registry rows were inserted between them.
            long rowId = ++CurrentEventLogitemID;
            // Each access goes through the lazy property, so the first lookup here is what
            // triggers InitializeInsertEventLogitemCommand.
            InsertEventLogitemCommand.Parameters["@id"].Value = rowId;
            InsertEventLogitemCommand.Parameters["@rowid"].Value = rowid;
            InsertEventLogitemCommand.Parameters["@blob"].Value = blob;
            InsertEventLogitemCommand.Parameters["@category"].Value = category;
            InsertEventLogitemCommand.Parameters["@categorynum"].Value = categorynum;
            InsertEventLogitemCommand.Parameters["@correlationactivityid"].Value = correlationactivityid;
            // The lookup uses the same spelling that was registered in the initializer. A
            // different spelling here would not find the parameter that was added there.
            InsertEventLogitemCommand.Parameters["@correlationrelatedcctivityid"].Value = correlationrelatedcctivityid;
            InsertEventLogitemCommand.Parameters["@eid"].Value = eid;
            InsertEventLogitemCommand.Parameters["@executionprocessid"].Value = executionprocessid;
            InsertEventLogitemCommand.Parameters["@executionthreadid"].Value = executionthreadid;
            InsertEventLogitemCommand.Parameters["@gentime"].Value = gentime;
            InsertEventLogitemCommand.Parameters["@index"].Value = index;
            InsertEventLogitemCommand.Parameters["@log"].Value = log;
            InsertEventLogitemCommand.Parameters["@machine"].Value = machine;
            InsertEventLogitemCommand.Parameters["@message"].Value = message;
            InsertEventLogitemCommand.Parameters["@reserved"].Value = reserved;
            InsertEventLogitemCommand.Parameters["@source"].Value = source;
            InsertEventLogitemCommand.Parameters["@type"].Value = type;
            InsertEventLogitemCommand.Parameters["@user"].Value = user;
            InsertEventLogitemCommand.Parameters["@writetime"].Value = writetime;
            InsertEventLogitemCommand.Parameters["@auditresultid"].Value = auditresultid;
            // The command runs once per call with the values bound above. The result count is
            // ignored and rowId is returned, as in the registry insert.
            InsertEventLogitemCommand.ExecuteNonQuery();
            return rowId;
        }

        #endregion
        #region DriverItems

        /// <summary>
        /// This uses the same lazy pattern as the event-log command: insertDriverItemCommand is
        /// built on first access, and it is retried while Connection is null.
        /// </summary>
        SQLiteCommand InsertDriverItemCommand { get { if (insertDriverItemCommand == null) InitializeInsertDriverItemCommand(); return insertDriverItemCommand; } }

        /// <summary>
        /// Builds the driver INSERT with 46 columns: an ID and RowId, certificate, name, hash and
        /// signature fields, driver entry points and image base and size, 28 IrpMJ dispatch
        /// columns, and AuditResultId.
        /// </summary>
        void InitializeInsertDriverItemCommand()
        {
            // The early return leaves the cached field null, just as in the event-log initializer.
            if (Connection == null)
                return;
            SQLiteCommand command = Connection.CreateCommand();
            // Columns and placeholders pair by position, and IrpMJQueryEa comes after IrpMJWrite
            // rather than among the other Query columns, so any new column must be placed at the
            // same position in both lists. The placeholder list is spelled in lower case, for
            // example @irpmjflushbuffers against column IrpMjFlushBuffers.
            command.CommandText = @"INSERT INTO DriverItems(" +
            @" ID, RowId, CertificateIssuer, CertificateSubject, DriverName, Md5Sum, Sha1Sum, Sha256Sum, SignatureDescription, SignatureExists, SignatureVerified, DriverInit, DriverObjectAddress, DriverStartIo, DriverUnload, ImageBase, ImageSize, IrpMJCleanup, IrpMJClose, IrpMJCreate, IrpMJCreateMailslot, IrpMJCreateNamedPipe, IrpMJDeviceChange, IrpMJDeviceControl, IrpMJDirectoryControl, IrpMJFileSystemControl, IrpMjFlushBuffers, IrpMJInternalDeviceControl, IrpMJLockControl, IrpMJPnp, IrpMJPower, IrpMJQueryInformation, IrpMJQueryQuota, IrpMJQuerySecurity, IrpMJQueryVolumeInformation, IrpMJRead, IrpMJSetEa, IrpMJSetInformation, IrpMJSetQuota, IrpMJSetSecurity, IrpMJSetVolumeInformation, IrpMJShutdown, IrpMJSystemControl, IrpMJWrite, IrpMJQueryEa, AuditResultId" +
            @")VALUES ( " +
            @"@id, @rowid, @certificateissuer, @certificatesubject, @drivername, @md5sum, @sha1sum, @sha256sum, @signaturedescription, @signatureexists, @signatureverified, @driverinit, @driverobjectaddress, @driverstartio, @driverunload, @imagebase, @imagesize, @irpmjcleanup, @irpmjclose, @irpmjcreate, @irpmjcreatemailslot, @irpmjcreatenamedpipe, @irpmjdevicechange, @irpmjdevicecontrol, @irpmjdirectorycontrol, @irpmjfilesystemcontrol, @irpmjflushbuffers, @irpmjinternaldevicecontrol, @irpmjlockcontrol, @irpmjpnp, @irpmjpower, @irpmjqueryinformation, @irpmjqueryquota, @irpmjquerysecurity, @irpmjqueryvolumeinformation, @irpmjread, @irpmjsetea, @irpmjsetinformation, @irpmjsetquota, @irpmjsetsecurity, @irpmjsetvolumeinformation, @irpmjshutdown, @irpmjsystemcontrol, @irpmjwrite, @irpmjqueryea, @auditresultid);";
            // The 46 parameters are added in the same order as the placeholders. Each one carries
            // only a name until a value is assigned before execution.
            command.Parameters.Add(new SQLiteParameter("@id"));
            command.Parameters.Add(new SQLiteParameter("@rowid"));
            command.Parameters.Add(new SQLiteParameter("@certificateissuer"));
            command.Parameters.Add(new SQLiteParameter("@certificatesubject"));
            command.Parameters.Add(new SQLiteParameter("@drivername"));
            command.Parameters.Add(new SQLiteParameter("@md5sum"));
            command.Parameters.Add(new SQLiteParameter("@sha1sum"));
            command.Parameters.Add(new SQLiteParameter("@sha256sum"));
            command.Parameters.Add(new SQLiteParameter("@signaturedescription"));
            command.Parameters.Add(new SQLiteParameter("@signatureexists"));
            command.Parameters.Add(new SQLiteParameter("@signatureverified"));
            command.Parameters.Add(new SQLiteParameter("@driverinit"));
            command.Parameters.Add(new SQLiteParameter("@driverobjectaddress"));
            command.Parameters.Add(new SQLiteParameter("@driverstartio"));
            command.Parameters.Add(new SQLiteParameter("@driverunload"));
            command.Parameters.Add(new SQLiteParameter("@imagebase"));
            command.Parameters.Add(new SQLiteParameter("@imagesize"));
            command.Parameters.Add(new SQLiteParameter("@irpmjcleanup"));
            command.Parameters.Add(new SQLiteParameter("@irpmjclose"));
            command.Parameters.Add(new SQLiteParameter("@irpmjcreate"));
            command.Parameters.Add(new SQLiteParameter("@irpmjcreatemailslot"));
            command.Parameters.Add(new SQLiteParameter("@irpmjcreatenamedpipe"));
            command.Parameters.Add(new SQLiteParameter("@irpmjdevicechange"));
            command.Parameters.Add(new SQLiteParameter("@irpmjdevicecontrol"));
            command.Parameters.Add(new SQLiteParameter("@irpmjdirectorycontrol"));
            command.Parameters.Add(new SQLiteParameter("@irpmjfilesystemcontrol"));
            command.Parameters.Add(new SQLiteParameter("@irpmjflushbuffers"));
            command.Parameters.Add(new SQLiteParameter("@irpmjinternaldevicecontrol"));
            command.Parameters.Add(new SQLiteParameter("@irpmjlockcontrol"));
            command.Parameters.Add(new SQLiteParameter("@irpmjpnp"));
            command.Parameters.Add(new SQLiteParameter("@irpmjpower"));
            command.Parameters.Add(new SQLiteParameter("@irpmjqueryinformation"));
            command.Parameters.Add(new SQLiteParameter("@irpmjqueryquota"));
            command.Parameters.Add(new SQLiteParameter("@irpmjquerysecurity"));
            command.Parameters.Add(new SQLiteParameter("@irpmjqueryvolumeinformation"));
            command.Parameters.Add(new SQLiteParameter("@irpmjread"));
            command.Parameters.Add(new SQLiteParameter("@irpmjsetea"));
            command.Parameters.Add(new SQLiteParameter("@irpmjsetinformation"));
            command.Parameters.Add(new SQLiteParameter("@irpmjsetquota"));
            command.Parameters.Add(new SQLiteParameter("@irpmjsetsecurity"));
            command.Parameters.Add(new SQLiteParameter("@irpmjsetvolumeinformation"));
            command.Parameters.Add(new SQLiteParameter("@irpmjshutdown"));
            command.Parameters.Add(new SQLiteParameter("@irpmjsystemcontrol"));
            command.Parameters.Add(new SQLiteParameter("@irpmjwrite"));
            command.Parameters.Add(new SQLiteParameter("@irpmjqueryea"));
            command.Parameters.Add(new SQLiteParameter("@auditresultid"));
            // The field is stored last, after all 46 parameters are registered. Later accesses of
            // InsertDriverItemCommand reuse this same command object.
            insertDriverItemCommand = command;
        }
        #endregion
    }
}
