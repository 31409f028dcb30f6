/*
 * Reads collector XML files and writes their items into the open audit database. A generator name
 * picks a per-item handler delegate, and LoadAuditFile streams the file's item list through that
 * handler inside one transaction. Each handler casts the untyped item to its expected model type,
 * builds an ItemSummary row for list views, inserts the detail row, and then inserts child rows
 * keyed by the returned id. Agent-inspector events arrive as name-keyed detail bags and are typed
 * through ExtrapolateValueIfTypeNotAvailable before insertion. Every public loader requires
 * Database to be open and reports failure through its return value, rolling back the transaction
 * rather than throwing.
 */
#region using

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

using ElleRia.Converters;
using ElleRia.Utils;

using log4net;
using BelbeVia.Data.FentaLio.Properties;
using BelbeVia.Data.SQLite;

#endregion

namespace BelbeVia.Data.AuditData
{
    /// <summary>
    /// Loader that maps parsed audit, issue, module-information and alert data onto Database insert
    /// calls. The constructor prepares the shared data utility, the process-wide data-format table
    /// and the two converters that every handler uses to build display strings. Disposing clears
    /// the database's hash maps.
    /// </summary>
    public class AuditDataLoader : AuditDataLoaderBase, IDisposable
    {
        //  Static Data
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Created on first read of AuditDataFactory and then shared by every loader instance in
        /// the process.
        /// </summary>
        private static IAuditDataFactory auditDataFactory = null;
        /// <summary>
        /// Process-wide marker for LoadDataFormats, so the data-format table is initialized at most
        /// once however many loaders are constructed.
        /// </summary>
        private static bool DataFormatsLoaded = false;
        //	Members
        private bool disposed = false;

        /// <summary>
        /// Lazily built factory. The first caller creates an AuditDataFactory, and every later call
        /// returns that same instance.
        /// </summary>
        public static IAuditDataFactory AuditDataFactory
        {
            get
            {
                // The null test is the only guard. A factory assigned through the backing field
                // before this point would be kept and reused as-is.
                if(auditDataFactory == null)
                    auditDataFactory = new AuditDataFactory();
                return auditDataFactory;
            }
        }

        //  Properties
        private IDataUtility dataUtility = null;
        /// <summary>
        /// Utility object obtained from the factory in the constructor. The setter raises change
        /// notifications, so bound listeners see replacements.
        /// </summary>
        public IDataUtility DataUtility
        {
            get { return this.dataUtility; }
            set
            {
                // Assigning the same reference again raises no notification. A different value
                // raises the changing event before the field is written and the changed event
                // after it.
                if(value != this.dataUtility)
                {
                    OnPropertyChanging("DataUtility");
                    this.dataUtility = value;
                    OnPropertyChanged("DataUtility");
                }
            }
        }

        //  Private Methods

        [DebuggerStepThrough]
        private void LoadDataFormats()
        {
            // Runs its body only while the static flag is still false. Later constructions skip
            // the slow table load completely.
            if(false == DataFormatsLoaded)
            {
                //  This is slow, so only do it once per process
                // ReSharper disable StringLiteralTypo
                var dataFormatsFile = AssemblyUtils.GetPathRelativeToApplication(Settings.Default.DataFormatsFile);
                // ReSharper restore StringLiteralTypo
                if(!string.IsNullOrEmpty(dataFormatsFile) && File.Exists(dataFormatsFile))
                    Quarizo.DataFormat.InitializeKnownMimeTypesFromDataFormatsDatabase(dataFormatsFile);
                else
                    Quarizo.DataFormat.InitializeKnownMimeTypesFromDataFormatsDatabase();
                // The flag is set only after initialization returns. If either initialization call
                // throws, the flag stays false and the next constructor attempts the load again.
                DataFormatsLoaded = true;
            }
        }

        /// <summary>
        /// Formatter for byte counts. Handlers call its Convert with a raw size and use the result
        /// as the human-readable companion of the numeric column, cast with "as string", so a
        /// non-string result is stored as null.
        /// </summary>
        private FormattedByteSizeConverter byteConverter = null;
        /// <summary>
        /// Must be set before any handler runs, because sizes in system, file, PE, registry,
        /// prefetch, disk and other records are formatted through it without a null check.
        /// </summary>
        public FormattedByteSizeConverter ByteConverter
        {
            get { return this.byteConverter; }
            set
            {
                if(value != this.byteConverter)
                {
                    OnPropertyChanging("ByteConverter");
                    this.byteConverter = value;
                    OnPropertyChanged("ByteConverter");
                }
            }
        }

        /// <summary>
        /// Formatter for addresses, offsets, masks and similar numbers. Handlers store its string
        /// output next to the raw value, cast to long? where the column is numeric.
        /// </summary>
        private HexConverter hexConverter = null;
        /// <summary>
        /// Same change-notification pattern as ByteConverter. Handlers dereference it directly, so
        /// it must not be null while items are loading.
        /// </summary>
        public HexConverter HexConverter
        {
            get { return this.hexConverter; }
            set
            {
                if(value != this.hexConverter)
                {
                    OnPropertyChanging("HexConverter");
                    this.hexConverter = value;
                    OnPropertyChanged("HexConverter");
                }
            }
        }
        /// <summary>
        /// Creates fresh converters. Because the property setters raise notifications, listeners
        /// observe both assignments.
        /// </summary>
        private void InitializeConverters()
        {
            // ShowInBytes is turned off here, so the byte converter uses its alternate size
            // formatting rather than a plain byte count; every handler's formatted-size column
            // follows this choice.
            ByteConverter = new FormattedByteSizeConverter {ShowInBytes = false};

            HexConverter = new HexConverter();
        }
        //  Constructor
        public AuditDataLoader()
        {
            // Construction order matters. The data utility comes from the shared factory, the
            // data-format table is loaded once per process, and the converters are created last.
            // No handler may run before the converters exist.
            DataUtility = AuditDataFactory.GetDataUtility();
            // Only the first loader in a process does the file lookup and table initialization.
            // Later loaders return from this call at once.
            LoadDataFormats();
            InitializeConverters();
        }
        #region IDisposable Members

        /// <summary>
        /// Public dispose entry point. It performs the managed cleanup and then tells the garbage
        /// collector that finalization is not needed for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Standard dispose pattern. The disposing flag separates an explicit Dispose call from
        /// other callers, and the disposed field makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(this.disposed)
                return;
            if(disposing)
            {
                // Cleanup runs only when disposing is true. It assumes Database is still set,
                // since no null check is made here.
                Database.ClearStratHashMaps();
            }
            // Set in either case, so a second Dispose call or any later call returns at the first
            // check.
            this.disposed = true;
        }
        #endregion
        //  Public Methods
        public override long LoadAuditFile(string file, string generator)
        {
            // Preconditions are checked before the try block. A missing file or a closed database
            // throws straight to the caller instead of producing a negative count.
            if(string.IsNullOrEmpty(file) || !File.Exists(file))
                throw new FileNotFoundException("File not found", file);
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            // Looks up the handler by generator name. The lookup is an exact, case-sensitive
            // string switch.
            var loadAuditItemDelegate =
                FindLoadAuditItemDelegateByGenerator(generator);
            // Unrecognized generators return 0 without opening a transaction or reading the file.
            // A failure before the first item also ends with 0 (negated zero), so callers cannot
            // tell these two outcomes apart by value.
            if(loadAuditItemDelegate == null)
                return 0;
            // Counts items handed to the delegate, not rows written. Handlers insert child rows
            // too, and a state-agent event with no details is counted even though the handler
            // returns -1 without inserting.
            long rowsAdded = 0;
            try
            {
                // One transaction wraps the whole file, so every item's rows become visible
                // together on commit or disappear together on rollback.
                Database.BeginTransaction(true);
                // A fresh reader per file. DetectSchema must run on the positioned XmlReader
                // before ReadItemList enumerates the items.
                var apolloReader = new Quarizo.FentaLioReader();
                using(var streamReader = new StreamReader(file))
                using(var reader = XmlReader.Create(streamReader))
                {
                    // MoveToContent skips the declaration, comments and whitespace, so schema
                    // detection sees the root element.
                    reader.MoveToContent();
                    apolloReader.DetectSchema(reader);
                    // Items are pulled lazily while the stream is open. A parse error mid-file
                    // surfaces here, inside the try, as an exception from the enumeration.
                    foreach(var item in apolloReader.ReadItemList(reader))
                    {
                        // Cancellation is polled once per item. The item in progress finishes
                        // first, and the loop stops before the next one.
                        if(Cancelled)
                            break;
                        // Don't use reflection to invoke the item loaders; a delegate is used instead
                        loadAuditItemDelegate.Invoke(item);
                        // Incremented only after the handler returns, so an exception in item n
                        // leaves the count at n-1.
                        ++rowsAdded;
                    }
                }
                // A cancelled load rolls back everything, yet the method still returns the
                // positive number of items processed before the cancel.
                if(!Cancelled)
                    Database.CommitTransaction();
                else
                    Database.RollBackTransaction();
            }
            catch(Exception ex)
            {
                // Only the exception message is logged, at warning level, together with the file
                // path.
                log.WarnFormat("Problem encounted while loading {0}... {1}", file, ex.Message);
                // Partial results are kept only for large files. For example, failing after 250
                // items rolls back and returns -250, while failing after 150000 items commits
                // those rows and returns -150000.
                if(rowsAdded < 100000)
                    Database.RollBackTransaction();
                else
                    Database.CommitTransaction();
                // A negative return marks failure while still reporting how many items were
                // processed before it.
                rowsAdded *= -1;
            }
            // Positive means finished or cancelled, negative means failed after that many items,
            // and zero means nothing was loaded.
            return rowsAdded;
        }

        /// <summary>
        /// Same preconditions as LoadAuditFile, but every item goes through LoadIssueItem with the
        /// generator name, and the parsed issues are returned rather than counted.
        /// </summary>
        public override AuditIssues LoadIssuesFile(string file, string generator)
        {
            if(string.IsNullOrEmpty(file) || !File.Exists(file))
                throw new FileNotFoundException("File not found", file);
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            // Collects one AuditIssue per item in file order, each built by LoadIssueItem from the
            // same data it writes to the database.
            AuditIssues auditIssues = new AuditIssues();
            try
            {
                // The transaction is opened with false here, unlike the true used for audit files.
                // Everything this call inserts commits or rolls back as one unit.
                Database.BeginTransaction(false);
                var apolloReader = new Quarizo.FentaLioReader();
                using(var streamReader = new StreamReader(file))
                using(var reader = XmlReader.Create(streamReader))
                {
                    reader.MoveToContent();
                    apolloReader.DetectSchema(reader);
                    foreach(var item in apolloReader.ReadItemList(reader))
                    {
                        if(Cancelled)
                            break;
                        // LoadIssueItem throws when an item is not an issue or its level name has
                        // no matching AuditIssueLevel. Either exception abandons the whole file.
                        auditIssues.Add(LoadIssueItem(item, generator));
                    }
                }
                // When cancelled, the database inserts are rolled back but the issues read so far
                // are still returned to the caller.
                if(!Cancelled)
                    Database.CommitTransaction();
                else
                    Database.RollBackTransaction();
            }
            catch(Exception ex)
            {
                // On any failure the caller receives null instead of a partial list, and all
                // inserts are rolled back.
                auditIssues = null;
                log.WarnFormat("Problem encounted while loading {0}... {1}", file, ex.Message);
                Database.RollBackTransaction();
            }
            return auditIssues;
        }

        /// <summary>
        /// Writes the session description and its module list in one transaction. Returns true only
        /// when the transaction commits.
        /// </summary>
        public override bool LoadAuditInformation(IAuditInformation auditInformation)
        {
            if(auditInformation == null)
                throw new ApplicationException("No Audit Information provided");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            bool success = false;
            try
            {
                Database.BeginTransaction(false);
                // Updates the existing audit-information record with locations and the appliance
                // address rather than inserting a new one.
                Database.UpdateAuditInformation(auditInformation.CollectionType, auditInformation.AuditLocation,
                    auditInformation.MemoryImageLocation, auditInformation.AcquisitionsLocation,
                    auditInformation.ApplianceUri);
                // A null AuditModules is treated as no modules. The information update above is
                // still committed.
                if(auditInformation.AuditModules != null)
                {
                    // AuditModules holds lists in its Values. Every module from every list is
                    // inserted, in enumeration order.
                    foreach(var auditModuleList in auditInformation.AuditModules.Values)
                        foreach(var auditModule in auditModuleList)
                        {
                            // The returned module id ties each configuration row below to its
                            // module. Modules with the same generator are inserted separately.
                            var auditModuleID = Database.InsertAuditModule(auditModule.Generator,
                                auditModule.AuditItemsCount, auditModule.AuditFileLocation,
                                auditModule.IssuesFileLocation, auditModule.HasIssues, auditModule.SuppressAudit);
                            // Configuration entries are enumerated as SessionAuditModuleParameter,
                            // so any other element type throws an invalid cast, which the catch
                            // turns into a rollback and false.
                            if(auditModule.Configuration != null)
                                foreach(SessionAuditModuleParameter param in auditModule.Configuration)
                                    Database.InsertAuditModuleConfiguration(param.Name, param.Value, auditModuleID);
                        }
                }
                // A cancel that arrives before this check discards the whole update, including
                // modules already inserted.
                if(!Cancelled)
                {
                    success = true;
                    Database.CommitTransaction();
                }
                else
                    Database.RollBackTransaction();
            }
            catch(Exception ex)
            {
                // All errors, including database failures, are reduced to false after a warning
                // log and a rollback.
                success = false;
                log.WarnFormat("Problem encounted while loading Audit Information... {0}", ex.Message);
                Database.RollBackTransaction();
            }
            return success;
        }

