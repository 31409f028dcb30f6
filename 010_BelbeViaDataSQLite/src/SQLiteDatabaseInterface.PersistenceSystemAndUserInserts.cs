/*
 * Writes audit findings into a SQLite database one row at a time. It covers persistence entries,
 * system information, network adapters, IP addresses, system strings and user accounts, and it
 * also prepares an insert for prefetch rows. Each table has a private property that builds a
 * parameterized INSERT from the shared Connection on first use and caches it in a field. Each
 * public Insert method takes the next value of a per-table counter as the row ID, overwrites every
 * named parameter, runs the statement and returns that ID. Callers link rows by passing returned
 * IDs down: an audit result ID into system, user and persistence rows, a system ID into network
 * rows, and a network ID into IP rows. Connection must be set before the first insert into each
 * table.
 */
using System.Data.SQLite;

namespace BelbeVia.Data.SQLite
{
    /// <summary>
    ///     Provides an interface to SQLite
    /// </summary>
    public partial class SQLiteDatabaseInterface : IDatabaseInterface
    {
        #region Persistence

        /// <summary>
        ///     Inserts a persistence item into the database
        /// </summary>
        /// <param name="rowid">A unique row id for this item</param>
        /// <param name="persistencetype">The persistence type </param>
        /// <param name="linkfilepath">The path of the link file</param>
        /// <param name="arguments">The arguments of the item</param>
        /// <param name="certificateissuer">The issuer of the certificate</param>
        /// <param name="certificatesubject">The subject of the certificate</param>
        /// <param name="descriptivename">The descriptive name of the service or run key</param>
        /// <param name="fileaccessed">The date and time of the last acces of the file</param>
        /// <param name="filechanged">The date and time when the item was last modified</param>
        /// <param name="filecreated">The date and time when the item was created</param>
        /// <param name="filemodified">The date and time when the item was modified</param>
        /// <param name="fileowner">The file owner</param>
        /// <param name="filepath">The filepath of the file</param>
        /// <param name="md5sum">The Md5 sum of the binary refenced by the service or run key</param>
        /// <param name="mode">The file access mode</param>
        /// <param name="pathcertificateissuer">If the item had a path that was signed and validated, the certificate issuer</param>
        /// <param name="pathcertificatesubject">If the item had a path that was signed and validated, the certificate subject</param>
        /// <param name="pathmd5sum">The md5sum of the executable path</param>
        /// <param name="pathsha1sum">The sha1 sum of the executable path</param>
        /// <param name="pathsha256sum">The sha256 sum of the executable path</param>
        /// <param name="pathsignaturedescription">The signature description of the executable path</param>
        /// <param name="pathsignatureexists">Whether or not the executable has a signature</param>
        /// <param name="pathsignatureverified">Whether or not the signature has been verified</param>
        /// <param name="regcontext">The registry context</param>
        /// <param name="regmodified">The last modification date of the reg key</param>
        /// <param name="regowner">The owner of the registry key</param>
        /// <param name="regpath">The registry path of the the item</param>
        /// <param name="regtext">The text to interpret the registry value</param>
        /// <param name="regvalue">The registry value of the item</param>
        /// <param name="servicedll">The dll path of the servicedll</param>
        /// <param name="servicedllcertificateissuer">If the servicedll had a path that was signed and validated, the certificate issuer</param>
        /// <param name="servicedllcertificatesubject">If the servicedll had a path that was signed and validated, the certificate subject</param>
        /// <param name="servicedllmd5sum">The md5 sum of the servicedll</param>
        /// <param name="servicedllsha1sum">The sha1 sum of the servicedll</param>
        /// <param name="servicedllsha256sum">The sha256 sum of the servicedll</param>
        /// <param name="servicedllsignaturedescription">The signature description of the servicedll</param>
        /// <param name="servicedllsignatureexists">Whether or not the servicedll has a signature</param>
        /// <param name="servicedllsignatureverified">Whether or not the servicedll's signature is verified</param>
        /// <param name="servicename">The name of the service</param>
        /// <param name="servicepath">The service path of the item</param>
        /// <param name="sha1sum">The sha1 sum of the executable referenced by the service</param>
        /// <param name="sha256sum">The sha256 sum of the executable referenced by the service</param>
        /// <param name="signaturedescription">The signature description</param>
        /// <param name="signatureexists">True if the item has a signature, false otherwise</param>
        /// <param name="signatureverified">True if the item was signed and verified, false otherwise</param>
        /// <param name="startedas">The information on how the item was started</param>
        /// <param name="status">The status of the service</param>
        /// <param name="auditresultid">The foriegn key to the parent audit resultid</param>
        /// <returns>The id of the inserted item</returns>
        public long InsertPersistenceItem(string rowid =    null, string persistencetype = null, string linkfilepath = null, 
            string arguments = null, string certificateissuer = null, string certificatesubject = null, string descriptivename = null,
            System.DateTime? fileaccessed = null, System.DateTime? filechanged = null, System.DateTime? filecreated = null,
            System.DateTime? filemodified = null, string fileowner = null, string filepath = null, string md5sum = null, string mode = null,
            string pathcertificateissuer = null, string pathcertificatesubject = null, string pathmd5sum = null, string pathsha1sum =null, string pathsha256sum = null, string pathsignaturedescription = null, bool? pathsignatureexists = null, bool? pathsignatureverified = null, 
            string regcontext = null, System.DateTime? regmodified = null, string regowner = null, string regpath = null, 
            string regtext = null, byte[] regvalue = null, string servicedll = null, string servicedllcertificateissuer = null, string servicedllcertificatesubject = null, string servicedllmd5sum = null, string servicedllsha1sum = null, string servicedllsha256sum = null, string servicedllsignaturedescription = null, bool? servicedllsignatureexists = null, bool? servicedllsignatureverified = null, 
            string servicename = null, string servicepath = null, string sha1sum = null, string sha256sum = null, 
            string signaturedescription = null, bool? signatureexists = null, bool? signatureverified = null, 
            string startedas = null, string status = null, long? auditresultid = null)
        {
            // The ID comes from the in-memory counter, not from SQLite, so it is known before the
            // insert and can be returned for use as a foreign key. For example, with
            // CurrentPersistenceID at 9 the row gets ID 10 and 10 is returned. The counter moves
            // before ExecuteNonQuery runs, so if the insert throws, that ID is skipped and the
            // next call takes the following number.
            long persistenceid = ++CurrentPersistenceID;
            // Every parameter is assigned on every call because the same command object is reused
            // across inserts. If an assignment were left out, the value bound by the previous
            // insert would be written again. Arguments left at their default are bound as null.
            InsertPersistenceItemCommand.Parameters["@id"].Value = persistenceid;
            InsertPersistenceItemCommand.Parameters["@rowid"].Value = rowid;
            InsertPersistenceItemCommand.Parameters["@persistencetype"].Value = persistencetype;
            InsertPersistenceItemCommand.Parameters["@linkfilepath"].Value = linkfilepath;
            InsertPersistenceItemCommand.Parameters["@arguments"].Value = arguments;
            InsertPersistenceItemCommand.Parameters["@certificateissuer"].Value = certificateissuer;
            InsertPersistenceItemCommand.Parameters["@certificatesubject"].Value = certificatesubject;
            InsertPersistenceItemCommand.Parameters["@descriptivename"].Value = descriptivename;
            InsertPersistenceItemCommand.Parameters["@fileaccessed"].Value = fileaccessed;
            InsertPersistenceItemCommand.Parameters["@filechanged"].Value = filechanged;
            InsertPersistenceItemCommand.Parameters["@filecreated"].Value = filecreated;
            InsertPersistenceItemCommand.Parameters["@filemodified"].Value = filemodified;
            InsertPersistenceItemCommand.Parameters["@fileowner"].Value = fileowner;
            InsertPersistenceItemCommand.Parameters["@filepath"].Value = filepath;
            InsertPersistenceItemCommand.Parameters["@md5sum"].Value = md5sum;
            InsertPersistenceItemCommand.Parameters["@mode"].Value = mode;
            InsertPersistenceItemCommand.Parameters["@pathcertificateissuer"].Value = pathcertificateissuer;
            InsertPersistenceItemCommand.Parameters["@pathcertificatesubject"].Value = pathcertificatesubject;
            InsertPersistenceItemCommand.Parameters["@pathmd5sum"].Value = pathmd5sum;
            InsertPersistenceItemCommand.Parameters["@pathsha1sum"].Value = pathsha1sum;
            InsertPersistenceItemCommand.Parameters["@pathsha256sum"].Value = pathsha256sum;
            InsertPersistenceItemCommand.Parameters["@pathsignaturedescription"].Value = pathsignaturedescription;
            InsertPersistenceItemCommand.Parameters["@pathsignatureexists"].Value = pathsignatureexists;
            InsertPersistenceItemCommand.Parameters["@pathsignatureverified"].Value = pathsignatureverified;
            InsertPersistenceItemCommand.Parameters["@regcontext"].Value = regcontext;
            InsertPersistenceItemCommand.Parameters["@regmodified"].Value = regmodified;
            InsertPersistenceItemCommand.Parameters["@regowner"].Value = regowner;
            InsertPersistenceItemCommand.Parameters["@regpath"].Value = regpath;
            InsertPersistenceItemCommand.Parameters["@regtext"].Value = regtext;
            InsertPersistenceItemCommand.Parameters["@regvalue"].Value = regvalue;
            InsertPersistenceItemCommand.Parameters["@servicedll"].Value = servicedll;
            InsertPersistenceItemCommand.Parameters["@servicedllcertificateissuer"].Value = servicedllcertificateissuer;
            InsertPersistenceItemCommand.Parameters["@servicedllcertificatesubject"].Value = servicedllcertificatesubject;
            InsertPersistenceItemCommand.Parameters["@servicedllmd5sum"].Value = servicedllmd5sum;
            InsertPersistenceItemCommand.Parameters["@servicedllsha1sum"].Value = servicedllsha1sum;
            InsertPersistenceItemCommand.Parameters["@servicedllsha256sum"].Value = servicedllsha256sum;
            InsertPersistenceItemCommand.Parameters["@servicedllsignaturedescription"].Value = servicedllsignaturedescription;
            InsertPersistenceItemCommand.Parameters["@servicedllsignatureexists"].Value = servicedllsignatureexists;
            InsertPersistenceItemCommand.Parameters["@servicedllsignatureverified"].Value = servicedllsignatureverified;
            InsertPersistenceItemCommand.Parameters["@servicename"].Value = servicename;
            InsertPersistenceItemCommand.Parameters["@servicepath"].Value = servicepath;
            InsertPersistenceItemCommand.Parameters["@sha1sum"].Value = sha1sum;
            InsertPersistenceItemCommand.Parameters["@sha256sum"].Value = sha256sum;
            InsertPersistenceItemCommand.Parameters["@signaturedescription"].Value = signaturedescription;
            InsertPersistenceItemCommand.Parameters["@signatureexists"].Value = signatureexists;
            InsertPersistenceItemCommand.Parameters["@signatureverified"].Value = signatureverified;
            InsertPersistenceItemCommand.Parameters["@startedas"].Value = startedas;
            InsertPersistenceItemCommand.Parameters["@status"].Value = status;
            InsertPersistenceItemCommand.Parameters["@auditresultid"].Value = auditresultid;
            // Runs the INSERT synchronously and ignores the affected-row count. A SQLite error,
            // such as a constraint failure, reaches the caller after the counter has already
            // moved.
            InsertPersistenceItemCommand.ExecuteNonQuery();
            // Returns the ID that was written to the ID column, so the caller can refer to this
            // row without querying it back.
            return persistenceid;
        }

