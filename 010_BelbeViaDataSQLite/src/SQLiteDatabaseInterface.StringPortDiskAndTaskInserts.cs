/*
 * Inserts rows into SQLite tables for string list items, ports, disk items, partition infos, task
 * items and triggers. Each table has one reusable parameterized INSERT command created on the
 * shared Connection. For most tables a private getter builds the command on first use, through an
 * Initialize method that sets the SQL text and registers every named parameter once. Each public
 * Insert method advances that table's in-memory ID counter, binds the new ID and its arguments by
 * parameter name, runs ExecuteNonQuery and returns the ID. Callers link rows by passing a returned
 * ID into a later insert, such as a disk item ID into InsertPartitionInfo or a task item ID into
 * InsertTrigger.
 */
using System;
using System.Data.SQLite;
using System.Collections.Generic;
using BelbeVia.Core;

namespace BelbeVia.Data.SQLite
{
    public partial class SQLiteDatabaseInterface : IDatabaseInterface
    {
        #region - StringListItem -

        /// <summary>
        /// Builds the StringListItems INSERT once, so later inserts only rebind values. The SQL
        /// names eleven columns and eleven matching placeholders, and each placeholder gets one
        /// SQLiteParameter below with no value yet.
        /// </summary>
        private void InitializeInsertStringCommand()
        {
            // Without a connection nothing is built and insertStringCommand keeps its current
            // value, so this method can run again once Connection is set.
            if (Connection == null) return;


            // The command is tied to this Connection and is created here once, so it can be reused
            // by every InsertString call instead of being rebuilt for each row.
            insertStringCommand = Connection.CreateCommand();
            // The SQL is joined from fixed literals only. Every row value reaches SQLite through
            // the named parameters, not through this text.
            insertStringCommand.CommandText =
                "INSERT INTO StringListItems("
                    + " ID, StringValue"
                    + ", PEInfoAnomaliesId"
                    + ", PEInfoExportsId"
                    + ", SectionId"
                    + ", ModuleId"
                    + ", DriverId"
                    + ", FileItemId"
                    + ", ProcStringsID"
                    + ", ProcAnomaliesId"
                    + ", DriverAnomaliesId"
                +")"
                +"VALUES ("
                    + " @id, @strval"
                    + ", @peanomalid"
                    + ", @peexportid"
                    + ", @sectionid"
                    + ", @moduleid"
                    + ", @driverid"
                    + ", @fileid"
                    + ", @procstringsid"
                    + ", @procanomalid"
                    + ", @driveranomalid"
                + ");"
                ;
            // Parameters are registered under the names used in CommandText, and InsertString
            // looks each one up by that exact name. Renaming a placeholder therefore means
            // renaming it in the SQL, here, and in the matching setter.
            insertStringCommand.Parameters.Add(new SQLiteParameter("@id"));
            insertStringCommand.Parameters.Add(new SQLiteParameter("@strval"));
            insertStringCommand.Parameters.Add(new SQLiteParameter("@peanomalid"));
            insertStringCommand.Parameters.Add(new SQLiteParameter("@peexportid"));
            insertStringCommand.Parameters.Add(new SQLiteParameter("@sectionid"));
            insertStringCommand.Parameters.Add(new SQLiteParameter("@moduleid"));
            insertStringCommand.Parameters.Add(new SQLiteParameter("@driverid"));
            insertStringCommand.Parameters.Add(new SQLiteParameter("@fileid"));
            insertStringCommand.Parameters.Add(new SQLiteParameter("@procstringsid"));
            insertStringCommand.Parameters.Add(new SQLiteParameter("@procanomalid"));
            insertStringCommand.Parameters.Add(new SQLiteParameter("@driveranomalid"));
        }

