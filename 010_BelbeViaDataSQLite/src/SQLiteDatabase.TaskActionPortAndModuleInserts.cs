/*
 * Builds and runs the parameterized SQLite inserts for task actions, network ports and loaded
 * modules, and prepares the insert for drivers. Task actions are written directly: the next ID
 * comes from an in-memory counter, and one shared command is filled and executed. Ports, modules
 * and drivers each get a sqlMergeStrat, built the first time a private command property is read.
 * Each command and its strategy are stored under separate keys in CommandLookup and
 * StrategyLookup. The port and module insert methods fill the shared command's parameters. They
 * then pass the command, the current ID counter, the summary and InsertItemSummary to
 * InsertWithBloomFilter, and its returned ID becomes the new counter value.
 */
using System;
using System.Data.SQLite;
using System.Data.Common;
using System.Collections.Generic;
using System.ComponentModel;
using log4net;
using System.ServiceProcess;
using System.Security.Cryptography.X509Certificates;
using System.Management;
using BelbeVia.Data;

namespace BelbeVia.Data.SQLite
{
    public partial class SQLiteDatabase : IDatabaseInterface, INotifyPropertyChanging, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Inserts a "task action", which can be a program execution, email, or COM Object instantiation, etc
        /// </summary>
        /// <returns>Unique ID created for the taskaction</returns>
        public long InsertTaskAction(
            string actiontype = null,
            string comclassid = null,
            string comdata = null,
            string emailattachments = null,
            string emailbcc = null,
            string emailbody = null,
            string emailcc = null,
            string emailfrom = null,
            string emailreplyto = null,
            string emailserver = null,
            string emailsubject = null,
            string emailto = null,
            string execarguments = null,
            string execprogrammd5sum = null,
            string execprogrampath = null,
            string execprogramsha1sum = null,
            string execprogramsha256sum = null,
            string execworkingdirectory = null,
            string showmessagebody = null,
            string showmessagetitle = null,
            bool? signatureexists = null,
            bool? signatureverified = null,
            string signaturedescription = null,
            string certificateissuer = null,
            string certificatesubject = null,
            long? taskid = null
            )
        {
            // Pre-increment reserves the ID before the insert runs: with CurrentTaskActionsID at
            // 7, this row gets 8 and the counter stays at 8. Because the counter moves first, an
            // exception from ExecuteNonQuery leaves that ID consumed and unused.
            long myid = ++CurrentTaskActionsID;

            //args
            InsertTaskActionsCommand.Parameters["@id"].Value = myid;

            // The same command object is reused on every call, so each parameter is reassigned on
            // every insert. Null arguments are passed through as the parameter value rather than
            // skipped.
            InsertTaskActionsCommand.Parameters["@actiontype"].Value = actiontype;
            InsertTaskActionsCommand.Parameters["@comclassid"].Value = comclassid;

            InsertTaskActionsCommand.Parameters["@comdata"].Value = comdata;

            InsertTaskActionsCommand.Parameters["@emailattachments"].Value = emailattachments;
            InsertTaskActionsCommand.Parameters["@emailbcc"].Value = emailbcc;
            InsertTaskActionsCommand.Parameters["@emailbody"].Value = emailbody;
            InsertTaskActionsCommand.Parameters["@emailcc"].Value = emailcc;
            InsertTaskActionsCommand.Parameters["@emailfrom"].Value = emailfrom;
            InsertTaskActionsCommand.Parameters["@emailreplyto"].Value = emailreplyto;
            InsertTaskActionsCommand.Parameters["@emailserver"].Value = emailserver;
            InsertTaskActionsCommand.Parameters["@emailsubject"].Value = emailsubject;
            InsertTaskActionsCommand.Parameters["@emailto"].Value = emailto;

            InsertTaskActionsCommand.Parameters["@execarguments"].Value = execarguments;
            // The three hash arguments map to the shorter @md5, @sha1 and @sha256 parameter names,
            // not to names built from the argument names.
            InsertTaskActionsCommand.Parameters["@md5"].Value = execprogrammd5sum;
            InsertTaskActionsCommand.Parameters["@sha1"].Value = execprogramsha1sum;
            InsertTaskActionsCommand.Parameters["@sha256"].Value = execprogramsha256sum;
            // The whitelist flag is not taken from the caller; every task action is stored with it
            // set to false.
            InsertTaskActionsCommand.Parameters["@ismd5inwhitelist"].Value = false;
            InsertTaskActionsCommand.Parameters["@execprogrampath"].Value = execprogrampath;
            InsertTaskActionsCommand.Parameters["@execworkingdirectory"].Value = execworkingdirectory;

            InsertTaskActionsCommand.Parameters["@showmessagebody"].Value = showmessagebody;
            InsertTaskActionsCommand.Parameters["@showmessagetitle"].Value = showmessagetitle;

            InsertTaskActionsCommand.Parameters["@signatureexists"].Value = signatureexists;
            InsertTaskActionsCommand.Parameters["@signatureverified"].Value = signatureverified;
            InsertTaskActionsCommand.Parameters["@signaturedescription"].Value = signaturedescription;
            InsertTaskActionsCommand.Parameters["@certificateissuer"].Value = certificateissuer;
            InsertTaskActionsCommand.Parameters["@certificatesubject"].Value = certificatesubject;

            InsertTaskActionsCommand.Parameters["@taskid"].Value = taskid;

            //exec
            InsertTaskActionsCommand.ExecuteNonQuery();
            // The returned ID is the counter value chosen above, not one read back from the
            // database.
            return myid;
        }