        #endregion

        #region SystemInformation
        /// <summary>
        /// Lazily built INSERT for the Systems table. The first successful read creates the command
        /// and every later read returns the same SQLiteCommand, so all InsertSystemInfoItem calls
        /// share one parameter collection.
        /// </summary>
        private SQLiteCommand InsertSystemInfoItemCommand
        {
            get
            {
                // The field stays null until initialization succeeds. If Connection is still null
                // at that point, initialization does nothing and this getter returns null, and the
                // next read tries again.
                if (insertSystemInfoItemCommand == null)
                {
                    InitializeInsertSystemInfoItemCommand();
                }
                // Once cached, the command is not rebuilt, even if Connection is replaced later.
                return insertSystemInfoItemCommand;
            }
        }

        /// <summary>
        /// Builds the Systems INSERT with 28 columns and 28 matching placeholders, then registers
        /// one untyped SQLiteParameter for each placeholder. Values are filled in later, on every
        /// call to InsertSystemInfoItem.
        /// </summary>
        private void InitializeInsertSystemInfoItemCommand()
        {
            // With no connection there is nothing to create a command from. The method returns and
            // leaves the cached field null.
            if (Connection == null) return;
            var cmd = Connection.CreateCommand();
            // Columns and VALUES entries are matched by position. A column added to one list must
            // go in at the same place in the other list and also be registered as a parameter
            // below. The tab characters before some placeholders are only whitespace to SQLite.
            cmd.CommandText =
            "INSERT INTO Systems(" +
            " ID," +
            " RowId," +
            " AvailablePhysicalMemory," +
            " BiosDate," +
            " BiosVersion," +
            " Domain," +
            " Hostname," +
            " InstallDate," +
            " LoggedInUser," +
            " MachineName," +
            " OsBitness," +
            " OsBuild," +
            " OsString," +
            " PatchLevel," +
            " NetworkAdapter," +
            " ProcessorIdentity," +
            " ProcessorType," +
            " ProductId," +
            " ProductName," +
            " Organization," +
            " Owner," +
            " SystemDate," +
            " SystemDirectory," +
            " TimeZoneDST," +
            " TimeZoneStandard," +
            " TotalPhysicalMemory," +
            " Uptime," +
            " AuditResultId" +
            ")" +
            "VALUES (" +
            " @id," +
            " @rowid," +
            " @availablephysicalmemory," +
            " @biosdate," +
            " @biosversion," +
            " @domain," +
            "\t@hostname," +
            " @installdate," +
            " @loggedinuser," +
            "\t@machineName," +
            " @osbitness," +
            " @osbuild," +
            " @osstring," +
            " @patchlevel," +
            " @networkadapter," +
            " @processoridentity," +
            " @processortype," +
            "\t@productid," +
            " @productname," +
            " @organization," +
            " @owner," +
            " @systemdate," +
            " @systemdirectory," +
            " @timezonedst," +
            " @timezonestandard," +
            " @totalphysicalmemory," +
            " @uptime," +
            " @auditresultid);";

            // These names must match the placeholders in the SQL text, because
            // InsertSystemInfoItem looks up each parameter by name to set its value.
            cmd.Parameters.Add(new SQLiteParameter("@id"));
            cmd.Parameters.Add(new SQLiteParameter("@rowid"));
            cmd.Parameters.Add(new SQLiteParameter("@availablephysicalmemory"));
            cmd.Parameters.Add(new SQLiteParameter("@biosdate"));
            cmd.Parameters.Add(new SQLiteParameter("@biosversion"));
            cmd.Parameters.Add(new SQLiteParameter("@domain"));
            cmd.Parameters.Add(new SQLiteParameter("@hostname"));
            cmd.Parameters.Add(new SQLiteParameter("@installdate"));
            cmd.Parameters.Add(new SQLiteParameter("@loggedinuser"));
            cmd.Parameters.Add(new SQLiteParameter("@machineName"));
            cmd.Parameters.Add(new SQLiteParameter("@osbitness"));
            cmd.Parameters.Add(new SQLiteParameter("@osbuild"));
            cmd.Parameters.Add(new SQLiteParameter("@osstring"));
            cmd.Parameters.Add(new SQLiteParameter("@patchlevel"));
            cmd.Parameters.Add(new SQLiteParameter("@networkadapter"));
            cmd.Parameters.Add(new SQLiteParameter("@processoridentity"));
            cmd.Parameters.Add(new SQLiteParameter("@processortype"));
            cmd.Parameters.Add(new SQLiteParameter("@productid"));
            cmd.Parameters.Add(new SQLiteParameter("@productname"));
            cmd.Parameters.Add(new SQLiteParameter("@organization"));
            cmd.Parameters.Add(new SQLiteParameter("@owner"));
            cmd.Parameters.Add(new SQLiteParameter("@systemdate"));
            cmd.Parameters.Add(new SQLiteParameter("@systemdirectory"));
            cmd.Parameters.Add(new SQLiteParameter("@timezonedst"));
            cmd.Parameters.Add(new SQLiteParameter("@timezonestandard"));
            cmd.Parameters.Add(new SQLiteParameter("@totalphysicalmemory"));
            cmd.Parameters.Add(new SQLiteParameter("@uptime"));
            cmd.Parameters.Add(new SQLiteParameter("@auditresultid"));
            // The command is stored only after its text and all parameters are in place, so the
            // getter never returns a half-built command.
            insertSystemInfoItemCommand = cmd;
        }
        /// <summary>
        /// Inserts one Systems row. Every argument is optional, and any that is not given is bound
        /// as null. auditresultid ties the row to its audit result, and the returned ID is the
        /// value InsertNetworkInfo takes as systemid.
        /// </summary>
        public long InsertSystemInfoItem(string rowid = null, ulong? availablephysicalmemory = null, string biosdate = null,
            string biosversion = null, string domain = null, string hostname = null, System.DateTime? installdate = null, string loggedinuser = null, string machineName = null,
            string osbitness = null, string osbuild = null, string osstring = null, string patchlevel = null, string networkadapter = null, string processoridentity = null, string processortype = null,
            string productid = null, string productname = null, string organization = null, string owner = null, System.DateTime? systemdate = null, string systemdirectory = null, string timezonedst = null,
            string timezonestandard = null, ulong? totalphysicalmemory = null, System.TimeSpan? uptime = null, long? auditresultid = null)
        {
            // With CurrentSystemInfoID at 0, the first system row gets ID 1 and the second gets ID
            // 2. The counter is instance state shared by every call on this object.
            long systemid = ++CurrentSystemInfoID;
            InsertSystemInfoItemCommand.Parameters["@id"].Value = systemid;
            InsertSystemInfoItemCommand.Parameters["@rowid"].Value = rowid;
            // The ulong? memory sizes, the DateTime? values and the TimeSpan? uptime are assigned
            // as they are, and the SQLite provider decides how to store them.
            InsertSystemInfoItemCommand.Parameters["@availablephysicalmemory"].Value = availablephysicalmemory;
            InsertSystemInfoItemCommand.Parameters["@biosdate"].Value = biosdate;
            InsertSystemInfoItemCommand.Parameters["@biosversion"].Value = biosversion;
            InsertSystemInfoItemCommand.Parameters["@domain"].Value = domain;
            InsertSystemInfoItemCommand.Parameters["@hostname"].Value = hostname;
            InsertSystemInfoItemCommand.Parameters["@installdate"].Value = installdate;
            InsertSystemInfoItemCommand.Parameters["@loggedinuser"].Value = loggedinuser;
            // The placeholder keeps the mixed-case name machineName, the same as in the SQL text
            // and in the registered parameter.
            InsertSystemInfoItemCommand.Parameters["@machineName"].Value = machineName;
            InsertSystemInfoItemCommand.Parameters["@osbitness"].Value = osbitness;
            InsertSystemInfoItemCommand.Parameters["@osbuild"].Value = osbuild;
            InsertSystemInfoItemCommand.Parameters["@osstring"].Value = osstring;
            InsertSystemInfoItemCommand.Parameters["@patchlevel"].Value = patchlevel;
            InsertSystemInfoItemCommand.Parameters["@networkadapter"].Value = networkadapter;
            InsertSystemInfoItemCommand.Parameters["@processoridentity"].Value = processoridentity;
            InsertSystemInfoItemCommand.Parameters["@processortype"].Value = processortype;
            InsertSystemInfoItemCommand.Parameters["@productid"].Value = productid;
            InsertSystemInfoItemCommand.Parameters["@productname"].Value = productname;
            InsertSystemInfoItemCommand.Parameters["@organization"].Value = organization;
            InsertSystemInfoItemCommand.Parameters["@owner"].Value = owner;
            InsertSystemInfoItemCommand.Parameters["@systemdate"].Value = systemdate;
            InsertSystemInfoItemCommand.Parameters["@systemdirectory"].Value = systemdirectory;
            InsertSystemInfoItemCommand.Parameters["@timezonedst"].Value = timezonedst;
            InsertSystemInfoItemCommand.Parameters["@timezonestandard"].Value = timezonestandard;
            InsertSystemInfoItemCommand.Parameters["@totalphysicalmemory"].Value = totalphysicalmemory;
            InsertSystemInfoItemCommand.Parameters["@uptime"].Value = uptime;
            InsertSystemInfoItemCommand.Parameters["@auditresultid"].Value = auditresultid;
            // Runs the insert with the values set above. An exception here leaves the counter
            // already moved past systemid.
            InsertSystemInfoItemCommand.ExecuteNonQuery();
            // Pass this ID as systemid to InsertNetworkInfo for each adapter found on this system.
            return systemid;
        }


