/*
 * Writes rows into five SQLite tables through cached, parameterized INSERT commands: TaskActions,
 * DigitalSignatureInfos, ServiceItems, Hooks and RegistryItems. Each table follows the same
 * lifecycle. On first access, a private property builds its command through an Initialize method,
 * which attaches every named parameter once. The public Insert method then takes the next ID from
 * a per-table counter, overwrites every parameter value and runs the statement. IDs are assigned
 * in memory rather than by the database, so each Insert call returns the new row's key at once,
 * and that key can be passed into later inserts as an argument such as taskactionid or
 * auditresultid.
 */
using System;

using System.Data.SQLite;

namespace BelbeVia.Data.SQLite
{
    public partial class SQLiteDatabaseInterface : IDatabaseInterface
    {
        /// <summary>
        /// Builds the TaskActions insert and stores it in insertTaskActionCommand, which
        /// InsertTaskAction reaches through InsertTaskActionCommand. Parameters are created with
        /// names only, so the statement holds no values until an insert call sets them.
        /// </summary>
        private void InitializeInsertTaskActionCommand()
        {
            // Without a connection no command can be created, so the method returns early and
            // leaves insertTaskActionCommand as it was.
            if (Connection == null)
            {
                return;
            }

            // The command is created from the connection current at this moment and then cached,
            // so every later TaskActions insert runs on this same connection object.
            var cmd = Connection.CreateCommand();
            // Columns and VALUES pair up by position, while the Parameters.Add calls below and the
            // assignments in InsertTaskAction address values by name. Adding a column means adding
            // it in all four places with identical parameter spelling; today there are 22 columns
            // and 22 placeholders.
            cmd.CommandText = @"INSERT INTO TaskActions( ID, ActionType, COMClassId, COMData, EmailAttachments, EmailBCC, EmailBody, EmailCC, EmailFrom, EmailReplyTo, EmailServer, EmailSubject, EmailTo, ExecArguments, ExecProgramMd5sum, ExecProgramPath, ExecProgramSha1sum, ExecProgramSha256sum, ExecWorkingDirectory, ShowMessageBody, ShowMessageTitle, TaskID)VALUES ( @id, @actiontype, @comclassid, @comdata, @emailattachments, @emailbcc, @emailbody, @emailcc, @emailfrom, @emailreplyto, @emailserver, @emailsubject, @emailto, @execarguments, @execprogrammd5sum, @execprogrampath, @execprogramsha1sum, @execprogramsha256sum, @execworkingdirectory, @showmessagebody, @showmessagetitle, @taskid);";
            cmd.Parameters.Add(new SQLiteParameter("@id"));
            cmd.Parameters.Add(new SQLiteParameter("@actiontype"));
            cmd.Parameters.Add(new SQLiteParameter("@comclassid"));
            cmd.Parameters.Add(new SQLiteParameter("@comdata"));
            cmd.Parameters.Add(new SQLiteParameter("@emailattachments"));
            cmd.Parameters.Add(new SQLiteParameter("@emailbcc"));
            cmd.Parameters.Add(new SQLiteParameter("@emailbody"));
            cmd.Parameters.Add(new SQLiteParameter("@emailcc"));
            cmd.Parameters.Add(new SQLiteParameter("@emailfrom"));
            cmd.Parameters.Add(new SQLiteParameter("@emailreplyto"));
            cmd.Parameters.Add(new SQLiteParameter("@emailserver"));
            cmd.Parameters.Add(new SQLiteParameter("@emailsubject"));
            cmd.Parameters.Add(new SQLiteParameter("@emailto"));
            cmd.Parameters.Add(new SQLiteParameter("@execarguments"));
            cmd.Parameters.Add(new SQLiteParameter("@execprogrammd5sum"));
            cmd.Parameters.Add(new SQLiteParameter("@execprogrampath"));
            cmd.Parameters.Add(new SQLiteParameter("@execprogramsha1sum"));
            cmd.Parameters.Add(new SQLiteParameter("@execprogramsha256sum"));
            cmd.Parameters.Add(new SQLiteParameter("@execworkingdirectory"));
            cmd.Parameters.Add(new SQLiteParameter("@showmessagebody"));
            cmd.Parameters.Add(new SQLiteParameter("@showmessagetitle"));
            cmd.Parameters.Add(new SQLiteParameter("@taskid"));


            // Assigned only after all 22 parameters are attached, so the cached field never holds
            // a half-built command.
            insertTaskActionCommand = cmd;

        }