        private void InitializeInsertPortItemCommand()
        {
            // With no Connection the method returns before registering anything, so the
            // InsertPortItemCommand getter's lookup right after finds no entry for its key.
            if (Connection == null) return;
            SQLiteCommand cmd = Connection.CreateCommand();

            // The strategy holds the target table, the insert column list and the merge rules for
            // Ports. It is kept in StrategyLookup so that InsertPortItem can reach it by the key
            // InsertPortItemStrat.
            sqlMergeStrat insertPortItemStrat = new sqlMergeStrat();

            //Defines the name of the target table we're inserting into.
            insertPortItemStrat.TargetTable = "Ports";

            //Set up equalities
            insertPortItemStrat.MergeComparisons = new List<EqualityMergeRule>();
            //These dictate what is and isn't considered an equal

            //initialize the non query command text itself

            string insertFieldNames = " ID, LocalAddress, LocalPort, RemoteAddress, RemotePort, Protocol, PortState, Created, PortPID, PortProcessName, PortProcessPath, ProcessID, ItemSummaryID ";
            // The strategy turns the column list into the SQL text. The insert methods then
            // address parameters as '@' plus the lowercase column name, such as @localport for
            // LocalPort.
            cmd.CommandText = insertPortItemStrat.MakeInsertCommandText(insertFieldNames);

            // addParams creates the command's parameters through the strategy, after the command
            // text has been set.
            insertPortItemStrat.addParams(cmd);

            //define merge criteria by name of the parameter
            insertPortItemStrat.MergeComparisons.Add(new EqualityMergeRule("PortProcessPath", false));
            // Merge rules name columns, not '@' parameters. Five columns are registered for
            // comparison: process path, protocol, local port, creation time and PID. The local and
            // remote addresses, remote port, state and process name are not among them.
            insertPortItemStrat.MergeComparisons.Add(new EqualityMergeRule("Protocol", false));
            insertPortItemStrat.MergeComparisons.Add(new EqualityMergeRule("LocalPort", false));
            insertPortItemStrat.MergeComparisons.Add(new EqualityMergeRule("Created", false));
            insertPortItemStrat.MergeComparisons.Add(new EqualityMergeRule("PortPID", false));
            // Init is called only after all five merge rules have been added.
            insertPortItemStrat.Init(null);
            

            // Commands and strategies use different keys, InsertPortItemCommand and
            // InsertPortItemStrat, in separate lookups.
            CommandLookup.Add("InsertPortItemCommand", cmd);
            StrategyLookup.Add("InsertPortItemStrat", insertPortItemStrat);
        }
        private SQLiteCommand InsertPortItemCommand
        {
            get
            {
                //Initialize if needed
                if (!CommandLookup.ContainsKey("InsertPortItemCommand"))
                {
                    // The ContainsKey check keeps initialization to once per key, so the Add calls
                    // are not repeated for the same name on later reads.
                    InitializeInsertPortItemCommand();
                }
                return CommandLookup["InsertPortItemCommand"];
            }
        }
       
