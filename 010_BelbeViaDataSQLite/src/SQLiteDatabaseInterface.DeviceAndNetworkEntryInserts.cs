/*
 * Writes device, route, DNS entry and DNS record-data rows into a SQLite database, one row per
 * call, through prepared parameterized INSERT commands. Each Insert method takes a new ID by
 * adding one to its own per-table counter. It assigns every parameter of a cached command, runs
 * the command and returns that ID so a caller can link later rows to it. The route, DNS and
 * record-data commands are built lazily on first access and then reused, so Connection must be set
 * before the first insert into each table. Because the commands and counters are shared instance
 * state, calls have to be serialized.
 */
using System;
using System.Data.SQLite;
using System.ComponentModel;

namespace BelbeVia.Data.SQLite
{
    public partial class SQLiteDatabaseInterface : IDatabaseInterface, INotifyPropertyChanged, INotifyPropertyChanging, IDisposable
    {
        /// <summary>
        /// Inserts one device row and returns its ID. Every argument defaults to null, so a caller
        /// can name only the columns it has and leave the rest NULL. The command object is reused
        /// between calls, and every parameter is reassigned on each call, so no value from an
        /// earlier row can carry over into this one.
        /// </summary>
        public long InsertDeviceItem( String attacheddevicename = null, String drivername = null, String attacheddrivername = null, String devicename = null, String attachedtodevicename = null, String attachedtodrivername = null, UInt64? attachedtodriverobject = default(UInt64?), UInt64? deviceobject = default(UInt64?), UInt64? attacheddeviceobject = default(UInt64?), UInt64? attacheddriverobject = default(UInt64?), UInt64? attachedtodeviceobject = default(UInt64?), Int64? driverid = default(Int64?) )
        {
            // The counter is advanced before the insert runs; with CurrentDeviceItemID at 41, pID
            // becomes 42 and the counter stays at 42 even if ExecuteNonQuery then throws, so a
            // failed insert leaves a gap in the ID sequence.
            Int64 pID = ( CurrentDeviceItemID = CurrentDeviceItemID + 1 );
            // Parameters are looked up by name, so each name here must match exactly the name the
            // command was created with; renaming one side alone breaks the lookup.
            InsertDeviceItemCommand.Parameters["@id"].Value = pID;
            InsertDeviceItemCommand.Parameters["@attacheddevicename"].Value = attacheddevicename;
            InsertDeviceItemCommand.Parameters["@drivername"].Value = drivername;
            InsertDeviceItemCommand.Parameters["@attacheddrivername"].Value = attacheddrivername;
            InsertDeviceItemCommand.Parameters["@devicename"].Value = devicename;
            InsertDeviceItemCommand.Parameters["@attachedtodevicename"].Value = attachedtodevicename;
            InsertDeviceItemCommand.Parameters["@attachedtodrivername"].Value = attachedtodrivername;
            // The UInt64 object values are converted to Int64 before binding, and null stays null.
            // In the default unchecked context values above Int64.MaxValue wrap to negative
            // numbers; for example UInt64.MaxValue is stored as -1, so readers must convert back
            // to recover the original value.
            InsertDeviceItemCommand.Parameters["@attachedtodriverobject"].Value = attachedtodriverobject == null ? (Int64?)null : (Int64?)attachedtodriverobject;
            InsertDeviceItemCommand.Parameters["@deviceobject"].Value = deviceobject == null ? (Int64?)null : (Int64?)deviceobject;
            InsertDeviceItemCommand.Parameters["@attacheddeviceobject"].Value = attacheddeviceobject == null ? (Int64?)null : (Int64?)attacheddeviceobject;
            InsertDeviceItemCommand.Parameters["@attacheddriverobject"].Value = attacheddriverobject == null ? (Int64?)null : (Int64?)attacheddriverobject;
            InsertDeviceItemCommand.Parameters["@attachedtodeviceobject"].Value = attachedtodeviceobject == null ? (Int64?)null : (Int64?)attachedtodeviceobject;
            InsertDeviceItemCommand.Parameters["@driverid"].Value = driverid;
            // Runs the INSERT with the values just assigned; any constraint or schema error
            // surfaces here as an exception after the ID counter has already moved.
            InsertDeviceItemCommand.ExecuteNonQuery();
            // The returned value is the one written to the ID column, not SQLite's own rowid, so
            // callers can use it as the key of this row.
            return pID;
        }

