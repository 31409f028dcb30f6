/*
 * Builds and runs parameterized SQLite INSERT statements for the process tables (Processes,
 * ProcessHandles, ProcessSections, ProcessStrings) and for PE image tables (PEInfos, their
 * sections, detected signature keys, exports and modules). Each table has a lazily created
 * command: its property looks in CommandLookup, and on first use an initializer builds a
 * sqlMergeStrat for the table, gets the INSERT text from it, lets it add parameters, calls Init,
 * and stores the command and strategy under paired keys. Most insert methods advance a per-table
 * counter, fill the parameters, execute, and return the new row id. Callers pass that id as the
 * owner key of child rows (processid, peinfoID, sectionid), so parent rows must be inserted first.
 * Process rows instead go through the strategy's InsertWithBloomFilter, which also stores the item
 * summary and decides the returned id. Connection must be set before any command is first used.
 */
using System;
using System.IO;
using System.Data.SQLite;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.ComponentModel;
using BelbeVia.Data;

namespace BelbeVia.Data.SQLite
{
    public partial class SQLiteDatabase : IDatabaseInterface, INotifyPropertyChanging, INotifyPropertyChanged, IDisposable
    {
        #region INSERT commands and strategies

        #region Processes insertion
        /// <summary>
        /// Creates the Processes insert command on first access, then returns the cached instance
        /// from CommandLookup. The SQL text and parameter set are built once per database object
        /// and reused for every row.
        /// </summary>
        private SQLiteCommand InsertProcessCommand
        {
            get
            {
                // When Connection is null the initializer returns without registering anything, so
                // the key is still absent when the indexer on the next line runs.
                if (CommandLookup.ContainsKey("InsertProcessCommand") == false) { InitializeInsertProcessCommand(); }
                return CommandLookup["InsertProcessCommand"];
            }
        }

        /// <summary>
        /// Builds the Processes insert command and its merge strategy. It stores the command under
        /// "InsertProcessCommand" and the strategy under "InsertProcessStrat", the same keys that
        /// the property and InsertProcess read, so renaming one side breaks the other.
        /// </summary>
        private void InitializeInsertProcessCommand()
        {
            // Without a connection no command can be created; nothing is stored, so the next
            // access to the property tries again.
            if (Connection == null) { return; }
            var cmd = Connection.CreateCommand();

            // config merge strat
            var strat = new sqlMergeStrat();
            // The target table and an empty rule list are set on the strategy before the command
            // text is generated from it.
            strat.TargetTable = "Processes";
            strat.MergeComparisons = new List<EqualityMergeRule>();

            // build command text
            var textOfFields = "ID, PID, ParentPID, Username, Path, ProcessName, Arguments, StartTime, KernelTimeElapsed, UserTimeElapsed, Hidden, SID, SIDType, ItemSummaryID";
            // The column list drives the SQL text and, through addParams, the parameter set.
            // InsertProcess looks parameters up by the lower-cased column name with an @ prefix
            // (ParentPID becomes @parentpid), so a column added here needs a matching assignment
            // there.
            cmd.CommandText = strat.MakeInsertCommandText(textOfFields);

            // Parameters are attached to the command before any merge rules are added; Init runs
            // last, after the rule list is complete.
            strat.addParams(cmd);

            // Five equality rules, for process name, path, arguments, PID and parent PID, each
            // with the flag false, are registered on this strategy. The other tables in this file
            // call Init with an empty list.
            strat.MergeComparisons.Add(new EqualityMergeRule("ProcessName", false));
            strat.MergeComparisons.Add(new EqualityMergeRule("Path", false));
            strat.MergeComparisons.Add(new EqualityMergeRule("Arguments", false));
            strat.MergeComparisons.Add(new EqualityMergeRule("PID", false));
            strat.MergeComparisons.Add(new EqualityMergeRule("ParentPID", false));
            
            strat.Init();
            CommandLookup.Add("InsertProcessCommand", cmd);
            StrategyLookup.Add("InsertProcessStrat", strat);
        }