        /// <summary>
        /// Inserts one TaskActions row and returns its ID. Every argument defaults to null, so a
        /// caller names only the fields that apply, for example InsertTaskAction(actiontype: a,
        /// execprogrampath: p, taskid: 3), and the remaining parameters get null values.
        /// </summary>
        public long InsertTaskAction(String actiontype = null, String comclassid = null, String comdata = null, String emailattachments = null, String emailbcc = null, String emailbody = null, String emailcc = null, String emailfrom = null, String emailreplyto = null, String emailserver = null, String emailsubject = null, String emailto = null, String execarguments = null, String execprogrammd5sum = null, String execprogrampath = null, String execprogramsha1sum = null, String execprogramsha256sum = null, String execworkingdirectory = null, String showmessagebody = null, String showmessagetitle = null, long? taskid = null)
        {
            // Pre-increment: with CurrentTaskActionID at 41, the row gets ID 42 and the counter is
            // left at 42 for the next call. The counter advances before the statement runs, so if
            // ExecuteNonQuery throws, the next call does not reuse that ID.
            long id = ++CurrentTaskActionID;

            // Every one of the 22 parameters is set on each call, overwriting the previous
            // insert's values on this shared command. Leaving one out would repeat the last row's
            // value for that column.
            InsertTaskActionCommand.Parameters["@id"].Value = id;
            InsertTaskActionCommand.Parameters["@actiontype"].Value = actiontype;
            InsertTaskActionCommand.Parameters["@comclassid"].Value = comclassid;
            InsertTaskActionCommand.Parameters["@comdata"].Value = comdata;
            InsertTaskActionCommand.Parameters["@emailattachments"].Value = emailattachments;
            InsertTaskActionCommand.Parameters["@emailbcc"].Value = emailbcc;
            InsertTaskActionCommand.Parameters["@emailbody"].Value = emailbody;
            InsertTaskActionCommand.Parameters["@emailcc"].Value = emailcc;
            InsertTaskActionCommand.Parameters["@emailfrom"].Value = emailfrom;
            InsertTaskActionCommand.Parameters["@emailreplyto"].Value = emailreplyto;
            InsertTaskActionCommand.Parameters["@emailserver"].Value = emailserver;
            InsertTaskActionCommand.Parameters["@emailsubject"].Value = emailsubject;
            InsertTaskActionCommand.Parameters["@emailto"].Value = emailto;
            InsertTaskActionCommand.Parameters["@execarguments"].Value = execarguments;
            InsertTaskActionCommand.Parameters["@execprogrammd5sum"].Value = execprogrammd5sum;
            InsertTaskActionCommand.Parameters["@execprogrampath"].Value = execprogrampath;
            InsertTaskActionCommand.Parameters["@execprogramsha1sum"].Value = execprogramsha1sum;
            InsertTaskActionCommand.Parameters["@execprogramsha256sum"].Value = execprogramsha256sum;
            InsertTaskActionCommand.Parameters["@execworkingdirectory"].Value = execworkingdirectory;
            InsertTaskActionCommand.Parameters["@showmessagebody"].Value = showmessagebody;
            InsertTaskActionCommand.Parameters["@showmessagetitle"].Value = showmessagetitle;
            InsertTaskActionCommand.Parameters["@taskid"].Value = taskid;

            // The affected-row count is not checked; a failed insert shows up as an exception
            // thrown from ExecuteNonQuery.
            InsertTaskActionCommand.ExecuteNonQuery();

            // The returned value is the ID just written, so callers can pass it as the
            // taskactionid argument of InsertTaskActionDigitalSignatureInfo without reading it
            // back from the database.
            return id;
        }

        /// <summary>
        /// Builds the signature-info insert on first access and hands back the cached command
        /// afterwards.
        /// </summary>
        private SQLiteCommand InsertTaskActionDigitalSignatureInfoCommand
        {
            get
            {
                // If Connection was null at the first attempt, the field stays null. The getter
                // then retries on every access and returns null until a connection exists, and
                // InsertTaskActionDigitalSignatureInfo would throw NullReferenceException when it
                // reads Parameters.
                if (insertTaskActionDigitalSignatureInfoCommand == null)
                {
                    InitializeInsertTaskActionDigitalSignatureInfoCommand();
                }

                return insertTaskActionDigitalSignatureInfoCommand;
            }
        }