        #endregion

        #region Network
        /// <summary>
        /// Lazily built, cached INSERT for the Networks table, created on the first read after
        /// Connection is available.
        /// </summary>
        private SQLiteCommand InsertNetworkInfoCommand
        {
            get
            {
                // The command is built only while the field is null. Without a connection the
                // getter returns null, and the next read tries again.
                if (insertNetworkInfoCommand == null)
                {
                    InitializeInsertNetworkInfoCommand();
                }
                return insertNetworkInfoCommand;
            }
        }
        /// <summary>
        /// Prepares the Networks INSERT with seven placeholders and registers one parameter for
        /// each placeholder.
        /// </summary>
        private void InitializeInsertNetworkInfoCommand()
        {
            // Returns without caching anything when there is no connection, so the command is
            // built on a later read.
            if (Connection == null) return;
            var cmd = Connection.CreateCommand();
            // Network rows carry no audit result ID. They reach an audit only through SystemId,
            // the ID returned by InsertSystemInfoItem.
            cmd.CommandText =
            "INSERT INTO Networks(" +
            " ID," +
            " Adapter," +
            " Description," +
            " DhcpLeaseExpires," +
            " DhcpLeaseObtained," +
            " MacAddress," +
            " SystemId" +
            " )" +
            "VALUES (" +
            " @id," +
            " @adapter," +
            " @description," +
            " @dhcpleaseexpires," +
            " @dhcpleaseobtained," +
            " @macaddress," +
            " @systemId" +
            " );";
            // One parameter for each placeholder in the SQL text, in the same order.
            cmd.Parameters.Add(new SQLiteParameter("@id"));
            cmd.Parameters.Add(new SQLiteParameter("@adapter"));
            cmd.Parameters.Add(new SQLiteParameter("@description"));
            cmd.Parameters.Add(new SQLiteParameter("@dhcpleaseexpires"));
            cmd.Parameters.Add(new SQLiteParameter("@dhcpleaseobtained"));
            cmd.Parameters.Add(new SQLiteParameter("@macaddress"));
            cmd.Parameters.Add(new SQLiteParameter("@systemId"));
            // The command is cached only after all seven parameters are registered.
            insertNetworkInfoCommand = cmd;
        }
        /// <summary>
        /// adapter, description, the two lease times and macaddress are required positional
        /// arguments, although any of them may be null. systemid is optional. When it is omitted,
        /// null is bound and the adapter is not linked to any system row.
        /// </summary>
        public long InsertNetworkInfo(string adapter, string description, System.DateTime? dhcpleaseexpires, System.DateTime? dhcpleaseobtained,
            string macaddress, long? systemid = null)
        {
            // Same counter scheme as the other tables. For example, after three adapters have been
            // inserted, CurrentNetworkInfoID is 3, so the next adapter gets ID 4.
            long networkid = ++CurrentNetworkInfoID;
            InsertNetworkInfoCommand.Parameters["@id"].Value = networkid;
            InsertNetworkInfoCommand.Parameters["@adapter"].Value = adapter;
            InsertNetworkInfoCommand.Parameters["@description"].Value = description;
            InsertNetworkInfoCommand.Parameters["@dhcpleaseexpires"].Value = dhcpleaseexpires;
            InsertNetworkInfoCommand.Parameters["@dhcpleaseobtained"].Value = dhcpleaseobtained;
            InsertNetworkInfoCommand.Parameters["@macaddress"].Value = macaddress;
            InsertNetworkInfoCommand.Parameters["@systemid"].Value = systemid;
            InsertNetworkInfoCommand.ExecuteNonQuery();
            // Pass this ID as netwokid to InsertIpInfo for each address bound to the adapter.
            return networkid;
        }
        #endregion