        /// <summary>
        /// Inserts one process row through the merge strategy rather than by executing the command
        /// directly, and returns the process id that the strategy hands back. Each argument left
        /// out is assigned as null to its parameter.
        /// </summary>
        public long InsertProcess(ItemSummary summary ,
            long? pid= null, long? parentPid= null, string username= null , string path= null, string name= null,
            string arguments= null, DateTime? starttime= null,TimeSpan? kerneltime= null,TimeSpan? usertime= null, string hidden= null, string sid= null, string sidtype= null  
            )
        {

            // The counter is advanced first and handed to InsertWithBloomFilter as the candidate
            // id; unlike the other tables, no @id parameter is set here.
            CurrentProcessID++;
            // Placeholder summary id; the real value comes back through the out argument of
            // InsertWithBloomFilter.
            long currsummaryid = 0;

            InsertProcessCommand.Parameters["@pid"].Value = pid;
            InsertProcessCommand.Parameters["@parentpid"].Value = parentPid;
            InsertProcessCommand.Parameters["@username"].Value = username;
            InsertProcessCommand.Parameters["@path"].Value = path;
            InsertProcessCommand.Parameters["@processname"].Value = name;
            InsertProcessCommand.Parameters["@arguments"].Value = arguments;
            InsertProcessCommand.Parameters["@starttime"].Value = starttime;
            InsertProcessCommand.Parameters["@kerneltimeelapsed"].Value = kerneltime;
            InsertProcessCommand.Parameters["@usertimeelapsed"].Value = usertime;
            InsertProcessCommand.Parameters["@hidden"].Value = hidden;
            InsertProcessCommand.Parameters["@sid"].Value = sid;
            InsertProcessCommand.Parameters["@sidtype"].Value = sidtype;
            // Written as 0 here because the summary id is not known until the strategy has stored
            // the summary.
            InsertProcessCommand.Parameters["@itemsummaryid"].Value = currsummaryid;

            // The strategy receives the candidate id, the filled command, InsertItemSummary as the
            // callback that stores the summary, the summary itself, and this database. Its return
            // value replaces CurrentProcessID, so both the counter and the returned id follow the
            // id the strategy settled on. currsummaryid receives the summary id.
            CurrentProcessID = StrategyLookup["InsertProcessStrat"].InsertWithBloomFilter(CurrentProcessID, 
                InsertProcessCommand, InsertItemSummary, summary, out currsummaryid, db:this); 

            // Only a known start time produces a timeline entry. It is keyed "Process/StartTime"
            // and linked to the item summary id returned above, not to the process id.
            if (starttime != null)
            {
                InsertTimelineItem(starttime
                , "Process/StartTime", currsummaryid);
            }
            // Callers pass this value as processid to InsertProcessHandle, InsertProcessSection
            // and InsertProcessString.
            return CurrentProcessID;
        }
        #endregion

        #region ProcessHandles insertion

        /// <summary>
        /// Builds the ProcessHandles insert command on first access and caches it, using the same
        /// pattern as the Processes command.
        /// </summary>
        private SQLiteCommand InsertProcessHandleCommand
        {
            get
            {
                if (CommandLookup.ContainsKey("InsertProcessHandleCommand") == false) { InitializeInsertProcessHandleCommand(); }
                return CommandLookup["InsertProcessHandleCommand"];
            }
        }

        /// <summary>
        /// Builds the ProcessHandles command with an empty merge-rule list and registers the
        /// command and strategy under paired keys.
        /// </summary>
        private void InitializeInsertProcessHandleCommand()
        {
            if (Connection == null) { return; }
            var cmd = Connection.CreateCommand();

            // config merge strat
            var strat = new sqlMergeStrat();
            strat.TargetTable = "ProcessHandles";
            strat.MergeComparisons = new List<EqualityMergeRule>();

            // build command text
            var textOfFields = "ID, HandleName, HandleIndex, HandleIndexAsDisplayed, AccessMask, AccessMaskAsDisplayed, ObjectAddress, ObjectAddressAsDisplayed, HandleCount, " +
                "HandleCountAsDisplayed, PointerCount, PointerCountAsDisplayed, HandleType, ProcessID";
            // The fourteen columns here match the fourteen parameter assignments in
            // InsertProcessHandle. Each numeric field has an AsDisplayed text twin, so the number
            // and its text form are stored in separate columns.
            cmd.CommandText = strat.MakeInsertCommandText(textOfFields);

            strat.addParams(cmd);
            // The strategy is initialised and registered, but InsertProcessHandle executes the
            // command itself and does not use it.
            strat.Init();
            CommandLookup.Add("InsertProcessHandleCommand", cmd);
            StrategyLookup.Add("InsertProcessHandleStrat", strat);
        }