        /// <summary>
        /// Builds the DigitalSignatureInfos insert once; its parameters start without values, which
        /// InsertTaskActionDigitalSignatureInfo sets before each run.
        /// </summary>
        private void InitializeInsertTaskActionDigitalSignatureInfoCommand()
        {
            if (Connection == null)
            {
                return;
            }

            var cmd = Connection.CreateCommand();
            // Seven columns map to seven placeholders by position. The last placeholder is spelled
            // @taskActionId in mixed case, and the Parameters.Add call and the assignment in
            // InsertTaskActionDigitalSignatureInfo repeat that spelling exactly.
            cmd.CommandText = @"INSERT INTO DigitalSignatureInfos( ID, SignatureExists, SignatureVerified, Description, CertificateIssuer, CertificateSubject, TaskActionID)VALUES ( @id, @signatureexists, @signatureverified, @description, @certificateissuer, @certificatesubject, @taskActionId);";
            cmd.Parameters.Add(new SQLiteParameter("@id"));
            cmd.Parameters.Add(new SQLiteParameter("@signatureexists"));
            cmd.Parameters.Add(new SQLiteParameter("@signatureverified"));
            cmd.Parameters.Add(new SQLiteParameter("@description"));
            cmd.Parameters.Add(new SQLiteParameter("@certificateissuer"));
            cmd.Parameters.Add(new SQLiteParameter("@certificatesubject"));
            cmd.Parameters.Add(new SQLiteParameter("@taskActionId"));

            insertTaskActionDigitalSignatureInfoCommand = cmd;
        }

        /// <summary>
        /// Inserts one DigitalSignatureInfos row. The two bool? arguments each carry three states
        /// (true, false or null), and taskactionid is stored in the TaskActionID column, for
        /// example an ID returned by InsertTaskAction.
        /// </summary>
        public long InsertTaskActionDigitalSignatureInfo(bool? signatureexists = null, bool? signatureverified = null, String description = null, String certificateissuer = null, String certificatesubject = null, long? taskactionid = null)
        {
            // Uses its own counter, separate from the task action IDs. The ID of a signature row
            // and that of its task action are independent numbers; they are tied together only
            // through the TaskActionID column.
            long id = ++CurrentTaskActionDigitalSignatureInfoID;

            InsertTaskActionDigitalSignatureInfoCommand.Parameters["@id"].Value = id;
            InsertTaskActionDigitalSignatureInfoCommand.Parameters["@signatureexists"].Value = signatureexists;
            InsertTaskActionDigitalSignatureInfoCommand.Parameters["@signatureverified"].Value = signatureverified;
            InsertTaskActionDigitalSignatureInfoCommand.Parameters["@description"].Value = description;
            InsertTaskActionDigitalSignatureInfoCommand.Parameters["@certificateissuer"].Value = certificateissuer;
            InsertTaskActionDigitalSignatureInfoCommand.Parameters["@certificatesubject"].Value = certificatesubject;
            // The argument is lowercase taskactionid, but the key used here is written exactly as
            // in the Parameters.Add call, @taskActionId.
            InsertTaskActionDigitalSignatureInfoCommand.Parameters["@taskActionId"].Value = taskactionid;

            InsertTaskActionDigitalSignatureInfoCommand.ExecuteNonQuery();

            return id;
        }

        /// <summary>
        /// Builds the ServiceItems insert on first access; while Connection is null it returns
        /// null, just like the signature command getter.
        /// </summary>
        private SQLiteCommand InsertServiceItemCommand
        {
            get
            {
                if (insertServiceItemCommand == null)
                {
                    InitializeInsertServiceItemCommand();
                }

                return insertServiceItemCommand;
            }
        }