        /// <summary>
        /// Maps a generator name to the single-argument handler for its items. Virtual, so a
        /// subclass can add generators or reroute them. Returns null for any name not listed, which
        /// LoadAuditFile treats as nothing to load.
        /// </summary>
        protected virtual LoadAuditItemDelegate FindLoadAuditItemDelegateByGenerator(string generator)
        {
            LoadAuditItemDelegate loadAuditItemDelegate = null;
            // Each handler with an overload (file, registry, service, port, volume) binds here
            // through its one-argument form, which is the form matching the delegate.
            switch(generator)
            {
            case "w32system":
                loadAuditItemDelegate = LoadSystemInformationAuditItem;
                break;
            // Several generator names share one handler because their items arrive as the same
            // model type.
            case "w32processes-API":
            case "w32processes-handle":
            case "w32processes-memory":
                loadAuditItemDelegate = LoadProcessAuditItem;
                break;
            case "w32apifiles":
            case "w32rawfiles":
                loadAuditItemDelegate = LoadFileAuditItem;
                break;
            case "w32registryapi":
            case "w32registryraw":
                loadAuditItemDelegate = LoadRegistryAuditItem;
                break;
            case "w32services":
                loadAuditItemDelegate = LoadServiceAuditItem;
                break;
            case "stateagentinspector":
                loadAuditItemDelegate = LoadStateAgentInspectorAuditItem;
                break;
            case "w32ports":
                loadAuditItemDelegate = LoadPortAuditItem;
                break;
            case "w32useraccounts":
                loadAuditItemDelegate = LoadUserAuditItem;
                break;
            case "w32eventlogs":
                loadAuditItemDelegate = LoadEventLogAuditItem;
                break;
            case "w32tasks":
                loadAuditItemDelegate = LoadTaskAuditItem;
                break;
            case "w32drivers-modulelist":
                loadAuditItemDelegate = LoadModuleAuditItem;
                break;
            case "w32drivers-signature":
                loadAuditItemDelegate = LoadDriverAuditItem;
                break;
            case "w32kernel-hookdetection":
                loadAuditItemDelegate = LoadHookAuditItem;
                break;
            case "w32network-dns":
                loadAuditItemDelegate = LoadDNSEntries;
                break;
            case "w32network-arp":
                loadAuditItemDelegate = LoadArpEntryItem;
                break;
            case "w32network-route":
                loadAuditItemDelegate = LoadRouteEntryItem;
                break;
            case "w32systemrestore":
                loadAuditItemDelegate = LoadSystemRestoreAuditItem;
                break;
            case "w32prefetch":
                loadAuditItemDelegate = LoadPrefetchAuditItem;
                break;
            case "w32disks":
                loadAuditItemDelegate = LoadDiskAuditItem;
                break;
            case "w32volumes":
                loadAuditItemDelegate = LoadVolumeAuditItem;
                break;
            case "w32hivelist":
                loadAuditItemDelegate = LoadHiveAuditItem;
                break;
            case "urlhistory":
                loadAuditItemDelegate = LoadURLHistoryAuditItem;
                break;
            case "filedownloadhistory":
                loadAuditItemDelegate = LoadFileDownloadHistory;
                break;
            case "cookiehistory":
                loadAuditItemDelegate = LoadCookieHistory;
                break;
            case "formhistory":
                loadAuditItemDelegate = LoadFormHistory;
                break;
            case "w32scripting-persistence":
                loadAuditItemDelegate = LoadPersistenceAuditItem;
                break;
            }
            // Null when no case matched, including for a null generator, since a switch on a null
            // string matches no case label.
            return loadAuditItemDelegate;
        }
        /// <summary>
        /// Inserts one issue row tagged with the generator and returns a matching in-memory
        /// AuditIssue. The stored row and the returned object carry the same fields.
        /// </summary>
        protected virtual AuditIssue LoadIssueItem(object item, string generator)
        {
            var issueItem = item as Quarizo.Model.Issue;
            if(issueItem == null)
                throw new ApplicationException("Not a valid issue");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            // The level goes to the database as its enum name string. A null Context is stored as
            // an empty string, and otherwise its ToString output is stored.
            Database.InsertAuditModuleIssue(generator, issueItem.Number, issueItem.Level.ToString(), issueItem.Summary,
                issueItem.Code, issueItem.Reference, issueItem.Context == null ? string.Empty : issueItem.Context.ToString(),
                issueItem.ContextSummary);
            // The model's level converts to AuditIssueLevel by name through Enum.Parse, so the two
            // enums must share member names; an unmatched name throws ArgumentException.
            return new AuditIssue
            {
                Number = issueItem.Number,
                Level = (AuditIssueLevel) Enum.Parse(typeof(AuditIssueLevel), issueItem.Level.ToString()),
                Summary = issueItem.Summary,
                Code = issueItem.Code,
                Reference = issueItem.Reference,
                Context = issueItem.Context == null ? string.Empty : issueItem.Context.ToString(),
                ContextSummary = issueItem.ContextSummary
            };
        }