        /// <summary>
        /// Writes one handle row linked to its owning process through processid and returns the new
        /// handle id. The command is executed directly, so no item summary or timeline entry is
        /// written.
        /// </summary>
        public long InsertProcessHandle(string name = null,
            long? index = null, string indexasdisplayed = null, long? accessmask = null, string accessmaskasdisplayed = null, long? objectaddress = null,
string objectaddressasdisplayed = null, long? handlecount = null, string handlecountasdisplayed = null, long? pointercount = null, string pointercountasdisplayed = null
      , string handleType = null, long? processid = null
            )
        {
            // Pre-increment: the counter value after the increment is both the row's ID and the
            // return value.
            var id = ++CurrentProcessHandleID;

            InsertProcessHandleCommand.Parameters["@id"].Value = id;
            InsertProcessHandleCommand.Parameters["@handlename"].Value = name;
            InsertProcessHandleCommand.Parameters["@handleindex"].Value = index;
            InsertProcessHandleCommand.Parameters["@handleindexasdisplayed"].Value = indexasdisplayed;
            InsertProcessHandleCommand.Parameters["@accessmask"].Value = accessmask;
            InsertProcessHandleCommand.Parameters["@accessmaskasdisplayed"].Value = accessmaskasdisplayed;
            InsertProcessHandleCommand.Parameters["@objectaddress"].Value = objectaddress;
            InsertProcessHandleCommand.Parameters["@objectaddressasdisplayed"].Value = objectaddressasdisplayed;
            InsertProcessHandleCommand.Parameters["@handlecount"].Value = handlecount;
            InsertProcessHandleCommand.Parameters["@handlecountasdisplayed"].Value = handlecountasdisplayed;
            InsertProcessHandleCommand.Parameters["@pointercount"].Value = pointercount;
            InsertProcessHandleCommand.Parameters["@pointercountasdisplayed"].Value = pointercountasdisplayed;
            InsertProcessHandleCommand.Parameters["@handletype"].Value = handleType;
            InsertProcessHandleCommand.Parameters["@processid"].Value = processid;
            // Every column was assigned above, so no value from an earlier call carries over into
            // this row.
            InsertProcessHandleCommand.ExecuteNonQuery();

            return id;
        }
        #endregion

        #region ProcessSections insertion

        /// <summary>
        /// Builds the ProcessSections insert command on first access and caches it.
        /// </summary>
        private SQLiteCommand InsertProcessSectionCommand
        {
            get
            {
                if (CommandLookup.ContainsKey("InsertProcessSectionCommand") == false) { InitializeInsertProcessSectionCommand(); }
                return CommandLookup["InsertProcessSectionCommand"];
            }
        }

        /// <summary>
        /// Builds the ProcessSections command and registers it with an empty-rule strategy. Its 24
        /// columns cover region and flag data, signature and certificate text, hashes, two
        /// whitelist flags, the owning process id and the item summary id.
        /// </summary>
        private void InitializeInsertProcessSectionCommand()
        {
            if (Connection == null) { return; }
            var cmd = Connection.CreateCommand();

            // config merge strat
            var strat = new sqlMergeStrat();
            strat.TargetTable = "ProcessSections";
            strat.MergeComparisons = new List<EqualityMergeRule>();

            // build command text
            var textOfFields =

 "ID, Protection, RegionStart, RegionStartAsDisplayed, RegionSize, RegionSizeAsDisplayed, Mapped, RawFlags, RawFlagsAsDisplayed, SectionName, Injected, SignatureExists, "
    + "SignatureVerified, SignatureDescription, CertificateIssuer, CertificateSubject, MD5, SHA1, SHA256, MemD5, IsMD5InWhitelist, IsMemD5InWhitelist, ProcessID,  ItemSummaryID "
            ;
            cmd.CommandText = strat.MakeInsertCommandText(textOfFields);

            strat.addParams(cmd);
            strat.Init();
            CommandLookup.Add("InsertProcessSectionCommand", cmd);
            StrategyLookup.Add("InsertProcessSectionStrat", strat);

        }