        /// <summary>
        /// Builds the widest insert in this file, with 30 columns, and caches it in
        /// insertServiceItemCommand.
        /// </summary>
        private void InitializeInsertServiceItemCommand()
        {
            if (Connection == null)
            {
                return;
            }

            var cmd = Connection.CreateCommand();
            // The placeholders @pathsignaturesxists and @servicedlldignatureexists are spelled the
            // same way here, in Parameters.Add and in InsertServiceItem, so a rename must touch
            // all three. By position, the 25th placeholder fills PathSignatureExists and the 27th
            // fills ServiceDllSignatureExists.
            cmd.CommandText = @"INSERT INTO ServiceItems( ID, RowId, PID, Arguments, DescriptiveName, Mode, Name, Path,  PathCertificateIssuer, PathCertificateSubject, PathSignatureDescription, ServiceDLL, ServiceDllCertificateIssuer, ServiceDllCertificateSubject, ServiceDllSignatureDescription, StartedAs, Status, Type, PathMd5Sum, PathSha1Sum, PathSha256Sum, ServiceDllMd5Sum, ServiceDllSha1Sum, ServiceDllSha256Sum, PathSignatureExists, PathSignatureVerified, ServiceDllSignatureExists, ServiceDllSignatureVerified, AuditResultId, PersistenceId)VALUES ( @id, @rowid, @pid, @arguments, @descriptivename, @mode, @name, @path,  @pathcertificateissuer, @pathcertificatesubject, @pathsignaturedescription, @servicedll, @servicedllcertificateissuer, @servicedllcertificatesubject, @servicedllsignaturedescription, @startedas, @status, @type, @pathmd5sum, @pathSha1Sum, @pathsha256sum, @servicedllmd5sum, @servicedllsha1sum, @servicedllsha256sum, @pathsignaturesxists, @pathsignatureverified, @servicedlldignatureexists, @servicedllsignatureverified, @auditresultid, @persistenceid);";
            cmd.Parameters.Add(new SQLiteParameter("@id"));
            cmd.Parameters.Add(new SQLiteParameter("@rowid"));
            cmd.Parameters.Add(new SQLiteParameter("@pid"));
            cmd.Parameters.Add(new SQLiteParameter("@arguments"));
            cmd.Parameters.Add(new SQLiteParameter("@descriptivename"));
            cmd.Parameters.Add(new SQLiteParameter("@mode"));
            cmd.Parameters.Add(new SQLiteParameter("@name"));
            cmd.Parameters.Add(new SQLiteParameter("@path"));
            cmd.Parameters.Add(new SQLiteParameter("@pathcertificateissuer"));
            cmd.Parameters.Add(new SQLiteParameter("@pathcertificatesubject"));
            cmd.Parameters.Add(new SQLiteParameter("@pathsignaturedescription"));
            cmd.Parameters.Add(new SQLiteParameter("@servicedll"));
            cmd.Parameters.Add(new SQLiteParameter("@servicedllcertificateissuer"));
            cmd.Parameters.Add(new SQLiteParameter("@servicedllcertificatesubject"));
            cmd.Parameters.Add(new SQLiteParameter("@servicedllsignaturedescription"));
            cmd.Parameters.Add(new SQLiteParameter("@startedas"));
            cmd.Parameters.Add(new SQLiteParameter("@status"));
            cmd.Parameters.Add(new SQLiteParameter("@type"));
            cmd.Parameters.Add(new SQLiteParameter("@pathmd5sum"));
            cmd.Parameters.Add(new SQLiteParameter("@pathSha1Sum"));
            cmd.Parameters.Add(new SQLiteParameter("@pathsha256sum"));
            cmd.Parameters.Add(new SQLiteParameter("@servicedllmd5sum"));
            cmd.Parameters.Add(new SQLiteParameter("@servicedllsha1sum"));
            cmd.Parameters.Add(new SQLiteParameter("@servicedllsha256sum"));
            cmd.Parameters.Add(new SQLiteParameter("@pathsignaturesxists"));
            cmd.Parameters.Add(new SQLiteParameter("@pathsignatureverified"));
            cmd.Parameters.Add(new SQLiteParameter("@servicedlldignatureexists"));
            cmd.Parameters.Add(new SQLiteParameter("@servicedllsignatureverified"));
            cmd.Parameters.Add(new SQLiteParameter("@auditresultid"));
            cmd.Parameters.Add(new SQLiteParameter("@persistenceid"));

            insertServiceItemCommand = cmd;

        }

