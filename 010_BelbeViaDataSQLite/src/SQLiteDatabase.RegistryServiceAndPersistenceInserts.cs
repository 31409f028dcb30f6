namespace BelbeVia.Data.SQLite
{
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using BelbeVia.Core;
    using BelbeVia.Data;

    public partial class SQLiteDatabase : IDatabaseInterface, System.ComponentModel.INotifyPropertyChanging, System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Stores one registry key or value row and returns the ID taken from CurrentRegistryID.
        /// All column parameters are filled first. The ID and item summary ID are then bound either
        /// here or by the registry key strategy, depending on the counter. When modified has a
        /// value, a Registry/Modified timeline item is linked to the resulting item summary ID.
        /// </summary>
        public long InsertRegistryKey(ItemSummary summary, string hive = null, string keypath = null, DateTime? modified = default(DateTime?), int? numsubkey = default(int?), string numsubkeydisplay = null, int? numvalues = default(int?), string numvaluesdisplay = null, string path = null, long? reportedlength = default(long?), string reportedlengthdisplay = null, string registrytype = null, string username = null, string sid = null, string valuename = null, byte[] value = null, string text = null, bool? frompersistence = default(bool?))
        {
            // The compound assignment increments the shared counter and yields the new value, so a
            // counter at 41 becomes 42 and rv is also 42.
            long rv = CurrentRegistryID += 1;
            // Stays 0 unless one of the two paths below supplies a real item summary ID.
            long itemSumID = 0;
            InsertRegistryKeyCommand.Parameters["@hive"].Value = hive;
            InsertRegistryKeyCommand.Parameters["@keypath"].Value = keypath;
            InsertRegistryKeyCommand.Parameters["@modified"].Value = modified;
            InsertRegistryKeyCommand.Parameters["@subkeycount"].Value = numsubkey;
            InsertRegistryKeyCommand.Parameters["@subkeycountasdisplayed"].Value = numsubkeydisplay;
            InsertRegistryKeyCommand.Parameters["@valuescount"].Value = numvalues;
            InsertRegistryKeyCommand.Parameters["@valuescountasdisplayed"].Value = numvaluesdisplay;
            InsertRegistryKeyCommand.Parameters["@path"].Value = path;
            InsertRegistryKeyCommand.Parameters["@reportedlength"].Value = reportedlength;
            InsertRegistryKeyCommand.Parameters["@reportedlengthasdisplayed"].Value = reportedlengthdisplay;
            InsertRegistryKeyCommand.Parameters["@registrytype"].Value = registrytype;
            InsertRegistryKeyCommand.Parameters["@username"].Value = username;
            InsertRegistryKeyCommand.Parameters["@sid"].Value = sid;
            InsertRegistryKeyCommand.Parameters["@valuename"].Value = valuename;
            InsertRegistryKeyCommand.Parameters["@value"].Value = value;
            InsertRegistryKeyCommand.Parameters["@textvalue"].Value = text;
            InsertRegistryKeyCommand.Parameters["@frompersistence"].Value = frompersistence;
            // Bound as 0 so the strategy path starts from a placeholder; only the direct path
            // below overwrites it before executing.
            InsertRegistryKeyCommand.Parameters["@itemsummaryid"].Value = itemSumID;

            // Above this threshold the strategy is bypassed: rv becomes @id and the row is
            // executed at once. A counter at 1001000 before the call gives rv 1001001, which takes
            // this branch; a counter at 1000999 gives 1001000, which fails the strict comparison
            // and goes to the strategy.
            if(CurrentRegistryID > 1001000)
            {
                // The item summary is written first so that its ID can be bound to the key row;
                // InsertItemSummary receives rv together with the summary.
                itemSumID = InsertItemSummary(rv, summary);
                InsertRegistryKeyCommand.Parameters["@id"].Value = rv;
                InsertRegistryKeyCommand.Parameters["@itemsummaryid"].Value = itemSumID;
                InsertRegistryKeyCommand.ExecuteNonQuery();
            }
            else
            {
                // The strategy gets the counter, the prepared command, InsertItemSummary as a
                // callback and the summary. It reports the item summary ID through itemSumID and
                // returns the value CurrentRegistryID holds afterwards. rv is not refreshed from
                // that return value.
                CurrentRegistryID = StrategyLookup["InsertRegistryKeyStrat"].InsertWithBloomFilter(CurrentRegistryID, InsertRegistryKeyCommand, InsertItemSummary, summary, out itemSumID, this);
            }
            // The timeline entry uses itemSumID from whichever branch ran; with a null modified no
            // timeline row is added.
            if(modified != null)
             {
                InsertTimelineItem(modified, "Registry/Modified", itemSumID);
            }
            // Callers get rv, the value computed on entry, on both branches.
            return rv;
        }
        
        /// <summary>
        /// Created on first read and then reused from CommandLookup. The initializer also registers
        /// InsertRegistryKeyTextValueStrat, but InsertRegistryKeyTextValue never reads it and runs
        /// the command directly.
        /// </summary>
        private SQLiteCommand InsertRegistryKeyTextValueCommand
        {
            get
            {
                // If Connection is null the initializer registers nothing, so the lookup below has
                // no entry to return.
                if(!CommandLookup.ContainsKey("InsertRegistryKeyTextValueCommand"))
                {
                    InitializeInsertRegistryKeyTextValueCommand();
                }
                return CommandLookup["InsertRegistryKeyTextValueCommand"];
            }
        }

        /// <summary>
        /// Builds the RegistryKeyTextValues insert from its three columns: MakeInsertCommandText
        /// produces the SQL and addParams attaches the parameters to cmd. MergeComparisons stays
        /// empty, so no column comparisons are configured for this table.
        /// </summary>
        private void InitializeInsertRegistryKeyTextValueCommand()
        {
            // Returning here avoids calling CreateCommand on a null reference; nothing is
            // registered in that case.
            if(Connection == null) { return; }

            SQLiteCommand cmd = this.Connection.CreateCommand();
            sqlMergeStrat strat = new sqlMergeStrat();
            strat.TargetTable = "RegistryKeyTextValues";
            strat.MergeComparisons = new List<EqualityMergeRule>();

            String columnHeaders = "ID, TextValue, RegistryKeyID";
            cmd.CommandText = strat.MakeInsertCommandText(columnHeaders);
            
            // The insert methods address each column as @ followed by its lowercased name (ID as
            // @id, RegistryKeyID as @registrykeyid). A column added to columnHeaders therefore
            // needs a matching parameter assignment in InsertRegistryKeyTextValue.
            strat.addParams(cmd);
            strat.Init(null);

            // Command and strategy are stored under matching names. The getter's ContainsKey check
            // keeps this from running twice for the same key.
            CommandLookup.Add("InsertRegistryKeyTextValueCommand", cmd);
            StrategyLookup.Add("InsertRegistryKeyTextValueStrat", strat);
        }

        public long InsertRegistryKeyTextValue( string textvalue = null, long? regkeyid = default(long?))
        {
            // Same increment-and-capture as the registry counter: 9 becomes 10, and 10 is written
            // as @id and returned.
            long rv = CurrentRegistryKeyTextValueID += 1;
            InsertRegistryKeyTextValueCommand.Parameters["@id"].Value = rv;
            InsertRegistryKeyTextValueCommand.Parameters["@textvalue"].Value = textvalue;
            InsertRegistryKeyTextValueCommand.Parameters["@registrykeyid"].Value = regkeyid;

            InsertRegistryKeyTextValueCommand.ExecuteNonQuery();
            return rv;
        }

        /// <summary>
        /// Built lazily like the text value command. Reading it also registers InsertServiceStrat,
        /// which InsertService relies on.
        /// </summary>
        private SQLiteCommand InsertServiceCommand
        {
            get
            {
                if(!CommandLookup.ContainsKey("InsertServiceCommand"))
                {
                    InitializeInsertServiceCommand();
                }
                return CommandLookup["InsertServiceCommand"];
            }
        }

        /// <summary>
        /// Builds the Services insert with thirty-two columns and gives its strategy six column
        /// comparisons. The description and relation tables get none.
        /// </summary>
        private void InitializeInsertServiceCommand()
        {
            if(Connection == null) { return; }

            SQLiteCommand cmd = this.Connection.CreateCommand();
            sqlMergeStrat strat = new sqlMergeStrat();
            strat.TargetTable = "Services";
            strat.MergeComparisons = new List<EqualityMergeRule>();
            
            // Column order here sets the SQL. The parameter names InsertService assigns must match
            // these columns in lowercased @ form.
            String columnHeaders = "ID, PID, Arguments, DescriptiveName, Mode, Name, Description, StartedAs, ServiceStatus, ServiceType, Path, " + 
                "PathSignatureExists, PathSignatureVerified, PathSignatureDescription, PathCertificateIssuer, PathCertificateSubject, PathMD5, " +
                "PathSHA1, PathSHA256, PathIsMD5InWhitelist, ServiceDLL, ServiceDLLSignatureExists, ServiceDLLSignatureVerified, ServiceDLLSignatureDescription, " +
                "ServiceDLLCertificateIssuer, ServiceDLLCertificateSubject, ServiceDLLMD5, ServiceDLLSHA1, ServiceDLLSHA256, ServiceDLLIsMD5InWhitelist, " +
                "FromPersistence, ItemSummaryID";
            cmd.CommandText = strat.MakeInsertCommandText(columnHeaders);

            strat.addParams(cmd);
            
            // The strategy compares on Name, Path, ServiceDLL, the two MD5 columns and
            // ServiceStatus. They are added after addParams, and Init is called only once all six
            // are in the list.
            strat.MergeComparisons.Add(new EqualityMergeRule("Name", false));
            strat.MergeComparisons.Add(new EqualityMergeRule("Path", false));
            strat.MergeComparisons.Add(new EqualityMergeRule("ServiceDLL", false));
            strat.MergeComparisons.Add(new EqualityMergeRule("ServiceDLLMD5", false));
            strat.MergeComparisons.Add(new EqualityMergeRule("PathMD5", false));
            strat.MergeComparisons.Add(new EqualityMergeRule("ServiceStatus", false));            
            strat.Init(null);

            CommandLookup.Add("InsertServiceCommand", cmd);
            StrategyLookup.Add("InsertServiceStrat", strat);
        }
        public long InsertService(ItemSummary summary, long? pid = default(long?), string arguments = null, string descriptivename = null, string mode = null, string name = null, string description = null, string startedas = null, string status = null, string type = null, string path = null, bool? pathsignaturesxists = default(bool?), bool? pathsignatureverified = default(bool?), string pathsignaturedescription = null, string pathcertificateissuer = null, string pathcertificatesubject = null, string pathmd5sum = null, string pathSha1Sum = null, string pathsha256sum = null, string servicedll = null, bool? servicedlldignatureexists = default(bool?), bool? servicedllsignatureverified = default(bool?), string servicedllsignaturedescription = null, string servicedllcertificateissuer = null, string servicedllcertificatesubject = null, string servicedllmd5sum = null, string servicedllsha1sum = null, string servicedllsha256sum = null, bool? frompersistence = default(bool?))
        {
            // The counter is advanced before the strategy call, so a previous value of 5 reaches
            // the strategy as 6.
            this.CurrentServiceID += 1;
            long itemSumID = 0;
            InsertServiceCommand.Parameters["@pid"].Value = pid;
            InsertServiceCommand.Parameters["@arguments"].Value = arguments;
            InsertServiceCommand.Parameters["@descriptivename"].Value = descriptivename;
            InsertServiceCommand.Parameters["@mode"].Value = mode;
            InsertServiceCommand.Parameters["@name"].Value = name;
            InsertServiceCommand.Parameters["@description"].Value = description;
            InsertServiceCommand.Parameters["@startedas"].Value = startedas;
            InsertServiceCommand.Parameters["@servicestatus"].Value = status;
            InsertServiceCommand.Parameters["@servicetype"].Value = type;
            InsertServiceCommand.Parameters["@path"].Value = path;
            InsertServiceCommand.Parameters["@pathsignatureexists"].Value = pathsignaturesxists;
            InsertServiceCommand.Parameters["@pathsignatureverified"].Value = pathsignatureverified;
            InsertServiceCommand.Parameters["@pathsignaturedescription"].Value = pathsignaturedescription;
            InsertServiceCommand.Parameters["@pathcertificateissuer"].Value = pathcertificateissuer;
            InsertServiceCommand.Parameters["@pathcertificatesubject"].Value = pathcertificatesubject;
            InsertServiceCommand.Parameters["@pathmd5"].Value = pathmd5sum;
            InsertServiceCommand.Parameters["@pathsha1"].Value = pathSha1Sum;
            InsertServiceCommand.Parameters["@pathsha256"].Value = pathsha256sum;
            // Both whitelist columns are always written as false by this method; no argument feeds
            // them.
            InsertServiceCommand.Parameters["@pathismd5inwhitelist"].Value = false;
            InsertServiceCommand.Parameters["@servicedll"].Value = servicedll;
            InsertServiceCommand.Parameters["@servicedllsignatureexists"].Value = servicedlldignatureexists;
            InsertServiceCommand.Parameters["@servicedllsignatureverified"].Value = servicedllsignatureverified;
            InsertServiceCommand.Parameters["@servicedllsignaturedescription"].Value = servicedllsignaturedescription;
            InsertServiceCommand.Parameters["@servicedllcertificateissuer"].Value = servicedllcertificateissuer;
            InsertServiceCommand.Parameters["@servicedllcertificatesubject"].Value = servicedllcertificatesubject;
            InsertServiceCommand.Parameters["@servicedllmd5"].Value = servicedllmd5sum;
            InsertServiceCommand.Parameters["@servicedllsha1"].Value = servicedllsha1sum;
            InsertServiceCommand.Parameters["@servicedllsha256"].Value = servicedllsha256sum;
            InsertServiceCommand.Parameters["@servicedllismd5inwhitelist"].Value = false;
            InsertServiceCommand.Parameters["@frompersistence"].Value = frompersistence;
            // 0 is a placeholder here; the item summary ID comes back through the out argument of
            // the strategy call.
            InsertServiceCommand.Parameters["@itemsummaryid"].Value = itemSumID;
                
            // InsertServiceCommand was already read above, which guarantees InsertServiceStrat is
            // registered before this lookup. On a fresh instance, reading the strategy before any
            // use of the getter would find no entry.
            this.CurrentServiceID = StrategyLookup["InsertServiceStrat"].InsertWithBloomFilter(this.CurrentServiceID, InsertServiceCommand, InsertItemSummary, summary, out itemSumID, this);
            // Unlike InsertRegistryKey, this returns the counter as set by the strategy, not the
            // value incremented on entry.
            return CurrentServiceID;
        }

        /// <summary>
        /// Built on first read and reused afterwards, like the other getters.
        /// </summary>
        private SQLiteCommand InsertServiceDescriptionCommand
        {
            get
            {
                if(!CommandLookup.ContainsKey("InsertServiceDescriptionCommand"))
                {
                    InitializeInsertServiceDescriptionCommand();
                }
                return CommandLookup["InsertServiceDescriptionCommand"];
            }
        }

        /// <summary>
        /// Builds the ServiceDescriptions insert with three columns and no column comparisons. Its
        /// strategy is registered, but InsertServiceDescription executes the command directly.
        /// </summary>
        private void InitializeInsertServiceDescriptionCommand()
        {
            if(Connection == null) { return; }

            SQLiteCommand cmd = this.Connection.CreateCommand();
            sqlMergeStrat strat = new sqlMergeStrat();
            strat.TargetTable = "ServiceDescriptions";
            strat.MergeComparisons = new List<EqualityMergeRule>();

            String columnHeaders = "ID, Description, ServiceID ";
            cmd.CommandText = strat.MakeInsertCommandText(columnHeaders);
            
            strat.addParams(cmd);
            strat.Init(null);

            CommandLookup.Add("InsertServiceDescriptionCommand", cmd);
            StrategyLookup.Add("InsertServiceDescriptionStrat", strat);
        }

        public long InsertServiceDescription(string Description = null, long? regkeyid = default(long?))
        {
            long rv = CurrentServiceDescriptionID += 1;
            InsertServiceDescriptionCommand.Parameters["@id"].Value = rv;
            InsertServiceDescriptionCommand.Parameters["@description"].Value = Description;
            InsertServiceDescriptionCommand.Parameters["@serviceid"].Value = regkeyid;

            InsertServiceDescriptionCommand.ExecuteNonQuery();
            return rv;
        }

        /// <summary>
        /// The initializer's method name says Item while the key says Items. Both the check and the
        /// registration use InsertPersistenceItemsCommand, so the lookup matches.
        /// </summary>
        private SQLiteCommand InsertPersistenceItemsCommand
        {
            get
            {
                if(!CommandLookup.ContainsKey("InsertPersistenceItemsCommand"))
                {
                    InitializeInsertPersistenceItemCommand();
                }
                return CommandLookup["InsertPersistenceItemsCommand"];
            }
        }

        /// <summary>
        /// Builds the PersistenceItems insert, which puts file, registry and service details in one
        /// row, and gives its strategy six column comparisons.
        /// </summary>
        private void InitializeInsertPersistenceItemCommand()
        {
            if(Connection == null) { return; }

            SQLiteCommand cmd = this.Connection.CreateCommand();
            sqlMergeStrat strat = new sqlMergeStrat();
            strat.TargetTable = "PersistenceItems";
            strat.MergeComparisons = new List<EqualityMergeRule>();

            // The Reg, File and Service column groups here line up with the three parameter blocks
            // in InsertPersistenceItem; both sides must change together.
            String columnHeaders = "ID, PersistenceType, LinkFilePath, HasFile, HasRegistry, HasService, ItemSummaryID, RegPath, RegModified, " +
            "RegOwner, RegContext, RegText, RegValue, FilePath, FileOwner, FileMD5, FileSHA1, FileSHA256, FileIsMD5InWhitelist, FileCreated, " +
            "FileAccessed, FileModified, FileChanged, FileSignatureExists, FileSignatureVerified, FileSignatureDescription, FileCertificateIssuer, " +
            "FileCertificateSubject, 	ServiceName, ServiceDescriptiveName, ServicePath, ServiceArguments, ServiceStatus, ServiceMode, ServiceDLL, " +
            "ServiceStartedAs, ServicePathMD5, ServicePathSHA1, ServicePathSHA256, ServicePathIsMD5InWhitelist, ServiceDLLMD5, ServiceDLLSHA1, " +
            "ServiceDLLSHA256, ServiceDLLIsMD5InWhitelist, ServicePathSignatureExists, ServicePathSignatureVerified, ServicePathSignatureDescription, " +
            "ServicePathCertificateIssuer, ServicePathCertificateSubject, ServiceDLLSignatureExists, ServiceDLLSignatureVerified, " +
            "ServiceDLLSignatureDescription, ServiceDLLCertificateIssuer, ServiceDLLCertificateSubject ";
            cmd.CommandText = strat.MakeInsertCommandText(columnHeaders);

            strat.addParams(cmd);

            // ServiceDLLMD5 and FileMD5 are the hash comparisons. No ServicePath or ServiceName
            // column is among the comparisons.
            strat.MergeComparisons.Add(new EqualityMergeRule("ServiceDLLMD5", false));

            strat.MergeComparisons.Add(new EqualityMergeRule("FileMD5", false));

            // The four registry columns RegPath, RegModified, RegValue and RegText complete the
            // six comparisons passed to Init.
            strat.MergeComparisons.Add(new EqualityMergeRule("RegPath", false));
            strat.MergeComparisons.Add(new EqualityMergeRule("RegModified", false));
            strat.MergeComparisons.Add(new EqualityMergeRule("RegValue", false));
            strat.MergeComparisons.Add(new EqualityMergeRule("RegText", false));

            strat.Init(null);

            CommandLookup.Add("InsertPersistenceItemsCommand", cmd);
            StrategyLookup.Add("InsertPersistenceItemsStrat", strat);
        }

        /// <summary>
        /// Writes one persistence item combining optional file, registry and service details. Every
        /// argument but summary defaults to null, so the groups a caller leaves out are bound as
        /// null; hasfile, hasreg and hasservice are stored as given.
        /// </summary>
        public long InsertPersistenceItem(ItemSummary summary, string persistencetype = null, string linkfilepath = null, bool? hasfile = default(bool?), bool? hasreg = default(bool?), bool? hasservice = default(bool?), string regpath = null, string regowner = null, string regtext = null, string regvalue = null, DateTime? regmodified = default(DateTime?), string regcontext = null, string filepath = null, string fileowner = null, string filemd5sum = null, string filesha1sum = null, string filesha256sum = null, bool? fileismd5inwhitelist = default(bool?), DateTime? filecreated = default(DateTime?), DateTime? fileaccessed = default(DateTime?), DateTime? filemodified = default(DateTime?), DateTime? filechanged = default(DateTime?), bool? filesignatureexists = default(bool?), bool? filesignatureverified = default(bool?), string filesignaturedescription = null, string filecertificateissuer = null, string filecertificatesubject = null, string servicename = null, string servicedescriptivename = null, string servicepath = null, string servicearguments = null, string servicestatus = null, string servicemode = null, string servicedll = null, string servicestartedas = null, string servicepathmd5sum = null, string servicepathsha1sum = null, string servicepathsha256sum = null, bool? servicepathismd5inwhitelist = default(bool?), string servicedllmd5sum = null, string servicedllsha1sum = null, string servicedllsha256sum = null, bool? servicedllismd5inwhitelist = default(bool?), bool? servicepathsignatureexists = default(bool?), bool? servicepathsignatureverified = default(bool?), string servicepathsignaturedescription = null, string servicepathcertificateissuer = null, string servicepathcertificatesubject = null, bool? servicedllsignatureexists = default(bool?), bool? servicedllsignatureverified = default(bool?), string servicedllsignaturedescription = null, string servicedllcertificateissuer = null, string servicedllcertificatesubject = null)
        {
            // Unlike InsertService, @id is bound from this incremented counter before the strategy
            // runs.
            long rv = CurrentPersistenceItemsID += 1;
            long itemSumID = 0;

			InsertPersistenceItemsCommand.Parameters["@id"].Value = rv;
			InsertPersistenceItemsCommand.Parameters["@persistencetype"].Value = persistencetype;
			InsertPersistenceItemsCommand.Parameters["@linkfilepath"].Value = linkfilepath;
			InsertPersistenceItemsCommand.Parameters["@hasfile"].Value = hasfile;
			InsertPersistenceItemsCommand.Parameters["@hasregistry"].Value = hasreg;
			InsertPersistenceItemsCommand.Parameters["@hasservice"].Value = hasservice;
			// Placeholder 0; the strategy reports the real item summary ID through itemSumID.
			InsertPersistenceItemsCommand.Parameters["@itemsummaryid"].Value = itemSumID;

			InsertPersistenceItemsCommand.Parameters["@regpath"].Value = regpath;
			InsertPersistenceItemsCommand.Parameters["@regmodified"].Value = regmodified;
			InsertPersistenceItemsCommand.Parameters["@regowner"].Value = regowner;
			InsertPersistenceItemsCommand.Parameters["@regcontext"].Value = regcontext;
			InsertPersistenceItemsCommand.Parameters["@regtext"].Value = regtext;
			InsertPersistenceItemsCommand.Parameters["@regvalue"].Value = regvalue;

			InsertPersistenceItemsCommand.Parameters["@filepath"].Value = filepath;
			InsertPersistenceItemsCommand.Parameters["@fileowner"].Value = fileowner;
			InsertPersistenceItemsCommand.Parameters["@filemd5"].Value = filemd5sum;
			InsertPersistenceItemsCommand.Parameters["@filesha1"].Value = filesha1sum;
			InsertPersistenceItemsCommand.Parameters["@filesha256"].Value = filesha256sum;
			InsertPersistenceItemsCommand.Parameters["@fileismd5inwhitelist"].Value = fileismd5inwhitelist;
			InsertPersistenceItemsCommand.Parameters["@filecreated"].Value = filecreated;
			InsertPersistenceItemsCommand.Parameters["@fileaccessed"].Value = fileaccessed;
			InsertPersistenceItemsCommand.Parameters["@filemodified"].Value = filemodified;
			InsertPersistenceItemsCommand.Parameters["@filechanged"].Value = filechanged;
			InsertPersistenceItemsCommand.Parameters["@filesignatureexists"].Value = filesignatureexists;
			InsertPersistenceItemsCommand.Parameters["@filesignatureverified"].Value = filesignatureverified;
			InsertPersistenceItemsCommand.Parameters["@filesignaturedescription"].Value = filesignaturedescription;
			InsertPersistenceItemsCommand.Parameters["@filecertificateissuer"].Value = filecertificateissuer;
			InsertPersistenceItemsCommand.Parameters["@filecertificatesubject"].Value = filecertificatesubject;

			InsertPersistenceItemsCommand.Parameters["@servicename"].Value = servicename;
			InsertPersistenceItemsCommand.Parameters["@servicedescriptivename"].Value = servicedescriptivename;
			InsertPersistenceItemsCommand.Parameters["@servicepath"].Value = servicepath;
			InsertPersistenceItemsCommand.Parameters["@servicearguments"].Value = servicearguments;
			InsertPersistenceItemsCommand.Parameters["@servicestatus"].Value = servicestatus;
			InsertPersistenceItemsCommand.Parameters["@servicemode"].Value = servicemode;
			InsertPersistenceItemsCommand.Parameters["@servicedll"].Value = servicedll;
			InsertPersistenceItemsCommand.Parameters["@servicestartedas"].Value = servicestartedas;
			InsertPersistenceItemsCommand.Parameters["@servicepathmd5"].Value = servicepathmd5sum;
			InsertPersistenceItemsCommand.Parameters["@servicepathsha1"].Value = servicepathsha1sum;
			InsertPersistenceItemsCommand.Parameters["@servicepathsha256"].Value = servicepathsha256sum;
			InsertPersistenceItemsCommand.Parameters["@servicepathismd5inwhitelist"].Value = servicepathismd5inwhitelist;
			InsertPersistenceItemsCommand.Parameters["@servicedllmd5"].Value = servicedllmd5sum;
			InsertPersistenceItemsCommand.Parameters["@servicedllsha1"].Value = servicedllsha1sum;
			InsertPersistenceItemsCommand.Parameters["@servicedllsha256"].Value = servicedllsha256sum;
			InsertPersistenceItemsCommand.Parameters["@servicedllismd5inwhitelist"].Value = servicedllismd5inwhitelist;
			InsertPersistenceItemsCommand.Parameters["@servicepathsignatureexists"].Value = servicepathsignatureexists;
			InsertPersistenceItemsCommand.Parameters["@servicepathsignatureverified"].Value = servicepathsignatureverified;
			InsertPersistenceItemsCommand.Parameters["@servicepathsignaturedescription"].Value = servicepathsignaturedescription;
			InsertPersistenceItemsCommand.Parameters["@servicepathcertificateissuer"].Value = servicepathcertificateissuer;
			InsertPersistenceItemsCommand.Parameters["@servicepathcertificatesubject"].Value = servicepathcertificatesubject;
			InsertPersistenceItemsCommand.Parameters["@servicedllsignatureexists"].Value = servicedllsignatureexists;
			InsertPersistenceItemsCommand.Parameters["@servicedllsignatureverified"].Value = servicedllsignatureverified;
			InsertPersistenceItemsCommand.Parameters["@servicedllsignaturedescription"].Value = servicedllsignaturedescription;
			InsertPersistenceItemsCommand.Parameters["@servicedllcertificateissuer"].Value = servicedllcertificateissuer;
			InsertPersistenceItemsCommand.Parameters["@servicedllcertificatesubject"].Value = servicedllcertificatesubject;

            // The strategy receives the already incremented counter, the fully bound command,
            // InsertItemSummary and the summary. Its return value replaces
            // CurrentPersistenceItemsID.
            CurrentPersistenceItemsID = StrategyLookup["InsertPersistenceItemsStrat"].InsertWithBloomFilter(CurrentPersistenceItemsID, InsertPersistenceItemsCommand, InsertItemSummary, summary, out itemSumID, this);


            // The returned ID is the counter as left by the strategy rather than rv, the value
            // bound to @id.
            return CurrentPersistenceItemsID;
        }

        /// <summary>
        /// Built on first read and stored under InsertPersistenceRelationsCommand.
        /// </summary>
        private SQLiteCommand InsertPersistenceRelationsCommand
        {
            get
            {
                if(!CommandLookup.ContainsKey("InsertPersistenceRelationsCommand"))
                {
                    InitializeInsertPersistenceRelationCommand();
                }
                return CommandLookup["InsertPersistenceRelationsCommand"];
            }
        }

        /// <summary>
        /// Builds a five-column insert linking a persistence item ID to file, service and registry
        /// IDs; no column comparisons are set.
        /// </summary>
        private void InitializeInsertPersistenceRelationCommand()
        {
            if(Connection == null) { return; }

            SQLiteCommand cmd = this.Connection.CreateCommand();
            sqlMergeStrat strat = new sqlMergeStrat();
            strat.TargetTable = "PersistenceRelations";
            strat.MergeComparisons = new List<EqualityMergeRule>();

            String columnHeaders = "ID, FileID, ServiceID, RegistryID, PersistenceID";
            cmd.CommandText = strat.MakeInsertCommandText(columnHeaders);
            
            strat.addParams(cmd);

            strat.Init(null);

            CommandLookup.Add("InsertPersistenceRelationsCommand", cmd);
            StrategyLookup.Add("InsertPersistenceRelationsStrat", strat);
        }

        /// <summary>
        /// Records one link row and returns its new ID. Any of the four IDs may be null, for
        /// example only registryid and persid set with fileid and serviceid null.
        /// </summary>
        public long InsertPersistenceRelation(long? fileid, long? serviceid, long? registryid, long? persid)
        {
            // Advanced and captured in one step, so the returned ID always equals the @id just
            // bound.
            long rv = CurrentPersistenceRelationsID += 1;
            InsertPersistenceRelationsCommand.Parameters["@id"].Value = rv;
            InsertPersistenceRelationsCommand.Parameters["@fileid"].Value = fileid;
            InsertPersistenceRelationsCommand.Parameters["@serviceid"].Value = serviceid;
            InsertPersistenceRelationsCommand.Parameters["@registryid"].Value = registryid;
            InsertPersistenceRelationsCommand.Parameters["@persistenceid"].Value = persid;

            // Executed directly; the InsertPersistenceRelationsStrat registered by the initializer
            // is not used here.
            InsertPersistenceRelationsCommand.ExecuteNonQuery();
            return rv;
        }

		/// <summary>
		/// Same lazy pattern: the first read calls InitializeInsertAgentEventItemCommand, and later
		/// reads reuse the stored command.
		/// </summary>
		private SQLiteCommand InsertAgentEventItemCommand
        {
            get
            {
                if(!CommandLookup.ContainsKey("InsertAgentEventItemCommand"))
                {
                    InitializeInsertAgentEventItemCommand();
                }
                return CommandLookup["InsertAgentEventItemCommand"];
            }
        }
    }
}
