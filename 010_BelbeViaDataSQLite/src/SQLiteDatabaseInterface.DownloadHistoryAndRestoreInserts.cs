/*
 * Inserts rows into three SQLite tables (FileDownloadHistory, SystemRestores and Persistence).
 * Each table has one reusable parameterized INSERT command, cached in an instance field. Each
 * Initialize method builds its command once from Connection and declares one named parameter for
 * each placeholder in the SQL text. The SystemRestore and Persistence command properties run that
 * build on first access. The public Insert methods take a per-table ID from a counter by
 * pre-increment, bind it and every argument to the cached command by parameter name, run
 * ExecuteNonQuery and return the ID.
 */
using System;
using System.Data.SQLite;
using System.IO;

namespace BelbeVia.Data.SQLite
{
	/// <summary>
	/// A <see cref="IDatabaseInterface"/> that will connect to and use a
	/// SQLite database.
	/// </summary>
	public partial class SQLiteDatabaseInterface
		: IDatabaseInterface
	{
		#region FileDownloadHistory

		/// <summary>
		/// When called will create a new <see cref="SQLiteCommand"/> and set default
		/// values for its <see cref="SQLiteParameter"/>.  This is called only one time per
		/// instance of this class to create entries in the SQLite database's FileDownloadHistory
		/// table.
		/// </summary>
		private void InitializeInsertFileDownloadHistoryItemCommand()
		{
			// Only connect to the database if a connection to it has been
			// specified.
			if (Connection == null)
			{
				// With no connection the field is left as it was, so a later call can build the
				// command once Connection has been set.
				return;
			}

			// CreateCommand ties the command to this connection object, and the cached command
			// keeps that object for every later insert.
			SQLiteCommand cmd = Connection.CreateCommand();

			// Columns and VALUES placeholders pair up by position, 28 of each, with ID first and
			// AuditResultId last. Adding a column means adding it at the same position in both
			// lists, plus a matching parameter below and an assignment in
			// InsertFileDownloadHistoryItem. The tab characters inside the text are only
			// whitespace to SQLite.
			cmd.CommandText = "INSERT INTO FileDownloadHistory( "
				+ "ID, "
				+ "RowId, "
				+ "AutoResume, "
				+ "BrowserName, "
				+ "BrowserVersion, "
				+ "BytesDownloaded, "
				+ "CacheFlags, "
				+ "CacheHitCount, "
				+ "DownloadType, "
				+ "EndDate,\t"
				+ "FileName, "
				+ "FullHttpHeader, "
				+ "LastAccessedDate,\t"
				+ "LastCacheSynchDate,\t"
				+ "LastCheckedDate, "
				+ "LastModifiedDate,\t"
				+ "MaxBytes, "
				+ "MimeType, "
				+ "Profile, "
				+ "Referrer, "
				+ "SourceURL, "
				+ "StartDate, "
				+ "State, "
				+ "TargetDirectory, "
				+ "TemporaryPath, "
				+ "Username, "
				+ "UsernameFieldValue, "
				+ "AuditResultId"
				+ ")"
				+ "VALUES ( "
				+ "@id, "
				+ "@rowid, "
				+ "@autoresume, "
				+ "@browsername, "
				+ "@browserversion, "
				+ "@bytesdownloaded, "
				+ "@cacheflags, "
				+ "@cachehitcount, "
				+ "@downloadtype, "
				+ "@enddate,\t"
				+ "@filename, "
				+ "@fullhttpheader, "
				+ "@lastaccesseddate, "
				+ "@lastcachesynchdate,\t"
				+ "@lastcheckeddate, "
				+ "@lastmodifieddate, "
				+ "@maxbytes, "
				+ "@mimetype, "
				+ "@profile, "
				+ "@referrer, "
				+ "@sourceurl, "
				+ "@startdate,\t"
				+ "@state, "
				+ "@targetdirectory, "
				+ "@temporarypath, "
				+ "@username, "
				+ "@usernamefieldvalue, "
				+ "@auditresultid);";

			// Each parameter gets only its name, no value. InsertFileDownloadHistoryItem looks
			// parameters up by this exact string, so the name here, the placeholder in the SQL and
			// that lookup must all be spelled alike.
			cmd.Parameters.Add(new SQLiteParameter("@id"));
			cmd.Parameters.Add(new SQLiteParameter("@rowid"));
			cmd.Parameters.Add(new SQLiteParameter("@autoresume"));
			cmd.Parameters.Add(new SQLiteParameter("@browsername"));
			cmd.Parameters.Add(new SQLiteParameter("@browserversion"));
			cmd.Parameters.Add(new SQLiteParameter("@bytesdownloaded"));
			cmd.Parameters.Add(new SQLiteParameter("@cacheflags"));
			cmd.Parameters.Add(new SQLiteParameter("@cachehitcount"));
			cmd.Parameters.Add(new SQLiteParameter("@downloadtype"));
			cmd.Parameters.Add(new SQLiteParameter("@enddate"));
			cmd.Parameters.Add(new SQLiteParameter("@filename"));
			cmd.Parameters.Add(new SQLiteParameter("@fullhttpheader"));
			cmd.Parameters.Add(new SQLiteParameter("@lastaccesseddate"));
			cmd.Parameters.Add(new SQLiteParameter("@lastcachesynchdate"));
			cmd.Parameters.Add(new SQLiteParameter("@lastcheckeddate"));
			cmd.Parameters.Add(new SQLiteParameter("@lastmodifieddate"));
			cmd.Parameters.Add(new SQLiteParameter("@maxbytes"));
			cmd.Parameters.Add(new SQLiteParameter("@mimetype"));
			cmd.Parameters.Add(new SQLiteParameter("@profile"));
			cmd.Parameters.Add(new SQLiteParameter("@referrer"));
			cmd.Parameters.Add(new SQLiteParameter("@sourceurl"));
			cmd.Parameters.Add(new SQLiteParameter("@startdate"));
			cmd.Parameters.Add(new SQLiteParameter("@state"));
			cmd.Parameters.Add(new SQLiteParameter("@targetdirectory"));
			cmd.Parameters.Add(new SQLiteParameter("@temporarypath"));
			cmd.Parameters.Add(new SQLiteParameter("@username"));
			cmd.Parameters.Add(new SQLiteParameter("@usernamefieldvalue"));
			cmd.Parameters.Add(new SQLiteParameter("@auditresultid"));

			// The field is assigned only after every parameter has been added, so it never holds a
			// half-built command.
			this.insertFileDownloadHistoryItemCommand = cmd;
		}

		/// <summary>
		/// Every argument is optional, so a caller can pass only the values it has, by name, and
		/// the rest are bound as null. The row ID is not an argument; it comes from the counter and
		/// is what this method returns.
		/// </summary>
		public long InsertFileDownloadHistoryItem(
			string rowid = null,
			bool? autoresume = null,
			string browsername = null,
			string browserversion = null,
			int? bytesdownloaded = null,
			string cacheflags = null,
			int? cachehitcount = null,
			string downloadtype = null,
			DateTime? enddate = null,
			string filename = null,
			string fullhttpheader = null,
			DateTime? lastaccesseddate = null,
			DateTime? lastcachesynchdate = null,
			DateTime? lastcheckeddate = null,
			DateTime? lastmodifieddate = null,
			int? maxbytes = null,
			string mimetype = null,
			string profile = null,
			string referrer = null,
			string sourceurl = null,
			DateTime? startdate = null,
			string state = null,
			string targetdirectory = null,
			string temporarypath = null,
			string username = null,
			string usernamefieldvalue = null,
			long? auditresultid = null
			)
		{
			// Pre-increment: if the counter stands at 41, it becomes 42 and the row is written
			// with ID 42. The counter moves before the insert runs, so if ExecuteNonQuery throws,
			// 42 is skipped and the next call uses 43.
			long currentFileDownloadHistoryID
				= ++CurrentFileDownloadHistoryID;

			// Every parameter on the cached command is reassigned on each call, including those
			// whose argument was left out, so no value from the previous row carries into this
			// one. A nullable argument without a value boxes to a null reference.
			this.InsertFileDownloadHistoryItemCommand.Parameters["@id"].Value
				= currentFileDownloadHistoryID;
			this.InsertFileDownloadHistoryItemCommand.Parameters["@rowid"].Value
				= rowid;
			this.InsertFileDownloadHistoryItemCommand.Parameters["@autoresume"].Value
				= autoresume;
			this.InsertFileDownloadHistoryItemCommand.Parameters["@browsername"].Value
				= browsername;
			this.InsertFileDownloadHistoryItemCommand.Parameters["@browserversion"].Value
				= browserversion;
			this.InsertFileDownloadHistoryItemCommand.Parameters["@bytesdownloaded"].Value
				= bytesdownloaded;
			this.InsertFileDownloadHistoryItemCommand.Parameters["@cacheflags"].Value
				= cacheflags;
			this.InsertFileDownloadHistoryItemCommand.Parameters["@cachehitcount"].Value
				= cachehitcount;
			this.InsertFileDownloadHistoryItemCommand.Parameters["@downloadtype"].Value
				= downloadtype;
			this.InsertFileDownloadHistoryItemCommand.Parameters["@enddate"].Value
				= enddate;
			this.InsertFileDownloadHistoryItemCommand.Parameters["@filename"].Value
				= filename;
			this.InsertFileDownloadHistoryItemCommand.Parameters["@fullhttpheader"].Value
				= fullhttpheader;
			this.InsertFileDownloadHistoryItemCommand.Parameters["@lastaccesseddate"].Value
				= lastaccesseddate;
			this.InsertFileDownloadHistoryItemCommand.Parameters["@lastcachesynchdate"].Value
				= lastcachesynchdate;
			this.InsertFileDownloadHistoryItemCommand.Parameters["@lastcheckeddate"].Value
				= lastcheckeddate;
			this.InsertFileDownloadHistoryItemCommand.Parameters["@lastmodifieddate"].Value
				= lastmodifieddate;
			this.InsertFileDownloadHistoryItemCommand.Parameters["@maxbytes"].Value
				= maxbytes;
			this.InsertFileDownloadHistoryItemCommand.Parameters["@mimetype"].Value
				= mimetype;
			this.InsertFileDownloadHistoryItemCommand.Parameters["@profile"].Value
				= profile;
			this.InsertFileDownloadHistoryItemCommand.Parameters["@referrer"].Value
				= referrer;
			this.InsertFileDownloadHistoryItemCommand.Parameters["@sourceurl"].Value
				= sourceurl;
			this.InsertFileDownloadHistoryItemCommand.Parameters["@startdate"].Value
				= startdate;
			this.InsertFileDownloadHistoryItemCommand.Parameters["@state"].Value
				= state;
			this.InsertFileDownloadHistoryItemCommand.Parameters["@targetdirectory"].Value
				= targetdirectory;
			this.InsertFileDownloadHistoryItemCommand.Parameters["@temporarypath"].Value
				= temporarypath;
			this.InsertFileDownloadHistoryItemCommand.Parameters["@username"].Value
				= username;
			this.InsertFileDownloadHistoryItemCommand.Parameters["@usernamefieldvalue"].Value
				= usernamefieldvalue;
			this.InsertFileDownloadHistoryItemCommand.Parameters["@auditresultid"].Value
				= auditresultid;

			// The affected-row count is ignored. Any exception propagates to the caller after the
			// counter has already moved.
			this.InsertFileDownloadHistoryItemCommand.ExecuteNonQuery();

			// Returns the local copy rather than reading the counter again, so the caller gets
			// this row's ID even if the counter has advanced since.
			return currentFileDownloadHistoryID;
		}

		#endregion

		#region SystemRestore

		/// <summary>
		/// Builds the SystemRestores insert command on first access and returns the cached command
		/// after that.
		/// </summary>
		private SQLiteCommand InsertSystemRestoreItemCommand
		{
			get
			{
				// While Connection is null the initializer leaves the field null, so this check
				// succeeds again on every access and the getter returns null. The command is built
				// on the first access after a connection exists.
				if (insertSystemRestoreItemCommand == null)
				{
					InitializeInsertSystemRestoreItemCommand();
				}
				return insertSystemRestoreItemCommand;
			}
		}

		/// <summary>
		/// When called will create a new <see cref="SQLiteCommand"/> and set default
		/// values for its <see cref="SQLiteParameter"/>.  This is called only one time per
		/// instance of this class to create entries in the SQLite database's SystemRestore
		/// table.
		/// </summary>
		private void InitializeInsertSystemRestoreItemCommand()
		{
			// Only connect to the database if a connection to it has been
			// specified.
			if (Connection == null)
			{
				// Same early return as for FileDownloadHistory: the field stays unset, so the
				// getter above retries on its next access.
				return;
			}

			SQLiteCommand cmd = Connection.CreateCommand();

			// Targets the SystemRestores table. Its 26 columns pair with the placeholders by
			// position, ID first and AuditResultId last. Each placeholder needs a parameter of the
			// same name below and an assignment in InsertSystemRestoreItem.
			cmd.CommandText = "INSERT INTO SystemRestores( "
				+ "ID, "
				+ "RowId, "
				+ "AclChangeSecurityID, "
				+ "AclChangeUsername, "
				+ "BackupFileName, "
				+ "ChangeEvent, "
				+ "ChangeLogEntryFlags, "
				+ "ChangeLogEntrySequenceNumber, "
				+ "ChangeLogEntryType, "
				+ "ChangeLogFileName, "
				+ "Created, "
				+ "DebugInfoProcessId, "
				+ "DebugInfoProcessName, "
				+ "DebugInfoThreadId, "
				+ "DebugInfoTimeStamp, "
				+ "FileAttributes, "
				+ "NewFileName, "
				+ "OriginalFileName, "
				+ "OriginalShortFileName, "
				+ "OriginalVolumePath, "
				+ "ProcessName, "
				+ "RestorePointDescription, "
				+ "RestorePointFullPath, "
				+ "RestorePointName, "
				+ "RestorePointType, "
				+ "AuditResultId"
				+ ")"
				+ "VALUES ( "
				+ "@id, "
				+ "@rowid, "
				+ "@aclchangesecurityid, "
				+ "@aclchangeusername, "
				+ "@backupfilename, "
				+ "@changeevent, "
				+ "@changelogentryflags, "
				+ "@changelogentrysequencenumber, "
				+ "@changelogentrytype, "
				+ "@changelogfilename, "
				+ "@created, "
				+ "@debuginfoprocessid, "
				+ "@debuginfoprocessname, "
				+ "@debuginfothreadid, "
				+ "@debuginfotimestamp,\t"
				+ "@fileattributes, "
				+ "@newfilename, "
				+ "@originalfilename, "
				+ "@originalshortfilename, "
				+ "@originalvolumepath, "
				+ "@processname, "
				+ "@restorepointdescription, "
				+ "@restorepointfullpath, "
				+ "@restorepointname, "
				+ "@restorepointtype, "
				+ "@auditresultid);";

			// These names are the keys InsertSystemRestoreItem uses to set values, so they must
			// match the placeholders exactly. Values stay unset until the first insert.
			cmd.Parameters.Add(new SQLiteParameter("@id"));
			cmd.Parameters.Add(new SQLiteParameter("@rowid"));
			cmd.Parameters.Add(new SQLiteParameter("@aclchangesecurityid"));
			cmd.Parameters.Add(new SQLiteParameter("@aclchangeusername"));
			cmd.Parameters.Add(new SQLiteParameter("@backupfilename"));
			cmd.Parameters.Add(new SQLiteParameter("@changeevent"));
			cmd.Parameters.Add(new SQLiteParameter("@changelogentryflags"));
			cmd.Parameters.Add(new SQLiteParameter("@changelogentrysequencenumber"));
			cmd.Parameters.Add(new SQLiteParameter("@changelogentrytype"));
			cmd.Parameters.Add(new SQLiteParameter("@changelogfilename"));
			cmd.Parameters.Add(new SQLiteParameter("@created"));
			cmd.Parameters.Add(new SQLiteParameter("@debuginfoprocessid"));
			cmd.Parameters.Add(new SQLiteParameter("@debuginfoprocessname"));
			cmd.Parameters.Add(new SQLiteParameter("@debuginfothreadid"));
			cmd.Parameters.Add(new SQLiteParameter("@debuginfotimestamp"));
			cmd.Parameters.Add(new SQLiteParameter("@fileattributes"));
			cmd.Parameters.Add(new SQLiteParameter("@newfilename"));
			cmd.Parameters.Add(new SQLiteParameter("@originalfilename"));
			cmd.Parameters.Add(new SQLiteParameter("@originalshortfilename"));
			cmd.Parameters.Add(new SQLiteParameter("@originalvolumepath"));
			cmd.Parameters.Add(new SQLiteParameter("@processname"));
			cmd.Parameters.Add(new SQLiteParameter("@restorepointdescription"));
			cmd.Parameters.Add(new SQLiteParameter("@restorepointfullpath"));
			cmd.Parameters.Add(new SQLiteParameter("@restorepointname"));
			cmd.Parameters.Add(new SQLiteParameter("@restorepointtype"));
			cmd.Parameters.Add(new SQLiteParameter("@auditresultid"));

			// Once this assignment has happened, the getter returns this same command and never
			// rebuilds it.
			this.insertSystemRestoreItemCommand = cmd;
		}

		/// <summary>
		/// Same flow as InsertFileDownloadHistoryItem, but against the SystemRestores command and
		/// its own counter, so IDs in the two tables advance independently. Reading
		/// InsertSystemRestoreItemCommand on the first call is what builds the command.
		/// </summary>
		public long InsertSystemRestoreItem(
			string rowid = null,
			string aclchangesecurityid = null,
			string aclchangeusername = null,
			string backupfilename = null,
			string changeevent = null,
			string changelogentryflags = null,
			long? changelogentrysequencenumber = null,
			string changelogentrytype = null,
			string changelogfilename = null,
			DateTime? created = null,
			uint? debuginfoprocessid = null,
			string debuginfoprocessname = null,
			uint? debuginfothreadid = null,
			DateTime? debuginfotimestamp = null,
			string fileattributes = null,
			string newfilename = null,
			string originalfilename = null,
			string originalshortfilename = null,
			string originalvolumepath = null,
			string processname = null,
			string restorepointdescription = null,
			string restorepointfullpath = null,
			string restorepointname = null,
			string restorepointtype = null,
			long? auditresultid = null
			)
		{
			// With the counter at 0, the first call writes and returns ID 1 and the second writes
			// and returns 2.
			long currentSystemRestoreID
				= ++CurrentSystemRestoreID;

			// Each of the 26 parameters is assigned on every call, so a value from an earlier row
			// never stays on this one.
			this.InsertSystemRestoreItemCommand.Parameters["@id"].Value
				= currentSystemRestoreID;
			this.InsertSystemRestoreItemCommand.Parameters["@rowid"].Value
				= rowid;
			this.InsertSystemRestoreItemCommand.Parameters["@aclchangesecurityid"].Value
				= aclchangesecurityid;
			this.InsertSystemRestoreItemCommand.Parameters["@aclchangeusername"].Value
				= aclchangeusername;
			this.InsertSystemRestoreItemCommand.Parameters["@backupfilename"].Value
				= backupfilename;
			this.InsertSystemRestoreItemCommand.Parameters["@changeevent"].Value
				= changeevent;
			this.InsertSystemRestoreItemCommand.Parameters["@changelogentryflags"].Value
				= changelogentryflags;
			this.InsertSystemRestoreItemCommand.Parameters["@changelogentrysequencenumber"].Value
				= changelogentrysequencenumber;
			this.InsertSystemRestoreItemCommand.Parameters["@changelogentrytype"].Value
				= changelogentrytype;
			this.InsertSystemRestoreItemCommand.Parameters["@changelogfilename"].Value
				= changelogfilename;
			this.InsertSystemRestoreItemCommand.Parameters["@created"].Value
				= created;
			// The process and thread IDs are boxed as uint values; a null argument becomes a null
			// reference.
			this.InsertSystemRestoreItemCommand.Parameters["@debuginfoprocessid"].Value
				= debuginfoprocessid;
			this.InsertSystemRestoreItemCommand.Parameters["@debuginfoprocessname"].Value
				= debuginfoprocessname;
			this.InsertSystemRestoreItemCommand.Parameters["@debuginfothreadid"].Value
				= debuginfothreadid;
			this.InsertSystemRestoreItemCommand.Parameters["@debuginfotimestamp"].Value
				= debuginfotimestamp;
			this.InsertSystemRestoreItemCommand.Parameters["@fileattributes"].Value
				= fileattributes;
			this.InsertSystemRestoreItemCommand.Parameters["@newfilename"].Value
				= newfilename;
			this.InsertSystemRestoreItemCommand.Parameters["@originalfilename"].Value
				= originalfilename;
			this.InsertSystemRestoreItemCommand.Parameters["@originalshortfilename"].Value
				= originalshortfilename;
			this.InsertSystemRestoreItemCommand.Parameters["@originalvolumepath"].Value
				= originalvolumepath;
			this.InsertSystemRestoreItemCommand.Parameters["@processname"].Value
				= processname;
			this.InsertSystemRestoreItemCommand.Parameters["@restorepointdescription"].Value
				= restorepointdescription;
			this.InsertSystemRestoreItemCommand.Parameters["@restorepointfullpath"].Value
				= restorepointfullpath;
			this.InsertSystemRestoreItemCommand.Parameters["@restorepointname"].Value
				= restorepointname;
			this.InsertSystemRestoreItemCommand.Parameters["@restorepointtype"].Value
				= restorepointtype;
			this.InsertSystemRestoreItemCommand.Parameters["@auditresultid"].Value
				= auditresultid;

			// If this throws, the counter has already advanced, and the parameters keep this
			// call's values until the next call overwrites them.
			this.InsertSystemRestoreItemCommand.ExecuteNonQuery();

			return currentSystemRestoreID;
		}

		#endregion

		#region Persistence

		/// <summary>
		/// Builds the Persistence insert command on first access and returns the cached command
		/// after that; it returns null while Connection is null.
		/// </summary>
		private SQLiteCommand InsertPersistenceItemCommand
		{
			get
			{
				// The getter tests the field itself, so a build skipped for lack of a connection
				// is tried again on each access.
				if (insertPersistenceItemCommand == null)
				{
					InitializeInsertPersistenceItemCommand();
				}
				return insertPersistenceItemCommand;
			}
		}

		/// <summary>
		/// When called will create a new <see cref="SQLiteCommand"/> and set default
		/// values for its <see cref="SQLiteParameter"/>.  This is called only one time per
		/// instance of this class to create entries in the SQLite database's Persistence
		/// table.
		/// </summary>
		private void InitializeInsertPersistenceItemCommand()
		{
			// Only connect to the database if a connection to it has been
			// specified.
			if (Connection == null)
			{
				// Leaves insertPersistenceItemCommand unset so the getter can build the command
				// later, once Connection is available.
				return;
			}

			// The new command is bound to the current connection object and keeps it for as long
			// as it stays cached.
			SQLiteCommand cmd = Connection.CreateCommand();

			// Persistence has 49 columns, each paired by position with a placeholder below, ID
			// first and AuditResultId last. Keeping both lists in the same order is what makes
			// each value land in its column.
			cmd.CommandText = "INSERT INTO Persistence( "
				+ "ID, "
				+ "RowId, "
				+ "PersistenceType, "
				+ "LinkFilePath, "
				+ "Arguments, "
				+ "CertificateIssuer, "
				+ "CertificateSubject, "
				+ "DescriptiveName, "
				+ "FileAccessed, "
				+ "FileChanged, "
				+ "FileCreated, "
				+ "FileModified, "
				+ "FileOwner, "
				+ "FilePath, "
				+ "Md5Sum, "
				+ "Mode, "
				+ "PathCertificateIssuer, "
				+ "PathCertificateSubject, "
				+ "PathMd5sum, "
				+ "PathSha1sum, "
				+ "PathSha256sum, "
				+ "PathSignatureDescription, "
				+ "PathSignatureExists, "
				+ "PathSignatureVerified, "
				+ "RegContext, "
				+ "RegModified, "
				+ "RegOwner, "
				+ "RegPath, "
				+ "RegText, "
				+ "RegValue, "
				+ "ServiceDLL, "
				+ "ServiceDLLCertificateIssuer, "
				+ "ServiceDLLCertificateSubject, "
				+ "ServiceDLLMd5sum, "
				+ "ServiceDLLSha1sum, "
				+ "ServiceDLLSha256sum, "
				+ "ServiceDLLSignatureDescription, "
				+ "ServiceDLLSignatureExists, "
				+ "ServiceDLLSignatureVerified, "
				+ "ServiceName, "
				+ "ServicePath, "
				+ "Sha1Sum, "
				+ "Sha256Sum, "
				+ "SignatureDescription, "
				+ "SignatureExists, "
				+ "SignatureVerified, "
				+ "StartedAs, "
				+ "Status, "
				+ "AuditResultId"
				+ ")"
				+ "VALUES ( "
				+ "@id, "
				+ "@rowid, "
				+ "@persistencetype, "
				+ "@linkfilepath, "
				+ "@arguments, "
				+ "@certificateissuer, "
				+ "@certificatesubject, "
				+ "@descriptivename, "
				+ "@fileaccessed, "
				+ "@filechanged, "
				+ "@filecreated, "
				+ "@filemodified, "
				+ "@fileowner, "
				+ "@filepath, "
				+ "@md5sum, "
				+ "@mode, "
				+ "@pathcertificateissuer, "
				+ "@pathcertificatesubject, "
				+ "@pathmd5sum, "
				+ "@pathsha1sum, "
				+ "@pathsha256sum, "
				+ "@pathsignaturedescription, "
				+ "@pathsignatureexists, "
				+ "@pathsignatureverified, "
				+ "@regcontext, "
				+ "@regmodified, "
				+ "@regowner, "
				+ "@regpath, "
				+ "@regtext, "
				+ "@regvalue, "
				+ "@servicedll, "
				+ "@servicedllcertificateissuer, "
				+ "@servicedllcertificatesubject, "
				+ "@servicedllmd5sum, "
				+ "@servicedllsha1sum, "
				+ "@servicedllsha256sum, "
				+ "@servicedllsignaturedescription, "
				+ "@servicedllsignatureexists, "
				+ "@servicedllsignatureverified, "
				+ "@servicename, "
				+ "@servicepath, "
				+ "@sha1sum, "
				+ "@sha256sum, "
				+ "@signaturedescription, "
				+ "@signatureexists, "
				+ "@signatureverified, "
				+ "@startedas, "
				+ "@status, "
				+ "@auditresultid);";

			// One parameter for each placeholder, named identically. Only names are given here, so
			// whatever sets the values must look them up by these exact strings.
			cmd.Parameters.Add(new SQLiteParameter("@id"));
			cmd.Parameters.Add(new SQLiteParameter("@rowid"));
			cmd.Parameters.Add(new SQLiteParameter("@persistencetype"));
			cmd.Parameters.Add(new SQLiteParameter("@linkfilepath"));
			cmd.Parameters.Add(new SQLiteParameter("@arguments"));
			cmd.Parameters.Add(new SQLiteParameter("@certificateissuer"));
			cmd.Parameters.Add(new SQLiteParameter("@certificatesubject"));
			cmd.Parameters.Add(new SQLiteParameter("@descriptivename"));
			cmd.Parameters.Add(new SQLiteParameter("@fileaccessed"));
			cmd.Parameters.Add(new SQLiteParameter("@filechanged"));
			cmd.Parameters.Add(new SQLiteParameter("@filecreated"));
			cmd.Parameters.Add(new SQLiteParameter("@filemodified"));
			cmd.Parameters.Add(new SQLiteParameter("@fileowner"));
			cmd.Parameters.Add(new SQLiteParameter("@filepath"));
			cmd.Parameters.Add(new SQLiteParameter("@md5sum"));
			cmd.Parameters.Add(new SQLiteParameter("@mode"));
			cmd.Parameters.Add(new SQLiteParameter("@pathcertificateissuer"));
			cmd.Parameters.Add(new SQLiteParameter("@pathcertificatesubject"));
			cmd.Parameters.Add(new SQLiteParameter("@pathmd5sum"));
			cmd.Parameters.Add(new SQLiteParameter("@pathsha1sum"));
			cmd.Parameters.Add(new SQLiteParameter("@pathsha256sum"));
			cmd.Parameters.Add(new SQLiteParameter("@pathsignaturedescription"));
			cmd.Parameters.Add(new SQLiteParameter("@pathsignatureexists"));
			cmd.Parameters.Add(new SQLiteParameter("@pathsignatureverified"));
			cmd.Parameters.Add(new SQLiteParameter("@regcontext"));
			cmd.Parameters.Add(new SQLiteParameter("@regmodified"));
			cmd.Parameters.Add(new SQLiteParameter("@regowner"));
			cmd.Parameters.Add(new SQLiteParameter("@regpath"));
			cmd.Parameters.Add(new SQLiteParameter("@regtext"));
			cmd.Parameters.Add(new SQLiteParameter("@regvalue"));
			cmd.Parameters.Add(new SQLiteParameter("@servicedll"));
			cmd.Parameters.Add(new SQLiteParameter("@servicedllcertificateissuer"));
			cmd.Parameters.Add(new SQLiteParameter("@servicedllcertificatesubject"));
			cmd.Parameters.Add(new SQLiteParameter("@servicedllmd5sum"));
			cmd.Parameters.Add(new SQLiteParameter("@servicedllsha1sum"));
			cmd.Parameters.Add(new SQLiteParameter("@servicedllsha256sum"));
			cmd.Parameters.Add(new SQLiteParameter("@servicedllsignaturedescription"));
			cmd.Parameters.Add(new SQLiteParameter("@servicedllsignatureexists"));
			cmd.Parameters.Add(new SQLiteParameter("@servicedllsignatureverified"));
			cmd.Parameters.Add(new SQLiteParameter("@servicename"));
			cmd.Parameters.Add(new SQLiteParameter("@servicepath"));
			cmd.Parameters.Add(new SQLiteParameter("@sha1sum"));
			cmd.Parameters.Add(new SQLiteParameter("@sha256sum"));
			cmd.Parameters.Add(new SQLiteParameter("@signaturedescription"));
			cmd.Parameters.Add(new SQLiteParameter("@signatureexists"));
			cmd.Parameters.Add(new SQLiteParameter("@signatureverified"));
			cmd.Parameters.Add(new SQLiteParameter("@startedas"));
			cmd.Parameters.Add(new SQLiteParameter("@status"));
			cmd.Parameters.Add(new SQLiteParameter("@auditresultid"));

			// The command is stored only after all 49 parameters exist, so anything reading the
			// field sees either null or the complete command.
			this.insertPersistenceItemCommand = cmd;
		}

		#endregion
	}
}