        /// <summary>
        /// Inserts one ServiceItems row. rowid is a caller-supplied string stored in the RowId
        /// column, separate from the numeric ID that this method assigns itself; auditresultid and
        /// persistenceid are stored as given.
        /// </summary>
        public long InsertServiceItem(string rowid = null, long? pid = null, String arguments = null, String descriptivename = null, String mode = null, String name = null, String path = null, String pathcertificateissuer = null, String pathcertificatesubject = null, String pathsignaturedescription = null, String servicedll = null, String servicedllcertificateissuer = null, String servicedllcertificatesubject = null, String servicedllsignaturedescription = null, String startedas = null, String status = null, String type = null, String pathmd5sum = null, String pathSha1Sum = null, String pathsha256sum = null, String servicedllmd5sum = null, String servicedllsha1sum = null, String servicedllsha256sum = null, bool? pathsignaturesxists = null, bool? pathsignatureverified = null, bool? servicedlldignatureexists = null, bool? servicedllsignatureverified = null, long? auditresultid = null, long? persistenceid = null)
        {
            // Same pre-increment scheme as the other tables: a counter at 0 gives ID 1 and is left
            // at 1.
            long id = ++CurrentServiceItemID;

            InsertServiceItemCommand.Parameters["@id"].Value = id;
            InsertServiceItemCommand.Parameters["@rowid"].Value = rowid;
            InsertServiceItemCommand.Parameters["@pid"].Value = pid;
            InsertServiceItemCommand.Parameters["@arguments"].Value = arguments;
            InsertServiceItemCommand.Parameters["@descriptivename"].Value = descriptivename;
            InsertServiceItemCommand.Parameters["@mode"].Value = mode;
            InsertServiceItemCommand.Parameters["@name"].Value = name;
            InsertServiceItemCommand.Parameters["@path"].Value = path;
            InsertServiceItemCommand.Parameters["@pathcertificateissuer"].Value = pathcertificateissuer;
            InsertServiceItemCommand.Parameters["@pathcertificatesubject"].Value = pathcertificatesubject;
            InsertServiceItemCommand.Parameters["@pathsignaturedescription"].Value = pathsignaturedescription;
            InsertServiceItemCommand.Parameters["@servicedll"].Value = servicedll;
            InsertServiceItemCommand.Parameters["@servicedllcertificateissuer"].Value = servicedllcertificateissuer;
            InsertServiceItemCommand.Parameters["@servicedllcertificatesubject"].Value = servicedllcertificatesubject;
            InsertServiceItemCommand.Parameters["@servicedllsignaturedescription"].Value = servicedllsignaturedescription;
            InsertServiceItemCommand.Parameters["@startedas"].Value = startedas;
            InsertServiceItemCommand.Parameters["@status"].Value = status;
            InsertServiceItemCommand.Parameters["@type"].Value = type;
            InsertServiceItemCommand.Parameters["@pathmd5sum"].Value = pathmd5sum;
            InsertServiceItemCommand.Parameters["@pathSha1Sum"].Value = pathSha1Sum;
            InsertServiceItemCommand.Parameters["@pathsha256sum"].Value = pathsha256sum;
            InsertServiceItemCommand.Parameters["@servicedllmd5sum"].Value = servicedllmd5sum;
            InsertServiceItemCommand.Parameters["@servicedllsha1sum"].Value = servicedllsha1sum;
            InsertServiceItemCommand.Parameters["@servicedllsha256sum"].Value = servicedllsha256sum;
            // The four signature flags are nullable, so the Path columns and the ServiceDll
            // columns each record true, false or null independently of each other.
            InsertServiceItemCommand.Parameters["@pathsignaturesxists"].Value = pathsignaturesxists;
            InsertServiceItemCommand.Parameters["@pathsignatureverified"].Value = pathsignatureverified;
            InsertServiceItemCommand.Parameters["@servicedlldignatureexists"].Value = servicedlldignatureexists;
            InsertServiceItemCommand.Parameters["@servicedllsignatureverified"].Value = servicedllsignatureverified;
            InsertServiceItemCommand.Parameters["@auditresultid"].Value = auditresultid;
            InsertServiceItemCommand.Parameters["@persistenceid"].Value = persistenceid;

            // Here too the affected-row count is ignored; the returned ID is the one assigned
            // above, not one read from the database.
            InsertServiceItemCommand.ExecuteNonQuery();
            return id;
        }

        /// <summary>
        /// Builds the Hooks insert on first access and returns null while Connection is null, like
        /// the other getters in this file.
        /// </summary>
        private SQLiteCommand InsertHookItemCommand
        {
            get
            {
                if (insertHookItemCommand == null)
                {
                    InitializeInsertHookItemCommand();
                }

                return insertHookItemCommand;
            }
        }

