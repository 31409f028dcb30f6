/*
 * Builds and runs parameterised SQLite INSERT commands for DNS record data and its child rows
 * (strings, data types, WINS server addresses), ARP entries, route entries and system-restore
 * records. Tables are set up lazily. A command property checks CommandLookup and, on a miss, calls
 * an initializer. The initializer gives a sqlMergeStrat the target table and column list, has it
 * generate the INSERT text and parameters, calls Init, and stores the command and strategy under
 * fixed keys in CommandLookup and StrategyLookup. Each Insert method advances its own ID counter,
 * binds its arguments by parameter name and returns the new ID. DNS rows are executed directly,
 * while ARP and route rows go through the strategy's InsertWithBloomFilter together with an item
 * summary.
 */
using System;
using System.Collections.Generic;

using System.Data.SQLite;

namespace BelbeVia.Data.SQLite
{
    public partial class SQLiteDatabase : IDatabaseInterface
    {
        /// <summary>
        /// Builds the INSERT command and merge strategy for DNSEntryRecordData and registers both
        /// by name, so that later lookups of InsertDNSEntryRecordDataCommand reuse one prepared
        /// command instead of building a new one per row.
        /// </summary>
        private void InitializeInsertDNSEntryRecordDataCommand() 
        {
            SQLiteCommand command;
            sqlMergeStrat strat;    
            string fields;
   

            // Without a connection nothing is built, and neither lookup gets an entry for this
            // table.
            if (Connection == null) { return; }

            command = Connection.CreateCommand();
            strat = new sqlMergeStrat();
   

            strat.TargetTable = "DNSEntryRecordData";
            // The comparison list is left empty, so no merge rules are set for this table; only
            // the SystemRestores initializer adds any.
            strat.MergeComparisons = new List<EqualityMergeRule>();
            
           // InsertDNSEntryRecordData binds each of these columns under "@" plus its lower-cased
           // name (KeyData is bound as @keydata). A column added here therefore needs a binding
           // under that name there.
           fields = " ID, AddressType, AdministratorName, Algorithm, ATMAddress, Bitmask, Blob, CacheTimeout, CreationDate, DateSigned, DefaultTimeToLive, Digest, DigestLength, DigestLengthAsDisplayed, DigestType, Error, ExpirationDate, Expire, FudgeTime, Host, IPv4Address, IPv6Address, KeyData, KeyFlags, KeyLength, KeyLengthAsDisplayed, KeyName, KeyTag, LabelCount, LookupTimeout, MailboxErrorsName, MailboxName, MappingFlag, Mode, MXHost, NextHost, RecordDataOrder, OriginalTimeToLive, OriginalXID, Port, Preference, PrimaryServerName, Priority, Protocol, PublicKey, Refresh, RegularExpression, Replacement, Retry, SerialNumber, ServiceNames, Signature, SignatureLength, SignatureLengthAsDisplayed, Signer, TargetHost, TypeCovered, Weight, DnsEntryId"; 
          
            // The strategy produces the INSERT statement from this column list.
            command.CommandText = strat.MakeInsertCommandText(fields);
             

           // The strategy adds the command's parameters, which InsertDNSEntryRecordData later
           // looks up by name, such as @id and @dnsentryid.
           strat.addParams(command);
           
                        
            // Init is called only after the table, comparisons, command text and parameters are
            // all set. Every initializer in this class keeps that order.
            strat.Init();
            
           // The command and its strategy are registered under these exact keys, and later code
           // finds them only by these strings.
           CommandLookup.Add("InsertDNSEntryRecordDataCommand", command);
           StrategyLookup.Add("InsertDNSEntryRecordDataStrat", strat);
        }