        /// <summary>
        /// Inserts one StringListItems row holding value and its optional parent IDs, and returns
        /// the ID assigned to the row. Every parent ID defaults to null, so a caller can name only
        /// the owning one, e.g. InsertString(s, sectionid: 7).
        /// </summary>
        public long InsertString(
            string value
            , long? peanomalid = null
            , long? peexportid = null
            , long? sectionid = null
            , long? moduleid = null
            , long? driverid = null
            , long? fileid = null
            , long? procstringsid = null
            , long? procanomalid = null
            , long? serviceanomaliesid = null
            , long? servicedescriptionid = null
            , long? driveranomalid = null
            , long? reghiveanomalid = null
            , long? useranomalid = null
            , long? registryanomaliesid = null
            , long? registrytextvalueid = null
            , long? prefetchanomalid = null
            , long? prefetchaccessedfileid = null
            , long? sysrestoreanomalid = null
            , long? sysrestorereghiveid = null
            , long? urlhistoryanomalid = null
            , long? cookiehistoryanomalid = null
            , long? formhistoryanomalid = null
            , long? filedownloadhistoryanomalid = null
            , long? routeentryanomalid = null
            , long? arpentryanomalid = null
            , long? dnsentryanomalid = null
            , long? recorddataanomalid = null
            , long? recorddatastringid = null
            , long? recorddatatypeid = null
            , long? recorddatawinserveripv4id = null
            , long? moduleanomalid = null
            , long? volumeanomalid = null
            , long? taskanomalid = null
            , long? portanomalid = null
            , long? hookanomalid = null
            , long? eventloganomalid = null
            , long? eventlogmessageid = null
            , long? persistenceanomalid = null
            )
        {
            // IDs come from the in-memory counter, not from the database. With
            // CurrentStringListItemID at 41, the row gets ID 42 and the counter is left at 42. The
            // counter advances before the insert runs, so an exception from ExecuteNonQuery still
            // uses up that number.
            long newID = ++CurrentStringListItemID;

            // Every bound parameter is overwritten on each call, so no value carries over from the
            // previous row inserted with the same command.
            InsertStringCommand.Parameters["@id"].Value = newID;

            // A null string or a null long? argument is stored in Value as a null reference,
            // because a null nullable boxes to null.
            InsertStringCommand.Parameters["@strval"].Value = value;
            InsertStringCommand.Parameters["@peanomalid"].Value = peanomalid;
            InsertStringCommand.Parameters["@peexportid"].Value = peexportid;
            InsertStringCommand.Parameters["@sectionid"].Value = sectionid;
            InsertStringCommand.Parameters["@moduleid"].Value = moduleid;
            InsertStringCommand.Parameters["@driverid"].Value = driverid;
            InsertStringCommand.Parameters["@fileid"].Value = fileid;
            InsertStringCommand.Parameters["@procstringsid"].Value = procstringsid;
            InsertStringCommand.Parameters["@procanomalid"].Value = procanomalid;
            InsertStringCommand.Parameters["@driveranomalid"].Value = driveranomalid;

            // Runs the INSERT on Connection. The affected-row count it returns is discarded.
            InsertStringCommand.ExecuteNonQuery();

            // Returns the ID that was written to the ID column; it is not read back from the
            // database.
            return newID;
        }
        #endregion

        #region - PortAuditStuff -

        #region - PortEntry -

        /// <summary>
        /// Builds the Ports insert command on first access and returns the same instance
        /// afterwards. While Connection is null, the field stays null, this getter returns null,
        /// and a later access tries again.
        /// </summary>
        private SQLiteCommand InsertPortCommand
        {
            get
            {
                // The null check makes the Initialize call happen only until the field has been
                // set once.
                if (insertPortCommand == null)
                    InitializeInsertPortCommand();

                return insertPortCommand;
            }
        }