        #region IP

        /// <summary>
        /// Lazily built, cached INSERT for the IPs table. Every InsertIpInfo call reuses it.
        /// </summary>
        private SQLiteCommand InsertIpInfoCommand
        {
            get
            {
                // Built once, on the first read that finds a connection. Until then the getter
                // returns null.
                if (insertIpInfoCommand == null)
                {
                    InitializeInsertIpInfoCommand();
                }
                return insertIpInfoCommand;
            }
        }
        /// <summary>
        /// Prepares the IPs INSERT with four placeholders and registers one parameter for each.
        /// </summary>
        private void InitializeInsertIpInfoCommand()
        {
            // Without a connection nothing is created or cached.
            if (Connection == null) return;
            var cmd = Connection.CreateCommand();
            // Each IP row points to its adapter through NetworkId, so an adapter with several
            // addresses produces several IPs rows that share one NetworkId.
            cmd.CommandText =
            "INSERT INTO IPs(" +
            " ID," +
            " Address," +
            " SubnetMask," +
            " NetworkId" +
            " )" +
            "VALUES (" +
            " @id," +
            " @ipaddress," +
            " @subnetmask," +
            " @networkid" +
            " );";
            cmd.Parameters.Add(new SQLiteParameter("@id"));
            cmd.Parameters.Add(new SQLiteParameter("@ipaddress"));
            cmd.Parameters.Add(new SQLiteParameter("@subnetmask"));
            cmd.Parameters.Add(new SQLiteParameter("@networkid"));
            // The command is cached only after its four parameters are registered.
            insertIpInfoCommand = cmd;
        }
        /// <summary>
        /// netwokid should be a value returned by InsertNetworkInfo. For example, an adapter
        /// inserted as network 3 with two addresses takes two calls, each passing 3, and gets two
        /// consecutive IP IDs back. Omitting it binds null.
        /// </summary>
        public long InsertIpInfo(string ipaddress, string subnetmask, long? netwokid = null)
        {
            // The next IPs ID comes from a counter of its own, separate from the network and
            // system counters.
            long ipid = ++CurrentIpInfoID;
            InsertIpInfoCommand.Parameters["@id"].Value = ipid;
            InsertIpInfoCommand.Parameters["@ipaddress"].Value = ipaddress;
            InsertIpInfoCommand.Parameters["@subnetmask"].Value = subnetmask;
            // The argument is bound to the @networkid placeholder, which fills the NetworkId
            // column.
            InsertIpInfoCommand.Parameters["@networkid"].Value = netwokid;
            InsertIpInfoCommand.ExecuteNonQuery();
            return ipid;
        }
        #endregion

