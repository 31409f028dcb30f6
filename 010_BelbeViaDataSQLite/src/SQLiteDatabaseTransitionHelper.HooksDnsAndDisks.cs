/*
 * Moves hook, DNS, disk and volume data from older SQLite tables into a new schema, with every
 * statement run through this.Database.ExecuteNonQuery. For each item kind the order is the same:
 * create the new table, add ItemSummaries rows keyed by the item's ID and an AuditType string,
 * then copy the items into the new table. During that copy each item picks up its summary ID
 * through a join on ItemID filtered by the same AuditType, and the old table is dropped
 * afterwards. Where the new table keeps the old name, a _Temp table is filled, the original
 * dropped and the temp renamed. Child tables are built after their parent and keep the old row
 * IDs, so foreign keys carried over from the old tables still point at the right rows.
 */
using System;
using BelbeVia.Data;
namespace BelbeVia.Data.SQLite
{
    public partial class SQLiteDatabaseTransitionHelper
    {
        /// <summary>
        /// Summaries for hooks are stored under AuditType.Processes, not a hook-specific type. The
        /// lookup that fills Hooks_Temp.ItemSummaryID must pass that same value, or no summaries
        /// will match.
        /// </summary>
        public void TransitionHooks()
        {
            // ItemSummaryID is the only new column. Every other column receives a value from the
            // old Hooks table by position in the later INSERT, although three are renamed:
            // HookedDescription and HookingDescription become HookedSignatureDescription and
            // HookingSignatureDescription.
            this.Database.ExecuteNonQuery(@"CREATE TABLE Hooks_Temp
				(
					ID INTEGER NOT NULL PRIMARY KEY,
					HookDescription TEXT NULL,
					HookedFunction TEXT NULL,
					HookedModule TEXT NULL,
					HookingModule TEXT NULL,
					HookingAddress INTEGER NULL,
					HookingAddressAsDisplayed TEXT NULL,
					HookedSignatureExists BOOLEAN NULL,
					HookedSignatureVerified BOOLEAN NULL,	
					HookedSignatureDescription TEXT NULL,
					HookedCertificateIssuer TEXT NULL,
					HookedCertificateSubject TEXT NULL,	
					HookingSignatureExists BOOLEAN NULL,
					HookingSignatureVerified BOOLEAN NULL,	
					HookingSignatureDescription TEXT NULL,
					HookingCertificateIssuer TEXT NULL,
					HookingCertificateSubject TEXT NULL,	
					ItemSummaryID INTEGER NULL,
					FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL	
				);");

            // This must run before the copy into Hooks_Temp, because that copy finds each hook's
            // summary by joining on ItemID and AuditType. The outer join keeps hooks that have no
            // tag row, with NULL Tag and Comment. Tag rows that belong to a timeline entry
            // are left out. A hook with several plain tag rows gets one summary per tag.
            this.Database.ExecuteNonQuery(@"INSERT INTO ItemSummaries
					( ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2, Summary3, Summary4)
					SELECT 
					hook.ID, @auditType, hook.RowId, tag.Tag, tag.Comment, hook.HookedFunction, hook.HookedModule, hook.HookingModule, hook.HookDescription 
					FROM Hooks hook
					LEFT OUTER JOIN TagRelations tag ON hook.ID = tag.HookId 
					AND tag.TimelineId IS NULL;",
                new QueryParameter("@auditType", AuditType.Processes.ToString()));

            // The WHERE on sum.AuditType discards the NULL rows the outer join would give, so
            // hooks without a Processes summary are not copied. GROUP BY hook.ID collapses a hook
            // that has several summaries (one per plain tag) to one row. Because sum.ID is not
            // aggregated, SQLite takes it from one of the grouped rows. For example, a hook with
            // two tags has two summaries but gets one Hooks row linked to only one of them.
            this.Database.ExecuteNonQuery(@"INSERT INTO Hooks_Temp( ID, HookDescription, HookedFunction, HookedModule, HookingModule, HookingAddress, HookingAddressAsDisplayed, HookedSignatureExists, HookedSignatureVerified, HookedSignatureDescription, HookedCertificateIssuer, HookedCertificateSubject, HookingSignatureExists, HookingSignatureVerified, HookingSignatureDescription, HookingCertificateIssuer, HookingCertificateSubject, ItemSummaryID )
					SELECT 
					DISTINCT(hook.ID), hook.HookDescription, hook.HookedFunction, hook.HookedModule, hook.HookingModule, hook.HookingAddress, TOBYTES(hook.HookingAddress), hook.HookedSignatureExists, hook.HookedSignatureVerified, hook.HookedDescription, hook.HookedCertificateIssuer, hook.HookedCertificateSubject, hook.HookingSignatureExists, hook.HookingSignatureVerified, hook.HookingDescription, hook.HookingCertificateIssuer, hook.HookingCertificateSubject, sum.ID 
					FROM Hooks hook
					LEFT OUTER JOIN ItemSummaries sum ON hook.ID = sum.ItemID 
					WHERE sum.AuditType = @auditType GROUP BY hook.ID;",
                new QueryParameter("@auditType", AuditType.Processes.ToString()));

            // The old table must be dropped before the rename, because ALTER TABLE RENAME fails
            // while the name Hooks is still in use.
            this.Database.ExecuteNonQuery(@"DROP TABLE Hooks;");
            this.Database.ExecuteNonQuery(@"ALTER TABLE Hooks_Temp RENAME TO Hooks;");

            // This is created only after the rename, so its HookID foreign key names the rebuilt
            // Hooks table.
            this.Database.ExecuteNonQuery(@"CREATE TABLE HookTrustStatus_Temp
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						TrustStatus TEXT NULL,
						HookID INTEGER NULL,
						FOREIGN KEY(HookID) REFERENCES Hooks(ID) ON DELETE SET NULL
					);");

            // No rows are copied from the old HookTrustStatus into the new one before this drop,
            // so the renamed table starts empty.
            this.Database.ExecuteNonQuery(@"DROP TABLE HookTrustStatus;");
            // The drop has to come first for the same reason as with Hooks: the target name must
            // be free before the rename.
            this.Database.ExecuteNonQuery(@"ALTER TABLE HookTrustStatus_Temp RENAME TO HookTrustStatus;");
        }


        /// <summary>
        /// Rebuilds DNSEntries and moves the old RecordData and RecordDataStrings tables into four
        /// DNSEntryRecordData tables. IDs are kept at each level, so DnsEntryId and the three
        /// string link columns keep working after the move.
        /// </summary>
        public void TransitionDNSEntries()
        {
            // Unlike Hooks_Temp, this table declares no foreign key on ItemSummaryID. Its link to
            // ItemSummaries rests only on the value copied in below.
            this.Database.ExecuteNonQuery(@"CREATE TABLE DNSEntries_Temp
					(	
						ID INTEGER NOT NULL PRIMARY KEY,
						DataLength INTEGER NULL,
						DataLengthAsDisplayed TEXT NULL,
						Flags TEXT NULL,
						Hostname TEXT NULL,
						RecordName TEXT NULL,
						RecordType TEXT NULL,
						TimeToLive TEXT NULL, 
						ItemSummaryID INTEGER NULL
					);");

            // This must run before DNSEntries_Temp and the timeline insert, because both find
            // their summary through ItemID plus AuditType.DNSEntries. Old rows without any tag still
            // get a summary through the outer join.
            this.Database.ExecuteNonQuery(@"INSERT INTO ItemSummaries
					( ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2, Summary3)
					SELECT 
					dns.ID, @auditType, dns.RowId, tag.Tag, tag.Comment, dns.Host, dns.RecordName, dns.RecordType
					FROM DNSEntries dns
					LEFT OUTER JOIN TagRelations tag ON dns.ID = tag.DnsId 
					AND tag.TimelineId IS NULL;",
                new QueryParameter("@auditType", AuditType.DNSEntries.ToString()));

            // DNS entries that have no summary under AuditType.DNSEntries are dropped, because the
            // WHERE filters out the NULL rows the outer join would produce. Hostname is filled
            // from the old Host column.
            this.Database.ExecuteNonQuery(@"INSERT INTO DNSEntries_Temp( ID, DataLength, DataLengthAsDisplayed, Flags, Hostname, RecordName, RecordType, TimeToLive, ItemSummaryID )
					SELECT 
					DISTINCT(dns.ID), dns.DataLength, TOBYTES(dns.DataLength), dns.Flags, dns.Host, dns.RecordName, dns.RecordType, dns.TimeToLive, sum.ID 
					FROM DnsEntries dns
					LEFT OUTER JOIN ItemSummaries sum ON dns.ID = sum.ItemID 
					WHERE sum.AuditType = @auditType GROUP BY dns.ID;",
                new QueryParameter("@auditType", AuditType.DNSEntries.ToString()));

            // The old table is dropped only after DNSEntries_Temp holds every entry that had a
            // summary. The rename then makes the new table available under the name that
            // DNSEntryRecordData's foreign key uses.
            this.Database.ExecuteNonQuery(@"DROP TABLE DNSEntries;");
            this.Database.ExecuteNonQuery(@"ALTER TABLE DNSEntries_Temp RENAME TO DNSEntries;");

            // The columns match RecordData apart from a few renames done in the copy: Key becomes
            // KeyData and Services becomes ServiceNames. LabelCountAsDisplayed is declared here
            // but left out of the INSERT, so it stays NULL for migrated rows.
            this.Database.ExecuteNonQuery(@"CREATE TABLE DNSEntryRecordData
					(	
						ID INTEGER NOT NULL PRIMARY KEY,
						AddressType TEXT NULL,
						AdministratorName TEXT NULL,
						Algorithm TEXT NULL,
						ATMAddress BLOB NULL,
						Bitmask INTEGER NULL,
						Blob BLOB NULL,
						CacheTimeout TEXT NULL,
						CreationDate TIMESTAMP NULL,
						DateSigned TIMESTAMP NULL,
						DefaultTimeToLive TEXT NULL,
						Digest BLOB NULL,
						DigestLength INTEGER NULL,
						DigestLengthAsDisplayed TEXT NULL,
						DigestType TEXT NULL,
						Error TEXT NULL,
						ExpirationDate TIMESTAMP NULL,
						Expire TEXT NULL,
						FudgeTime INTEGER NULL,
						Host TEXT NULL,
						IPv4Address TEXT NULL,
						IPv6Address TEXT NULL,
						KeyData BLOB NULL,
						KeyFlags INTEGER NULL,
						KeyLength INTEGER NULL,
						KeyLengthAsDisplayed TEXT NULL,
						KeyName TEXT NULL,
						KeyTag INTEGER NULL,
						LabelCount INTEGER NULL,
						LabelCountAsDisplayed TEXT NULL,
						LookupTimeout TEXT NULL,
						MailboxErrorsName TEXT NULL,
						MailboxName TEXT NULL,
						MappingFlag TEXT NULL,
						Mode TEXT NULL,
						MXHost TEXT NULL,
						NextHost TEXT NULL,
						RecordDataOrder INTEGER NULL,
						OriginalTimeToLive TEXT NULL,
						OriginalXID INTEGER NULL,
						Port INTEGER NULL,
						Preference INTEGER NULL,
						PrimaryServerName TEXT NULL,
						Priority INTEGER NULL,
						Protocol TEXT NULL,
						PublicKey BLOB NULL,
						Refresh TEXT NULL,
						RegularExpression TEXT NULL,
						Replacement TEXT NULL,
						Retry TEXT NULL,
						SerialNumber INTEGER NULL,
						ServiceNames TEXT NULL,
						Signature BLOB NULL,
						SignatureLength INTEGER NULL,
						SignatureLengthAsDisplayed TEXT NULL,
						Signer TEXT NULL,
						TargetHost TEXT NULL,
						TypeCovered TEXT NULL,
						Weight INTEGER NULL,
						DNSEntryID INTEGER NULL,
						FOREIGN KEY(DNSEntryID) REFERENCES DNSEntries(ID) ON DELETE SET NULL
					);");

            // Each TimeRelations row becomes a TimelineItem, with RelatedValue as the timestamp
            // and RelatedColumn as the event type. The WHERE drops relations whose DnsId matches
            // no DNSEntries summary, which includes relations owned by other item kinds. There is
            // no GROUP BY here, so an entry with two tag-based summaries and one time relation
            // yields two timeline rows.
            this.Database.ExecuteNonQuery(@"INSERT INTO TimelineItems
					( EventTimestamp, EventType, ItemSummaryID )
					SELECT 
					time.RelatedValue, time.RelatedColumn, sum.ID
					FROM TimeRelations time
					LEFT OUTER JOIN ItemSummaries sum ON time.DnsId = sum.ItemID 
					WHERE sum.AuditType = @auditType;",
                new QueryParameter("@auditType", AuditType.DNSEntries.ToString()));

            // DISTINCT applies to the whole selected row, not only to record.ID. It therefore
            // removes only fully identical rows. record.ID is kept, which lets the string, type
            // and WINS rows below keep pointing at their parent record. The three length columns
            // get a display text from TOBYTES of the same raw value.
            this.Database.ExecuteNonQuery(@"INSERT INTO DNSEntryRecordData( ID, AddressType, AdministratorName, Algorithm, ATMAddress, 
					Bitmask, Blob, CacheTimeout, CreationDate, DateSigned, DefaultTimeToLive, Digest, DigestLength, DigestLengthAsDisplayed, DigestType, Error, ExpirationDate, 
					Expire, FudgeTime, Host, IPv4Address, IPv6Address, KeyData, KeyFlags, KeyLength, KeyLengthAsDisplayed, KeyName, KeyTag, LabelCount, LookupTimeout, 
					MailboxErrorsName, MailboxName, MappingFlag, Mode, MXHost, NextHost, RecordDataOrder, OriginalTimeToLive, OriginalXID, Port, 
					Preference, PrimaryServerName, Priority, Protocol, PublicKey, Refresh, RegularExpression, Replacement, Retry, SerialNumber, 
					ServiceNames, Signature, SignatureLength, SignatureLengthAsDisplayed, Signer, TargetHost, TypeCovered, Weight, DnsEntryId)
					SELECT 
					DISTINCT(record.ID), AddressType, record.AdministratorName, record.Algorithm, record.ATMAddress, record.Bitmask, record.Blob, record.CacheTimeout, record.CreationDate, record.DateSigned, record.DefaultTimeToLive, 
					record.Digest, record.DigestLength, TOBYTES(record.DigestLength), record.DigestType, record.Error, record.ExpirationDate, 
					record.Expire, record.FudgeTime, record.Host, record.IPv4Address, record.IPv6Address, record.Key, record.KeyFlags, record.KeyLength, TOBYTES(record.KeyLength), record.KeyName, record.KeyTag, record.LabelCount, record.LookupTimeout, 
					record.MailboxErrorsName, record.MailboxName, record.MappingFlag, record.Mode, record.MXHost, record.NextHost, record.RecordDataOrder, record.OriginalTimeToLive, record.OriginalXID, record.Port, record.Preference, record.PrimaryServerName, 
					record.Priority, record.Protocol, record.PublicKey, record.Refresh, record.RegularExpression, record.Replacement, record.Retry, record.SerialNumber, record.Services, record.Signature, 
					record.SignatureLength, TOBYTES(record.SignatureLength), record.Signer, record.TargetHost, record.TypeCovered, record.Weight, record.DnsEntryId
					FROM RecordData record");
            // RecordData can go once its rows are copied. RecordDataStrings is still read below,
            // but it links by the preserved IDs, not through this table.
            this.Database.ExecuteNonQuery(@"DROP TABLE RecordData;");

            // StringValue is NOT NULL here. An old string row with a NULL StringValue would make
            // the following INSERT fail with a constraint error.
            this.Database.ExecuteNonQuery(@"CREATE TABLE DNSEntryRecordDataStrings
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						StringValue TEXT NOT NULL,
						RecordDataID INTEGER NULL,
						FOREIGN KEY (RecordDataID) REFERENCES DNSEntryRecordData(ID) ON DELETE SET NULL
					);");

            // Each old RecordDataStrings row goes to a target table according to which link column
            // it has set. Rows with RecordDataStringId go here, and the next two statements handle
            // RecordDataTypeId and RecordDataWinServerIpv4Id. A row with none of the three set is
            // copied nowhere. A row with more than one set is copied into each matching table.
            this.Database.ExecuteNonQuery(@"INSERT INTO DNSEntryRecordDataStrings(ID, StringValue, RecordDataID)
					SELECT
					DISTINCT(string.ID), string.StringValue, string.RecordDataStringId
					FROM RecordDataStrings string	
					WHERE string.RecordDataStringId IS NOT NULL;");

            // The old StringValue is stored in DataType, so this table holds text values rather
            // than a separate type column from the source.
            this.Database.ExecuteNonQuery(@"CREATE TABLE DNSEntryRecordDataTypes
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						DataType TEXT NOT NULL,
						RecordDataID INTEGER NULL,
						FOREIGN KEY (RecordDataID) REFERENCES DNSEntryRecordData(ID) ON DELETE SET NULL
					);");

            // The old row ID is reused, so the same ID can appear in both
            // DNSEntryRecordDataStrings and this table when one old row had both link columns set.
            this.Database.ExecuteNonQuery(@"INSERT INTO DNSEntryRecordDataTypes(ID, DataType, RecordDataID)
					SELECT 
					DISTINCT(string.ID), string.StringValue, string.RecordDataTypeId
					FROM RecordDataStrings string	
					WHERE string.RecordDataTypeId IS NOT NULL;");

            // Like the other two string tables, this one requires a value, here
            // WinsServerIPv4Address.
            this.Database.ExecuteNonQuery(@"CREATE TABLE DNSEntryRecordDataWinsServerIPs
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						WinsServerIPv4Address TEXT NOT NULL,
						RecordDataID INTEGER NULL,
						FOREIGN KEY (RecordDataID) REFERENCES DNSEntryRecordData(ID) ON DELETE SET NULL
					);");

            // The WINS rows come from the old RecordDataWinServerIpv4Id column, and its value
            // becomes RecordDataID.
            this.Database.ExecuteNonQuery(@"INSERT INTO DNSEntryRecordDataWinsServerIPs(ID, WinsServerIPv4Address, RecordDataID)
					SELECT 
					DISTINCT(string.ID), string.StringValue, string.RecordDataWinServerIpv4Id
					FROM RecordDataStrings string	
					WHERE string.RecordDataWinServerIpv4Id IS NOT NULL;");

            // The drop must come after all three copies, because each of them reads from
            // RecordDataStrings.
            this.Database.ExecuteNonQuery(@"DROP TABLE RecordDataStrings;");
        }
        /// <summary>
        /// Moves DiskItems, PartitionInfos and VolumeItems into Disks, PartitionInformations and
        /// Volumes. The new names differ from the old ones, so the tables are created directly
        /// without a _Temp step.
        /// </summary>
        public void TransitionDisks()
        {
            // DiskSizeAsDisplayed is filled from TOBYTES of DiskSize, so both columns come from
            // the single old DiskSize value.
            this.Database.ExecuteNonQuery(@"CREATE TABLE Disks
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						DiskName TEXT NULL,
						DiskSize INTEGER NULL,
						DiskSizeAsDisplayed TEXT NULL,
						ItemSummaryID INTEGER NULL,
						FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL	
					);");

            // This must run before the Disks copy, which finds each disk's summary by ItemID and
            // AuditType.Disks. disk.disksize names the same column as DiskSize, because SQLite
            // column names are case-insensitive.
            this.Database.ExecuteNonQuery(@"INSERT INTO ItemSummaries
					(ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2)
					SELECT 
					disk.ID, @auditType, disk.RowId, tag.Tag, tag.Comment, disk.DiskName, TOBYTES(disk.disksize)
					FROM DiskItems disk
					LEFT OUTER JOIN TagRelations tag ON disk.ID = tag.DiskId 
					AND tag.TimelineId IS NULL;",
                new QueryParameter("@auditType", AuditType.Disks.ToString()));

            // Disks that have no summary under AuditType.Disks are not copied. DiskItems is dropped
            // right after this, so any such disks are lost.
            this.Database.ExecuteNonQuery(@"INSERT INTO Disks( ID, DiskName, DiskSize, DiskSizeAsDisplayed, ItemSummaryID)
					SELECT
					DISTINCT(disk.ID), disk.DiskName, disk.DiskSize, TOBYTES(disk.DiskSize), sum.ID
					FROM DiskItems disk
					LEFT OUTER JOIN ItemSummaries sum ON disk.ID = sum.ItemID
					WHERE sum.AuditType = @auditType GROUP BY disk.ID;",
                new QueryParameter("@auditType", AuditType.Disks.ToString()));

            // Only after this drop are the old disk rows gone. Partitions still refer to them by
            // ID, and that works because Disks kept the same IDs.
            this.Database.ExecuteNonQuery(@"DROP TABLE DiskItems;");

            // DiskID takes the old DiskItemId value unchanged, so it points at the Disks row with
            // the same ID.
            this.Database.ExecuteNonQuery(@"CREATE TABLE PartitionInformations
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						PartitionNumber INTEGER NULL,	
						PartitionLength INTEGER NULL,	
						PartitionLengthAsDisplayed TEXT NULL,
						PartitionOffset INTEGER NULL,	
						PartitionOffsetAsDisplayed TEXT NULL,
						PartitionType TEXT NULL,
						DiskID INTEGER NULL,
						FOREIGN KEY (DiskID) REFERENCES Disks(ID) ON DELETE SET NULL
					);");

            // There is no WHERE, so every partition is copied whether or not its disk was. The
            // length is displayed through TOBYTES, while the offset goes through TOHEX.
            this.Database.ExecuteNonQuery(@"INSERT INTO PartitionInformations( ID, PartitionNumber, PartitionLength, PartitionLengthAsDisplayed, PartitionOffset, PartitionOffsetAsDisplayed, PartitionType, DiskID)
					SELECT
					DISTINCT(partition.ID), partition.PartitionNumber, partition.PartitionLength, TOBYTES(partition.PartitionLength), partition.PartitionOffset, TOHEX(partition.PartitionOffset), partition.PartitionType, partition.DiskItemId
					FROM PartitionInfos partition;");
            // PartitionInfos is dropped only after the copy above has read all of its rows.
            this.Database.ExecuteNonQuery(@"DROP TABLE PartitionInfos;");

            // PrefetchID is copied as-is from VolumeItems and declared as a foreign key to
            // Prefetch. ItemSummaryID is filled from the AuditType.Volumes summary.
            this.Database.ExecuteNonQuery(@"CREATE TABLE Volumes
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						ActualAvailableAllocationUnits INTEGER NULL,
						ActualAvailableAllocationUnitsAsDisplayed TEXT NULL,
						TotalAllocationUnits INTEGER NULL,
						TotalAllocationUnitsAsDisplayed TEXT NULL,
						VolumeSerialNumber TEXT NULL,
						BytesPerSector INTEGER NULL,
						BytesPerSectorAsDisplayed TEXT NULL,
						SectorsPerAllocationUnit INTEGER NULL,
						SectorsPerAllocationUnitAsDisplayed TEXT NULL,
						CreationTime TIMESTAMP NULL,
						IsMounted BOOLEAN NULL,
						Device TEXT NULL,
						Drive TEXT NULL,
						FileSystemFlags TEXT NULL,
						FileSystemName TEXT NULL,
						Name TEXT NULL,
						VolumeName TEXT NULL,
						VolumeType TEXT NULL,
						PrefetchID INTEGER NULL,
						ItemSummaryID INTEGER NULL,
						FOREIGN KEY (PrefetchID) REFERENCES Prefetch(ID) ON DELETE SET NULL,
						FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL
					);");

            // Summary6 stores IsMounted as it is. This has to run before both the timeline insert
            // and the Volumes copy, because both look up the summary by ItemID and
            // AuditType.Volumes.
            this.Database.ExecuteNonQuery(@"INSERT INTO ItemSummaries
					(ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2, Summary3, Summary4, Summary5, Summary6)
					SELECT 
					vol.ID, @auditType, vol.RowId, tag.Tag, tag.Comment, vol.DriveLetter, vol.Name, vol.FileSystemName, vol.VolumeType, vol.DevicePath, vol.IsMounted
					FROM VolumeItems vol
					LEFT OUTER JOIN TagRelations tag ON vol.ID = tag.VolumeId 
					AND tag.TimelineId IS NULL;",
                new QueryParameter("@auditType", AuditType.Volumes.ToString()));

            // This works like the DNS timeline insert but joins on VolumeId. It has no GROUP BY,
            // so a volume with several tag-based summaries gets one timeline row per summary for
            // each time relation.
            this.Database.ExecuteNonQuery(@"INSERT INTO TimelineItems
					( EventTimestamp, EventType, ItemSummaryID )
					SELECT 
					time.RelatedValue, time.RelatedColumn, sum.ID
					FROM TimeRelations time
					LEFT OUTER JOIN ItemSummaries sum ON time.VolumeId = sum.ItemID 
					WHERE sum.AuditType = @auditType;",
                new QueryParameter("@auditType", AuditType.Volumes.ToString()));

            // The allocation-unit counts use TONUMERIC and the sector size uses TOBYTES.
            // DevicePath maps to Device and DriveLetter maps to Drive. Volumes that have no
            // summary under AuditType.Volumes are not copied.
            this.Database.ExecuteNonQuery(@"INSERT INTO Volumes(ID, ActualAvailableAllocationUnits, ActualAvailableAllocationUnitsAsDisplayed, TotalAllocationUnits, TotalAllocationUnitsAsDisplayed, VolumeSerialNumber, BytesPerSector, BytesPerSectorAsDisplayed, SectorsPerAllocationUnit, SectorsPerAllocationUnitAsDisplayed, CreationTime, IsMounted, Device, Drive, FileSystemFlags, FileSystemName, Name, VolumeName, VolumeType, PrefetchID, ItemSummaryID)
					SELECT
					DISTINCT(vol.ID), vol.ActualAvailableAllocationUnits, TONUMERIC(vol.ActualAvailableAllocationUnits), vol.TotalAllocationUnits, TONUMERIC(vol.TotalAllocationUnits), vol.VolumeSerialNumber, vol.BytesPerSector, TOBYTES(vol.BytesPerSector), vol.SectorsPerAllocationUnit, TONUMERIC(vol.SectorsPerAllocationUnit), vol.CreationTime, vol.IsMounted, vol.DevicePath, vol.DriveLetter, vol.FileSystemFlags, vol.FileSystemName, vol.Name, vol.VolumeName, vol.VolumeType, vol.PrefetchID, sum.Id
					FROM VolumeItems vol
					LEFT OUTER JOIN ItemSummaries sum ON vol.ID = sum.ItemID
					WHERE sum.AuditType = @auditType GROUP BY vol.ID;",
                new QueryParameter("@auditType", AuditType.Volumes.ToString()));
        }

    }
}