        /// <summary>
        /// Prepares the Ports INSERT with fourteen columns, fourteen placeholders and one
        /// registered parameter per placeholder.
        /// </summary>
        private void InitializeInsertPortCommand()
        {
            // With no connection the method returns early and leaves insertPortCommand unset.
            if (Connection == null)
                return;

            insertPortCommand = Connection.CreateCommand();
            // SQLite pairs the column list with the VALUES list by position, so both lists must
            // keep the same order. For example, the fourth column, ProcessName, takes the fourth
            // placeholder, @ProcessName.
            insertPortCommand.CommandText =
                "INSERT INTO Ports("
                     + " ID"
                     + ", RowId"
                     + ", Pid"
                     + ", ProcessName"
                     + ", Path"
                     + ", State"
                     + ", CreationTime"
                     + ", LocalIP"
                     + ", LocalPort"
                     + ", RemoteIP"
                     + ", RemotePort"
                     + ", Protocol"
                     + ", AuditResultId"
                     + ", ProcessId"
                 + ")"
                 + "VALUES ("
                     + " @id"
                     + ", @RowId"
                     + ", @Pid"
                     + ", @ProcessName"
                     + ", @Path"
                     + ", @State"
                     + ", @CreationTime"
                     + ", @LocalIP"
                     + ", @LocalPort"
                     + ", @RemoteIP"
                     + ", @RemotePort"
                     + ", @Protocol"
                     + ", @AuditResultId"
                     + ", @ProcessId"
                 + ");"
                 ;
            // Registers the parameters under lowercase names; the setters in InsertPort use these
            // same lowercase names.
            insertPortCommand.Parameters.Add(new SQLiteParameter("@id"));
            insertPortCommand.Parameters.Add(new SQLiteParameter("@rowid"));
            insertPortCommand.Parameters.Add(new SQLiteParameter("@pid"));
            insertPortCommand.Parameters.Add(new SQLiteParameter("@processname"));
            insertPortCommand.Parameters.Add(new SQLiteParameter("@path"));
            insertPortCommand.Parameters.Add(new SQLiteParameter("@state"));
            insertPortCommand.Parameters.Add(new SQLiteParameter("@creationtime"));
            insertPortCommand.Parameters.Add(new SQLiteParameter("@localip"));
            insertPortCommand.Parameters.Add(new SQLiteParameter("@localport"));
            insertPortCommand.Parameters.Add(new SQLiteParameter("@remoteip"));
            insertPortCommand.Parameters.Add(new SQLiteParameter("@remoteport"));
            insertPortCommand.Parameters.Add(new SQLiteParameter("@protocol"));
            insertPortCommand.Parameters.Add(new SQLiteParameter("@auditresultid"));
            insertPortCommand.Parameters.Add(new SQLiteParameter("@processid"));

        }
        /// <summary>
        /// Inserts one Ports row and returns its new ID. Every argument is optional, so any column
        /// the caller does not name is bound as null.
        /// </summary>
        public long InsertPort(
            string rowid = null
            , uint? pid = null
            , string processname = null
            , string path = null
            , string state = null
            , DateTime? creationtime = null
            , string localip = null
            , uint? localport = null
            , string remoteip = null
            , uint? remoteport = null
            , string protocol = null
            , long? auditresultid = null
            , long? processid = null
                                   )
        {
            // Same counter scheme as the other inserts: CurrentPortID is pre-incremented, so with
            // a counter of 0 the first port gets ID 1.
            long newID = ++CurrentPortID;

            InsertPortCommand.Parameters["@id"].Value = newID;

            InsertPortCommand.Parameters["@rowid"].Value = rowid;
            // pid is widened from uint to long before binding. Any uint fits in a long, so
            // 4294967295 is bound as 4294967295. A null pid stays null rather than turning into 0.
            InsertPortCommand.Parameters["@pid"].Value = (pid != null) ? (long?)pid.GetValueOrDefault() : null;
            InsertPortCommand.Parameters["@processname"].Value = processname;
            InsertPortCommand.Parameters["@path"].Value = path;
            InsertPortCommand.Parameters["@state"].Value = state;
            // creationtime is boxed as a DateTime or left null. How it is stored is left to the
            // SQLite provider's DateTime handling.
            InsertPortCommand.Parameters["@creationtime"].Value = creationtime;
            InsertPortCommand.Parameters["@localip"].Value = localip;
            // localport and remoteport are bound as boxed uint values or null, with no conversion
            // here.
            InsertPortCommand.Parameters["@localport"].Value = localport;
            InsertPortCommand.Parameters["@remoteip"].Value = remoteip;
            InsertPortCommand.Parameters["@remoteport"].Value = remoteport;
            InsertPortCommand.Parameters["@protocol"].Value = protocol;
            InsertPortCommand.Parameters["@auditresultid"].Value = auditresultid;
            InsertPortCommand.Parameters["@processid"].Value = processid;

            // A single ExecuteNonQuery writes the whole port row using the values bound above.
            InsertPortCommand.ExecuteNonQuery();

            return newID;
        }
        #endregion

