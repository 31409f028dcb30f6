/*
 * Writes audit data into a SQLite database through parameterized commands that are built once and
 * reused: audit results, processes, handles and memory sections, plus a prepared PE-info insert
 * and a duplicate-process lookup. Each command sits in a private field and is built on first use
 * by a property getter that calls its Initialize method, which needs a non-null Connection. Every
 * Insert method takes the next value of an in-memory counter as the row's ID, overwrites every
 * parameter of its command, runs it and returns that ID. Unsigned integers are cast to Int64
 * before binding, and the memory-section insert can turn an empty name into null depending on an
 * application setting.
 */
using System;
using System.Data.SQLite;

namespace BelbeVia.Data.SQLite
{
    public partial class SQLiteDatabaseInterface : IDatabaseInterface
    {
        /// <summary>
        /// Builds the audit-result INSERT with three named parameters whose values
        /// InsertAuditResult fills in on each call.
        /// </summary>
        private void InitializeInsertAuditResultCommand()
        {
            // Without a connection nothing is created and insertAuditResultCommand keeps whatever
            // value it had.
            if (Connection == null) return;
            insertAuditResultCommand = Connection.CreateCommand();
            // These placeholder names must match the names added below exactly, since
            // InsertAuditResult looks the parameters up by these strings to set their values.
            insertAuditResultCommand.CommandText = "INSERT INTO AuditResults( ID, Created, HostId )VALUES ( @id, @created, @hostid );";
            insertAuditResultCommand.Parameters.Add(new SQLiteParameter("@id"));
            insertAuditResultCommand.Parameters.Add(new SQLiteParameter("@created"));
            insertAuditResultCommand.Parameters.Add(new SQLiteParameter("@hostid"));
        }
        /// <summary>
        /// Stores one audit result whose ID comes from CurrentAuditResultID rather than from
        /// SQLite, and returns that ID; created and hostID may be null, in which case the
        /// parameter's Value is set to null.
        /// </summary>
        public Int64 InsertAuditResult(DateTime? created = default(Nullable<DateTime>), Int64? hostID = default(Nullable<Int64>))
        {

            // Pre-increment: with the counter at 5 the row gets ID 6 and the counter is left at 6.
            // The counter moves before the insert runs, so if ExecuteNonQuery throws, that ID is
            // not handed out again.
            Int64 id = ++CurrentAuditResultID;
            InsertAuditResultCommand.Parameters["@id"].Value = id;
            InsertAuditResultCommand.Parameters["@created"].Value = created;
            InsertAuditResultCommand.Parameters["@hostid"].Value = hostID;
            // Values live on the shared command object, so every parameter is assigned on each
            // call; leaving one out would send the previous call's value.
            InsertAuditResultCommand.ExecuteNonQuery();
            return id;
        }