        #region SystemString

        /// <summary>
        /// Lazily built, cached INSERT for SystemStrings, shared by every InsertSystemStrings call.
        /// </summary>
        private SQLiteCommand InsertSystemStringsCommand
        {
            get
            {
                // Built on the first read that finds a connection. Until then the getter returns
                // null.
                if (insertSystemStringsCommand == null)
                {
                    InitializeInsertSystemStringsCommand();
                }
                return insertSystemStringsCommand;
            }
        }

        /// <summary>
        /// Prepares the SystemStrings INSERT with five placeholders: the ID, the string, and three
        /// optional owner IDs.
        /// </summary>
        private void InitializeInsertSystemStringsCommand()
        {
            // Returns without caching anything while Connection is null.
            if (Connection == null) return;
            var cmd = Connection.CreateCommand();
            // One table holds single strings for several kinds of owner. Each row stores one
            // string plus whichever of SysInfoAnomaliesId, DhcpServerId or IpGatewayId the caller
            // supplies. A list of strings is therefore stored as one row per string.
            cmd.CommandText =
            "INSERT INTO SystemStrings(" +
            " ID," +
            " StringValue," +
            " SysInfoAnomaliesId," +
            " DhcpServerId," +
            " IpGatewayId" +
            " )" +
            "VALUES (" +
            " @id," +
            " @strval," +
            " @sysInfoAnomaliesId," +
            " @dhcpServerId," +
            " @ipGatewayId" +
            " );";
            cmd.Parameters.Add(new SQLiteParameter("@id"));
            cmd.Parameters.Add(new SQLiteParameter("@strval"));
            cmd.Parameters.Add(new SQLiteParameter("@sysInfoAnomaliesId"));
            cmd.Parameters.Add(new SQLiteParameter("@dhcpServerId"));
            cmd.Parameters.Add(new SQLiteParameter("@ipGatewayId"));
            // The command is cached only after all five parameters are registered.
            insertSystemStringsCommand = cmd;
        }