        #endregion

        #region - NTFS -

        #region - DiskItem -

        /// <summary>
        /// Same lazy pattern as InsertPortCommand: the command is built on first access if
        /// Connection is set, then reused for every InsertDiskItem call.
        /// </summary>
        private SQLiteCommand InsertDiskItemCommand
        {
            get
            {
                if (insertDiskItemCommand == null)
                    InitializeInsertDiskItemCommand();

                return insertDiskItemCommand;
            }
        }

        /// <summary>
        /// Prepares the five-column DiskItems INSERT and registers its five parameters.
        /// </summary>
        private void InitializeInsertDiskItemCommand()
        {
            if (Connection == null)
                return;

            insertDiskItemCommand = Connection.CreateCommand();
            // The column list and the VALUES list pair by position. DiskSize, the fourth entry,
            // takes @disksize, the fourth placeholder.
            insertDiskItemCommand.CommandText =
                "INSERT INTO DiskItems("
                     + " ID"
                     + ", RowId"
                     + ", DiskName"
                     + ", DiskSize"
                     + ", AuditResultId"
                 + ")"
                 + "VALUES ("
                     + " @id"
                     + ", @rowid"
                     + ", @diskname"
                     + ", @disksize"
                     + ", @auditresultid"
                 + ");"
                 ;
            insertDiskItemCommand.Parameters.Add(new SQLiteParameter("@id"));
            insertDiskItemCommand.Parameters.Add(new SQLiteParameter("@rowid"));
            insertDiskItemCommand.Parameters.Add(new SQLiteParameter("@diskname"));
            insertDiskItemCommand.Parameters.Add(new SQLiteParameter("@disksize"));
            insertDiskItemCommand.Parameters.Add(new SQLiteParameter("@auditresultid"));
        }

        /// <summary>
        /// Inserts one DiskItems row and returns its ID. That ID can be passed as diskitemid to
        /// InsertPartitionInfo so partition rows carry this disk's ID, which means the disk row has
        /// to be inserted first.
        /// </summary>
        public long InsertDiskItem(
              string rowid = null
            , string diskname = null
            , ulong? disksize = null
            , long? auditresultid = null
            )
        {
            // CurrentDiskItemID is pre-incremented, so the number returned is the one now held by
            // the counter.
            long newID = ++CurrentDiskItemID;

            InsertDiskItemCommand.Parameters["@id"].Value = newID;

            InsertDiskItemCommand.Parameters["@rowid"].Value = rowid;
            InsertDiskItemCommand.Parameters["@diskname"].Value = diskname;
            // disksize is cast from ulong to long. Sizes up to long.MaxValue keep their value,
            // e.g. 500107862016 stays 500107862016. In the default unchecked context, a size of
            // 2^63 or more comes out negative. A null size stays null.
            InsertDiskItemCommand.Parameters["@disksize"].Value = (disksize != null) ? (long?)disksize.GetValueOrDefault() : null;
            InsertDiskItemCommand.Parameters["@auditresultid"].Value = auditresultid;

            // Writes the disk row. The affected-row count is ignored.
            InsertDiskItemCommand.ExecuteNonQuery();

            return newID;
        }
        #endregion

        #region - PartitionInfo -

        /// <summary>
        /// Builds the PartitionInfos insert command on first access when Connection is set, and
        /// reuses it afterwards.
        /// </summary>
        private SQLiteCommand InsertPartitionInfoCommand
        {
            get
            {
                if (insertPartitionInfoCommand == null)
                    InitializeInsertPartitionInfoCommand();

                return insertPartitionInfoCommand;
            }
        }