        /// <summary>
        /// Lazy getter: the command is built the first time it is read and the same instance is
        /// reused afterwards, so its parameter collection is set up only once.
        /// </summary>
        private SQLiteCommand InsertProcessCommand
        {
            get
            {
                // If Connection was null at the first read, the field stays null, this check
                // passes again and the next read retries building the command.
                if (insertProcessCommand == null)
                    InitializeInsertProcessCommand();
                return insertProcessCommand;
            }
        }
        /// <summary>
        /// Builds the Processes INSERT with fifteen parameters, one for each listed column and in
        /// the same order as the column list.
        /// </summary>
        private void InitializeInsertProcessCommand()
        {
            if (Connection == null) return;
            insertProcessCommand = Connection.CreateCommand();
            // Two placeholders differ from their columns: @kerneltime fills KernelTimeElapsed and
            // @usertime fills UserTimeElapsed, so InsertProcess must set values under these short
            // names.
            insertProcessCommand.CommandText = "INSERT INTO Processes( ID, RowID, Pid, ParentPid, Username, Path, Name, Arguments, StartTime, KernelTimeElapsed, UserTimeElapsed, Hidden, Sid, SidType, AuditResultId)VALUES ( @id, @rowid, @pid, @parentpid, @username, @path, @name, @arguments, @starttime, @kerneltime, @usertime, @hidden, @sid, @sidtype, @auditresultid );";
            insertProcessCommand.Parameters.Add(new SQLiteParameter("@id"));
            insertProcessCommand.Parameters.Add(new SQLiteParameter("@rowid"));
            insertProcessCommand.Parameters.Add(new SQLiteParameter("@pid"));
            insertProcessCommand.Parameters.Add(new SQLiteParameter("@parentpid"));
            insertProcessCommand.Parameters.Add(new SQLiteParameter("@username"));
            insertProcessCommand.Parameters.Add(new SQLiteParameter("@path"));
            insertProcessCommand.Parameters.Add(new SQLiteParameter("@name"));
            insertProcessCommand.Parameters.Add(new SQLiteParameter("@arguments"));
            insertProcessCommand.Parameters.Add(new SQLiteParameter("@starttime"));
            insertProcessCommand.Parameters.Add(new SQLiteParameter("@kerneltime"));
            insertProcessCommand.Parameters.Add(new SQLiteParameter("@usertime"));
            insertProcessCommand.Parameters.Add(new SQLiteParameter("@hidden"));
            insertProcessCommand.Parameters.Add(new SQLiteParameter("@sid"));
            insertProcessCommand.Parameters.Add(new SQLiteParameter("@sidtype"));
            insertProcessCommand.Parameters.Add(new SQLiteParameter("@auditresultid"));
        }
        /// <summary>
        /// Inserts one process row and returns its counter-assigned ID; every argument is optional
        /// and an omitted one leaves its parameter's Value null. auditResultID is written to
        /// AuditResultId as given, with no check here that such an audit result exists.
        /// </summary>
        public Int64 InsertProcess(
            string rowid = null,
            UInt32? pid = default(Nullable<UInt32>),
            UInt32? parentPid = default(Nullable<UInt32>),
            string username = null,
            string path = null,
            string name = null,
            string arguments = null,
            DateTime? starttime = default(Nullable<DateTime>),
            TimeSpan? kerneltime = default(Nullable<TimeSpan>),
            TimeSpan? usertime = default(Nullable<TimeSpan>),
            string hidden = null,
            string sid = null,
            string sidtype = null,
            Int64? auditResultID = default(Nullable<Int64>))
        {
            // Same scheme as audit results: CurrentProcessID is advanced first, so with the
            // counter at 0 the first process gets ID 1.
            Int64 id = ++CurrentProcessID;
            InsertProcessCommand.Parameters["@id"].Value = id;
            InsertProcessCommand.Parameters["@rowid"].Value = rowid;
            // The UInt32 is widened to Int64 before binding; every UInt32 fits, so 4294967295 is
            // stored as 4294967295. The ternary keeps a missing pid as null rather than a boxed
            // number.
            InsertProcessCommand.Parameters["@pid"].Value = pid == null ? null : (Nullable<Int64>)pid;
            InsertProcessCommand.Parameters["@parentpid"].Value = parentPid == null ? null : (Nullable<Int64>)parentPid;
            InsertProcessCommand.Parameters["@username"].Value = username;
            InsertProcessCommand.Parameters["@path"].Value = path;
            InsertProcessCommand.Parameters["@name"].Value = name;
            InsertProcessCommand.Parameters["@arguments"].Value = arguments;
            InsertProcessCommand.Parameters["@starttime"].Value = starttime;
            InsertProcessCommand.Parameters["@kerneltime"].Value = kerneltime;
            InsertProcessCommand.Parameters["@usertime"].Value = usertime;
            InsertProcessCommand.Parameters["@hidden"].Value = hidden;
            InsertProcessCommand.Parameters["@sid"].Value = sid;
            InsertProcessCommand.Parameters["@sidtype"].Value = sidtype;
            InsertProcessCommand.Parameters["@auditresultid"].Value = auditResultID;
            // Runs the insert with all fifteen values just assigned; the row's ID is the counter
            // value, not one chosen by SQLite.
            InsertProcessCommand.ExecuteNonQuery();
            return id;
        }