        /// <summary>
        /// Inserts one DNSEntryRecordData row. Every argument is optional and defaults to null. The
        /// method takes a fresh ID from CurrentDNSEntryRecordDataID, binds all arguments and
        /// executes the insert directly rather than through the strategy. It then writes a timeline
        /// item for each date that was given and returns the row's ID. The child tables below store
        /// a record-data ID in their RecordDataID column.
        /// </summary>
        public long InsertDNSEntryRecordData(            
            string addresstype = null,
            string administratorname = null,
            string algorithm = null,
            byte[] atmaddress = null,
            byte? bitmask = null,
            byte[] blob = null,
            TimeSpan? cachetimeout = null,
            DateTime? creationdate = null,
            DateTime? datesigned = null,
            TimeSpan? defaulttimetolive = null,
            byte[] digest = null,
            short? digestlength = null,
            string digestlengthdisplay = null,
            string digesttype = null,
            string error = null,
            DateTime? expirationdate = null,
            TimeSpan? expire = null,
            short? fudgetime = null,
            string host = null,
            string ipv4address = null,
            string ipv6address = null,
            byte[] key = null,
            short? keyflags = null,
            short? keylength = null,
            string keylengthdisplay = null,
            string keyname = null,
            short? keytag = null,
            byte? labelcount = null,
            TimeSpan? lookuptimeout = null,
            string mailboxerrorsname = null,
            string mailboxname = null,
            string mappingflag = null,
            string mode = null,
            string mxhost = null,
            string nexthost = null,
            short? DNSEntryRecordDataorder = null,
            TimeSpan? originaltimetolive = null,
            short? originalxid = null,
            short? port = null,
            short? preference = null,
            string primaryservername = null,
            short? priority = null,
            string protocol = null,
            byte[] publickey = null,
            TimeSpan? refresh = null,
            string regularexpression = null,
            string replacement = null,
            TimeSpan? retry = null,
            long? serialnumber = null,
            string services = null,
            byte[] signature = null,
            short? signaturelength = null,
            string signaturelengthdisplay = null,
            string signer = null,
            string targethost = null,
            string typecovered = null,
            short? weight = null,
            long? dnsentryid = null            
            )
        {
            // The counter is advanced before anything is written. If it stands at 41, this row
            // gets 42 and the counter keeps 42. The counter moves even if ExecuteNonQuery later
            // throws.
            var id = ++CurrentDNSEntryRecordDataID;
            // The item summary ID is only read here, not advanced. It ties the timeline items
            // written below to whichever summary is current when the call starts.
            var summaryID = CurrentItemSummaryID;
                                                            
            // Each parameter is looked up by name on the shared command and overwritten on every
            // call, so values from the previous row are replaced.
            InsertDNSEntryRecordDataCommand.Parameters["@id"].Value = id;
            
            InsertDNSEntryRecordDataCommand.Parameters["@addresstype"].Value = addresstype;
            InsertDNSEntryRecordDataCommand.Parameters["@administratorname"].Value = administratorname;
            InsertDNSEntryRecordDataCommand.Parameters["@algorithm"].Value = algorithm;
            InsertDNSEntryRecordDataCommand.Parameters["@atmaddress"].Value = atmaddress;
            InsertDNSEntryRecordDataCommand.Parameters["@bitmask"].Value = bitmask;
            InsertDNSEntryRecordDataCommand.Parameters["@blob"].Value = blob;
            InsertDNSEntryRecordDataCommand.Parameters["@cachetimeout"].Value = cachetimeout;
            InsertDNSEntryRecordDataCommand.Parameters["@creationdate"].Value = creationdate;
            InsertDNSEntryRecordDataCommand.Parameters["@datesigned"].Value = datesigned;
            InsertDNSEntryRecordDataCommand.Parameters["@defaulttimetolive"].Value = defaulttimetolive;
            InsertDNSEntryRecordDataCommand.Parameters["@digest"].Value = digest;
            InsertDNSEntryRecordDataCommand.Parameters["@digestlength"].Value = digestlength;
            InsertDNSEntryRecordDataCommand.Parameters["@digestlengthasdisplayed"].Value = digestlengthdisplay;
            InsertDNSEntryRecordDataCommand.Parameters["@digesttype"].Value = digesttype;
            InsertDNSEntryRecordDataCommand.Parameters["@error"].Value = error;
            InsertDNSEntryRecordDataCommand.Parameters["@expirationdate"].Value = expirationdate;
            InsertDNSEntryRecordDataCommand.Parameters["@expire"].Value = expire;
            InsertDNSEntryRecordDataCommand.Parameters["@fudgetime"].Value = fudgetime;
            InsertDNSEntryRecordDataCommand.Parameters["@host"].Value = host;
            InsertDNSEntryRecordDataCommand.Parameters["@ipv4address"].Value = ipv4address;
            InsertDNSEntryRecordDataCommand.Parameters["@ipv6address"].Value = ipv6address;
            // Some argument names differ from their parameters. key binds to @keydata, services to
            // @servicenames and DNSEntryRecordDataorder to @recorddataorder. The arguments ending
            // in "display" bind to the parameters ending in "asdisplayed".
            InsertDNSEntryRecordDataCommand.Parameters["@keydata"].Value = key;
            InsertDNSEntryRecordDataCommand.Parameters["@keyflags"].Value = keyflags;
            InsertDNSEntryRecordDataCommand.Parameters["@keylength"].Value = keylength;
            InsertDNSEntryRecordDataCommand.Parameters["@keylengthasdisplayed"].Value = keylengthdisplay;
            InsertDNSEntryRecordDataCommand.Parameters["@keyname"].Value = keyname;
            InsertDNSEntryRecordDataCommand.Parameters["@keytag"].Value = keytag;
            InsertDNSEntryRecordDataCommand.Parameters["@labelcount"].Value = labelcount;
            InsertDNSEntryRecordDataCommand.Parameters["@lookuptimeout"].Value = lookuptimeout;
            InsertDNSEntryRecordDataCommand.Parameters["@mailboxerrorsname"].Value = mailboxerrorsname;
            InsertDNSEntryRecordDataCommand.Parameters["@mailboxname"].Value = mailboxname;
            InsertDNSEntryRecordDataCommand.Parameters["@mappingflag"].Value = mappingflag;
            InsertDNSEntryRecordDataCommand.Parameters["@mode"].Value = mode;
            InsertDNSEntryRecordDataCommand.Parameters["@mxhost"].Value = mxhost;
            InsertDNSEntryRecordDataCommand.Parameters["@nexthost"].Value = nexthost;
            InsertDNSEntryRecordDataCommand.Parameters["@recorddataorder"].Value = DNSEntryRecordDataorder;
            InsertDNSEntryRecordDataCommand.Parameters["@originaltimetolive"].Value = originaltimetolive;
            InsertDNSEntryRecordDataCommand.Parameters["@originalxid"].Value = originalxid;
            InsertDNSEntryRecordDataCommand.Parameters["@port"].Value = port;
            InsertDNSEntryRecordDataCommand.Parameters["@preference"].Value = preference;
            InsertDNSEntryRecordDataCommand.Parameters["@primaryservername"].Value = primaryservername;
            InsertDNSEntryRecordDataCommand.Parameters["@priority"].Value = priority;
            InsertDNSEntryRecordDataCommand.Parameters["@protocol"].Value = protocol;
            InsertDNSEntryRecordDataCommand.Parameters["@publickey"].Value = publickey;
            InsertDNSEntryRecordDataCommand.Parameters["@refresh"].Value = refresh;
            InsertDNSEntryRecordDataCommand.Parameters["@regularexpression"].Value = regularexpression;
            InsertDNSEntryRecordDataCommand.Parameters["@replacement"].Value = replacement;
            InsertDNSEntryRecordDataCommand.Parameters["@retry"].Value = retry;
            InsertDNSEntryRecordDataCommand.Parameters["@serialnumber"].Value = serialnumber;
            InsertDNSEntryRecordDataCommand.Parameters["@servicenames"].Value = services;
            InsertDNSEntryRecordDataCommand.Parameters["@signature"].Value = signature;
            InsertDNSEntryRecordDataCommand.Parameters["@signaturelength"].Value = signaturelength;
            InsertDNSEntryRecordDataCommand.Parameters["@signaturelengthasdisplayed"].Value = signaturelengthdisplay;
            InsertDNSEntryRecordDataCommand.Parameters["@signer"].Value = signer;
            InsertDNSEntryRecordDataCommand.Parameters["@targethost"].Value = targethost;
            InsertDNSEntryRecordDataCommand.Parameters["@typecovered"].Value = typecovered;
            InsertDNSEntryRecordDataCommand.Parameters["@weight"].Value = weight;
            // The DNS entry link is stored as given, and this method does not check that such an
            // entry exists.
            InsertDNSEntryRecordDataCommand.Parameters["@dnsentryid"].Value = dnsentryid;
            
            
            
                                    
            // The row is executed on the cached command, with no bloom filter or merge step,
            // unlike the ARP and route inserts.
            InsertDNSEntryRecordDataCommand.ExecuteNonQuery();
	    // Each non-null date becomes its own timeline item, under a path that names the field. For
	    // example, with expirationdate and creationdate set and datesigned null, two items are
	    // written, the ExpirationDate one first. None is written if the row insert throws.
	    if(expirationdate != null)
	    {
		InsertTimelineItem(expirationdate, "DnsEntry/RecordData/ExpirationDate", summaryID);
	    }
	    if(datesigned != null)
	    {
		InsertTimelineItem(datesigned, "DnsEntry/RecordData/DateSigned", summaryID);
	    }
	    if(creationdate != null)
	    {
		InsertTimelineItem(creationdate, "DnsEntry/RecordData/CreationDate", summaryID);
	    }

            // The ID returned is the one taken from the counter at the start of the call.
            return id;
        }