        /// <summary>
        /// Builds the route insert command on first access and afterwards returns the cached
        /// instance. If Connection is null the initializer leaves the field null, so this getter
        /// then returns null and the next access to the command's Parameters fails.
        /// </summary>
        private SQLiteCommand InsertRouteEntryItemCommand { get { if ( insertRouteEntryItemCommand == null ) InitializeInsertRouteEntryItemCommand(); return insertRouteEntryItemCommand; } }

        /// <summary>
        /// Prepares the route-entry INSERT once: it sets the SQL text and registers one empty named
        /// parameter per column. Values are filled in later by InsertRouteEntryItem.
        /// </summary>
        private void InitializeInsertRouteEntryItemCommand()
        {
            // Without a connection no command is created, and the field stays null so that a later
            // access tries again.
            if ( Connection == null ) return;
            SQLiteCommand pCommand = Connection.CreateCommand();

            // The column list and VALUES list must stay in the same order and have the same length
            // (19 entries each). Only fixed literals are concatenated here, and all row data goes
            // through parameters.
            pCommand.CommandText = "INSERT INTO " + "RouteEntries" + "( " + "ID" + ", " + "RowId" + ", " + "Destination" + ", " + "Gateway" + ", " + "RouteInterface" + ", " + "IsAutoconfigureAddress" + ", " + "IsImmortal" + ", " + "IsIPv6" + ", " + "IsLoopback" + ", " + "IsPublish" + ", " + "Metric" + ", " + "Netmask" + ", " + "Origin" + ", " + "PreferredLifetime" + ", " + "Protocol" + ", " + "RouteAge" + ", " + "RouteType" + ", " + "ValidLifetime" + ", " + "AuditResultId" + ")" + "VALUES ( " + "@id" + ", " + "@rowid" + ", " + "@destination" + ", " + "@gateway" + ", " + "@routeinterface" + ", " + "@isautoconfigureaddress" + ", " + "@isimmortal" + ", " + "@isipv6" + ", " + "@isloopback" + ", " + "@ispublish" + ", " + "@metric" + ", " + "@netmask" + ", " + "@origin" + ", " + "@preferredlifetime" + ", " + "@protocol" + ", " + "@routeage" + ", " + "@routetype" + ", " + "@validlifetime" + ", " + "@auditresultid" + ");";

            // Each parameter is created without a value; its name must match both a placeholder in
            // the SQL text and the name InsertRouteEntryItem uses to look it up.
            pCommand.Parameters.Add( new SQLiteParameter( "@id" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@rowid" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@destination" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@gateway" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@routeinterface" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@isautoconfigureaddress" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@isimmortal" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@isipv6" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@isloopback" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@ispublish" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@metric" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@netmask" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@origin" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@preferredlifetime" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@protocol" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@routeage" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@routetype" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@validlifetime" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@auditresultid" ) );

            // The command is stored only after it is fully configured, so the getter never hands
            // out a command that has only some of its parameters.
            insertRouteEntryItemCommand = pCommand;
        }
        /// <summary>
        /// Inserts one route row and returns its new ID. Omitted arguments stay null and are bound
        /// as null. The auditresultid argument fills the AuditResultId column and is passed through
        /// unchanged.
        /// </summary>
        public long InsertRouteEntryItem( String rowid = null, String destination = null, String gateway = null, String routeinterface = null, Boolean? isautoconfigureaddress = default(Boolean?), Boolean? isimmortal = default(Boolean?), Boolean? isipv6 = default(Boolean?), Boolean? isloopback = default(Boolean?), Boolean? ispublish = default(Boolean?), UInt64? metric = default(UInt64?), String netmask = null, String origin = null, TimeSpan? preferredlifetime = default(TimeSpan?), String protocol = null, TimeSpan? routeage = default(TimeSpan?), String routetype = null, TimeSpan? validlifetime = default(TimeSpan?), Int64? auditresultid = default(Int64?) )
        {
            // Same ID scheme as the device insert, using a separate counter: if
            // CurrentRouteEntryID is 7, this row gets ID 8 and 8 is returned.
            Int64 pID = ( CurrentRouteEntryID = CurrentRouteEntryID + 1 );
            // Reading the property here triggers the lazy build on the first call; every later
            // line in this method reuses the same cached command.
            InsertRouteEntryItemCommand.Parameters["@id"].Value = pID;
            InsertRouteEntryItemCommand.Parameters["@rowid"].Value = rowid;
            InsertRouteEntryItemCommand.Parameters["@destination"].Value = destination;
            InsertRouteEntryItemCommand.Parameters["@gateway"].Value = gateway;
            InsertRouteEntryItemCommand.Parameters["@routeinterface"].Value = routeinterface;
            // The nullable Boolean flags are bound as given, so null here means the flag was not
            // supplied, which is different from false.
            InsertRouteEntryItemCommand.Parameters["@isautoconfigureaddress"].Value = isautoconfigureaddress;
            InsertRouteEntryItemCommand.Parameters["@isimmortal"].Value = isimmortal;
            InsertRouteEntryItemCommand.Parameters["@isipv6"].Value = isipv6;
            InsertRouteEntryItemCommand.Parameters["@isloopback"].Value = isloopback;
            InsertRouteEntryItemCommand.Parameters["@ispublish"].Value = ispublish;
            InsertRouteEntryItemCommand.Parameters["@metric"].Value = metric;
            InsertRouteEntryItemCommand.Parameters["@netmask"].Value = netmask;
            InsertRouteEntryItemCommand.Parameters["@origin"].Value = origin;
            // The TimeSpan lifetimes and the route age are handed to the SQLite provider as
            // TimeSpan values; how they are stored depends on the provider's type conversion.
            InsertRouteEntryItemCommand.Parameters["@preferredlifetime"].Value = preferredlifetime;
            InsertRouteEntryItemCommand.Parameters["@protocol"].Value = protocol;
            InsertRouteEntryItemCommand.Parameters["@routeage"].Value = routeage;
            InsertRouteEntryItemCommand.Parameters["@routetype"].Value = routetype;
            InsertRouteEntryItemCommand.Parameters["@validlifetime"].Value = validlifetime;
            InsertRouteEntryItemCommand.Parameters["@auditresultid"].Value = auditresultid;
            // Executes the route INSERT; the parameter values stay on the shared command until the
            // next call overwrites them.
            InsertRouteEntryItemCommand.ExecuteNonQuery();
            return pID;
        }

