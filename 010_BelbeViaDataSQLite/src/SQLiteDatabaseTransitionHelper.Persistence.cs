/*
 * Moves persistence audit data from the Persistence table into two tables: ItemSummaries, which
 * gets a summary row for each item, and PersistenceItems, a new table that links back to that
 * summary. TransitionPersistence must insert the summary rows before it copies the items, because
 * the copy looks up the new summary ID by ItemID and AuditType. TransitionPersisenceRelations
 * rebuilds PersistenceRelations so that its rows get foreign keys, keeping the same IDs and
 * values.
 */
using System.Data.SQLite;
using BelbeVia.Core;
using BelbeVia.Data;

namespace BelbeVia.Data.SQLite
{
	public partial class SQLiteDatabaseTransitionHelper
	{
		public void TransitionPersistence() 
		{
			// Each column is nullable, so a source row with any field missing still copies. When a
			// summary is deleted, the ON DELETE SET NULL clause clears ItemSummaryID and keeps the
			// item row.
			Database.ExecuteNonQuery(@"
			CREATE TABLE PersistenceItems
			(	
				ID INTEGER NOT NULL PRIMARY KEY,
				PersistenceType TEXT NULL,
				LinkFilePath TEXT NULL,
				HasFile BOOLEAN NULL,
				HasRegistry BOOLEAN NULL,
				HasService BOOLEAN NULL,

				RegPath TEXT NULL,
				RegModified TIMESTAMP NULL,
				RegOwner TEXT NULL,
				RegContext TEXT NULL,
				RegText TEXT NULL,
				RegValue TEXT NULL,

				FilePath TEXT NULL,				
				FileOwner TEXT NULL,
				FileMD5 TEXT NULL,
				FileSHA1 TEXT NULL,
				FileSHA256 TEXT NULL,
				FileIsMD5InWhitelist BOOLEAN NULL,
				FileCreated TIMESTAMP NULL,
				FileAccessed TIMESTAMP NULL,
				FileModified TIMESTAMP NULL,
				FileChanged TIMESTAMP NULL,
				FileSignatureExists BOOLEAN NULL,
				FileSignatureVerified BOOLEAN NULL,
				FileSignatureDescription TEXT NULL,
				FileCertificateIssuer TEXT NULL,
				FileCertificateSubject TEXT NULL,

				ServiceName TEXT NULL,
				ServiceDescriptiveName TEXT NULL,
				ServicePath TEXT NULL,
				ServiceArguments TEXT NULL,
				ServiceStatus TEXT NULL,
				ServiceMode TEXT NULL,
				ServiceDLL TEXT NULL,
				ServiceStartedAs TEXT NULL,
				ServicePathMD5 TEXT NULL,
				ServicePathIsMD5InWhitelist BOOLEAN NULL,
				ServicePathSHA1 TEXT NULL,
				ServicePathSHA256 TEXT NULL,
				ServiceDLLMD5 TEXT NULL,
				ServiceDLLIsMD5InWhitelist BOOLEAN NULL,
				ServiceDLLSHA1 TEXT NULL,
				ServiceDLLSHA256 TEXT NULL,
				ServicePathSignatureExists BOOLEAN NULL,
				ServicePathSignatureVerified BOOLEAN NULL,
				ServicePathSignatureDescription TEXT NULL,
				ServicePathCertificateIssuer TEXT NULL,
				ServicePathCertificateSubject TEXT NULL,
				ServiceDLLSignatureExists BOOLEAN NULL,
				ServiceDLLSignatureVerified BOOLEAN NULL,
				ServiceDLLSignatureDescription TEXT NULL,
				ServiceDLLCertificateIssuer TEXT NULL,
				ServiceDLLCertificateSubject TEXT NULL,

				ItemSummaryID INTEGER NULL,
				FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL	
			);");

			// The TimelineId test sits in the join condition, not in a WHERE, so untagged rows
			// still produce a summary. A Persistence row with ID 7 and no matching tag gives
			// ItemID 7 with a NULL Tag and Comment. Its Summary1 to Summary5 come from
			// PersistenceType, RegPath, FilePath, ServiceName and ServicePath. Each matching tag
			// relation adds one summary row.
			Database.ExecuteNonQuery(@"INSERT INTO ItemSummaries
					(ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2, Summary3, Summary4, Summary5)
					SELECT 
					pers.ID, @auditType, pers.RowId, tag.Tag, tag.Comment, pers.PersistenceType, pers.RegPath, pers.FilePath, pers.ServiceName, pers.ServicePath
					FROM Persistence pers
					LEFT OUTER JOIN TagRelations tag ON pers.ID = tag.PersistenceId 
					AND tag.TimelineId IS NULL;", new QueryParameter("@auditType", AuditType.Persistence.ToString()));
			
			// The WHERE on sum.AuditType drops every row that has no persistence summary, so the
			// ItemSummaries join acts like an inner join. The AuditType test also stops a summary
			// from another audit type that shares the ItemID from being picked. HasFile,
			// HasRegistry and HasService are 1 when the joined relation row has that ID set and 0
			// when it does not. They are also 0 when there is no relation row at all, because the
			// left join then leaves the ID NULL. GROUP BY pers.ID keeps one row for each
			// persistence ID, as the ID primary key requires. The source IDs are kept as they are,
			// so the IDs already stored in PersistenceRelations still point to the matching
			// PersistenceItems rows.
			Database.ExecuteNonQuery(@"INSERT INTO PersistenceItems ( ID, PersistenceType, LinkFilePath, HasFile, HasRegistry, HasService, RegPath, RegModified, RegOwner, RegContext, RegText, RegValue, FilePath, FileOwner, FileMD5, FileSHA1, FileSHA256, FileIsMD5InWhitelist, FileCreated, FileAccessed, FileModified, FileChanged, FileSignatureExists, FileSignatureVerified, FileSignatureDescription, FileCertificateIssuer, FileCertificateSubject, ServiceName, ServiceDescriptiveName, ServicePath, ServiceArguments, ServiceStatus, ServiceMode, ServiceDLL, ServiceStartedAs, ServicePathMD5, ServicePathSHA1, ServicePathSHA256, ServicePathIsMD5InWhitelist, ServiceDLLMD5, ServiceDLLSHA1, ServiceDLLSHA256, ServiceDLLIsMD5InWhitelist, ServicePathSignatureExists,                                                                                                                                       ServicePathSignatureVerified, ServicePathSignatureDescription, ServicePathCertificateIssuer, ServicePathCertificateSubject, ServiceDLLSignatureExists, ServiceDLLSignatureVerified, ServiceDLLSignatureDescription, ServiceDLLCertificateIssuer, ServiceDLLCertificateSubject, ItemSummaryID) 
					SELECT 
					DISTINCT(pers.ID), pers.PersistenceType, pers.LinkFilePath, rel.FileId NOT NULL, rel.RegistryId NOT NULL, rel.ServiceId NOT NULL, pers.RegPath, pers.RegModified, pers.RegOwner, pers.RegContext, pers.RegText, pers.RegValue, pers.FilePath, pers.FileOwner, pers.Md5Sum, pers.Sha1Sum, pers.Sha256Sum, pers.IsMD5InWhitelist, pers.FileCreated, pers.FileAccessed, pers.FileModified, pers.FileChanged, pers.SignatureExists, pers.SignatureVerified, pers.SignatureDescription, pers.CertificateIssuer, pers.CertificateSubject, pers.ServiceName, pers.DescriptiveName, pers.ServicePath, pers.Arguments, pers.Status, pers.Mode, pers.ServiceDLL, pers.StartedAs, PathMd5Sum, pers.PathSHA1sum, pers.PathSHA256sum, pers.IsPathMD5InWhitelist, pers.ServiceDLLMD5Sum, pers.ServiceDLLSHA1sum, pers.ServiceDLLSHA256sum, pers.IsServiceDLLMD5InWhitelist, pers.PathSignatureExists, pers.PathSignatureVerified, pers.PathSignatureDescription, pers.PathCertificateIssuer, pers.PathCertificateSubject, pers.ServiceDLLSignatureExists, pers.ServiceDLLSignatureVerified, pers.ServiceDLLSignatureDescription, pers.ServiceDLLCertificateIssuer, pers.ServiceDLLCertificateSubject, sum.ID
					FROM Persistence pers
					LEFT OUTER JOIN ItemSummaries sum ON pers.ID = sum.ItemID
					LEFT OUTER JOIN PersistenceRelations rel ON rel.PersistenceId = pers.ID
					WHERE sum.AuditType = @auditType
					GROUP BY pers.ID;", new QueryParameter("@auditType", AuditType.Persistence.ToString()));
		}

		/// <summary>
		/// SQLite's ALTER TABLE cannot add foreign keys to a table that already exists, so the
		/// table is rebuilt through a temporary copy.
		/// </summary>
		public void TransitionPersisenceRelations()
		{
			Database.ExecuteNonQuery(@"
				CREATE TABLE PersistenceRelations_temp
				(	
					ID INTEGER NOT NULL PRIMARY KEY,
					FileID INTEGER NULL,
					ServiceID INTEGER NULL,
					RegistryID INTEGER NULL,
					PersistenceID INTEGER NULL,
					FOREIGN KEY(FileID) REFERENCES Files(ID) ON DELETE SET NULL,
					FOREIGN KEY(ServiceID) REFERENCES Services(ID) ON DELETE SET NULL,
					FOREIGN KEY(RegistryID) REFERENCES RegistryKeys(ID) ON DELETE SET NULL,
					FOREIGN KEY(PersistenceID) REFERENCES PersistenceItems(ID) ON DELETE SET NULL
				);");
			// SELECT * maps columns by position, so the old table must have the same five columns
			// in the order ID, FileID, ServiceID, RegistryID, PersistenceID.
			Database.ExecuteNonQuery(@"INSERT INTO PersistenceRelations_temp SELECT *
					FROM PersistenceRelations;");
			// The old table is dropped only after its rows are copied, and it has to be gone
			// before the rename can take its name.
			Database.ExecuteNonQuery("DROP TABLE PersistenceRelations;");
			Database.ExecuteNonQuery(@"ALTER TABLE PersistenceRelations_temp RENAME TO PersistenceRelations;");
		}
	}
}