        /// <summary>
        /// Writes one memory section row for a process and returns the section id. It stores the
        /// item summary first, then the section row carrying that summary's id. Unlike
        /// InsertProcess, it uses no merge strategy and writes no timeline entry.
        /// </summary>
        public long InsertProcessSection(ItemSummary summary,string protection = null, long? regionStart = null, string regionStartasdisplayed = null,
            long? regionSize = null, string regionSizeasdisplayed = null,bool? mapped = null, long? flags = null, string flagsasdisplayed= null
             , string name = null, bool ? injected = null, bool? sigexists = null, bool? sigverified = null,
            string sigdescription = null, string sigissuer = null, string sigsubject = null, string md5 = null, string sha1 = null, string sha256 = null, string memd5 = null,long ? processid= null
        )
        {
            // Advances the section counter; the resulting value is used both as the row ID and as
            // the key given to InsertItemSummary.
            var id = CurrentProcessSectionID =++CurrentProcessSectionID;
            // The summary is stored before the section row so that its id can fill @itemsummaryid
            // below.
            var currsummaryid = InsertItemSummary(id, summary);

            InsertProcessSectionCommand.Parameters["@id"].Value = id;
            InsertProcessSectionCommand.Parameters["@protection"].Value = protection;
            InsertProcessSectionCommand.Parameters["@regionstart"].Value = regionStart;
            InsertProcessSectionCommand.Parameters["@regionstartasdisplayed"].Value = regionStartasdisplayed;
            InsertProcessSectionCommand.Parameters["@regionsize"].Value = regionSize;
            InsertProcessSectionCommand.Parameters["@regionsizeasdisplayed"].Value = regionSizeasdisplayed;
            InsertProcessSectionCommand.Parameters["@mapped"].Value = mapped;
            InsertProcessSectionCommand.Parameters["@rawflags"].Value = flags;
            InsertProcessSectionCommand.Parameters["@rawflagsasdisplayed"].Value = flagsasdisplayed;
            InsertProcessSectionCommand.Parameters["@sectionname"].Value = name;
            InsertProcessSectionCommand.Parameters["@injected"].Value = injected;
            InsertProcessSectionCommand.Parameters["@signatureexists"].Value = sigexists;
            InsertProcessSectionCommand.Parameters["@signatureverified"].Value = sigverified;
            InsertProcessSectionCommand.Parameters["@signaturedescription"].Value = sigdescription;
            InsertProcessSectionCommand.Parameters["@certificateissuer"].Value = sigissuer;
            InsertProcessSectionCommand.Parameters["@certificatesubject"].Value = sigsubject;
            InsertProcessSectionCommand.Parameters["@md5"].Value = md5;
            InsertProcessSectionCommand.Parameters["@sha1"].Value = sha1;
            InsertProcessSectionCommand.Parameters["@sha256"].Value = sha256;
            InsertProcessSectionCommand.Parameters["@memd5"].Value = memd5;
            // Both whitelist columns are stored as false at insertion; no argument of this method
            // sets them.
            InsertProcessSectionCommand.Parameters["@ismd5inwhitelist"].Value = false;
            InsertProcessSectionCommand.Parameters["@ismemd5inwhitelist"].Value = false;
            // processid is the value InsertProcess returned for the owning process.
            InsertProcessSectionCommand.Parameters["@processid"].Value = processid;
            InsertProcessSectionCommand.Parameters["@itemsummaryid"].Value = currsummaryid;
            // The id written to the ID column is also what InsertPEInfo accepts as
            // memorySectionID.
            InsertProcessSectionCommand.ExecuteNonQuery();
            // return the position within its own table
            return id;
        }
        #endregion
        #region ProcessStrings insertion

        /// <summary>
        /// Builds the ProcessStrings insert command on first access and caches it.
        /// </summary>
        private SQLiteCommand InsertProcessStringCommand
        {
            get
            {
                if (CommandLookup.ContainsKey("InsertProcessStringCommand") == false) { InitializeInsertProcessStringCommand(); }
                return CommandLookup["InsertProcessStringCommand"];
            }
        }

        /// <summary>
        /// Builds the ProcessStrings command for three columns: the row id, the string text and the
        /// owning process id.
        /// </summary>
        private void InitializeInsertProcessStringCommand()
        {
            if (Connection == null) { return; }
            var cmd = Connection.CreateCommand();

            // config merge strat
            var strat = new sqlMergeStrat();
            strat.TargetTable = "ProcessStrings";
            strat.MergeComparisons = new List<EqualityMergeRule>();

            // build command text
            var textOfFields = " ID, String, ProcessID";
            cmd.CommandText = strat.MakeInsertCommandText(textOfFields);

            strat.addParams(cmd);
            strat.Init();
            CommandLookup.Add("InsertProcessStringCommand", cmd);
            StrategyLookup.Add("InsertProcessStringStrat", strat);
        }