        /// <summary>
        /// Prepares the seven-column PartitionInfos INSERT with one registered parameter per
        /// placeholder.
        /// </summary>
        private void InitializeInsertPartitionInfoCommand()
        {
            if (Connection == null)
                return;

            insertPartitionInfoCommand = Connection.CreateCommand();
            // The last column, DiskItemID, takes the last placeholder, @diskitemid, which stores
            // the link to the parent disk row.
            insertPartitionInfoCommand.CommandText =
                "INSERT INTO PartitionInfos("
                     + " ID"
                     + ", RowId"
                     + ", PartitionLength"
                     + ", PartitionNumber"
                     + ", PartitionOffset"
                     + ", PartitionType"
                     + ", DiskItemID"
                 + ")"
                 + "VALUES ("
                     + " @id"
                     + ", @rowid"
                     + ", @partitionlength"
                     + ", @partitionnumber"
                     + ", @partitionoffset"
                     + ", @partitiontype"
                     + ", @diskitemid"
                 + ");"
                 ;
            insertPartitionInfoCommand.Parameters.Add(new SQLiteParameter("@id"));
            insertPartitionInfoCommand.Parameters.Add(new SQLiteParameter("@rowid"));
            insertPartitionInfoCommand.Parameters.Add(new SQLiteParameter("@partitionlength"));
            insertPartitionInfoCommand.Parameters.Add(new SQLiteParameter("@partitionnumber"));
            insertPartitionInfoCommand.Parameters.Add(new SQLiteParameter("@partitionoffset"));
            insertPartitionInfoCommand.Parameters.Add(new SQLiteParameter("@partitiontype"));
            insertPartitionInfoCommand.Parameters.Add(new SQLiteParameter("@diskitemid"));
        }

        /// <summary>
        /// Inserts one PartitionInfos row and returns its new ID. The PascalCase argument names are
        /// bound to the lowercase placeholders below.
        /// </summary>
        public long InsertPartitionInfo(
              string rowid = null
            , ulong? PartitionLength = null
            , int? PartitionNumber = null
            , ulong? PartitionOffset = null
            , string PartitionType = null
            , long? diskitemid = null
            )
        {
            // The same pre-increment counter scheme as the other inserts supplies the partition
            // ID.
            long newID = ++CurrentPartitionInfoID;

            InsertPartitionInfoCommand.Parameters["@id"].Value = newID;

            InsertPartitionInfoCommand.Parameters["@rowid"].Value = rowid;
            // Length and offset get the same ulong-to-long cast as disk size, with null kept as
            // null. For example, an offset of 1048576 is bound as 1048576.
            InsertPartitionInfoCommand.Parameters["@partitionlength"].Value = (PartitionLength != null) ? (long?)PartitionLength.GetValueOrDefault() : null;
            InsertPartitionInfoCommand.Parameters["@partitionoffset"].Value = (PartitionOffset != null) ? (long?)PartitionOffset.GetValueOrDefault() : null;
            // Parameters are looked up by name, so setting @partitionoffset before
            // @partitionnumber, in a different order than the SQL, does not change which column
            // receives which value.
            InsertPartitionInfoCommand.Parameters["@partitionnumber"].Value = PartitionNumber;
            InsertPartitionInfoCommand.Parameters["@partitiontype"].Value = PartitionType;
            // diskitemid fills DiskItemID. Passing the value returned by InsertDiskItem gives this
            // partition that disk row's ID.
            InsertPartitionInfoCommand.Parameters["@diskitemid"].Value = diskitemid;

            InsertPartitionInfoCommand.ExecuteNonQuery();

            return newID;
        }
        #endregion

        #endregion

        #region - Task -
        #region - TaskItem -

        /// <summary>
        /// Builds the TaskItems insert command on first access when Connection is set, and returns
        /// the cached instance after that.
        /// </summary>
        private SQLiteCommand InsertTaskItemCommand
        {
            get
            {
                if (insertTaskItemCommand == null)
                    InitializeInsertTaskItemCommand();

                return insertTaskItemCommand;
            }
        }

