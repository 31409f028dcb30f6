using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;

namespace BelbeVia.Data.SQLite
{
    /// <summary>
    /// The inserts that the audit loader calls for timeline items, alerts, system restores, prefetch, disks, volumes, hives and
    /// browser history, written on the pattern of the inserts beside them with the columns of their CREATE TABLE.
    /// </summary>
    public partial class SQLiteDatabase : IDatabaseInterface, INotifyPropertyChanging, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Registers the SQL functions of MyCustomFunctions.cs (REGEXP, TOBYTES, TOHEX, ...). System.Data.SQLite's own
        /// attribute scan sees only the assemblies loaded before the process's first connection, so they are registered
        /// here, before any connection of this class is made.
        /// </summary>
        static SQLiteDatabase()
        {
            // GetTypes throws ReflectionTypeLoadException if any type of this assembly cannot be
            // loaded. An exception here escapes the static constructor as a
            // TypeInitializationException, and SQLiteDatabase then stays unusable for the rest of
            // the process.
            foreach (var type in typeof(SQLiteDatabase).Assembly.GetTypes())
            {
                // The inherit argument is false, so only a type that carries
                // SQLiteFunctionAttribute itself is registered. A subclass of a marked function
                // type needs its own attribute.
                if (type.IsDefined(typeof(SQLiteFunctionAttribute), false))
                {
                    // This runs once per process, before the first member or instance of
                    // SQLiteDatabase is used, so every connection this class opens already sees
                    // the functions.
                    SQLiteFunction.RegisterFunction(type);
                }
            }
        }

        #region INSERT commands and strategies (loader)

        #region TimelineItems insertion

        private SQLiteCommand InsertTimelineItemCommand
        {
            get
            {
                // The command is built on first use and then reused for every row, with only its
                // parameter values changing. This needs a Connection: without one the initializer
                // adds nothing, and the lookup below throws KeyNotFoundException. Building is
                // retried on the next access.
                if (!CommandLookup.ContainsKey("InsertTimelineItemCommand")) { InitializeInsertTimelineItemCommand(); }
                return CommandLookup["InsertTimelineItemCommand"];
            }
        }

        private void InitializeInsertTimelineItemCommand()
        {
            // Without a connection, neither a command nor a strategy is cached, so no placeholder
            // entry can block the real build once a connection exists.
            if (Connection == null) { return; }
            var cmd = Connection.CreateCommand();
            // ID is bound explicitly instead of being left to SQLite, so the timeline IDs always
            // follow CurrentTimelineItemID.
            cmd.CommandText = "INSERT INTO TimelineItems ( ID, EventTimestamp, EventType, ItemSummaryID ) VALUES ( @id, @eventtimestamp, @eventtype, @itemsummaryid );";
            cmd.Parameters.Add(new SQLiteParameter("@id"));
            cmd.Parameters.Add(new SQLiteParameter("@eventtimestamp"));
            cmd.Parameters.Add(new SQLiteParameter("@eventtype"));
            cmd.Parameters.Add(new SQLiteParameter("@itemsummaryid"));
            CommandLookup.Add("InsertTimelineItemCommand", cmd);
        }

        /// <summary>
        /// Inserts one timeline row that points at an item summary and returns its new ID. The event type is the
        /// "Audit/Field" name that the timeline's field settings list, e.g. "Process/StartTime".
        /// </summary>
        public long InsertTimelineItem(DateTime? eventTimestamp, string eventType, long summaryId)
        {
            // The counter moves before the insert runs. If ExecuteNonQuery throws, that ID is used
            // up and the next row gets the one after it.
            var id = ++CurrentTimelineItemID;
            InsertTimelineItemCommand.Parameters["@id"].Value = id;
            // Every caller in this file passes only a timestamp that has a value, so a timeline
            // row here always carries a time.
            InsertTimelineItemCommand.Parameters["@eventtimestamp"].Value = eventTimestamp;
            InsertTimelineItemCommand.Parameters["@eventtype"].Value = eventType;
            InsertTimelineItemCommand.Parameters["@itemsummaryid"].Value = summaryId;
            InsertTimelineItemCommand.ExecuteNonQuery();
            return id;
        }
        #endregion

        #region Alerts insertion