        /// <summary>
        /// Inserts a network port entry.
        /// </summary>
        /// <returns>Unique ID created for the port item</returns>
        public long InsertPortItem(
           ItemSummary summary,
           string localIP = null,
           long? localPort = null,
           string remoteIP = null,
           long? remotePort = null,
           string protocol = null,
           string state = null,
           DateTime? created = null,
           long? pid = null,
           string proc = null,
           string path = null,
           long? processid = null)
        {
            // The counter is advanced before the merge and passed in as the candidate ID, and the
            // value InsertWithBloomFilter returns then replaces it. For example, with
            // CurrentPortItemID at 41, 42 is offered, and whatever comes back is stored and
            // returned.
            ++CurrentPortItemID;
            // myid starts at 0 and is written into @itemsummaryid before the strategy call. The
            // out argument of that call then overwrites myid.
            long myid = 0;
            
            // The first read of InsertPortItemCommand triggers initialization, which also
            // registers InsertPortItemStrat. The StrategyLookup read further down depends on this
            // getter having run first.
            InsertPortItemCommand.Parameters["@localaddress"].Value = localIP;
            InsertPortItemCommand.Parameters["@localport"].Value = localPort;
            InsertPortItemCommand.Parameters["@remoteaddress"].Value = remoteIP;
            InsertPortItemCommand.Parameters["@remoteport"].Value = remotePort;
            InsertPortItemCommand.Parameters["@protocol"].Value = protocol;
            InsertPortItemCommand.Parameters["@portstate"].Value = state;
            InsertPortItemCommand.Parameters["@created"].Value = created;
            InsertPortItemCommand.Parameters["@portpid"].Value = pid;
            InsertPortItemCommand.Parameters["@portprocessname"].Value = proc;
            InsertPortItemCommand.Parameters["@portprocesspath"].Value = path;
            InsertPortItemCommand.Parameters["@processid"].Value = processid;
            InsertPortItemCommand.Parameters["@itemsummaryid"].Value = myid;

            // The strategy receives the shared command, the summary, InsertItemSummary as a
            // delegate and this database; @id is not assigned in this method.
            CurrentPortItemID = StrategyLookup["InsertPortItemStrat"].InsertWithBloomFilter(CurrentPortItemID, InsertPortItemCommand,
                new sqlMergeStrat.DSummaryInsertion(InsertItemSummary), 
                summary, out myid, this);

            // A timeline entry is written only when a creation time was supplied. It is tagged
            // Port/CreationTime and linked through the myid value the strategy returned via out.
            if (created.HasValue == true)
            {
                InsertTimelineItem(created, "Port/CreationTime", myid);
            }

            // The result is the counter as set by the strategy, not myid.
            return CurrentPortItemID;
        }