        /// <summary>
        /// Lazy getter for the duplicate check, built on first read and reused, like the insert
        /// commands.
        /// </summary>
        private SQLiteCommand CheckProcessDuplicateCommand
        {
            get
            {
                if (checkProcessDuplicateCommand == null)
                    InitializeCheckProcessDuplicateCommand();
                return checkProcessDuplicateCommand;
            }
        }
        /// <summary>
        /// Builds a COUNT query that looks for Processes rows matching all four of pid, parent pid,
        /// name and start time at once.
        /// </summary>
        private void InitializeCheckProcessDuplicateCommand()
        {
            if (Connection == null) return;
            checkProcessDuplicateCommand = Connection.CreateCommand();
            // SQL equality with NULL is never true, so if any of the four values is null no row
            // can match and the count is 0.
            checkProcessDuplicateCommand.CommandText = "SELECT COUNT(*) FROM Processes WHERE ( Pid = @pid AND ParentPid = @parentpid AND Name = @name AND StartTime = @starttime );";
            checkProcessDuplicateCommand.Parameters.Add(new SQLiteParameter("@pid"));
            checkProcessDuplicateCommand.Parameters.Add(new SQLiteParameter("@parentpid"));
            checkProcessDuplicateCommand.Parameters.Add(new SQLiteParameter("@name"));
            checkProcessDuplicateCommand.Parameters.Add(new SQLiteParameter("@starttime"));
        }
        /// <summary>
        /// Reports whether a process with the same pid, parent pid, name and start time is already
        /// stored; the answer depends only on rows in Processes, not on the in-memory ID counters.
        /// </summary>
        public Boolean IsProcessDuplicated(
            UInt32? pid = default(Nullable<UInt32>),
            UInt32? parentPid = default(Nullable<UInt32>),
            string name = null,
            DateTime? starttime = default(Nullable<DateTime>))
        {
            // Cast to Int64 the same way InsertProcess does, so pid and parent pid are bound with
            // the same type they were written with.
            CheckProcessDuplicateCommand.Parameters["@pid"].Value = pid == null ? null : (Nullable<Int64>)pid;
            CheckProcessDuplicateCommand.Parameters["@parentpid"].Value = parentPid == null ? null : (Nullable<Int64>)parentPid;
            CheckProcessDuplicateCommand.Parameters["@name"].Value = name;
            CheckProcessDuplicateCommand.Parameters["@starttime"].Value = starttime;
            // ExecuteScalar returns an object; the as-cast yields null when it is not a boxed
            // Int64, and that case is treated as no match below.
            Int64? count = CheckProcessDuplicateCommand.ExecuteScalar() as Int64?;
            // True only when at least one row matched: a count of 2 gives true, while 0 or a null
            // result gives false.
            return (count == null || count <= 0) ? false : true;
        }


        /// <summary>
        /// Lazy getter for the Handles insert, built on first read and then reused.
        /// </summary>
        private SQLiteCommand InsertHandleCommand
        {
            get
            {
                if (insertHandleCommand == null)
                    InitializeInsertHandleCommand();
                return insertHandleCommand;
            }
        }
        private void InitializeInsertHandleCommand()
        {
            if (Connection == null) return;
            insertHandleCommand = Connection.CreateCommand();
            insertHandleCommand.CommandText = "INSERT INTO Handles( ID, Name, HandleIndex, AccessMask, ObjectAddress, HandleCount, PointerCount, HandleType, ProcessId )VALUES ( @id, @name, @index, @accessmask, @objectaddress, @handlecount, @pointercount, @type, @processid );";
            insertHandleCommand.Parameters.Add(new SQLiteParameter("@id"));
            insertHandleCommand.Parameters.Add(new SQLiteParameter("@name"));
            insertHandleCommand.Parameters.Add(new SQLiteParameter("@index"));
            insertHandleCommand.Parameters.Add(new SQLiteParameter("@accessmask"));
            insertHandleCommand.Parameters.Add(new SQLiteParameter("@objectaddress"));
            insertHandleCommand.Parameters.Add(new SQLiteParameter("@handlecount"));
            insertHandleCommand.Parameters.Add(new SQLiteParameter("@pointercount"));
            insertHandleCommand.Parameters.Add(new SQLiteParameter("@type"));
            insertHandleCommand.Parameters.Add(new SQLiteParameter("@processid"));
        }
        /// <summary>
        /// Inserts one handle row and returns its counter-assigned ID; processid goes into the
        /// ProcessId column as given, with no check here that a matching Processes row exists.
        /// </summary>
        public Int64 InsertHandle(
            string name = null,
            UInt64? index = default(Nullable<UInt64>),
            UInt64? accessmask = default(Nullable<UInt64>),
            UInt64? objectaddress = default(Nullable<UInt64>),
            UInt64? handlecount = default(Nullable<UInt64>),
            UInt64? pointercount = default(Nullable<UInt64>),
            string handleType = null,
            Int64? processid = default(Nullable<Int64>)
            )
        {
            // CurrentHandleID is advanced before the insert, so each call returns a value one
            // higher than the last one handed out.
            Int64 id = ++CurrentHandleID;
            InsertHandleCommand.Parameters["@id"].Value = id;
            InsertHandleCommand.Parameters["@name"].Value = name;
            // Each UInt64 is cast to Int64; in an unchecked context the 64-bit pattern is kept, so
            // values up to 9223372036854775807 are stored unchanged while 18446744073709551615 is
            // stored as -1. Casting the stored Int64 back to UInt64 gives the original value.
            InsertHandleCommand.Parameters["@index"].Value = index == null ? null : (Nullable<Int64>)index;
            InsertHandleCommand.Parameters["@accessmask"].Value = accessmask == null ? null : (Nullable<Int64>)accessmask;
            InsertHandleCommand.Parameters["@objectaddress"].Value = objectaddress == null ? null : (Nullable<Int64>)objectaddress;
            InsertHandleCommand.Parameters["@handlecount"].Value = handlecount == null ? null : (Nullable<Int64>)handlecount;
            InsertHandleCommand.Parameters["@pointercount"].Value = pointercount == null ? null : (Nullable<Int64>)pointercount;
            InsertHandleCommand.Parameters["@type"].Value = handleType;
            InsertHandleCommand.Parameters["@processid"].Value = processid;
            InsertHandleCommand.ExecuteNonQuery();
            return id;
        }