        /// <summary>
        /// Stores one string found for a process and returns its id. With both arguments omitted,
        /// the row holds only the new id and nulls.
        /// </summary>
        public long InsertProcessString(string stringvalue=null, long? processid= null)
        {

            // Pre-incremented, so consecutive calls return consecutive ids from this table's own
            // counter.
            var id = ++CurrentProcessStringID;

            InsertProcessStringCommand.Parameters["@id"].Value = id;
            InsertProcessStringCommand.Parameters["@string"].Value = stringvalue;
            InsertProcessStringCommand.Parameters["@processid"].Value = processid;
            InsertProcessStringCommand.ExecuteNonQuery();
            // return the position within its own table
            return id;
        }
        #endregion
        #region PEInfos insertion

        /// <summary>
        /// Builds the PEInfos insert command on first access and caches it.
        /// </summary>
        private SQLiteCommand InsertPEInfoCommand
        {
            get
            {
                if (CommandLookup.ContainsKey("InsertPEInfoCommand") == false) { InitializeInsertPEInfoCommand(); }
                return CommandLookup["InsertPEInfoCommand"];
            }
        }

        /// <summary>
        /// Builds the PEInfos command and registers it with an empty-rule strategy. Each row has
        /// three owner columns, FileID, ProcessSectionID and DriverID.
        /// </summary>
        private void InitializeInsertPEInfoCommand()
        {
            if (Connection == null) { return; }
            var cmd = Connection.CreateCommand();

            // config merge strat
            var strat = new sqlMergeStrat();
            strat.TargetTable = "PEInfos";
            strat.MergeComparisons = new List<EqualityMergeRule>();

            // build command text
            var textOfFields = "ID, PEType, Subsystem, BaseAddress, BaseAddressAsDisplayed, PETimeStamp, "
 + "ExtraneousBytes, ExtraneousBytesAsDisplayed, JumpCodeDepth, JumpCodeDepthAsDisplayed, JumpCodeOpCodes, "
+ "PECheckSumPEFileRaw, PECheckSumPEFileAPI, PECheckSumPEComputedAPI, ExportsTimeStamp, ExportsFunctionsCount, "
+ "ExportsFunctionsCountAsDisplayed, ExportsNamesCount, ExportsNamesCountAsDisplayed, ExportsDLL, "
+ "SignatureExists, SignatureVerified, SignatureDescription, CertificateIssuer, CertificateSubject, "
+ "SectionsCount, SectionsCountAsDisplayed, SectionsActualCount, SectionsActualCountAsDisplayed, "
+ "FileID, ProcessSectionID, DriverID";
            // The 32 columns here line up one to one with the 32 assignments in InsertPEInfo.
            // Parameter names are the column names lower-cased, so the checksum, export and
            // section-count columns must keep these spellings on both sides.
            cmd.CommandText = strat.MakeInsertCommandText(textOfFields);

            strat.addParams(cmd);
            strat.Init();
            CommandLookup.Add("InsertPEInfoCommand", cmd);
            StrategyLookup.Add("InsertPEInfoStrat", strat);
        }

