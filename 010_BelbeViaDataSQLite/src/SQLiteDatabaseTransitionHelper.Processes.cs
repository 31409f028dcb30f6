/*
 * Moves a SQLite database's process data to a newer schema by running a fixed sequence of SQL
 * statements on Database. TransitionProcesses rebuilds Processes with a link to ItemSummaries and
 * adds summary and timeline rows for processes and memory sections. It then copies handle and
 * section rows into ProcessHandles and ProcessSections with added display columns, and drops the
 * old tables. Each source table is read before it is dropped, and summary rows are written before
 * the statements that join on them, so the order of statements inside the method matters.
 * TransitionUniquePivotFilters only removes the UniqueUsers table.
 */
namespace BelbeVia.Data.SQLite
{
	public partial class SQLiteDatabaseTransitionHelper
	{
		/// <summary>
		/// Reads Processes, TagRelations, TimeRelations, Handles and MemorySections with no
		/// existence checks, so all of them must be present in their old form. When a process has
		/// several Processes summaries, for example process 7 with summaries 40 and 41 from two tag
		/// rows, the GROUP BY in the copy step keeps MIN(sum.ID) = 40 as its single ItemSummaryID.
		/// </summary>
		public void TransitionProcesses()
		{ 

			// Create new table and relate to updated ItemSummaries table
			Database.ExecuteNonQuery(@"CREATE TABLE Processes_Temp
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						PID INTEGER NULL,
						ParentPID INTEGER NULL,
						Username TEXT NULL,
						Path TEXT NULL,
						ProcessName TEXT NULL,
						Arguments TEXT NULL,
						StartTime TIMESTAMP NULL,
						KernelTimeElapsed TEXT NULL,
						UserTimeElapsed TEXT NULL,
						Hidden TEXT NULL,
						SID TEXT NULL,
						SIDType TEXT NULL,
						ItemSummaryID INTEGER NULL,
						FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL
					);");
			
			// The LEFT JOIN keeps processes with no tag relation; its condition leaves out tag rows
			// tied to a timeline entry. A process with several plain tag rows yields one summary
			// per row, so later joins on ItemID can match more than once.
			Database.ExecuteNonQuery(@"INSERT INTO ItemSummaries
					( ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2, Summary3, Summary4, UniqueUsername, UniquePID1, UniquePID2, NormalizedPath )
					SELECT 
					proc.ID, @auditType, proc.RowId, tag.Tag, tag.Comment, proc.Name, proc.Path, proc.Arguments, proc.Username, proc.Username, proc.PID, proc.ParentPID, MAKENORMALIZEDPATH(proc.Path, proc.Name)
					FROM Processes proc
					LEFT OUTER JOIN TagRelations tag ON proc.ID = tag.ProcessId 
					AND tag.TimelineId IS NULL;"
					, 
					new QueryParameter("@auditType", AuditType.Processes.ToString())
					);
				
			// Insert new rows into Timeline related to ItemSummaries
			Database.ExecuteNonQuery(@"INSERT INTO TimelineItems
					( EventTimestamp, EventType, ItemSummaryID )
					SELECT 
					time.RelatedValue, time.RelatedColumn, sum.ID
					FROM TimeRelations time
					LEFT OUTER JOIN Processes proc on time.ProcessId = proc.ID
					LEFT OUTER JOIN ItemSummaries sum ON proc.ID = sum.ItemID 
					WHERE sum.AuditType = @auditType;"
					, 
					new QueryParameter("@auditType", AuditType.Processes.ToString())				
					);

			
			// Copy data to new Processe table
			Database.ExecuteNonQuery(@"INSERT INTO Processes_Temp
					( ID,  PID, ParentPID, Username, Path, ProcessName, Arguments, StartTime, KernelTimeElapsed, UserTimeElapsed, Hidden, SID, SIDType, ItemSummaryID)
					SELECT 
					DISTINCT(proc.ID), proc.Pid, proc.ParentPid, proc.Username, proc.Path, proc.Name, proc.Arguments, proc.StartTime, proc.KernelTimeElapsed, proc.UserTimeElapsed, proc.Hidden, proc.Sid, proc.SidType, MIN(sum.ID)
					FROM Processes proc
					LEFT OUTER JOIN ItemSummaries sum ON proc.ID = sum.ItemID AND sum.AuditType = @auditType
					GROUP BY proc.ID;"
					, 
					new 	QueryParameter("@auditType", AuditType.Processes.ToString())				
					);

			
			
			// Recreate tables using latest schema
			
			Database.ExecuteNonQuery(@"DROP TABLE Processes;");
			
			// The temp table kept each old process ID, so the ProcessID values read from Handles
			// and MemorySections below still point at the right rows after the swap. The drop
			// comes only after the summary, timeline and copy statements above, because all of
			// them read the old Processes table.
			Database.ExecuteNonQuery(@"ALTER TABLE Processes_Temp RENAME TO Processes;");

			// Create Handle records
			
			Database.ExecuteNonQuery(@"CREATE TABLE ProcessHandles(
					ID INTEGER NOT NULL PRIMARY KEY,
					HandleName TEXT NULL,
					HandleIndex INTEGER NULL,
					HandleIndexAsDisplayed TEXT NULL,
					AccessMask INTEGER NULL,
					AccessMaskAsDisplayed TEXT NULL,
					ObjectAddress INTEGER NULL,
					ObjectAddressAsDisplayed TEXT NULL,
					HandleCount INTEGER NULL,
					HandleCountAsDisplayed TEXT NULL,
					PointerCount INTEGER NULL,
					PointerCountAsDisplayed TEXT NULL,
					HandleType TEXT NULL,
					ProcessID INTEGER NULL,
					FOREIGN KEY(ProcessID) REFERENCES Processes(ID) ON DELETE SET NULL
				);");		
				


			// Each raw value is kept next to an AsDisplayed copy built by the TOHEX or TONUMERIC
			// SQL functions. Those functions must be available on the connection for this
			// statement to run. Handle IDs and ProcessID values are copied unchanged.
			Database.ExecuteNonQuery(@"INSERT INTO ProcessHandles
					( ID, HandleName, HandleIndex, HandleIndexAsDisplayed, AccessMask, AccessMaskAsDisplayed, ObjectAddress, ObjectAddressAsDisplayed, HandleCount, HandleCountAsDisplayed, PointerCount, PointerCountAsDisplayed, HandleType, ProcessID)
					SELECT 
					DISTINCT(handle.ID), handle.Name, handle.HandleIndex, TOHEX(handle.HandleIndex), handle.AccessMask, TOHEX(handle.AccessMask), handle.ObjectAddress, TOHEX(handle.ObjectAddress), handle.HandleCount, TONUMERIC(handle.HandleCount), handle.PointerCount, TONUMERIC(handle.PointerCount), handle.HandleType, handle.ProcessID
					FROM Handles handle;"
					);
			

			// Handles is dropped only after its rows are in ProcessHandles. ProcessHandles was
			// created after the rename, so its foreign key names the rebuilt Processes table.
			Database.ExecuteNonQuery(@"DROP TABLE Handles;");

			// The two statements after this table must run in order. The first gives every
			// MemorySections row a ProcessSections summary whose ItemID equals the section ID, and
			// the copy then joins on that pair. Its WHERE on AuditType drops join matches against
			// summaries of other types, such as a Processes summary whose ItemID happens to equal
			// a section ID.
			Database.ExecuteNonQuery(@"CREATE TABLE ProcessSections
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						Protection TEXT NULL,
						RegionStart INTEGER NULL,
						RegionStartAsDisplayed TEXT NULL,
						RegionSize INTEGER NULL,
						RegionSizeAsDisplayed TEXT NULL,
						Mapped BOOLEAN NULL,
						RawFlags INTEGER NULL,
						RawFlagsAsDisplayed TEXT NULL,
						SectionName TEXT NULL,
						Injected BOOLEAN NULL,
						SignatureExists BOOLEAN NULL,
						SignatureVerified BOOLEAN NULL,
						SignatureDescription TEXT NULL,
						CertificateIssuer TEXT NULL,
						CertificateSubject TEXT NULL,
						MD5 TEXT NULL,
						SHA1 TEXT NULL,
						SHA256 TEXT NULL,
						MemD5 TEXT NULL,
						IsMD5InWhitelist BOOLEAN NULL,
						IsMemD5InWhitelist BOOLEAN NULL,
						ProcessID INTEGER NULL,
						ItemSummaryID INTEGER NULL,
						FOREIGN KEY(ProcessId) REFERENCES Processes(ID) ON DELETE SET NULL,
						FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL
					);");
			

			
			// Copy data to new Sections ItemSummary records
			Database.ExecuteNonQuery(@"INSERT INTO ItemSummaries
					( ItemID, AuditType, RowGUID, Tag, Comment, Summary1 )
					SELECT 
					section.ID, @auditType, section.RowId, NULL, NULL, section.Name
					FROM MemorySections section;"
					, 
					new QueryParameter("@auditType", AuditType.ProcessSections.ToString())
					);
			
			// Copy data to new Sections table
			Database.ExecuteNonQuery(@"INSERT INTO ProcessSections
					( ID,  Protection, RegionStart, RegionStartAsDisplayed, RegionSize, RegionSizeAsDisplayed, Mapped, RawFlags, RawFlagsAsDisplayed, SectionName, Injected, SignatureExists, SignatureVerified, SignatureDescription, CertificateIssuer, CertificateSubject, MD5, SHA1, SHA256, MemD5, IsMD5InWhitelist, IsMemD5InWhitelist, ProcessID, ItemSummaryID)
					SELECT 
					DISTINCT(section.ID), section.Protection, section.RegionStart, TOHEX(section.RegionStart), section.RegionSizeInBytes, TOHEX(section.RegionSizeInBytes), section.Mapped, section.RawFlags, TOHEX(section.RawFlags), section.Name, section.Injected, section.DigSigInfo_SignatureExists, section.DigSigInfo_SignatureVerified, section.DigSigInfo_Description, section.DigSigInfo_CertificateIssuer, section.DigSigInfo_CertificateSubject, section.Hashes_Md5Sum, section.Hashes_SHA1Sum, section.Hashes_SHA256Sum, section.Hashes_MemD5Sum, section.IsMD5InWhitelist, section.IsMemD5InWhitelist, section.ProcessId, sum.ID
					FROM MemorySections section
					LEFT OUTER JOIN ItemSummaries sum ON section.ID = sum.ItemID 
					WHERE sum.AuditType = @auditType;"
					,
					new QueryParameter("@auditType", AuditType.ProcessSections.ToString())
					);

			
			// MemorySections can be dropped only here, after both the summary insert and the
			// section copy have read it.
			Database.ExecuteNonQuery(@"DROP TABLE MemorySections;");
			
			// ProcessTree is replaced rather than copied: any existing table is dropped, and the
			// new one starts empty with only Depth, HasChildren and a process link.
			Database.ExecuteNonQuery(@"DROP TABLE IF EXISTS ProcessTree;");
			
			Database.ExecuteNonQuery(@"CREATE TABLE ProcessTree
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						Depth INTEGER NULL,
						HasChildren BOOLEAN NULL,
						ProcessID INTEGER NULL,
						FOREIGN KEY (ProcessId) REFERENCES Processes(ID) ON DELETE SET NULL
					);");
			
			// HierarchicalProcesses is removed with no replacement. IF EXISTS lets this step pass
			// on databases that never had the table.
			Database.ExecuteNonQuery(@"DROP TABLE IF EXISTS HierarchicalProcesses;");
		}

		/// <summary>
		/// Drops the UniqueUsers table. Because of IF EXISTS, the method succeeds whether or not
		/// the table is present, and running it again changes nothing.
		/// </summary>
		public void TransitionUniquePivotFilters()
		{
			Database.ExecuteNonQuery(@"DROP TABLE IF EXISTS UniqueUsers;");
			Database.ExecuteNonQuery(@"DROP TABLE IF EXISTS UniqueUsers;");
		}
		  
	}
}