        /// <summary>
        /// Lazy getter for the MemorySections insert, built on first read and then reused.
        /// </summary>
        private SQLiteCommand InsertMemorySectionCommand
        {
            get
            {
                if (insertMemorySectionCommand == null)
                    InitializeInsertMemorySectionCommand();
                return insertMemorySectionCommand;
            }
        }
        /// <summary>
        /// Builds the MemorySections INSERT with eighteen parameters, one per listed column and in
        /// the same order.
        /// </summary>
        private void InitializeInsertMemorySectionCommand()
        {
            if (Connection == null) return;
            insertMemorySectionCommand = Connection.CreateCommand();
            insertMemorySectionCommand.CommandText = "INSERT INTO MemorySections( ID, Protection, RegionStart, RegionSizeInBytes, Mapped, RawFlags, Name, Injected, DigSigInfo_SignatureExists, DigSigInfo_SignatureVerified, DigSigInfo_Description, DigSigInfo_CertificateIssuer, DigSigInfo_CertificateSubject, Hashes_Md5Sum, Hashes_Sha1Sum, Hashes_Sha256Sum, hashes_memd5sum, ProcessId )VALUES ( @id, @protection, @regionstart, @regionsizeinbytes, @mapped, @rawflags, @name, @injected, @digsiginfo_signatureexists, @digsiginfo_signatureverified, @digsiginfo_description, @digsiginfo_certificateissuer, @digsiginfo_certificatesubject, @hashes_md5sum, @hashes_sha1sum, @hashes_sha256sum, @hashes_memd5sum, @processid );";
            insertMemorySectionCommand.Parameters.Add(new SQLiteParameter("@id"));
            insertMemorySectionCommand.Parameters.Add(new SQLiteParameter("@protection"));
            insertMemorySectionCommand.Parameters.Add(new SQLiteParameter("@regionstart"));
            insertMemorySectionCommand.Parameters.Add(new SQLiteParameter("@regionsizeinbytes"));
            insertMemorySectionCommand.Parameters.Add(new SQLiteParameter("@mapped"));
            insertMemorySectionCommand.Parameters.Add(new SQLiteParameter("@rawflags"));
            insertMemorySectionCommand.Parameters.Add(new SQLiteParameter("@name"));
            insertMemorySectionCommand.Parameters.Add(new SQLiteParameter("@injected"));
            insertMemorySectionCommand.Parameters.Add(new SQLiteParameter("@digsiginfo_signatureexists"));
            insertMemorySectionCommand.Parameters.Add(new SQLiteParameter("@digsiginfo_signatureverified"));
            insertMemorySectionCommand.Parameters.Add(new SQLiteParameter("@digsiginfo_description"));
            insertMemorySectionCommand.Parameters.Add(new SQLiteParameter("@digsiginfo_certificateissuer"));
            insertMemorySectionCommand.Parameters.Add(new SQLiteParameter("@digsiginfo_certificatesubject"));
            insertMemorySectionCommand.Parameters.Add(new SQLiteParameter("@hashes_md5sum"));
            insertMemorySectionCommand.Parameters.Add(new SQLiteParameter("@hashes_sha1sum"));
            insertMemorySectionCommand.Parameters.Add(new SQLiteParameter("@hashes_sha256sum"));
            insertMemorySectionCommand.Parameters.Add(new SQLiteParameter("@hashes_memd5sum"));
            insertMemorySectionCommand.Parameters.Add(new SQLiteParameter("@processid"));
        }
        /// <summary>
        /// Inserts one memory-section row and returns its counter-assigned ID; the signature fields
        /// and the four hash strings are stored exactly as passed, and only name gets special
        /// handling for empty values.
        /// </summary>
        public Int64 InsertMemorySection(
            string protection = null,
            UInt64? regionStart = default(Nullable<UInt64>),
            UInt64? regionSize = default(Nullable<UInt64>),
            bool? mapped = default(Nullable<bool>),
            UInt64? flags = default(Nullable<UInt64>),
            string name = null,
            bool? injected = default(Nullable<bool>),
            bool? sigexists = default(Nullable<bool>),
            bool? sigverified = default(Nullable<bool>),
            string sigdescription = null,
            string sigissuer = null,
            string sigsubject = null,
            string md5 = null,
            string sha1 = null,
            string sha256 = null,
            string memd5 = null,
            Int64? processid = default(Nullable<Int64>))
        {
            // CurrentMemorySectionID is advanced first, giving this row the next ID even if the
            // insert later throws.
            Int64 id = ++CurrentMemorySectionID;
            InsertMemorySectionCommand.Parameters["@id"].Value = id;
            InsertMemorySectionCommand.Parameters["@protection"].Value = protection;
            // Region start, size and raw flags are UInt64 and are cast to Int64 like the handle
            // fields, so an address above 9223372036854775807 is stored as a negative number with
            // the same bits.
            InsertMemorySectionCommand.Parameters["@regionstart"].Value = regionStart == null ? null : (Nullable<Int64>)regionStart;
            InsertMemorySectionCommand.Parameters["@regionsizeinbytes"].Value = regionSize == null ? null : (Nullable<Int64>)regionSize;
            InsertMemorySectionCommand.Parameters["@mapped"].Value = mapped;
            InsertMemorySectionCommand.Parameters["@rawflags"].Value = flags == null ? null : (Nullable<Int64>)flags;

            // When the TreatEmptyStringsAsNullForMemorySections setting is on, both a null and an
            // empty name become null; when it is off, an empty name is stored as an empty string.
            // No other string column gets this treatment.
            if (Properties.Settings.Default.TreatEmptyStringsAsNullForMemorySections && string.IsNullOrEmpty(name))
                InsertMemorySectionCommand.Parameters["@name"].Value = null;
            else
                InsertMemorySectionCommand.Parameters["@name"].Value = name;

            InsertMemorySectionCommand.Parameters["@injected"].Value = injected;
            InsertMemorySectionCommand.Parameters["@digsiginfo_signatureexists"].Value = sigexists;
            InsertMemorySectionCommand.Parameters["@digsiginfo_signatureverified"].Value = sigverified;
            InsertMemorySectionCommand.Parameters["@digsiginfo_description"].Value = sigdescription;
            InsertMemorySectionCommand.Parameters["@digsiginfo_certificateissuer"].Value = sigissuer;
            InsertMemorySectionCommand.Parameters["@digsiginfo_certificatesubject"].Value = sigsubject;
            InsertMemorySectionCommand.Parameters["@hashes_md5sum"].Value = md5;
            InsertMemorySectionCommand.Parameters["@hashes_sha1sum"].Value = sha1;
            InsertMemorySectionCommand.Parameters["@hashes_sha256sum"].Value = sha256;
            InsertMemorySectionCommand.Parameters["@hashes_memd5sum"].Value = memd5;
            InsertMemorySectionCommand.Parameters["@processid"].Value = processid;
            // All eighteen parameters are reassigned above, including name on both branches, so
            // nothing carries over from the previous memory section.
            InsertMemorySectionCommand.ExecuteNonQuery();
            return id;
        }


