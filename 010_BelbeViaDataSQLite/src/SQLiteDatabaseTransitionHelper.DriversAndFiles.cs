/*
 * Converts an older SQLite schema into the current one for drivers and files. Each method creates
 * the new tables, copies rows from the old item tables, adds readable text columns with the TOHEX,
 * TOBYTES and GETNORMALIZEDPATH SQL functions, and then drops the old tables. Statements run one
 * at a time through the shared Database property, and their order matters: ItemSummaries rows are
 * written before any insert that joins on them, and an old table is dropped only after every
 * statement that reads it. Both methods expect a database still in the old shape, because their
 * CREATE TABLE statements fail if the table exists and their DROP TABLE statements fail if the
 * table is missing.
 */
using System.IO;
using System.Data.SqlClient;
using System.Data.SQLite;
using log4net;
using BelbeVia.Core;
using BelbeVia.Data;
using BelbeVia;

namespace BelbeVia.Data.SQLite
{
	public partial class SQLiteDatabaseTransitionHelper
	{
		/// <summary>
		/// Runs four steps in order: modules, then drivers, then driver devices, then an empty
		/// device tree. Modules get ItemSummaries rows tagged with the Drivers audit type. Drivers
		/// and devices get no summaries here. Old row IDs are kept as primary keys at each step, so
		/// existing ID links stay valid.
		/// </summary>
		public void TransitionDrivers()
		{
			// A module points to its summary through ItemSummaryID. When SQLite foreign key
			// enforcement is on, deleting that summary clears the link and leaves the module row
			// in place.
			Database.ExecuteNonQuery(@"
				CREATE TABLE Modules
				(
					ID INTEGER NOT NULL PRIMARY KEY,
					ModuleName TEXT NULL,
					ModulePath TEXT NULL,	 
					ModuleSize INTEGER NULL,
					ModuleSizeAsDisplayed TEXT NULL,
					ModuleAddress INTEGER NULL,
					ModuleAddressAsDisplayed TEXT NULL,
					ModuleBase INTEGER NULL,
					ModuleBaseAsDisplayed TEXT NULL,
					ModuleInit INTEGER NULL,
					ModuleInitAsDisplayed TEXT NULL,
					ItemSummaryID INTEGER NULL,
					FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL	
				);");

			// Driver summaries are written first so the Modules copy below can find its
			// ItemSummaryID by joining on ItemID. Untagged modules keep a row through the left
			// join, which leaves out tag rows with a TimelineId. A module with several qualifying
			// tag rows gets one summary per tag row.
			Database.ExecuteNonQuery(@"INSERT INTO ItemSummaries
					( ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2, Summary3 )
					SELECT 
					item.ID, @auditType, item.RowId, tag.Tag, tag.Comment, item.ModuleName, item.ModulePath, item.ModuleSize
					FROM ModuleItems item
					LEFT OUTER JOIN TagRelations tag ON item.ID = tag.ModuleItemId
					AND tag.TimelineId IS NULL;", new QueryParameter( "@auditType", AuditType.Drivers.ToString()));

			// The AuditType filter is needed because ItemID values from different item tables can
			// be equal; it also drops modules that have no driver summary. ID is the primary key,
			// so GROUP BY keeps one row for a module that has several driver summaries.
			Database.ExecuteNonQuery(@"INSERT INTO Modules ( ID, ModuleName, ModulePath, ModuleSize, ModuleSizeAsDisplayed, ModuleAddress, ModuleAddressAsDisplayed, ModuleBase, ModuleBaseAsDisplayed, ModuleInit, ModuleInitAsDisplayed, ItemSummaryID ) 
					SELECT
					DISTINCT(module.ID), module.ModuleName, module.ModulePath, module.ModuleSize, TOBYTES(module.ModuleSize), module.ModuleAddress, TOHEX(module.ModuleAddress), module.ModuleBase, TOHEX(module.ModuleBase), module.ModuleInit, TOHEX(module.ModuleInit), sum.ID 
					FROM ModuleItems module
					LEFT OUTER JOIN ItemSummaries sum ON module.ID = sum.ItemID
					WHERE sum.AuditType = @auditType GROUP BY module.ID;", new QueryParameter( "@auditType", AuditType.Drivers.ToString()));
			
			// ModuleItems is dropped only after both the summary insert and the Modules copy have
			// read it. Dropping it earlier would make those statements fail on a missing table.
			Database.ExecuteNonQuery(@"DROP TABLE ModuleItems;");


			// Every address or pointer column is stored twice: once as a raw INTEGER for sorting
			// and comparing, and once as an AsDisplayed text copy. This table has no ItemSummaryID
			// column.
			Database.ExecuteNonQuery(@"CREATE TABLE Drivers
				(
					ID INTEGER NOT NULL PRIMARY KEY,
					DriverName TEXT NULL,
					MD5 TEXT NULL,
					SHA1 TEXT NULL,
					SHA256 TEXT NULL,
					IsMD5InWhitelist BOOLEAN NULL,
					SignatureExists BOOLEAN NULL,
					SignatureVerified BOOLEAN NULL,
					SignatureDescription TEXT NULL,
					CertificateIssuer TEXT NULL,
					CertificateSubject TEXT NULL,
					DriverInit INTEGER NULL,
					DriverObjectAddress INTEGER NULL,
					DriverStartIO INTEGER NULL,
					DriverUnload INTEGER NULL,
					ImageBase INTEGER NULL,
					ImageSize INTEGER NULL,
					IrpMJCleanup INTEGER NULL,
					IrpMJClose INTEGER NULL,
					IrpMJCreate INTEGER NULL,
					IrpMJCreateMailslot INTEGER NULL,
					IrpMJCreateNamedPipe INTEGER NULL,
					IrpMJDeviceChange INTEGER NULL,
					IrpMJDeviceControl INTEGER NULL,
					IrpMJDirectoryControl INTEGER NULL,
					IrpMJFileSystemControl INTEGER NULL,
					IrpMJFlushBuffers INTEGER NULL,
					IrpMJInternalDeviceControl INTEGER NULL,
					IrpMJLockControl INTEGER NULL,
					IrpMJPNP INTEGER NULL,
					IrpMJPower INTEGER NULL,
					IrpMJQueryInformation INTEGER NULL,
					IrpMJQueryQuota INTEGER NULL,
					IrpMJQuerySecurity INTEGER NULL,
					IrpMJQueryVolumeInformation INTEGER NULL,
					IrpMJRead INTEGER NULL,
					IrpMJSetEA INTEGER NULL,
					IrpMJSetInformation INTEGER NULL,
					IrpMJSetQuota INTEGER NULL,
					IrpMJSetSecurity INTEGER NULL,
					IrpMJSetVolumeInformation INTEGER NULL,
					IrpMJShutdown INTEGER NULL,
					IrpMJSystemControl INTEGER NULL,
					IrpMJWrite INTEGER NULL,
					IrpMJQueryEA INTEGER NULL,
					DriverInitAsDisplayed TEXT NULL,
					DriverObjectAddressAsDisplayed TEXT NULL,
					DriverStartIOAsDisplayed TEXT NULL,
					DriverUnloadAsDisplayed TEXT NULL,
					ImageBaseAsDisplayed TEXT NULL,
					ImageSizeAsDisplayed TEXT NULL,
					IRPMJCleanupAsDisplayed TEXT NULL,
					IRPMJCloseAsDisplayed TEXT NULL,
					IRPMJCreateAsDisplayed TEXT NULL,
					IRPMJCreateMailslotAsDisplayed TEXT NULL,
					IRPMJCreateNamedPipeAsDisplayed TEXT NULL,
					IRPMJDeviceChangeAsDisplayed TEXT NULL,
					IRPMJDeviceControlAsDisplayed TEXT NULL,
					IRPMJDirectoryControlAsDisplayed TEXT NULL,
					IRPMJFileSystemControlAsDisplayed TEXT NULL,
					IRPMJFlushBuffersAsDisplayed TEXT NULL,
					IRPMJInternalDeviceControlAsDisplayed TEXT NULL,
					IRPMJLockControlAsDisplayed TEXT NULL,
					IRPMJPNPAsDisplayed TEXT NULL,
					IRPMJPowerAsDisplayed TEXT NULL,
					IRPMJQueryInformationAsDisplayed TEXT NULL,
					IRPMJQueryQuotaAsDisplayed TEXT NULL,
					IRPMJQuerySecurityAsDisplayed TEXT NULL,
					IRPMJQueryVolumeInformationAsDisplayed TEXT NULL,
					IRPMJReadAsDisplayed TEXT NULL,
					IRPMJSetEAAsDisplayed TEXT NULL,
					IRPMJSetInformationAsDisplayed TEXT NULL,
					IRPMJSetQuotaAsDisplayed TEXT NULL,
					IRPMJSetSecurityAsDisplayed TEXT NULL,
					IRPMJSetVolumeInformationAsDisplayed TEXT NULL,
					IRPMJShutdownAsDisplayed TEXT NULL,
					IRPMJSystemControlAsDisplayed TEXT NULL,
					IRPMJWriteAsDisplayed TEXT NULL,
					IRPMJQueryEAAsDisplayed TEXT NULL
				);");

			// Columns are copied one for one, except that MD5Sum, SHA1Sum and SHA256Sum become
			// MD5, SHA1 and SHA256. ImageSize is formatted with TOBYTES, while every other display
			// column uses TOHEX. The TOHEX arguments are written as IRPMJ… but read the IrpMJ…
			// columns, because SQLite identifiers are case-insensitive. DISTINCT applies to the
			// whole selected row, not just ID. Keeping ID unchanged is what lets
			// DeviceItems.DriverId still point at the right Drivers row.
			Database.ExecuteNonQuery(@"INSERT INTO Drivers
					(ID , DriverName, MD5, SHA1, SHA256, IsMD5InWhitelist, SignatureExists, SignatureVerified, SignatureDescription, CertificateIssuer, CertificateSubject, DriverInit, DriverObjectAddress, DriverStartIO, DriverUnload,
					ImageBase, ImageSize, IrpMJCleanup, IrpMJClose, IrpMJCreate, IrpMJCreateMailslot, IrpMJCreateNamedPipe, IrpMJDeviceChange, IrpMJDeviceControl, IrpMJDirectoryControl, IrpMJFileSystemControl, IrpMJFlushBuffers, IrpMJInternalDeviceControl, IrpMJLockControl,
					IrpMJPNP, IrpMJPower, IrpMJQueryInformation, IrpMJQueryQuota, IrpMJQuerySecurity, IrpMJQueryVolumeInformation, IrpMJRead, IrpMJSetEA, IrpMJSetInformation, IrpMJSetQuota, IrpMJSetSecurity, IrpMJSetVolumeInformation,
					IrpMJShutdown, IrpMJSystemControl, IrpMJWrite, IrpMJQueryEA, 
					DriverInitAsDisplayed,	DriverObjectAddressAsDisplayed,
					DriverStartIOAsDisplayed, DriverUnloadAsDisplayed, ImageBaseAsDisplayed, ImageSizeAsDisplayed, IRPMJCleanupAsDisplayed, IRPMJCloseAsDisplayed, IRPMJCreateAsDisplayed, IRPMJCreateMailslotAsDisplayed, IRPMJCreateNamedPipeAsDisplayed, IRPMJDeviceChangeAsDisplayed, IRPMJDeviceControlAsDisplayed, IRPMJDirectoryControlAsDisplayed, IRPMJFileSystemControlAsDisplayed, IRPMJFlushBuffersAsDisplayed, IRPMJInternalDeviceControlAsDisplayed, IRPMJLockControlAsDisplayed, IRPMJPNPAsDisplayed,
					IRPMJPowerAsDisplayed, IRPMJQueryInformationAsDisplayed, IRPMJQueryQuotaAsDisplayed, IRPMJQuerySecurityAsDisplayed, IRPMJQueryVolumeInformationAsDisplayed, IRPMJReadAsDisplayed, IRPMJSetEAAsDisplayed, IRPMJSetInformationAsDisplayed, IRPMJSetQuotaAsDisplayed, IRPMJSetSecurityAsDisplayed, IRPMJSetVolumeInformationAsDisplayed, IRPMJShutdownAsDisplayed, IRPMJSystemControlAsDisplayed, IRPMJWriteAsDisplayed, IRPMJQueryEAAsDisplayed)
					SELECT 
					DISTINCT(ID), DriverName, MD5Sum, SHA1Sum, SHA256Sum, IsMD5InWhitelist, SignatureExists, SignatureVerified, SignatureDescription, CertificateIssuer, CertificateSubject, DriverInit, DriverObjectAddress, DriverStartIO, DriverUnload,
					ImageBase, ImageSize, IrpMJCleanup, IrpMJClose, IrpMJCreate, IrpMJCreateMailslot, IrpMJCreateNamedPipe, IrpMJDeviceChange, IrpMJDeviceControl, IrpMJDirectoryControl, IrpMJFileSystemControl, IrpMJFlushBuffers, IrpMJInternalDeviceControl, IrpMJLockControl,
					IrpMJPNP, IrpMJPower, IrpMJQueryInformation, IrpMJQueryQuota, IrpMJQuerySecurity, IrpMJQueryVolumeInformation, IrpMJRead,IrpMJSetEA, IrpMJSetInformation, IrpMJSetQuota, IrpMJSetSecurity, IrpMJSetVolumeInformation,
					IrpMJShutdown, IrpMJSystemControl, IrpMJWrite, IrpMJQueryEA, TOHEX(DriverInit),	
					TOHEX(DriverObjectAddress),TOHEX(DriverStartIO), TOHEX(DriverUnload), TOHEX(ImageBase), TOBYTES(ImageSize), TOHEX(IRPMJCleanup), TOHEX(IRPMJClose), TOHEX(IRPMJCreate), TOHEX(IRPMJCreateMailslot), TOHEX(IRPMJCreateNamedPipe), TOHEX(IRPMJDeviceChange), TOHEX(IRPMJDeviceControl), TOHEX(IRPMJDirectoryControl), TOHEX(IRPMJFileSystemControl), TOHEX(IRPMJFlushBuffers), TOHEX(IRPMJInternalDeviceControl), TOHEX(IRPMJLockControl), TOHEX(IRPMJPNP),
					TOHEX(IRPMJPower), TOHEX(IRPMJQueryInformation), TOHEX(IRPMJQueryQuota), TOHEX(IRPMJQuerySecurity), TOHEX(IRPMJQueryVolumeInformation), TOHEX(IRPMJRead), TOHEX(IRPMJSetEA), TOHEX(IRPMJSetInformation), TOHEX(IRPMJSetQuota), TOHEX(IRPMJSetSecurity), TOHEX(IRPMJSetVolumeInformation), TOHEX(IRPMJShutdown), TOHEX(IRPMJSystemControl), TOHEX(IRPMJWrite), TOHEX(IRPMJQueryEA) 
					FROM DriverItems;", new QueryParameter( "@auditType", AuditType.DriverDevice.ToString()));

			// DriverItems is no longer needed once Drivers holds its rows.
			Database.ExecuteNonQuery(@"DROP TABLE DriverItems;");

			// Each device row can hold names and object pointers for the device, for the driver
			// and device attached to it, and for the driver and device it is attached to. DriverID
			// links the device back to its owning driver.
			Database.ExecuteNonQuery(@"CREATE TABLE DriverDevices
					(
						ID INTEGER NOT NULL PRIMARY KEY,	
						DeviceDriverName TEXT NULL,
						DeviceName TEXT NULL,
						DeviceObject INTEGER NULL,
						DeviceObjectAsDisplayed TEXT NULL,
						AttachedDriverName TEXT NULL,
						AttachedDriverObject INTEGER NULL,
						AttachedDriverObjectAsDisplayed TEXT NULL,
						AttachedDeviceName TEXT NULL,
						AttachedDeviceObject INTEGER NULL,
						AttachedDeviceObjectAsDisplayed TEXT NULL,
						AttachedToDriverName TEXT NULL,
						AttachedToDriverObject INTEGER NULL,
						AttachedToDriverObjectAsDisplayed TEXT NULL,
						AttachedToDeviceName TEXT NULL,
						AttachedToDeviceObject INTEGER NULL,
						AttachedToDeviceObjectAsDisplayed TEXT NULL,
						DriverID INTEGER NULL,
						FOREIGN KEY(DriverID) REFERENCES Drivers(ID) ON DELETE SET NULL	
					);");

			// The old DriverName column becomes DeviceDriverName. DriverId is copied unchanged,
			// and it stays correct only because the Drivers insert above kept the old driver IDs.
			Database.ExecuteNonQuery(@"INSERT INTO DriverDevices( ID, DeviceDriverName, DeviceName, DeviceObject, DeviceObjectAsDisplayed, AttachedDriverName, AttachedDriverObject, AttachedDriverObjectAsDisplayed, AttachedDeviceName, AttachedDeviceObject, AttachedDeviceObjectAsDisplayed, AttachedToDriverName, AttachedToDriverObject, AttachedToDriverObjectAsDisplayed, AttachedToDeviceName, AttachedToDeviceObject, AttachedToDeviceObjectAsDisplayed, DriverId)
					SELECT
					DISTINCT(device.ID), device.DriverName, device.DeviceName, device.DeviceObject, TOHEX(device.DeviceObject), device.AttachedDriverName, device.AttachedDriverObject, TOHEX(device.AttachedDriverObject), device.AttachedDeviceName, device.AttachedDeviceObject, TOHEX(device.AttachedDeviceObject), device.AttachedToDriverName, device.AttachedToDriverObject, TOHEX(device.AttachedToDriverObject), device.AttachedToDeviceName, device.AttachedToDeviceObject, TOHEX(device.AttachedToDeviceObject), device.DriverId
					FROM DeviceItems device;");

			// DeviceItems is dropped after its rows are copied into DriverDevices.
			Database.ExecuteNonQuery(@"DROP TABLE DeviceItems;");

			// Any existing DeviceTree is discarded. No rows are copied into the new table, so it
			// always starts empty after this transition.
			Database.ExecuteNonQuery(@"DROP TABLE IF EXISTS DeviceTree;");

			// A tree node records its Depth and whether it HasChildren. It can point at a driver,
			// a device and a summary, and each link is nullable.
			Database.ExecuteNonQuery(@"CREATE TABLE DeviceTree
				(
					ID INTEGER NOT NULL PRIMARY KEY,
					Depth INTEGER NULL,
					HasChildren BOOLEAN NULL,
					DeviceType TEXT NULL,
					Name TEXT NULL,
					TrustStatus TEXT NULL,
					DriverId INTEGER NULL,
					DeviceId INTEGER NULL,
					ItemSummaryID INTEGER NULL,
					FOREIGN KEY(DriverId) REFERENCES Drivers(ID) ON DELETE SET NULL,
					FOREIGN KEY(DeviceId) REFERENCES DriverDevices(ID) ON DELETE SET NULL,
					FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL	
				);");
		}

		/// <summary>
		/// Runs in order: file summaries, then timeline items, then Files, then dropping FileItems,
		/// then rebuilding FileStreams, then an empty DirectoryTree. Timeline items and Files both
		/// find their summary by joining ItemSummaries on ItemID, filtered by the Files audit type.
		/// That filter keeps them from matching summaries of other item kinds that share an ItemID.
		/// </summary>
		public void TransitionFiles()
		{
			// Besides the copied file data, the table gets three derived columns: SizeAsDisplayed
			// and INodeAsDisplayed come from formatting functions, and FromPersistence is computed
			// from PersistenceRelations during the copy.
			Database.ExecuteNonQuery(@"CREATE TABLE Files
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						FullPath TEXT NULL,
						FilePath TEXT NULL,
						FileName TEXT NULL,
						FileExt TEXT NULL,
						Drive TEXT NULL,
						Device TEXT NULL,
						Size INTEGER NULL,
						SizeAsDisplayed TEXT NULL,
						Created TIMESTAMP NULL,
						Modified TIMESTAMP NULL,
						Accessed TIMESTAMP NULL,
						Changed TIMESTAMP NULL,
						FilenameCreated TIMESTAMP NULL,
						FilenameModified TIMESTAMP NULL,
						FilenameAccessed TIMESTAMP NULL,
						FilenameChanged TIMESTAMP NULL,
						FileAttributes TEXT NULL,
						INode INTEGER NULL,
						INodeAsDisplayed TEXT NULL,
						PeakEntropy FLOAT NULL,
						PeakCodeEntropy FLOAT NULL,
						Username TEXT NULL,
						SID TEXT NULL,
						SIDType TEXT NULL,
						MD5 TEXT NULL,
						SHA1 TEXT NULL,
						SHA256 TEXT NULL,
						IsMD5InWhitelist BOOLEAN NULL,
						PEInfoTimestamp TIMESTAMP NULL,
						PEInfoExportsTimestamp TIMESTAMP NULL,
						FromPersistence BOOLEAN NULL,
						ItemSummaryID INTEGER NULL,
						FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL	
					);");

			// Each summary stores the full path, the MD5 hash and the username as Summary1 to
			// Summary3. It also stores GETNORMALIZEDPATH of the full path, and the username again
			// as UniqueUsername. The tag join gives one summary per untagged file, or one per
			// qualifying tag row.
			Database.ExecuteNonQuery(@"INSERT INTO ItemSummaries
					( ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2, Summary3, NormalizedPath, UniqueUsername)
					SELECT 
					file.ID, @auditType, file.RowId, tag.Tag, tag.Comment, file.FullPath, file.Hashes_MD5Sum, file.Username, GETNORMALIZEDPATH(file.FullPath), file.Username
					FROM FileItems file
					LEFT OUTER JOIN TagRelations tag ON file.ID = tag.FileItemId 
					AND tag.TimelineId IS NULL;", new QueryParameter("@auditType", AuditType.Files.ToString()));

			// Each TimeRelations row becomes a TimelineItem. RelatedValue becomes the timestamp
			// and RelatedColumn the event type. The WHERE test on sum.AuditType drops rows whose
			// left join found no Files summary, so unmatched time relations are not copied.
			// Because a file can have several summaries, a file with 2 qualifying tag rows and 3
			// time relations yields 2 × 3 = 6 timeline items.
			Database.ExecuteNonQuery(@"INSERT INTO TimelineItems
					( EventTimestamp, EventType, ItemSummaryID )
					SELECT 
					time.RelatedValue, time.RelatedColumn, sum.ID
					FROM TimeRelations time
					LEFT OUTER JOIN ItemSummaries sum ON time.FileItemId = sum.ItemID 
					WHERE sum.AuditType = @auditType;", new QueryParameter("@auditType", AuditType.Files.ToString()));

			// per.RegistryId NOT NULL yields 1 when the file has a persistence relation and 0 when
			// the left join finds none. A file with two persistence rows, two PE rows or two
			// summaries produces differing rows for one ID; GROUP BY keeps one of them for the
			// primary key.
			Database.ExecuteNonQuery(@"INSERT INTO Files
					(ID, FullPath, FilePath, FileName, FileExt, Drive, Device, Size, SizeAsDisplayed, Created, Modified, Accessed, Changed, FilenameCreated, FilenameModified, FilenameAccessed,
					FilenameChanged, FileAttributes, INode, INodeAsDisplayed, PeakEntropy, PeakCodeEntropy, Username, SID, SIDType, MD5, SHA1, SHA256, IsMD5InWhitelist, PEInfoTimestamp, PEInfoExportsTimestamp, FromPersistence, ItemSummaryID)
				SELECT 
				DISTINCT(file.ID), file.FullPath, file.FilePath, file.Filename, file.FileExtension, file.Drive, file.DevicePath, file.SizeInBytes, TOBYTES(file.SizeInBytes), file.Created, file.Modified, file.Accessed, file.Changed, file.FilenameCreated, file.FilenameModified, file.FilenameAccessed,
				file.FilenameChanged, file.FileAttributes, file.INode, TOHEX(file.INode), file.PeakEntropy, file.PeakCodeEntropy, file.Username, file.SID, file.SIDType, file.Hashes_MD5Sum, file.Hashes_SHA1Sum, file.Hashes_SHA256Sum, file.IsMD5InWhitelist, pe.PETimeStamp, pe.ExportInfo_ExportsTimeStamp, per.RegistryId NOT NULL, sum.ID
				FROM FileItems file
					LEFT OUTER JOIN PersistenceRelations per ON per.FileId = file.ID
					LEFT OUTER JOIN PEInfos pe ON pe.FileId = file.ID
					LEFT OUTER JOIN ItemSummaries sum ON file.ID = sum.ItemID 
					WHERE sum.AuditType = @auditType GROUP BY file.ID;", new QueryParameter("@auditType", AuditType.Files.ToString()));

			// FileItems is dropped last, after the summaries and Files inserts have both read it.
			// TimeRelations is still left in place here.
			Database.ExecuteNonQuery(@"DROP TABLE FileItems;");

			// The new table is built under a temporary name because the old FileStreams still
			// holds that name. Its FileID column links each stream to the Files row that owns it.
			Database.ExecuteNonQuery(@"CREATE TABLE FileStreams_Temp
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						Size INTEGER NULL,
						SizeAsDisplayed TEXT NULL,
						Name TEXT NULL,
						MD5 TEXT NULL,
						SHA1 TEXT NULL,
						SHA256 TEXT NULL,
						IsMD5InWhitelist BOOLEAN NULL,
						FileID INTEGER NULL,
						FOREIGN KEY (FileID) REFERENCES Files(ID) ON DELETE SET NULL
					);");
					
			// Stream IDs are kept. FileItemID becomes FileID and points at the unchanged file IDs
			// that Files kept. Hashes_Md5Sum matches the source column whatever its case, since
			// SQLite identifiers are case-insensitive.
			Database.ExecuteNonQuery(@"INSERT INTO FileStreams_Temp
					(ID, Size, SizeAsDisplayed, Name, MD5, SHA1, SHA256, IsMD5InWhitelist, FileID)
					SELECT 
					DISTINCT(file.ID), file.SizeInBytes, TOBYTES(file.SizeInBytes), file.Name, file.Hashes_Md5Sum, file.Hashes_SHA1Sum, file.Hashes_SHA256Sum, file.IsMD5InWhitelist, file.FileItemID
					FROM FileStreams file", new QueryParameter("@auditType", AuditType.Files.ToString()));

			// The old table must be dropped before the rename, because FileStreams_Temp can take
			// the FileStreams name only once that name is free.
			Database.ExecuteNonQuery(@"DROP TABLE FileStreams;");
			Database.ExecuteNonQuery(@"ALTER TABLE FileStreams_Temp RENAME TO FileStreams;");

			// Any existing DirectoryTree is discarded and rebuilt with no rows, in the same way as
			// DeviceTree.
			Database.ExecuteNonQuery(@"DROP TABLE IF EXISTS DirectoryTree;");
			// Nodes form a tree through ParentID, which has no foreign key. TreePath and the
			// Selected, Displayed and Expanded flags are stored per node. FileID optionally links
			// a node to a Files row.
			Database.ExecuteNonQuery(@"CREATE TABLE DirectoryTree
					(
						ID INTEGER NOT NULL PRIMARY KEY, 
						Name TEXT NULL,
						TreePath TEXT NULL,
						HasChildren BOOLEAN NULL,
						Selected BOOLEAN NULL,
						Displayed BOOLEAN NULL,
						Expanded BOOLEAN NULL,
						ParentID INTEGER NULL,
						FileID INTEGER NULL,
						FOREIGN KEY (FileID) REFERENCES Files(ID) ON DELETE SET NULL
					);");
		}
	}
}