        /// <summary>
        /// Lazily built command. The first access runs the initializer, and later accesses return
        /// the command cached in CommandLookup.
        /// </summary>
        private SQLiteCommand InsertDNSEntryRecordDataStringCommand
        {
            get
            {
                // The initializer registers the command under this same key, so the check succeeds
                // on every access after the first.
                if (!CommandLookup.ContainsKey("InsertDNSEntryRecordDataStringCommand"))
                {
                    InitializeInsertDNSEntryRecordDataStringCommand();
                }
                return CommandLookup["InsertDNSEntryRecordDataStringCommand"];
            }
        }
        /// <summary>
        /// Same setup as the record-data initializer, for DNSEntryRecordDataStrings. Each row in
        /// that table holds one string plus a RecordDataID link.
        /// </summary>
        private void InitializeInsertDNSEntryRecordDataStringCommand() 
        {
            SQLiteCommand command;
            sqlMergeStrat strat;
            string fields;

            if (Connection == null) { return; }

            command = Connection.CreateCommand();
            strat = new sqlMergeStrat();
            

            strat.TargetTable = "DNSEntryRecordDataStrings";
            strat.MergeComparisons = new List<EqualityMergeRule>();
            
           // The three columns bind as @id, @stringvalue and @recorddataid in
           // InsertDNSEntryRecordDataString.
           fields = "ID, StringValue, RecordDataID"; 
           
           command.CommandText = strat.MakeInsertCommandText(fields);
             

           strat.addParams(command);
 
                        
            strat.Init();
           CommandLookup.Add("InsertDNSEntryRecordDataStringCommand", command);
           StrategyLookup.Add("InsertDNSEntryRecordDataStringStrat", strat);
        }