        /// <summary>
        /// value is required, and the three owner IDs default to null. For example, two gateway
        /// addresses for one owner become two calls that pass the same ipGatewayId and leave the
        /// other two IDs null.
        /// </summary>
        public long InsertSystemStrings(string value, long? sysInfoAnomaliesId = null, long? dhcpServerId = null, long? ipGatewayId = null)
        {
            // The next SystemStrings ID comes from a counter of its own, independent of the
            // owners' counters.
            long systemStringId = ++CurrentSystemStringsID;
            InsertSystemStringsCommand.Parameters["@id"].Value = systemStringId;
            InsertSystemStringsCommand.Parameters["@strval"].Value = value;
            InsertSystemStringsCommand.Parameters["@sysInfoAnomaliesId"].Value = sysInfoAnomaliesId;
            InsertSystemStringsCommand.Parameters["@dhcpServerId"].Value = dhcpServerId;
            InsertSystemStringsCommand.Parameters["@ipGatewayId"].Value = ipGatewayId;
            // Each call inserts exactly one string row. An exception here leaves systemStringId
            // unused.
            InsertSystemStringsCommand.ExecuteNonQuery();
            // The returned ID is this string row's own ID, not the owner's ID.
            return systemStringId;
        }
        #endregion

        #region User Accounts