        /// <summary>
        /// Writes one PE header record and returns its id, which InsertPEInfoSection and
        /// InsertPEInfoExport take as the owner key. The owner comes from fileID, memorySectionID
        /// or driverID; this method does not check how many of them are set.
        /// </summary>
        public long InsertPEInfo(string peinfoType = null, string subsystem = null, long? baseaddress = null, string baseaddressasdisplayed = null, DateTime? peTimeStamp = null, long? extraneousbytes = null, string extraneousbytesasdisplayed = null, int? jumpcodedepth = null,
    string jumpcodedepthasdisplayed = null, string jumpcodeopcodes = null, long? checksumfileraw = null, long? checksumfileapi = null, long? checksumcalculatedapi = null, DateTime? exportTimestamp = null, long? exportedFunctionsCount = null, string exportedFunctionsCountAsDisplayed = null,
             long? exportedFunctionNamesCount = null, string exportedFunctionNamesCountAsDisplayed = null, string exportedDllName = null, bool? sigexists = null, bool? sigverified = null,
            string sigdescription = null, string sigissuer = null, string sigsubject = null, int? sectionsCount = null, string sectionsCountAsDisplayed = null
        , int? sectionsActualCount = null, string sectionsActualCountAsDisplayed = null, long? fileID = null, long? memorySectionID = null, long? driverID = null
        )
        {
            // Advances the PEInfo counter; its new value is both the ID column and the return
            // value.
            var id = ++CurrentPEInfoID;

            InsertPEInfoCommand.Parameters["@id"].Value = id;
            InsertPEInfoCommand.Parameters["@petype"].Value = peinfoType;
            InsertPEInfoCommand.Parameters["@subsystem"].Value = subsystem;
            InsertPEInfoCommand.Parameters["@baseaddress"].Value = baseaddress;
            InsertPEInfoCommand.Parameters["@baseaddressasdisplayed"].Value = baseaddressasdisplayed;
            InsertPEInfoCommand.Parameters["@petimestamp"].Value = peTimeStamp;
            InsertPEInfoCommand.Parameters["@extraneousbytes"].Value = extraneousbytes;
            InsertPEInfoCommand.Parameters["@extraneousbytesasdisplayed"].Value = extraneousbytesasdisplayed;
            InsertPEInfoCommand.Parameters["@jumpcodedepth"].Value = jumpcodedepth;
            InsertPEInfoCommand.Parameters["@jumpcodedepthasdisplayed"].Value = jumpcodedepthasdisplayed;
            InsertPEInfoCommand.Parameters["@jumpcodeopcodes"].Value = jumpcodeopcodes;
            // The checksum arguments map to columns with different names: checksumfileraw fills
            // PECheckSumPEFileRaw, checksumfileapi fills PECheckSumPEFileAPI, and
            // checksumcalculatedapi fills PECheckSumPEComputedAPI.
            InsertPEInfoCommand.Parameters["@pechecksumpefileraw"].Value = checksumfileraw;
            InsertPEInfoCommand.Parameters["@pechecksumpefileapi"].Value = checksumfileapi;
            InsertPEInfoCommand.Parameters["@pechecksumpecomputedapi"].Value = checksumcalculatedapi;
            InsertPEInfoCommand.Parameters["@exportstimestamp"].Value = exportTimestamp;
            InsertPEInfoCommand.Parameters["@exportsfunctionscount"].Value = exportedFunctionsCount;
            InsertPEInfoCommand.Parameters["@exportsfunctionscountasdisplayed"].Value = exportedFunctionsCountAsDisplayed;
            // exportedFunctionNamesCount fills ExportsNamesCount, and exportedDllName two lines
            // below fills ExportsDLL.
            InsertPEInfoCommand.Parameters["@exportsnamescount"].Value = exportedFunctionNamesCount;
            InsertPEInfoCommand.Parameters["@exportsnamescountasdisplayed"].Value = exportedFunctionNamesCountAsDisplayed;
            InsertPEInfoCommand.Parameters["@exportsdll"].Value = exportedDllName;
            InsertPEInfoCommand.Parameters["@signatureexists"].Value = sigexists;
            InsertPEInfoCommand.Parameters["@signatureverified"].Value = sigverified;
            InsertPEInfoCommand.Parameters["@signaturedescription"].Value = sigdescription;
            InsertPEInfoCommand.Parameters["@certificateissuer"].Value = sigissuer;
            InsertPEInfoCommand.Parameters["@certificatesubject"].Value = sigsubject;
            InsertPEInfoCommand.Parameters["@sectionscount"].Value = sectionsCount;
            InsertPEInfoCommand.Parameters["@sectionscountasdisplayed"].Value = sectionsCountAsDisplayed;
            InsertPEInfoCommand.Parameters["@sectionsactualcount"].Value = sectionsActualCount;
            InsertPEInfoCommand.Parameters["@sectionsactualcountasdisplayed"].Value = sectionsActualCountAsDisplayed;
            InsertPEInfoCommand.Parameters["@fileid"].Value = fileID;
            // memorySectionID fills ProcessSectionID, linking this header to a row created by
            // InsertProcessSection.
            InsertPEInfoCommand.Parameters["@processsectionid"].Value = memorySectionID;
            InsertPEInfoCommand.Parameters["@driverid"].Value = driverID;
            InsertPEInfoCommand.ExecuteNonQuery();

            return id;
        }
        #endregion
        #region PEInfoSections insertion

        /// <summary>
        /// Builds the PEInfoSections insert command on first access and caches it.
        /// </summary>
        private SQLiteCommand InsertPEInfoSectionCommand
        {
            get
            {
                if (CommandLookup.ContainsKey("InsertPEInfoSectionCommand") == false) { InitializeInsertPEInfoSectionCommand(); }
                return CommandLookup["InsertPEInfoSectionCommand"];
            }
        }