        private void InitializeInsertModuleCommand()
        {
            // As with ports, a null Connection leaves nothing registered under
            // InsertModulesCommand or InsertModulesStrat.
            if (Connection == null) return;
            SQLiteCommand cmd = Connection.CreateCommand();

            sqlMergeStrat insertModulesStrat = new sqlMergeStrat();

            //Defines the name of the target table we're inserting into.
            insertModulesStrat.TargetTable = "Modules";

            //Set up equalities
            insertModulesStrat.MergeComparisons = new List<EqualityMergeRule>();
            //These dictate what is and isn't considered an equal

            //initialize the non query command text itself
            string insertFieldNames = "ID, ModuleName, ModulePath, ModuleSize, ModuleSizeAsDisplayed, ModuleAddress, ModuleAddressAsDisplayed, ModuleBase, ModuleBaseAsDisplayed, ModuleInit, ModuleInitAsDisplayed, ItemSummaryID";
            cmd.CommandText = insertModulesStrat.MakeInsertCommandText(insertFieldNames);

            insertModulesStrat.addParams(cmd);

            // No merge rules are added for Modules, so Init runs with an empty MergeComparisons
            // list.
            insertModulesStrat.Init(null);
            

            CommandLookup.Add("InsertModulesCommand", cmd);
            StrategyLookup.Add("InsertModulesStrat", insertModulesStrat);

        }
        private SQLiteCommand InsertModulesCommand
        {
            get
            {
                //Initialize if needed
                if (!CommandLookup.ContainsKey("InsertModulesCommand"))
                {
                    // Builds both the command and InsertModulesStrat on first access, in the same
                    // way as the port command.
                    InitializeInsertModuleCommand();
                }

                return CommandLookup["InsertModulesCommand"];
            }
        }

        public long InsertModule(
            ItemSummary summary,
            string modulename = null,
            string modulepath = null,
            long? modulesize = null,
            string modulesizedisplay = null,
            long? moduleaddress = null,
            string moduleaddressdisplay = null,
            long? modulebase = null,
            string modulebasedisplay = null,
            long? moduleinit = null,
            string moduleinitdisplay = null)
        {
            // Same ID flow as InsertPortItem: the counter is bumped, offered to
            // InsertWithBloomFilter and replaced by its return value.
            ++CurrentModulesID;
            // Like myid in InsertPortItem, this starts at 0 and is overwritten by the strategy's
            // out argument. This method does not use it after the call.
            long myitemsummaryid = 0;
            
            // Reading InsertModulesCommand here also registers InsertModulesStrat, which the
            // lookup at the strategy call needs.
            InsertModulesCommand.Parameters["@modulename"].Value = modulename;
            InsertModulesCommand.Parameters["@modulepath"].Value = modulepath;
            InsertModulesCommand.Parameters["@modulesize"].Value = modulesize;
            InsertModulesCommand.Parameters["@modulesizeasdisplayed"].Value = modulesizedisplay;
            InsertModulesCommand.Parameters["@moduleaddress"].Value = moduleaddress;
            InsertModulesCommand.Parameters["@moduleaddressasdisplayed"].Value = moduleaddressdisplay;
            InsertModulesCommand.Parameters["@modulebase"].Value = modulebase;
            InsertModulesCommand.Parameters["@modulebaseasdisplayed"].Value = modulebasedisplay;
            InsertModulesCommand.Parameters["@moduleinit"].Value = moduleinit;
            InsertModulesCommand.Parameters["@moduleinitasdisplayed"].Value = moduleinitdisplay;
            InsertModulesCommand.Parameters["@itemsummaryid"].Value = myitemsummaryid;

            CurrentModulesID = StrategyLookup["InsertModulesStrat"].InsertWithBloomFilter(CurrentModulesID, InsertModulesCommand,
                new sqlMergeStrat.DSummaryInsertion(InsertItemSummary),
                summary, out myitemsummaryid, this);

            // Unlike ports, modules get no timeline entry; the counter value set by the strategy
            // is returned.
            return CurrentModulesID;
        }