        /// <summary>
        /// Creates and caches the Hooks insert with 18 named parameters, returning early and
        /// leaving insertHookItemCommand unchanged when Connection is null.
        /// </summary>
        private void InitializeInsertHookItemCommand()
        {
            if (Connection == null)
            {
                return;
            }

            var cmd = Connection.CreateCommand();
            // Eighteen columns and placeholders, paired by position. The hooked and hooking groups
            // each have their own five signature fields (exists, verified, description, issuer,
            // subject), so values for the two modules never share a column.
            cmd.CommandText = @"INSERT INTO Hooks( ID, RowId, HookDescription, HookedFunction, HookedModule, HookingModule, HookingAddress, HookedSignatureExists, HookedSignatureVerified, HookedDescription, HookedCertificateIssuer, HookedCertificateSubject, HookingSignatureExists, HookingSignatureVerified, HookingDescription, HookingCertificateIssuer, HookingCertificateSubject, AuditResultId)VALUES ( @id, @rowid, @hookdescription, @hookedfunction, @hookedmodule, @hookingmodule, @hookingaddress, @hookedSignatureExists, @hookedSignatureVerified, @hookedDescription, @hookedCertificateIssuer, @hookedCertificateSubject, @hookingSignatureExists, @hookingSignatureVerified, @hookingDescription, @hookingCertificateIssuer, @hookingCertificateSubject, @auditresultid);";
            cmd.Parameters.Add(new SQLiteParameter("@id"));
            cmd.Parameters.Add(new SQLiteParameter("@rowid"));
            cmd.Parameters.Add(new SQLiteParameter("@hookdescription"));
            cmd.Parameters.Add(new SQLiteParameter("@hookedfunction"));
            cmd.Parameters.Add(new SQLiteParameter("@hookedmodule"));
            cmd.Parameters.Add(new SQLiteParameter("@hookingmodule"));
            cmd.Parameters.Add(new SQLiteParameter("@hookingaddress"));
            cmd.Parameters.Add(new SQLiteParameter("@hookedSignatureExists"));
            cmd.Parameters.Add(new SQLiteParameter("@hookedSignatureVerified"));
            cmd.Parameters.Add(new SQLiteParameter("@hookedDescription"));
            cmd.Parameters.Add(new SQLiteParameter("@hookedCertificateIssuer"));
            cmd.Parameters.Add(new SQLiteParameter("@hookedCertificateSubject"));
            cmd.Parameters.Add(new SQLiteParameter("@hookingSignatureExists"));
            cmd.Parameters.Add(new SQLiteParameter("@hookingSignatureVerified"));
            cmd.Parameters.Add(new SQLiteParameter("@hookingDescription"));
            cmd.Parameters.Add(new SQLiteParameter("@hookingCertificateIssuer"));
            cmd.Parameters.Add(new SQLiteParameter("@hookingCertificateSubject"));
            cmd.Parameters.Add(new SQLiteParameter("@auditresultid"));


            insertHookItemCommand = cmd;
        }