        /// <summary>
        /// Prepares the TaskItems INSERT, the widest here: thirty columns matched by thirty
        /// placeholders and thirty registered parameters.
        /// </summary>
        private void InitializeInsertTaskItemCommand()
        {
            if (Connection == null)
                return;

            insertTaskItemCommand = Connection.CreateCommand();
            // With thirty entries on each side, the two lists must be edited together. Adding a
            // column means adding its placeholder at the same position, and also a parameter
            // below.
            insertTaskItemCommand.CommandText =
                "INSERT INTO TaskItems("
                     + " ID"
                     + ", RowId"
                     + ", AccountLogonType"
                     + ", AccountName"
                     + ", AccountRunLevel"
                     + ", ApplicationName"
                     + ", CertificateIssuer"
                     + ", CertificateSubject"
                     + ", Comment"
                     + ", Creator"
                     + ", Flags"
                     + ", Md5Sum"
                     + ", Name"
                     + ", Parameters"
                     + ", Priority"
                     + ", Sha1Sum"
                     + ", Sha256Sum"
                     + ", SignatureDescription"
                     + ", Status"
                     + ", VirtualPath"
                     + ", WorkingDirectory"
                     + ", MostRecentRunTime"
                     + ", CreationDate"
                     + ", NextRunTime"
                     + ", MaxRunTime"
                     + ", SignatureExists"
                     + ", SignatureVerified"
                     + ", ExitCode"
                     + ", WorkItemData"
                     + ", AuditResultId"

                 + ")"
                 + "VALUES ("
                     + " @id"
                     + ", @rowid"
                     + ", @accountlogontype"
                     + ", @accountname"
                     + ", @accountrunlevel"
                     + ", @applicationname"
                     + ", @certificateissuer"
                     + ", @certificatesubject"
                     + ", @comment"
                     + ", @creator"
                     + ", @flags"
                     + ", @md5sum"
                     + ", @name"
                     + ", @parameters"
                     + ", @priority"
                     + ", @sha1sum"
                     + ", @sha256sum"
                     + ", @signaturedescription"
                     + ", @status"
                     + ", @virtualpath"
                     + ", @workingdirectory"
                     + ", @mostrecentruntime"
                     + ", @creationdate"
                     + ", @nextruntime"
                     + ", @maxruntime"
                     + ", @signatureexists"
                     + ", @signatureverified"
                     + ", @exitcode"
                     + ", @workitemdata"
                     + ", @auditresultid"
                 + ");"
                 ;
            // Registration follows the column order, but values are bound by name, so the order
            // here does not decide which column a value lands in.
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@id"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@rowid"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@accountlogontype"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@accountname"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@accountrunlevel"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@applicationname"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@certificateissuer"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@certificatesubject"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@comment"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@creator"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@flags"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@md5sum"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@name"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@parameters"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@priority"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@sha1sum"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@sha256sum"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@signaturedescription"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@status"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@virtualpath"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@workingdirectory"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@mostrecentruntime"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@creationdate"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@nextruntime"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@maxruntime"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@signatureexists"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@signatureverified"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@exitcode"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@workitemdata"));
            insertTaskItemCommand.Parameters.Add(new SQLiteParameter("@auditresultid"));
        }