        /// <summary>
        /// Lazily built, cached INSERT for the UserAccounts table, reused by every InsertUserItem
        /// call.
        /// </summary>
        private SQLiteCommand InsertUserItemCommand
        {
            get
            {
                // Built once, on the first read that finds a connection. Until then the getter
                // returns null.
                if (insertUserItemCommand == null)
                {
                    InitializeInsertUserItemCommand();
                }
                return insertUserItemCommand;
            }
        }
        /// <summary>
        /// Prepares the UserAccounts INSERT with sixteen columns and sixteen matching placeholders,
        /// then registers one parameter for each.
        /// </summary>
        private void InitializeInsertUserItemCommand()
        {
            // Returns without caching anything while Connection is null.
            if (Connection == null) return;
            var cmd = Connection.CreateCommand();
            // Columns and placeholders line up by position. GroupNames is a single column, so
            // group membership is stored as whatever one string the caller passes.
            cmd.CommandText =
            "INSERT INTO UserAccounts(" +
            " ID," +
            " RowId, " +
            " Description," +
            " Disabled," +
            " FullName," +
            " GroupNames," +
            " HomeDirectory," +
            " LastLogin," +
            " LockedOut," +
            " PasswordRequired," +
            " ScriptPath," +
            " Sid," +
            " SidType," +
            " UserName," +
            " UserPasswordAge," +
            " AuditResultId" +
            ")" +
            "VALUES (" +
            " @id," +
            " @rowid," +
            " @description," +
            " @disabled," +
            " @fullName," +
            " @groupnames," +
            " @homeDirectory," +
            " @lastLogin," +
            " @lockedOut," +
            " @passwordRequired," +
            " @scriptPath," +
            " @sid," +
            " @sidType," +
            " @userName," +
            " @userPasswordAge," +
            " @auditresultid);";

            // Names must match the placeholders exactly, including the mixed-case ones such as
            // @fullName and @sidType, because InsertUserItem looks them up by name.
            cmd.Parameters.Add(new SQLiteParameter("@id"));
            cmd.Parameters.Add(new SQLiteParameter("@rowid"));
            cmd.Parameters.Add(new SQLiteParameter("@description"));
            cmd.Parameters.Add(new SQLiteParameter("@disabled"));
            cmd.Parameters.Add(new SQLiteParameter("@fullName"));
            cmd.Parameters.Add(new SQLiteParameter("@groupnames"));
            cmd.Parameters.Add(new SQLiteParameter("@homeDirectory"));
            cmd.Parameters.Add(new SQLiteParameter("@lastLogin"));
            cmd.Parameters.Add(new SQLiteParameter("@lockedOut"));
            cmd.Parameters.Add(new SQLiteParameter("@passwordRequired"));
            cmd.Parameters.Add(new SQLiteParameter("@scriptPath"));
            cmd.Parameters.Add(new SQLiteParameter("@sid"));
            cmd.Parameters.Add(new SQLiteParameter("@sidType"));
            cmd.Parameters.Add(new SQLiteParameter("@userName"));
            cmd.Parameters.Add(new SQLiteParameter("@userPasswordAge"));
            cmd.Parameters.Add(new SQLiteParameter("@auditresultid"));
            // The command is cached only after all parameters are registered.
            insertUserItemCommand = cmd;
        }