        /// <summary>
        /// Builds the PEInfoSections command for the section name, type, size and its text form,
        /// detected characteristics, average entropy and owning PEInfo id.
        /// </summary>
        private void InitializeInsertPEInfoSectionCommand()
        {
            if (Connection == null) { return; }
            var cmd = Connection.CreateCommand();

            // config merge strat
            var strat = new sqlMergeStrat();
            strat.TargetTable = "PEInfoSections";
            strat.MergeComparisons = new List<EqualityMergeRule>();

            // build command text
            var textOfFields = "ID, PEInfoSectionName, SectionType, Size, SizeAsDisplayed, DetectedCharacteristics, AverageEntropy, PEInfoID";
            cmd.CommandText = strat.MakeInsertCommandText(textOfFields);

            strat.addParams(cmd);
            strat.Init();
            CommandLookup.Add("InsertPEInfoSectionCommand", cmd);
            StrategyLookup.Add("InsertPEInfoSectionStrat", strat);
        }

        /// <summary>
        /// Writes one section of a PE image and returns its id, which
        /// InsertPEInfoSectionsDetectedSignatureKey takes as sectionid. The PEInfo row must be
        /// inserted first to obtain peinfoID.
        /// </summary>
        public long InsertPEInfoSection(string name = null, string sectionType = null,
      long? size = null, string sizedisplay = null, string characteristics = null, float? entropy = null, long? peinfoID = null)
        {
            // Uses its own counter, separate from CurrentProcessSectionID, so PE sections and
            // memory sections are numbered independently.
            var id = ++CurrentPEInfoSectionID;

            InsertPEInfoSectionCommand.Parameters["@id"].Value = id;
            InsertPEInfoSectionCommand.Parameters["@peinfosectionname"].Value = name;
            InsertPEInfoSectionCommand.Parameters["@sectiontype"].Value = sectionType;
            InsertPEInfoSectionCommand.Parameters["@size"].Value = size;
            InsertPEInfoSectionCommand.Parameters["@sizeasdisplayed"].Value = sizedisplay;
            InsertPEInfoSectionCommand.Parameters["@detectedcharacteristics"].Value = characteristics;
            InsertPEInfoSectionCommand.Parameters["@averageentropy"].Value = entropy;
            InsertPEInfoSectionCommand.Parameters["@peinfoid"].Value = peinfoID;
            InsertPEInfoSectionCommand.ExecuteNonQuery();

            return id;
        }
        #endregion
        #region PEInfoSectionsDetectedSignatureKeys insertion

        /// <summary>
        /// Builds the insert command for signature keys detected in a PE section on first access
        /// and caches it.
        /// </summary>
        private SQLiteCommand InsertPEInfoSectionsDetectedSignatureKeyCommand
        {
            get
            {
                if (CommandLookup.ContainsKey("InsertPEInfoSectionsDetectedSignatureKeyCommand") == false) { InitializeInsertPEInfoSectionsDetectedSignatureKeyCommand(); }
                return CommandLookup["InsertPEInfoSectionsDetectedSignatureKeyCommand"];
            }
        }

        /// <summary>
        /// Builds the command for PEInfoSectionsDetectedSignatureKeys with three columns: id, key
        /// text and owning PE section id.
        /// </summary>
        private void InitializeInsertPEInfoSectionsDetectedSignatureKeyCommand()
        {
            if (Connection == null) { return; }
            var cmd = Connection.CreateCommand();

            // config merge strat
            var strat = new sqlMergeStrat();
            strat.TargetTable = "PEInfoSectionsDetectedSignatureKeys";
            strat.MergeComparisons = new List<EqualityMergeRule>();

            // build command text
            var textOfFields = " ID, DetectedSignatureKey, PEInfoSectionID ";
            cmd.CommandText = strat.MakeInsertCommandText(textOfFields);

            strat.addParams(cmd);
            strat.Init();
            CommandLookup.Add("InsertPEInfoSectionsDetectedSignatureKeyCommand", cmd);
            StrategyLookup.Add("InsertPEInfoSectionsDetectedSignatureKeyStrat", strat);
        }

