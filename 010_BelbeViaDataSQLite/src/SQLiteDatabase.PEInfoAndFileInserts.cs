/*
 * Builds and runs parameterised SQLite INSERT commands for PE-analysis child tables (modules,
 * imports, anomalies, version data, entry points, resources) and for file, file stream, file
 * string and registry key rows. Each table follows the same three-part pattern. A private property
 * fetches a command from CommandLookup by a fixed key. An Initialize method builds that command
 * and its sqlMergeStrat on first use and registers both. A public Insert method then fills the
 * parameters and executes. Row IDs come from per-table counters on the class, incremented before
 * the row is written and returned to the caller. InsertFile alone routes its write through a
 * stored strategy and then adds timeline entries for each date it was given.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using log4net;

namespace BelbeVia.Data.SQLite
{
    public partial class SQLiteDatabase : BelbeVia.Data.IDatabaseInterface
    {
        /// <summary>
        /// Pre-increments the module counter, so a counter of 0 gives the row ID 1. It then binds
        /// each argument and runs the command directly, with no merge step. Because the counter
        /// moves before ExecuteNonQuery, an exception from the write still leaves that ID consumed,
        /// and the next call takes the following number.
        /// </summary>
        public long InsertPEInfoModule(
            string module = null,
            long? functionscount = null,
            string functionscountdisplay = null,
            long? peinfoid = null)
        {
            long currentId = ++CurrentPEInfoModuleID;
            InsertPEInfoModuleCommand.Parameters["@id"].Value = currentId;
            InsertPEInfoModuleCommand.Parameters["@modulename"].Value = module;
            InsertPEInfoModuleCommand.Parameters["@functionscount"].Value = functionscount;
            InsertPEInfoModuleCommand.Parameters["@functionscountasdisplayed"].Value = functionscountdisplay;
            InsertPEInfoModuleCommand.Parameters["@peinfoid"].Value = peinfoid;
            // The affected-row count from ExecuteNonQuery is discarded; the method returns the
            // locally allocated ID whatever the statement did.
            InsertPEInfoModuleCommand.ExecuteNonQuery();
            return currentId;
        }

        /// <summary>
        /// Builds the command lazily on first access and then keeps returning the same
        /// SQLiteCommand object. Every call to InsertPEInfoModuleImport therefore reuses one
        /// command and overwrites its parameter values.
        /// </summary>
        private SQLiteCommand InsertPEInfoModuleImportCommand
        {
            get
            {
                // The key checked here must match the one
                // InitializeInsertPEInfoModuleImportCommand registers under; if they differ, the
                // lookup below finds nothing even after initialization.
                if (!CommandLookup.ContainsKey("InsertPEInfoModuleImportCommand"))
                {
                    InitializeInsertPEInfoModuleImportCommand();
                }
                return CommandLookup["InsertPEInfoModuleImportCommand"];
            }
        }

        /// <summary>
        /// Creates the command on the connection and asks the strategy to produce INSERT text for
        /// the listed columns and add parameters to the command. It then initializes the strategy
        /// and registers command and strategy under fixed keys.
        /// </summary>
        private void InitializeInsertPEInfoModuleImportCommand()
        {
            // With no connection nothing is built or registered, so the property that called this
            // reaches its lookup with no entry under the key.
            if (Connection == null)
            {
                return;
            }
            // The command is created from Connection and cached, so every later insert through it
            // runs on that same connection.
            SQLiteCommand newInsertCommand = Connection.CreateCommand();
            sqlMergeStrat insertStrat = new sqlMergeStrat();
            insertStrat.TargetTable = "PEInfoModuleImports";
            // The comparison list is left empty, so this strategy carries no merge rules.
            insertStrat.MergeComparisons = new List<EqualityMergeRule>();
            // The insert method looks up parameters named '@' plus each column lowercased, e.g.
            // PEInfoModuleID as @peinfomoduleid. Adding or renaming a column here needs the
            // matching assignment there.
            string newInsertCommandColumns = "ID, Import, ModuleName, PEInfoModuleID, PEInfoID ";
            newInsertCommand.CommandText = insertStrat.MakeInsertCommandText(newInsertCommandColumns);
            insertStrat.addParams(newInsertCommand);
            // No Bloom filter for this one
            insertStrat.Init(null as SQLiteConnection);
            // The property's ContainsKey check is what keeps this method from running a second
            // time for the same key.
            CommandLookup.Add("InsertPEInfoModuleImportCommand", newInsertCommand);
            StrategyLookup.Add("InsertPEInfoModuleImportStrat", insertStrat);
        }

        /// <summary>
        /// Binds import text, module name, module row ID and PE info ID to the shared command and
        /// executes it directly, not through the stored strategy. moduleid and peinfoid are written
        /// as given; nothing here checks that they exist in other tables.
        /// </summary>
        public long InsertPEInfoModuleImport(
            string import = null,
            string module = null,
            long? moduleid = null,
            long? peinfoid = null)
        {
            long currentId = ++CurrentPEInfoModuleImportID;
            InsertPEInfoModuleImportCommand.Parameters["@id"].Value = currentId;
            InsertPEInfoModuleImportCommand.Parameters["@import"].Value = import;
            InsertPEInfoModuleImportCommand.Parameters["@modulename"].Value = module;
            InsertPEInfoModuleImportCommand.Parameters["@peinfomoduleid"].Value = moduleid;
            InsertPEInfoModuleImportCommand.Parameters["@peinfoid"].Value = peinfoid;
            InsertPEInfoModuleImportCommand.ExecuteNonQuery();
            return currentId;
        }

        /// <summary>
        /// Same lazy-creation pattern as the module import command, keyed by
        /// "InsertPEInfoDetectedAnomalyCommand".
        /// </summary>
        private SQLiteCommand InsertPEInfoDetectedAnomalyCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertPEInfoDetectedAnomalyCommand"))
                {
                    InitializeInsertPEInfoDetectedAnomalyCommand();
                }
                return CommandLookup["InsertPEInfoDetectedAnomalyCommand"];
            }
        }

        /// <summary>
        /// Registers a three-column insert (ID, anomaly text, PE info ID) with an empty rule list.
        /// Its strategy goes into StrategyLookup, but InsertPEInfoDetectedAnomaly executes the
        /// command directly.
        /// </summary>
        private void InitializeInsertPEInfoDetectedAnomalyCommand()
        {
            if (Connection == null)
            {
                return;
            }
            SQLiteCommand newInsertCommand = Connection.CreateCommand();
            sqlMergeStrat insertStrat = new sqlMergeStrat();
            insertStrat.TargetTable = "PEInfoDetectedAnomalies";
            insertStrat.MergeComparisons = new List<EqualityMergeRule>();
            string newInsertCommandColumns = "ID, DetectedAnomaly, PEInfoID";
            newInsertCommand.CommandText = insertStrat.MakeInsertCommandText(newInsertCommandColumns);
            insertStrat.addParams(newInsertCommand);
            // No Bloom filter for this one
            insertStrat.Init(null as SQLiteConnection);
            CommandLookup.Add("InsertPEInfoDetectedAnomalyCommand", newInsertCommand);
            StrategyLookup.Add("InsertPEInfoDetectedAnomalyStrat", insertStrat);
        }

        /// <summary>
        /// Writes one row per detected anomaly. A PE info record with three anomalies needs three
        /// calls, each taking the next counter value, e.g. 4, 5 and 6 if the counter started at 3.
        /// </summary>
        public long InsertPEInfoDetectedAnomaly(
            string detectedAnomaly = null,
            long? peinfoid = null)        {
            long currentId = ++CurrentPEInfoDetectedAnomalyID;
            InsertPEInfoDetectedAnomalyCommand.Parameters["@id"].Value = currentId;
            InsertPEInfoDetectedAnomalyCommand.Parameters["@detectedanomaly"].Value = detectedAnomaly;
            InsertPEInfoDetectedAnomalyCommand.Parameters["@peinfoid"].Value = peinfoid;
            InsertPEInfoDetectedAnomalyCommand.ExecuteNonQuery();
            return currentId;
        }

        /// <summary>
        /// Cached under "InsertPEInfoVersionInformationCommand" once built; only the first access
        /// pays for building the insert text and parameters.
        /// </summary>
        private SQLiteCommand InsertPEInfoVersionInformationCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertPEInfoVersionInformationCommand"))
                {
                    InitializeInsertPEInfoVersionInformationCommand();
                }
                return CommandLookup["InsertPEInfoVersionInformationCommand"];
            }
        }

        /// <summary>
        /// Builds the widest PE table insert in this file, fifteen columns, with no merge rules.
        /// </summary>
        private void InitializeInsertPEInfoVersionInformationCommand()
        {
            if (Connection == null)
            {
                return;
            }
            SQLiteCommand newInsertCommand = Connection.CreateCommand();
            sqlMergeStrat insertStrat = new sqlMergeStrat();
            insertStrat.TargetTable = "PEInfoVersionInformations";
            insertStrat.MergeComparisons = new List<EqualityMergeRule>();
            // The assignments in InsertPEInfoVersionInformation look parameters up by name, not
            // position, so reordering this list does not require reordering them.
            string newInsertCommandColumns = "ID, Language, ProductName, ProductVersion, Comments, CompanyName, FileDescription, FileVersion, InternalName, LegalCopyright, OriginalFilename, LegalTrademarks, PrivateBuild, SpecialBuild, PEInfoID ";
            newInsertCommand.CommandText = insertStrat.MakeInsertCommandText(newInsertCommandColumns);
            insertStrat.addParams(newInsertCommand);
            // No Bloom filter for this one
            insertStrat.Init(null as SQLiteConnection);
            CommandLookup.Add("InsertPEInfoVersionInformationCommand", newInsertCommand);
            StrategyLookup.Add("InsertPEInfoVersionInformationStrat", insertStrat);
        }

        /// <summary>
        /// Every version field defaults to null, so a caller can pass only the fields it has by
        /// name, e.g. productname and fileversion. All fifteen parameters are reassigned on each
        /// call, so the other twelve arguments bind null rather than keeping values from the
        /// previous call.
        /// </summary>
        public long InsertPEInfoVersionInformation(
            string language = null,
            string productname = null,
            string productversion = null,
            string comments = null,
            string companyname = null,
            string filedescription = null,
            string fileversion = null,
            string internalname = null,
            string legalcopyright = null,
            string originalfilename = null,
            string legaltrademarks = null,
            string privatebuild = null,
            string specialbuild = null,
            long? peinfoId = null
            )
        {
            long currentId = ++CurrentPEInfoVersionInformationID;
            InsertPEInfoVersionInformationCommand.Parameters["@id"].Value = currentId;
            InsertPEInfoVersionInformationCommand.Parameters["@language"].Value = language;
            InsertPEInfoVersionInformationCommand.Parameters["@productname"].Value = productname;
            InsertPEInfoVersionInformationCommand.Parameters["@productversion"].Value = productversion;
            InsertPEInfoVersionInformationCommand.Parameters["@comments"].Value = comments;
            InsertPEInfoVersionInformationCommand.Parameters["@companyname"].Value = companyname;
            InsertPEInfoVersionInformationCommand.Parameters["@filedescription"].Value = filedescription;
            InsertPEInfoVersionInformationCommand.Parameters["@fileversion"].Value = fileversion;
            InsertPEInfoVersionInformationCommand.Parameters["@internalname"].Value = internalname;
            InsertPEInfoVersionInformationCommand.Parameters["@legalcopyright"].Value = legalcopyright;
            InsertPEInfoVersionInformationCommand.Parameters["@originalfilename"].Value = originalfilename;
            InsertPEInfoVersionInformationCommand.Parameters["@legaltrademarks"].Value = legaltrademarks;
            InsertPEInfoVersionInformationCommand.Parameters["@privatebuild"].Value = privatebuild;
            InsertPEInfoVersionInformationCommand.Parameters["@specialbuild"].Value = specialbuild;
            InsertPEInfoVersionInformationCommand.Parameters["@peinfoid"].Value = peinfoId;
            InsertPEInfoVersionInformationCommand.ExecuteNonQuery();
            return currentId;
        }

        /// <summary>
        /// Returns the cached entry point insert, building it on first use.
        /// </summary>
        private SQLiteCommand InsertPEInfoDetectedEntryPointCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertPEInfoDetectedEntryPointCommand"))
                {
                    InitializeInsertPEInfoDetectedEntryPointCommand();
                }
                return CommandLookup["InsertPEInfoDetectedEntryPointCommand"];
            }
        }

        /// <summary>
        /// Registers a four-column insert for detected entry points with no merge rules.
        /// </summary>
        private void InitializeInsertPEInfoDetectedEntryPointCommand()
        {
            if (Connection == null)
            {
                return;
            }
            SQLiteCommand newInsertCommand = Connection.CreateCommand();
            sqlMergeStrat insertStrat = new sqlMergeStrat();
            insertStrat.TargetTable = "PEInfoDetectedEntryPoints";
            insertStrat.MergeComparisons = new List<EqualityMergeRule>();
            string newInsertCommandColumns = " ID, EntryPointName, DetectedType, PEInfoID";
            newInsertCommand.CommandText = insertStrat.MakeInsertCommandText(newInsertCommandColumns);
            insertStrat.addParams(newInsertCommand);
            // No Bloom filter for this one
            insertStrat.Init(null as SQLiteConnection);
            CommandLookup.Add("InsertPEInfoDetectedEntryPointCommand", newInsertCommand);
            StrategyLookup.Add("InsertPEInfoDetectedEntryPointStrat", insertStrat);
        }

        /// <summary>
        /// name and eptype go to EntryPointName and DetectedType unchecked, so null or empty
        /// strings are bound as given.
        /// </summary>
        public long InsertPEInfoDetectedEntryPoint(
            string name = null,
            string eptype = null,
            long? peinfoID = null)
        {
            long currentId = ++CurrentPEInfoDetectedEntryPointID;
            InsertPEInfoDetectedEntryPointCommand.Parameters["@id"].Value = currentId;
            InsertPEInfoDetectedEntryPointCommand.Parameters["@entrypointname"].Value = name;
            InsertPEInfoDetectedEntryPointCommand.Parameters["@detectedtype"].Value = eptype;
            InsertPEInfoDetectedEntryPointCommand.Parameters["@peinfoid"].Value = peinfoID;
            InsertPEInfoDetectedEntryPointCommand.ExecuteNonQuery();
            return currentId;
        }

        /// <summary>
        /// Lazily created resource insert command, kept in CommandLookup for reuse.
        /// </summary>
        private SQLiteCommand InsertPEInfoResourceInformationCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertPEInfoResourceInformationCommand"))
                {
                    InitializeInsertPEInfoResourceInformationCommand();
                }
                return CommandLookup["InsertPEInfoResourceInformationCommand"];
            }
        }

        /// <summary>
        /// Includes a Data column that receives raw bytes. Size and SizeAsDisplayed come from
        /// separate arguments and are not derived from one another here.
        /// </summary>
        private void InitializeInsertPEInfoResourceInformationCommand()
        {
            if (Connection == null)
            {
                return;
            }
            SQLiteCommand newInsertCommand = Connection.CreateCommand();
            sqlMergeStrat insertStrat = new sqlMergeStrat();
            insertStrat.TargetTable = "PEInfoResourceInformations";
            insertStrat.MergeComparisons = new List<EqualityMergeRule>();
            // The last column is spelled PEInfoId while the insert method sets @peinfoid, the same
            // lowercased form used for every other column.
            string newInsertCommandColumns = " ID, ResourceName, ResourceType, Size, SizeAsDisplayed, Language, Data, PEInfoId";
            newInsertCommand.CommandText = insertStrat.MakeInsertCommandText(newInsertCommandColumns);
            insertStrat.addParams(newInsertCommand);
            // No Bloom filter for this one
            insertStrat.Init(null as SQLiteConnection);
            CommandLookup.Add("InsertPEInfoResourceInformationCommand", newInsertCommand);
            StrategyLookup.Add("InsertPEInfoResourceInformationStrat", insertStrat);
        }

        /// <summary>
        /// size and sizedisplay are independent. Passing size 2048 with sizedisplay "2 KB" stores
        /// both as given; neither is computed from the other or from blob's length.
        /// </summary>
        public long InsertPEInfoResourceInformation(
            string name = null,
            string resourceType = null,
            long? size = null,
            string sizedisplay = null,
            string language = null,
            byte[] blob = null,
            long? peinfoId = null)
        {
            long currentId = ++CurrentPEInfoResourceInformationID;
            InsertPEInfoResourceInformationCommand.Parameters["@id"].Value = currentId;
            InsertPEInfoResourceInformationCommand.Parameters["@resourcename"].Value = name;
            InsertPEInfoResourceInformationCommand.Parameters["@resourcetype"].Value = resourceType;
            InsertPEInfoResourceInformationCommand.Parameters["@size"].Value = size;
            InsertPEInfoResourceInformationCommand.Parameters["@sizeasdisplayed"].Value = sizedisplay;
            InsertPEInfoResourceInformationCommand.Parameters["@language"].Value = language;
            // The byte array is bound as is; a null blob leaves the parameter value null.
            InsertPEInfoResourceInformationCommand.Parameters["@data"].Value = blob;
            InsertPEInfoResourceInformationCommand.Parameters["@peinfoid"].Value = peinfoId;
            InsertPEInfoResourceInformationCommand.ExecuteNonQuery();
            return currentId;
        }

        /// <summary>
        /// Lazily built Files insert; unlike the other commands in this file, its strategy is read
        /// back by its insert method.
        /// </summary>
        private SQLiteCommand InsertFileCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertFileCommand"))
                {
                    InitializeInsertFileCommand();
                }
                return CommandLookup["InsertFileCommand"];
            }
        }

        /// <summary>
        /// Builds the Files insert and the only strategy in this file initialized with the live
        /// connection. The three equality rules are added after the command text and parameters are
        /// built and before Init runs.
        /// </summary>
        private void InitializeInsertFileCommand()
        {
            if (Connection == null)
            {
                return;
            }
            SQLiteCommand newInsertCommand = Connection.CreateCommand();
            sqlMergeStrat insertStrat = new sqlMergeStrat();
            insertStrat.TargetTable = "Files";
            insertStrat.MergeComparisons = new List<EqualityMergeRule>();
            // There are thirty-three columns. InsertFile assigns a value for each one, including
            // IsMD5InWhitelist, which it sets to false.
            string newInsertCommandColumns = "ID, FullPath,\tFilePath,\tFileName,\tFileExt, " +
                    "Drive,\tDevice,\tSize,\tSizeAsDisplayed,\tCreated, Modified, Accessed, Changed, " +
                    "FilenameCreated, FilenameModified, FilenameAccessed, FilenameChanged, " +
                    "FileAttributes, INode, INodeAsDisplayed, PeakEntropy, PeakCodeEntropy, " +
                    "Username, SID, SIDType, MD5, SHA1, SHA256, IsMD5InWhitelist, " +
                    "PEInfoTimestamp, PEInfoExportsTimestamp, FromPersistence, " +
                    "ItemSummaryID";
            newInsertCommand.CommandText = insertStrat.MakeInsertCommandText(newInsertCommandColumns);
            insertStrat.addParams(newInsertCommand);
            // These three rules are the Files strategy's comparisons; FullPath's rule is given
            // true and the MD5 and Created rules false.
            insertStrat.MergeComparisons.Add(new EqualityMergeRule("FullPath", true));
            insertStrat.MergeComparisons.Add(new EqualityMergeRule("MD5", false));
            insertStrat.MergeComparisons.Add(new EqualityMergeRule("Created", false));
            insertStrat.Init(Connection);
            CommandLookup.Add("InsertFileCommand", newInsertCommand);
            // InsertFile fetches this strategy with the key "FileStrat", so the two strings have
            // to stay identical.
            StrategyLookup.Add("FileStrat", insertStrat);
        }

        /// <summary>
        /// Writes one file row through the strategy rather than executing the command directly,
        /// then records a timeline entry for each supplied timestamp. summary is handed to the
        /// strategy together with InsertItemSummary. The item summary ID used for the timeline
        /// comes back through the strategy's out argument.
        /// </summary>
        public long InsertFile(
            SQLiteDatabase.ItemSummary summary,
            string fullpath = null,
            string filepath = null,
            string filename = null,
            string fileextension = null,
            string drive = null,
            string devicepath = null,
            long? size = null,
            string sizedisplay = null,
            DateTime? created = null,
            DateTime? modified = null,
            DateTime? accessed = null,
            DateTime? changed = null,
            DateTime? filenamecreated = null,
            DateTime? filenamemodified = null,
            DateTime? filenameaccessed = null,
            DateTime? filenamechanged = null,
            string fileattributes = null,
            long? inode = null,
            string inodedisplay = null,
            double? peakentropy = null,
            double? peakcodeentropy = null,
            string username = null,
            string sid = null,
            string sidtype = null,
            string md5 = null,
            string sha1 = null,
            string sha256 = null,
            DateTime? petimestamp = null,
            DateTime? exportstimestamp = null,
            bool? frompersistence = null)
        {
            // The pre-incremented counter is bound as @id, but both the returned ID and the
            // counter are replaced below by the strategy's result.
            long currentId = ++CurrentFileID;
            // summaryId starts at 0 and is bound as @itemsummaryid before the strategy runs; the
            // timeline calls use the value the strategy writes back.
            long summaryId = 0;
            InsertFileCommand.Parameters["@id"].Value = currentId;
            InsertFileCommand.Parameters["@fullpath"].Value = fullpath;
            InsertFileCommand.Parameters["@filepath"].Value = filepath;
            InsertFileCommand.Parameters["@filename"].Value = filename;
            InsertFileCommand.Parameters["@fileext"].Value = fileextension;
            InsertFileCommand.Parameters["@drive"].Value = drive;
            InsertFileCommand.Parameters["@device"].Value = devicepath;
            InsertFileCommand.Parameters["@size"].Value = size;
            InsertFileCommand.Parameters["@sizeasdisplayed"].Value = sizedisplay;
            InsertFileCommand.Parameters["@created"].Value = created;
            InsertFileCommand.Parameters["@modified"].Value = modified;
            InsertFileCommand.Parameters["@accessed"].Value = accessed;
            InsertFileCommand.Parameters["@changed"].Value = changed;
            InsertFileCommand.Parameters["@filenamecreated"].Value = filenamecreated;
            InsertFileCommand.Parameters["@filenamemodified"].Value = filenamemodified;
            InsertFileCommand.Parameters["@filenameaccessed"].Value = filenameaccessed;
            InsertFileCommand.Parameters["@filenamechanged"].Value = filenamechanged;
            InsertFileCommand.Parameters["@fileattributes"].Value = fileattributes;
            InsertFileCommand.Parameters["@inode"].Value = inode;
            InsertFileCommand.Parameters["@inodeasdisplayed"].Value = inodedisplay;
            InsertFileCommand.Parameters["@peakentropy"].Value = peakentropy;
            InsertFileCommand.Parameters["@peakcodeentropy"].Value = peakcodeentropy;
            InsertFileCommand.Parameters["@username"].Value = username;
            InsertFileCommand.Parameters["@sid"].Value = sid;
            InsertFileCommand.Parameters["@sidtype"].Value = sidtype;
            InsertFileCommand.Parameters["@md5"].Value = md5;
            InsertFileCommand.Parameters["@sha1"].Value = sha1;
            InsertFileCommand.Parameters["@sha256"].Value = sha256;
            // IsMD5InWhitelist is not taken from the caller; every file row is bound with false.
            InsertFileCommand.Parameters["@ismd5inwhitelist"].Value = false;
            InsertFileCommand.Parameters["@peinfotimestamp"].Value = petimestamp;
            InsertFileCommand.Parameters["@peinfoexportstimestamp"].Value = exportstimestamp;
            InsertFileCommand.Parameters["@frompersistence"].Value = frompersistence;
            InsertFileCommand.Parameters["@itemsummaryid"].Value = summaryId;
            // The strategy's return is assigned to CurrentFileID as well as currentId, so the next
            // InsertFile increments from whatever ID the strategy reported. For example, if the
            // counter was 10, @id is bound as 11; if the strategy returns 7, the caller gets 7 and
            // the next call binds 8.
            currentId = CurrentFileID = StrategyLookup["FileStrat"].InsertWithBloomFilter(
                CurrentFileID,
                InsertFileCommand,
                InsertItemSummary,
                summary,
                out summaryId,
                this);
            // Only non-null dates produce timeline rows, each tagged with a fixed label and the
            // summary ID from the strategy. A file with only created and modified set yields two
            // timeline calls, and one with all ten dates set yields ten.
            if (created.HasValue) InsertTimelineItem(created, "File/Created", summaryId);
            if (modified.HasValue) InsertTimelineItem(modified, "File/Modified", summaryId);
            if (accessed.HasValue) InsertTimelineItem(accessed, "File/Accessed", summaryId);
            if (changed.HasValue) InsertTimelineItem(changed, "File/Changed", summaryId);
            if (filenamecreated.HasValue) InsertTimelineItem(filenamecreated, "File/FilenameCreated", summaryId);
            if (filenamemodified.HasValue) InsertTimelineItem(filenamemodified, "File/FilenameModified", summaryId);
            if (filenameaccessed.HasValue) InsertTimelineItem(filenameaccessed, "File/FilenameAccessed", summaryId);
            if (filenamechanged.HasValue) InsertTimelineItem(filenamechanged, "File/FilenameChanged", summaryId);
            if (petimestamp.HasValue) InsertTimelineItem(petimestamp, "File/PEInfo/PETimestamp", summaryId);
            if (exportstimestamp.HasValue) InsertTimelineItem(exportstimestamp, "File/PEInfo/Exports/ExportsTimestamp", summaryId);
            return currentId;
        }

        /// <summary>
        /// Lazily built file stream insert, reused across calls.
        /// </summary>
        private SQLiteCommand InsertFileStreamCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertFileStreamCommand"))
                {
                    InitializeInsertFileStreamCommand();
                }
                return CommandLookup["InsertFileStreamCommand"];
            }
        }

        /// <summary>
        /// Nine-column insert with no merge rules; FileID takes whatever file ID the caller
        /// supplies.
        /// </summary>
        private void InitializeInsertFileStreamCommand()
        {
            if (Connection == null)
            {
                return;
            }
            SQLiteCommand newInsertCommand = Connection.CreateCommand();
            sqlMergeStrat insertStrat = new sqlMergeStrat();
            insertStrat.TargetTable = "FileStreams";
            insertStrat.MergeComparisons = new List<EqualityMergeRule>();
            string newInsertCommandColumns = "ID, Name,\tSize,\tSizeAsDisplayed, " +
                    "MD5, SHA1, SHA256, IsMD5InWhitelist, FileID";
            newInsertCommand.CommandText = insertStrat.MakeInsertCommandText(newInsertCommandColumns);
            insertStrat.addParams(newInsertCommand);
            // No Bloom filter for this one
            insertStrat.Init(null as SQLiteConnection);
            CommandLookup.Add("InsertFileStreamCommand", newInsertCommand);
            StrategyLookup.Add("InsertFileStreamStrat", insertStrat);
        }

        /// <summary>
        /// Executes the command directly with a fresh stream ID. Like InsertFile, it binds
        /// IsMD5InWhitelist as false regardless of arguments, and stores fileID without checking it
        /// against Files.
        /// </summary>
        public long InsertFileStream(
            string name = null,
            long? size = null,
            string sizedisplay = null,
            string md5 = null,
            string sha1 = null,
            string sha256 = null,
            long? fileID = null)
        {
            long currentId = ++CurrentFileStreamID;
            InsertFileStreamCommand.Parameters["@id"].Value = currentId;
            InsertFileStreamCommand.Parameters["@name"].Value = name;
            InsertFileStreamCommand.Parameters["@size"].Value = size;
            InsertFileStreamCommand.Parameters["@sizeasdisplayed"].Value = sizedisplay;
            InsertFileStreamCommand.Parameters["@md5"].Value = md5;
            InsertFileStreamCommand.Parameters["@sha1"].Value = sha1;
            InsertFileStreamCommand.Parameters["@sha256"].Value = sha256;
            InsertFileStreamCommand.Parameters["@ismd5inwhitelist"].Value = false;
            InsertFileStreamCommand.Parameters["@fileid"].Value = fileID;
            InsertFileStreamCommand.ExecuteNonQuery();
            return currentId;
        }

        /// <summary>
        /// Lazily built file string insert, cached under "InsertFileStringCommand".
        /// </summary>
        private SQLiteCommand InsertFileStringCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertFileStringCommand"))
                {
                    InitializeInsertFileStringCommand();
                }
                return CommandLookup["InsertFileStringCommand"];
            }
        }

        /// <summary>
        /// Registers a three-column insert with no merge rules for string values tied to a file ID.
        /// </summary>
        private void InitializeInsertFileStringCommand()
        {
            if (Connection == null)
            {
                return;
            }
            SQLiteCommand newInsertCommand = Connection.CreateCommand();
            sqlMergeStrat insertStrat = new sqlMergeStrat();
            insertStrat.TargetTable = "FileStrings";
            insertStrat.MergeComparisons = new List<EqualityMergeRule>();
            string newInsertCommandColumns = " ID, String, FileID ";
            newInsertCommand.CommandText = insertStrat.MakeInsertCommandText(newInsertCommandColumns);
            insertStrat.addParams(newInsertCommand);
            // No Bloom filter for this one
            insertStrat.Init(null as SQLiteConnection);
            CommandLookup.Add("InsertFileStringCommand", newInsertCommand);
            StrategyLookup.Add("InsertFileStringStrat", insertStrat);
        }

        /// <summary>
        /// Writes one row per string value. A file with three strings needs three calls, which take
        /// IDs 1, 2 and 3 if the counter started at 0.
        /// </summary>
        public long InsertFileString(
            string stringvalue = null,
            long? fileid = null)
        {
            long currentId = ++CurrentFileStringID;
            InsertFileStringCommand.Parameters["@id"].Value = currentId;
            InsertFileStringCommand.Parameters["@string"].Value = stringvalue;
            InsertFileStringCommand.Parameters["@fileid"].Value = fileid;
            InsertFileStringCommand.ExecuteNonQuery();
            return currentId;
        }

        /// <summary>
        /// Lazily built registry key insert, cached under "InsertRegistryKeyCommand".
        /// </summary>
        private SQLiteCommand InsertRegistryKeyCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertRegistryKeyCommand"))
                {
                    InitializeInsertRegistryKeyCommand();
                }
                return CommandLookup["InsertRegistryKeyCommand"];
            }
        }

        /// <summary>
        /// Builds a nineteen-column registry insert and attaches equality rules on Path,
        /// RegistryType and TextValue. The strategy is then initialized with a null connection, as
        /// the rule-less tables are.
        /// </summary>
        private void InitializeInsertRegistryKeyCommand()
        {
            if (Connection == null)
            {
                return;
            }
            SQLiteCommand newInsertCommand = Connection.CreateCommand();
            sqlMergeStrat insertStrat = new sqlMergeStrat();
            insertStrat.TargetTable = "RegistryKeys";
            insertStrat.MergeComparisons = new List<EqualityMergeRule>();
            string newInsertCommandColumns = "ID,  " +
                "Hive, " +
                "KeyPath, " +
                "Modified, " +
                "SubKeyCount, " +
                "SubKeyCountAsDisplayed, " +
                "ValuesCount, " +
                "ValuesCountAsDisplayed, " +
                "Path, " +
                "ReportedLength, " +
                "ReportedLengthAsDisplayed, " +
                "RegistryType, " +
                "Username, " +
                "SID, " +
                "ValueName, " +
                "Value, " +
                "TextValue, " +
                "FromPersistence, " +
                "ItemSummaryID";
            newInsertCommand.CommandText = insertStrat.MakeInsertCommandText(newInsertCommandColumns);
            insertStrat.addParams(newInsertCommand);
            // All three registry rules are given false, whereas the Files strategy gives
            // FullPath's rule true.
            insertStrat.MergeComparisons.Add(new EqualityMergeRule("Path", false));
            insertStrat.MergeComparisons.Add(new EqualityMergeRule("RegistryType", false));
            insertStrat.MergeComparisons.Add(new EqualityMergeRule("TextValue", false));
            // No Bloom filter for this one
            insertStrat.Init(null as SQLiteConnection);
            CommandLookup.Add("InsertRegistryKeyCommand", newInsertCommand);
            // Registered as "InsertRegistryKeyStrat"; any code that reads this strategy must use
            // that exact key.
            StrategyLookup.Add("InsertRegistryKeyStrat", insertStrat);
        }
    }
}