        /// <summary>
        /// Lazy getter for the PEInfos insert, built on first read and then reused.
        /// </summary>
        private SQLiteCommand InsertPEInfoCommand
        {
            get
            {
                if (insertPEInfoCommand == null)
                    InitializeInsertPEInfoCommand();
                return insertPEInfoCommand;
            }
        }
        /// <summary>
        /// Builds the PEInfos INSERT with twenty-five parameters, one for each listed column and in
        /// the same order; like the other Initialize methods it builds nothing when Connection is
        /// null.
        /// </summary>
        private void InitializeInsertPEInfoCommand()
        {
            if (Connection == null) return;
            insertPEInfoCommand = Connection.CreateCommand();
            // Placeholder names are lowercase forms of the column names, so code that fills this
            // command must set each value by that exact name, such as @memorysectionid for
            // MemorySectionId.
            insertPEInfoCommand.CommandText = "INSERT INTO PEInfos( ID, PEType, Subsystem, BaseAddress, PETimeStamp, ExtraneousBytes, JumpCodeInfo_Depth, JumpCodeInfo_OpCodes, PECheckSum_PEFileRaw, PECheckSum_PEFileAPI, PECheckSum_PEComputedAPI, ExportInfo_ExportsTimeStamp, ExportInfo_NumberOfFunctions, ExportInfo_NumberOfNames, ExportInfo_DllName, DigSigInfo_SignatureExists, DigSigInfo_SignatureVerified, DigSigInfo_Description, DigSigInfo_CertificateIssuer, DigSigInfo_CertificateSubject, SectionsInfo_Count, SectionsInfo_ActualCount, FileId, MemorySectionId, DriverId )VALUES ( @id, @petype, @subsystem, @baseaddress, @petimestamp, @extraneousbytes, @jumpcodeinfo_depth, @jumpcodeinfo_opcodes, @pechecksum_pefileraw, @pechecksum_pefileapi, @pechecksum_pecomputedapi, @exportinfo_exportstimestamp, @exportinfo_numberoffunctions, @exportinfo_numberofnames, @exportinfo_dllname, @digsiginfo_signatureexists, @digsiginfo_signatureverified, @digsiginfo_description, @digsiginfo_certificateissuer, @digsiginfo_certificatesubject, @sectionsinfo_count, @sectionsinfo_actualcount, @fileid, @memorysectionid, @driverid  );";
            insertPEInfoCommand.Parameters.Add(new SQLiteParameter("@id"));
            insertPEInfoCommand.Parameters.Add(new SQLiteParameter("@petype"));
            insertPEInfoCommand.Parameters.Add(new SQLiteParameter("@subsystem"));
            insertPEInfoCommand.Parameters.Add(new SQLiteParameter("@baseaddress"));
            insertPEInfoCommand.Parameters.Add(new SQLiteParameter("@petimestamp"));
            insertPEInfoCommand.Parameters.Add(new SQLiteParameter("@extraneousbytes"));
            insertPEInfoCommand.Parameters.Add(new SQLiteParameter("@jumpcodeinfo_depth"));
            insertPEInfoCommand.Parameters.Add(new SQLiteParameter("@jumpcodeinfo_opcodes"));
            insertPEInfoCommand.Parameters.Add(new SQLiteParameter("@pechecksum_pefileraw"));
            insertPEInfoCommand.Parameters.Add(new SQLiteParameter("@pechecksum_pefileapi"));
            insertPEInfoCommand.Parameters.Add(new SQLiteParameter("@pechecksum_pecomputedapi"));
            insertPEInfoCommand.Parameters.Add(new SQLiteParameter("@exportinfo_exportstimestamp"));
            insertPEInfoCommand.Parameters.Add(new SQLiteParameter("@exportinfo_numberoffunctions"));
            insertPEInfoCommand.Parameters.Add(new SQLiteParameter("@exportinfo_numberofnames"));
            insertPEInfoCommand.Parameters.Add(new SQLiteParameter("@exportinfo_dllname"));
            insertPEInfoCommand.Parameters.Add(new SQLiteParameter("@digsiginfo_signatureexists"));
            insertPEInfoCommand.Parameters.Add(new SQLiteParameter("@digsiginfo_signatureverified"));
            insertPEInfoCommand.Parameters.Add(new SQLiteParameter("@digsiginfo_description"));
            insertPEInfoCommand.Parameters.Add(new SQLiteParameter("@digsiginfo_certificateissuer"));
            insertPEInfoCommand.Parameters.Add(new SQLiteParameter("@digsiginfo_certificatesubject"));
            insertPEInfoCommand.Parameters.Add(new SQLiteParameter("@sectionsinfo_count"));
            insertPEInfoCommand.Parameters.Add(new SQLiteParameter("@sectionsinfo_actualcount"));
            insertPEInfoCommand.Parameters.Add(new SQLiteParameter("@fileid"));
            insertPEInfoCommand.Parameters.Add(new SQLiteParameter("@memorysectionid"));
            insertPEInfoCommand.Parameters.Add(new SQLiteParameter("@driverid"));
        }
    }
}