        /// <summary>
        /// Stores one detected signature key per call, so a section with three keys needs three
        /// calls, all with the same sectionid. Returns the new row id.
        /// </summary>
        public long InsertPEInfoSectionsDetectedSignatureKey(string detectedsigkey = null, long? sectionid = null)
        {
            // Pre-incremented per-table counter; the value after the increment is the row ID.
            var id = ++CurrentPEInfoSectionsDetectedSignatureKeysID;

            InsertPEInfoSectionsDetectedSignatureKeyCommand.Parameters["@id"].Value = id;
            InsertPEInfoSectionsDetectedSignatureKeyCommand.Parameters["@detectedsignaturekey"].Value = detectedsigkey;
            InsertPEInfoSectionsDetectedSignatureKeyCommand.Parameters["@peinfosectionid"].Value = sectionid;
            InsertPEInfoSectionsDetectedSignatureKeyCommand.ExecuteNonQuery();

            return id;
        }
        #endregion
        #region PEInfoExports insertion

        /// <summary>
        /// Builds the PEInfoExports insert command on first access and caches it.
        /// </summary>
        private SQLiteCommand InsertPEInfoExportCommand
        {
            get
            {
                if (CommandLookup.ContainsKey("InsertPEInfoExportCommand") == false) { InitializeInsertPEInfoExportCommand(); }
                return CommandLookup["InsertPEInfoExportCommand"];
            }
        }

        /// <summary>
        /// Builds the PEInfoExports command: one row per export, linked to its PE record by
        /// PEInfoID.
        /// </summary>
        private void InitializeInsertPEInfoExportCommand()
        {
            if (Connection == null) { return; }
            var cmd = Connection.CreateCommand();

            // config merge strat
            var strat = new sqlMergeStrat();
            strat.TargetTable = "PEInfoExports";
            strat.MergeComparisons = new List<EqualityMergeRule>();

            // build command text
            var textOfFields = " ID, Export, PEInfoID";
            cmd.CommandText = strat.MakeInsertCommandText(textOfFields);

            strat.addParams(cmd);
            strat.Init();
            CommandLookup.Add("InsertPEInfoExportCommand", cmd);
            StrategyLookup.Add("InsertPEInfoExportStrat", strat);
        }

        /// <summary>
        /// Stores one export entry of a PE image and returns its id; peinfoid is the value
        /// InsertPEInfo returned.
        /// </summary>
        public long InsertPEInfoExport(string export = null, long? peinfoid = null)
        {
            var id = ++CurrentPEInfoExportID;

            InsertPEInfoExportCommand.Parameters["@id"].Value = id;
            InsertPEInfoExportCommand.Parameters["@export"].Value = export;
            InsertPEInfoExportCommand.Parameters["@peinfoid"].Value = peinfoid;
            InsertPEInfoExportCommand.ExecuteNonQuery();

            return id;
        }
        #endregion
        #region PEInfoModules insertion

        /// <summary>
        /// Builds the PEInfoModules insert command on first access and caches it.
        /// </summary>
        private SQLiteCommand InsertPEInfoModuleCommand
        {
            get
            {
                if (CommandLookup.ContainsKey("InsertPEInfoModuleCommand") == false) { InitializeInsertPEInfoModuleCommand(); }
                return CommandLookup["InsertPEInfoModuleCommand"];
            }
        }

        /// <summary>
        /// Builds the PEInfoModules command for the module name, its function count and that
        /// count's text form, and the owning PEInfo id. It registers the command under
        /// "InsertPEInfoModuleCommand" and the strategy under "InsertPEInfoModuleStrat".
        /// </summary>
        private void InitializeInsertPEInfoModuleCommand()
        {
            if (Connection == null) { return; }
            var cmd = Connection.CreateCommand();

            // config merge strat
            var strat = new sqlMergeStrat();
            strat.TargetTable = "PEInfoModules";
            strat.MergeComparisons = new List<EqualityMergeRule>();

            // build command text
            var textOfFields = "  ID, ModuleName, FunctionsCount, FunctionsCountAsDisplayed, PEInfoID ";
            // Follows the same sequence as the other tables: SQL text from the strategy, then
            // addParams, then Init with no merge rules, then registration. The field string is
            // passed with its leading and trailing spaces as they stand.
            cmd.CommandText = strat.MakeInsertCommandText(textOfFields);

            strat.addParams(cmd);
            strat.Init();
            CommandLookup.Add("InsertPEInfoModuleCommand", cmd);
            StrategyLookup.Add("InsertPEInfoModuleStrat", strat);
        }
        #endregion
        #endregion // INSERT commands and strategies
    }
}