        /// <summary>
        /// Inserts one string value attached to a record-data row and returns the new row's ID. It
        /// uses no strategy and writes no timeline items.
        /// </summary>
        public long InsertDNSEntryRecordDataString(
            string stringvalue = null,
            long? recorddataid = null
            
            
            )
        {
            // This counter is separate from the record-data counter, so string rows are numbered
            // 1, 2, 3… on their own.
            var id = ++CurrentDNSEntryRecordDataStringID;
                        
            InsertDNSEntryRecordDataStringCommand.Parameters["@id"].Value = id;
             
            InsertDNSEntryRecordDataStringCommand.Parameters["@stringvalue"].Value = stringvalue;
            // The record-data link is stored as given. Nothing here checks that a
            // DNSEntryRecordData row with that ID exists.
            InsertDNSEntryRecordDataStringCommand.Parameters["@recorddataid"].Value = recorddataid;
                                                 
            // Executed directly on the cached command, like the record-data insert.
            InsertDNSEntryRecordDataStringCommand.ExecuteNonQuery();

            return id;
        }

        /// <summary>
        /// Same lazy pattern as the string command, keyed by "InsertDNSEntryRecordDataTypeCommand".
        /// </summary>
        private SQLiteCommand InsertDNSEntryRecordDataTypeCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertDNSEntryRecordDataTypeCommand"))
                {
                    InitializeInsertDNSEntryRecordDataTypeCommand();
                }
                return CommandLookup["InsertDNSEntryRecordDataTypeCommand"];
            }
        }
        /// <summary>
        /// Sets up DNSEntryRecordDataTypes, another child table with one data-type string and a
        /// RecordDataID link per row.
        /// </summary>
        private void InitializeInsertDNSEntryRecordDataTypeCommand() 
        {
            SQLiteCommand command;
            sqlMergeStrat strat;
            string fields;

            if (Connection == null) { return; }

            command = Connection.CreateCommand();
            strat = new sqlMergeStrat();
            

            strat.TargetTable = "DNSEntryRecordDataTypes";
            strat.MergeComparisons = new List<EqualityMergeRule>();
            
            fields = "ID, DataType, RecordDataID"; 
           
           command.CommandText = strat.MakeInsertCommandText(fields);
             

           strat.addParams(command);
 
                        
            strat.Init();
            CommandLookup.Add("InsertDNSEntryRecordDataTypeCommand", command);
            StrategyLookup.Add("InsertDNSEntryRecordDataTypeStrat", strat);
        }

        /// <summary>
        /// Inserts one data-type row for a record-data row and returns its ID from
        /// CurrentDNSEntryRecordDataTypeID. The parent link is not checked.
        /// </summary>
        public long InsertDNSEntryRecordDataType(
            string datatype = null,            
            long? recorddataid = null
            
            
            )
        {
            // Uses its own counter, independent of the string and WINS counters.
            var id = ++CurrentDNSEntryRecordDataTypeID;
                        
            InsertDNSEntryRecordDataTypeCommand.Parameters["@id"].Value = id;
             
            InsertDNSEntryRecordDataTypeCommand.Parameters["@datatype"].Value = datatype;
            InsertDNSEntryRecordDataTypeCommand.Parameters["@recorddataid"].Value = recorddataid;
                                                 
            InsertDNSEntryRecordDataTypeCommand.ExecuteNonQuery();

            return id;
        }

       /// <summary>
       /// Same lazy pattern, keyed by "InsertDNSEntryRecordDataWinsServerIPCommand".
       /// </summary>
       private SQLiteCommand InsertDNSEntryRecordDataWinsServerIPCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertDNSEntryRecordDataWinsServerIPCommand"))
                {
                    InitializeInsertDNSEntryRecordDataWinsServerIPCommand();
                }
                return CommandLookup["InsertDNSEntryRecordDataWinsServerIPCommand"];
            }
        }
        /// <summary>
        /// Sets up DNSEntryRecordDataWinsServerIPs, a child table with one IPv4 address string and
        /// a RecordDataID link per row.
        /// </summary>
        private void InitializeInsertDNSEntryRecordDataWinsServerIPCommand() 
        {
            SQLiteCommand command;
            sqlMergeStrat strat;
            string fields;

            if (Connection == null) { return; }

            command = Connection.CreateCommand();
            strat = new sqlMergeStrat();
            

            strat.TargetTable = "DNSEntryRecordDataWinsServerIPs";
            strat.MergeComparisons = new List<EqualityMergeRule>();
            
            fields = "ID, WinsServerIPv4Address, RecordDataID";
           
           command.CommandText = strat.MakeInsertCommandText(fields);
             

           strat.addParams(command);
 
                        
            strat.Init();
            CommandLookup.Add("InsertDNSEntryRecordDataWinsServerIPCommand", command);
            StrategyLookup.Add("InsertDNSEntryRecordDataWinsServerIPStrat", strat);
        }

        /// <summary>
        /// Inserts one WINS server address for a record-data row, taking its ID from
        /// CurrentDNSEntryRecordDataWinsServerIPID. The address is stored as the string passed in.
        /// </summary>
        public long InsertDNSEntryRecordDataWinsServerIP(
            string winsserveripv4address = null,
            long? recorddataid = null
            
            
            )
        {
            var id = ++CurrentDNSEntryRecordDataWinsServerIPID;
                        
            InsertDNSEntryRecordDataWinsServerIPCommand.Parameters["@id"].Value = id;
             
            InsertDNSEntryRecordDataWinsServerIPCommand.Parameters["@winsserveripv4address"].Value = winsserveripv4address;
            InsertDNSEntryRecordDataWinsServerIPCommand.Parameters["@recorddataid"].Value = recorddataid;
                                                 
            InsertDNSEntryRecordDataWinsServerIPCommand.ExecuteNonQuery();

            return id;
        }

        /// <summary>
        /// Same lazy pattern, keyed by "InsertArpEntryItemCommand".
        /// </summary>
        private SQLiteCommand InsertArpEntryItemCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertArpEntryItemCommand"))
                {
                    InitializeInsertArpEntryItemCommand();
                }
                return CommandLookup["InsertArpEntryItemCommand"];
            }
        }
        /// <summary>
        /// Sets up ARPEntries. Unlike the DNS tables, each row carries an ItemSummaryID column, and
        /// rows are inserted through the strategy rather than executed directly.
        /// </summary>
        private void InitializeInsertArpEntryItemCommand() 
        {
            SQLiteCommand command;
            sqlMergeStrat strat;
            string fields;

            if (Connection == null) { return; }

            command = Connection.CreateCommand();
            strat = new sqlMergeStrat();
            
            strat.TargetTable = "ARPEntries";
            strat.MergeComparisons = new List<EqualityMergeRule>();
            
            // ItemSummaryID is the last column, and InsertArpEntryItem binds it as @itemsummaryid.
            fields = "ID, CacheType, ARPInterface, InterfaceType, IPv4Address, IPv6Address, IsRouter, LastReachable, LastUnreachable, MACAddress, State, ItemSummaryID";
           
           command.CommandText = strat.MakeInsertCommandText(fields);

           strat.addParams(command);
 
                        
            strat.Init();
           CommandLookup.Add("InsertArpEntryItemCommand", command);
           StrategyLookup.Add("InsertArpEntryItemStrat", strat);
        }

        /// <summary>
        /// Inserts an ARP entry along with its item summary. The caller supplies the summary, and
        /// the remaining arguments default to null. The row is written by the strategy's
        /// InsertWithBloomFilter, which receives the counter, the command, InsertItemSummary as the
        /// summary writer, the summary itself and this database.
        /// </summary>
        public long InsertArpEntryItem(
            ItemSummary summary,
            string cachetype = null,
            string arpinterface = null,
            string interfacetype = null,
            string ipv4address = null,
            string ipv6address = null,
            bool? isrouter = null,
            TimeSpan? lastreachable = null,
            TimeSpan? lastunreachable = null,            
            string physicaladdress = null,
            string state = null                        
            )
        {
            // The counter is advanced before the strategy call; the strategy inserts the item
            // summary itself and binds its ID to @itemsummaryid.
            var id = ++CurrentArpEntryID;
            // A value of 0 gives @itemsummaryid a value before the strategy runs. The same
            // variable is the out argument that receives the summary ID.
            long itemsummaryid = 0;
            
            InsertArpEntryItemCommand.Parameters["@id"].Value = id;
            InsertArpEntryItemCommand.Parameters["@cachetype"].Value = cachetype;
            InsertArpEntryItemCommand.Parameters["@arpinterface"].Value = arpinterface;
            InsertArpEntryItemCommand.Parameters["@interfacetype"].Value = interfacetype;
            InsertArpEntryItemCommand.Parameters["@ipv4address"].Value = ipv4address;            
            InsertArpEntryItemCommand.Parameters["@ipv6address"].Value = ipv6address;
            InsertArpEntryItemCommand.Parameters["@isrouter"].Value = isrouter;
            InsertArpEntryItemCommand.Parameters["@lastreachable"].Value = lastreachable;
            InsertArpEntryItemCommand.Parameters["@lastunreachable"].Value = lastunreachable;                        
            // The physicaladdress argument fills the MACAddress column.
            InsertArpEntryItemCommand.Parameters["@macaddress"].Value = physicaladdress;
            InsertArpEntryItemCommand.Parameters["@state"].Value = state;   
            InsertArpEntryItemCommand.Parameters["@itemsummaryid"].Value = itemsummaryid;
            
            // The strategy's return value overwrites both the counter and the result. For example,
            // the counter goes from 10 to 11 above, and whatever the strategy returns becomes the
            // new counter value, so the next call counts up from that.
            id = CurrentArpEntryID = StrategyLookup["InsertArpEntryItemStrat"].InsertWithBloomFilter(CurrentArpEntryID, InsertArpEntryItemCommand, this.InsertItemSummary, summary, out itemsummaryid, this);

            // The caller gets the ID reported by the strategy, not necessarily the one bound to
            // @id.
            return id;
        }

        /// <summary>
        /// Same lazy pattern, keyed by "InsertRouteEntryItemCommand".
        /// </summary>
        private SQLiteCommand InsertRouteEntryItemCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertRouteEntryItemCommand"))
                {
                    InitializeInsertRouteEntryItemCommand();
                }
                return CommandLookup["InsertRouteEntryItemCommand"];
            }
        }
        /// <summary>
        /// Sets up RouteEntries, which, like ARPEntries, ends with an ItemSummaryID column filled
        /// through the strategy.
        /// </summary>
        private void InitializeInsertRouteEntryItemCommand() 
        {
            SQLiteCommand command;
            sqlMergeStrat strat;
            string fields;

            if (Connection == null) { return; }

            command = Connection.CreateCommand();
            strat = new sqlMergeStrat();
                        
            strat.TargetTable = "RouteEntries";
            strat.MergeComparisons = new List<EqualityMergeRule>();

            fields = "ID, Destination, Gateway, RouteInterface, IsAutoconfigureAddress, IsImmortal, IsIPv6, IsLoopback, IsPublish, Metric, MetricAsDisplayed, Netmask, Origin, PreferredLifetime, Protocol, RouteAge, RouteType, ValidLifetime, ItemSummaryID"; 
           
           command.CommandText = strat.MakeInsertCommandText(fields);

           strat.addParams(command);
 
                        
            strat.Init();
           CommandLookup.Add("InsertRouteEntryItemCommand", command);
           StrategyLookup.Add("InsertRouteEntryItemStrat", strat);
        }

        /// <summary>
        /// Inserts a route entry with its item summary, following the same strategy path and ID
        /// handling as InsertArpEntryItem. Each boolean, lifetime and metric argument is nullable
        /// and defaults to null.
        /// </summary>
        public long InsertRouteEntryItem(
            ItemSummary summary,
            string destination = null,
            string gateway = null,
            string routeinterface = null,
            bool? isautoconfigureaddress = null,
            bool? isimmortal = null,
            bool? isipv6 = null,
            bool? isloopback = null,
            bool? ispublish = null,
            long? metric = null,
            string metricdisplay = null,
            string netmask = null,
            string origin = null,
            TimeSpan? preferredlifetime = null,
            string protocol = null,
            TimeSpan? routeage = null,
            string routetype = null,
            TimeSpan? validlifetime = null
            )
        {
            // The counter is advanced before the strategy call, which inserts the item summary,
            // matching InsertArpEntryItem.
            var id = ++CurrentRouteEntryID;
            // A placeholder of 0, bound before the strategy call and used as its out argument, as
            // in the ARP insert.
            long itemsummaryid = 0;
            
            InsertRouteEntryItemCommand.Parameters["@id"].Value = id;
            InsertRouteEntryItemCommand.Parameters["@destination"].Value = destination;
            InsertRouteEntryItemCommand.Parameters["@gateway"].Value = gateway;
            InsertRouteEntryItemCommand.Parameters["@routeinterface"].Value = routeinterface;
            InsertRouteEntryItemCommand.Parameters["@isautoconfigureaddress"].Value = isautoconfigureaddress;
            InsertRouteEntryItemCommand.Parameters["@isimmortal"].Value = isimmortal;
            InsertRouteEntryItemCommand.Parameters["@isipv6"].Value = isipv6;
            InsertRouteEntryItemCommand.Parameters["@isloopback"].Value = isloopback;
            InsertRouteEntryItemCommand.Parameters["@ispublish"].Value = ispublish;
            InsertRouteEntryItemCommand.Parameters["@metric"].Value = metric;
            // metricdisplay binds to @metricasdisplayed, keeping the metric's displayed text
            // beside its numeric value.
            InsertRouteEntryItemCommand.Parameters["@metricasdisplayed"].Value = metricdisplay;
            InsertRouteEntryItemCommand.Parameters["@netmask"].Value = netmask;
            InsertRouteEntryItemCommand.Parameters["@origin"].Value = origin;
            InsertRouteEntryItemCommand.Parameters["@preferredlifetime"].Value = preferredlifetime;
            InsertRouteEntryItemCommand.Parameters["@protocol"].Value = protocol;
            InsertRouteEntryItemCommand.Parameters["@routeage"].Value = routeage;
            InsertRouteEntryItemCommand.Parameters["@routetype"].Value = routetype;
            InsertRouteEntryItemCommand.Parameters["@validlifetime"].Value = validlifetime;            
            InsertRouteEntryItemCommand.Parameters["@itemsummaryid"].Value = itemsummaryid;
            
            // The route counter is replaced by the strategy's result, as in the ARP insert, so the
            // next route ID follows on from what the strategy returned.
            id = CurrentRouteEntryID = StrategyLookup["InsertRouteEntryItemStrat"].InsertWithBloomFilter(CurrentRouteEntryID, InsertRouteEntryItemCommand, this.InsertItemSummary, summary, out itemsummaryid, this);

            return id;
        }

	/// <summary>
	/// Same lazy pattern for SystemRestores. With no access modifier, this property and its
	/// initializer are private to the class.
	/// </summary>
	SQLiteCommand InsertSystemRestoreItemCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertSystemRestoreItemCommand"))
                {
                    InitializeInsertSystemRestoreItemCommand();
                }
                return CommandLookup["InsertSystemRestoreItemCommand"];
            }
        }
        /// <summary>
        /// Sets up SystemRestores with the same steps as the other initializers. This is the only
        /// one that also registers merge comparisons.
        /// </summary>
        void InitializeInsertSystemRestoreItemCommand()
        {
            SQLiteCommand command;
            sqlMergeStrat strat;
            string fields;

            if (Connection == null) { return; }

            command = Connection.CreateCommand();
            strat = new sqlMergeStrat();
            strat.TargetTable = "SystemRestores";
            strat.MergeComparisons = new List<EqualityMergeRule>();

            // The column list ends in ItemSummaryId, spelled with a lower-case "d" unlike the
            // other tables.
            fields = "ID, ACLChangeSID, ACLChangeUsername, BackupFileName, ChangeEvent, ChangeLogEntryFlags, ChangeLogEntrySequenceNumber, ChangeLogEntrySequenceNumberAsDisplayed, ChangeLogEntryType, ChangeLogFileName, Created, DebugInfoPID, DebugInfoProcessName, DebugInfoThreadId, DebugInfoTimeStamp, FileAttributes, NewFileName, OriginalFileName, OriginalShortFileName, OriginalVolumePath, ProcessName, RestorePointDescription, RestorePointFullPath, RestorePointName, RestorePointType, ItemSummaryId"; 

            command.CommandText = strat.MakeInsertCommandText(fields);

            strat.addParams(command);

            // Five equality rules are registered as the strategy's merge comparisons:
            // OriginalFileName, OriginalShortFileName, BackupFileName, RestorePointName and
            // Created. They are added after addParams and before Init.
            strat.MergeComparisons.Add(new EqualityMergeRule("OriginalFileName"));
            strat.MergeComparisons.Add(new EqualityMergeRule("OriginalShortFileName"));
            strat.MergeComparisons.Add(new EqualityMergeRule("BackupFileName"));
            strat.MergeComparisons.Add(new EqualityMergeRule("RestorePointName"));
            strat.MergeComparisons.Add(new EqualityMergeRule("Created"));

            // Init runs only once the comparison list is complete, so it sees all five rules.
            strat.Init();

            // The command and strategy are registered under keys that follow the same naming as
            // the other tables.
            CommandLookup.Add("InsertSystemRestoreItemCommand", command);
	    StrategyLookup.Add("InsertSystemRestoreItemStrat", strat);
        }

    }
}