        private void InitializeInsertDriverCommand()
        {
            if (Connection == null) return;
            SQLiteCommand cmd = Connection.CreateCommand();

            sqlMergeStrat insertDriversStrat = new sqlMergeStrat();

            //Defines the name of the target table we're inserting into.
            insertDriversStrat.TargetTable = "Drivers";

            //Set up equalities
            insertDriversStrat.MergeComparisons = new List<EqualityMergeRule>();
            //These dictate what is and isn't considered an equal

            //initialize the non query command text itself
            string insertFieldNames = " ID, DriverName, MD5, SHA1, SHA256, IsMD5InWhitelist, SignatureExists, SignatureVerified, SignatureDescription, CertificateIssuer, CertificateSubject, DriverInit, DriverObjectAddress, DriverStartIO, DriverUnload, ImageBase, ImageSize, IRPMJCleanup, IRPMJClose, IRPMJCreate, IRPMJCreateMailslot, IRPMJCreateNamedPipe, IRPMJDeviceChange, IRPMJDeviceControl, IRPMJDirectoryControl, IRPMJFileSystemControl, IRPMJFlushBuffers, IRPMJInternalDeviceControl, IRPMJLockControl, IRPMJPNP, IRPMJPower, IRPMJQueryInformation, IRPMJQueryQuota, IRPMJQuerySecurity, IRPMJQueryVolumeInformation, IRPMJRead, IRPMJSetEA, IRPMJSetInformation, IRPMJSetQuota, IRPMJSetSecurity, IRPMJSetVolumeInformation, IRPMJShutdown, IRPMJSystemControl, IRPMJWrite, IRPMJQueryEA, DriverInitAsDisplayed, DriverObjectAddressAsDisplayed, DriverStartIOAsDisplayed, DriverUnloadAsDisplayed, ImageBaseAsDisplayed, ImageSizeAsDisplayed, IRPMJCleanupAsDisplayed, IRPMJCloseAsDisplayed, IRPMJCreateAsDisplayed, IRPMJCreateMailslotAsDisplayed, IRPMJCreateNamedPipeAsDisplayed, IRPMJDeviceChangeAsDisplayed, IRPMJDeviceControlAsDisplayed, IRPMJDirectoryControlAsDisplayed, IRPMJFileSystemControlAsDisplayed, IRPMJFlushBuffersAsDisplayed, IRPMJInternalDeviceControlAsDisplayed, IRPMJLockControlAsDisplayed, IRPMJPNPAsDisplayed, IRPMJPowerAsDisplayed, IRPMJQueryInformationAsDisplayed, IRPMJQueryQuotaAsDisplayed, IRPMJQuerySecurityAsDisplayed, IRPMJQueryVolumeInformationAsDisplayed, IRPMJReadAsDisplayed, IRPMJSetEAAsDisplayed, IRPMJSetInformationAsDisplayed, IRPMJSetQuotaAsDisplayed, IRPMJSetSecurityAsDisplayed, IRPMJSetVolumeInformationAsDisplayed, IRPMJShutdownAsDisplayed, IRPMJSystemControlAsDisplayed, IRPMJWriteAsDisplayed, IRPMJQueryEAAsDisplayed, Constituents, MasterItemID";           
            // The Drivers columns end with Constituents and MasterItemID rather than
            // ItemSummaryID, and each address or size field has an AsDisplayed companion column.
            cmd.CommandText = insertDriversStrat.MakeInsertCommandText(insertFieldNames);
            
            insertDriversStrat.addParams(cmd);

            // Drivers are compared on name and MD5 only, and these rules are added after addParams
            // and before Init, as with ports.
            insertDriversStrat.MergeComparisons.Add(new EqualityMergeRule("DriverName", false));
            insertDriversStrat.MergeComparisons.Add(new EqualityMergeRule("MD5", false));

            insertDriversStrat.Init(null);
            

            // The driver command and strategy are registered under InsertDriversCommand and
            // InsertDriversStrat, following the same naming split as the other tables.
            CommandLookup.Add("InsertDriversCommand", cmd);
            StrategyLookup.Add("InsertDriversStrat", insertDriversStrat);
        }
        private SQLiteCommand InsertDriversCommand
        {
            get
            {
                //Initialize if needed
                if (!CommandLookup.ContainsKey("InsertDriversCommand"))
                {
                    // First access builds both the driver command and InsertDriversStrat. A null
                    // Connection leaves the lookup below without an entry.
                    InitializeInsertDriverCommand();
                }

                return CommandLookup["InsertDriversCommand"];
            }
        }
    }
}