        /// <summary>
        /// Same lazy getter pattern as the route command: the first access builds the DNS-entry
        /// command, and a null Connection leaves it null.
        /// </summary>
        private SQLiteCommand InsertDnsEntryItemCommand { get { if ( insertDnsEntryItemCommand == null ) InitializeInsertDnsEntryItemCommand(); return insertDnsEntryItemCommand; } }

        /// <summary>
        /// Prepares the DNS-entry INSERT with nine named parameters that map one to one, in order,
        /// onto the nine columns.
        /// </summary>
        private void InitializeInsertDnsEntryItemCommand()
        {
            // Returns without creating anything when there is no connection, and leaves the field
            // null.
            if ( Connection == null ) return;
            SQLiteCommand pCommand = Connection.CreateCommand();

            // The placeholders follow the same order as the column names; adding a column means
            // adding it to both lists and registering a matching parameter below.
            pCommand.CommandText = "INSERT INTO " + "DnsEntries" + "( " + "ID" + ", " + "RowId" + ", " + "DataLength" + ", " + "Flags" + ", " + "Host" + ", " + "RecordName" + ", " + "RecordType" + ", " + "TimeToLive" + ", " + "AuditResultId" + ")" + "VALUES ( " + "@id" + ", " + "@rowid" + ", " + "@datalength" + ", " + "@flags" + ", " + "@host" + ", " + "@recordname" + ", " + "@recordtype" + ", " + "@timetolive" + ", " + "@auditresultid" + ");";

            // The parameter names registered here are the keys InsertDnsEntryItem uses, so they
            // must stay spelled identically in both places.
            pCommand.Parameters.Add( new SQLiteParameter( "@id" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@rowid" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@datalength" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@flags" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@host" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@recordname" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@recordtype" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@timetolive" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@auditresultid" ) );

            // Stores the finished command in the field, which makes the getter skip initialization
            // from now on.
            insertDnsEntryItemCommand = pCommand;
        }
        /// <summary>
        /// Inserts one DNS entry and returns its ID, the value a record-data row's DnsEntryId
        /// column can hold. Every argument is optional and defaults to null.
        /// </summary>
        public long InsertDnsEntryItem( String rowid = null, Int64? datalength = default(Int64?), String flags = null, String host = null, String recordname = null, String recordtype = null, TimeSpan? timetolive = default(TimeSpan?), Int64? auditresultid = default(Int64?) )
        {
            // Uses its own counter, independent of the route and device counters, so IDs are
            // unique only within this table's sequence.
            Int64 pID = ( CurrentDnsEntryID = CurrentDnsEntryID + 1 );
            InsertDnsEntryItemCommand.Parameters["@id"].Value = pID;
            InsertDnsEntryItemCommand.Parameters["@rowid"].Value = rowid;
            // Nullable numeric and TimeSpan arguments are bound directly, so null binds as null
            // rather than as zero.
            InsertDnsEntryItemCommand.Parameters["@datalength"].Value = datalength;
            InsertDnsEntryItemCommand.Parameters["@flags"].Value = flags;
            InsertDnsEntryItemCommand.Parameters["@host"].Value = host;
            InsertDnsEntryItemCommand.Parameters["@recordname"].Value = recordname;
            InsertDnsEntryItemCommand.Parameters["@recordtype"].Value = recordtype;
            InsertDnsEntryItemCommand.Parameters["@timetolive"].Value = timetolive;
            InsertDnsEntryItemCommand.Parameters["@auditresultid"].Value = auditresultid;
            // Executes the insert; if this throws, CurrentDnsEntryID has already been advanced and
            // that ID is never used.
            InsertDnsEntryItemCommand.ExecuteNonQuery();
            return pID;
        }