        public long InsertHookItem(string rowid = null, String hookdescription = null, String hookedfunction = null, String hookedmodule = null, String hookingmodule = null, ulong? hookingaddress = null, bool? hookedSigExists = null, bool? hookedSigVerified = null, String hookedSigDescription = null, String hookedCertIssuer = null, String hookedCertSubject = null, bool? hookingSigExists = null, bool? hookingSigVerified = null, String hookingSigDescription = null, String hookingCertIssuer = null, String hookingCertSubject = null, long? auditresultid = null)
        {
            // Own counter, independent of the service item and task action IDs.
            long id = ++CurrentHookID;

            InsertHookItemCommand.Parameters["@id"].Value = id;
            InsertHookItemCommand.Parameters["@rowid"].Value = rowid;
            InsertHookItemCommand.Parameters["@hookdescription"].Value = hookdescription;
            InsertHookItemCommand.Parameters["@hookedfunction"].Value = hookedfunction;
            InsertHookItemCommand.Parameters["@hookedmodule"].Value = hookedmodule;
            InsertHookItemCommand.Parameters["@hookingmodule"].Value = hookingmodule;
            // SQLite integers are signed 64-bit, so the unsigned address is cast to long?, and
            // null stays null. In the default unchecked context, values above long.MaxValue wrap
            // to negative numbers: 9223372036854775808 is stored as -9223372036854775808, and a
            // reader must cast back to ulong to recover the address.
            InsertHookItemCommand.Parameters["@hookingaddress"].Value = (long?)hookingaddress;
            InsertHookItemCommand.Parameters["@hookedSignatureExists"].Value = hookedSigExists;
            InsertHookItemCommand.Parameters["@hookedSignatureVerified"].Value = hookedSigVerified;
            InsertHookItemCommand.Parameters["@hookedDescription"].Value = hookedSigDescription;
            InsertHookItemCommand.Parameters["@hookedCertificateIssuer"].Value = hookedCertIssuer;
            InsertHookItemCommand.Parameters["@hookedCertificateSubject"].Value = hookedCertSubject;
            InsertHookItemCommand.Parameters["@hookingSignatureExists"].Value = hookingSigExists;
            InsertHookItemCommand.Parameters["@hookingSignatureVerified"].Value = hookingSigVerified;
            InsertHookItemCommand.Parameters["@hookingDescription"].Value = hookingSigDescription;
            InsertHookItemCommand.Parameters["@hookingCertificateIssuer"].Value = hookingCertIssuer;
            InsertHookItemCommand.Parameters["@hookingCertificateSubject"].Value = hookingCertSubject;
            InsertHookItemCommand.Parameters["@auditresultid"].Value = auditresultid;

            // A constraint failure or a missing table raises an exception here. CurrentHookID has
            // already advanced, so the next insert skips that ID.
            InsertHookItemCommand.ExecuteNonQuery();

            return id;
        }


        /// <summary>
        /// Builds the RegistryItems insert on first access and caches it for reuse.
        /// </summary>
        private SQLiteCommand InsertRegistryItemCommand
        {
            get
            {
                if (insertRegistryItemCommand == null)
                {
                    InitializeInsertRegistryItemCommand();
                }

                return insertRegistryItemCommand;
            }
        }

        /// <summary>
        /// Prepares the RegistryItems insert with 15 named parameters; like the other Initialize
        /// methods, it does nothing when Connection is null.
        /// </summary>
        private void InitializeInsertRegistryItemCommand()
        {
            if (Connection == null)
            {
                return;
            }

            var cmd = Connection.CreateCommand();
            // Columns and placeholders pair by position, 15 each. Any code that fills this command
            // must set all 15 names before executing, because values stay on the shared parameter
            // objects between runs.
            cmd.CommandText = @"INSERT INTO RegistryItems( ID, RowId, Hive, KeyPath, Modified, NumSubKey, NumValues, Path, ReportedLength, RegistryType, Username, ValueName, Value, AuditResultId, PersistenceId)VALUES ( @id, @rowid, @hive, @keypath, @modified, @numsubkey, @numvalues, @path, @reportedlength, @registrytype, @username, @valuename, @value, @auditresultid, @persistenceid);";
            cmd.Parameters.Add(new SQLiteParameter("@id"));
            cmd.Parameters.Add(new SQLiteParameter("@rowid"));
            cmd.Parameters.Add(new SQLiteParameter("@hive"));
            cmd.Parameters.Add(new SQLiteParameter("@keypath"));
            cmd.Parameters.Add(new SQLiteParameter("@modified"));
            cmd.Parameters.Add(new SQLiteParameter("@numsubkey"));
            cmd.Parameters.Add(new SQLiteParameter("@numvalues"));
            cmd.Parameters.Add(new SQLiteParameter("@path"));
            cmd.Parameters.Add(new SQLiteParameter("@reportedlength"));
            cmd.Parameters.Add(new SQLiteParameter("@registrytype"));
            cmd.Parameters.Add(new SQLiteParameter("@username"));
            cmd.Parameters.Add(new SQLiteParameter("@valuename"));
            cmd.Parameters.Add(new SQLiteParameter("@value"));
            cmd.Parameters.Add(new SQLiteParameter("@auditresultid"));
            cmd.Parameters.Add(new SQLiteParameter("@persistenceid"));

            // Caching here means later accesses through InsertRegistryItemCommand skip the
            // rebuild, and the command stays tied to the connection present at this call.
            insertRegistryItemCommand = cmd;
        }
    }
}
