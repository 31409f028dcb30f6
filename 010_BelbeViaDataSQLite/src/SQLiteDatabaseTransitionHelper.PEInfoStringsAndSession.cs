/*
 * Upgrades an older SQLite schema in place. It covers PE analysis data, per-owner string lists,
 * and session and audit records. Each method follows the same pattern: create the new table, copy
 * rows across with INSERT ... SELECT while keeping their old IDs, then drop the old table. Every
 * statement goes through the shared Database member, and nothing here wraps the steps in a
 * transaction. TransitionStrings depends on TransitionPEInfos having run first: its new tables
 * reference PEInfoSections and PEInfoModules, and its import copy joins against PEInfoModules.
 */
using System;
using System.Data;
using ElleRia;

namespace BelbeVia.Data.SQLite
{
	public partial class SQLiteDatabaseTransitionHelper
	{

        #region SQLiteDatabaseTransitionHelper

        /// <summary>
        /// Rebuilds PEInfos under new column names and moves sections, modules, version, resource
        /// and entry-point data into PEInfo-prefixed tables. Each child table keeps the ID of its
        /// source row, so the PEInfoID values copied across still point at the matching PEInfos
        /// rows.
        /// </summary>
        public void TransitionPEInfos()
		{

            // The new table is built under a temporary name because the old PEInfos must still
            // exist while its rows are read in the next statement. Its three owner foreign keys
            // use ON DELETE SET NULL, so deleting a file, process section or driver leaves the PE
            // row behind with that link cleared.
            Database.ExecuteNonQuery(	@"CREATE TABLE PEInfos_Temp
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						PEType TEXT NULL,
						Subsystem TEXT NULL,
						BaseAddress INTEGER NULL,
						BaseAddressAsDisplayed TEXT NULL,
						PETimeStamp TIMESTAMP NULL,
						ExtraneousBytes INTEGER NULL,
						ExtraneousBytesAsDisplayed TEXT NULL,
						JumpCodeDepth INTEGER NULL,
						JumpCodeDepthAsDisplayed TEXT NULL,
						JumpCodeOpCodes TEXT NULL,
						PECheckSumPEFileRaw INTEGER NULL,
						PECheckSumPEFileAPI INTEGER NULL,
						PECheckSumPEComputedAPI INTEGER NULL,
						ExportsTimeStamp TIMESTAMP NULL,
						ExportsFunctionsCount INTEGER NULL,
						ExportsFunctionsCountAsDisplayed TEXT NULL,
						ExportsNamesCount INTEGER NULL,
						ExportsNamesCountAsDisplayed TEXT NULL,
						ExportsDLL TEXT NULL,
						SignatureExists BOOLEAN NULL,
						SignatureVerified BOOLEAN NULL,
						SignatureDescription TEXT NULL,
						CertificateIssuer TEXT NULL,
						CertificateSubject TEXT NULL,
						SectionsCount INTEGER NULL,
						SectionsCountAsDisplayed TEXT NULL,
						SectionsActualCount INTEGER NULL,
						SectionsActualCountAsDisplayed TEXT NULL,
						FileID INTEGER NULL,
						ProcessSectionID INTEGER NULL,
						DriverID INTEGER NULL,
						FOREIGN KEY (FileID) REFERENCES Files(ID) ON DELETE SET NULL,
						FOREIGN KEY (ProcessSectionID) REFERENCES ProcessSections(ID) ON DELETE SET NULL,
						FOREIGN KEY (DriverID) REFERENCES Drivers(ID) ON DELETE SET NULL
					);" );

            // Columns are matched by position, so the SELECT list must keep the same order as the
            // INSERT list. The old MemorySectionID feeds the new ProcessSectionID. Each
            // AsDisplayed column is filled by TOHEX, TONUMERIC or TOBYTES, which are not built-in
            // SQLite functions; if they are not registered on the connection, this statement
            // fails. DISTINCT applies to the whole selected row, so only fully identical rows
            // collapse. Two rows sharing an ID but differing elsewhere would break the primary key
            // and make the insert fail.
            Database.ExecuteNonQuery(@"INSERT INTO PEInfos_Temp
					(ID, PEType, Subsystem, BaseAddress, BaseAddressAsDisplayed, PETimeStamp, ExtraneousBytes, ExtraneousBytesAsDisplayed, JumpCodeDepth, JumpCodeDepthAsDisplayed, JumpCodeOpCodes, PECheckSumPEFileRaw, PECheckSumPEFileAPI, PECheckSumPEComputedAPI, ExportsTimeStamp, ExportsFunctionsCount, ExportsFunctionsCountAsDisplayed, ExportsNamesCount, ExportsNamesCountAsDisplayed, ExportsDLL, SignatureExists, SignatureVerified, SignatureDescription, CertificateIssuer, CertificateSubject, SectionsCount, SectionsCountAsDisplayed, SectionsActualCount, SectionsActualCountAsDisplayed, FileID, ProcessSectionID, DriverID)
					SELECT 
					DISTINCT(ID), peinfo.PEType, peinfo.Subsystem, peinfo.BaseAddress, TOHEX(peinfo.BaseAddress), peinfo.PETimeStamp, peinfo.ExtraneousBytes, TONUMERIC(peinfo.ExtraneousBytes), peinfo.JumpCodeInfo_Depth, TONUMERIC(peinfo.JumpCodeInfo_Depth), peinfo.JumpCodeInfo_OpCodes, peinfo.PECheckSum_PEFileRaw, peinfo.PECheckSum_PEFileAPI, peinfo.PECheckSum_PEComputedAPI, peinfo.ExportInfo_ExportsTimeStamp, peinfo.ExportInfo_NumberOfFunctions, TONUMERIC(peinfo.ExportInfo_NumberOfFunctions), peinfo.ExportInfo_NumberOfNames, TONUMERIC(peinfo.ExportInfo_NumberOfNames), peinfo.ExportInfo_DllName, peinfo.DigSigInfo_SignatureExists, peinfo.DigSigInfo_SignatureVerified, peinfo.DigSigInfo_Description, peinfo.DigSigInfo_CertificateIssuer, peinfo.DigSigInfo_CertificateSubject, peinfo.SectionsInfo_Count, TONUMERIC(peinfo.SectionsInfo_Count), peinfo.SectionsInfo_ActualCount, TONUMERIC(peinfo.SectionsInfo_ActualCount), peinfo.FileID, peinfo.MemorySectionID, peinfo.DriverID
					FROM PEInfos peinfo;");

            // The drop must come after the copy and before the rename, because the rename target
            // PEInfos cannot already exist.
            Database.ExecuteNonQuery(@"DROP TABLE PEInfos;" );

            Database.ExecuteNonQuery(@"ALTER TABLE PEInfos_Temp RENAME TO PEInfos;");

            // This is created only after the rename, so its foreign key names the rebuilt PEInfos
            // table.
            Database.ExecuteNonQuery(@"CREATE TABLE PEInfoSections
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						PEInfoSectionName TEXT NULL,
						SectionType TEXT NULL,
						Size INTEGER NULL,
						SizeAsDisplayed TEXT NULL,
						DetectedCharacteristics TEXT NULL,
						AverageEntropy FLOAT NULL,
						PEInfoID INTEGER NULL,
						FOREIGN KEY (PEInfoID) REFERENCES PEInfos(ID) ON DELETE SET NULL
					);" );

            // SizeAsDisplayed is derived from SizeInBytes through TOBYTES. The old Name column
            // becomes PEInfoSectionName.
            Database.ExecuteNonQuery(@"INSERT INTO PEInfoSections
					(ID, PEInfoSectionName, SectionType, Size, SizeAsDisplayed, DetectedCharacteristics, AverageEntropy, PEInfoID)
					SELECT 
					DISTINCT(section.ID), section.Name, section.SectionType, section.SizeInBytes, TOBYTES(section.SizeInBytes), section.DetectedCharacteristics, section.AverageEntropy, section.PEInfoID
					FROM Sections section;" );

            Database.ExecuteNonQuery(@"DROP TABLE Sections;" );

            // FunctionsCount keeps the raw number, and FunctionsCountAsDisplayed holds its
            // TONUMERIC form. PEInfoModuleImports, built later in TransitionStrings, joins against
            // this table to fill in ModuleName and PEInfoID.
            Database.ExecuteNonQuery(@"CREATE TABLE PEInfoModules
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						ModuleName TEXT NULL,
						FunctionsCount INTEGER NULL,
						FunctionsCountAsDisplayed TEXT NULL,
						PEInfoID INTEGER NULL,	
						FOREIGN KEY (PEInfoID) REFERENCES PEInfos(ID) ON DELETE SET NULL
					);" );

            // Module IDs are preserved here. That matters because StringListItems.ModuleId is
            // later matched against PEInfoModules.ID.
            Database.ExecuteNonQuery(@"INSERT INTO PEInfoModules
					(ID, ModuleName, FunctionsCount, FunctionsCountAsDisplayed, PEInfoID)
					SELECT 
					DISTINCT(module.ID), module.Name, module.NumberOfFunctions, TONUMERIC(module.NumberOfFunctions), module.PEInfoID
					FROM Modules module;" );


            Database.ExecuteNonQuery(@"DROP TABLE Modules;" );

            // Every version-resource field is stored as nullable text, one row per language entry
            // of a PE.
            Database.ExecuteNonQuery(@"CREATE TABLE PEInfoVersionInformations
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						Language TEXT NULL,
						ProductName TEXT NULL,
						ProductVersion TEXT NULL,
						Comments TEXT NULL,
						CompanyName TEXT NULL,
						FileDescription TEXT NULL,
						FileVersion TEXT NULL,
						InternalName TEXT NULL,
						LegalCopyright TEXT NULL,
						OriginalFilename TEXT NULL,
						LegalTrademarks TEXT NULL,
						PrivateBuild TEXT NULL,
						SpecialBuild TEXT NULL,
						PEInfoId INTEGER NULL,
						FOREIGN KEY (PEInfoId) REFERENCES PEInfos(ID) ON DELETE SET NULL
					);" );
			
			// Column names in SQLite are case-insensitive, so the lower-case legaltrademarks,
			// privatebuild and specialbuild resolve to the old table's columns. Likewise PEInfoID
			// matches the PEInfoId column declared above.
			Database.ExecuteNonQuery(@"INSERT INTO PEInfoVersionInformations( ID, Language, ProductName, ProductVersion, Comments, CompanyName, FileDescription, FileVersion, InternalName, LegalCopyright, OriginalFilename, LegalTrademarks, PrivateBuild, SpecialBuild, PEInfoID )
					SELECT
					DISTINCT(version.ID), version.Language, version.ProductName, version.ProductVersion, version.Comments, version.CompanyName, version.FileDescription, version.FileVersion, version.InternalName, version.LegalCopyright, version.OriginalFilename, version.legaltrademarks, version.privatebuild, version.specialbuild, version.PEInfoID 
					FROM VersionInfos version;" );

            Database.ExecuteNonQuery(@"DROP TABLE VersionInfos;" );

            // Resource data is stored as a BLOB beside its size. SizeAsDisplayed is again produced
            // by TOBYTES.
            Database.ExecuteNonQuery(@"CREATE TABLE PEInfoResourceInformations
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						ResourceName TEXT NULL,
						ResourceType TEXT NULL,
						Size INTEGER NULL,
						SizeAsDisplayed TEXT NULL,
						Language TEXT NULL,
						Data BLOB NULL,
						PEInfoId INTEGER NULL,
						FOREIGN KEY (PEInfoId) REFERENCES PEInfos(ID) ON DELETE SET NULL
					);" );
			// The old Name column becomes ResourceName, and IDs are carried over unchanged.
			Database.ExecuteNonQuery(@"INSERT INTO PEInfoResourceInformations( ID, ResourceName, ResourceType, Size, SizeAsDisplayed, Language, Data, PEInfoId)
					SELECT
					DISTINCT(resource.ID), resource.Name, resource.ResourceType, resource.SizeInBytes, TOBYTES(resource.SizeInBytes), resource.Language, resource.Data, resource.PEInfoID 
					FROM ResourceInfos resource;" );

            Database.ExecuteNonQuery(@"DROP TABLE ResourceInfos;" );

            // Detected entry points get their own table linked to PEInfos. Name becomes
            // EntryPointName.
            Database.ExecuteNonQuery(@"CREATE TABLE PEInfoDetectedEntryPoints
			(
				ID INTEGER NOT NULL PRIMARY KEY,
				EntryPointName TEXT NULL,
				DetectedType TEXT NULL,
				PEInfoId INTEGER NULL,
				FOREIGN KEY (PEInfoId) REFERENCES PEInfos(ID) ON DELETE SET NULL
			);" );
			// The rows come from EPSignatures, matched by ID and PEInfoId.
			Database.ExecuteNonQuery(@"INSERT INTO PEInfoDetectedEntryPoints( ID, EntryPointName, DetectedType, PEInfoId)
					SELECT
					DISTINCT(epsig.ID), epsig.Name, epsig.DetectedType, epsig.PEInfoId 
					FROM EPSignatures epsig;" );
		}

        /// <summary>
        /// Splits the single StringListItems table into one table per owner kind. Each split is
        /// chosen by which owner column is non-null. A row with several owner columns set is copied
        /// into each matching table under the same ID. A row with none set is copied nowhere and is
        /// lost when StringListItems is dropped at the end.
        /// </summary>
        public void TransitionStrings()
        {
            // The foreign key names ProcessId while the column is ProcessID. SQLite treats
            // identifiers case-insensitively, so both name the same column.
            Database.ExecuteNonQuery( @"CREATE TABLE ProcessStrings
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						String TEXT NULL,
						ProcessID INTEGER NULL,
						FOREIGN KEY (ProcessId) REFERENCES Processes(ID) ON DELETE SET NULL
					);" );

            // Only strings owned by a process are copied here; ProcStringsId becomes ProcessID.
            Database.ExecuteNonQuery(@"INSERT INTO ProcessStrings
					(ID,  String, ProcessID)
					SELECT 
					string.ID, string.StringValue, string.ProcStringsId
					FROM StringListItems string
					WHERE string.ProcStringsId IS NOT NULL;" );

            Database.ExecuteNonQuery(@"CREATE TABLE FileStrings
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						String TEXT NULL,
						FileID INTEGER NULL,
						FOREIGN KEY (FileID) REFERENCES Files(ID) ON DELETE SET NULL
					);" );

            // Only strings owned by a file are copied here; FileItemId becomes FileID.
            Database.ExecuteNonQuery(@"INSERT INTO FileStrings
					(ID,  String, FileID)
					SELECT 
					string.ID, string.StringValue, string.FileItemId
					FROM StringListItems string
					WHERE string.FileItemId IS NOT NULL;" );

            Database.ExecuteNonQuery(@"CREATE TABLE DriverStrings
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						String TEXT NULL,
						DriverID INTEGER NULL,
						FOREIGN KEY (DriverID) REFERENCES Drivers(ID) ON DELETE SET NULL
					);" );

            // Only strings owned by a driver are copied here, keeping their DriverID.
            Database.ExecuteNonQuery(@"INSERT INTO DriverStrings
					(ID,  String, DriverID)
					SELECT 
					string.ID, string.StringValue, string.DriverID
					FROM StringListItems string
					WHERE string.DriverID IS NOT NULL;" );

            Database.ExecuteNonQuery(@"CREATE TABLE PEInfoExports
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						Export TEXT NULL,
						PEInfoID INTEGER NULL,	
						FOREIGN KEY (PEInfoID) REFERENCES PEInfos(ID) ON DELETE SET NULL
					);" );

            // Rows with PEInfoExportsId set become export names of that PE.
            Database.ExecuteNonQuery(@"INSERT INTO PEInfoExports
					(ID,  Export, PEInfoID)
					SELECT 
					string.ID, string.StringValue, string.PEInfoExportsId
					FROM StringListItems string
					WHERE string.PEInfoExportsId IS NOT NULL;" );

            Database.ExecuteNonQuery(@"CREATE TABLE PEInfoDetectedAnomalies
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						DetectedAnomaly TEXT NULL,
						PEInfoID INTEGER NULL,	
						FOREIGN KEY (PEInfoID) REFERENCES PEInfos(ID) ON DELETE SET NULL
					);" );

            // Rows with PEInfoAnomaliesId set become detected anomaly texts of that PE.
            Database.ExecuteNonQuery(@"INSERT INTO PEInfoDetectedAnomalies
					(ID,  DetectedAnomaly, PEInfoID)
					SELECT 
					string.ID, string.StringValue, string.PEInfoAnomaliesId
					FROM StringListItems string
					WHERE string.PEInfoAnomaliesId IS NOT NULL;" );

            // This references PEInfoSections, so TransitionPEInfos must already have created that
            // table.
            Database.ExecuteNonQuery(@"CREATE TABLE PEInfoSectionsDetectedSignatureKeys
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						DetectedSignatureKey TEXT NULL,
						PEInfoSectionID INTEGER NULL,	
						FOREIGN KEY (PEInfoSectionID) REFERENCES PEInfoSections(ID) ON DELETE SET NULL
					);" );

            // SectionId values stay valid because TransitionPEInfos kept the old section IDs.
            Database.ExecuteNonQuery(@"INSERT INTO PEInfoSectionsDetectedSignatureKeys
					(ID,  DetectedSignatureKey, PEInfoSectionID)
					SELECT 
					string.ID, string.StringValue, string.SectionId
					FROM StringListItems string
					WHERE string.SectionId IS NOT NULL;" );

			// Each import row carries both its module link and a copy of the module's PEInfoID and
			// name. That lets imports be listed per PE without a join.
			Database.ExecuteNonQuery(@"CREATE TABLE PEInfoModuleImports
				(
					ID INTEGER NOT NULL PRIMARY KEY,
					Import TEXT NULL,
					ModuleName TEXT NULL,
					PEInfoModuleID INTEGER NULL,
					PEInfoID INTEGER NULL,	
					FOREIGN KEY (PEInfoModuleID) REFERENCES PEInfoModules(ID) ON DELETE SET NULL,	
					FOREIGN KEY (PEInfoID) REFERENCES PEInfos(ID) ON DELETE SET NULL
				);" );

			// The LEFT OUTER JOIN keeps every import that has a ModuleId, even when no module with
			// that ID exists. In that case ModuleName and PEInfoID come through as NULL. For
			// example, ModuleId 7 with no PEInfoModules row 7 still inserts the import string with
			// PEInfoModuleID 7.
			Database.ExecuteNonQuery(@"INSERT INTO PEInfoModuleImports
					(ID,  PEInfoModuleID, ModuleName, Import, PEInfoID)
					SELECT 
					string.ID, string.ModuleId, mod.ModuleName, string.StringValue, mod.PEInfoID
					FROM StringListItems string
					LEFT OUTER JOIN PEInfoModules mod ON mod.ID= string.ModuleId
					WHERE string.ModuleId IS NOT NULL;" );

			// This runs last because every insert above reads from StringListItems.
			Database.ExecuteNonQuery("DROP TABLE StringListItems;" );

		}

        /// <summary>
        /// Moves session, audit module and issue data into new tables. Along the way it rewrites
        /// the stored timeline configuration so its field and column names match the new schema.
        /// </summary>
        public void TransitionSessionInformation()
		{

            Database.ExecuteNonQuery(@"CREATE TABLE SessionInformation
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						DatabaseVersion TEXT NULL,
						CollectionType TEXT NULL,
						AuditLocation TEXT NULL,
						MemoryImageLocation TEXT NULL,
						AcquisitionsLocation TEXT NULL,
						TimelineConfiguration TEXT NULL,
						DigSigsAvailable BOOLEAN NULL,
						WhitelistUID TEXT NULL
					);" );

            // Version becomes DatabaseVersion. All other columns keep their names.
            Database.ExecuteNonQuery(@"INSERT INTO SessionInformation( ID, DatabaseVersion, CollectionType, AuditLocation, MemoryImageLocation,AcquisitionsLocation, TimelineConfiguration, DigSigsAvailable, WhitelistUID)
					SELECT
					DISTINCT(session.ID), session.Version, session.CollectionType, session.AuditLocation, session.MemoryImageLocation, session.AcquisitionsLocation, session.TimelineConfiguration, session.DigSigsAvailable, session.WhitelistUID
					FROM AnalysisSessionInfo session;" );

			string qry = @"SELECT * FROM SessionInformation";
            // This reads only the first row of the new table. A database with no session row
            // yields null here.
            DataRow row = Database.ExecuteQueryFirstRowOnly(qry);

            // The as-cast gives null when the column holds DBNull. A null value later skips the
            // update entirely.
            string sTimelineConf = row == null ? null : row["TimelineConfiguration"] as string;

			// The replacements work on the raw XML text, one after another, and each output feeds
			// the next. The empty-string fallback only keeps Replace from running on null; that
			// result is never written.
			string sNewTimelineConf = (sTimelineConf ?? string.Empty).Replace( @"<FieldType>Events</FieldType>", @"<FieldType>EventLogs</FieldType>" );
			// The field-type renames touch only exact tag-and-value matches, so the same words
			// appearing elsewhere in the XML stay unchanged.
			sNewTimelineConf = sNewTimelineConf.Replace( @"<FieldType>SystemInfo</FieldType>", @"<FieldType>SystemInformation</FieldType>" );	
			sNewTimelineConf = sNewTimelineConf.Replace( @"<FieldType>UrlHistory</FieldType>", @"<FieldType>URLHistory</FieldType>" );
			sNewTimelineConf = sNewTimelineConf.Replace( @"<FieldType>DnsEntries</FieldType>", @"<FieldType>DNSEntries</FieldType>" );
			// Field names with a path prefix need their own replacements. The field-type
			// replacement above does not cover text inside FieldName tags.
			sNewTimelineConf = sNewTimelineConf.Replace( @"<FieldName>UrlHistory/FirstBookmarkDate</FieldName>", @"<FieldName>URLHistory/FirstBookmarkDate</FieldName>" );
			sNewTimelineConf = sNewTimelineConf.Replace( @"<FieldName>UrlHistory/FirstVisitDate</FieldName>", @"<FieldName>URLHistory/FirstVisitDate</FieldName>" );
			sNewTimelineConf = sNewTimelineConf.Replace( @"<FieldName>UrlHistory/LastVisitDate</FieldName>", @"<FieldName>URLHistory/LastVisitDate</FieldName>" );
			sNewTimelineConf = sNewTimelineConf.Replace( @"<FieldName>UrlHistory/LastVisitDateLocal</FieldName>", @"<FieldName>URLHistory/LastVisitDateLocal</FieldName>" );
			sNewTimelineConf = sNewTimelineConf.Replace( @"<FieldName>System/NetworkInfo/DhcpLeaseExpires</FieldName>", @"<FieldName>System/NetworkInfo/DHCPLeaseExpires</FieldName>" );
			sNewTimelineConf = sNewTimelineConf.Replace( @"<FieldName>System/NetworkInfo/DhcpLeaseObtained</FieldName>", @"<FieldName>System/NetworkInfo/DHCPLeaseObtained</FieldName>" );
			sNewTimelineConf = sNewTimelineConf.Replace( @"<FieldName>DnsLookupAgentEvent/Generated</FieldName>", @"<FieldName>DNSLookupAgentEvent/Generated</FieldName>" );
			// These three replacements move the timeline from generic RelatedColumn and
			// RelatedValue names to EventType and EventTimestamp.
			sNewTimelineConf = sNewTimelineConf.Replace( @"<FieldColumnName>RelatedColumn</FieldColumnName>", @"<FieldColumnName>EventType</FieldColumnName>" );
			sNewTimelineConf = sNewTimelineConf.Replace( @"<TimestampColumnName>RelatedValue</TimestampColumnName>", @"<TimestampColumnName>EventTimestamp</TimestampColumnName>" );
			sNewTimelineConf = sNewTimelineConf.Replace( @"<ColumnName>RelatedValue</ColumnName>", @"<ColumnName>EventTimestamp</ColumnName>" );
			// These two steps run in this order so each timestamp ends with exactly one Z.
			// "12:00:00Z</Timestamp>" is first stripped to "12:00:00</Timestamp>" and then
			// restored, while "12:00:00</Timestamp>" only gains the Z. Reversing the two steps
			// would strip every Z.
			sNewTimelineConf = sNewTimelineConf.Replace( @"Z</Timestamp>", @"</Timestamp>" );
			sNewTimelineConf = sNewTimelineConf.Replace( @"</Timestamp>", @"Z</Timestamp>" );
			

			// Only the row with ID 1 is updated. That assumes the session row read above carries
			// that ID.
			string qry2 = "Update SessionInformation SET TimelineConfiguration = @newconfig WHERE ID = 1;";
            if (sTimelineConf != null)
                Database.ExecuteNonQuery(qry2, new QueryParameter( "@newconfig", sNewTimelineConf ) );

            Database.ExecuteNonQuery("DROP TABLE AnalysisSessionInfo;" );

            Database.ExecuteNonQuery(@"CREATE TABLE AuditModules
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						Generator TEXT NULL,
						AuditItemsCount INTEGER NULL,
						AuditFileLocation TEXT NULL,
						IssuesFileLocation TEXT NULL,
						HasIssues BOOLEAN NULL,
						SuppressAudit BOOLEAN NULL
					);" );

            // AuditItemsCount is set to 1 and SuppressAudit to 0 for every module. Both
            // file-location columns stay NULL. HasIssue is copied into HasIssues.
            Database.ExecuteNonQuery(@"INSERT INTO AuditModules( ID, Generator, HasIssues, AuditItemsCount, SuppressAudit)
					SELECT
					DISTINCT(module.ID), module.Generator, module.HasIssue, 1, 0
					FROM ModuleResults module;" );

            // The configuration table starts empty, and each row is linked to an audit module
            // through AuditModuleID.
            Database.ExecuteNonQuery(@"CREATE TABLE AuditModuleConfiguration
			(
				ID INTEGER NOT NULL PRIMARY KEY,
				ParameterName TEXT NULL,
				ParameterValue TEXT NULL,
				AuditModuleID INTEGER NULL,
				FOREIGN KEY(AuditModuleID) REFERENCES AuditModules(ID) ON DELETE SET NULL	
			);" );

			string qry3 = @"SELECT * FROM ModuleResults";
            // The whole of ModuleResults is loaded into memory before that table is dropped below.
            DataSet ds = Database.ExecuteQuery(qry3);


            foreach (DataRow modRow in ds.Tables[0].Rows)
			{
				long? ID = (long)modRow["ID"];
				string generator = modRow["Generator"] as string;
				string modParams = modRow["ModuleParams"] as string;
				string xmlParams = modRow["ModuleParams"] as string;
			}

			Database.ExecuteNonQuery("DROP TABLE ModuleResults;" );

            // Unlike the other tables, issues keep no foreign key. They are tied to modules only
            // through the Generator text.
            Database.ExecuteNonQuery(@"CREATE TABLE AuditModuleIssues
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						Generator TEXT NULL,
						Number INTEGER NULL,
						Level TEXT NULL,
						Summary TEXT NULL,
						Code TEXT NULL,
						Reference TEXT NULL,
						Context TEXT NULL,
						ContextSummary TEXT NULL
					);" );

            // Issue rows keep their IDs, and all fields are copied one to one.
            Database.ExecuteNonQuery(@"INSERT INTO AuditModuleIssues(ID, Generator, Number, Level, Summary, Code, Reference, Context, ContextSummary)
					SELECT
					DISTINCT(issue.ID), issue.Generator, issue.Number, issue.Level, issue.Summary, issue.Code, issue.Reference, issue.Context, issue.ContextSummary
					FROM Issues issue;" );

            // The old Issues table is dropped only after its rows have been copied.
            Database.ExecuteNonQuery(@"DROP TABLE Issues;" );
		}

		#endregion
	}
}