        /// <summary>
        /// Stores the single system-information record and then the host's network adapters with
        /// their addresses, DHCP servers and gateways.
        /// </summary>
        protected virtual long LoadSystemInformationAuditItem(object item)
        {
            // BelbeVia.Data.SQLite.Database handles row creation and database transaction
            var auditSystemInformationItem = item as Quarizo.Apollo.SystemInfoItem;
            if(auditSystemInformationItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            // The returned row id is the parent key for every adapter inserted below. Both memory
            // totals are stored twice, raw and formatted by ByteConverter. A missing Bios block
            // passes nulls for both of its fields.
            var rowId = Database.InsertSystemInformationItem(
                new SQLiteDatabase.ItemSummary
                {
                    AuditType = AuditType.SystemInformation,
                    RowGUID = auditSystemInformationItem.ItemId,
                    Summary1 = auditSystemInformationItem.MachineName,
                    Summary2 = auditSystemInformationItem.Domain,
                    Summary3 = auditSystemInformationItem.OsString,
                    Summary4 = auditSystemInformationItem.OsBitness,
                    Username = auditSystemInformationItem.LoggedInUser
                }, auditSystemInformationItem.AvailablePhysicalMemory,
                ByteConverter.Convert(auditSystemInformationItem.AvailablePhysicalMemory, null, null, null) as string,
                auditSystemInformationItem.Bios != null ? auditSystemInformationItem.Bios.BiosDateString : null,
                auditSystemInformationItem.Bios != null ? auditSystemInformationItem.Bios.BiosVersion : null,
                auditSystemInformationItem.Domain, auditSystemInformationItem.Hostname, auditSystemInformationItem.InstallDate,
                auditSystemInformationItem.LoggedInUser, auditSystemInformationItem.MachineName,
                auditSystemInformationItem.OsBitness, auditSystemInformationItem.OsBuild, auditSystemInformationItem.OsString,
                auditSystemInformationItem.PatchLevel, auditSystemInformationItem.PrimaryNetworkAdapterMAC,
                auditSystemInformationItem.ProcessorIdentity, auditSystemInformationItem.ProcType,
                auditSystemInformationItem.ProductId, auditSystemInformationItem.ProductName,
                auditSystemInformationItem.RegisteredOrganization, auditSystemInformationItem.RegisteredOwner,
                auditSystemInformationItem.SystemDate, auditSystemInformationItem.SystemDirectory,
                auditSystemInformationItem.TimeZoneDST, auditSystemInformationItem.TimeZoneStandard,
                auditSystemInformationItem.TotalPhysicalMemory,
                ByteConverter.Convert(auditSystemInformationItem.TotalPhysicalMemory, null, null, null) as string,
                auditSystemInformationItem.UpTime, auditSystemInformationItem.LitmusScriptID,
                auditSystemInformationItem.ContainmentState, auditSystemInformationItem.ClockSkew,
                auditSystemInformationItem.StateAgentStatus,
                !string.IsNullOrEmpty(auditSystemInformationItem.PrimaryIPAddress)
                    ? auditSystemInformationItem.PrimaryIPAddress
                    : auditSystemInformationItem.PrimaryIPv4Address, auditSystemInformationItem.AppVersion,
                auditSystemInformationItem.AppConfigHash, auditSystemInformationItem.Drives,
                auditSystemInformationItem.LoggedOnUser);
            // Also insert any additional network connections
            if((auditSystemInformationItem.NetworkInfoList != null) &&
               (auditSystemInformationItem.NetworkInfoList.Count > 0))
                foreach(var networkInfo in auditSystemInformationItem.NetworkInfoList)
                {
                    // Each adapter gets its own id, which keys its IP addresses, DHCP servers and
                    // gateways.
                    var adapterId = Database.InsertNetworkAdapter(networkInfo.Adapter, networkInfo.Description,
                        networkInfo.DhcpLeaseExpires, networkInfo.DhcpLeaseObtained, networkInfo.MacAddress, rowId);
                    // The IPv4 address is stored when present, and otherwise the IPv6 address, in
                    // the same column. The subnet mask is passed either way.
                    if((networkInfo.IpInfoList != null) && (networkInfo.IpInfoList.Count > 0))
                        foreach(var ipInfo in networkInfo.IpInfoList)
                            Database.InsertNetworkAdapterIPAddress(
                                !string.IsNullOrEmpty(ipInfo.IpAddress) ? ipInfo.IpAddress : ipInfo.Ipv6Address,
                                ipInfo.SubnetMask, adapterId);
                    if((networkInfo.DhcpServerList != null) && (networkInfo.DhcpServerList.Count > 0))
                        foreach(var dhcpServer in networkInfo.DhcpServerList)
                            Database.InsertNetworkAdapterDHCPServer(dhcpServer, adapterId);
                    // IPv4 and IPv6 gateway lists live in one container object. Both are written
                    // through the same insert call, so they share one table.
                    if(networkInfo.IpGatewayList != null)
                    {
                        if((networkInfo.IpGatewayList.IpGatewayList != null) &&
                           (networkInfo.IpGatewayList.IpGatewayList.Count > 0))
                            foreach(var ipGateway in networkInfo.IpGatewayList.IpGatewayList)
                                Database.InsertNetworkAdapterIPGateway(ipGateway, adapterId);
                        // IPv6 gateways go to the same gateway table as IPv4 ones, distinguished
                        // only by their text form.
                        if((networkInfo.IpGatewayList.Ipv6GatewayList != null) &&
                           (networkInfo.IpGatewayList.Ipv6GatewayList.Count > 0))
                            foreach(var ipv6Gateway in networkInfo.IpGatewayList.Ipv6GatewayList)
                                Database.InsertNetworkAdapterIPGateway(ipv6Gateway, adapterId);
                    }
                }
            // Returns the system row id, though LoadAuditFile does not use it.
            return rowId;
        }

        /// <summary>
        /// Stores one process and then its handles, memory sections (with optional PE data), ports
        /// and strings, all keyed by the process row id.
        /// </summary>
        protected virtual long LoadProcessAuditItem(object item)
        {
            var auditProcessItem = item as Quarizo.Apollo.ProcessItem;
            if(auditProcessItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            // Some entries present a PID but no name whatsoever
            if(string.IsNullOrEmpty(auditProcessItem.Name))
                if(auditProcessItem.Pid == 4 && auditProcessItem.Pid != null)
                    auditProcessItem.Name = "System";
            // The process row id becomes the parent key for every child insert in this method and
            // is also passed to port rows as their process id.
            long rowGroupID = 0;
            string normalizedPath = null;
            // The normalized path is computed only when the directory passes IsValidPath. For a
            // directory of C:\Windows\ and a name of a.exe it becomes C:\WINDOWS\A.EXE.
            if(IsValidPath(auditProcessItem.Path))
            {
                // The directory and name are joined before normalizing, so the search path names
                // the executable itself rather than its folder.
                normalizedPath = GetNormalizedPath(Path.Combine(auditProcessItem.Path, auditProcessItem.Name));
                // The trailing backslash is trimmed only after the join, so the stored directory
                // reads C:\Windows while the normalized path above is unchanged.
                auditProcessItem.Path = auditProcessItem.Path.TrimEnd('\\');
            }
            // The summary row shows name, directory and arguments, carries both the process and
            // parent ids, and takes the normalized path used for path matching.
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.Processes,
                RowGUID = auditProcessItem.ItemId,
                Summary1 = auditProcessItem.Name,
                Summary2 = auditProcessItem.Path,
                Summary3 = auditProcessItem.Arguments,
                PID1 = auditProcessItem.Pid,
                PID2 = auditProcessItem.ParentPid,
                Username = auditProcessItem.UserOwner,
                Path = normalizedPath
            };

            // SecurityType is stored as its enum name, or null when it has no value.
            rowGroupID = Database.InsertProcess(rowSummary, auditProcessItem.Pid, auditProcessItem.ParentPid,
                auditProcessItem.UserOwner, auditProcessItem.Path, auditProcessItem.Name,
                auditProcessItem.Arguments, auditProcessItem.StartTime, auditProcessItem.KernelTimeElapsed,
                auditProcessItem.UserTimeElapsed, auditProcessItem.Hidden, auditProcessItem.SID,
                auditProcessItem.SecurityType.HasValue ? auditProcessItem.SecurityType.ToString() : null);

            // Each handle is stored with its numeric fields twice: raw as long? and as display
            // text. Hex is used for index, access mask and object address, and grouped digits for
            // the handle and pointer counts.
            if((auditProcessItem.HandleList != null) && (auditProcessItem.HandleList.Count > 0))
                foreach(var handle in auditProcessItem.HandleList)
                    Database.InsertProcessHandle(handle.Name, (long?) handle.Index,
                        HexConverter.Convert(handle.Index, null, null, null) as string, (long?) handle.AccessMask,
                        HexConverter.Convert(handle.AccessMask, null, null, null) as string, (long?) handle.ObjectAddress,
                        HexConverter.Convert(handle.ObjectAddress, null, null, null) as string, (long?) handle.HandleCount,
                        string.Format("{0:n0}", handle.HandleCount), (long?) handle.PointerCount,
                        string.Format("{0:n0}", handle.PointerCount), handle.Type, rowGroupID);
            // Every section gets its own summary row of the ProcessSections type, so sections are
            // listed separately from their process.
            if((auditProcessItem.SectionList != null) && (auditProcessItem.SectionList.Count > 0))
                foreach(var section in auditProcessItem.SectionList)
                {
                    // The summary variable is reused for each section. The process summary was
                    // already consumed by InsertProcess, so overwriting it here is harmless.
                    rowSummary = new SQLiteDatabase.ItemSummary
                    {
                        AuditType = AuditType.ProcessSections,
                        Summary1 = section.Name
                    };
                    var sectionRow = Database.InsertProcessSection(rowSummary, section.Protection, (long?) section.RegionStart,
                        HexConverter.Convert(section.RegionStart, null, null, null) as string, (long?) section.RegionSize,
                        HexConverter.Convert(section.RegionSize, null, null, null) as string, section.Mapped,
                        (long?) section.RawFlags, HexConverter.Convert(section.RawFlags, null, null, null) as string,
                        string.IsNullOrEmpty(section.Name) ? null : section.Name, section.Injected,
                        section.DigitalSignature == null ? null : section.DigitalSignature.SignatureExists,
                        section.DigitalSignature == null ? null : section.DigitalSignature.SignatureVerified,
                        section.DigitalSignature == null ? null : section.DigitalSignature.Description,
                        section.DigitalSignature == null ? null : section.DigitalSignature.CertificateIssuer,
                        section.DigitalSignature == null ? null : section.DigitalSignature.CertificateSubject,
                        section.Md5Sum == null ? null : section.Md5Sum.StringValue,
                        section.Sha1Sum == null ? null : section.Sha1Sum.StringValue,
                        section.Sha256Sum == null ? null : section.Sha256Sum.StringValue,
                        section.MemD5 == null ? null : section.MemD5.StringValue, rowGroupID);
                    // Section PE data is linked through the section row id (the sectionID
                    // argument), not the process id.
                    if(section.PEInfo != null)
                        LoadPEInfo(section.PEInfo, sectionRow);
                }
            // Port rows fall back to the process name and directory when the port item lacks its
            // own, and they record the process row id as their owner.
            if((auditProcessItem.PortList != null) && (auditProcessItem.PortList.Count > 0))
                foreach(var port in auditProcessItem.PortList)
                    LoadPortAuditItem(port, auditProcessItem.Name, auditProcessItem.Path, rowGroupID);
            // Strings extracted from process memory are stored one row each under the process id.
            if((auditProcessItem.Strings != null) && (auditProcessItem.Strings.Count > 0))
                foreach(var str in auditProcessItem.Strings)
                    Database.InsertProcessString(str, rowGroupID);
            // Returns the process row id.
            return rowGroupID;
        }

        /// <summary>
        /// Load Audit Micro PE header struct from PE info
        /// </summary>
        protected virtual long LoadPEInfo(Quarizo.Apollo.PEInfo item, long? sectionID = null, long? driverID = null, long? fileID = null)
        {
            // BelbeVia.Data.SQLite.Database handles row creation and database transaction
            var pe = item;
            // Throws when no PE data is passed. Every caller in this class checks for null before
            // calling.
            if(pe == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            // The PE row is linked to its owner through exactly one of fileID, sectionID or
            // driverID. The callers here each set one and leave the others null. Counts are stored
            // both raw and as grouped-digit text, and the base address both raw and as hex.
            var peID = Database.InsertPEInfo(pe.Type.ToString(),
                pe.Subsystem == null ? null : pe.Subsystem.ToString(),
                (long?) pe.BaseAddress,
                HexConverter.Convert(pe.BaseAddress, null, null, null) as string,
                pe.PETimeStamp,
                pe.ExtraneousBytes,
                ByteConverter.Convert(pe.ExtraneousBytes, null, null, null) as string,
                pe.EpJumpCodes == null ? (int?) null : pe.EpJumpCodes.Depth,
                pe.EpJumpCodes == null ? null : string.Format("{0:n0}", pe.EpJumpCodes.Depth),
                pe.EpJumpCodes == null ? null : pe.EpJumpCodes.Opcodes,
                pe.PEChecksum == null ? (long?) null : pe.PEChecksum.PEFileRaw,
                pe.PEChecksum == null ? (long?) null : pe.PEChecksum.PEFileAPI,
                pe.PEChecksum == null ? (long?) null : pe.PEChecksum.PEComputedAPI,
                pe.Exports == null ? (DateTime?) null : pe.Exports.ExportsTimeStamp,
                pe.Exports == null ? (long?) null : pe.Exports.NumberOfFunctions,
                pe.Exports == null ? null : string.Format("{0:n0}", pe.Exports.NumberOfFunctions),
                pe.Exports == null ? (long?) null : pe.Exports.NumberOfNames,
                pe.Exports == null ? null : string.Format("{0:n0}", pe.Exports.NumberOfNames),
                pe.Exports == null ? null : pe.Exports.DllName,
                pe.DigitalSignature == null ? (bool?) null : pe.DigitalSignature.SignatureExists,
                pe.DigitalSignature == null ? (bool?) null : pe.DigitalSignature.SignatureVerified,
                pe.DigitalSignature == null ? null : pe.DigitalSignature.Description,
                pe.DigitalSignature == null ? null : pe.DigitalSignature.CertificateIssuer,
                pe.DigitalSignature == null ? null : pe.DigitalSignature.CertificateSubject,
                pe.Sections == null ? (int?) null : pe.Sections.NumberOfSections,
                pe.Sections == null ? null : string.Format("{0:n0}", pe.Sections.NumberOfSections),
                pe.Sections == null ? (int?) null : pe.Sections.ActualNumberOfSections,
                pe.Sections == null ? null : string.Format("{0:n0}", pe.Sections.ActualNumberOfSections),
                fileID,
                sectionID,
                driverID);
            // Each PE section is stored with its type and characteristics as enum names and its
            // average entropy (or null). The returned id keys that section's detected signature
            // keys.
            if((pe.Sections != null) && (pe.Sections.Sections != null) && (pe.Sections.Sections.Count > 0))
                foreach(var section in pe.Sections.Sections)
                {
                    var id = Database.InsertPEInfoSection(section.Name, section.Type.ToString(),
                        section.SizeInBytes,
                        ByteConverter.Convert(section.SizeInBytes, null, null, null) as string,
                        section.DetectedCharacteristics.ToString(),
                        section.Entropy == null ? (float?) null : section.Entropy.AverageValue, peID);
                    if((section.DetectedSignatureKeys != null) && (section.DetectedSignatureKeys.Count > 0))
                        foreach(var key in section.DetectedSignatureKeys)
                            Database.InsertPEInfoSectionsDetectedSignatureKey(key, id);
                }
            // Exported function names are stored one row each under the PE id. An export block
            // with no function list adds nothing here, although its header values were already
            // stored above.
            if((pe.Exports != null) && (pe.Exports.ExportedFunctions != null) &&
               (pe.Exports.ExportedFunctions.Count > 0))
                foreach(var exportedfunction in pe.Exports.ExportedFunctions)
                    Database.InsertPEInfoExport(exportedfunction, peID);
            if((pe.DetectedAnomalies != null) && (pe.DetectedAnomalies.Count > 0))
                foreach(var anomaly in pe.DetectedAnomalies)
                    Database.InsertPEInfoDetectedAnomaly(anomaly, peID);
            if((pe.VersionInfoList != null) && (pe.VersionInfoList.Count > 0))
                foreach(var versioninfo in pe.VersionInfoList)
                    Database.InsertPEInfoVersionInformation(versioninfo.Language, versioninfo.ProductName,
                        versioninfo.ProductVersion, versioninfo.Comments, versioninfo.CompanyName,
                        versioninfo.FileDescription, versioninfo.FileVersion, versioninfo.InternalName,
                        versioninfo.LegalCopyright, versioninfo.OriginalFilename, versioninfo.LegalTrademarks,
                        versioninfo.PrivateBuild, versioninfo.SpecialBuild, peID);
            if((pe.ResourceInfoList != null) && (pe.ResourceInfoList.Count > 0))
                foreach(var resourceinfo in pe.ResourceInfoList)
                    Database.InsertPEInfoResourceInformation(resourceinfo.Name, resourceinfo.Type, resourceinfo.Size,
                        ByteConverter.Convert(resourceinfo.Size, null, null, null) as string, resourceinfo.Language,
                        resourceinfo.Data, peID);
            if((pe.DetectedEntryPointSignature != null) && (pe.DetectedEntryPointSignature.Count > 0))
                foreach(var entry in pe.DetectedEntryPointSignature)
                    Database.InsertPEInfoDetectedEntryPoint(entry.Name, entry.Type.ToString(), peID);
            // Each imported module gets a row whose id, together with the PE id, keys its imported
            // function rows.
            if((pe.ImportedModules != null) && (pe.ImportedModules.Count > 0))
                foreach(var module in pe.ImportedModules)
                {
                    // The module's function count is stored raw and as grouped-digit text.
                    var moduleID = Database.InsertPEInfoModule(module.Name, module.NumberOfFunctions,
                        string.Format("{0:n0}", module.NumberOfFunctions), peID);
                    if((module.ImportedFunctions != null) && (module.ImportedFunctions.Count > 0))
                        foreach(var function in module.ImportedFunctions)
                            Database.InsertPEInfoModuleImport(function, module.Name, moduleID, peID);
                }
            // Returns the PE row id. The callers in this class ignore it.
            return peID;
        }

        /// <summary>
        /// Standalone file items are never marked as coming from persistence data.
        /// </summary>
        protected virtual long LoadFileAuditItem(object item)
        {
            return LoadFileAuditItem(item, false);
        }

        /// <summary>
        /// The frompersistence flag is passed straight to InsertFile. LoadPersistenceAuditItem sets
        /// it to true for the file embedded in a persistence item.
        /// </summary>
        protected virtual long LoadFileAuditItem(object item, bool frompersistence)
        {
            var auditFileItem = item as Quarizo.Apollo.FileItem;
            if(auditFileItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            string normalizedPath = null;
            var isDirectory = false;
            // Directory status comes only from the Directory bit in FileAttributes. With no
            // attributes the item is treated as a file.
            if(auditFileItem.FileAttributes.HasValue)
                isDirectory = (auditFileItem.FileAttributes.Value & Quarizo.Apollo.FileAttributes.Directory) ==
                              Quarizo.Apollo.FileAttributes.Directory;
            // Directories never receive a normalized path, so only files take part in path
            // matching.
            if(IsValidPath(auditFileItem.FullPath) && !isDirectory)
                normalizedPath = GetNormalizedPath(auditFileItem.FullPath);
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.Files,
                RowGUID = auditFileItem.ItemId,
                Summary1 = auditFileItem.FullPath,
                Summary2 = auditFileItem.Md5Sum == null ? null : auditFileItem.Md5Sum.StringValue,
                Username = auditFileItem.Username,
                Path = normalizedPath
            };
            // Sizes are stored raw and formatted, the inode raw and as hex. Attributes and SID
            // type are stored as enum names or null, and the PE and export timestamps as null when
            // that data is missing.
            var id = Database.InsertFile(rowSummary, auditFileItem.FullPath, auditFileItem.FilePath,
                auditFileItem.FileName, auditFileItem.FileExtension,
                auditFileItem.Drive, auditFileItem.DevicePath, auditFileItem.SizeInBytes,
                ByteConverter.Convert(auditFileItem.SizeInBytes, null, null, null) as string, auditFileItem.Created,
                auditFileItem.Modified, auditFileItem.Accessed, auditFileItem.Changed,
                auditFileItem.FilenameCreated, auditFileItem.FilenameModified, auditFileItem.FilenameAccessed,
                auditFileItem.FilenameChanged,
                auditFileItem.FileAttributes.HasValue ? auditFileItem.FileAttributes.ToString() : null,
                (long?) auditFileItem.INode, HexConverter.Convert(auditFileItem.INode, null, null, null) as string,
                auditFileItem.PeakEntropy, auditFileItem.PeakCodeEntropy, auditFileItem.Username,
                auditFileItem.SID, auditFileItem.SIDType != null ? auditFileItem.SIDType.ToString() : null,
                auditFileItem.Md5Sum == null ? null : auditFileItem.Md5Sum.StringValue,
                auditFileItem.Sha1Sum == null ? null : auditFileItem.Sha1Sum.StringValue,
                auditFileItem.Sha256Sum == null ? null : auditFileItem.Sha256Sum.StringValue,
                auditFileItem.PEInfo == null ? null : auditFileItem.PEInfo.PETimeStamp,
                auditFileItem.PEInfo == null ? null : auditFileItem.PEInfo.Exports == null
                    ? null
                    : auditFileItem.PEInfo.Exports.ExportsTimeStamp, frompersistence);
            // Alternate data streams are stored one row each with their size and hashes, under the
            // file id.
            if((auditFileItem.Streams != null) && (auditFileItem.Streams.Count > 0))
                foreach(var stream in auditFileItem.Streams)
                    Database.InsertFileStream(stream.Name, stream.SizeInBytes,
                        ByteConverter.Convert(stream.SizeInBytes, null, null, null) as string,
                        stream.Md5Sum == null ? null : stream.Md5Sum.StringValue,
                        stream.Sha1Sum == null ? null : stream.Sha1Sum.StringValue,
                        stream.Sha256Sum == null ? null : stream.Sha256Sum.StringValue, id);
            // PE data is linked through the fileID argument, the fourth parameter.
            if(auditFileItem.PEInfo != null)
                LoadPEInfo(auditFileItem.PEInfo, null, null, id);
            // Extracted strings are stored one row each under the file id.
            if((auditFileItem.Strings != null) && (auditFileItem.Strings.Count > 0))
                foreach(var str in auditFileItem.Strings)
                    Database.InsertFileString(str, id);
            return id;
        }

        /// <summary>
        /// Standalone registry items are never marked as coming from persistence data.
        /// </summary>
        protected virtual long LoadRegistryAuditItem(object item)
        {
            return LoadRegistryAuditItem(item, false);
        }

        /// <summary>
        /// Stores one registry value, guessing a normalized file path from its first text value,
        /// then all its text values as child rows.
        /// </summary>
        protected virtual long LoadRegistryAuditItem(object item, bool frompersistence)
        {
            var auditRegistryItem = item as Quarizo.Apollo.RegistryItem;
            if(auditRegistryItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            string normalizedPath = null;
            // Only the first text value is considered as a path. Later values are stored but never
            // normalized.
            if(auditRegistryItem.TextValues != null && auditRegistryItem.TextValues.Count > 0)
            {
                var potentialPath = auditRegistryItem.TextValues[0];
                // Requiring a rooted path keeps ordinary text and relative strings out of path
                // matching. C:\x\a.dll qualifies, while a bare word does not.
                if(IsValidPath(potentialPath, true))
                    normalizedPath = GetNormalizedPath(potentialPath);
            }
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.Registry,
                RowGUID = auditRegistryItem.ItemId,
                Summary1 = auditRegistryItem.KeyPath,
                Summary2 = auditRegistryItem.Type.ToString(),
                Summary3 =
                    auditRegistryItem.TextValues != null && auditRegistryItem.TextValues.Count > 0 ? auditRegistryItem.TextValues[0] : null,
                Username = auditRegistryItem.Username,
                Path = normalizedPath
            };
            // The first text value is stored inline as well, as an empty string when there is none
            // (the summary uses null instead). Subkey and value counts are stored raw and as
            // grouped digits.
            var id = Database.InsertRegistryKey(rowSummary,
                auditRegistryItem.Hive, auditRegistryItem.KeyPath,
                auditRegistryItem.Modified, auditRegistryItem.NumSubKey,
                string.Format("{0:n0}", auditRegistryItem.NumSubKey),
                auditRegistryItem.NumValues, string.Format("{0:n0}", auditRegistryItem.NumValues),
                auditRegistryItem.Path, auditRegistryItem.ReportedLength,
                ByteConverter.Convert(auditRegistryItem.ReportedLength, null, null, null) as string,
                auditRegistryItem.Type.ToString(), auditRegistryItem.Username, auditRegistryItem.SID,
                auditRegistryItem.ValueName, auditRegistryItem.Value,
                auditRegistryItem.TextValues != null && auditRegistryItem.TextValues.Count > 0 ? auditRegistryItem.TextValues[0] : "",
                frompersistence);
            // Every text value, including the first, is also stored as a separate child row.
            if((auditRegistryItem.TextValues != null) && (auditRegistryItem.TextValues.Count > 0))
                foreach(var textValue in auditRegistryItem.TextValues)
                    Database.InsertRegistryKeyTextValue(textValue, id);
            return id;
        }

        protected virtual long LoadServiceAuditItem(object item)
        {
            return LoadServiceAuditItem(item, false);
        }

        /// <summary>
        /// Stores one service with signature and hash data for both its binary path and its service
        /// DLL, then each non-empty description line as a child row.
        /// </summary>
        protected virtual long LoadServiceAuditItem(object item, bool frompersistence)
        {
            var auditServiceItem = item as Quarizo.Apollo.ServiceItem;
            if(auditServiceItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.Services,
                RowGUID = auditServiceItem.ItemId,
                Summary1 = auditServiceItem.name,
                Summary2 = auditServiceItem.descriptiveName,
                Summary3 = auditServiceItem.path,
                Summary4 = auditServiceItem.Arguments,
                Summary5 = auditServiceItem.status.ToString()
            };
            // Description lines are joined with single spaces into one value. For example the
            // lines "Runs" and "updates" become "Runs updates". An empty join is stored as null.
            var combinedValues = string.Empty;
            if(auditServiceItem.description != null && auditServiceItem.description.Count > 0)
                combinedValues = auditServiceItem.description.Combine(" ");
            // Missing hash objects are stored as null. Mode, status and type are stored as their
            // enum names.
            var id = Database.InsertService(rowSummary, auditServiceItem.PID, auditServiceItem.Arguments,
                auditServiceItem.descriptiveName, auditServiceItem.mode.ToString(),
                auditServiceItem.name, string.IsNullOrEmpty(combinedValues) ? null : combinedValues,
                auditServiceItem.startedAs,
                auditServiceItem.status.ToString(), auditServiceItem.type.ToString(),
                auditServiceItem.path, auditServiceItem.PathSignatureExists, auditServiceItem.PathSignatureVerified,
                auditServiceItem.PathSignatureDescription, auditServiceItem.PathCertificateIssuer,
                auditServiceItem.PathCertificateSubject,
                auditServiceItem.PathMd5Sum == null ? null : auditServiceItem.PathMd5Sum.StringValue,
                auditServiceItem.PathSha1Sum == null ? null : auditServiceItem.PathSha1Sum.StringValue,
                auditServiceItem.PathSha256Sum == null ? null : auditServiceItem.PathSha256Sum.StringValue,
                auditServiceItem.serviceDLL, auditServiceItem.ServiceDllSignatureExists,
                auditServiceItem.ServiceDllSignatureVerified, auditServiceItem.ServiceDllSignatureDescription,
                auditServiceItem.ServiceDllCertificateIssuer,
                auditServiceItem.ServiceDllCertificateSubject,
                auditServiceItem.ServiceDllMd5Sum == null ? null : auditServiceItem.ServiceDllMd5Sum.StringValue,
                auditServiceItem.ServiceDllSha1Sum == null ? null : auditServiceItem.ServiceDllSha1Sum.StringValue,
                auditServiceItem.ServiceDllSha256Sum == null ? null : auditServiceItem.ServiceDllSha256Sum.StringValue,
                frompersistence);
            // Empty or null lines are skipped here, although the combined text above may already
            // contain them.
            if((auditServiceItem.description != null) && (auditServiceItem.description.Count > 0))
                foreach(var description in auditServiceItem.description)
                    if(!string.IsNullOrEmpty(description))
                        Database.InsertServiceDescription(description, id);
            return id;
        }

        /// <summary>
        /// Stores one persistence entry, then any embedded file, registry and service items through
        /// their own handlers, and finally a relation row tying them together.
        /// </summary>
        protected virtual long LoadPersistenceAuditItem(object item)
        {
            var auditPersistenceItem = item as Quarizo.Apollo.PersistenceItem;
            if(auditPersistenceItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.Persistence,
                RowGUID = auditPersistenceItem.ItemId,
                Summary1 = auditPersistenceItem.PersistenceType,
                Summary2 = auditPersistenceItem.RegPath,
                Summary3 = auditPersistenceItem.FilePath,
                Summary4 = auditPersistenceItem.ServiceName,
                Summary5 = auditPersistenceItem.ServicePath
            };
            // The three booleans after the link path record which embedded items are present. The
            // hard-coded false arguments are passed as constants whatever the item holds.
            var id = Database.InsertPersistenceItem(rowSummary, auditPersistenceItem.PersistenceType,
                auditPersistenceItem.LinkFilePath, auditPersistenceItem.File != null,
                auditPersistenceItem.Registry != null, auditPersistenceItem.Service != null,
                auditPersistenceItem.RegPath, auditPersistenceItem.RegOwner, auditPersistenceItem.RegText,
                auditPersistenceItem.RegValue, auditPersistenceItem.RegModified, auditPersistenceItem.RegContext,
                auditPersistenceItem.FilePath, auditPersistenceItem.FileOwner,
                auditPersistenceItem.Md5Sum == null ? null : auditPersistenceItem.Md5Sum.StringValue,
                auditPersistenceItem.Sha1Sum == null ? null : auditPersistenceItem.Sha1Sum.StringValue,
                auditPersistenceItem.Sha256Sum == null ? null : auditPersistenceItem.Sha256Sum.StringValue, false,
                auditPersistenceItem.FileCreated, auditPersistenceItem.FileAccessed, auditPersistenceItem.FileModified,
                auditPersistenceItem.FileChanged, auditPersistenceItem.SignatureExists,
                auditPersistenceItem.SignatureVerified, auditPersistenceItem.SignatureDescription,
                auditPersistenceItem.CertificateIssuer, auditPersistenceItem.CertificateSubject,
                auditPersistenceItem.ServiceName,
                auditPersistenceItem.DescriptiveName,
                auditPersistenceItem.ServicePath, auditPersistenceItem.Arguments,
                auditPersistenceItem.Status.HasValue ? auditPersistenceItem.Status.ToString() : null,
                auditPersistenceItem.Mode.HasValue ? auditPersistenceItem.Mode.ToString() : null,
                auditPersistenceItem.ServiceDLL,
                auditPersistenceItem.StartedAs,
                auditPersistenceItem.PathMd5sum == null ? null : auditPersistenceItem.PathMd5sum.StringValue,
                auditPersistenceItem.PathSha1sum == null ? null : auditPersistenceItem.PathSha1sum.StringValue,
                auditPersistenceItem.PathSha256sum == null ? null : auditPersistenceItem.PathSha256sum.StringValue,
                false,
                auditPersistenceItem.ServiceDLLMd5sum == null ? null : auditPersistenceItem.ServiceDLLMd5sum.StringValue,
                auditPersistenceItem.ServiceDLLSha1sum == null
                    ? null
                    : auditPersistenceItem.ServiceDLLSha1sum.StringValue,
                auditPersistenceItem.ServiceDLLSha256sum == null
                    ? null
                    : auditPersistenceItem.ServiceDLLSha256sum.StringValue,
                false,
                auditPersistenceItem.PathSignatureExists,
                auditPersistenceItem.PathSignatureVerified,
                auditPersistenceItem.PathSignatureDescription,
                auditPersistenceItem.PathCertificateIssuer,
                auditPersistenceItem.PathCertificateSubject,
                auditPersistenceItem.ServiceDLLSignatureExists,
                auditPersistenceItem.ServiceDLLSignatureVerified,
                auditPersistenceItem.ServiceDLLSignatureDescription,
                auditPersistenceItem.ServiceDLLCertificateIssuer,
                auditPersistenceItem.ServiceDLLCertificateSubject);
            // Embedded items are loaded after the persistence row, so the relation insert below
            // has the persistence id. Each embedded item also gets its own row in its normal
            // table, flagged as coming from persistence.
            long? fileid = null;
            if(auditPersistenceItem.File != null)
                fileid = LoadFileAuditItem(auditPersistenceItem.File, true);
            long? registryid = null;
            if(auditPersistenceItem.Registry != null)
                registryid = LoadRegistryAuditItem(auditPersistenceItem.Registry, true);
            long? serviceid = null;
            if(auditPersistenceItem.Service != null)
                serviceid = LoadServiceAuditItem(auditPersistenceItem.Service, true);
            // A null id means the persistence entry had no embedded item of that kind.
            Database.InsertPersistenceRelation(fileid, serviceid, registryid, id);
            return id;
        }

        /// <summary>
        /// Dispatches one agent event to a per-type handler by its EventType string. Names not
        /// matched fall through to the unknown-event handler.
        /// </summary>
        protected virtual long LoadStateAgentInspectorAuditItem(object item)
        {
            var auditStateAgentInspectorItem = item as Quarizo.Apollo.StateAgentInspectorItem;
            if(auditStateAgentInspectorItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            // Events without detail values are logged at info level and skipped. The -1 return
            // marks that no row was written.
            if((auditStateAgentInspectorItem.Details == null) || (auditStateAgentInspectorItem.Details.Count <= 0))
            {
                log.InfoFormat("Skipping import of agent event with no details: {0}  {1}",
                    auditStateAgentInspectorItem.EventType, auditStateAgentInspectorItem.Generated);
                return -1L;
            }
            // Matching is exact and case-sensitive. IPv4 and IPv6 network events share one
            // handler.
            switch(auditStateAgentInspectorItem.EventType)
            {
            case "fileWriteEvent":
                return LoadFileWriteAgentEventItem(auditStateAgentInspectorItem);
            case "dnsLookupEvent":
                return LoadDNSLookupAgentEventItem(auditStateAgentInspectorItem);
            case "addressNotificationEvent":
                return LoadAddressNotificationAgentEventItem(auditStateAgentInspectorItem);
            case "regKeyEvent":
                return LoadRegKeyAgentEventItem(auditStateAgentInspectorItem);
            case "imageLoadEvent":
                return LoadImageLoadAgentEventItem(auditStateAgentInspectorItem);
            case "ipv4NetworkEvent":
            case "ipv6NetworkEvent":
                return LoadNetworkAgentEventItem(auditStateAgentInspectorItem);
            case "processEvent":
                return LoadProcessAgentEventItem(auditStateAgentInspectorItem);
            case "urlMonitorEvent":
                return LoadUrlMonitorAgentEventItem(auditStateAgentInspectorItem);
            // Unrecognized types are still recorded, through a generic row that keeps only the
            // type name.
            default:
                return LoadUnknownAgentEventItem(auditStateAgentInspectorItem);
            }
        }

        /// <summary>
        /// Stores a file-write agent event. Each detail value is typed through
        /// ExtrapolateValueIfTypeNotAvailable before display strings are derived from it.
        /// </summary>
        protected virtual long LoadFileWriteAgentEventItem(object item)
        {
            var auditAgentItem = item as Quarizo.Apollo.StateAgentInspectorItem;
            if(auditAgentItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            // When fullPath is missing or empty, the plain path detail is used instead.
            var fullPath = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "fullPath") as string;
            if(string.IsNullOrEmpty(fullPath))
                fullPath = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "path") as string;
            var filePath = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "filePath") as string;
            var fileName = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "fileName") as string;
            var fileExtension = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "fileExtension") as string;
            var drive = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "drive") as string;
            var devicePath = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "devicePath") as string;
            // Numeric details come back as long only for names the extrapolation method parses.
            // Anything else, including a missing value, becomes null through the as cast.
            var size = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "size") as long?;
            var sizeInBytes = ByteConverter.Convert(size, null, null, null) as string;
            var md5 = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "md5") as string;
            var pid = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "pid") as long?;
            var writes = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "writes") as long?;
            // A null writes count formats to an empty string. A count of 1500 formats as 1,500
            // under an English culture.
            var writesFormatted = string.Format("{0:n0}", writes);
            var numBytesSeenWritten =
                ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "numBytesSeenWritten") as long?;
            var numBytesSeenWrittenInBytes = ByteConverter.Convert(numBytesSeenWritten, null, null, null) as string;
            // The offset is unsigned, so it is parsed as ulong and shown as hex.
            var lowestFileOffsetSeen =
                ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "lowestFileOffsetSeen") as ulong?;
            var lowestFileOffsetSeenHex =
                HexConverter.Convert(lowestFileOffsetSeen, null, null, null) as string;
            var dataAtLowestOffset = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "dataAtLowestOffset") as string;
            var textAtLowestOffset = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "textAtLowestOffset") as string;
            var closed = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "closed") as bool?;
            var error = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "error") as string;
            var process = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "process") as string;
            // A normalized path is set only when fullPath passes IsValidPath. Rooting is not
            // required here.
            string normalizedPath = null;
            if(IsValidPath(fullPath))
                normalizedPath = GetNormalizedPath(fullPath);
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.FileWriteAgentEvents,
                RowGUID = auditAgentItem.ItemId,
                Summary1 = fullPath,
                Summary2 = textAtLowestOffset,
                Summary3 = writesFormatted,
                Summary4 = numBytesSeenWrittenInBytes,
                Summary5 = md5,
                Summary6 = process,
                PID1 = pid,
                Path = normalizedPath
            };
            // The error detail read above is not passed to the insert. The event's own Generated
            // time and EventType come from the item itself.
            var id = Database.InsertFileWriteAgentEventItem(rowSummary,
                auditAgentItem.Generated, auditAgentItem.EventType, pid, process, fullPath,
                filePath,
                fileName,
                fileExtension,
                drive,
                devicePath,
                size,
                sizeInBytes,
                md5,
                writes,
                writesFormatted,
                numBytesSeenWritten,
                numBytesSeenWrittenInBytes,
                lowestFileOffsetSeen,
                lowestFileOffsetSeenHex,
                dataAtLowestOffset,
                textAtLowestOffset,
                closed
                );
            return id;
        }

        /// <summary>
        /// Stores a registry agent event. The text detail, when it is a rooted path, becomes the
        /// normalized path.
        /// </summary>
        protected virtual long LoadRegKeyAgentEventItem(object item)
        {
            var auditAgentItem = item as Quarizo.Apollo.StateAgentInspectorItem;
            if(auditAgentItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            var errcode = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "errcode") as string;
            var hive = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "hive") as string;
            var path = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "path") as string;
            var originalPath = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "originalPath") as string;
            var keyPath = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "keyPath") as string;
            var eventType = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "eventType") as string;
            var valueName = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "valueName") as string;
            var valueType = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "valueType") as string;
            var value = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "value") as string;
            var text = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "text") as string;
            var pid = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "pid") as long?;
            var processName = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "process") as string;
            string normalizedPath = null;
            // The text value is the only path candidate. Registry key paths in path or keyPath are
            // never normalized.
            if(text != null)
            {
                var potentialPath = text;
                if(IsValidPath(potentialPath, true))
                    normalizedPath = GetNormalizedPath(potentialPath);
            }
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.RegistryKeyAgentEvents,
                RowGUID = auditAgentItem.ItemId,
                Summary1 = path,
                Summary2 = valueType,
                Summary3 = text,
                Summary4 = processName,
                Summary5 = originalPath,
                PID1 = pid,
                Path = normalizedPath
            };
            // The eventType detail is stored separately from the item's own EventType.
            var id = Database.InsertRegKeyAgentEventItem(rowSummary,
                auditAgentItem.Generated, auditAgentItem.EventType, pid, processName, hive,
                path, originalPath, keyPath, eventType, valueName, valueType, value, text);
            return id;
        }

        protected virtual long LoadDNSLookupAgentEventItem(object item)
        {
            var auditAgentItem = item as Quarizo.Apollo.StateAgentInspectorItem;
            if(auditAgentItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            var hostname = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "hostname") as string;
            var pid = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "pid") as long?;
            var processName = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "process") as string;

            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.DNSLookupAgentEvents,
                RowGUID = auditAgentItem.ItemId,
                Summary1 = hostname,
                Summary2 = processName,
                PID1 = pid
            };
            var id = Database.InsertDNSLookupAgentEventItem(rowSummary,
                auditAgentItem.Generated, auditAgentItem.EventType, pid, processName, hostname);
            return id;
        }

        /// <summary>
        /// Stores an address-notification event. Only the address detail is read.
        /// </summary>
        protected virtual long LoadAddressNotificationAgentEventItem(object item)
        {
            var auditAgentItem = item as Quarizo.Apollo.StateAgentInspectorItem;
            if(auditAgentItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");

            var address = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "address") as string;

            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.AddressNotificationAgentEvents,
                RowGUID = auditAgentItem.ItemId,
                Summary1 = address
            };
            // The pid and process arguments are passed as null because this event type carries
            // neither.
            var id = Database.InsertAddressNotificationAgentEventItem(rowSummary,
                auditAgentItem.Generated, auditAgentItem.EventType, null, null, address);
            return id;
        }

        /// <summary>
        /// Stores an image-load event and classifies the loaded image by its file extension.
        /// </summary>
        protected virtual long LoadImageLoadAgentEventItem(object item)
        {
            var auditAgentItem = item as Quarizo.Apollo.StateAgentInspectorItem;
            if(auditAgentItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            var pid = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "pid") as long?;
            var path = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "fullPath") as string;
            if(string.IsNullOrEmpty(path))
                path = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "path") as string;
            var filePath = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "filePath") as string;
            var fileName = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "fileName") as string;
            var fileExtension = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "fileExtension") as string;
            var username = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "username") as string;
            var error = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "error") as string;
            var process = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "process") as string;
            var parentPid = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "parentPid") as long?;
            string normalizedPath = null;
            // The default classification is Other, kept for null paths and for any extension other
            // than .dll or .exe.
            var type = "Other";
            if(path != null)
            {
                // The comparison is case-insensitive through ToUpper. For example C:\x\y.Dll is
                // classified as DLL and C:\x\run.EXE as Process.
                if(path.ToUpper().EndsWith(".DLL"))
                    type = "DLL";
                else if(path.ToUpper().EndsWith(".EXE"))
                    type = "Process";
                if(IsValidPath(path))
                    normalizedPath = GetNormalizedPath(path);
            }
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.ImageLoadAgentEvents,
                RowGUID = auditAgentItem.ItemId,
                Summary1 = path,
                Summary2 = type,
                Summary3 = process,
                Username = username,
                PID1 = pid,
                PID2 = parentPid,
                Path = normalizedPath
            };
            var id = Database.InsertImageLoadAgentEventItem(rowSummary,
                auditAgentItem.Generated, auditAgentItem.EventType, pid, process, path, filePath, fileName,
                fileExtension, username, type, parentPid);
            return id;
        }

        /// <summary>
        /// Stores an IPv4 or IPv6 network event. The summary shows remote and local endpoints as
        /// combined address:port text.
        /// </summary>
        protected virtual long LoadNetworkAgentEventItem(object item)
        {
            var auditAgentItem = item as Quarizo.Apollo.StateAgentInspectorItem;
            if(auditAgentItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            var pid = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "pid") as long?;
            var localIP = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "localIP") as string;
            var localPort = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "localPort") as long?;
            var remoteIP = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "remoteIP") as string;
            var remotePort = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "remotePort") as long?;
            var protocol = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "protocol") as string;
            var process = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "process") as string;

            // Endpoints are formatted by FormatIPAddressAndPort, so an IPv6 remote address with a
            // port is bracketed, as in [fe80::1]:443.
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.NetworkAgentEvents,
                RowGUID = auditAgentItem.ItemId,
                Summary1 = FormatIPAddressAndPort(remoteIP, remotePort),
                Summary2 = FormatIPAddressAndPort(localIP, localPort),
                Summary3 = protocol,
                Summary4 = process,
                PID1 = pid
            };
            var id = Database.InsertNetworkAgentEventItem(rowSummary,
                auditAgentItem.Generated, auditAgentItem.EventType, pid, process, localIP, localPort, remoteIP,
                remotePort, protocol);
            return id;
        }

        /// <summary>
        /// Stores a process start or stop agent event with parent details, user, start time and
        /// hash.
        /// </summary>
        protected virtual long LoadProcessAgentEventItem(object item)
        {
            var auditAgentItem = item as Quarizo.Apollo.StateAgentInspectorItem;
            if(auditAgentItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            var eventType = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "eventType") as string;
            var pid = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "pid") as long?;
            var processPath = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "processPath") as string;
            var process = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "process") as string;
            var parentPid = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "parentPid") as long?;
            var parentProcessPath = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "parentProcessPath") as string;
            var parentProcess = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "parentProcess") as string;
            var username = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "username") as string;
            var startTime = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "startTime") as DateTime?;
            var md5 = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "md5") as string;

            // A missing start time shows as an empty string. Otherwise the time is written
            // year-first to the second, with a trailing Z letter appended.
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.ProcessAgentEvents,
                RowGUID = auditAgentItem.ItemId,
                Summary1 = processPath,
                Summary2 = parentProcessPath,
                Summary3 = eventType,
                Summary4 = process,
                Summary5 =
                    !startTime.HasValue
                        ? string.Empty
                        : startTime.Value.ToString("yyyy-MM-dd HH:mm:ssZ"),
                Summary6 = md5,
                Username = username,
                PID1 = pid,
                PID2 = parentPid
            };
            var id = Database.InsertProcessAgentEventItem(rowSummary,
                auditAgentItem.Generated, auditAgentItem.EventType, pid, process, processPath, parentPid, parentProcess,
                parentProcessPath, username, eventType, startTime, md5);
            return id;
        }

        /// <summary>
        /// Stores a URL monitor event. The raw process path goes into the summary's Path field
        /// without normalization.
        /// </summary>
        protected virtual long LoadUrlMonitorAgentEventItem(object item)
        {
            var auditAgentItem = item as Quarizo.Apollo.StateAgentInspectorItem;
            if(auditAgentItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            var pid = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "pid") as long?;
            var process = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "process") as string;
            var processPath = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "processPath") as string;
            var hostname = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "hostname") as string;
            var requestUrl = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "requestUrl") as string;
            var urlMethod = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "urlMethod") as string;
            var userAgent = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "userAgent") as string;
            var httpHeader = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "httpHeader") as string;
            var remoteIpAddress = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "remoteIpAddress") as string;
            var remotePort = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "remotePort") as long?;
            var localPort = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "localPort") as long?;
            var username = ExtrapolateValueIfTypeNotAvailable(auditAgentItem, "username") as string;
            // Summary6 holds the local port as a number, while the remote endpoint is combined
            // into address:port text.
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.UrlMonitorAgentEvents,
                RowGUID = auditAgentItem.ItemId,
                Path = processPath,
                Summary1 = hostname,
                Summary2 = requestUrl,
                Summary3 = urlMethod,
                Summary4 = userAgent,
                Summary5 = FormatIPAddressAndPort(remoteIpAddress, remotePort),
                Summary6 = localPort,
                Summary7 = process,
                Username = username,
                PID1 = pid
            };
            var id = Database.InsertUrlMonitorAgentEventItem(rowSummary,
                auditAgentItem.Generated, auditAgentItem.EventType, pid, process, processPath, hostname, requestUrl,
                urlMethod, userAgent, httpHeader, remoteIpAddress, remotePort, localPort, username);
            return id;
        }

        /// <summary>
        /// Joins an address and a port for display. With no port the address is returned unchanged,
        /// which is the case for traffic that reports no port.
        /// </summary>
        private string FormatIPAddressAndPort(string ipAddress, long? port)
        {
            // Don't add misleading ports to non-TCP traffic
            var formatted = ipAddress;
            if(port.HasValue)
            {
                // Surround this with brackets for an easier visual, since ports are already colon-separated
                if(ipAddress.Contains(':'))
                    formatted = string.Format("[{0}]", ipAddress);

                // The port is appended after the possibly bracketed address, using its default
                // numeric text.
                formatted = string.Format("{0}:{1}", formatted, port);
            }
            return formatted;
        }

        /// <summary>
        /// Records an event whose type has no dedicated handler, keeping only its id, generation
        /// time and type name.
        /// </summary>
        protected virtual long LoadUnknownAgentEventItem(object item)
        {
            var auditAgentItem = item as Quarizo.Apollo.StateAgentInspectorItem;
            if(auditAgentItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.UnknownAgentEvents,
                RowGUID = auditAgentItem.ItemId,
                Summary1 = string.Format("{0} (Unrecognized type)", auditAgentItem.EventType)
            };
            // The stored event type is always the fixed text unknownEvent. The real type survives
            // only in the summary, for example fooEvent (Unrecognized type).
            var id = Database.InsertUnknownAgentEventItem(rowSummary,
                auditAgentItem.Generated, "unknownEvent"
                );
            return id;
        }

        /// <summary>
        /// Stores one local user account. Group names are joined with commas in both the summary
        /// and the detail row.
        /// </summary>
        protected virtual long LoadUserAuditItem(object item)
        {
            var auditUserItem = item as Quarizo.Apollo.UserItem;
            if(auditUserItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.Users,
                RowGUID = auditUserItem.ItemId,
                Summary1 = auditUserItem.UserName,
                Summary2 = auditUserItem.GroupNames == null ? null : auditUserItem.GroupNames.Combine(","),
                Summary3 = auditUserItem.Disabled,
                Summary4 = auditUserItem.PasswordRequired,
                Summary5 = auditUserItem.LockedOut,
                Username = auditUserItem.FullName
            };
            // The SID type is stored as its enum name, or null when it has no value.
            var id = Database.InsertUserItem(rowSummary,
                auditUserItem.Description,
                auditUserItem.Disabled, auditUserItem.FullName,
                auditUserItem.GroupNames == null ? null : auditUserItem.GroupNames.Combine(","),
                auditUserItem.HomeDirectory, auditUserItem.LastLogin, auditUserItem.LockedOut,
                auditUserItem.PasswordRequired,
                auditUserItem.ScriptPath, auditUserItem.SID, auditUserItem.SIDType.HasValue
                    ? auditUserItem.SIDType.ToString()
                    : null,
                auditUserItem.UserName, auditUserItem.UserPasswordAge);
            return id;
        }

        /// <summary>
        /// Stores one event-log record, then each non-empty unformatted message part as a child
        /// row.
        /// </summary>
        protected virtual long LoadEventLogAuditItem(object item)
        {
            var auditEventLogItem = item as Quarizo.Apollo.EventLogItem;
            if(auditEventLogItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            long pid;
            // The process id arrives as text. 1234 parses to 1234, while null, empty or
            // non-numeric text leaves the PID null in both the summary and the detail row.
            bool internalPidIsValid = Int64.TryParse(auditEventLogItem.ExecutionProcessId, out pid);
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.EventLogs,
                RowGUID = auditEventLogItem.ItemId,
                Summary1 = auditEventLogItem.Message,
                Summary2 = auditEventLogItem.Type,
                Summary3 = auditEventLogItem.Log,
                Summary4 = auditEventLogItem.Source,
                PID1 = internalPidIsValid ? pid : (long?) null,
                Username = auditEventLogItem.User
            };
            var mergedMessage =
                auditEventLogItem.UnformattedMessage != null && auditEventLogItem.UnformattedMessage.Count > 0
                    ? auditEventLogItem.UnformattedMessage.Combine(" ")
                    : null;
            var id = Database.InsertEventLog(rowSummary, auditEventLogItem.Blob,
                auditEventLogItem.Category,
                auditEventLogItem.CategoryNum,
                auditEventLogItem.CorrelationActivityID,
                auditEventLogItem.CorrelationRelatedActivityId, auditEventLogItem.EID,
                internalPidIsValid ? pid : (long?) null, auditEventLogItem.ExecutionThreadId,
                auditEventLogItem.GenTime, auditEventLogItem.Index, auditEventLogItem.Log,
                auditEventLogItem.Machine, auditEventLogItem.Message
                , auditEventLogItem.Reserved, auditEventLogItem.Source, auditEventLogItem.Type,
                auditEventLogItem.User, auditEventLogItem.WriteTime);
            // Empty message parts are skipped, so the child rows may be fewer than the list's
            // count.
            if((auditEventLogItem.UnformattedMessage != null) && (auditEventLogItem.UnformattedMessage.Count > 0))
                foreach(var message in auditEventLogItem.UnformattedMessage)
                    if(!string.IsNullOrEmpty(message))
                        Database.InsertEventLogMessage(message, id);
            return id;
        }

        /// <summary>
        /// Stores one scheduled task with its hashes and signature data, then its triggers and
        /// actions as child rows.
        /// </summary>
        protected virtual long LoadTaskAuditItem(object item)
        {
            var auditTaskItem = item as Quarizo.Apollo.TaskItem;
            if(auditTaskItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.Tasks,
                RowGUID = auditTaskItem.ItemId,
                Summary1 = auditTaskItem.Name,
                Summary2 = auditTaskItem.Status.ToString(),
                Summary3 = auditTaskItem.Md5Sum,
                Summary4 = auditTaskItem.Creator
            };
            var id = Database.InsertTask(rowSummary,
                auditTaskItem.AccountLogonType,
                auditTaskItem.AccountName,
                auditTaskItem.AccountRunLevel,
                auditTaskItem.ApplicationName,
                auditTaskItem.Comment,
                auditTaskItem.Creator,
                auditTaskItem.Flags.ToString(),
                auditTaskItem.Md5Sum == null ? null : auditTaskItem.Md5Sum.StringValue,
                auditTaskItem.Sha1Sum == null ? null : auditTaskItem.Sha1Sum.StringValue,
                auditTaskItem.Sha256Sum == null ? null : auditTaskItem.Sha256Sum.StringValue,
                auditTaskItem.Name,
                auditTaskItem.Parameters,
                auditTaskItem.Priority.ToString(),
                auditTaskItem.Status.ToString(),
                auditTaskItem.VirtualPath,
                auditTaskItem.WorkingDirectory,
                auditTaskItem.MostRecentRunTime,
                auditTaskItem.CreationDate,
                auditTaskItem.NextRunTime,
                auditTaskItem.MaxRunTime,
                auditTaskItem.ExitCode,
                auditTaskItem.WorkItemData,
                auditTaskItem.SignatureExists,
                auditTaskItem.SignatureVerified,
                auditTaskItem.SignatureDescription,
                auditTaskItem.CertificateIssuer,
                auditTaskItem.CertificateSubject);
            // Each trigger row stores its frequency as an enum name and is keyed by the task id.
            if((auditTaskItem.TriggerList != null) && (auditTaskItem.TriggerList.Count > 0))
                foreach(var trigger in auditTaskItem.TriggerList)
                    Database.InsertTaskTrigger(trigger.Begin, trigger.TriggerEnd, trigger.TriggerEnabled,
                        trigger.Frequency.ToString(), trigger.TriggerMaxRunTime, trigger.TriggerSessionChangeType,
                        trigger.TriggerSubscription, trigger.TriggerUsername, trigger.TriggerValueQueries,
                        trigger.TriggerDelay, id);
            // Each action row carries execution, e-mail, COM and message fields plus signature
            // data, with nulls when the action has no signature block.
            if((auditTaskItem.ActionList != null) && (auditTaskItem.ActionList.Count > 0))
                foreach(var action in auditTaskItem.ActionList)
                    Database.InsertTaskAction(action.ActionType, action.COMClassId, action.COMData,
                        action.EmailAttachments, action.EmailBCC, action.EmailBody, action.EmailCC,
                        action.EmailFrom, action.EmailReplyTo, action.EmailServer, action.EmailSubject,
                        action.EmailTo, action.ExecArguments, action.ExecProgramMd5sum, action.ExecProgramPath,
                        action.ExecProgramSha1sum, action.ExecProgramSha256sum, action.ExecWorkingDirectory,
                        action.ShowMessageBody, action.ShowMessageTitle,
                        action.DigitalSignature == null ? null : action.DigitalSignature.SignatureExists,
                        action.DigitalSignature == null ? null : action.DigitalSignature.SignatureVerified,
                        action.DigitalSignature == null ? null : action.DigitalSignature.Description,
                        action.DigitalSignature == null ? null : action.DigitalSignature.CertificateIssuer,
                        action.DigitalSignature == null ? null : action.DigitalSignature.CertificateSubject, id);
            return id;
        }

        /// <summary>
        /// Standalone port items pass no process name, path or owning process id.
        /// </summary>
        protected virtual long LoadPortAuditItem(object item)
        {
            return LoadPortAuditItem(item, null, null, null);
        }

        /// <summary>
        /// Stores one port. When called from LoadProcessAuditItem, the process name and path fill
        /// gaps and processid links the port to its process row.
        /// </summary>
        protected virtual long LoadPortAuditItem(object item, string procname, string procpath, long? processid)
        {
            var auditPortItem = item as Quarizo.Apollo.PortItem;
            if(auditPortItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.Ports,
                RowGUID = auditPortItem.ItemId,
                Summary1 = string.Format("{0}:{1}", auditPortItem.RemoteIP, auditPortItem.RemotePort),
                Summary2 = string.Format("{0}:{1}", auditPortItem.LocalIP, auditPortItem.LocalPort),
                Summary3 = auditPortItem.Protocol,
                Summary4 = auditPortItem.State,
                Summary5 = auditPortItem.Pid,
                Summary6 = string.IsNullOrEmpty(auditPortItem.Process) ? procname : auditPortItem.Process,
                Summary7 = string.IsNullOrEmpty(auditPortItem.Path) ? procpath : auditPortItem.Path
            };
            // An empty process name or path on the port is replaced by the caller's value, the
            // same fallback the summary uses.
            var id = Database.InsertPortItem(rowSummary,
                auditPortItem.LocalIP, auditPortItem.LocalPort, auditPortItem.RemoteIP,
                auditPortItem.RemotePort, auditPortItem.Protocol.ToString(),
                auditPortItem.State.ToString(), auditPortItem.CreationTime, auditPortItem.Pid,
                string.IsNullOrEmpty(auditPortItem.Process) ? procname : auditPortItem.Process,
                string.IsNullOrEmpty(auditPortItem.Path) ? procpath : auditPortItem.Path, processid);
            return id;
        }

        /// <summary>
        /// Stores one loaded kernel module. Its size is stored raw and byte-formatted, and its
        /// address, base and init entries raw and as hex.
        /// </summary>
        protected virtual long LoadModuleAuditItem(object item)
        {
            var auditModuleItem = item as Quarizo.Apollo.ModuleItem;
            if(auditModuleItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.Modules,
                RowGUID = auditModuleItem.ItemId,
                Summary1 = auditModuleItem.ModuleName,
                Summary2 = auditModuleItem.ModulePath,
                Summary3 = auditModuleItem.ModuleSize
            };
            var id = Database.InsertModule(rowSummary,
                auditModuleItem.ModuleName,
                auditModuleItem.ModulePath,
                (long?) auditModuleItem.ModuleSize,
                ByteConverter.Convert(auditModuleItem.ModuleSize, null, null, null) as string,
                (long?) auditModuleItem.ModuleAddress,
                HexConverter.Convert(auditModuleItem.ModuleAddress, null, null, null) as string,
                (long?) auditModuleItem.ModuleBase,
                HexConverter.Convert(auditModuleItem.ModuleBase, null, null, null) as string,
                (long?) auditModuleItem.ModuleInit,
                HexConverter.Convert(auditModuleItem.ModuleInit, null, null, null) as string);
            return id;
        }

        /// <summary>
        /// Stores one driver with its major-function entry addresses raw and as hex, then its
        /// devices, PE data and strings.
        /// </summary>
        protected virtual long LoadDriverAuditItem(object item)
        {
            var auditDriverItem = item as Quarizo.Apollo.DriverItem;
            if(auditDriverItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            var id = Database.InsertDriver(
                auditDriverItem.DriverName,
                auditDriverItem.Md5Sum == null ? null : auditDriverItem.Md5Sum.StringValue,
                auditDriverItem.Sha1Sum == null ? null : auditDriverItem.Sha1Sum.StringValue,
                auditDriverItem.Sha256Sum == null ? null : auditDriverItem.Sha256Sum.StringValue,
                auditDriverItem.SignatureExists,
                auditDriverItem.SignatureVerified,
                auditDriverItem.SignatureDescription,
                auditDriverItem.CertificateIssuer,
                auditDriverItem.CertificateSubject,
                (long?) auditDriverItem.DriverInit,
                (long?) auditDriverItem.DriverObjectAddress,
                (long?) auditDriverItem.DriverStartIo,
                (long?) auditDriverItem.DriverUnload,
                (long?) auditDriverItem.ImageBase,
                (long?) auditDriverItem.ImageSize,
                (long?) auditDriverItem.IrpMJCleanup,
                (long?) auditDriverItem.IrpMJClose,
                (long?) auditDriverItem.IrpMJCreate,
                (long?) auditDriverItem.IrpMJCreateMailslot,
                (long?) auditDriverItem.IrpMJCreateNamedPipe,
                (long?) auditDriverItem.IrpMJDeviceChange,
                (long?) auditDriverItem.IrpMJDeviceControl,
                (long?) auditDriverItem.IrpMJDirectoryControl,
                (long?) auditDriverItem.IrpMJFileSystemControl,
                (long?) auditDriverItem.IrpMjFlushBuffers,
                (long?) auditDriverItem.IrpMJInternalDeviceControl,
                (long?) auditDriverItem.IrpMJLockControl,
                (long?) auditDriverItem.IrpMJPnp,
                (long?) auditDriverItem.IrpMJPower,
                (long?) auditDriverItem.IrpMJQueryInformation,
                (long?) auditDriverItem.IrpMJQueryQuota,
                (long?) auditDriverItem.IrpMJQuerySecurity,
                (long?) auditDriverItem.IrpMJQueryVolumeInformation,
                (long?) auditDriverItem.IrpMJRead,
                (long?) auditDriverItem.IrpMJSetEa,
                (long?) auditDriverItem.IrpMJSetInformation,
                (long?) auditDriverItem.IrpMJSetQuota,
                (long?) auditDriverItem.IrpMJSetSecurity,
                (long?) auditDriverItem.IrpMJSetVolumeInformation,
                (long?) auditDriverItem.IrpMJShutdown,
                (long?) auditDriverItem.IrpMJSystemControl,
                (long?) auditDriverItem.IrpMJWrite,
                (long?) auditDriverItem.IrpMYQueryEa,
                HexConverter.Convert(auditDriverItem.DriverInit, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.DriverObjectAddress, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.DriverStartIo, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.DriverUnload, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.ImageBase, null, null, null) as string,
                ByteConverter.Convert(auditDriverItem.ImageSize, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMJCleanup, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMJClose, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMJCreate, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMJCreateMailslot, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMJCreateNamedPipe, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMJDeviceChange, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMJDeviceControl, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMJDirectoryControl, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMJFileSystemControl, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMjFlushBuffers, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMJInternalDeviceControl, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMJLockControl, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMJPnp, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMJPower, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMJQueryInformation, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMJQueryQuota, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMJQuerySecurity, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMJQueryVolumeInformation, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMJRead, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMJSetEa, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMJSetInformation, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMJSetQuota, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMJSetSecurity, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMJSetVolumeInformation, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMJShutdown, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMJSystemControl, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMJWrite, null, null, null) as string,
                HexConverter.Convert(auditDriverItem.IrpMYQueryEa, null, null, null) as string
                );
            // Device items form an array, so emptiness is tested with Length. Every object address
            // is stored raw and as hex, keyed by the driver id.
            if((auditDriverItem.DeviceItems != null) && (auditDriverItem.DeviceItems.Length > 0))
                foreach(var device in auditDriverItem.DeviceItems)
                    Database.InsertDriverDevice(device.DriverName, device.DeviceName, (long?) device.DeviceObject,
                        HexConverter.Convert(device.DeviceObject, null, null, null) as string, device.AttachedDriverName,
                        (long?) device.AttachedDriverObject,
                        HexConverter.Convert(device.AttachedDriverObject, null, null, null) as string,
                        device.AttachedDeviceName, (long?) device.AttachedDeviceObject,
                        HexConverter.Convert(device.AttachedDeviceObject, null, null, null) as string,
                        device.AttachedToDriverName, (long?) device.AttachedToDriverObject,
                        HexConverter.Convert(device.AttachedToDriverObject, null, null, null) as string,
                        device.AttachedToDeviceName, (long?) device.AttachedToDeviceObject,
                        HexConverter.Convert(device.AttachedToDeviceObject, null, null, null) as string, id);
            // PE data is linked through the driverID argument, the third parameter.
            if(auditDriverItem.PEInfo != null)
                LoadPEInfo(auditDriverItem.PEInfo, null, id);
            // Strings found in the driver are stored one row each under the driver id.
            if((auditDriverItem.Strings != null) && (auditDriverItem.Strings.Count > 0))
                foreach(var str in auditDriverItem.Strings)
                    Database.InsertDriverString(str, id);
            return id;
        }

        /// <summary>
        /// Stores one detected hook with signature data for both the hooked and the hooking module.
        /// A missing signature block stores nulls for all five of its fields.
        /// </summary>
        protected virtual long LoadHookAuditItem(object item)
        {
            var auditHookItem = item as Quarizo.Apollo.HookItem;
            if(auditHookItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.Hooks,
                RowGUID = auditHookItem.ItemId,
                Summary1 = auditHookItem.HookedFunction,
                Summary2 = auditHookItem.HookedModule,
                Summary3 = auditHookItem.HookingModule,
                Summary4 = auditHookItem.HookDescription
            };
            var id = Database.InsertHook(rowSummary,
                auditHookItem.HookDescription, auditHookItem.HookedFunction, auditHookItem.HookedModule,
                auditHookItem.HookingModule, (long?) auditHookItem.HookingAddress,
                ByteConverter.Convert(auditHookItem.HookingAddress, null, null, null) as string,
                auditHookItem.DigitalSignatureHooked == null
                    ? null
                    : auditHookItem.DigitalSignatureHooked.SignatureExists,
                auditHookItem.DigitalSignatureHooked == null
                    ? null
                    : auditHookItem.DigitalSignatureHooked.SignatureVerified,
                auditHookItem.DigitalSignatureHooked == null
                    ? null
                    : auditHookItem.DigitalSignatureHooked.Description,
                auditHookItem.DigitalSignatureHooked == null
                    ? null
                    : auditHookItem.DigitalSignatureHooked.CertificateIssuer,
                auditHookItem.DigitalSignatureHooked == null
                    ? null
                    : auditHookItem.DigitalSignatureHooked.CertificateSubject,
                auditHookItem.DigitalSignatureHooking == null
                    ? null
                    : auditHookItem.DigitalSignatureHooking.SignatureExists,
                auditHookItem.DigitalSignatureHooking == null
                    ? null
                    : auditHookItem.DigitalSignatureHooking.SignatureVerified,
                auditHookItem.DigitalSignatureHooking == null
                    ? null
                    : auditHookItem.DigitalSignatureHooking.Description,
                auditHookItem.DigitalSignatureHooking == null
                    ? null
                    : auditHookItem.DigitalSignatureHooking.CertificateIssuer,
                auditHookItem.DigitalSignatureHooking == null
                    ? null
                    : auditHookItem.DigitalSignatureHooking.CertificateSubject);
            return id;
        }

        /// <summary>
        /// Stores one DNS cache entry with a normalized record type, then its record data and that
        /// data's string, type and WINS address lists.
        /// </summary>
        protected virtual long LoadDNSEntries(object item)
        {
            var auditDNSEntryItem = item as Quarizo.Apollo.DnsEntryItem;
            if(auditDNSEntryItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.DNSEntries,
                RowGUID = auditDNSEntryItem.ItemId,
                Summary1 = auditDNSEntryItem.Host,
                Summary2 = auditDNSEntryItem.RecordName,
                Summary3 = auditDNSEntryItem.RecordType
            };

            // Change the enum access name to what the rest of humanity agrees that is it - RSIG -> RRSIG
            var type = auditDNSEntryItem.RecordType == null ? null : auditDNSEntryItem.RecordType.ToUpper();
            // After upper-casing, an RSIG type is stored as RRSIG. Any other type, for example a,
            // is stored upper-cased as A.
            if(type == "RSIG")
                type = "RRSIG";
            var id = Database.InsertDnsEntryItem(rowSummary,
                auditDNSEntryItem.DataLength,
                ByteConverter.Convert(auditDNSEntryItem.DataLength, null, null, null) as string,
                auditDNSEntryItem.Flags,
                auditDNSEntryItem.Host,
                auditDNSEntryItem.RecordName, type,
                auditDNSEntryItem.TimeToLive, null);
            // Record data is optional. When it is present, its id keys the three child lists
            // below.
            if(auditDNSEntryItem.RecordData != null)
            {
                var recordData = auditDNSEntryItem.RecordData;
                var recordDataID = Database.InsertDNSEntryRecordData(
                    recordData.AddressType,
                    recordData.AdministratorName,
                    recordData.Algorithm,
                    recordData.ATMAddress,
                    recordData.Bitmask,
                    recordData.Blob,
                    recordData.CacheTimeout,
                    recordData.CreationDate,
                    recordData.DateSigned,
                    recordData.DefaultTimeToLive,
                    recordData.Digest,
                    recordData.DigestLength,
                    ByteConverter.Convert(recordData.DigestLength, null, null, null) as string,
                    recordData.DigestType,
                    recordData.Error,
                    recordData.ExpirationDate,
                    recordData.Expire,
                    recordData.FudgeTime,
                    recordData.Host,
                    recordData.IPv4Address,
                    recordData.IPv6Address,
                    recordData.Key,
                    recordData.KeyFlags,
                    recordData.KeyLength,
                    ByteConverter.Convert(recordData.KeyLength, null, null, null) as string,
                    recordData.KeyName,
                    recordData.KeyTag,
                    recordData.LabelCount,
                    recordData.LookupTimeout,
                    recordData.MailboxErrorsName,
                    recordData.MailboxName,
                    recordData.MappingFlag,
                    recordData.Mode,
                    recordData.MxHost,
                    recordData.NextHost,
                    recordData.Order,
                    recordData.OriginalTimeToLive,
                    recordData.OriginalXid,
                    recordData.Port,
                    recordData.Preference,
                    recordData.PrimaryServerName,
                    recordData.Priority,
                    recordData.Protocol,
                    recordData.PublicKey,
                    recordData.Refresh,
                    recordData.RegularExpression,
                    recordData.Replacement,
                    recordData.Retry,
                    recordData.SerialNumber,
                    recordData.Services,
                    recordData.Signature,
                    recordData.SignatureLength,
                    ByteConverter.Convert(recordData.SignatureLength, null, null, null) as string,
                    recordData.Signer,
                    recordData.TargetHost,
                    recordData.TypeCovered,
                    recordData.Weight,
                    id);
                // Each child list is skipped when null or empty, and otherwise stored one row per
                // element.
                if((recordData.Strings != null) && (recordData.Strings.Count > 0))
                    foreach(var str in recordData.Strings)
                        Database.InsertDNSEntryRecordDataString(str, recordDataID);
                if((recordData.Types != null) && (recordData.Types.Count > 0))
                    foreach(var t in recordData.Types)
                        Database.InsertDNSEntryRecordDataType(t, recordDataID);
                if((recordData.WinsServerIPv4Addresses != null) && (recordData.WinsServerIPv4Addresses.Count > 0))
                    foreach(var winServerIPv4 in recordData.WinsServerIPv4Addresses)
                        Database.InsertDNSEntryRecordDataWinsServerIP(winServerIPv4, recordDataID);
            }
            return id;
        }

        /// <summary>
        /// Stores one ARP cache entry. Cache type and state are stored as enum names, or null.
        /// </summary>
        protected virtual long LoadArpEntryItem(object item)
        {
            var auditArpEntryItem = item as Quarizo.Apollo.ArpEntryItem;
            if(auditArpEntryItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.ARPEntries,
                RowGUID = auditArpEntryItem.ItemId,
                Summary1 = auditArpEntryItem.IPv4Address,
                Summary2 = auditArpEntryItem.PhysicalAddress,
                Summary3 = auditArpEntryItem.CacheType,
            };

            var id = Database.InsertArpEntryItem(rowSummary,
                auditArpEntryItem.CacheType.HasValue ? auditArpEntryItem.CacheType.ToString() : null,
                auditArpEntryItem.Interface,
                auditArpEntryItem.InterfaceType,
                auditArpEntryItem.IPv4Address,
                auditArpEntryItem.IPv6Address,
                auditArpEntryItem.IsRouter,
                auditArpEntryItem.LastReachable,
                auditArpEntryItem.LastUnreachable,
                auditArpEntryItem.PhysicalAddress,
                auditArpEntryItem.State.HasValue ? auditArpEntryItem.State.ToString() : null
                );
            return id;
        }

        /// <summary>
        /// Stores one routing-table entry. The metric is stored raw and as grouped digits, and the
        /// route type as its enum name or null.
        /// </summary>
        protected virtual long LoadRouteEntryItem(object item)
        {
            var auditRouteEntryItem = item as Quarizo.Apollo.RouteEntryItem;
            if(auditRouteEntryItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.RouteEntries,
                RowGUID = auditRouteEntryItem.ItemId,
                Summary1 = auditRouteEntryItem.Destination,
                Summary2 = auditRouteEntryItem.Interface,
                Summary3 = auditRouteEntryItem.Gateway,
                Summary4 = auditRouteEntryItem.RouteType
            };

            var id = Database.InsertRouteEntryItem(rowSummary,
                auditRouteEntryItem.Destination,
                auditRouteEntryItem.Gateway,
                auditRouteEntryItem.Interface,
                auditRouteEntryItem.IsAutoconfigureAddress,
                auditRouteEntryItem.IsImmortal,
                auditRouteEntryItem.IsIPv6,
                auditRouteEntryItem.IsLoopback,
                auditRouteEntryItem.IsPublish,
                (long?) auditRouteEntryItem.Metric,
                string.Format("{0:n0}", auditRouteEntryItem.Metric),
                auditRouteEntryItem.Netmask,
                auditRouteEntryItem.Origin,
                auditRouteEntryItem.PreferredLifetime,
                auditRouteEntryItem.Protocol,
                auditRouteEntryItem.RouteAge,
                auditRouteEntryItem.RouteType.HasValue ? auditRouteEntryItem.RouteType.ToString() : null,
                auditRouteEntryItem.ValidLifetime
                );
            return id;
        }

        /// <summary>
        /// Stores one system-restore change-log entry and then the registry hives backed up with
        /// it.
        /// </summary>
        protected virtual long LoadSystemRestoreAuditItem(object item)
        {
            var auditSystemRestoreItem = item as Quarizo.Apollo.SystemRestoreItem;
            if(auditSystemRestoreItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.SystemRestore,
                RowGUID = auditSystemRestoreItem.ItemId,
                Summary1 = auditSystemRestoreItem.RestorePointName,
                Summary2 = auditSystemRestoreItem.RestorePointDescription,
                PID1 = (long?) auditSystemRestoreItem.DebugInfoProcessId,
                Username = auditSystemRestoreItem.AclChangeUsername
            };

            var id = Database.InsertSystemRestoreItem(rowSummary,
                auditSystemRestoreItem.AclChangeSecurityID,
                auditSystemRestoreItem.AclChangeUsername,
                auditSystemRestoreItem.BackupFileName,
                auditSystemRestoreItem.ChangeEvent,
                auditSystemRestoreItem.ChangeLogEntryFlags,
                auditSystemRestoreItem.ChangeLogEntrySequenceNumber,
                string.Format("{0:n0}", auditSystemRestoreItem.ChangeLogEntrySequenceNumber),
                auditSystemRestoreItem.ChangeLogEntryType,
                auditSystemRestoreItem.ChangeLogFileName,
                auditSystemRestoreItem.Created,
                auditSystemRestoreItem.DebugInfoProcessId,
                auditSystemRestoreItem.DebugInfoProcessName,
                auditSystemRestoreItem.DebugInfoThreadId,
                auditSystemRestoreItem.DebugInfoTimeStamp,
                auditSystemRestoreItem.FileAttributes,
                auditSystemRestoreItem.NewFileName,
                auditSystemRestoreItem.OriginalFileName,
                auditSystemRestoreItem.OriginalShortFileName,
                auditSystemRestoreItem.OriginalVolumePath,
                auditSystemRestoreItem.ProcessName,
                auditSystemRestoreItem.RestorePointDescription,
                auditSystemRestoreItem.RestorePointFullPath,
                auditSystemRestoreItem.RestorePointName,
                auditSystemRestoreItem.RestorePointType);
            // Each hive name is stored as a child row of the restore entry.
            if((auditSystemRestoreItem.RegistryHives != null) && (auditSystemRestoreItem.RegistryHives.Count > 0))
                foreach(var hive in auditSystemRestoreItem.RegistryHives)
                    Database.InsertSystemRestoreHive(hive, id);
            return id;
        }

        /// <summary>
        /// Stores one prefetch record, its accessed-file list, and the volumes it references.
        /// </summary>
        protected virtual long LoadPrefetchAuditItem(object item)
        {
            var auditPrefetchItem = item as Quarizo.Apollo.PrefetchItem;
            if(auditPrefetchItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.Prefetch,
                RowGUID = auditPrefetchItem.ItemId,
                Summary1 = auditPrefetchItem.ApplicationFileName,
                Summary2 = auditPrefetchItem.ApplicationFullPath,
                Summary3 = auditPrefetchItem.TimesExecuted
            };

            var id = Database.InsertPrefetch(rowSummary,
                auditPrefetchItem.ApplicationFileName,
                auditPrefetchItem.ApplicationFullPath,
                auditPrefetchItem.FullPath,
                auditPrefetchItem.LastRun,
                auditPrefetchItem.Created,
                auditPrefetchItem.PrefetchHash,
                auditPrefetchItem.ReportedSizeInBytes,
                ByteConverter.Convert(auditPrefetchItem.ReportedSizeInBytes, null, null, null) as string,
                auditPrefetchItem.SizeInBytes,
                ByteConverter.Convert(auditPrefetchItem.SizeInBytes, null, null, null) as string,
                auditPrefetchItem.TimesExecuted,
                string.Format("{0:n0}", auditPrefetchItem.TimesExecuted)
                );
            // Accessed file paths are stored as text rows under the prefetch id.
            if((auditPrefetchItem.AccessedFileList != null) && (auditPrefetchItem.AccessedFileList.Count > 0))
                foreach(var file in auditPrefetchItem.AccessedFileList)
                    Database.InsertPrefetchAccessedFile(file, id);
            // Each referenced volume is stored through the volume handler with the prefetch id, so
            // it is told apart from standalone volume items.
            if((auditPrefetchItem.VolumeList != null) && (auditPrefetchItem.VolumeList.Count > 0))
                foreach(var volume in auditPrefetchItem.VolumeList)
                    LoadVolumeAuditItem(volume, id);
            return id;
        }

        /// <summary>
        /// Stores one physical disk and its partitions, with sizes byte-formatted and partition
        /// offsets in hex.
        /// </summary>
        protected virtual long LoadDiskAuditItem(object item)
        {
            var auditDiskItem = item as Quarizo.Apollo.DiskItem;
            if(auditDiskItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.Disks,
                RowGUID = auditDiskItem.ItemId,
                Summary1 = auditDiskItem.DiskName,
                Summary2 = ByteConverter.Convert(auditDiskItem.DiskSize, null, null, null) as string
            };

            var diskId = Database.InsertDisk(rowSummary,
                auditDiskItem.DiskName, (long?) auditDiskItem.DiskSize,
                ByteConverter.Convert(auditDiskItem.DiskSize, null, null, null) as string);
            // Each partition row is keyed by the disk id and stores its type as an enum name.
            if((auditDiskItem.PartitionList != null) && (auditDiskItem.PartitionList.Count > 0))
                foreach(var partition in auditDiskItem.PartitionList)
                    Database.InsertPartitionInformation((long?) partition.PartitionLength,
                        ByteConverter.Convert(partition.PartitionLength, null, null, null) as string,
                        partition.PartitionNumber, partition.PartitionOffset,
                        HexConverter.Convert(partition.PartitionOffset, null, null, null) as string,
                        partition.PartitionType.ToString(), diskId);
            return diskId;
        }

        /// <summary>
        /// Standalone volume items carry no prefetch link.
        /// </summary>
        protected virtual long LoadVolumeAuditItem(object item)
        {
            return LoadVolumeAuditItem(item, null);
        }

        /// <summary>
        /// Stores one volume. A non-null prefetchid marks it as a volume referenced by a prefetch
        /// record.
        /// </summary>
        protected virtual long LoadVolumeAuditItem(object item, long? prefetchid)
        {
            var auditVolumeItem = item as Quarizo.Apollo.VolumeItem;
            if(auditVolumeItem == null)
            {
                throw new ApplicationException("Unknown audit item type");
            }
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("The database was not properly opened");
            }
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.Volumes,
                RowGUID = auditVolumeItem.ItemId,
                Summary1 = auditVolumeItem.DriveLetter,
                Summary2 = auditVolumeItem.Name,
                Summary3 = auditVolumeItem.FileSystemName,
                Summary4 = auditVolumeItem.VolumeType,
                Summary5 = auditVolumeItem.DevicePath,
                Summary6 = auditVolumeItem.IsMounted
            };
            // Allocation-unit and sector counts are stored raw and as grouped digits. Flags and
            // volume type are stored as enum names, or null.
            var id = Database.InsertVolumeItem(rowSummary,
                auditVolumeItem.ActualAvailableAllocationUnits,
                string.Format("{0:n0}", auditVolumeItem.ActualAvailableAllocationUnits),
                auditVolumeItem.TotalAllocationUnits, string.Format("{0:n0}", auditVolumeItem.TotalAllocationUnits),
                auditVolumeItem.VolumeSerialNumber.ToString(), auditVolumeItem.BytesPerSector,
                ByteConverter.Convert(auditVolumeItem.BytesPerSector, null, null, null) as string,
                auditVolumeItem.SectorsPerAllocationUnit,
                string.Format("{0:n0}", auditVolumeItem.SectorsPerAllocationUnit),
                auditVolumeItem.CreationTime, auditVolumeItem.IsMounted, auditVolumeItem.DevicePath,
                auditVolumeItem.DriveLetter, auditVolumeItem.FileSystemFlags.HasValue
                    ? auditVolumeItem.FileSystemFlags.ToString()
                    : null, auditVolumeItem.FileSystemName, auditVolumeItem.Name, auditVolumeItem.VolumeName,
                auditVolumeItem.VolumeType.HasValue ? auditVolumeItem.VolumeType.ToString() : null, prefetchid);
            return id;
        }

        /// <summary>
        /// Stores one registry hive as a name and key pair.
        /// </summary>
        protected virtual long LoadHiveAuditItem(object item)
        {
            var auditHiveItem = item as Quarizo.Apollo.RegistryHiveItem;
            if(auditHiveItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.Hives,
                RowGUID = auditHiveItem.ItemId,
                Summary1 = auditHiveItem.HiveName,
                Summary2 = auditHiveItem.HiveKey
            };

            var id = Database.InsertHiveItem(rowSummary,
                auditHiveItem.HiveName, auditHiveItem.HiveKey);
            return id;
        }

        /// <summary>
        /// Stores one browser history entry. The visit count is stored raw and as grouped digits.
        /// </summary>
        protected virtual long LoadURLHistoryAuditItem(object item)
        {
            var auditUrlHistoryItem = item as Quarizo.Apollo.UrlHistoryItem;
            if(auditUrlHistoryItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.URLHistory,
                RowGUID = auditUrlHistoryItem.ItemId,
                Summary1 = auditUrlHistoryItem.URL,
                Summary2 = auditUrlHistoryItem.PageTitle,
                Summary3 = auditUrlHistoryItem.VisitType,
                Summary4 = auditUrlHistoryItem.BrowserName,
                Summary5 = auditUrlHistoryItem.BrowserVersion,
                Username = auditUrlHistoryItem.Username
            };
            var id = Database.InsertURLHistoryItem(rowSummary, auditUrlHistoryItem.BrowserName,
                auditUrlHistoryItem.BrowserVersion, auditUrlHistoryItem.FirstBookmarkDate,
                auditUrlHistoryItem.FirstVisitDate, auditUrlHistoryItem.Hidden, auditUrlHistoryItem.HostName,
                auditUrlHistoryItem.IndexedContent, auditUrlHistoryItem.LastVisitDate,
                auditUrlHistoryItem.LastVisitDateLocal,
                auditUrlHistoryItem.PageTitle, auditUrlHistoryItem.Profile, auditUrlHistoryItem.Thumbnail,
                auditUrlHistoryItem.Typed, auditUrlHistoryItem.URL, auditUrlHistoryItem.Username,
                auditUrlHistoryItem.VisitCount, string.Format("{0:n0}", auditUrlHistoryItem.VisitCount),
                auditUrlHistoryItem.VisitFrom, auditUrlHistoryItem.VisitType);
            return id;
        }

        /// <summary>
        /// Stores one browser cookie. Its RowGUID comes from the item's RowId, unlike most
        /// handlers, which use ItemId.
        /// </summary>
        protected virtual long LoadCookieHistory(object item)
        {
            var auditCookieHistoryItem = item as Quarizo.Apollo.CookieHistoryItem;
            if(auditCookieHistoryItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.CookieHistory,
                RowGUID = auditCookieHistoryItem.RowId,
                Summary1 = auditCookieHistoryItem.CookieName,
                Summary2 = auditCookieHistoryItem.CookieValue,
                Summary3 = auditCookieHistoryItem.CookiePath,
                Summary4 = auditCookieHistoryItem.BrowserName,
                Summary5 = auditCookieHistoryItem.BrowserVersion,
                Username = auditCookieHistoryItem.Username
            };
            var id = Database.InsertCookieHistoryItem(rowSummary, auditCookieHistoryItem.BrowserName,
                auditCookieHistoryItem.BrowserVersion,
                auditCookieHistoryItem.CookieFlags, auditCookieHistoryItem.CookieName,
                auditCookieHistoryItem.CookiePath,
                auditCookieHistoryItem.CookieValue, auditCookieHistoryItem.CreationDate,
                auditCookieHistoryItem.ExpirationDate, auditCookieHistoryItem.FileName, auditCookieHistoryItem.FilePath,
                auditCookieHistoryItem.HostName, auditCookieHistoryItem.IsHttpOnly,
                auditCookieHistoryItem.IsSecure, auditCookieHistoryItem.LastAccessedDate,
                auditCookieHistoryItem.LastModifiedDate, auditCookieHistoryItem.Profile,
                auditCookieHistoryItem.Username);
            return id;
        }

        /// <summary>
        /// Stores one saved browser form entry. Like cookies, it is keyed by RowId, and its usage
        /// count is stored raw and as grouped digits.
        /// </summary>
        protected virtual long LoadFormHistory(object item)
        {
            var auditFormHistoryItem = item as Quarizo.Apollo.FormHistoryItem;
            if(auditFormHistoryItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.FormHistory,
                RowGUID = auditFormHistoryItem.RowId,
                Summary1 = auditFormHistoryItem.FormFieldName,
                Summary2 = auditFormHistoryItem.FormFieldValue,
                Summary3 = auditFormHistoryItem.FormType,
                Summary4 = auditFormHistoryItem.BrowserName,
                Summary5 = auditFormHistoryItem.BrowserVersion,
                Username = auditFormHistoryItem.Username
            };
            var id = Database.InsertFormHistoryItem(rowSummary, auditFormHistoryItem.BrowserName,
                auditFormHistoryItem.BrowserVersion,
                auditFormHistoryItem.CreationDate, auditFormHistoryItem.EncryptedPassword,
                auditFormHistoryItem.EncryptionType, auditFormHistoryItem.FirstUsedDate,
                auditFormHistoryItem.FormFieldName, auditFormHistoryItem.FormFieldValue,
                auditFormHistoryItem.FormSubmitURL, auditFormHistoryItem.FormType, auditFormHistoryItem.Guid,
                auditFormHistoryItem.HostName, auditFormHistoryItem.HttpRealm, auditFormHistoryItem.LastUsedDate,
                auditFormHistoryItem.PasswordFieldName, auditFormHistoryItem.Profile, auditFormHistoryItem.TimesUsed,
                string.Format("{0:n0}", auditFormHistoryItem.TimesUsed), auditFormHistoryItem.Username,
                auditFormHistoryItem.UsernameFieldName, auditFormHistoryItem.UsernameFieldValue);
            return id;
        }

        /// <summary>
        /// Stores one browser download record. Downloaded and maximum bytes are stored raw and
        /// byte-formatted.
        /// </summary>
        protected virtual long LoadFileDownloadHistory(object item)
        {
            var auditFileDownloadHistoryItem = item as Quarizo.Apollo.FileDownloadHistoryItem;
            if(auditFileDownloadHistoryItem == null)
                throw new ApplicationException("Unknown audit item type");
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            var rowSummary = new SQLiteDatabase.ItemSummary
            {
                AuditType = AuditType.FileDownloadHistory,
                RowGUID = auditFileDownloadHistoryItem.ItemId,
                Summary1 = auditFileDownloadHistoryItem.SourceURL,
                Summary2 = auditFileDownloadHistoryItem.TargetDirectory,
                Summary3 = auditFileDownloadHistoryItem.DownloadType,
                Summary4 = auditFileDownloadHistoryItem.BrowserName,
                Summary5 = auditFileDownloadHistoryItem.BrowserVersion,
                Username = auditFileDownloadHistoryItem.Username
            };
            var id = Database.InsertFileDownloadHistoryItem(rowSummary,
                auditFileDownloadHistoryItem.AutoResume,
                auditFileDownloadHistoryItem.BrowserName, auditFileDownloadHistoryItem.BrowserVersion,
                auditFileDownloadHistoryItem.BytesDownloaded,
                ByteConverter.Convert(auditFileDownloadHistoryItem.BytesDownloaded, null, null, null) as string,
                auditFileDownloadHistoryItem.CacheFlags,
                auditFileDownloadHistoryItem.CacheHitCount,
                string.Format("{0:n0}", auditFileDownloadHistoryItem.CacheHitCount),
                auditFileDownloadHistoryItem.DownloadType, auditFileDownloadHistoryItem.EndDate,
                auditFileDownloadHistoryItem.FileName,
                auditFileDownloadHistoryItem.FullHttpHeader,
                auditFileDownloadHistoryItem.LastAccessedDate,
                auditFileDownloadHistoryItem.LastCacheSynchDate, auditFileDownloadHistoryItem.LastCheckedDate,
                auditFileDownloadHistoryItem.LastModifiedDate, auditFileDownloadHistoryItem.MaxBytes,
                ByteConverter.Convert(auditFileDownloadHistoryItem.MaxBytes, null, null, null) as string,
                auditFileDownloadHistoryItem.MimeType, auditFileDownloadHistoryItem.Profile,
                auditFileDownloadHistoryItem.Referrer, auditFileDownloadHistoryItem.SourceURL,
                auditFileDownloadHistoryItem.StartDate,
                auditFileDownloadHistoryItem.State, auditFileDownloadHistoryItem.TargetDirectory,
                auditFileDownloadHistoryItem.TemporaryPath, auditFileDownloadHistoryItem.Username);
            return id;
        }

        /// <summary>
        /// Inserts indicator and exploit alerts in one transaction and returns true only when it
        /// commits.
        /// </summary>
        public override bool LoadAuditAlerts(IAuditInformation auditInformation)
        {
            if(Database == null || !Database.IsOpen)
                throw new ApplicationException("The database was not properly opened");
            bool success = false;
            // The transaction is opened before the try block, so a failure to begin it reaches the
            // caller as an exception.
            Database.BeginTransaction(false);
            try
            {
                // Indicator alerts get no summary row and are inserted with the fixed values -1, 0
                // and 0. A null auditInformation throws here inside the try, ending in rollback
                // and false.
                if(auditInformation.IocAlerts != null)
                    foreach(Alert iocAlert in auditInformation.IocAlerts)
                        Database.InsertAlertItem(iocAlert, -1L, 0L, 0L);
                if(auditInformation.ExdAlerts != null)
                    foreach(Alert exdAlert in auditInformation.ExdAlerts)
                    {
                        // Exploit alerts are marked as having an event, and each gets its own
                        // summary row built from the alert's event id, text, process data and
                        // detection time.
                        exdAlert.IsEventAvailable = true;
                        var rowSummary = new SQLiteDatabase.ItemSummary
                        {
                            AuditType = AuditType.ExploitAlertsAgentEvents,
                            RowGUID = exdAlert.GetEventId(),
                            Summary1 = exdAlert.ToString(),
                            Summary2 = exdAlert.ProcessName,
                            Summary3 = exdAlert.EarliestDetectionTime,
                            PID1 = exdAlert.ProcessId,
                            PID2 = exdAlert.ParentProcessId
                        };
                        // The insert's return value is stored back on the alert, so the caller's
                        // alert objects keep their summary ids even after a later rollback.
                        exdAlert.SummaryId = Database.InsertAlertItem(exdAlert, rowSummary);
                    }
                if(!Cancelled)
                {
                    success = true;
                    Database.CommitTransaction();
                }
                else
                    Database.RollBackTransaction();
            }
            catch(Exception ex)
            {
                success = false;
                // Unlike the other loaders, failures here are logged at info level and include the
                // stack trace.
                log.Info("Problem encounted while loading Alert Information - " + ex.Message);
                log.Info("StackTrace: " + ex.StackTrace);
                Database.RollBackTransaction();
            }
            return success;
        }

        /// <summary>
        /// Builds an upper-case path used for matching by cutting whatever follows the first
        /// whitespace in the extension. For example c:\dir\a.exe /s becomes C:\DIR\A.EXE. Any
        /// exception from the path helpers yields null.
        /// </summary>
        private string GetNormalizedPath(string path)
        {
            //  This is a fairly gnarly bit of path mystification
            //  x:\path\filename.cnt:alternatetext - (no spaces in path)
            //  x:\path\filename.cnt:alternatetext /options - (path contains spaces)
            //  x:\Program Files\foo - (path contains entirely random and unpredictable spaces)
            //  x:\path\filename.cnt
            //  x:\path\filename.cnt.3631369002
            //  x:\path\filename - path is obviously, horribly, and intentionally wrong, but we can generate a usable normalized result from it anyway
            //  x:\path\filename.cnt'  - have to trim leading, trailing characters
            try
            {
                var normalizedPath = path;
                // Only surrounding double quotes are removed. Quotes inside the path are left in
                // place.
                if(!string.IsNullOrEmpty(normalizedPath))
                {
                    var trimmedBeginning = normalizedPath.TrimStart('"');
                    normalizedPath = trimmedBeginning.TrimEnd('"');
                }
                // Paths without an extension, such as c:\dir\file, skip the rebuild and are only
                // upper-cased, to C:\DIR\FILE.
                if(Path.HasExtension(normalizedPath))
                {
                    normalizedPath = Path.Combine(Path.GetDirectoryName(normalizedPath),
                        Path.GetFileNameWithoutExtension(normalizedPath) +
                        Path.GetExtension(normalizedPath).Split()[0]);
                }
                // Upper-casing makes later comparisons ignore case. A null path reaches this line
                // and throws, which the catch turns into null.
                return normalizedPath.ToUpper();
            }
            catch(Exception)
            {
                // Malformed paths, such as ones with characters the path helpers reject, produce
                // no normalized path rather than an error.
                return null;
            }
        }

        /// <summary>
        /// Tells whether a string can be used as a file path. It returns false for null or empty
        /// input, for strings that FileInfo rejects, and, when rooting is required, for relative
        /// paths.
        /// </summary>
        [DebuggerStepThrough]
        private bool IsValidPath(string path, bool requireRooted = false)
        {
            if(string.IsNullOrEmpty(path))
                return false;
            try
            {
                {
                    // The FileInfo object exists only to make the framework validate the string.
                    // Its file is never touched or checked for existence.
                    var dummyAccess = new FileInfo(path);
                }
            }
            catch(Exception)
            {
                return false;
            }
            // Among other things, filtering on rooted paths will give you a hint as to whether you're working with a registry key or a file path
            if(requireRooted)
                if(Path.IsPathRooted(path) == false)
                    return false;
            // Passing strings are only path-shaped. For example a registry key such as Software\x
            // passes when rooting is not required.
            return true;
        }

        /// <summary>
        /// Returns an agent detail by name. When the detail is an array whose first element is an
        /// XML node with a value, it returns that node's text, converted to the proper type for
        /// known numeric, boolean and time names. Any other value is returned as it was stored.
        /// </summary>
        private object ExtrapolateValueIfTypeNotAvailable(Quarizo.Apollo.StateAgentInspectorItem eventItem, string name)
        {
            var value = eventItem.Details[name] as object;
            // Only the first node is used. An empty array, or a first element that is not an XML
            // node with a value, leaves the array itself as the result, which callers' as casts
            // then turn into null.
            if(value is Array && (value as Array).Length > 0)
            {
                var innerValue = (value as Array).GetValue(0) as XmlNode;
                if(innerValue != null && innerValue.Value != null)
                {
                    value = innerValue.Value;
                    // Names not listed stay strings. For example md5, process and path come back
                    // as text.
                    switch(name)
                    {
                        // From XML, we start off with long values individually wrapped in Strings - track down all the long
                        // values, and get them typed properly

                    case "size":
                    case "pid":
                    case "parentPid":
                    case "writes":
                    case "numBytesSeenWritten":
                    case "localPort":
                    case "remotePort":
                        // The pid detail 1234 becomes long 1234. Non-numeric text throws
                        // FormatException, which aborts the file in LoadAuditFile's catch.
                        value = long.Parse((string) value);
                        break;
                    case "lowestFileOffsetSeen":
                        value = ulong.Parse((string) value);
                        break;
                    case "closed":
                        value = bool.Parse((string) value);
                        break;
                    case "startTime":
                        value = DateTime.Parse(value as string);
                        break;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Counts Processes rows that match all four values and reports whether any exist.
        /// </summary>
        private bool IsProcessDuplicated(long? pid = null, long? parentpid = null, string name = null,
            DateTime? started = null)
        {
            var query =
                @"SELECT COUNT(*) 
					FROM Processes 
					WHERE ( PID = @pid AND ParentPID = @parentpid AND ProcessName = @name AND StartTime = @starttime );";

            // The scalar comes back through an as cast to long?, so a result of any other type
            // counts as no match.
            var result = Database.ExecuteScalar(query, new QueryParameter("@pid", pid),
                new QueryParameter("@parentpid", parentpid),
                new QueryParameter("@name", name),
                new QueryParameter("@starttime", started)) as long?;

            // True only for a count of one or more.
            return (result != null && result.Value > 0);
        }
    }
}