        /// <summary>
        /// Lazy getter for the record-data INSERT, following the same pattern: build on first use,
        /// then reuse.
        /// </summary>
        private SQLiteCommand InsertRecordDataCommand { get { if ( insertRecordDataCommand == null ) InitializeInsertRecordDataCommand(); return insertRecordDataCommand; } }

        /// <summary>
        /// Prepares the record-data INSERT, the widest command here, with one named parameter per
        /// column, from ID through DnsEntryId.
        /// </summary>
        private void InitializeInsertRecordDataCommand()
        {
            // Does nothing when Connection is null, so the getter returns null until a connection
            // exists.
            if ( Connection == null ) return;
            SQLiteCommand pCommand = Connection.CreateCommand();

            // Column and placeholder lists must line up entry for entry. For example, the
            // RecordDataOrder column is fed by @recorddataorder, so reordering one list without
            // the other would put values into the wrong columns.
            pCommand.CommandText = "INSERT INTO " + "RecordData" + "( " + "ID" + ", " + "RowId" + ", " + "AddressType" + ", " + "AdministratorName" + ", " + "Algorithm" + ", " + "ATMAddress" + ", " + "Bitmask" + ", " + "Blob" + ", " + "CacheTimeout" + ", " + "CreationDate" + ", " + "DateSigned" + ", " + "DefaultTimeToLive" + ", " + "Digest" + ", " + "DigestLength" + ", " + "DigestType" + ", " + "Error" + ", " + "ExpirationDate" + ", " + "Expire" + ", " + "FudgeTime" + ", " + "Host" + ", " + "IPv4Address" + ", " + "IPv6Address" + ", " + "Key" + ", " + "KeyFlags" + ", " + "KeyLength" + ", " + "KeyName" + ", " + "KeyTag" + ", " + "LabelCount" + ", " + "LookupTimeout" + ", " + "MailboxErrorsName" + ", " + "MailboxName" + ", " + "MappingFlag" + ", " + "Mode" + ", " + "MxHost" + ", " + "NextHost" + ", " + "RecordDataOrder" + ", " + "OriginalTimeToLive" + ", " + "OriginalXid" + ", " + "Port" + ", " + "Preference" + ", " + "PrimaryServerName" + ", " + "Priority" + ", " + "Protocol" + ", " + "PublicKey" + ", " + "Refresh" + ", " + "RegularExpression" + ", " + "Replacement" + ", " + "Retry" + ", " + "SerialNumber" + ", " + "Services" + ", " + "Signature" + ", " + "SignatureLength" + ", " + "Signer" + ", " + "TargetHost" + ", " + "TypeCovered" + ", " + "Weight" + ", " + "DnsEntryId" + ")" + "VALUES ( " + "@id" + ", " + "@rowid" + ", " + "@addresstype" + ", " + "@administratorname" + ", " + "@algorithm" + ", " + "@atmaddress" + ", " + "@bitmask" + ", " + "@blob" + ", " + "@cachetimeout" + ", " + "@creationdate" + ", " + "@datesigned" + ", " + "@defaulttimetolive" + ", " + "@digest" + ", " + "@digestlength" + ", " + "@digesttype" + ", " + "@error" + ", " + "@expirationdate" + ", " + "@expire" + ", " + "@fudgetime" + ", " + "@host" + ", " + "@ipv4address" + ", " + "@ipv6address" + ", " + "@key" + ", " + "@keyflags" + ", " + "@keylength" + ", " + "@keyname" + ", " + "@keytag" + ", " + "@labelcount" + ", " + "@lookuptimeout" + ", " + "@mailboxerrorsname" + ", " + "@mailboxname" + ", " + "@mappingflag" + ", " + "@mode" + ", " + "@mxhost" + ", " + "@nexthost" + ", " + "@recorddataorder" + ", " + "@originaltimetolive" + ", " + "@originalxid" + ", " + "@port" + ", " + "@preference" + ", " + "@primaryservername" + ", " + "@priority" + ", " + "@protocol" + ", " + "@publickey" + ", " + "@refresh" + ", " + "@regularexpression" + ", " + "@replacement" + ", " + "@retry" + ", " + "@serialnumber" + ", " + "@services" + ", " + "@signature" + ", " + "@signaturelength" + ", " + "@signer" + ", " + "@targethost" + ", " + "@typecovered" + ", " + "@weight" + ", " + "@dnsentryid" + " );";

            // Registers every placeholder named in the SQL text; a placeholder with no registered
            // parameter, or a parameter the method never assigns, would leave that column without
            // a supplied value.
            pCommand.Parameters.Add( new SQLiteParameter( "@id" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@rowid" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@addresstype" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@administratorname" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@algorithm" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@atmaddress" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@bitmask" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@blob" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@cachetimeout" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@creationdate" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@datesigned" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@defaulttimetolive" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@digest" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@digestlength" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@digesttype" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@error" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@expirationdate" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@expire" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@fudgetime" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@host" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@ipv4address" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@ipv6address" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@key" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@keyflags" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@keylength" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@keyname" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@keytag" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@labelcount" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@lookuptimeout" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@mailboxerrorsname" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@mailboxname" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@mappingflag" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@mode" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@mxhost" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@nexthost" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@recorddataorder" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@originaltimetolive" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@originalxid" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@port" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@preference" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@primaryservername" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@priority" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@protocol" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@publickey" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@refresh" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@regularexpression" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@replacement" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@retry" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@serialnumber" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@services" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@signature" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@signaturelength" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@signer" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@targethost" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@typecovered" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@weight" ) );
            pCommand.Parameters.Add( new SQLiteParameter( "@dnsentryid" ) );

            // Caches the configured command so that every later InsertRecordData call only assigns
            // values and executes.
            insertRecordDataCommand = pCommand;
        }
        /// <summary>
        /// Inserts one DNS record-data row and returns its new ID. Most arguments apply only to
        /// some record kinds, so callers pass the ones that apply and leave the rest null.
        /// dnsentryid fills the DnsEntryId column and ties the row to a DNS entry's ID.
        /// </summary>
        public long InsertRecordData( String rowid = null, String addresstype = null, String administratorname = null, String algorithm = null, Byte[] atmaddress = null, Byte? bitmask = default(Byte?), Byte[] blob = null, TimeSpan? cachetimeout = default(TimeSpan?), DateTime? creationdate = default(DateTime?), DateTime? datesigned = default(DateTime?), TimeSpan? defaulttimetolive = default(TimeSpan?), Byte[] digest = null, Int16? digestlength = default(Int16?), String digesttype = null, String error = null, DateTime? expirationdate = default(DateTime?), TimeSpan? expire = default(TimeSpan?), Int16? fudgetime = default(Int16?), String host = null, String ipv4address = null, String ipv6address = null, Byte[] key = null, Int16? keyflags = default(Int16?), Int16? keylength = default(Int16?), String keyname = null, Int16? keytag = default(Int16?), Byte? labelcount = default(Byte?), TimeSpan? lookuptimeout = default(TimeSpan?), String mailboxerrorsname = null, String mailboxname = null, String mappingflag = null, String mode = null, String mxhost = null, String nexthost = null, Int16? recorddataorder = default(Int16?), TimeSpan? originaltimetolive = default(TimeSpan?), Int16? originalxid = default(Int16?), Int16? port = default(Int16?), Int16? preference = default(Int16?), String primaryservername = null, Int16? priority = default(Int16?), String protocol = null, Byte[] publickey = null, TimeSpan? refresh = default(TimeSpan?), String regularexpression = null, String replacement = null, TimeSpan? retry = default(TimeSpan?), Int64? serialnumber = default(Int64?), String services = null, Byte[] signature = null, Int16? signaturelength = default(Int16?), String signer = null, String targethost = null, String typecovered = null, Int16? weight = default(Int16?), Int64? dnsentryid = default(Int64?) )
        {
            // As with the other tables, the counter is advanced first: CurrentRecordDataID 99
            // yields ID 100, which is both stored and returned.
            Int64 pID = ( CurrentRecordDataID = CurrentRecordDataID + 1 );
            // The first read of InsertRecordDataCommand builds the command; with no connection it
            // is null and this line fails before anything is written.
            InsertRecordDataCommand.Parameters["@id"].Value = pID;
            InsertRecordDataCommand.Parameters["@rowid"].Value = rowid;
            InsertRecordDataCommand.Parameters["@addresstype"].Value = addresstype;
            InsertRecordDataCommand.Parameters["@administratorname"].Value = administratorname;
            InsertRecordDataCommand.Parameters["@algorithm"].Value = algorithm;
            // Byte-array arguments such as this one are bound as given, so a null array binds as
            // null and a non-null array binds its bytes.
            InsertRecordDataCommand.Parameters["@atmaddress"].Value = atmaddress;
            InsertRecordDataCommand.Parameters["@bitmask"].Value = bitmask;
            InsertRecordDataCommand.Parameters["@blob"].Value = blob;
            InsertRecordDataCommand.Parameters["@cachetimeout"].Value = cachetimeout;
            InsertRecordDataCommand.Parameters["@creationdate"].Value = creationdate;
            InsertRecordDataCommand.Parameters["@datesigned"].Value = datesigned;
            InsertRecordDataCommand.Parameters["@defaulttimetolive"].Value = defaulttimetolive;
            InsertRecordDataCommand.Parameters["@digest"].Value = digest;
            InsertRecordDataCommand.Parameters["@digestlength"].Value = digestlength;
            InsertRecordDataCommand.Parameters["@digesttype"].Value = digesttype;
            InsertRecordDataCommand.Parameters["@error"].Value = error;
            InsertRecordDataCommand.Parameters["@expirationdate"].Value = expirationdate;
            InsertRecordDataCommand.Parameters["@expire"].Value = expire;
            InsertRecordDataCommand.Parameters["@fudgetime"].Value = fudgetime;
            InsertRecordDataCommand.Parameters["@host"].Value = host;
            InsertRecordDataCommand.Parameters["@ipv4address"].Value = ipv4address;
            InsertRecordDataCommand.Parameters["@ipv6address"].Value = ipv6address;
            InsertRecordDataCommand.Parameters["@key"].Value = key;
            InsertRecordDataCommand.Parameters["@keyflags"].Value = keyflags;
            InsertRecordDataCommand.Parameters["@keylength"].Value = keylength;
            InsertRecordDataCommand.Parameters["@keyname"].Value = keyname;
            InsertRecordDataCommand.Parameters["@keytag"].Value = keytag;
            InsertRecordDataCommand.Parameters["@labelcount"].Value = labelcount;
            InsertRecordDataCommand.Parameters["@lookuptimeout"].Value = lookuptimeout;
            InsertRecordDataCommand.Parameters["@mailboxerrorsname"].Value = mailboxerrorsname;
            InsertRecordDataCommand.Parameters["@mailboxname"].Value = mailboxname;
            InsertRecordDataCommand.Parameters["@mappingflag"].Value = mappingflag;
            InsertRecordDataCommand.Parameters["@mode"].Value = mode;
            InsertRecordDataCommand.Parameters["@mxhost"].Value = mxhost;
            InsertRecordDataCommand.Parameters["@nexthost"].Value = nexthost;
            InsertRecordDataCommand.Parameters["@recorddataorder"].Value = recorddataorder;
            InsertRecordDataCommand.Parameters["@originaltimetolive"].Value = originaltimetolive;
            InsertRecordDataCommand.Parameters["@originalxid"].Value = originalxid;
            InsertRecordDataCommand.Parameters["@port"].Value = port;
            InsertRecordDataCommand.Parameters["@preference"].Value = preference;
            InsertRecordDataCommand.Parameters["@primaryservername"].Value = primaryservername;
            InsertRecordDataCommand.Parameters["@priority"].Value = priority;
            InsertRecordDataCommand.Parameters["@protocol"].Value = protocol;
            InsertRecordDataCommand.Parameters["@publickey"].Value = publickey;
            InsertRecordDataCommand.Parameters["@refresh"].Value = refresh;
            InsertRecordDataCommand.Parameters["@regularexpression"].Value = regularexpression;
            InsertRecordDataCommand.Parameters["@replacement"].Value = replacement;
            InsertRecordDataCommand.Parameters["@retry"].Value = retry;
            InsertRecordDataCommand.Parameters["@serialnumber"].Value = serialnumber;
            InsertRecordDataCommand.Parameters["@services"].Value = services;
            InsertRecordDataCommand.Parameters["@signature"].Value = signature;
            InsertRecordDataCommand.Parameters["@signaturelength"].Value = signaturelength;
            InsertRecordDataCommand.Parameters["@signer"].Value = signer;
            InsertRecordDataCommand.Parameters["@targethost"].Value = targethost;
            InsertRecordDataCommand.Parameters["@typecovered"].Value = typecovered;
            InsertRecordDataCommand.Parameters["@weight"].Value = weight;
            // dnsentryid is bound as given, so a null leaves the row with no DnsEntryId value.
            InsertRecordDataCommand.Parameters["@dnsentryid"].Value = dnsentryid;
            // Executes the insert with all parameters assigned above; each of them was set on this
            // call, so none carries over from the previous row.
            InsertRecordDataCommand.ExecuteNonQuery();
            return pID;
        }

        /// <summary>
        /// Lazy getter for the ARP-entry insert command: it calls
        /// InitializeInsertArpEntryItemCommand only while the field is null, then returns the
        /// cached command.
        /// </summary>
        private SQLiteCommand InsertArpEntryItemCommand { get { if ( insertArpEntryItemCommand == null ) InitializeInsertArpEntryItemCommand(); return insertArpEntryItemCommand; } }
    }
}