        private SQLiteCommand InsertAlertItemCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertAlertItemCommand")) { InitializeInsertAlertItemCommand(); }
                return CommandLookup["InsertAlertItemCommand"];
            }
        }

        private void InitializeInsertAlertItemCommand()
        {
            if (Connection == null) { return; }
            var cmd = Connection.CreateCommand();
            cmd.CommandText = @"INSERT INTO Alerts( ID, RawId, AgentId, ConditionId, ThreatId, Marker, MatchHash, EventAt, MatchedAt, ReportedAt, Type, Deleted) VALUES ( @id, @rawid, @agentid, @conditionid, @threatid, @marker, @matchhash, @eventat, @matchedat, @reportedat, @type, @deleted);";
            // The parameters are matched by name, so the order of this array does not have to
            // follow the VALUES list. Each name still has to appear there exactly once.
            foreach (var name in new[] { "@id", "@rawid", "@agentid", "@conditionid", "@threatid", "@marker", "@matchhash", "@eventat", "@matchedat", "@reportedat", "@type", "@deleted" })
            {
                cmd.Parameters.Add(new SQLiteParameter(name));
            }
            CommandLookup.Add("InsertAlertItemCommand", cmd);
        }

        /// <summary>
        /// Inserts an exploit detection alert with its item summary (the alert row's ID is the summary's item ID) and
        /// a timeline row at its earliest detection time. Returns the summary ID, which the grids join on.
        /// </summary>
        public long InsertAlertItem(Alert alert, ItemSummary summary)
        {
            // The alert's own ID is taken first because the item summary is keyed by it.
            var id = ++CurrentAlertItemID;
            // The summary goes in before the alert row because the alert row stores the summary ID
            // that this call returns.
            var summaryId = InsertItemSummary(id, summary);
            // This is the overload with the explicit alert ID. Its arguments are the alert ID
            // reserved above and the summary ID just created.
            InsertAlertItem(alert, id, 0, summaryId);
            // With no detection time, no timeline row is written, and the alert does not appear on
            // the timeline.
            if (alert.EarliestDetectionTime.HasValue)
            {
                InsertTimelineItem(alert.EarliestDetectionTime, "ExploitAlert/Generated", summaryId);
            }
            return summaryId;
        }
        #endregion

        #region SystemRestores insertion

        /// <summary>
        /// Inserts one system restore change log entry with its item summary and returns its ID. Rows equal on the merge columns of
        /// InitializeInsertSystemRestoreItemCommand are flagged as duplicates by the strategy.
        /// </summary>
        public long InsertSystemRestoreItem(ItemSummary summary,
            string aclchangesid = null,
            string aclchangeusername = null,
            string backupfilename = null,
            string changeevent = null,
            string changelogentryflags = null,
            long? changelogentrysequencenumber = null,
            string changelogentrysequencenumberasdisplayed = null,
            string changelogentrytype = null,
            string changelogfilename = null,
            DateTime? created = null,
            long? debuginfopid = null,
            string debuginfoprocessname = null,
            long? debuginfothreadid = null,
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
            string restorepointtype = null)
        {
            // The counter is only a proposal. The strategy gets it and returns the ID that the
            // counter is set to afterwards, so the value returned to the caller comes from the
            // strategy.
            CurrentSystemRestoreID++;
            // An out argument is always assigned by the callee, so this 0 is never what the
            // timeline rows receive.
            long summaryid = 0;

            // @id and @itemsummaryid are not set in this method. The command goes to
            // InsertWithBloomFilter together with the proposed ID and InsertItemSummary.
            InsertSystemRestoreItemCommand.Parameters["@aclchangesid"].Value = aclchangesid;
            InsertSystemRestoreItemCommand.Parameters["@aclchangeusername"].Value = aclchangeusername;
            InsertSystemRestoreItemCommand.Parameters["@backupfilename"].Value = backupfilename;
            InsertSystemRestoreItemCommand.Parameters["@changeevent"].Value = changeevent;
            InsertSystemRestoreItemCommand.Parameters["@changelogentryflags"].Value = changelogentryflags;
            InsertSystemRestoreItemCommand.Parameters["@changelogentrysequencenumber"].Value = changelogentrysequencenumber;
            InsertSystemRestoreItemCommand.Parameters["@changelogentrysequencenumberasdisplayed"].Value = changelogentrysequencenumberasdisplayed;
            InsertSystemRestoreItemCommand.Parameters["@changelogentrytype"].Value = changelogentrytype;
            InsertSystemRestoreItemCommand.Parameters["@changelogfilename"].Value = changelogfilename;
            InsertSystemRestoreItemCommand.Parameters["@created"].Value = created;
            InsertSystemRestoreItemCommand.Parameters["@debuginfopid"].Value = debuginfopid;
            InsertSystemRestoreItemCommand.Parameters["@debuginfoprocessname"].Value = debuginfoprocessname;
            InsertSystemRestoreItemCommand.Parameters["@debuginfothreadid"].Value = debuginfothreadid;
            InsertSystemRestoreItemCommand.Parameters["@debuginfotimestamp"].Value = debuginfotimestamp;
            InsertSystemRestoreItemCommand.Parameters["@fileattributes"].Value = fileattributes;
            InsertSystemRestoreItemCommand.Parameters["@newfilename"].Value = newfilename;
            InsertSystemRestoreItemCommand.Parameters["@originalfilename"].Value = originalfilename;
            InsertSystemRestoreItemCommand.Parameters["@originalshortfilename"].Value = originalshortfilename;
            InsertSystemRestoreItemCommand.Parameters["@originalvolumepath"].Value = originalvolumepath;
            InsertSystemRestoreItemCommand.Parameters["@processname"].Value = processname;
            InsertSystemRestoreItemCommand.Parameters["@restorepointdescription"].Value = restorepointdescription;
            InsertSystemRestoreItemCommand.Parameters["@restorepointfullpath"].Value = restorepointfullpath;
            InsertSystemRestoreItemCommand.Parameters["@restorepointname"].Value = restorepointname;
            InsertSystemRestoreItemCommand.Parameters["@restorepointtype"].Value = restorepointtype;

            // Indexing StrategyLookup works only after the command property has run its
            // initializer, and the parameter assignments above do that. Moving this lookup ahead
            // of them throws KeyNotFoundException on the first call.
            CurrentSystemRestoreID = StrategyLookup["InsertSystemRestoreItemStrat"].InsertWithBloomFilter(CurrentSystemRestoreID, InsertSystemRestoreItemCommand, InsertItemSummary, summary, out summaryid, this);

            // Timeline rows come after the strategy call because they need the summary ID it puts
            // out. Each date that has a value adds one row, in the order written here.
            if (created.HasValue) InsertTimelineItem(created, "SystemRestore/Created", summaryid);
            if (debuginfotimestamp.HasValue) InsertTimelineItem(debuginfotimestamp, "SystemRestore/DebugInfoTimeStamp", summaryid);

            return CurrentSystemRestoreID;
        }
        #endregion

        #region SystemRestoreHives insertion

        private SQLiteCommand InsertSystemRestoreHiveCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertSystemRestoreHiveCommand")) { InitializeInsertSystemRestoreHiveCommand(); }
                return CommandLookup["InsertSystemRestoreHiveCommand"];
            }
        }

        private void InitializeInsertSystemRestoreHiveCommand()
        {
            if (Connection == null) { return; }
            var cmd = Connection.CreateCommand();

            var strat = new sqlMergeStrat();
            strat.TargetTable = "SystemRestoreHives";
            // The list is empty, so no equality merge rule is given to the strategy for this
            // table.
            strat.MergeComparisons = new List<EqualityMergeRule>();

            var textOfFields = "ID, Hive, SystemRestoreID";
            // The Insert method sets parameters named after these fields in lowercase with an "@",
            // e.g. "Hive" as "@hive". A field renamed here needs the same rename there.
            cmd.CommandText = strat.MakeInsertCommandText(textOfFields);

            strat.addParams(cmd);
            strat.Init();
            CommandLookup.Add("InsertSystemRestoreHiveCommand", cmd);
            // The key must stay the same as the string the Insert methods use to fetch the
            // strategy, because a mismatch only shows up at run time.
            StrategyLookup.Add("InsertSystemRestoreHiveStrat", strat);
        }

        /// <summary>
        /// Inserts one registry hive name of a system restore entry and returns its new ID.
        /// </summary>
        public long InsertSystemRestoreHive(string hive = null,
            long? systemrestoreid = null)
        {
            // This row takes its ID from its own counter, which moves even if the insert below
            // fails. It is given to the caller, which links further rows to it.
            var id = ++CurrentSystemRestoreHiveID;

            InsertSystemRestoreHiveCommand.Parameters["@id"].Value = id;
            InsertSystemRestoreHiveCommand.Parameters["@hive"].Value = hive;
            InsertSystemRestoreHiveCommand.Parameters["@systemrestoreid"].Value = systemrestoreid;
            // This insert runs as a plain ExecuteNonQuery, without InsertWithBloomFilter or an
            // item summary. The row is tied to its parent only through systemrestoreid.
            InsertSystemRestoreHiveCommand.ExecuteNonQuery();

            return id;
        }
        #endregion

        #region Prefetch insertion

        private SQLiteCommand InsertPrefetchCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertPrefetchCommand")) { InitializeInsertPrefetchCommand(); }
                return CommandLookup["InsertPrefetchCommand"];
            }
        }

        private void InitializeInsertPrefetchCommand()
        {
            if (Connection == null) { return; }
            var cmd = Connection.CreateCommand();

            var strat = new sqlMergeStrat();
            strat.TargetTable = "Prefetch";
            // No merge rules are set for Prefetch.
            strat.MergeComparisons = new List<EqualityMergeRule>();

            // ItemSummaryID is in the column list but is not set by InsertPrefetch. Its value
            // comes from the strategy call, which is handed InsertItemSummary.
            var textOfFields = "ID, ApplicationFileName, ApplicationFullPath, FullPath, LastRun, Created, PrefetchHash, ReportedSize, ReportedSizeAsDisplayed, Size, SizeAsDisplayed, TimesExecuted, TimesExecutedAsDisplayed, ItemSummaryID";
            cmd.CommandText = strat.MakeInsertCommandText(textOfFields);

            strat.addParams(cmd);
            strat.Init();
            CommandLookup.Add("InsertPrefetchCommand", cmd);
            StrategyLookup.Add("InsertPrefetchStrat", strat);
        }

        /// <summary>
        /// Inserts one prefetch entry with its item summary and returns its ID; its accessed files and volumes are child rows.
        /// </summary>
        public long InsertPrefetch(ItemSummary summary,
            string applicationfilename = null,
            string applicationfullpath = null,
            string fullpath = null,
            DateTime? lastrun = null,
            DateTime? created = null,
            string prefetchhash = null,
            long? reportedsize = null,
            string reportedsizeasdisplayed = null,
            long? size = null,
            string sizeasdisplayed = null,
            long? timesexecuted = null,
            string timesexecutedasdisplayed = null)
        {
            // This proposed ID is replaced by the strategy's result below. Use the returned value,
            // not this increment, as the prefetchid of accessed files and volumes.
            CurrentPrefetchID++;
            // This is assigned by the out argument before the timeline rows read it.
            long summaryid = 0;

            InsertPrefetchCommand.Parameters["@applicationfilename"].Value = applicationfilename;
            InsertPrefetchCommand.Parameters["@applicationfullpath"].Value = applicationfullpath;
            InsertPrefetchCommand.Parameters["@fullpath"].Value = fullpath;
            InsertPrefetchCommand.Parameters["@lastrun"].Value = lastrun;
            InsertPrefetchCommand.Parameters["@created"].Value = created;
            InsertPrefetchCommand.Parameters["@prefetchhash"].Value = prefetchhash;
            InsertPrefetchCommand.Parameters["@reportedsize"].Value = reportedsize;
            InsertPrefetchCommand.Parameters["@reportedsizeasdisplayed"].Value = reportedsizeasdisplayed;
            InsertPrefetchCommand.Parameters["@size"].Value = size;
            InsertPrefetchCommand.Parameters["@sizeasdisplayed"].Value = sizeasdisplayed;
            InsertPrefetchCommand.Parameters["@timesexecuted"].Value = timesexecuted;
            InsertPrefetchCommand.Parameters["@timesexecutedasdisplayed"].Value = timesexecutedasdisplayed;

            // Every parameter above must be set before this call. Values from the previous row
            // stay on the reused command, so a parameter left out here would carry the last row's
            // value forward.
            CurrentPrefetchID = StrategyLookup["InsertPrefetchStrat"].InsertWithBloomFilter(CurrentPrefetchID, InsertPrefetchCommand, InsertItemSummary, summary, out summaryid, this);

            // LastRun and Created each give their own timeline row that points at the same
            // summary. The event names must match the timeline's "Audit/Field" names.
            if (lastrun.HasValue) InsertTimelineItem(lastrun, "Prefetch/LastRun", summaryid);
            if (created.HasValue) InsertTimelineItem(created, "Prefetch/Created", summaryid);

            return CurrentPrefetchID;
        }
        #endregion

        #region PrefetchAccessedFiles insertion

        private SQLiteCommand InsertPrefetchAccessedFileCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertPrefetchAccessedFileCommand")) { InitializeInsertPrefetchAccessedFileCommand(); }
                return CommandLookup["InsertPrefetchAccessedFileCommand"];
            }
        }

        private void InitializeInsertPrefetchAccessedFileCommand()
        {
            if (Connection == null) { return; }
            var cmd = Connection.CreateCommand();

            var strat = new sqlMergeStrat();
            strat.TargetTable = "PrefetchAccessedFiles";
            strat.MergeComparisons = new List<EqualityMergeRule>();

            var textOfFields = "ID, AccessedFile, PrefetchID";
            cmd.CommandText = strat.MakeInsertCommandText(textOfFields);

            strat.addParams(cmd);
            strat.Init();
            CommandLookup.Add("InsertPrefetchAccessedFileCommand", cmd);
            StrategyLookup.Add("InsertPrefetchAccessedFileStrat", strat);
        }

        /// <summary>
        /// Inserts one file that a prefetch entry lists as accessed and returns its new ID.
        /// </summary>
        public long InsertPrefetchAccessedFile(string accessedfile = null,
            long? prefetchid = null)
        {
            // The ID is pre-incremented and bound as @id, so the caller's prefetchid is the only
            // link back to the prefetch row.
            var id = ++CurrentPrefetchAccessedFileID;

            InsertPrefetchAccessedFileCommand.Parameters["@id"].Value = id;
            InsertPrefetchAccessedFileCommand.Parameters["@accessedfile"].Value = accessedfile;
            InsertPrefetchAccessedFileCommand.Parameters["@prefetchid"].Value = prefetchid;
            InsertPrefetchAccessedFileCommand.ExecuteNonQuery();

            return id;
        }
        #endregion

        #region Disks insertion

        private SQLiteCommand InsertDiskCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertDiskCommand")) { InitializeInsertDiskCommand(); }
                return CommandLookup["InsertDiskCommand"];
            }
        }

        private void InitializeInsertDiskCommand()
        {
            if (Connection == null) { return; }
            var cmd = Connection.CreateCommand();

            var strat = new sqlMergeStrat();
            strat.TargetTable = "Disks";
            strat.MergeComparisons = new List<EqualityMergeRule>();

            var textOfFields = "ID, DiskName, DiskSize, DiskSizeAsDisplayed, ItemSummaryID";
            cmd.CommandText = strat.MakeInsertCommandText(textOfFields);

            strat.addParams(cmd);
            strat.Init();
            CommandLookup.Add("InsertDiskCommand", cmd);
            StrategyLookup.Add("InsertDiskStrat", strat);
        }

        /// <summary>
        /// Inserts one disk with its item summary and returns its ID, which its partitions reference.
        /// </summary>
        public long InsertDisk(ItemSummary summary,
            string diskname = null,
            long? disksize = null,
            string disksizeasdisplayed = null)
        {
            // Disks write no timeline rows, so summaryid is only filled and not used afterwards.
            CurrentDisksID++;
            long summaryid = 0;

            InsertDiskCommand.Parameters["@diskname"].Value = diskname;
            InsertDiskCommand.Parameters["@disksize"].Value = disksize;
            InsertDiskCommand.Parameters["@disksizeasdisplayed"].Value = disksizeasdisplayed;

            // The returned ID is the one to pass as diskid to InsertPartitionInformation.
            CurrentDisksID = StrategyLookup["InsertDiskStrat"].InsertWithBloomFilter(CurrentDisksID, InsertDiskCommand, InsertItemSummary, summary, out summaryid, this);

            return CurrentDisksID;
        }
        #endregion

        #region PartitionInformations insertion

        private SQLiteCommand InsertPartitionInformationCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertPartitionInformationCommand")) { InitializeInsertPartitionInformationCommand(); }
                return CommandLookup["InsertPartitionInformationCommand"];
            }
        }

        private void InitializeInsertPartitionInformationCommand()
        {
            if (Connection == null) { return; }
            var cmd = Connection.CreateCommand();

            var strat = new sqlMergeStrat();
            strat.TargetTable = "PartitionInformations";
            strat.MergeComparisons = new List<EqualityMergeRule>();

            var textOfFields = "ID, PartitionLength, PartitionLengthAsDisplayed, PartitionNumber, PartitionOffset, PartitionOffsetAsDisplayed, PartitionType, DiskID";
            cmd.CommandText = strat.MakeInsertCommandText(textOfFields);

            strat.addParams(cmd);
            strat.Init();
            CommandLookup.Add("InsertPartitionInformationCommand", cmd);
            StrategyLookup.Add("InsertPartitionInformationStrat", strat);
        }

        /// <summary>
        /// Inserts one partition of a disk and returns its new ID.
        /// </summary>
        public long InsertPartitionInformation(long? partitionlength = null,
            string partitionlengthasdisplayed = null,
            long? partitionnumber = null,
            ulong? partitionoffset = null,
            string partitionoffsetasdisplayed = null,
            string partitiontype = null,
            long? diskid = null)
        {
            // Partitions have no item summary and no timeline rows. diskid is the only link to
            // their disk.
            var id = ++CurrentPartitionInformationID;

            InsertPartitionInformationCommand.Parameters["@id"].Value = id;
            InsertPartitionInformationCommand.Parameters["@partitionlength"].Value = partitionlength;
            InsertPartitionInformationCommand.Parameters["@partitionlengthasdisplayed"].Value = partitionlengthasdisplayed;
            InsertPartitionInformationCommand.Parameters["@partitionnumber"].Value = partitionnumber;
            InsertPartitionInformationCommand.Parameters["@partitionoffset"].Value = partitionoffset;
            InsertPartitionInformationCommand.Parameters["@partitionoffsetasdisplayed"].Value = partitionoffsetasdisplayed;
            InsertPartitionInformationCommand.Parameters["@partitiontype"].Value = partitiontype;
            InsertPartitionInformationCommand.Parameters["@diskid"].Value = diskid;
            InsertPartitionInformationCommand.ExecuteNonQuery();

            return id;
        }
        #endregion

        #region Volumes insertion

        private SQLiteCommand InsertVolumeItemCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertVolumeItemCommand")) { InitializeInsertVolumeItemCommand(); }
                return CommandLookup["InsertVolumeItemCommand"];
            }
        }

        private void InitializeInsertVolumeItemCommand()
        {
            if (Connection == null) { return; }
            var cmd = Connection.CreateCommand();

            var strat = new sqlMergeStrat();
            strat.TargetTable = "Volumes";
            strat.MergeComparisons = new List<EqualityMergeRule>();

            var textOfFields = "ID, ActualAvailableAllocationUnits, ActualAvailableAllocationUnitsAsDisplayed, TotalAllocationUnits, TotalAllocationUnitsAsDisplayed, VolumeSerialNumber, BytesPerSector, BytesPerSectorAsDisplayed, SectorsPerAllocationUnit, SectorsPerAllocationUnitAsDisplayed, CreationTime, IsMounted, Device, Drive, FileSystemFlags, FileSystemName, Name, VolumeName, VolumeType, PrefetchID, ItemSummaryID";
            cmd.CommandText = strat.MakeInsertCommandText(textOfFields);

            strat.addParams(cmd);
            strat.Init();
            CommandLookup.Add("InsertVolumeItemCommand", cmd);
            StrategyLookup.Add("InsertVolumeItemStrat", strat);
        }

        /// <summary>
        /// Inserts one volume with its item summary and returns its ID. prefetchid is set for a volume listed in a prefetch entry
        /// and null for one from a volume audit.
        /// </summary>
        public long InsertVolumeItem(ItemSummary summary,
            long? actualavailableallocationunits = null,
            string actualavailableallocationunitsasdisplayed = null,
            long? totalallocationunits = null,
            string totalallocationunitsasdisplayed = null,
            string volumeserialnumber = null,
            long? bytespersector = null,
            string bytespersectorasdisplayed = null,
            long? sectorsperallocationunit = null,
            string sectorsperallocationunitasdisplayed = null,
            DateTime? creationtime = null,
            bool? ismounted = null,
            string device = null,
            string drive = null,
            string filesystemflags = null,
            string filesystemname = null,
            string name = null,
            string volumename = null,
            string volumetype = null,
            long? prefetchid = null)
        {
            // For a volume from a prefetch entry, the prefetchid passed in should be the ID
            // returned by InsertPrefetch.
            CurrentVolumeID++;
            long summaryid = 0;

            InsertVolumeItemCommand.Parameters["@actualavailableallocationunits"].Value = actualavailableallocationunits;
            InsertVolumeItemCommand.Parameters["@actualavailableallocationunitsasdisplayed"].Value = actualavailableallocationunitsasdisplayed;
            InsertVolumeItemCommand.Parameters["@totalallocationunits"].Value = totalallocationunits;
            InsertVolumeItemCommand.Parameters["@totalallocationunitsasdisplayed"].Value = totalallocationunitsasdisplayed;
            InsertVolumeItemCommand.Parameters["@volumeserialnumber"].Value = volumeserialnumber;
            InsertVolumeItemCommand.Parameters["@bytespersector"].Value = bytespersector;
            InsertVolumeItemCommand.Parameters["@bytespersectorasdisplayed"].Value = bytespersectorasdisplayed;
            InsertVolumeItemCommand.Parameters["@sectorsperallocationunit"].Value = sectorsperallocationunit;
            InsertVolumeItemCommand.Parameters["@sectorsperallocationunitasdisplayed"].Value = sectorsperallocationunitasdisplayed;
            InsertVolumeItemCommand.Parameters["@creationtime"].Value = creationtime;
            InsertVolumeItemCommand.Parameters["@ismounted"].Value = ismounted;
            InsertVolumeItemCommand.Parameters["@device"].Value = device;
            InsertVolumeItemCommand.Parameters["@drive"].Value = drive;
            InsertVolumeItemCommand.Parameters["@filesystemflags"].Value = filesystemflags;
            InsertVolumeItemCommand.Parameters["@filesystemname"].Value = filesystemname;
            InsertVolumeItemCommand.Parameters["@name"].Value = name;
            InsertVolumeItemCommand.Parameters["@volumename"].Value = volumename;
            InsertVolumeItemCommand.Parameters["@volumetype"].Value = volumetype;
            InsertVolumeItemCommand.Parameters["@prefetchid"].Value = prefetchid;

            // As in the other strategy inserts, the counter becomes whatever the strategy returns.
            CurrentVolumeID = StrategyLookup["InsertVolumeItemStrat"].InsertWithBloomFilter(CurrentVolumeID, InsertVolumeItemCommand, InsertItemSummary, summary, out summaryid, this);

            // Only CreationTime goes on the timeline. A volume without it gets no timeline row.
            if (creationtime.HasValue) InsertTimelineItem(creationtime, "Volume/CreationTime", summaryid);

            return CurrentVolumeID;
        }
        #endregion

        #region Hives insertion

        private SQLiteCommand InsertHiveItemCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertHiveItemCommand")) { InitializeInsertHiveItemCommand(); }
                return CommandLookup["InsertHiveItemCommand"];
            }
        }

        private void InitializeInsertHiveItemCommand()
        {
            if (Connection == null) { return; }
            var cmd = Connection.CreateCommand();

            var strat = new sqlMergeStrat();
            strat.TargetTable = "Hives";
            strat.MergeComparisons = new List<EqualityMergeRule>();

            var textOfFields = "ID, HiveName, HiveKey, ItemSummaryID";
            cmd.CommandText = strat.MakeInsertCommandText(textOfFields);

            strat.addParams(cmd);
            strat.Init();
            CommandLookup.Add("InsertHiveItemCommand", cmd);
            StrategyLookup.Add("InsertHiveItemStrat", strat);
        }

        /// <summary>
        /// Inserts one registry hive with its item summary and returns its ID.
        /// </summary>
        public long InsertHiveItem(ItemSummary summary,
            string hivename = null,
            string hivekey = null)
        {
            // Hives write no timeline rows. The summary ID is kept only by the strategy.
            CurrentHiveID++;
            long summaryid = 0;

            InsertHiveItemCommand.Parameters["@hivename"].Value = hivename;
            InsertHiveItemCommand.Parameters["@hivekey"].Value = hivekey;

            // The command's @hivename and @hivekey are set just above, so a reused command never
            // carries the previous hive's values into this call.
            CurrentHiveID = StrategyLookup["InsertHiveItemStrat"].InsertWithBloomFilter(CurrentHiveID, InsertHiveItemCommand, InsertItemSummary, summary, out summaryid, this);

            return CurrentHiveID;
        }
        #endregion

        #region URLHistory insertion

        private SQLiteCommand InsertURLHistoryItemCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertURLHistoryItemCommand")) { InitializeInsertURLHistoryItemCommand(); }
                return CommandLookup["InsertURLHistoryItemCommand"];
            }
        }

        private void InitializeInsertURLHistoryItemCommand()
        {
            if (Connection == null) { return; }
            var cmd = Connection.CreateCommand();

            var strat = new sqlMergeStrat();
            strat.TargetTable = "URLHistory";
            strat.MergeComparisons = new List<EqualityMergeRule>();

            var textOfFields = "ID, BrowserName, BrowserVersion, FirstBookmarkDate, FirstVisitDate, Hidden, Hostname, IndexedContent, LastVisitDate, LastVisitDateLocal, PageTitle, Profile, Thumbnail, Typed, URL, Username, VisitCount, VisitCountAsDisplayed, VisitFrom, VisitType, ItemSummaryID";
            cmd.CommandText = strat.MakeInsertCommandText(textOfFields);

            strat.addParams(cmd);
            strat.Init();
            CommandLookup.Add("InsertURLHistoryItemCommand", cmd);
            StrategyLookup.Add("InsertURLHistoryItemStrat", strat);
        }

        /// <summary>
        /// Inserts one browser URL history entry with its item summary and returns its ID.
        /// </summary>
        public long InsertURLHistoryItem(ItemSummary summary,
            string browsername = null,
            string browserversion = null,
            DateTime? firstbookmarkdate = null,
            DateTime? firstvisitdate = null,
            bool? hidden = null,
            string hostname = null,
            string indexedcontent = null,
            DateTime? lastvisitdate = null,
            DateTime? lastvisitdatelocal = null,
            string pagetitle = null,
            string profile = null,
            string thumbnail = null,
            bool? typed = null,
            string url = null,
            string username = null,
            long? visitcount = null,
            string visitcountasdisplayed = null,
            string visitfrom = null,
            string visittype = null)
        {
            // The counter is proposed here and replaced by the strategy's return value below.
            CurrentURLHistoryID++;
            long summaryid = 0;

            InsertURLHistoryItemCommand.Parameters["@browsername"].Value = browsername;
            InsertURLHistoryItemCommand.Parameters["@browserversion"].Value = browserversion;
            InsertURLHistoryItemCommand.Parameters["@firstbookmarkdate"].Value = firstbookmarkdate;
            InsertURLHistoryItemCommand.Parameters["@firstvisitdate"].Value = firstvisitdate;
            InsertURLHistoryItemCommand.Parameters["@hidden"].Value = hidden;
            InsertURLHistoryItemCommand.Parameters["@hostname"].Value = hostname;
            InsertURLHistoryItemCommand.Parameters["@indexedcontent"].Value = indexedcontent;
            InsertURLHistoryItemCommand.Parameters["@lastvisitdate"].Value = lastvisitdate;
            InsertURLHistoryItemCommand.Parameters["@lastvisitdatelocal"].Value = lastvisitdatelocal;
            InsertURLHistoryItemCommand.Parameters["@pagetitle"].Value = pagetitle;
            InsertURLHistoryItemCommand.Parameters["@profile"].Value = profile;
            InsertURLHistoryItemCommand.Parameters["@thumbnail"].Value = thumbnail;
            InsertURLHistoryItemCommand.Parameters["@typed"].Value = typed;
            InsertURLHistoryItemCommand.Parameters["@url"].Value = url;
            InsertURLHistoryItemCommand.Parameters["@username"].Value = username;
            InsertURLHistoryItemCommand.Parameters["@visitcount"].Value = visitcount;
            InsertURLHistoryItemCommand.Parameters["@visitcountasdisplayed"].Value = visitcountasdisplayed;
            InsertURLHistoryItemCommand.Parameters["@visitfrom"].Value = visitfrom;
            InsertURLHistoryItemCommand.Parameters["@visittype"].Value = visittype;

            // The four timeline rows below all use the summary ID that this call puts out.
            CurrentURLHistoryID = StrategyLookup["InsertURLHistoryItemStrat"].InsertWithBloomFilter(CurrentURLHistoryID, InsertURLHistoryItemCommand, InsertItemSummary, summary, out summaryid, this);

            // Each date with a value adds one timeline row, so an entry can give zero to four
            // rows. LastVisitDate and LastVisitDateLocal are separate event types even when they
            // describe the same visit.
            if (firstbookmarkdate.HasValue) InsertTimelineItem(firstbookmarkdate, "URLHistory/FirstBookmarkDate", summaryid);
            if (firstvisitdate.HasValue) InsertTimelineItem(firstvisitdate, "URLHistory/FirstVisitDate", summaryid);
            if (lastvisitdate.HasValue) InsertTimelineItem(lastvisitdate, "URLHistory/LastVisitDate", summaryid);
            if (lastvisitdatelocal.HasValue) InsertTimelineItem(lastvisitdatelocal, "URLHistory/LastVisitDateLocal", summaryid);

            return CurrentURLHistoryID;
        }
        #endregion

        #region CookieHistory insertion

        private SQLiteCommand InsertCookieHistoryItemCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertCookieHistoryItemCommand")) { InitializeInsertCookieHistoryItemCommand(); }
                return CommandLookup["InsertCookieHistoryItemCommand"];
            }
        }

        private void InitializeInsertCookieHistoryItemCommand()
        {
            if (Connection == null) { return; }
            var cmd = Connection.CreateCommand();

            var strat = new sqlMergeStrat();
            strat.TargetTable = "CookieHistory";
            strat.MergeComparisons = new List<EqualityMergeRule>();

            var textOfFields = "ID, BrowserName, BrowserVersion, CookieFlags, CookieName, CookiePath, CookieValue, CreationDate, ExpirationDate, FileName, FilePath, Hostname, IsHTTPOnly, IsSecure, LastAccessedDate, LastModifiedDate, Profile, Username, ItemSummaryID";
            cmd.CommandText = strat.MakeInsertCommandText(textOfFields);

            strat.addParams(cmd);
            strat.Init();
            CommandLookup.Add("InsertCookieHistoryItemCommand", cmd);
            StrategyLookup.Add("InsertCookieHistoryItemStrat", strat);
        }

        /// <summary>
        /// Inserts one browser cookie with its item summary and returns its ID.
        /// </summary>
        public long InsertCookieHistoryItem(ItemSummary summary,
            string browsername = null,
            string browserversion = null,
            string cookieflags = null,
            string cookiename = null,
            string cookiepath = null,
            string cookievalue = null,
            DateTime? creationdate = null,
            DateTime? expirationdate = null,
            string filename = null,
            string filepath = null,
            string hostname = null,
            bool? ishttponly = null,
            bool? issecure = null,
            DateTime? lastaccesseddate = null,
            DateTime? lastmodifieddate = null,
            string profile = null,
            string username = null)
        {
            // The counter is proposed here and replaced by the strategy's return value below.
            CurrentCookieHistoryID++;
            long summaryid = 0;

            InsertCookieHistoryItemCommand.Parameters["@browsername"].Value = browsername;
            InsertCookieHistoryItemCommand.Parameters["@browserversion"].Value = browserversion;
            InsertCookieHistoryItemCommand.Parameters["@cookieflags"].Value = cookieflags;
            InsertCookieHistoryItemCommand.Parameters["@cookiename"].Value = cookiename;
            InsertCookieHistoryItemCommand.Parameters["@cookiepath"].Value = cookiepath;
            InsertCookieHistoryItemCommand.Parameters["@cookievalue"].Value = cookievalue;
            InsertCookieHistoryItemCommand.Parameters["@creationdate"].Value = creationdate;
            InsertCookieHistoryItemCommand.Parameters["@expirationdate"].Value = expirationdate;
            InsertCookieHistoryItemCommand.Parameters["@filename"].Value = filename;
            InsertCookieHistoryItemCommand.Parameters["@filepath"].Value = filepath;
            InsertCookieHistoryItemCommand.Parameters["@hostname"].Value = hostname;
            InsertCookieHistoryItemCommand.Parameters["@ishttponly"].Value = ishttponly;
            InsertCookieHistoryItemCommand.Parameters["@issecure"].Value = issecure;
            InsertCookieHistoryItemCommand.Parameters["@lastaccesseddate"].Value = lastaccesseddate;
            InsertCookieHistoryItemCommand.Parameters["@lastmodifieddate"].Value = lastmodifieddate;
            InsertCookieHistoryItemCommand.Parameters["@profile"].Value = profile;
            InsertCookieHistoryItemCommand.Parameters["@username"].Value = username;

            // The summaryid from this call is what the timeline rows below point at.
            CurrentCookieHistoryID = StrategyLookup["InsertCookieHistoryItemStrat"].InsertWithBloomFilter(CurrentCookieHistoryID, InsertCookieHistoryItemCommand, InsertItemSummary, summary, out summaryid, this);

            // Up to four timeline rows are written in this order, one for each date that has a
            // value. ExpirationDate is put on the timeline like the others.
            if (lastaccesseddate.HasValue) InsertTimelineItem(lastaccesseddate, "CookieHistory/LastAccessedDate", summaryid);
            if (creationdate.HasValue) InsertTimelineItem(creationdate, "CookieHistory/CreationDate", summaryid);
            if (expirationdate.HasValue) InsertTimelineItem(expirationdate, "CookieHistory/ExpirationDate", summaryid);
            if (lastmodifieddate.HasValue) InsertTimelineItem(lastmodifieddate, "CookieHistory/LastModifiedDate", summaryid);

            return CurrentCookieHistoryID;
        }
        #endregion

        #region FormHistory insertion

        private SQLiteCommand InsertFormHistoryItemCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertFormHistoryItemCommand")) { InitializeInsertFormHistoryItemCommand(); }
                return CommandLookup["InsertFormHistoryItemCommand"];
            }
        }

        private void InitializeInsertFormHistoryItemCommand()
        {
            if (Connection == null) { return; }
            var cmd = Connection.CreateCommand();

            var strat = new sqlMergeStrat();
            strat.TargetTable = "FormHistory";
            strat.MergeComparisons = new List<EqualityMergeRule>();

            var textOfFields = "ID, BrowserName, BrowserVersion, CreationDate, EncryptedPassword, EncryptionType, FirstUsedDate, FormFieldName, FormFieldValue, FormSubmitURL, FormType, EncryptionGUID, Hostname, HTTPRealm, LastUsedDate, PasswordFieldName, Profile, TimesUsed, TimesUsedAsDisplayed, Username, UsernameFieldName, UsernameFieldValue, ItemSummaryID";
            cmd.CommandText = strat.MakeInsertCommandText(textOfFields);

            strat.addParams(cmd);
            strat.Init();
            CommandLookup.Add("InsertFormHistoryItemCommand", cmd);
            StrategyLookup.Add("InsertFormHistoryItemStrat", strat);
        }

        /// <summary>
        /// Inserts one browser form history entry with its item summary and returns its ID.
        /// </summary>
        public long InsertFormHistoryItem(ItemSummary summary,
            string browsername = null,
            string browserversion = null,
            DateTime? creationdate = null,
            string encryptedpassword = null,
            string encryptiontype = null,
            DateTime? firstuseddate = null,
            string formfieldname = null,
            string formfieldvalue = null,
            string formsubmiturl = null,
            string formtype = null,
            string encryptionguid = null,
            string hostname = null,
            string httprealm = null,
            DateTime? lastuseddate = null,
            string passwordfieldname = null,
            string profile = null,
            long? timesused = null,
            string timesusedasdisplayed = null,
            string username = null,
            string usernamefieldname = null,
            string usernamefieldvalue = null)
        {
            // The counter is proposed here and replaced by the strategy's return value below.
            CurrentFormHistoryID++;
            long summaryid = 0;

            InsertFormHistoryItemCommand.Parameters["@browsername"].Value = browsername;
            InsertFormHistoryItemCommand.Parameters["@browserversion"].Value = browserversion;
            InsertFormHistoryItemCommand.Parameters["@creationdate"].Value = creationdate;
            InsertFormHistoryItemCommand.Parameters["@encryptedpassword"].Value = encryptedpassword;
            InsertFormHistoryItemCommand.Parameters["@encryptiontype"].Value = encryptiontype;
            InsertFormHistoryItemCommand.Parameters["@firstuseddate"].Value = firstuseddate;
            InsertFormHistoryItemCommand.Parameters["@formfieldname"].Value = formfieldname;
            InsertFormHistoryItemCommand.Parameters["@formfieldvalue"].Value = formfieldvalue;
            InsertFormHistoryItemCommand.Parameters["@formsubmiturl"].Value = formsubmiturl;
            InsertFormHistoryItemCommand.Parameters["@formtype"].Value = formtype;
            InsertFormHistoryItemCommand.Parameters["@encryptionguid"].Value = encryptionguid;
            InsertFormHistoryItemCommand.Parameters["@hostname"].Value = hostname;
            InsertFormHistoryItemCommand.Parameters["@httprealm"].Value = httprealm;
            InsertFormHistoryItemCommand.Parameters["@lastuseddate"].Value = lastuseddate;
            InsertFormHistoryItemCommand.Parameters["@passwordfieldname"].Value = passwordfieldname;
            InsertFormHistoryItemCommand.Parameters["@profile"].Value = profile;
            InsertFormHistoryItemCommand.Parameters["@timesused"].Value = timesused;
            InsertFormHistoryItemCommand.Parameters["@timesusedasdisplayed"].Value = timesusedasdisplayed;
            InsertFormHistoryItemCommand.Parameters["@username"].Value = username;
            InsertFormHistoryItemCommand.Parameters["@usernamefieldname"].Value = usernamefieldname;
            InsertFormHistoryItemCommand.Parameters["@usernamefieldvalue"].Value = usernamefieldvalue;

            // All 21 values are set above, so no parameter keeps the previous entry's value.
            CurrentFormHistoryID = StrategyLookup["InsertFormHistoryItemStrat"].InsertWithBloomFilter(CurrentFormHistoryID, InsertFormHistoryItemCommand, InsertItemSummary, summary, out summaryid, this);

            // Up to three timeline rows are added, for creation, first use and last use in that
            // order, each with the same summary ID.
            if (creationdate.HasValue) InsertTimelineItem(creationdate, "FormHistory/CreationDate", summaryid);
            if (firstuseddate.HasValue) InsertTimelineItem(firstuseddate, "FormHistory/FirstUsedDate", summaryid);
            if (lastuseddate.HasValue) InsertTimelineItem(lastuseddate, "FormHistory/LastUsedDate", summaryid);

            return CurrentFormHistoryID;
        }
        #endregion

        #region FileDownloadHistory insertion

        private SQLiteCommand InsertFileDownloadHistoryItemCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertFileDownloadHistoryItemCommand")) { InitializeInsertFileDownloadHistoryItemCommand(); }
                return CommandLookup["InsertFileDownloadHistoryItemCommand"];
            }
        }

        private void InitializeInsertFileDownloadHistoryItemCommand()
        {
            if (Connection == null) { return; }
            var cmd = Connection.CreateCommand();

            var strat = new sqlMergeStrat();
            strat.TargetTable = "FileDownloadHistory";
            strat.MergeComparisons = new List<EqualityMergeRule>();

            var textOfFields = "ID, AutoResume, BrowserName, BrowserVersion, BytesDownloaded, BytesDownloadedAsDisplayed, CacheFlags, CacheHitCount, CacheHitCountAsDisplayed, DownloadType, EndDate, FileName, FullHTTPHeader, LastAccessedDate, LastCacheSynchDate, LastCheckedDate, LastModifiedDate, MaxBytes, MaxBytesAsDisplayed, MIMEType, Profile, Referrer, SourceURL, StartDate, DownloadState, TargetDirectory, TemporaryPath, Username, ItemSummaryID";
            cmd.CommandText = strat.MakeInsertCommandText(textOfFields);

            strat.addParams(cmd);
            strat.Init();
            CommandLookup.Add("InsertFileDownloadHistoryItemCommand", cmd);
            StrategyLookup.Add("InsertFileDownloadHistoryItemStrat", strat);
        }

        /// <summary>
        /// Inserts one browser file download with its item summary and returns its ID.
        /// </summary>
        public long InsertFileDownloadHistoryItem(ItemSummary summary,
            bool? autoresume = null,
            string browsername = null,
            string browserversion = null,
            long? bytesdownloaded = null,
            string bytesdownloadedasdisplayed = null,
            string cacheflags = null,
            long? cachehitcount = null,
            string cachehitcountasdisplayed = null,
            string downloadtype = null,
            DateTime? enddate = null,
            string filename = null,
            string fullhttpheader = null,
            DateTime? lastaccesseddate = null,
            DateTime? lastcachesynchdate = null,
            DateTime? lastcheckeddate = null,
            DateTime? lastmodifieddate = null,
            long? maxbytes = null,
            string maxbytesasdisplayed = null,
            string mimetype = null,
            string profile = null,
            string referrer = null,
            string sourceurl = null,
            DateTime? startdate = null,
            string downloadstate = null,
            string targetdirectory = null,
            string temporarypath = null,
            string username = null)
        {
            // The counter is proposed here and replaced by the strategy's return value below.
            CurrentFileDownloadHistoryID++;
            long summaryid = 0;

            InsertFileDownloadHistoryItemCommand.Parameters["@autoresume"].Value = autoresume;
            InsertFileDownloadHistoryItemCommand.Parameters["@browsername"].Value = browsername;
            InsertFileDownloadHistoryItemCommand.Parameters["@browserversion"].Value = browserversion;
            InsertFileDownloadHistoryItemCommand.Parameters["@bytesdownloaded"].Value = bytesdownloaded;
            InsertFileDownloadHistoryItemCommand.Parameters["@bytesdownloadedasdisplayed"].Value = bytesdownloadedasdisplayed;
            InsertFileDownloadHistoryItemCommand.Parameters["@cacheflags"].Value = cacheflags;
            InsertFileDownloadHistoryItemCommand.Parameters["@cachehitcount"].Value = cachehitcount;
            InsertFileDownloadHistoryItemCommand.Parameters["@cachehitcountasdisplayed"].Value = cachehitcountasdisplayed;
            InsertFileDownloadHistoryItemCommand.Parameters["@downloadtype"].Value = downloadtype;
            InsertFileDownloadHistoryItemCommand.Parameters["@enddate"].Value = enddate;
            InsertFileDownloadHistoryItemCommand.Parameters["@filename"].Value = filename;
            InsertFileDownloadHistoryItemCommand.Parameters["@fullhttpheader"].Value = fullhttpheader;
            InsertFileDownloadHistoryItemCommand.Parameters["@lastaccesseddate"].Value = lastaccesseddate;
            InsertFileDownloadHistoryItemCommand.Parameters["@lastcachesynchdate"].Value = lastcachesynchdate;
            InsertFileDownloadHistoryItemCommand.Parameters["@lastcheckeddate"].Value = lastcheckeddate;
            InsertFileDownloadHistoryItemCommand.Parameters["@lastmodifieddate"].Value = lastmodifieddate;
            InsertFileDownloadHistoryItemCommand.Parameters["@maxbytes"].Value = maxbytes;
            InsertFileDownloadHistoryItemCommand.Parameters["@maxbytesasdisplayed"].Value = maxbytesasdisplayed;
            InsertFileDownloadHistoryItemCommand.Parameters["@mimetype"].Value = mimetype;
            InsertFileDownloadHistoryItemCommand.Parameters["@profile"].Value = profile;
            InsertFileDownloadHistoryItemCommand.Parameters["@referrer"].Value = referrer;
            InsertFileDownloadHistoryItemCommand.Parameters["@sourceurl"].Value = sourceurl;
            InsertFileDownloadHistoryItemCommand.Parameters["@startdate"].Value = startdate;
            InsertFileDownloadHistoryItemCommand.Parameters["@downloadstate"].Value = downloadstate;
            InsertFileDownloadHistoryItemCommand.Parameters["@targetdirectory"].Value = targetdirectory;
            InsertFileDownloadHistoryItemCommand.Parameters["@temporarypath"].Value = temporarypath;
            InsertFileDownloadHistoryItemCommand.Parameters["@username"].Value = username;

            // The 27 values set above cover every field except ID and ItemSummaryID. Those two are
            // not set in this method.
            CurrentFileDownloadHistoryID = StrategyLookup["InsertFileDownloadHistoryItemStrat"].InsertWithBloomFilter(CurrentFileDownloadHistoryID, InsertFileDownloadHistoryItemCommand, InsertItemSummary, summary, out summaryid, this);

            // Six dates can each add a timeline row, so one download gives zero to six rows, all
            // pointing at the same summary.
            if (startdate.HasValue) InsertTimelineItem(startdate, "FileDownloadHistory/StartDate", summaryid);
            if (enddate.HasValue) InsertTimelineItem(enddate, "FileDownloadHistory/EndDate", summaryid);
            if (lastaccesseddate.HasValue) InsertTimelineItem(lastaccesseddate, "FileDownloadHistory/LastAccessedDate", summaryid);
            if (lastcachesynchdate.HasValue) InsertTimelineItem(lastcachesynchdate, "FileDownloadHistory/LastCacheSynchDate", summaryid);
            if (lastcheckeddate.HasValue) InsertTimelineItem(lastcheckeddate, "FileDownloadHistory/LastCheckedDate", summaryid);
            if (lastmodifieddate.HasValue) InsertTimelineItem(lastmodifieddate, "FileDownloadHistory/LastModifiedDate", summaryid);

            return CurrentFileDownloadHistoryID;
        }
        #endregion

        #endregion
    }
}
