/*
 * Rebuilds the SQLite tables for six kinds of agent events. Their display values move into shared
 * ItemSummaries rows, and their timestamps move into TimelineItems. For each kind, summary rows
 * are written first. A slimmer replacement table is then filled from the old table and linked to
 * its summary through ItemSummaryID. A new AgentEvents table is built from those replacement
 * tables, taking process details from the old ones, and TimelineItems rows come from TimeRelations
 * joined through the old tables. The old tables are dropped and the replacements renamed only
 * after every read is done, so the steps must keep this order.
 */
using System;
using BelbeVia;
using ElleRia;

using log4net;
namespace BelbeVia.Data.SQLite
{
    public partial class SQLiteDatabaseTransitionHelper
    {
        /// <summary>
        /// Runs each statement through Database.ExecuteNonQuery in a fixed sequence and handles no
        /// errors itself, so an exception from any statement reaches the caller after the earlier
        /// statements have already been issued. It expects the old layout: the six old event
        /// tables, AgentEvents, TagRelations, TimeRelations, ItemSummaries and TimelineItems, with
        /// the columns the queries name. TONUMERIC, TOBYTES, TOHEX, GETNORMALIZEDPATH and
        /// GETNORMALIZEDPATHIFVALID are not core SQLite functions, so the connection must supply
        /// them or the statements that use them fail.
        /// </summary>
        public void TransitionAgentEvents()
        {
            // The replacement keeps the file columns and adds display-text copies of size, write
            // count, bytes written and offset. It drops RowId, Pid and ProcessName, and Pid and
            // ProcessName reappear in the new AgentEvents table. The old table stays in place
            // until the end because later steps still read those columns from it.
            Database.ExecuteNonQuery("CREATE TABLE FileWriteAgentEvents_Temp\r\n" +
									"					(\r\n" +
									"						ID INTEGER NOT NULL PRIMARY KEY,\r\n" +
									"						FullPath TEXT NULL,\r\n" +
									"						FilePath TEXT NULL,\r\n" +
									"						FileName TEXT NULL,\r\n" +
									"						FileExt TEXT NULL,\r\n" +
									"						Drive TEXT NULL,\r\n" +
									"						Device TEXT NULL,\r\n" +
									"						Size INTEGER NULL,\r\n" +
									"						SizeAsDisplayed TEXT NULL,\r\n" +
									"						MD5 TEXT NULL,\r\n" +
									"						IsMD5InWhitelist BOOLEAN NULL,\r\n" +
									"						WritesCount INTEGER NULL,\r\n" +
									"						WritesCountAsDisplayed TEXT NULL,\r\n" +
									"						BytesWritten INTEGER NULL,\r\n" +
									"						BytesWrittenAsDisplayed TEXT NULL,\r\n" +
									"						DataOffset INTEGER NULL,\r\n" +
									"						DataOffsetAsDisplayed TEXT NULL,\r\n" +
									"						Data TEXT NULL,\r\n" +
									"						TextData TEXT NULL,\r\n" +
									"						IsClosed BOOLEAN NULL,\r\n" +
									"						AgentEventID INTEGER NULL,\r\n" +
									"						ItemSummaryID INTEGER NULL,\r\n" +
									"						FOREIGN KEY(AgentEventID) REFERENCES AgentEvents(ID) ON DELETE SET NULL,\r\n" +
									"						FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL\r\n" +
									"					);");
            // Keeps every event; tag relations with a TimelineId are left out of the join.
            // Each qualifying tag row produces its own summary row for the same event. AuditType
            // holds the enum member's name as text, not its number.
            Database.ExecuteNonQuery("INSERT INTO ItemSummaries\r\n" +
					"					(ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2, Summary3, Summary4, Summary5, UniquePID1, NormalizedPath)\r\n" +
					"					SELECT \r\n" +
					"					frae.ID, @auditType, frae.RowId, tag.Tag, tag.Comment, frae.FullPath, frae.TextData, TONUMERIC(frae.NumWrites), TOBYTES(frae.BytesWritten), frae.Md5Sum, frae.Pid, GETNORMALIZEDPATH(frae.FullPath)\r\n" +
					"					FROM FileWriteAgentEvents frae\r\n" +
					"					LEFT OUTER JOIN TagRelations tag ON frae.AgentEventID = tag.AgentEventID \r\n" +
					"					AND tag.TimelineId IS NULL;", 
					new QueryParameter("@auditType", Enum.GetName(typeof(BelbeVia.AuditType), BelbeVia.AuditType.FileWriteAgentEvents)));

            // Must run after the summary insert above, because ItemSummaryID is looked up from it.
            // The AuditType filter is needed because ItemIDs from different event tables can share
            // values. With the filter, the LEFT JOIN keeps only rows that found a file-write
            // summary, which each old row has because the tag join above is outer. DISTINCT
            // applies to the whole row, so GROUP BY is what makes the IDs unique: an event with
            // two qualifying tags has two summaries, and only one of their IDs is stored here.
            // Example: Size 2048 is stored as 2048 and SizeAsDisplayed as TOBYTES(2048).
            Database.ExecuteNonQuery("INSERT INTO FileWriteAgentEvents_Temp ( ID, FullPath, FilePath, FileName, FileExt, Drive, Device, Size, SizeAsDisplayed, MD5, IsMD5InWhitelist, WritesCount, WritesCountAsDisplayed, BytesWritten, BytesWrittenAsDisplayed, DataOffset, DataOffsetAsDisplayed, Data, TextData, IsClosed, AgentEventID, ItemSummaryID ) \r\n" +
					"					SELECT \r\n" +
					"					DISTINCT(frae.ID), frae.FullPath, frae.FilePath, frae.FileName, frae.FileExt, frae.Drive, frae.Device, frae.Size, TOBYTES(frae.Size), frae.Md5Sum, frae.IsMD5InWhitelist, frae.NumWrites, TONUMERIC(frae.NumWrites), frae.BytesWritten, TOBYTES(frae.BytesWritten), frae.DataOffset, TOHEX(frae.DataOffset), frae.Data, frae.TextData, frae.IsClosed, frae.AgentEventID, sum.ID\r\n" +
					"					FROM FileWriteAgentEvents frae\r\n" +
					"					LEFT OUTER JOIN ItemSummaries sum ON frae.ID = sum.ItemID\r\n" +
					"					WHERE sum.AuditType = @auditType GROUP BY frae.ID;",
					new QueryParameter("@auditType", Enum.GetName(typeof(BelbeVia.AuditType), BelbeVia.AuditType.FileWriteAgentEvents)));

            // The image-load replacement keeps the path parts, Username and ImageType. Pid and
            // ProcessName are read from the old table later, for the new AgentEvents rows.
            Database.ExecuteNonQuery("CREATE TABLE ImageLoadAgentEvents_Temp\r\n" +
									"					(\r\n" +
									"						ID INTEGER NOT NULL PRIMARY KEY,\r\n" +
									"						FullPath TEXT NULL,\r\n" +
									"						FilePath TEXT NULL,\r\n" +
									"						FileName TEXT NULL,\r\n" +
									"						FileExt TEXT NULL,\r\n" +
									"						Username TEXT NULL,\r\n" +
									"						ImageType TEXT NULL,\r\n" +
									"						AgentEventID INTEGER NULL,\r\n" +
									"						ItemSummaryID INTEGER NULL,\r\n" +
									"						FOREIGN KEY(AgentEventID) REFERENCES AgentEvents(ID) ON DELETE SET NULL,\r\n" +
									"						FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL\r\n" +
									"					);");
            // Follows the file-write pattern. Summary1 holds FullPath, Summary2 ImageType,
            // Summary3 ProcessName, UniqueUsername the Username and UniquePID1 the Pid, and
            // NormalizedPath is derived from FullPath.
            Database.ExecuteNonQuery("INSERT INTO ItemSummaries\r\n" +
					"					(ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2, Summary3, UniqueUsername, UniquePID1, NormalizedPath)\r\n" +
					"					SELECT \r\n" +
					"					ilae.ID, @auditType, ilae.RowId, tag.Tag, tag.Comment, ilae.FullPath, ilae.ImageType, ilae.ProcessName, ilae.Username, ilae.Pid, GETNORMALIZEDPATH(ilae.FullPath)\r\n" +
					"					FROM ImageLoadAgentEvents ilae\r\n" +
					"					LEFT OUTER JOIN TagRelations tag ON ilae.AgentEventID = tag.AgentEventID \r\n" +
					"					AND tag.TimelineId IS NULL;",
					new QueryParameter("@auditType", Enum.GetName(typeof(BelbeVia.AuditType), BelbeVia.AuditType.ImageLoadAgentEvents)));

            // Same lookup and GROUP BY as the file-write copy. The image-load AuditType name keeps
            // this join from matching file-write summaries that share an ItemID.
            Database.ExecuteNonQuery("INSERT INTO ImageLoadAgentEvents_Temp ( ID, FullPath, FilePath, FileName, FileExt, Username, ImageType, AgentEventID, ItemSummaryID )\r\n" +
					"					SELECT \r\n" +
					"					DISTINCT(ilae.ID), ilae.FullPath, ilae.FilePath, ilae.FileName, ilae.FileExt, ilae.Username, ilae.ImageType, ilae.AgentEventID, sum.ID\r\n" +
					"					FROM ImageLoadAgentEvents ilae\r\n" +
					"					LEFT OUTER JOIN ItemSummaries sum ON ilae.ID = sum.ItemID\r\n" +
					"					WHERE sum.AuditType = @auditType GROUP BY ilae.ID;",
					new QueryParameter("@auditType", Enum.GetName(typeof(BelbeVia.AuditType), BelbeVia.AuditType.ImageLoadAgentEvents)));

            // The address-notification replacement holds only Address. These events bring no Pid
            // or ProcessName into AgentEvents later.
            Database.ExecuteNonQuery("CREATE TABLE AddressNotificationAgentEvents_Temp\r\n" +
									"					(\r\n" +
									"						ID INTEGER NOT NULL PRIMARY KEY,\r\n" +
									"						Address TEXT NULL,\r\n" +
									"						AgentEventID INTEGER NULL,\r\n" +
									"						ItemSummaryID INTEGER NULL,\r\n" +
									"						FOREIGN KEY(AgentEventID) REFERENCES AgentEvents(ID) ON DELETE SET NULL,\r\n" +
									"						FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL\r\n" +
									"					);");
            // Only Summary1 is filled, with the Address. NormalizedPath and the PID and username
            // columns are left out of this insert.
            Database.ExecuteNonQuery("INSERT INTO ItemSummaries\r\n" +
					"					(ItemID, AuditType, RowGUID, Tag, Comment, Summary1)\r\n" +
					"					SELECT \r\n" +
					"					anae.ID, @auditType, anae.RowId, tag.Tag, tag.Comment, anae.Address\r\n" +
					"					FROM AddressNotificationAgentEvents anae\r\n" +
					"					LEFT OUTER JOIN TagRelations tag ON anae.AgentEventID = tag.AgentEventID \r\n" +
					"					AND tag.TimelineId IS NULL;",
					new QueryParameter("@auditType", Enum.GetName(typeof(BelbeVia.AuditType), BelbeVia.AuditType.AddressNotificationAgentEvents)));

            // Takes the address-notification summary created just above for each event, using the
            // same AuditType filter and GROUP BY as the other kinds.
            Database.ExecuteNonQuery("INSERT INTO AddressNotificationAgentEvents_Temp ( ID, Address, AgentEventID, ItemSummaryID )\r\n" +
					"					SELECT \r\n" +
					"					DISTINCT(anae.ID), anae.Address, anae.AgentEventID, sum.ID \r\n" +
					"					FROM AddressNotificationAgentEvents anae\r\n" +
					"					LEFT OUTER JOIN ItemSummaries sum ON anae.ID = sum.ItemID\r\n" +
					"					WHERE sum.AuditType = @auditType GROUP BY anae.ID;",
					new QueryParameter("@auditType", Enum.GetName(typeof(BelbeVia.AuditType), BelbeVia.AuditType.AddressNotificationAgentEvents)));

            // The network replacement keeps addresses, ports and Protocol as separate columns,
            // while the summaries below combine them into text.
            Database.ExecuteNonQuery("CREATE TABLE NetworkAgentEvents_Temp\r\n" +
									"					(\r\n" +
									"						ID INTEGER NOT NULL PRIMARY KEY,\r\n" +
									"						LocalAddress TEXT NULL,\r\n" +
									"						LocalPort INTEGER NULL,\r\n" +
									"						RemoteAddress TEXT NULL,\r\n" +
									"						RemotePort INTEGER NULL,\r\n" +
									"						Protocol TEXT NULL,\r\n" +
									"						AgentEventID INTEGER NULL,\r\n" +
									"						ItemSummaryID INTEGER NULL,\r\n" +
									"						FOREIGN KEY(AgentEventID) REFERENCES AgentEvents(ID) ON DELETE SET NULL,\r\n" +
									"						FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL\r\n" +
									"					);");
            Database.ExecuteNonQuery("INSERT INTO ItemSummaries\r\n" +
					"					(ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2, Summary3, Summary4, UniquePID1)\r\n" +
					"					SELECT \r\n" +
					"					nae.ID, @auditType, nae.RowId, tag.Tag, tag.Comment, (nae.RemoteAddress || ':' || CAST(nae.RemotePort AS VARCHAR)), (nae.LocalAddress || ':' || CAST(nae.LocalPort AS VARCHAR)), nae.Protocol, nae.ProcessName, nae.Pid\r\n" +
					"					FROM NetworkAgentEvents nae\r\n" +
					"					LEFT OUTER JOIN TagRelations tag ON nae.AgentEventID = tag.AgentEventID \r\n" +
					"					AND tag.TimelineId IS NULL;",
					new QueryParameter("@auditType", Enum.GetName(typeof(BelbeVia.AuditType), BelbeVia.AuditType.NetworkAgentEvents)));

            // Copies the separate address and port columns unchanged and attaches the network
            // summary found through ItemID and AuditType.
            Database.ExecuteNonQuery("INSERT INTO NetworkAgentEvents_Temp ( ID, LocalAddress, LocalPort, RemoteAddress, RemotePort, Protocol, AgentEventID, ItemSummaryID)\r\n" +
					"					SELECT \r\n" +
					"					DISTINCT(nae.ID), nae.LocalAddress, nae.LocalPort, nae.RemoteAddress, nae.RemotePort, nae.Protocol, nae.AgentEventID, sum.ID \r\n" +
					"					FROM NetworkAgentEvents nae\r\n" +
					"					LEFT OUTER JOIN ItemSummaries sum ON nae.ID = sum.ItemID\r\n" +
					"					WHERE sum.AuditType = @auditType GROUP BY nae.ID;",
					new QueryParameter("@auditType", Enum.GetName(typeof(BelbeVia.AuditType), BelbeVia.AuditType.NetworkAgentEvents)));

            // Unlike the other kinds, this table is created under its final name, because the old
            // table is RegKeyAgentEvents. No rename is needed at the end; the old table is only
            // dropped.
            Database.ExecuteNonQuery("CREATE TABLE RegistryKeyAgentEvents\r\n" +
									"					(\r\n" +
									"						ID INTEGER NOT NULL PRIMARY KEY,\r\n" +
									"						Hive TEXT NULL,\r\n" +
									"						Path TEXT NULL,\r\n" +
									"						RegistryKey TEXT NULL,\r\n" +
									"						NotificationType TEXT NULL,\r\n" +
									"						ValueName TEXT NULL,\r\n" +
									"						ValueType TEXT NULL,\r\n" +
									"						Data TEXT NULL,\r\n" +
									"						TextData TEXT NULL,\r\n" +
									"						AgentEventID INTEGER NULL,\r\n" +
									"						ItemSummaryID INTEGER NULL,\r\n" +
									"						FOREIGN KEY(AgentEventID) REFERENCES AgentEvents(ID) ON DELETE SET NULL,\r\n" +
									"						FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL\r\n" +
									"					);");
            // Reads from the old RegKeyAgentEvents. Summary1 takes Path, Summary2 ValueType and
            // Summary3 TextValue. NormalizedPath comes from TextValue rather than Path, through
            // GETNORMALIZEDPATHIFVALID.
            Database.ExecuteNonQuery("INSERT INTO ItemSummaries\r\n" +
					"					(ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2, Summary3,  NormalizedPath)\r\n" +
					"					SELECT \r\n" +
					"					rkae.ID, @auditType, rkae.RowId, tag.Tag, tag.Comment, rkae.Path, rkae.ValueType, rkae.TextValue, GETNORMALIZEDPATHIFVALID(rkae.TextValue)\r\n" +
					"					FROM RegKeyAgentEvents rkae\r\n" +
					"					LEFT OUTER JOIN TagRelations tag ON rkae.AgentEventID = tag.AgentEventID \r\n" +
					"					AND tag.TimelineId IS NULL;",
					new QueryParameter("@auditType", Enum.GetName(typeof(BelbeVia.AuditType), BelbeVia.AuditType.RegistryKeyAgentEvents)));

            // Columns are renamed as they are copied: old Key goes to RegistryKey and old
            // TextValue to TextData. The ID and AgentEventID values stay the same, which later
            // steps rely on.
            Database.ExecuteNonQuery("INSERT INTO RegistryKeyAgentEvents ( ID, Hive, Path, RegistryKey, NotificationType, ValueName, ValueType, Data, TextData, AgentEventID, ItemSummaryID )\r\n" +
					"					SELECT \r\n" +
					"					DISTINCT(rkae.ID), rkae.Hive, rkae.Path, rkae.Key, rkae.NotificationType, rkae.ValueName, rkae.ValueType, rkae.Data, rkae.TextValue, rkae.AgentEventID,  sum.ID \r\n" +
					"					FROM RegKeyAgentEvents rkae\r\n" +
					"					LEFT OUTER JOIN ItemSummaries sum ON rkae.ID = sum.ItemID\r\n" +
					"					WHERE sum.AuditType = @auditType GROUP BY rkae.ID;",
					new QueryParameter("@auditType", Enum.GetName(typeof(BelbeVia.AuditType), BelbeVia.AuditType.RegistryKeyAgentEvents)));

            // The DNS replacement keeps only Hostname.
            Database.ExecuteNonQuery("CREATE TABLE DNSLookupAgentEvents_Temp\r\n" +
									"					(\r\n" +
									"						ID INTEGER NOT NULL PRIMARY KEY,\r\n" +
									"						Hostname TEXT NULL,\r\n" +
									"						AgentEventID INTEGER NULL,\r\n" +
									"						ItemSummaryID INTEGER NULL,\r\n" +
									"						FOREIGN KEY(AgentEventID) REFERENCES AgentEvents(ID) ON DELETE SET NULL,\r\n" +
									"						FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL\r\n" +
									"					);");
            // Summary1 takes Hostname, Summary2 ProcessName and UniquePID1 the Pid.
            Database.ExecuteNonQuery("INSERT INTO ItemSummaries\r\n" +
					"					(ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2, UniquePID1)\r\n" +
					"					SELECT \r\n" +
					"					dla.ID, @auditType, dla.RowId, tag.Tag, tag.Comment, dla.Hostname, dla.ProcessName, dla.Pid\r\n" +
					"					FROM DNSLookupAgentEvents dla\r\n" +
					"					LEFT OUTER JOIN TagRelations tag ON dla.AgentEventID = tag.AgentEventID \r\n" +
					"					AND tag.TimelineId IS NULL;",
					new QueryParameter("@auditType", Enum.GetName(typeof(BelbeVia.AuditType), BelbeVia.AuditType.DNSLookupAgentEvents)));

            // Same summary lookup as the other kinds. AgentEventId in the column list matches
            // AgentEventID because SQLite column names are case-insensitive.
            Database.ExecuteNonQuery("INSERT INTO DNSLookupAgentEvents_Temp (ID, Hostname, AgentEventId, ItemSummaryID )\r\n" +
					"					SELECT \r\n" +
					"					DISTINCT(dla.ID), dla.Hostname, dla.AgentEventId, sum.ID \r\n" +
					"					FROM DNSLookupAgentEvents dla\r\n" +
					"					LEFT OUTER JOIN ItemSummaries sum ON dla.ID = sum.ItemID\r\n" +
					"					WHERE sum.AuditType = @auditType GROUP BY dla.ID;",
					new QueryParameter("@auditType", Enum.GetName(typeof(BelbeVia.AuditType), BelbeVia.AuditType.DNSLookupAgentEvents)));


            // Each row holds an event's timestamp, type, PID, process name and a link to its
            // summary. The replacement event tables point at this table through their AgentEventID
            // foreign keys.
            Database.ExecuteNonQuery("CREATE TABLE AgentEvents_Temp\r\n" +
									"					(\r\n" +
									"						ID INTEGER NOT NULL PRIMARY KEY,\r\n" +
									"						EventTimestamp TIMESTAMP NULL,	\r\n" +
									"						EventType TEXT NULL,\r\n" +
									"						PID INTEGER NULL,\r\n" +
									"						ProcessName TEXT NULL,\r\n" +
									"						ItemSummaryID INTEGER NULL,\r\n" +
									"						FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL\r\n" +
									"					);");

            // Rows enter only through the replacement tables, so an AgentEvents row referenced by
            // none of the six kinds is not copied before the old table is dropped. The second join
            // to the old table is needed because the replacement dropped Pid and ProcessName.
            // ItemSummaryID is the one summary kept per event in the replacement.
            Database.ExecuteNonQuery("INSERT INTO AgentEvents_Temp( ID, EventTimestamp, EventType, ItemSummaryID, Pid, ProcessName)\r\n" +
					"					SELECT\r\n" +
					"					DISTINCT(event.ID), event.EventTimestamp, event.EventType, fwa.ItemSummaryID, fwa_old.Pid, fwa_old.ProcessName\r\n" +
					"					FROM AgentEvents event\r\n" +
					"					INNER JOIN FileWriteAgentEvents_Temp fwa ON fwa.AgentEventID = event.ID\r\n" +
					"					INNER JOIN FileWriteAgentEvents fwa_old ON fwa.ID = fwa_old.ID;");

            // Each TimeRelations row becomes a TimelineItems row: RelatedValue becomes the
            // timestamp and RelatedColumn the event type. The WHERE on sum makes both outer joins
            // act as inner ones, so only time relations of file-write events pass. An event with
            // several summaries, one per tag, gets one timeline item per summary for each time
            // relation.
            Database.ExecuteNonQuery("INSERT INTO TimelineItems\r\n" +
					"					( EventTimestamp, EventType, ItemSummaryID )\r\n" +
					"					SELECT \r\n" +
					"					time.RelatedValue, time.RelatedColumn, sum.ID\r\n" +
					"					FROM TimeRelations time\r\n" +
					"					LEFT OUTER JOIN  FileWriteAgentEvents event ON event.AgentEventID = time.AgentEventID \r\n" +
					"					LEFT OUTER JOIN ItemSummaries sum ON event.ID = sum.ItemID \r\n" +
					"					WHERE sum.AuditType = @auditType;",
					new QueryParameter("@auditType", Enum.GetName(typeof(BelbeVia.AuditType), BelbeVia.AuditType.FileWriteAgentEvents)));

            // Image-load events follow the file-write shape. Processname matches the ProcessName
            // column because SQLite column names are case-insensitive.
            Database.ExecuteNonQuery("INSERT INTO AgentEvents_Temp( ID, EventTimestamp, EventType, ItemSummaryID, Pid, Processname)\r\n" +
					"					SELECT\r\n" +
					"					DISTINCT(event.ID), event.EventTimestamp, event.EventType, ila.ItemSummaryID, ila_old.Pid, ila_old.ProcessName\r\n" +
					"					FROM AgentEvents event\r\n" +
					"					INNER JOIN ImageLoadAgentEvents_Temp ila ON ila.AgentEventID = event.ID\r\n" +
					"					INNER JOIN ImageLoadAgentEvents ila_old ON ila_old.ID=ila.ID;");

            // Joins the old ImageLoadAgentEvents, which still exists at this point, to get from
            // AgentEventID to the item ID that summaries are keyed on.
            Database.ExecuteNonQuery("INSERT INTO TimelineItems\r\n" +
					"					( EventTimestamp, EventType, ItemSummaryID )\r\n" +
					"					SELECT \r\n" +
					"					time.RelatedValue, time.RelatedColumn, sum.ID\r\n" +
					"					FROM TimeRelations time\r\n" +
					"					LEFT OUTER JOIN  ImageLoadAgentEvents event ON event.AgentEventID = time.AgentEventID \r\n" +
					"					LEFT OUTER JOIN ItemSummaries sum ON event.ID = sum.ItemID  \r\n" +
					"					WHERE sum.AuditType = @auditType;",
					new QueryParameter("@auditType", Enum.GetName(typeof(BelbeVia.AuditType), BelbeVia.AuditType.ImageLoadAgentEvents)));

            // Address notifications have no process fields, so PID and ProcessName stay NULL for
            // these events.
            Database.ExecuteNonQuery("INSERT INTO AgentEvents_Temp( ID, EventTimestamp, EventType, ItemSummaryID)\r\n" +
					"					SELECT\r\n" +
					"					DISTINCT(event.ID), event.EventTimestamp, event.EventType, ana.ItemSummaryID\r\n" +
					"					FROM AgentEvents event\r\n" +
					"					INNER JOIN AddressNotificationAgentEvents_Temp ana ON ana.AgentEventID = event.ID;");

            // Same timeline mapping, filtered to address-notification summaries through the old
            // table.
            Database.ExecuteNonQuery("INSERT INTO TimelineItems\r\n" +
					"					( EventTimestamp, EventType, ItemSummaryID )\r\n" +
					"					SELECT \r\n" +
					"					time.RelatedValue, time.RelatedColumn, sum.ID\r\n" +
					"					FROM TimeRelations time\r\n" +
					"					LEFT OUTER JOIN  AddressNotificationAgentEvents event ON event.AgentEventID = time.AgentEventID \r\n" +
					"					LEFT OUTER JOIN ItemSummaries sum ON event.ID = sum.ItemID  \r\n" +
					"					WHERE sum.AuditType = @auditType;",
					new QueryParameter("@auditType", Enum.GetName(typeof(BelbeVia.AuditType), BelbeVia.AuditType.AddressNotificationAgentEvents)));

            // Network events take Pid and ProcessName from the old NetworkAgentEvents, joined on
            // the shared ID.
            Database.ExecuteNonQuery("INSERT INTO AgentEvents_Temp( ID, EventTimestamp, EventType, ItemSummaryID, Pid, ProcessName)\r\n" +
					"					SELECT\r\n" +
					"					DISTINCT(event.ID), event.EventTimestamp, event.EventType, ana.ItemSummaryID, ana_old.Pid, ana_old.ProcessName\r\n" +
					"					FROM AgentEvents event\r\n" +
					"					INNER JOIN NetworkAgentEvents_Temp ana ON ana.AgentEventID = event.ID\r\n" +
					"					INNER JOIN NetworkAgentEvents ana_old ON ana_old.ID=ana.ID;");

            // Same timeline mapping, filtered to network summaries through the old table.
            Database.ExecuteNonQuery("INSERT INTO TimelineItems\r\n" +
					"					( EventTimestamp, EventType, ItemSummaryID )\r\n" +
					"					SELECT \r\n" +
					"					time.RelatedValue, time.RelatedColumn, sum.ID\r\n" +
					"					FROM TimeRelations time\r\n" +
					"					LEFT OUTER JOIN  NetworkAgentEvents event ON event.AgentEventID = time.AgentEventID \r\n" +
					"					LEFT OUTER JOIN ItemSummaries sum ON event.ID = sum.ItemID \r\n" +
					"					WHERE sum.AuditType = @auditType;",
					new QueryParameter("@auditType", Enum.GetName(typeof(BelbeVia.AuditType), BelbeVia.AuditType.NetworkAgentEvents)));

            // Joins the new RegistryKeyAgentEvents, because the registry data was copied under its
            // final name. PID and ProcessName stay NULL for these events.
            Database.ExecuteNonQuery("INSERT INTO AgentEvents_Temp( ID, EventTimestamp, EventType, ItemSummaryID)\r\n" +
					"					SELECT\r\n" +
					"					DISTINCT(event.ID), event.EventTimestamp, event.EventType, ana.ItemSummaryID\r\n" +
					"					FROM AgentEvents event\r\n" +
					"					INNER JOIN RegistryKeyAgentEvents ana ON ana.AgentEventID = event.ID;");

            // Also joins the new RegistryKeyAgentEvents rather than the old RegKeyAgentEvents. Its
            // ID and AgentEventID were copied unchanged, so the match on ItemID and AuditType
            // still finds the registry summaries.
            Database.ExecuteNonQuery("INSERT INTO TimelineItems\r\n" +
					"					( EventTimestamp, EventType, ItemSummaryID )\r\n" +
					"					SELECT \r\n" +
					"					time.RelatedValue, time.RelatedColumn, sum.ID\r\n" +
					"					FROM TimeRelations time\r\n" +
					"					LEFT OUTER JOIN  RegistryKeyAgentEvents event ON event.AgentEventID = time.AgentEventID \r\n" +
					"					LEFT OUTER JOIN ItemSummaries sum ON event.ID = sum.ItemID \r\n" +
					"					WHERE sum.AuditType = @auditType;",
					new QueryParameter("@auditType", Enum.GetName(typeof(BelbeVia.AuditType), BelbeVia.AuditType.RegistryKeyAgentEvents)));

            // DNS events take Pid and ProcessName from the old DNSLookupAgentEvents, joined on the
            // shared ID.
            Database.ExecuteNonQuery("INSERT INTO AgentEvents_Temp( ID, EventTimestamp, EventType, ItemSummaryID, PID, ProcessName)\r\n" +
					"					SELECT\r\n" +
					"					DISTINCT(event.ID), event.EventTimestamp, event.EventType, ana.ItemSummaryID, dns_old.Pid, dns_old.ProcessName\r\n" +
					"					FROM AgentEvents event\r\n" +
					"					INNER JOIN DNSLookupAgentEvents_Temp ana ON ana.AgentEventID = event.ID\r\n" +
					"					INNER JOIN DNSLookupAgentEvents dns_old ON dns_old.ID=ana.ID;");

            // DNS timeline items get a fixed event type string instead of RelatedColumn, so every
            // DNS item has the same EventType whatever column the relation names.
            Database.ExecuteNonQuery("INSERT INTO TimelineItems\r\n" +
					"					( EventTimestamp, EventType, ItemSummaryID )\r\n" +
					"					SELECT \r\n" +
					"					time.RelatedValue, 'DNSLookupAgentEvent/Generated', sum.ID\r\n" +
					"					FROM TimeRelations time\r\n" +
					"					LEFT OUTER JOIN  DNSLookupAgentEvents event ON event.AgentEventID = time.AgentEventID \r\n" +
					"					LEFT OUTER JOIN ItemSummaries sum ON event.ID = sum.ItemID \r\n" +
					"					WHERE sum.AuditType = @auditType;",
					new QueryParameter("@auditType", Enum.GetName(typeof(BelbeVia.AuditType), BelbeVia.AuditType.DNSLookupAgentEvents)));


            // Drops start only here, after every read of the old tables above. Each drop is
            // followed by the rename that puts the replacement under the old name.
            Database.ExecuteNonQuery("DROP TABLE FileWriteAgentEvents;");
            Database.ExecuteNonQuery("ALTER TABLE FileWriteAgentEvents_Temp RENAME TO FileWriteAgentEvents;");

            Database.ExecuteNonQuery("DROP TABLE ImageLoadAgentEvents;");
            Database.ExecuteNonQuery("ALTER TABLE ImageLoadAgentEvents_Temp RENAME TO ImageLoadAgentEvents;");

            Database.ExecuteNonQuery("DROP TABLE AddressNotificationAgentEvents;");
            Database.ExecuteNonQuery("ALTER TABLE AddressNotificationAgentEvents_Temp RENAME TO AddressNotificationAgentEvents;");

            Database.ExecuteNonQuery("DROP TABLE NetworkAgentEvents;");
            Database.ExecuteNonQuery("ALTER TABLE NetworkAgentEvents_Temp RENAME TO NetworkAgentEvents;");

            // No rename follows, because RegistryKeyAgentEvents was created under its final name.
            Database.ExecuteNonQuery("DROP TABLE RegKeyAgentEvents;");

            Database.ExecuteNonQuery("DROP TABLE DNSLookupAgentEvents;");
            Database.ExecuteNonQuery("ALTER TABLE DNSLookupAgentEvents_Temp RENAME TO DNSLookupAgentEvents;");

            // AgentEvents is replaced last, after every table whose foreign keys name it has been
            // rebuilt and renamed.
            Database.ExecuteNonQuery("DROP TABLE AgentEvents;");
            Database.ExecuteNonQuery("ALTER TABLE AgentEvents_Temp RENAME TO AgentEvents;");

        }

        public void TransitionIOCReports()
        {

        }

    }


}
