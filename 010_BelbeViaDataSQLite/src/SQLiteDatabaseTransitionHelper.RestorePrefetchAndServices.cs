/*
 * Moves system restore, prefetch and service records from an older table layout to one where each
 * record row points at a row in ItemSummaries, carrying over item-level tags and comments. Each
 * method runs a fixed sequence of SQL statements through this.Database.ExecuteNonQuery: build the
 * new-shaped table, insert one or more summary rows per old record, copy the records across with
 * the new summary ID, drop the old tables, and move the generic string side table into a typed
 * child table. The @auditType parameter is the AuditType enum name, which keeps summaries of
 * different record kinds apart when they share an ItemID.
 */
using log4net;

namespace BelbeVia.Data.SQLite
{
	public partial class SQLiteDatabaseTransitionHelper
	{

		/// <summary>
		/// Works in an order where each step reads what the step before wrote: summaries come from
		/// the old SystemRestores rows, timeline items and the new table rows look those summaries
		/// up, and only then is the old table dropped and replaced. Running it on a database
		/// without the old SystemRestores, TagRelations, TimeRelations or SystemRestoresStrings
		/// tables makes the first statement that reads them fail.
		/// </summary>
		public void TransitionSystemRestores()
		{
			// Warning: This is very specific to the 1.0 Release version's database

			// Create a temporary table of the current System Restore table definition
			this.Database.ExecuteNonQuery( @"CREATE TABLE SystemRestores_Temp
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						ACLChangeSID TEXT NULL,
						ACLChangeUsername TEXT NULL,
						BackupFileName TEXT NULL,
						ChangeEvent TEXT NULL,
						ChangeLogEntryFlags TEXT NULL,
						ChangeLogEntrySequenceNumber INTEGER NULL,
						ChangeLogEntrySequenceNumberAsDisplayed TEXT NULL,
						ChangeLogEntryType TEXT NULL,
						ChangeLogFileName TEXT NULL,
						Created TIMESTAMP NULL,
						DebugInfoPID INTEGER NULL,
						DebugInfoProcessName TEXT NULL,
						DebugInfoThreadID INTEGER NULL,
						DebugInfoTimeStamp TIMESTAMP NULL,
						FileAttributes TEXT NULL,
						NewFileName TEXT NULL,
						OriginalFileName TEXT NULL,
						OriginalShortFileName TEXT NULL,
						OriginalVolumePath TEXT NULL,
						ProcessName TEXT NULL,
						RestorePointDescription TEXT NULL,
						RestorePointFullPath TEXT NULL,
						RestorePointName TEXT NULL,
						RestorePointType TEXT NULL,
						ItemSummaryID INTEGER NULL,
						FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL
					);" );

			// A left join keeps records that have no tag, with NULL for Tag and Comment. Tag
			// rows that belong to a timeline entry are left out, so only item-level tags and
			// comments move onto the summary.
			this.Database.ExecuteNonQuery( @"INSERT INTO ItemSummaries
					( ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2, UniqueUsername, UniquePID1 )
					SELECT 
					restore.ID, @auditType, restore.RowId, tag.Tag, tag.Comment, restore.RestorePointName, restore.RestorePointDescription, restore.AclChangeUsername, restore.DebugInfoProcessID
					FROM SystemRestores restore
					LEFT OUTER JOIN TagRelations tag ON restore.ID = tag.RestoreId 
					AND tag.TimelineId IS NULL;", 
					new QueryParameter( "@auditType", AuditType.SystemRestore.ToString() ) );

			// Joins time rows to summaries through RestoreId and the restore type. The WHERE test
			// on sum.AuditType drops any time row with no matching summary, including rows whose
			// RestoreId is NULL. If a restore has two summaries, each of its time rows yields two
			// timeline items.
			this.Database.ExecuteNonQuery( @"INSERT INTO TimelineItems
					( EventTimestamp, EventType, ItemSummaryID )
					SELECT 
					time.RelatedValue, time.RelatedColumn, sum.ID
					FROM TimeRelations time
					LEFT OUTER JOIN ItemSummaries sum ON time.RestoreId = sum.ItemID 
					WHERE sum.AuditType = @auditType;", 
					new QueryParameter( "@auditType", AuditType.SystemRestore.ToString() ) );

			// Renames columns on the way, for example AclChangeSecurityID to ACLChangeSID and
			// DebugInfoProcessID to DebugInfoPID, and fills the AsDisplayed column with TONUMERIC
			// of the sequence number. GROUP BY restore.ID keeps one row per restore. When restore
			// 5 has two summaries, SQLite takes sum.ID from one row of that group. The previous
			// insert gives every restore at least one summary of this type, so the WHERE filter
			// keeps all restores.
			this.Database.ExecuteNonQuery( @"INSERT INTO SystemRestores_Temp( ID, ACLChangeSID, ACLChangeUsername, BackupFileName, ChangeEvent, ChangeLogEntryFlags, ChangeLogEntrySequenceNumber, ChangeLogEntrySequenceNumberAsDisplayed, ChangeLogEntryType, ChangeLogFileName, Created, DebugInfoPID, DebugInfoProcessName, DebugInfoThreadId, DebugInfoTimeStamp, FileAttributes, NewFileName, OriginalFileName, OriginalShortFileName, OriginalVolumePath, ProcessName, RestorePointDescription, RestorePointFullPath, RestorePointName, RestorePointType, ItemSummaryId)
					SELECT DISTINCT(restore.ID), restore.AclChangeSecurityID, restore.AclChangeUsername, restore.BackupFileName, restore.ChangeEvent, restore.ChangeLogEntryFlags, restore.ChangeLogEntrySequenceNumber, TONUMERIC(restore.ChangeLogEntrySequenceNumber), restore.ChangeLogEntryType, restore.ChangeLogFileName, restore.Created, restore.DebugInfoProcessID, restore.DebugInfoProcessName, restore.DebugInfoThreadId, restore.DebugInfoTimeStamp, restore.FileAttributes, restore.NewFileName, restore.OriginalFileName, restore.OriginalShortFileName, restore.OriginalVolumePath, restore.ProcessName, restore.RestorePointDescription, restore.RestorePointFullPath, restore.RestorePointName, restore.RestorePointType, sum.ID
					FROM SystemRestores restore 
					LEFT OUTER JOIN ItemSummaries sum ON restore.ID = sum.ItemID
					WHERE sum.AuditType = @auditType GROUP BY restore.ID;",
					new QueryParameter( "@auditType", AuditType.SystemRestore.ToString() ) );

			// The old table must be dropped before the rename, because the temporary table cannot
			// take the name SystemRestores while that name is still in use.
			this.Database.ExecuteNonQuery( @"DROP TABLE SystemRestores;" );

			this.Database.ExecuteNonQuery( @"ALTER TABLE SystemRestores_Temp RENAME TO SystemRestores;" );

			// Created after the rename so that its foreign key names the rebuilt SystemRestores
			// table.
			this.Database.ExecuteNonQuery( @"CREATE TABLE SystemRestoreHives
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						Hive TEXT NOT NULL,	
						SystemRestoreID INTEGER NULL,
						FOREIGN KEY (SystemRestoreID) REFERENCES SystemRestores(ID) ON DELETE SET NULL
					);" );

			// Keeps the string row IDs, and SysRestoreRegHiveId becomes the parent link. Hive is
			// NOT NULL, so a string row with a NULL StringValue makes this insert fail.
			this.Database.ExecuteNonQuery( @"INSERT INTO SystemRestoreHives
				(ID, Hive, SystemRestoreID)
				SELECT DISTINCT(string.ID), string.StringValue, string.SysRestoreRegHiveId
				FROM SystemRestoresStrings string" );

			this.Database.ExecuteNonQuery( @"DROP TABLE SystemRestoresStrings;" );
		}

		/// <summary>
		/// Uses the same summary, timeline, copy, drop and rename sequence as the restore
		/// migration. Here the summaries hold the application file name, full path and execution
		/// count, and PrefetchStrings becomes PrefetchAccessedFiles.
		/// </summary>
		public void TransitionPrefetch()
		{
			this.Database.ExecuteNonQuery( @"CREATE TABLE Prefetch_Temp
				(	
					ID INTEGER NOT NULL PRIMARY KEY,
					FullPath TEXT NULL,
					ApplicationFileName TEXT NULL,			
					ApplicationFullPath TEXT NULL,		
					LastRun TIMESTAMP NULL,
					Created TIMESTAMP NULL,
					PrefetchHash TEXT NULL,
					Size INTEGER NULL,
					SizeAsDisplayed TEXT NULL,
					ReportedSize INTEGER NULL,
					ReportedSizeAsDisplayed TEXT NULL,
					TimesExecuted INTEGER NULL,
					TimesExecutedAsDisplayed TEXT NULL,		
					ItemSummaryID INTEGER NULL,
					FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL
				);" );

			this.Database.ExecuteNonQuery( @"INSERT INTO ItemSummaries
					(ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2, Summary3)
					SELECT 
					prefetch.ID, @auditType, prefetch.RowId, tag.Tag, tag.Comment, prefetch.ApplicationFileName, prefetch.ApplicationFullPath, prefetch.TimesExecuted
					FROM Prefetch prefetch
					LEFT OUTER JOIN TagRelations tag ON prefetch.ID = tag.PrefetchId 
					AND tag.TimelineId IS NULL;",
					new QueryParameter( "@auditType", AuditType.Prefetch.ToString() ) );

			// Matches time rows through PrefetchId. As with restores, a time row with no prefetch
			// summary is dropped by the AuditType filter.
			this.Database.ExecuteNonQuery( @"INSERT INTO TimelineItems
					( EventTimestamp, EventType, ItemSummaryID )
					SELECT 
					time.RelatedValue, time.RelatedColumn, sum.ID
					FROM TimeRelations time
					LEFT OUTER JOIN ItemSummaries sum ON time.PrefetchId = sum.ItemID 
					WHERE sum.AuditType = @auditType;",
					new QueryParameter( "@auditType", AuditType.Prefetch.ToString() ) );

			// SizeInBytes and ReportedSizeInBytes are stored as plain integers and also as display
			// text made by TOBYTES, and TimesExecuted gets a TONUMERIC display copy. GROUP BY
			// prefetch.ID collapses the extra rows that appear when one prefetch entry has several
			// summaries.
			this.Database.ExecuteNonQuery( @"INSERT INTO Prefetch_Temp( ID, FullPath, ApplicationFileName, ApplicationFullPath, LastRun, Created, PrefetchHash, Size, SizeAsDisplayed, ReportedSize, ReportedSizeAsDisplayed, TimesExecuted, TimesExecutedAsDisplayed, ItemSummaryID )
					SELECT DISTINCT(prefetch.ID), prefetch.FullPath, prefetch.ApplicationFileName, prefetch.ApplicationFullPath, prefetch.LastRun, prefetch.Created, prefetch.PrefetchHash, prefetch.SizeInBytes, TOBYTES(prefetch.SizeInBytes), prefetch.ReportedSizeInBytes, TOBYTES(prefetch.ReportedSizeInBytes), prefetch.TimesExecuted, TONUMERIC(prefetch.TimesExecuted), sum.ID
					FROM Prefetch prefetch 
					LEFT OUTER JOIN ItemSummaries sum ON prefetch.ID = sum.ItemID
					WHERE sum.AuditType = @auditType GROUP BY prefetch.ID;",
					new QueryParameter( "@auditType", AuditType.Prefetch.ToString() ) );

			this.Database.ExecuteNonQuery( @"DROP TABLE Prefetch;" );

			this.Database.ExecuteNonQuery( @"ALTER TABLE Prefetch_Temp RENAME TO Prefetch;" );

			this.Database.ExecuteNonQuery( @"CREATE TABLE PrefetchAccessedFiles
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						AccessedFile TEXT NOT NULL,	
						PrefetchID INTEGER NULL,
						FOREIGN KEY (PrefetchID) REFERENCES Prefetch(ID) ON DELETE SET NULL
					);" );

			// Keeps the string row IDs and turns PrefetchAccessedFileId into the parent link. A
			// NULL StringValue breaks the NOT NULL constraint on AccessedFile.
			this.Database.ExecuteNonQuery( @"INSERT INTO PrefetchAccessedFiles( ID, AccessedFile, PrefetchID)
					SELECT DISTINCT(string.ID), string.StringValue, string.PrefetchAccessedFileId
					FROM PrefetchStrings string;" );


			this.Database.ExecuteNonQuery( @"DROP TABLE PrefetchStrings;" );

		}

		/// <summary>
		/// Differs from the other two migrations because the old table is named ServiceItems. The
		/// new Services table can therefore be created under its final name, with no temporary
		/// table or rename. Descriptions are split out first, so the later copy can join them by
		/// service ID.
		/// </summary>
		public void TransitionServices()
		{
			// Warning: This is very specific to the 1.0 Release version's database
			// Create the description table

			this.Database.ExecuteNonQuery( @"CREATE TABLE ServiceDescriptions
					(	
						ID INTEGER NOT NULL PRIMARY KEY,
						Description TEXT NOT NULL,	
						ServiceID INTEGER NULL,
						FOREIGN KEY (ServiceID) REFERENCES Services(ID) ON DELETE SET NULL
					);" );

			// Keeps the string IDs, and ServiceItemDescriptionId becomes ServiceID. The strings
			// table is dropped right after, so ServiceDescriptions then holds the only copy of
			// this text.
			this.Database.ExecuteNonQuery( @"INSERT INTO ServiceDescriptions(ID, Description, ServiceId)
					SELECT 
					DISTINCT(string.ID), string.StringValue, string.ServiceItemDescriptionId
					FROM ServiceItemStrings string;" );

			this.Database.ExecuteNonQuery( @"DROP TABLE ServiceItemStrings;" );

			// create the new services table
			this.Database.ExecuteNonQuery( @"CREATE TABLE Services
					(	
						ID INTEGER NOT NULL PRIMARY KEY,
						PID INTEGER NULL,
						Arguments TEXT NULL,
						DescriptiveName TEXT NULL,
						Mode TEXT NULL,
						Name TEXT NULL,
						Description TEXT NULL,
						StartedAs TEXT NULL,
						ServiceStatus TEXT NULL,
						ServiceType TEXT NULL,
						Path TEXT NULL,
						PathSignatureExists BOOLEAN NULL,
						PathSignatureVerified BOOLEAN NULL,
						PathSignatureDescription TEXT NULL,
						PathCertificateIssuer TEXT NULL,
						PathCertificateSubject TEXT NULL,
						PathMD5 TEXT NULL,
						PathSHA1 TEXT NULL,
						PathSHA256 TEXT NULL,
						PathIsMD5InWhitelist BOOLEAN NULL,
						ServiceDLL TEXT NULL,
						ServiceDLLSignatureExists BOOLEAN NULL,
						ServiceDLLSignatureVerified BOOLEAN NULL,
						ServiceDLLSignatureDescription TEXT NULL,
						ServiceDLLCertificateIssuer TEXT NULL,
						ServiceDLLCertificateSubject TEXT NULL,
						ServiceDLLMD5 TEXT NULL,
						ServiceDLLSHA1 TEXT NULL,
						ServiceDLLSHA256 TEXT NULL,
						ServiceDLLIsMD5InWhitelist BOOLEAN NULL,
						FromPersistence BOOLEAN NULL,
						ItemSummaryID INTEGER NULL,
						FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL	
					);" );

			// transition the tags
			this.Database.ExecuteNonQuery( @"INSERT INTO ItemSummaries
					(ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2, Summary3, Summary4, Summary5)
					SELECT 
					service.ID, @auditType, service.RowId, tag.Tag, tag.Comment, service.Name, service.DescriptiveName, service.Path, service.Arguments, service.Status 
					FROM ServiceItems service
					LEFT OUTER JOIN TagRelations tag ON service.ID = tag.ServiceItemId 
					AND tag.TimelineId IS NULL;",
					new QueryParameter( "@auditType", AuditType.Services.ToString() ) );

			// FromPersistence is the expression per.ServiceId NOT NULL over a left join. A service
			// with a PersistenceRelations row gets 1, and one without gets 0 because the join
			// yields NULL. Several descriptions, persistence rows or summaries multiply the joined
			// rows, and GROUP BY service.ID reduces them to one, taking the other values from a
			// single row of the group. Columns are renamed as they move, such as status to
			// ServiceStatus and PathMD5Sum to PathMD5.
			this.Database.ExecuteNonQuery( @"INSERT INTO Services
					(ID, PID, Arguments, DescriptiveName, Mode, Name, Description, StartedAs, ServiceStatus, ServiceType, Path, PathSignatureExists, PathSignatureVerified, PathSignatureDescription, PathCertificateIssuer, PathCertificateSubject, PathMD5, PathSHA1, PathSHA256, PathIsMD5InWhitelist, ServiceDLL, ServiceDLLSignatureExists, ServiceDLLSignatureVerified, ServiceDLLSignatureDescription, ServiceDLLCertificateIssuer, ServiceDLLCertificateSubject, ServiceDLLMD5, ServiceDLLSHA1, ServiceDLLSHA256, ServiceDLLIsMD5InWhitelist, FromPersistence, ItemSummaryID)
					SELECT 
					DISTINCT(service.ID), service.PID, service.Arguments, service.DescriptiveName, service.Mode, service.Name, desc.Description, service.StartedAs, service.status, service.type, service.Path, service.PathSignatureExists, service.PathSignatureVerified, service.PathSignatureDescription, service.PathCertificateIssuer, service.PathCertificateSubject, service.PathMD5Sum, service.PathSHA1Sum, service.PathSHA256Sum, service.IsPathMD5InWhitelist, service.ServiceDLL, service.ServiceDLLSignatureExists, service.ServiceDLLSignatureVerified, service.ServiceDLLSignatureDescription, service.ServiceDLLCertificateIssuer, service.ServiceDLLCertificateSubject, service.ServiceDLLMD5Sum, service.ServiceDLLSHA1Sum, service.ServiceDLLSHA256Sum, service.IsServiceDLLMD5InWhitelist, per.ServiceId NOT NULL, sum.ID
					FROM ServiceItems service 
					LEFT OUTER JOIN ServiceDescriptions desc ON service.ID = desc.ServiceID
					LEFT OUTER JOIN PersistenceRelations per ON service.ID = per.ServiceID
					LEFT OUTER JOIN ItemSummaries sum ON service.ID = sum.ItemID
					WHERE sum.AuditType = @auditType GROUP BY service.ID;",
					new QueryParameter( "@auditType", AuditType.Services.ToString() ) );

			// Dropped only after the copy, which is the last statement that reads ServiceItems.
			// ServiceDescriptions is kept and still links to the new Services rows by ID.
			this.Database.ExecuteNonQuery( @"DROP TABLE ServiceItems;" );
		}
	}
}