        /// <summary>
        ///     Inserts a user account item
        /// </summary>
        public long InsertUserItem(string rowid = null, string description = null, bool? disabled = null,
            string fullName = null, string groupnames = null, string homeDirectory = null, System.DateTime? lastLogin = null, bool? lockedOut = null, bool? passwordRequired = null,
            string scriptPath = null, string sid = null, string sidType = null, string userName = null, System.TimeSpan? userPasswordAge = null, long? auditresultid = null)
        {
            // The next user row ID comes from CurrentUserItemID. For example, if four accounts
            // have already been written, it is 4 and this account gets 5.
            long userid = ++CurrentUserItemID;
            InsertUserItemCommand.Parameters["@id"].Value = userid;
            InsertUserItemCommand.Parameters["@rowid"].Value = rowid;
            InsertUserItemCommand.Parameters["@description"].Value = description;
            // The nullable flags for disabled, lockedOut and passwordRequired are bound as they
            // are, so an unknown state is stored as null rather than false.
            InsertUserItemCommand.Parameters["@disabled"].Value = disabled;
            InsertUserItemCommand.Parameters["@fullName"].Value = fullName;
            InsertUserItemCommand.Parameters["@groupnames"].Value = groupnames;
            InsertUserItemCommand.Parameters["@homeDirectory"].Value = homeDirectory;
            InsertUserItemCommand.Parameters["@lastLogin"].Value = lastLogin;
            InsertUserItemCommand.Parameters["@lockedOut"].Value = lockedOut;
            InsertUserItemCommand.Parameters["@passwordRequired"].Value = passwordRequired;
            InsertUserItemCommand.Parameters["@scriptPath"].Value = scriptPath;
            InsertUserItemCommand.Parameters["@sid"].Value = sid;
            InsertUserItemCommand.Parameters["@sidType"].Value = sidType;
            InsertUserItemCommand.Parameters["@userName"].Value = userName;
            // lastLogin is a DateTime? and userPasswordAge a TimeSpan?. Both are handed to the
            // provider unconverted.
            InsertUserItemCommand.Parameters["@userPasswordAge"].Value = userPasswordAge;
            // The audit result ID is the only link between the account and the audit that found
            // it.
            InsertUserItemCommand.Parameters["@auditresultid"].Value = auditresultid;
            // Runs the insert. If it throws, the counter has already moved past userid.
            InsertUserItemCommand.ExecuteNonQuery();
            return userid;
        }
        #endregion

        #region Prefetch

        /// <summary>
        /// Lazily built, cached INSERT for the Prefetch table, created on the first read after a
        /// connection exists.
        /// </summary>
        private SQLiteCommand InsertPrefetchItemCommand
        {
            get
            {
                // The command is built only while the field is null. Without a connection the
                // getter returns null.
                if (insertPrefetchItemCommand == null)
                {
                    InitializeInsertPrefetchItemCommand();
                }
                return insertPrefetchItemCommand;
            }
        }

        /// <summary>
        /// Prepares the Prefetch INSERT with ten columns and ten matching placeholders, then
        /// registers one parameter for each.
        /// </summary>
        private void InitializeInsertPrefetchItemCommand()
        {
            // Returns without caching anything while Connection is null.
            if (Connection == null) return;
            var cmd = Connection.CreateCommand();
            // ReportedSizeInBytes and SizeInBytes are separate columns, so two size values are
            // stored side by side. The AuditResultId column links each entry to its audit result.
            cmd.CommandText = 
                "INSERT INTO Prefetch(" +
                " ID," +
                " RowId," +
                " ApplicationFileName," +
                " FullPath ," +
                " LastRun," +
                " PrefetchHash," +
                " ReportedSizeInBytes," +
                " SizeInBytes," +
                " TimesExecuted," +
                " AuditResultId" +
                ")" +
                "VALUES (" +
                " @id," +
                " @rowid," +
                " @applicationfilename," +
                " @fullpath," +
                " @lastrun," +
                " @prefetchhash," +
                " @reportedsizeinbytes," +
                " @sizeinbytes," +
                " @timesexecuted," +
                " @auditresultid);";

            // Parameter names must match the placeholders, since values are set by name on the
            // cached command before each execution.
            cmd.Parameters.Add(new SQLiteParameter("@id"));
            cmd.Parameters.Add(new SQLiteParameter("@rowid"));
            cmd.Parameters.Add(new SQLiteParameter("@applicationfilename"));
            cmd.Parameters.Add(new SQLiteParameter("@fullpath"));
            cmd.Parameters.Add(new SQLiteParameter("@lastrun"));
            cmd.Parameters.Add(new SQLiteParameter("@prefetchhash"));
            cmd.Parameters.Add(new SQLiteParameter("@reportedsizeinbytes"));
            cmd.Parameters.Add(new SQLiteParameter("@sizeinbytes"));
            cmd.Parameters.Add(new SQLiteParameter("@timesexecuted"));
            cmd.Parameters.Add(new SQLiteParameter("@auditresultid"));
            // The command is cached only after its ten parameters are registered, so later reads
            // get a complete command.
            insertPrefetchItemCommand = cmd;
        }
        #endregion
    }

}