        /// <summary>
        /// Inserts one TaskItems row and returns its ID. That ID can be passed as taskitemid to
        /// InsertTrigger for each trigger that belongs to the task.
        /// </summary>
        public long InsertTaskItem(
            string rowid = null
            , string accountlogontype = null
            , string accountname = null
            , string accountrunlevel = null
            , string applicationname = null
            , string certificateissuer = null
            , string certificatesubject = null
            , string comment = null
            , string creator = null
            , string flags = null
            , string md5sum = null
            , string name = null
            , string parameters = null
            , string priority = null
            , string sha1sum = null
            , string sha256sum = null
            , string signaturedescription = null
            , string status = null
            , string virtualpath = null
            , string workingdirectory = null
            , DateTime? mostrecentruntime = null
            , DateTime? creationdate = null
            , DateTime? nextruntime = null
            , TimeSpan? maxruntime = null
            , bool? signatureexists = null
            , bool? signatureverified = null
            , long? exitcode = null
            , byte[] workitemdata = null
            , long? auditresultid = null
            )
        {
            // The task ID comes from CurrentTaskItemID, advanced before the insert runs, just as
            // for the other tables.
            long newID = ++CurrentTaskItemID;

            InsertTaskItemCommand.Parameters["@id"].Value = newID;

            // String fields, including the hash sums and flags, are bound exactly as given. No
            // trimming, case change or format check happens here.
            InsertTaskItemCommand.Parameters["@rowid"].Value = rowid;
            InsertTaskItemCommand.Parameters["@accountlogontype"].Value = accountlogontype;
            InsertTaskItemCommand.Parameters["@accountname"].Value = accountname;
            InsertTaskItemCommand.Parameters["@accountrunlevel"].Value = accountrunlevel;
            InsertTaskItemCommand.Parameters["@applicationname"].Value = applicationname;
            InsertTaskItemCommand.Parameters["@certificateissuer"].Value = certificateissuer;
            InsertTaskItemCommand.Parameters["@certificatesubject"].Value = certificatesubject;
            InsertTaskItemCommand.Parameters["@comment"].Value = comment;
            InsertTaskItemCommand.Parameters["@creator"].Value = creator;
            InsertTaskItemCommand.Parameters["@flags"].Value = flags;
            InsertTaskItemCommand.Parameters["@md5sum"].Value = md5sum;
            InsertTaskItemCommand.Parameters["@name"].Value = name;
            InsertTaskItemCommand.Parameters["@parameters"].Value = parameters;
            InsertTaskItemCommand.Parameters["@priority"].Value = priority;
            InsertTaskItemCommand.Parameters["@sha1sum"].Value = sha1sum;
            InsertTaskItemCommand.Parameters["@sha256sum"].Value = sha256sum;
            InsertTaskItemCommand.Parameters["@signaturedescription"].Value = signaturedescription;
            InsertTaskItemCommand.Parameters["@status"].Value = status;
            InsertTaskItemCommand.Parameters["@virtualpath"].Value = virtualpath;
            InsertTaskItemCommand.Parameters["@workingdirectory"].Value = workingdirectory;
            // The DateTime?, TimeSpan?, bool? and long? arguments are boxed as they are, with null
            // staying null. Conversion to SQLite storage is left to the provider.
            InsertTaskItemCommand.Parameters["@mostrecentruntime"].Value = mostrecentruntime;
            InsertTaskItemCommand.Parameters["@creationdate"].Value = creationdate;
            InsertTaskItemCommand.Parameters["@nextruntime"].Value = nextruntime;
            InsertTaskItemCommand.Parameters["@maxruntime"].Value = maxruntime;
            InsertTaskItemCommand.Parameters["@signatureexists"].Value = signatureexists;
            InsertTaskItemCommand.Parameters["@signatureverified"].Value = signatureverified;
            InsertTaskItemCommand.Parameters["@exitcode"].Value = exitcode;
            // workitemdata is bound as the byte array reference itself, or null.
            InsertTaskItemCommand.Parameters["@workitemdata"].Value = workitemdata;
            InsertTaskItemCommand.Parameters["@auditresultid"].Value = auditresultid;

            // One ExecuteNonQuery per task writes the whole row. Its row count is ignored.
            InsertTaskItemCommand.ExecuteNonQuery();

            return newID;
        }
        #endregion

        #region - Trigger -

        /// <summary>
        /// Builds the Triggers insert command on first access when Connection is set, and reuses it
        /// for later InsertTrigger calls.
        /// </summary>
        private SQLiteCommand InsertTriggerCommand
        {
            get
            {
                if (insertTriggerCommand == null)
                    InitializeInsertTriggerCommand();

                return insertTriggerCommand;
            }
        }

        /// <summary>
        /// Prepares the twelve-column Triggers INSERT with one registered parameter per
        /// placeholder.
        /// </summary>
        private void InitializeInsertTriggerCommand()
        {
            if (Connection == null)
                return;

            insertTriggerCommand = Connection.CreateCommand();
            // The final column, TaskID, is paired with the final placeholder, @taskid, which
            // carries the owning task's ID.
            insertTriggerCommand.CommandText =
                "INSERT INTO Triggers("
                     + " ID"
                     + ", Begin"
                     + ", End"
                     + ", Enabled"
                     + ", Frequency"
                     + ", MaxRunTime"
                     + ", SessionChangeType"
                     + ", Subscription"
                     + ", Username"
                     + ", ValueQueries"
                     + ", Delay"
                     + ", TaskID"
                 + ")"
                 + "VALUES ("
                     + " @id"
                     + ", @begin"
                     + ", @end"
                     + ", @enabled"
                     + ", @frequency"
                     + ", @maxruntime"
                     + ", @sessionchangetype"
                     + ", @subscription"
                     + ", @username"
                     + ", @valuequeries"
                     + ", @delay"
                     + ", @taskid"
                 + ");"
                 ;
            insertTriggerCommand.Parameters.Add(new SQLiteParameter("@id"));
            insertTriggerCommand.Parameters.Add(new SQLiteParameter("@begin"));
            insertTriggerCommand.Parameters.Add(new SQLiteParameter("@end"));
            insertTriggerCommand.Parameters.Add(new SQLiteParameter("@enabled"));
            insertTriggerCommand.Parameters.Add(new SQLiteParameter("@frequency"));
            insertTriggerCommand.Parameters.Add(new SQLiteParameter("@maxruntime"));
            insertTriggerCommand.Parameters.Add(new SQLiteParameter("@sessionchangetype"));
            insertTriggerCommand.Parameters.Add(new SQLiteParameter("@subscription"));
            insertTriggerCommand.Parameters.Add(new SQLiteParameter("@username"));
            insertTriggerCommand.Parameters.Add(new SQLiteParameter("@valuequeries"));
            insertTriggerCommand.Parameters.Add(new SQLiteParameter("@delay"));
            insertTriggerCommand.Parameters.Add(new SQLiteParameter("@taskid"));
        }

        /// <summary>
        /// Inserts one Triggers row and returns its new ID. Every field is optional, and taskitemid
        /// supplies the task the trigger belongs to.
        /// </summary>
        public long InsertTrigger(
            DateTime? begin = null
            , DateTime? end = null
            , bool? enabled = null
            , string frequency = null
            , TimeSpan? maxruntime = null
            , string sessionchangetype = null
            , string subscription = null
            , string username = null
            , string valuequeries = null
            , TimeSpan? delay = null
            , long? taskitemid = null
            )
        {
            // CurrentTriggerID is pre-incremented, so IDs keep rising across all triggers,
            // whatever task they belong to.
            long newID = ++CurrentTriggerID;

            InsertTriggerCommand.Parameters["@id"].Value = newID;

            InsertTriggerCommand.Parameters["@begin"].Value = begin;
            InsertTriggerCommand.Parameters["@end"].Value = end;
            InsertTriggerCommand.Parameters["@enabled"].Value = enabled;
            InsertTriggerCommand.Parameters["@frequency"].Value = frequency;
            // maxruntime, like delay below, is a TimeSpan? bound as a boxed TimeSpan or null.
            InsertTriggerCommand.Parameters["@maxruntime"].Value = maxruntime;
            InsertTriggerCommand.Parameters["@sessionchangetype"].Value = sessionchangetype;
            InsertTriggerCommand.Parameters["@subscription"].Value = subscription;
            InsertTriggerCommand.Parameters["@username"].Value = username;
            InsertTriggerCommand.Parameters["@valuequeries"].Value = valuequeries;
            InsertTriggerCommand.Parameters["@delay"].Value = delay;
            // The argument taskitemid goes into @taskid and so into the TaskID column. This is the
            // only binding in this method where the argument name and the parameter name differ.
            InsertTriggerCommand.Parameters["@taskid"].Value = taskitemid;

            // Writes the trigger row and discards the affected-row count.
            InsertTriggerCommand.ExecuteNonQuery();

            return newID;
        }
        #endregion

        #region - TaskAction -

        /// <summary>
        /// Builds the task action insert command through InitializeInsertTaskActionCommand on first
        /// access, then returns the cached instance.
        /// </summary>
        private SQLiteCommand InsertTaskActionCommand
        {
            get
            {
                if (insertTaskActionCommand == null)
                    InitializeInsertTaskActionCommand();

                return insertTaskActionCommand;
            }
        }
        #endregion

        #endregion
    }
}
