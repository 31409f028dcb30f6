namespace BelbeVia.Data.SQLite {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    
    
    /// <summary>
    /// A helper for upgrading pre-existing IOC Finder SQLite databases
    /// </summary>
    public class SQLiteDatabaseUpgradeHelper : INotifyPropertyChanging, INotifyPropertyChanged { 
        
        /// <summary>
        /// A dictionary of database versions to the upgrade methods 
        /// that upgrade from that past version to the next higher version.
        /// 
        /// For instance, going from the 1.2.3.4 version to the 5.6.7.8 version 
        /// can be acomplished simply by calling the 
        /// versionToUpgradeDelegateMapping[1.2.3.4].Invoke(databaseInterface); method.
        /// </summary>
        private Dictionary<Version, UpgradeDatabaseDelegate> versionToUpgradeDelegateMapping;
        
        
        /// <summary>
        /// Constructor for the SQLiteDatabaseUpgradeHelper class
        /// </summary>
        public SQLiteDatabaseUpgradeHelper() {
            // The step table is built here, before any caller has had a chance to subscribe to
            // PropertyChanging or PropertyChanged. The property setter used inside
            // InitializeRecognizedVersions therefore finds no handlers and raises nothing visible.
            // Every new helper gets its own dictionary, so changes made to one instance's mapping
            // never affect another.
            this.InitializeRecognizedVersions();
        }
        
        /// <summary>
        /// Raised before a property value changes
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;
        
        /// <summary>
        /// Raised after a property value changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// A method for configuring the dictionary mapping from 
        /// database versions to the upgrade methods from each version
        /// </summary>
        private void InitializeRecognizedVersions() {
            // This assigns through the property rather than the field, so the setter's reference
            // check and event calls still apply. On the first call the field is null, so the new
            // dictionary always counts as a change. Every later Add is a plain dictionary
            // operation and raises no event.
            VersionToUpgradeDelegateMapping = new Dictionary<Version, UpgradeDatabaseDelegate>();
            
            //this represents the IOC Finder 1.2.13.0 version 
            //(or the Alpha version with the Prefetch modules)
            VersionToUpgradeDelegateMapping.Add(new Version("1.0.1300.0"), Upgrade101300to101400);
            // Each key must equal the version that the previous entry's method writes.
            // Upgrade101300to101400 writes 1.0.1400.0, which is this key, so a lookup continues to
            // this step. Keys use all four parts because Version("1.0.1400") has Revision -1 and
            // is not equal to Version("1.0.1400.0").
            VersionToUpgradeDelegateMapping.Add(new Version("1.0.1400.0"), Upgrade101400to101500);
            //this represents the IOC Finder 1.3.0.0 version
            VersionToUpgradeDelegateMapping.Add(new Version("1.0.1500.0"), Upgrade101500to1100);
            VersionToUpgradeDelegateMapping.Add(new Version("1.1.0.0"), Upgrade1100to1110);
            VersionToUpgradeDelegateMapping.Add(new Version("1.1.1.0"), Upgrade1110to1120);
            VersionToUpgradeDelegateMapping.Add(new Version("1.1.2.0"), Upgrade1120to1130);
            VersionToUpgradeDelegateMapping.Add(new Version("1.1.3.0"), Upgrade1130to1140);
            VersionToUpgradeDelegateMapping.Add(new Version("1.1.4.0"), Upgrade1140to1150);
            VersionToUpgradeDelegateMapping.Add(new Version("1.1.5.0"), Upgrade1150to1160);
            VersionToUpgradeDelegateMapping.Add(new Version("1.1.6.0"), Upgrade1160to1170);
            VersionToUpgradeDelegateMapping.Add(new Version("1.1.7.0"), Upgrade1170to1180);
            VersionToUpgradeDelegateMapping.Add(new Version("1.1.8.0"), Upgrade1180to1190);
            VersionToUpgradeDelegateMapping.Add(new Version("1.1.9.0"), Upgrade1190to2000);
            VersionToUpgradeDelegateMapping.Add(new Version("2.0.0.0"), Upgrade2000to2010);
            VersionToUpgradeDelegateMapping.Add(new Version("2.0.1.0"), Upgrade2010to2020);
            VersionToUpgradeDelegateMapping.Add(new Version("2.0.2.0"), Upgrade2020to2030);
            VersionToUpgradeDelegateMapping.Add(new Version("2.0.3.0"), Upgrade2030to2040);
            //new upgrades may be added in the future.
        }
        
        /// <summary>
        /// Gets and sets the dictionary mapping from database version to upgrade method
        /// </summary>
        public Dictionary<Version, UpgradeDatabaseDelegate> VersionToUpgradeDelegateMapping {
            get {
                // The getter returns the live dictionary itself. A caller that adds or removes
                // entries through it changes the step table in place, and no change event is
                // raised for that.
                return this.versionToUpgradeDelegateMapping;
            }
            set {
                // Dictionary does not overload !=, so this compares references. Assigning the same
                // instance raises nothing. Assigning a different dictionary raises both events,
                // even if it holds exactly the same entries.
                if ((this.versionToUpgradeDelegateMapping != value)) {
                    // Changing is raised while the old dictionary is still in the field, so its
                    // handlers can still read the value being replaced. Changed follows only after
                    // the field holds the new reference.
                    this.OnPropertyChanging("VersionToUpgradeDelegateMapping");
                    this.versionToUpgradeDelegateMapping = value;
                    this.OnPropertyChanged("VersionToUpgradeDelegateMapping");
                }
            }
        }
        
        /// <summary>
        /// This method upgrades an IOC Finder 1.2.13.0 version of an IOC Finder database 
        /// (or the Alpha version with the Prefetch modules) to an IOC Finder 1.3.0.0 version
        /// </summary>
        /// <param name="database">
        /// The database to upgrade
        /// </param>
        public void Upgrade101300to101400(IDatabaseInterface database) {
            // The as-cast gives null both for a null argument and for any IDatabaseInterface that
            // is not a SQLiteDatabase. Both cases, and a database that is not open, end in
            // ApplicationException before anything is read or written.
            SQLiteDatabase asqLiteDatabase = database as SQLiteDatabase;
            // Because || short-circuits, IsOpen is read only after the cast has succeeded, so a
            // null reference is never dereferenced here.
            if ((asqLiteDatabase == null) 
                        || (asqLiteDatabase.IsOpen == false)) {
                throw new System.ApplicationException("No database to Open");
            }
            // This step changes no tables. It only stores 1.0.1400.0, the key under which the
            // mapping finds the next step.
            asqLiteDatabase.SetDatabaseVersion(new System.Version("1.0.1400.0"));
        }
        
        /// <summary>
        /// This method upgrades an IOC Finder 1.4.0.0 version of an IOC Finder database to an IOC Finder 1.5.0.0 version
        /// </summary>
        /// <param name="database">
        /// The database to upgrade
        /// </param>
        public void Upgrade101400to101500(IDatabaseInterface database) {
            // This guard has the same form as in every step, and it runs before any statement. A
            // failed check leaves the database exactly as it was.
            SQLiteDatabase asqLiteDatabase = database as SQLiteDatabase;
            if ((asqLiteDatabase == null) 
                        || (asqLiteDatabase.IsOpen == false)) {
                throw new System.ApplicationException("No database to Open");
            }
            // As in the step before, only the stored version moves, here to 1.0.1500.0. No table
            // or column is touched.
            asqLiteDatabase.SetDatabaseVersion(new System.Version("1.0.1500.0"));
        }
        
        /// <summary>
        /// This method upgrades an IOC Finder 1.5.0.0 version of an IOC Finder database to an IOC Finder 1.6.0.0 version
        /// </summary>
        /// <param name="database">
        /// The database to upgrade
        /// </param>
        public void Upgrade101500to1100(IDatabaseInterface database) {
            // This guard is the only part of the method that can end it with an exception. The
            // query below is wrapped so that it cannot.
            SQLiteDatabase asqLiteDatabase = database as SQLiteDatabase;
            if ((asqLiteDatabase == null) 
                        || (asqLiteDatabase.IsOpen == false)) {
                throw new System.ApplicationException("No database to Open");
            }
            // The DataSet the query returns is thrown away; only running the query matters. Any
            // exception it raises is caught and ignored, so the method still reaches the version
            // write when HookTrustStatus cannot be read.
            try {
                // Trigger in the DataAccessManager class to initialize the class dictionary
                string sqlCommand = "SELECT * FROM HookTrustStatus WHERE ID = @id;";
                // The id is passed as the named parameter @id with value 0 instead of being
                // written into the SQL text. The name in the QueryParameter must match the
                // placeholder in the command string for the value to be bound.
                asqLiteDatabase.ExecuteQuery(sqlCommand, new QueryParameter[] { new QueryParameter("@id", 0) });
            }
            catch (Exception){ }
            
            asqLiteDatabase.SetDatabaseVersion(new System.Version("1.1.0.0"));
        }
        
        /// <summary>
        /// This method upgrades an IOC Finder 1.6.0.0 version of an IOC Finder database to an IOC Finder 1.7.0.0 version
        /// </summary>
        /// <param name="database">
        /// The database to upgrade
        /// </param>
        public void Upgrade1100to1110(IDatabaseInterface database) {
            // From this step on, the methods change the schema. The version write stays the last
            // statement in each one.
            SQLiteDatabase asqLiteDatabase = database as SQLiteDatabase;
            if ((asqLiteDatabase == null) 
                        || (asqLiteDatabase.IsOpen == false)) {
                throw new System.ApplicationException("No database to Open");
            }
            
            #region Add new columns to existing sessioninfo table
            // SELECT * is used only to learn the current columns of AnalysisSessionInfo from the
            // first returned table; the row data is never read. If no DataSet or no table comes
            // back, the whole column section is skipped and the method goes on to the CREATE
            // statements.
            DataSet existingColumns = asqLiteDatabase.ExecuteQuery("SELECT * FROM AnalysisSessionInfo", null);
            if ((existingColumns != null) && (existingColumns.Tables != null) && (existingColumns.Tables.Count > 0)) {
                // Each column is checked on its own, so a table that already has some of the three
                // gets only the missing ones. Because the version is written last, a step that
                // failed partway runs again in full, and these checks skip whatever was already
                // added.
                if (!existingColumns.Tables[0].Columns.Contains("SessionVersion")) {
                    // SQLite appends an added column at the end and gives existing rows NULL in
                    // it. SQLite rejects ADD COLUMN with NOT NULL unless a non-null default is
                    // given. Every column added in this class is nullable, so these ALTERs work on
                    // tables that already contain rows.
                    asqLiteDatabase.ExecuteNonQuery("ALTER TABLE AnalysisSessionInfo ADD COLUMN [SessionVersion] TEXT NULL");
                }
                if (!existingColumns.Tables[0].Columns.Contains("AuditLocation")) {
                    asqLiteDatabase.ExecuteNonQuery("ALTER TABLE AnalysisSessionInfo ADD COLUMN [AuditLocation] TEXT NULL");
                }
                if (!existingColumns.Tables[0].Columns.Contains("MRIConfigUid")) {
                    asqLiteDatabase.ExecuteNonQuery("ALTER TABLE AnalysisSessionInfo ADD COLUMN [MRIConfigUid] TEXT NULL");
                }
            }
            #endregion
            
            #region Create Systems table.
            // New information for the 1.7 database:
            string createCommand = ("CREATE TABLE IF NOT EXISTS Systems " + 
                        "( " + "[ID] INTEGER NOT NULL PRIMARY KEY, " + 
                        "[RowId] GUID NULL, " + "[AvailablePhysicalMemory]  INTEGER NULL, " + 
                        "[BiosDate] TEXT NULL, " + "[BiosVersion] TEXT NULL, " + 
                        "[Domain] TEXT NULL, " + "[Hostname] TEXT NULL, " + 
                        "[InstallDate] TIMESTAMP NULL, " + "[LoggedInUser] TEXT NULL, " + 
                        "[MachineName] TEXT NULL, " + "[OsBitness] TEXT NULL, " + 
                        "[OsBuild] TEXT NULL, " + "[OsString] TEXT NULL, " + 
                        "[PatchLevel] TEXT NULL, " + "[NetworkAdapter] TEXT NULL, " + 
                        "[ProcessorIdentity] TEXT NULL, " + "[ProcessorType] TEXT NULL, " + 
                        "[ProductId] TEXT NULL, " + "[ProductName] TEXT NULL, " + 
                        "[Organization] TEXT NULL, " + "[Owner] TEXT NULL, " + 
                        "[SystemDate] TIMESTAMP NULL, " + "[SystemDirectory] TEXT NULL, " + 
                        "[TimeZoneDST] TEXT NULL, " + "[TimeZoneStandard] TEXT NULL, " + 
                        "[TotalPhysicalMemory]  INTEGER NULL, " + "[Uptime] TEXT NULL, " + 
                        "[AuditResultId] INTEGER NULL, " + 
                        "FOREIGN KEY(AuditResultId) REFERENCES AuditResults(ID) ON DELETE SET NULL " + 
                        ");");
            // IF NOT EXISTS makes this a no-op when Systems is already there, even if its existing
            // columns differ from this list. The brackets are SQLite identifier quotes. INTEGER
            // NOT NULL PRIMARY KEY makes ID an alias of the rowid, so an insert without an ID gets
            // one assigned.
            asqLiteDatabase.ExecuteNonQuery(createCommand);
            
            // Networks is created after Systems, which its SystemId key names. With foreign keys
            // enforced, deleting a Systems row sets SystemId to NULL in that system's Networks
            // rows; the rows themselves are kept.
            createCommand = ("CREATE TABLE IF NOT EXISTS Networks (" + 
                        "[ID] INTEGER NOT NULL PRIMARY KEY, " + 
                        "[Adapter] TEXT NULL, " + 
                        "[Description] TEXT NULL, " + 
                        "[DHCPLeaseExpires] TIMESTAMP NULL, " + 
                        "[DHCPLeaseObtained] TIMESTAMP NULL, " +
                        "[MACAddress] TEXT NULL, " + 
                        "[SystemId] INTEGER NULL, " + 
                        "FOREIGN KEY (SystemId) REFERENCES Systems(ID) ON DELETE SET NULL " + 
                        ");");
            // Running this statement before the IPs and SystemStrings statements means both later
            // tables are created after Networks, which they reference.
            asqLiteDatabase.ExecuteNonQuery(createCommand);
            
            // IPs is the third level of the chain Systems, Networks, IPs. Each IPs row points at a
            // single Networks row through NetworkId, so one network can own many address and
            // subnet-mask rows.
            createCommand = ("CREATE TABLE IF NOT EXISTS IPs ( " + 
                        "[ID] INTEGER NOT NULL PRIMARY KEY, " + 
                        "[Address] TEXT NULL, " + 
                        "[SubnetMask] TEXT NULL, " + 
                        "[NetworkId] INTEGER NULL, " + 
                        "FOREIGN KEY (NetworkId) REFERENCES Networks(ID) ON DELETE SET NULL " + 
                        ");");
            asqLiteDatabase.ExecuteNonQuery(createCommand);
            
            // This table holds string lists. StringValue may not be NULL, and each row links to
            // its parent through one of three nullable columns. For example, a row with
            // DhcpServerId 3 and the other two columns NULL belongs to Networks row 3 through
            // DhcpServerId. SysInfoAnomaliesId points at Systems instead.
            createCommand = ("CREATE TABLE IF NOT EXISTS SystemStrings ( " + 
                        "[ID] INTEGER NOT NULL PRIMARY KEY, " + 
                        "[StringValue] TEXT NOT NULL, " + 
                        "[SysInfoAnomaliesId] INTEGER NULL, " + 
                        "[DhcpServerId] INTEGER NULL, " + 
                        "[IpGatewayId] INTEGER NULL, " + 
                        "FOREIGN KEY (SysInfoAnomaliesId) REFERENCES Systems(ID) ON DELETE SET NULL, " + 
                        "FOREIGN KEY (DhcpServerId) REFERENCES Networks(ID) ON DELETE SET NULL, " + 
                        "FOREIGN KEY (IpGatewayId) REFERENCES Networks(ID) ON DELETE SET NULL " + 
                        ");");
            // SystemStrings is created last because it references both Systems and Networks. All
            // four CREATE statements use IF NOT EXISTS, so a repeated run leaves the tables and
            // their rows in place.
            asqLiteDatabase.ExecuteNonQuery(createCommand);
            #endregion
            
            asqLiteDatabase.SetDatabaseVersion(new System.Version("1.1.1.0"));
        }
        
        /// <summary>
        /// This method upgrades an IOC Finder 1.7.0.0 version of an IOC Finder database to an IOC Finder 1.7.1.0 version
        /// </summary>
        /// <param name="database">
        /// The database to upgrade
        /// </param>
        public void Upgrade1110to1120(IDatabaseInterface database) {
            SQLiteDatabase asqLiteDatabase = database as SQLiteDatabase;
            if ((asqLiteDatabase == null) 
                        || (asqLiteDatabase.IsOpen == false)) {
                throw new System.ApplicationException("No database to Open");
            }

            #region Add new columns to existing sessioninfo table
            // This is the same schema probe as in the previous step. The five column checks below
            // are independent of each other, except that the table drops are tied to the
            // DigSigsAvailable check.
            DataSet existingColumns = asqLiteDatabase.ExecuteQuery("SELECT * FROM AnalysisSessionInfo", null);
            if ((existingColumns != null) && (existingColumns.Tables != null) && (existingColumns.Tables.Count > 0)) {
                if (!existingColumns.Tables[0].Columns.Contains("MemoryImageLocation")) {
                    asqLiteDatabase.ExecuteNonQuery("ALTER TABLE AnalysisSessionInfo ADD COLUMN [MemoryImageLocation] TEXT NULL");
                }
                if (!existingColumns.Tables[0].Columns.Contains("AcquisitionsLocation")) {
                    asqLiteDatabase.ExecuteNonQuery("ALTER TABLE AnalysisSessionInfo ADD COLUMN [AcquisitionsLocation] TEXT NULL");
                }
                if (!existingColumns.Tables[0].Columns.Contains("AuditHash")) {
                    asqLiteDatabase.ExecuteNonQuery("ALTER TABLE AnalysisSessionInfo ADD COLUMN [AuditHash] TEXT NULL");
                }
                if (!existingColumns.Tables[0].Columns.Contains("DigSigsAvailable")) {
                    // The four drops are inside the DigSigsAvailable check, so they run only on
                    // the pass that adds that column. A later pass finds the column present and
                    // leaves any tables created since then untouched. DROP TABLE IF EXISTS skips
                    // tables that are already gone.
                    asqLiteDatabase.ExecuteNonQuery("ALTER TABLE AnalysisSessionInfo ADD COLUMN [DigSigsAvailable] BOOLEAN NULL");
                    // The Database file format has changed.  Table definitions are out of date
                    asqLiteDatabase.ExecuteNonQuery(("DROP TABLE IF EXISTS " + "MRIHits;"));
                    // In SQLite, dropping a table removes its rows and indexes too. This step
                    // copies nothing out of MRIHits, MRIModules, HandleTrustStatus or MRIScores
                    // before they are dropped.
                    asqLiteDatabase.ExecuteNonQuery(("DROP TABLE IF EXISTS " + "MRIModules;"));
                    asqLiteDatabase.ExecuteNonQuery(("DROP TABLE IF EXISTS " + "HandleTrustStatus;"));
                    asqLiteDatabase.ExecuteNonQuery(("DROP TABLE IF EXISTS " + "MRIScores;"));
                }
                if (!existingColumns.Tables[0].Columns.Contains("BatchResultPath")) {
                    asqLiteDatabase.ExecuteNonQuery("ALTER TABLE AnalysisSessionInfo ADD COLUMN [BatchResultPath] TEXT NULL");
                }
            }
            #endregion

            #region Create ModuleResults, Analysis History, and Issue tables.
            // SQLite table names are case-insensitive, so MODULERESULTS is the same table that
            // Issues references as ModuleResults below. The \t near the end of the string is only
            // whitespace to the SQL parser.
            string createCommand = ("CREATE TABLE IF NOT EXISTS MODULERESULTS " + 
                        "( " + 
                        "[ID] INTEGER NOT NULL PRIMARY KEY, " + 
                        "[Generator] TEXT NULL, " + 
                        "[HasIssue] BOOLEAN NULL, " + 
                        "[ModuleParams] BLOB NULL, " + 
                        "[AuditResultId] INTEGER NULL, " + 
                        "FOREIGN KEY(AuditResultId) REFERENCES AuditResults(ID) ON DELETE SET NULL\t " + 
                        ");");
            // ModuleResults has to be created before Issues in this method only in the sense of
            // statement order. SQLite does not require a referenced table to exist when a
            // referencing table is created.
            asqLiteDatabase.ExecuteNonQuery(createCommand);
            
            // Unlike the tables around it, AcquisitionHistory stands alone. It has no
            // AuditResultId column and no foreign keys, so deleting audit results never changes
            // its rows.
            createCommand = ("CREATE TABLE IF NOT EXISTS AcquisitionHistory ( " + 
                        "[ID] INTEGER NOT NULL PRIMARY KEY, " + 
                        "[Name] TEXT NULL, " + 
                        "[AcquireValue] TEXT NULL, " + 
                        "[State] TEXT NULL, " + 
                        "[Location] TEXT NULL, " + 
                        "[Type] TEXT NULL, " + 
                        "[AcquisitionDate] TIMESTAMP NULL, " + 
                        "[Exception] TEXT NULL " + ");");
            asqLiteDatabase.ExecuteNonQuery(createCommand);
            
            // An Issues row can point at an AuditResults row and at a ModuleResults row at the
            // same time. Deleting either parent clears only the matching column and keeps the
            // issue row.
            createCommand = ("CREATE TABLE IF NOT EXISTS Issues " + 
                        "( " + "[ID] INTEGER NOT NULL PRIMARY KEY, " + 
                        "[Generator] TEXT NULL, " + "[Number] INTEGER NULL, " + 
                        "[Level] TEXT NULL, " + "[Summary] TEXT NULL, " + 
                        "[Code] TEXT NULL, " + "[Reference] TEXT NULL, " + 
                        "[Context] TEXT NULL, " + "[ContextSummary] TEXT NULL, " + 
                        "[AuditResultId] INTEGER NULL, " + 
                        "[ModuleResultId] INTEGER NULL, " + 
                        "FOREIGN KEY(ModuleResultId) REFERENCES ModuleResults(ID) ON DELETE SET NULL,  " + 
                        "FOREIGN KEY(AuditResultId) REFERENCES AuditResults(ID) ON DELETE SET NULL " + 
                        ");");
            asqLiteDatabase.ExecuteNonQuery(createCommand);
            #endregion
            
            asqLiteDatabase.SetDatabaseVersion(new System.Version("1.1.2.0"));
        }
        
        /// <summary>
        /// This method upgrades an IOC Finder 1.7.1.0 version of an IOC Finder database to an IOC Finder 1.7.2.0 version
        /// </summary>
        /// <param name="database">
        /// The database to upgrade
        /// </param>
        public void Upgrade1120to1130(IDatabaseInterface database) {
            SQLiteDatabase asqLiteDatabase = database as SQLiteDatabase;
            if ((asqLiteDatabase == null) 
                        || (asqLiteDatabase.IsOpen == false)) {
                throw new System.ApplicationException("No database to Open");
            }

            // Here the table check and the column check are merged into one condition. A missing
            // DataSet, no tables, or an IOCReportsLocation column that already exists all skip the
            // ALTER.
            DataSet existingColumns = asqLiteDatabase.ExecuteQuery(("SELECT * FROM " + "AnalysisSessionInfo"), null);
            if (((existingColumns != null) 
                        && ((existingColumns.Tables != null) 
                        && ((existingColumns.Tables.Count > 0) 
                        && !existingColumns.Tables[0].Columns.Contains("IOCReportsLocation"))))) {
                asqLiteDatabase.ExecuteNonQuery("ALTER TABLE AnalysisSessionInfo ADD COLUMN [IOCReportsLocation] TEXT NULL");
            }
            
            // IocCount is declared INT. SQLite gives integer affinity to any declared type that
            // contains INT, so this column behaves like the INTEGER columns in the other tables.
            string createCommand = ("CREATE TABLE IF NOT EXISTS IOCReportsHistory " + 
                        "( " + 
                        "[ID] INTEGER NOT NULL PRIMARY KEY, " + 
                        "[Title] TEXT NULL, " + 
                        "[IOCDirectory] TEXT NULL, " + 
                        "[HTMLReportLocation] TEXT NULL, " + 
                        "[DocReportLocation] TEXT NULL, " + 
                        "[CreationDate] TIMESTAMP NULL, " + 
                        "[IocCount] INT NULL);");
            asqLiteDatabase.ExecuteNonQuery(createCommand);

            // IOCHitSummaries is created after IOCReportsHistory. Each summary row points at one
            // report through IOCReportId, so one report can have many IOCLocation and HitCount
            // rows.
            createCommand = ("CREATE TABLE IF NOT EXISTS IOCHitSummaries " + 
                        "( " + 
                        "[ID] INTEGER NOT NULL PRIMARY KEY, " + 
                        "[IOCLocation] TEXT NULL, " + 
                        "[HitCount] INT NULL, " + 
                        "[IOCReportId] INTEGER NULL, " + 
                        "FOREIGN KEY(IOCReportId) " + 
                        "REFERENCES IOCReportsHistory(ID) ON DELETE SET NULL " + 
                        ");");
            asqLiteDatabase.ExecuteNonQuery(createCommand);
            
            asqLiteDatabase.SetDatabaseVersion(new System.Version("1.1.3.0"));
        }
        
        /// <summary>
        /// This method upgrades an IOC Finder 1.7.2.0 version of an IOC Finder database to an IOC Finder 1.7.3.0 version
        /// </summary>
        /// <param name="database">
        /// The database to upgrade
        /// </param>
        public void Upgrade1130to1140(IDatabaseInterface database) {
            SQLiteDatabase asqLiteDatabase = database as SQLiteDatabase;
            if ((asqLiteDatabase == null) 
                        || (asqLiteDatabase.IsOpen == false)) {
                throw new System.ApplicationException("No database to Open");
            }

            // The probe tells apart a database that already has WhitelistUid, which is skipped,
            // from one that gets the new TEXT column.
            DataSet existingColumns = asqLiteDatabase.ExecuteQuery(("SELECT * FROM " + "AnalysisSessionInfo"), null);
            if ((existingColumns != null) 
                        && ((existingColumns.Tables != null) 
                        && ((existingColumns.Tables.Count > 0) 
                        && !existingColumns.Tables[0].Columns.Contains("WhitelistUid")))) {
                asqLiteDatabase.ExecuteNonQuery("ALTER TABLE AnalysisSessionInfo ADD COLUMN [WhitelistUid] TEXT NULL");
            }
            
            // MemorySections can get up to three columns. Each is checked on its own, so a table
            // that already has Hashes_Memd5Sum still receives the two BOOLEAN flags if they are
            // missing.
            DataSet memoryRegions = asqLiteDatabase.ExecuteQuery(("SELECT * FROM " + "MemorySections"), null);
            if ((memoryRegions != null) 
                        && ((memoryRegions.Tables != null) 
                        && (memoryRegions.Tables.Count > 0))) {
                if (!memoryRegions.Tables[0].Columns.Contains("Hashes_Memd5Sum")) {
                    asqLiteDatabase.ExecuteNonQuery("ALTER TABLE MemorySections ADD COLUMN [Hashes_Memd5Sum] TEXT NULL");
                }
                if (!memoryRegions.Tables[0].Columns.Contains("IsMD5InWhitelist")) {
                    // The split string literals are joined into one statement at compile time.
                    // Each piece ends with its own space, which is needed between TABLE, the table
                    // name and ADD.
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " + 
                                "MemorySections " + 
                                "ADD COLUMN [IsMD5InWhitelist] " + 
                                "BOOLEAN NULL"));
                }
                if (!memoryRegions.Tables[0].Columns.Contains("IsMemD5InWhitelist")) {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " + 
                                "MemorySections " + 
                                "ADD COLUMN [IsMemD5InWhitelist] " + 
                                "BOOLEAN NULL"));
                }
            }
            
            // DriverItems gets only the IsMD5InWhitelist flag here. The same flag is added to
            // FileItems and TaskItems in the next step and to TaskActions, Persistence and
            // FileStreams later.
            DataSet driverItem = asqLiteDatabase.ExecuteQuery(("SELECT * FROM " + "DriverItems"), null);
            if ((driverItem != null) 
                        && ((driverItem.Tables != null) 
                        && ((driverItem.Tables.Count > 0) 
                        && !driverItem.Tables[0].Columns.Contains("IsMD5InWhitelist")))) {
                asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " + 
                            "DriverItems " + 
                            "ADD COLUMN [IsMD5InWhitelist] " + 
                            "BOOLEAN NULL"));
            }
            
            // After this write the mapping sends the database to Upgrade1140to1150, the step with
            // the most statements.
            asqLiteDatabase.SetDatabaseVersion(new System.Version("1.1.4.0"));
        }

        /// <summary>
        /// This method upgrades an IOC Finder 1.7.3.0 version of an IOC Finder database to an IOC Finder 1.7.4.0 version
        /// </summary>
        /// <param name="database">
        /// The database to upgrade
        /// </param>
        public void Upgrade1140to1150(IDatabaseInterface database) {
            SQLiteDatabase asqLiteDatabase = database as SQLiteDatabase;
            if ((asqLiteDatabase == null)
                        || (asqLiteDatabase.IsOpen == false)) {
                throw new System.ApplicationException("No database to Open");
            }

            // Every probe in this method is a separate query. A table that returns no DataSet
            // skips only its own ALTERs, and the method then goes on to the next table.
            DataSet existingColumns = asqLiteDatabase.ExecuteQuery(("SELECT * FROM " + "AnalysisSessionInfo"), null);
            if ((existingColumns != null) 
                        && ((existingColumns.Tables != null) 
                        && ((existingColumns.Tables.Count > 0) 
                        && !existingColumns.Tables[0].Columns.Contains("TimelineConfiguration")))) {
                asqLiteDatabase.ExecuteNonQuery("ALTER TABLE AnalysisSessionInfo ADD COLUMN [TimelineConfiguration] TEXT NULL");
            }

            // FileItems and TaskItems each get the same single BOOLEAN flag under one combined
            // null, table and column check.
            DataSet filesItem = asqLiteDatabase.ExecuteQuery(("SELECT * FROM " + "FileItems"), null);
            if ((filesItem != null) 
                        && ((filesItem.Tables != null) 
                        && ((filesItem.Tables.Count > 0) 
                        && !filesItem.Tables[0].Columns.Contains("IsMD5InWhitelist")))) {
                asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " + 
                            "FileItems " + 
                            "ADD COLUMN [IsMD5InWhitelist] BOOLEAN NULL"));
            }

            DataSet taskItem = asqLiteDatabase.ExecuteQuery(("SELECT * FROM " + "TaskItems"), null);
            if ((taskItem != null) 
                        && ((taskItem.Tables != null) 
                        && ((taskItem.Tables.Count > 0) 
                        && !taskItem.Tables[0].Columns.Contains("IsMD5InWhitelist")))) {
                asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " + 
                            "TaskItems " + 
                            "ADD COLUMN [IsMD5InWhitelist] BOOLEAN NULL"));
            }

            //Adding 2 columns to registryitems table
            DataSet registryItem = asqLiteDatabase.ExecuteQuery(("SELECT * FROM " + "RegistryItems"), null);
            // RegistryItems gets TextValue and SecurityID, each checked on its own. TextValue is
            // separate from the RegistryItemStrings table created below, which links rows back to
            // RegistryItems.
            if ((registryItem != null) 
                        && ((registryItem.Tables != null) 
                        && (registryItem.Tables.Count > 0))) {
                if (!registryItem.Tables[0].Columns.Contains("TextValue")) {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " + 
                                "RegistryItems " + 
                                "ADD COLUMN [TextValue] TEXT NULL"));
                }
                if (!registryItem.Tables[0].Columns.Contains("SecurityID")) {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " + 
                                "RegistryItems " + 
                                "ADD COLUMN [SecurityID] TEXT NULL"));
                }
            }

            //Adding 3 columns to versioninfo table
            DataSet versioninfo = asqLiteDatabase.ExecuteQuery(("SELECT * FROM" + " VersionInfos"), null);
            // Here the space sits at the start of the second piece (" VersionInfos") rather than
            // at the end of the first. The statement text is the same as in the other probes.
            if ((versioninfo != null) 
                        && ((versioninfo.Tables != null) 
                        && (versioninfo.Tables.Count > 0))) {
                if (!versioninfo.Tables[0].Columns.Contains("LegalTrademarks")) {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " + 
                                "VersionInfos " + 
                                "ADD COLUMN [LegalTrademarks] TEXT NULL"));
                }
                if (!versioninfo.Tables[0].Columns.Contains("PrivateBuild")) {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " + 
                                "VersionInfos " + 
                                "ADD COLUMN [PrivateBuild] TEXT NULL"));
                }
                if (!versioninfo.Tables[0].Columns.Contains("SpecialBuild")) {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " + 
                                "VersionInfos " + "ADD COLUMN [SpecialBuild] TEXT NULL"));
                }
            }
            
            //Adding Extraneous to PEInfo
            DataSet peinfo = asqLiteDatabase.ExecuteQuery(("SELECT * FROM " + "PEInfos"), null);
            // PEInfos gets Extraneous as an INTEGER column. A PEInfos table that already has it is
            // left alone.
            if ((peinfo != null) 
                        && ((peinfo.Tables != null) 
                        && ((peinfo.Tables.Count > 0) 
                        && !peinfo.Tables[0].Columns.Contains("Extraneous")))) {
                asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " + 
                            "PEInfos " + "ADD COLUMN [Extraneous] INTEGER NULL"));
            }

            //Adding BuildTimeRelations table(Create Table)

            string createCommand = ("CREATE TABLE IF NOT EXISTS TimeRelations (  \r\n" + 
                        "\t\t\t\t[ID] INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                        "\t\t\t\t[RelatedValue] TIMESTAMP NULL,\r\n" + 
                        "\t\t\t\t[RelatedColumn] TEXT NULL,\r\n" + 
                        "\t\t\t\t[FileItemId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[ProcessId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[SystemId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[RegistryId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[EventsId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[PortsId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[TaskId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[PEInfoId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[DnsId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[PrefetchId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[RestoreId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[UserId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[VolumeId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[UrlHistoryId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[CookieHistoryId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[FormHistoryId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[FileDownloadId] INTEGER NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (FileItemId) REFERENCES FileItems(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (ProcessId) REFERENCES Processes(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (SystemId) REFERENCES Systems(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (RegistryId) REFERENCES RegistryItems(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (EventsId) REFERENCES EventLogItems(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (PortsId) REFERENCES Ports(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (TaskId) REFERENCES TaskItems(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (PEInfoId) REFERENCES PEInfos(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (DnsId) REFERENCES DnsEntries(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (PrefetchId) REFERENCES Prefetch(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (RestoreId) REFERENCES SystemRestores(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (UserId) REFERENCES UserAccounts(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (VolumeId) REFERENCES VolumeItems(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (UrlHistoryId) REFERENCES UrlHistory(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (CookieHistoryId) REFERENCES CookieHistory(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (FormHistoryId) REFERENCES FormHistory(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (FileDownloadId) REFERENCES FileDownloadHistory(ID) ON DELETE SET NULL );");
            // Each TimeRelations row pairs one timestamp, RelatedValue, and the name in
            // RelatedColumn with one item, through one of the nullable ...Id columns. The \r\n and
            // \t sequences only lay out the SQL text. Several referenced tables, such as Prefetch
            // and UserAccounts, are created further down in this method; SQLite allows that order.
            asqLiteDatabase.ExecuteNonQuery(createCommand);

            //Adding ServiceItemStringsTable(Create Table)

            createCommand = ("CREATE TABLE IF NOT EXISTS ServiceItemStrings ( " + 
                        "[ID] INTEGER NOT NULL PRIMARY KEY, " + 
                        "[StringValue] TEXT NOT NULL, " + 
                        "[ServiceItemDescriptionId] INTEGER NULL, " + 
                        "[FileItemId] INTEGER NULL, " + 
                        "FOREIGN KEY (ServiceItemDescriptionId) REFERENCES ServiceItems(ID) ON DELETE SET NULL" + 
                        ");");
            // As in the other ...Strings tables, StringValue is NOT NULL and the link to the
            // parent is nullable. FileItemId has no FOREIGN KEY clause, so SQLite does not check
            // its values against FileItems.
            asqLiteDatabase.ExecuteNonQuery(createCommand);

            //Adding RegistryItemStrings table(Create Table)
            createCommand = ("CREATE TABLE IF NOT EXISTS RegistryItemStrings ( " + 
                        "[ID] INTEGER NOT NULL PRIMARY KEY, " + 
                        "[StringValue] TEXT NOT NULL, " + 
                        "[RegistryItemTextValueId] INTEGER NULL," + 
                        "[FileItemId] INTEGER" + " NULL, " + 
                        "FOREIGN KEY (RegistryItemTextValueId) REFERENCES RegistryItems(ID) ON DELETE SET NULL);");
            // RegistryItemTextValueId ties each string to one RegistryItems row. FileItemId is
            // again an unchecked plain integer column.
            asqLiteDatabase.ExecuteNonQuery(createCommand);

            //Adding EventLogStrings table(Create Table)
            createCommand = ("CREATE TABLE IF NOT EXISTS EventLogStrings ( " + 
                        "[ID] INTEGER NOT NULL PRIMARY KEY, " + 
                        "[StringValue] TEXT NOT NULL, " + 
                        "[EventLogMessageId] INTEGER NULL,FOREIGN KEY (EventLogMessageId) REFERENCES EventLogItems(ID) ON DELETE SET NULL);");
            // EventLogStrings has a single parent link, EventLogMessageId, which points at
            // EventLogItems. When the parent row is deleted, the link is set to NULL.
            asqLiteDatabase.ExecuteNonQuery(createCommand);

            //Adding RegistryHives table(Create Table)
            createCommand = ("CREATE TABLE IF NOT EXISTS RegistryHives ( " + 
                        "[ID] INTEGER NOT NULL PRIMARY KEY, " + 
                        "[RowId] GUID NULL," + 
                        "[HiveName] TEXT NULL,[HiveKey] TEXT NULL,[AuditResultId] INTEGER NULL,FOREIGN KEY(AuditResultId) REFERENCES AuditResults(ID) ON DELETE SET NULL);");
            // RegistryHives, like most item tables in this step, has a RowId column declared GUID
            // and an AuditResultId link. Deleting an audit result sets that link to NULL rather
            // than removing the hive row.
            asqLiteDatabase.ExecuteNonQuery(createCommand);

            //Adding UserAccount table(Create Table)
            createCommand = ("CREATE TABLE IF NOT EXISTS UserAccounts ( " + 
                        "\r\n\t\t\t\t[ID] INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                        "\t\t\t\t[RowId] GUID NULL,\r\n" + 
                        "\t\t\t\t[Description] TEXT NULL, \r\n" + 
                        "\t\t\t\t[Disabled] BOOLEAN NULL, \r\n" + 
                        "\t\t\t\t[FullName] TEXT NULL, \r\n" + 
                        "\t\t\t\t[GroupNames] TEXT NULL, \r\n" + 
                        "\t\t\t\t[HomeDirectory] TEXT NULL, \r\n" + 
                        "\t\t\t\t[LastLogin] TIMESTAMP NULL, \r\n" + 
                        "\t\t\t\t[LockedOut] BOOLEAN NULL, \r\n" + 
                        "\t\t\t\t[PasswordRequired] BOOLEAN NULL, \r\n" + 
                        "\t\t\t\t[ScriptPath] TEXT  NULL, \r\n" + 
                        "\t\t\t\t[Sid] TEXT NULL, \r\n" + 
                        "\t\t\t\t[SidType] TEXT NULL, \r\n" + 
                        "\t\t\t\t[UserName] TEXT NULL, \r\n" + 
                        "\t\t\t\t[UserPasswordAge] TEXT NULL, \t\r\n" + 
                        "\t\t\t\t[AuditResultId] INTEGER NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(AuditResultId) REFERENCES AuditResults(ID) ON DELETE SET NULL );");
            // The \t before \r\n after UserPasswordAge is only whitespace. The column list is the
            // same whatever spacing the literal uses.
            asqLiteDatabase.ExecuteNonQuery(createCommand);

            //Adding SystemRestore table(Create Table)
            createCommand = ("CREATE TABLE IF NOT EXISTS SystemRestores( " + 
                        "[ID] INTEGER NOT NULL PRIMARY KEY," + 
                        "\r\n\t\t\t\t[RowId] GUID NULL,\r\n" + 
                        "\t\t\t\t[AclChangeSecurityID] TEXT NULL,\r\n" + 
                        "\t\t\t\t[AclChangeUsername] TEXT NULL,\r\n" + 
                        "\t\t\t\t[BackupFileName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[ChangeEvent] TEXT NULL,\r\n" + 
                        "\t\t\t\t[ChangeLogEntryFlags] TEXT NULL,\r\n" + 
                        "\t\t\t\t[ChangeLogEntrySequenceNumber] " + "INTEGER NULL,\r\n" + 
                        "\t\t\t\t[ChangeLogEntryType] TEXT NULL,\r\n" + 
                        "\t\t\t\t[ChangeLogFileName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Created] TIMESTAMP NULL,\r\n" + 
                        "\t\t\t\t[DebugInfoProcessId] UNSIGNED INT NULL,\r\n" + 
                        "\t\t\t\t[DebugInfoProcessName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[DebugInfoThreadId] UNSIGNED INT NULL,\r\n" + 
                        "\t\t\t\t[DebugInfoTimeStamp] TIMESTAMP " + "NULL,\t\t\t\r\n" + 
                        "\t\t\t\t[FileAttributes] TEXT NULL,\r\n" + 
                        "\t\t\t\t[NewFileName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[OriginalFileName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[OriginalShortFileName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[OriginalVolumePath] TEXT NULL,\r\n" + 
                        "\t\t\t\t[ProcessName] TEXT NULL,\t\t\t\t\r\n" + 
                        "\t\t\t\t[RestorePointDescription] TEXT NULL,\r\n" + 
                        "\t\t\t\t[RestorePointFullPath] TEXT NULL,\r\n" + 
                        "\t\t\t\t[RestorePointName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[RestorePointType] TEXT NULL,\t\t\t\r\n" + 
                        "\t\t\t\t[AuditResultId] INTEGER NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(AuditResultId) REFERENCES AuditResults(ID) ON DELETE SET NULL );");
            // The declared type UNSIGNED INT contains INT, so DebugInfoProcessId and
            // DebugInfoThreadId get integer affinity. SQLite does not enforce the unsigned part,
            // and any negative value is stored as given.
            asqLiteDatabase.ExecuteNonQuery(createCommand);

            //Adding SystemRestoreReghive table(Create Table)
            createCommand = ("CREATE TABLE IF NOT EXISTS SystemRestoresStrings( " + 
                        "\r\n\t\t\t\t[ID] INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                        "\t\t\t\t[StringValue] TEXT NOT NULL,\t\r\n" + 
                        "\t\t\t\t[SysRestoreRegHiveId] INTEGER " + "NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (SysRestoreRegHiveId) REFERENCES SystemRestores(ID) ON DELETE SET NULL );");
            // SystemRestoresStrings links each string to a SystemRestores row, which was created
            // just above, through SysRestoreRegHiveId.
            asqLiteDatabase.ExecuteNonQuery(createCommand);

            //Adding Persistence table
            createCommand = ("CREATE TABLE IF NOT EXISTS Persistence( " + 
                        "\r\n\t\t\t\t[ID] INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                        "\t\t\t\t[RowId] GUID NULL,\r\n" + 
                        "\t\t\t\t[PersistenceType] TEXT NULL,\r\n" + 
                        "\t\t\t\t[LinkFilePath] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Arguments] TEXT NULL,\r\n" + 
                        "\t\t\t\t[CertificateIssuer] TEXT NULL,\r\n" + 
                        "\t\t\t\t[CertificateSubject] TEXT NULL,\r\n" + 
                        "\t\t\t\t[DescriptiveName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[FileAccessed] TIMESTAMP NULL,\r\n" + 
                        "\t\t\t\t[FileChanged] TIMESTAMP NULL,\r\n" + 
                        "\t\t\t\t[FileCreated] TIMESTAMP NULL,\r\n" + 
                        "\t\t\t\t[FileModified] TIMESTAMP NULL,\r\n" + 
                        "\t\t\t\t[FileOwner] TEXT NULL,\r\n" + 
                        "\t\t\t\t[FilePath] TEXT NULL,\t\t\t\t\r\n" + 
                        "\t\t\t\t[Md5Sum] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Mode] TEXT NULL,\r\n" + 
                        "\t\t\t\t[PathCertificateIssuer] TEXT NULL,\r\n" + 
                        "\t\t\t\t[PathCertificateSubject] TEXT NULL,\r\n" + 
                        "\t\t\t\t[PathMd5sum] TEXT NULL,\r\n" + 
                        "\t\t\t\t[PathSha1sum] TEXT NULL,\r\n" + 
                        "\t\t\t\t[PathSha256sum] TEXT NULL,\r\n" + 
                        "\t\t\t\t[PathSignatureDescription] TEXT NULL,\r\n" + 
                        "\t\t\t\t[PathSignatureExists] BOOLEAN NULL,\r\n" + 
                        "\t\t\t\t[PathSignatureVerified] BOOLEAN NULL,\r\n" + 
                        "\t\t\t\t[RegContext] TEXT NULL,\r\n" + 
                        "\t\t\t\t[RegModified] TIMESTAMP NULL,\r\n" + 
                        "\t\t\t\t[RegOwner] TEXT NULL,\r\n" + 
                        "\t\t\t\t[RegPath] TEXT NULL,\r\n" + 
                        "\t\t\t\t[RegText] TEXT NULL,\r\n" + 
                        "\t\t\t\t[RegValue] TEXT NULL,\r\n" + 
                        "\t\t\t\t[ServiceDLL] TEXT NULL,\r\n" + 
                        "\t\t\t\t[ServiceDLLCertificateIssuer] TEXT NULL,\r\n" + 
                        "\t\t\t\t[ServiceDLLCertificateSubject] TEXT NULL,\r\n" + 
                        "\t\t\t\t[ServiceDLLMd5sum] TEXT NULL,\r\n" + 
                        "\t\t\t\t[ServiceDLLSha1sum] TEXT NULL,\r\n" + 
                        "\t\t\t\t[ServiceDLLSha256sum] TEXT NULL,\r\n" + 
                        "\t\t\t\t[ServiceDLLSignatureDescription] TEXT NULL,\r\n" + 
                        "\t\t\t\t[ServiceDLLSignatureExists] BOOLEAN NULL,\r\n" + 
                        "\t\t\t\t[ServiceDLLSignatureVerified] BOOLEAN NULL,\r\n" + 
                        "\t\t\t\t[ServiceName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[ServicePath] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Sha1Sum] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Sha256Sum] TEXT NULL,\r\n" + 
                        "\t\t\t\t[SignatureDescription] TEXT NULL,\r\n" + 
                        "\t\t\t\t[SignatureExists] BOOLEAN NULL,\r\n" + 
                        "\t\t\t\t[SignatureVerified] BOOLEAN NULL,\r\n" + 
                        "\t\t\t\t[StartedAs] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Status] TEXT NULL,\r\n" + 
                        "\t\t\t\t[AuditResultId] INTEGER NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(AuditResultId) REFERENCES " + "AuditResults(ID) ON DELETE SET NULL );");
            // Persistence is one wide row per item. Separate column groups for the item itself,
            // its path, its registry entry and its service DLL each carry their own hash and
            // signature fields. All columns are nullable, so a row may leave whole groups NULL.
            asqLiteDatabase.ExecuteNonQuery(createCommand);

            //Adding Prefetch table
            createCommand = ("CREATE TABLE IF NOT EXISTS Prefetch( " + 
                        "\r\n\t\t\t\t[ID] INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                        "\t\t\t\t[RowId] GUID NULL,\r\n" + 
                        "\t\t\t\t[ApplicationFileName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[ApplicationFullPath] TEXT NULL,\r\n" + 
                        "\t\t\t\t[FullPath] TEXT NULL,\r\n" + 
                        "\t\t\t\t[LastRun] TIMESTAMP NULL,\r\n" + 
                        "\t\t\t\t[Created] TIMESTAMP NULL,\r\n" + 
                        "\t\t\t\t[PrefetchHash] TEXT NULL,\r\n" + 
                        "\t\t\t\t[ReportedSizeInBytes]  INTEGER NULL,\r\n" + 
                        "\t\t\t\t[SizeInBytes]  INTEGER NULL,\r\n" + 
                        "\t\t\t\t[TimesExecuted]  INTEGER NULL,\t\t\r\n" + 
                        "\t\t\t\t[AuditResultId] INTEGER NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(AuditResultId) REFERENCES AuditResults(ID) ON DELETE SET NULL );");
            // TimesExecuted, SizeInBytes and ReportedSizeInBytes are INTEGER columns. The extra
            // space in the declarations has no effect on the type.
            asqLiteDatabase.ExecuteNonQuery(createCommand);

            //Adding PrefetchString Table
            createCommand = ("CREATE TABLE IF NOT EXISTS PrefetchStrings( " + 
                        "\r\n\t\t\t\t[ID] INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                        "\t\t\t\t[StringValue] TEXT NOT NULL,\t\r\n" + 
                        "\t\t\t\t[PrefetchAccessedFileId] INTEGER NULL," + 
                        "\r\n\t\t\t\tFOREIGN KEY (PrefetchAccessedFileId)" + 
                        " REFERENCES Prefetch(ID) ON DELETE SET NULL );");
            // PrefetchStrings points at Prefetch, which was created one statement earlier, through
            // PrefetchAccessedFileId.
            asqLiteDatabase.ExecuteNonQuery(createCommand);

            //Adding Form History table
            createCommand = ("CREATE TABLE IF NOT EXISTS FormHistory( " + 
                        "\r\n\t\t\t\t[ID] INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                        "\t\t\t\t[RowId] GUID NULL,\r\n" + 
                        "\t\t\t\t[BrowserName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[BrowserVersion] TEXT NULL,\r\n" + 
                        "\t\t\t\t[CreationDate] TIMESTAMP NULL,\t\t\t\t\r\n" + 
                        "\t\t\t\t[EncryptedPassword] TEXT NULL,\r\n" + 
                        "\t\t\t\t[EncryptionType] TEXT NULL,\r\n" + 
                        "\t\t\t\t[FirstUsedDate] TIMESTAMP NULL,\r\n" + 
                        "\t\t\t\t[FormFieldName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[FormFieldValue] TEXT NULL,\r\n" + 
                        "\t\t\t\t[FormSubmitURL] TEXT NULL,\r\n" + 
                        "\t\t\t\t[FormType] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Guid] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Hostname] TEXT NULL,\r\n" + 
                        "\t\t\t\t[HttpRealm] TEXT NULL,\r\n" + 
                        "\t\t\t\t[LastUsedDate] TIMESTAMP NULL,\r\n" + 
                        "\t\t\t\t[PasswordFieldName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Profile] TEXT NULL,\r\n" + 
                        "\t\t\t\t[TimesUsed] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[Username] TEXT NULL,\r\n" + 
                        "\t\t\t\t[UsernameFieldName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[UsernameFieldValue] TEXT NULL,\r\n" + 
                        "\t\t\t\t[AuditResultId] INTEGER NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(AuditResultId) REFERENCES " + 
                        "AuditResults(ID) ON DELETE SET NULL );");
            // FormHistory is one of the four browser tables that TimeRelations references,
            // together with UrlHistory, CookieHistory and FileDownloadHistory. All four are
            // created in this same method.
            asqLiteDatabase.ExecuteNonQuery(createCommand);

            //Adding Url History Table
            createCommand = ("CREATE TABLE IF NOT EXISTS UrlHistory( " + 
                        "\t\r\n\t\t\t\t[ID] INTEGER NOT NULL PRIMARY KEY," + 
                        "\r\n\t\t\t\t[RowId] GUID NULL,\r\n" + 
                        "\t\t\t\t[BrowserName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[BrowserVersion] TEXT NULL,\t\t\t\t\r\n" + 
                        "\t\t\t\t[FirstBookmarkDate] TIMESTAMP NULL," + 
                        "\r\n\t\t\t\t[FirstVisitDate] TIMESTAMP NULL,\r\n" + 
                        "\t\t\t\t[Hidden] BOOLEAN NULL, \r\n" + 
                        "\t\t\t\t[Hostname] TEXT NULL,\r\n" + 
                        "\t\t\t\t[IndexedContent] TEXT NULL,\r\n" + 
                        "\t\t\t\t[LastVisitDate] TIMESTAMP NULL,\r\n" + 
                        "\t\t\t\t[LastVisitDateLocal] TIMESTAMP NULL,\r\n" + 
                        "\t\t\t\t[PageTitle] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Profile] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Thumbnail] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Typed] BOOLEAN NULL," + 
                        " \r\n\t\t\t\t[URL] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Username] TEXT NULL,\r\n" + 
                        "\t\t\t\t[VisitCount] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[VisitFrom] TEXT NULL,\r\n" + 
                        "\t\t\t\t[VisitType] TEXT NULL,\t\r\n" + 
                        "\t\t\t\t[AuditResultId] INTEGER NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(AuditResultId) REFERENCES " + 
                        "AuditResults(ID) ON DELETE SET NULL );");
            // Hidden and Typed are declared BOOLEAN. SQLite has no separate boolean type, so the
            // values are stored under numeric affinity.
            asqLiteDatabase.ExecuteNonQuery(createCommand);

            //Adding Cookie History Table
            createCommand = ("CREATE TABLE IF NOT EXISTS CookieHistory( " + 
                        "\r\n\t\t\t\t[ID] INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                        "\t\t\t\t[RowId] GUID NULL,\r\n" + 
                        "\t\t\t\t[BrowserName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[BrowserVersion] TEXT NULL,\r\n" + 
                        "\t\t\t\t[CookieFlags] TEXT NULL,\r\n" + 
                        "\t\t\t\t[CookieName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[CookiePath] TEXT NULL,\r\n" + 
                        "\t\t\t\t[CookieValue] TEXT NULL,\r\n" + 
                        "\t\t\t\t[CreationDate] TIMESTAMP NULL,\t\t\t\r\n" + 
                        "\t\t\t\t[ExpirationDate] TIMESTAMP NULL,\r\n" + 
                        "\t\t\t\t[FileName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[FilePath] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Hostname] TEXT NULL,\r\n" + 
                        "\t\t\t\t[IsHttpOnly] BOOLEAN NULL, \r\n" + 
                        "\t\t\t\t[IsSecure] BOOLEAN NULL, \r\n" + 
                        "\t\t\t\t[LastAccessedDate] TIMESTAMP NULL,\r\n" + 
                        "\t\t\t\t[LastModifiedDate] TIMESTAMP NULL,\r\n" + 
                        "\t\t\t\t[Profile] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Username] TEXT NULL,\r\n" + 
                        "\t\t\t\t[AuditResultId] INTEGER NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(AuditResultId) REFERENCES " + 
                        "AuditResults(ID) ON DELETE SET NULL );");
            // CookieHistory follows the same pattern as the other browser tables: RowId, browser
            // name and version, item fields, and a nullable AuditResultId.
            asqLiteDatabase.ExecuteNonQuery(createCommand);

            //Adding File Download History Table
            createCommand = ("CREATE TABLE IF NOT EXISTS FileDownloadHistory( " + 
                        "\r\n\t\t\t\t[ID] INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                        "\t\t\t\t[RowId] GUID NULL,\r\n" + 
                        "\t\t\t\t[AutoResume] BOOLEAN NULL, " + 
                        "\r\n\t\t\t\t[BrowserName] TEXT NULL," + 
                        "\r\n\t\t\t\t[BrowserVersion] TEXT NULL,\r\n" + 
                        "\t\t\t\t[BytesDownloaded] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[CacheFlags] TEXT NULL,\r\n" + 
                        "\t\t\t\t[CacheHitCount] INTEGER NULL,\t\t\t\t\r\n" + 
                        "\t\t\t\t[DownloadType] TEXT NULL,\r\n" + 
                        "\t\t\t\t[EndDate] TIMESTAMP NULL,\t\r\n" + 
                        "\t\t\t\t[FileName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[FullHttpHeader] TEXT NULL,\r\n" + 
                        "\t\t\t\t[LastAccessedDate] TIMESTAMP NULL,\t\r\n" + 
                        "\t\t\t\t[LastCacheSynchDate] TIMESTAMP NULL," + 
                        "\t\r\n\t\t\t\t[LastCheckedDate] TIMESTAMP NULL,\t\r\n" + 
                        "\t\t\t\t[LastModifiedDate] TIMESTAMP NULL,\t\r\n" + 
                        "\t\t\t\t[MaxBytes] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[MimeType] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Profile] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Referrer] TEXT NULL,\r\n" + 
                        "\t\t\t\t[SourceURL] TEXT NULL,\r\n" + 
                        "\t\t\t\t[StartDate] TIMESTAMP NULL,\t\r\n" + 
                        "\t\t\t\t[State] TEXT NULL,\r\n" + 
                        "\t\t\t\t[TargetDirectory] TEXT NULL,\r\n" + 
                        "\t\t\t\t[TemporaryPath] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Username] TEXT NULL,\r\n" + 
                        "\t\t\t\t[AuditResultId] INTEGER NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(AuditResultId) REFERENCES" + 
                        " AuditResults(ID) ON DELETE SET NULL);");
            // FileDownloadHistory holds the most timestamp columns of the browser tables. Each is
            // TIMESTAMP NULL, so a row can leave any of them unset.
            asqLiteDatabase.ExecuteNonQuery(createCommand);

            //Adding ArpEntries table

            createCommand = ("CREATE TABLE IF NOT EXISTS ArpEntries( " + 
                        "\r\n\t\t\t\t[ID] INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                        "\t\t\t\t[RowId] GUID NULL,\r\n" + 
                        "\t\t\t\t[CacheType] TEXT NULL,\r\n" + 
                        "\t\t\t\t[ArpInterface] TEXT NULL,\r\n" + 
                        "\t\t\t\t[InterfaceType] TEXT NULL,\r\n" + 
                        "\t\t\t\t[IPv4Address] TEXT NULL,\r\n" + 
                        "\t\t\t\t[IPv6Address] TEXT NULL,\r\n" + 
                        "\t\t\t\t[IsRouter] BOOLEAN NULL,\r\n" + 
                        "\t\t\t\t[LastReachable] TEXT NULL,\r\n" + 
                        "\t\t\t\t[LastUnreachable] TEXT NULL,\r\n" + 
                        "\t\t\t\t[PhysicalAddress] TEXT NULL,\r\n" + 
                        "\t\t\t\t[State] TEXT NULL,\t\r\n" + 
                        "\t\t\t\t[AuditResultId] INTEGER NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(AuditResultId) REFERENCES " + 
                        "AuditResults(ID) ON DELETE SET NULL );");
            // ArpEntries keeps LastReachable and LastUnreachable as TEXT, not TIMESTAMP, so they
            // are stored in whatever form the writer provides.
            asqLiteDatabase.ExecuteNonQuery(createCommand);

            //Adding Dnsentry table
            createCommand = ("CREATE TABLE IF NOT EXISTS DnsEntries( " + 
                        "\r\n\t\t\t\t[ID] INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                        "\t\t\t\t[RowId] GUID NULL,\r\n" + 
                        "\t\t\t\t[DataLength] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[Flags] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Host] TEXT NULL,\r\n" + 
                        "\t\t\t\t[RecordName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[RecordType] TEXT NULL,\r\n" + 
                        "\t\t\t\t[TimeToLive] TEXT NULL,\r\n" + 
                        "\t\t\t\t[AuditResultId] INTEGER NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(AuditResultId) REFERENCES" + 
                        " AuditResults(ID) ON DELETE SET NULL );");
            // DnsEntries is the parent of RecordData, which follows. One DNS entry can own many
            // record-data rows through DnsEntryId.
            asqLiteDatabase.ExecuteNonQuery(createCommand);

            //Adding Record data table
            createCommand = ("CREATE TABLE IF NOT EXISTS RecordData( " + 
                        "\r\n\t\t\t\t[ID] INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                        "\t\t\t\t[RowId] GUID NULL,\r\n" + 
                        "\t\t\t\t[AddressType] TEXT NULL,\r\n" + 
                        "\t\t\t\t[AdministratorName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Algorithm] TEXT NULL,\r\n" + 
                        "\t\t\t\t[ATMAddress] BLOB NULL,\r\n" + 
                        "\t\t\t\t[Bitmask] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[Blob] BLOB NULL,\r\n" + 
                        "\t\t\t\t[CacheTimeout] TEXT NULL,\r\n" + 
                        "\t\t\t\t[CreationDate] TIMESTAMP NULL,\r\n" + 
                        "\t\t\t\t[DateSigned] TIMESTAMP NULL,\r\n" + 
                        "\t\t\t\t[DefaultTimeToLive] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Digest] BLOB NULL,\r\n" + 
                        "\t\t\t\t[DigestLength] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[DigestType] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Error] TEXT NULL,\r\n" + 
                        "\t\t\t\t[ExpirationDate] TIMESTAMP NULL,\r\n" + 
                        "\t\t\t\t[Expire] TEXT NULL,\r\n" + 
                        "\t\t\t\t[FudgeTime] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[Host] TEXT NULL,\r\n" + 
                        "\t\t\t\t[IPv4Address] TEXT NULL,\r\n" + 
                        "\t\t\t\t[IPv6Address] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Key] BLOB NULL,\r\n" + 
                        "\t\t\t\t[KeyFlags] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[KeyLength] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[KeyName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[KeyTag] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[LabelCount] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[LookupTimeout] TEXT NULL,\r\n" + 
                        "\t\t\t\t[MailboxErrorsName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[MailboxName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[MappingFlag] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Mode] TEXT NULL,\r\n" + 
                        "\t\t\t\t[MxHost] TEXT NULL,\r\n" + 
                        "\t\t\t\t[NextHost] TEXT NULL,\r\n" + 
                        "\t\t\t\t[RecordDataOrder] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[OriginalTimeToLive] TEXT NULL,\r\n" + 
                        "\t\t\t\t[OriginalXid] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[Port] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[Preference] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[PrimaryServerName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Priority] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[Protocol] TEXT NULL,\r\n" + 
                        "\t\t\t\t[PublicKey] BLOB NULL,\r\n" + 
                        "\t\t\t\t[Refresh] TEXT NULL,\r\n" + 
                        "\t\t\t\t[RegularExpression] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Replacement] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Retry] TEXT NULL,\r\n" + 
                        "\t\t\t\t[SerialNumber] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[Services] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Signature] BLOB NULL,\r\n" + 
                        "\t\t\t\t[SignatureLength] INTEGER NULL," + 
                        "\r\n\t\t\t\t[Signer] TEXT NULL,\r\n" + 
                        "\t\t\t\t[TargetHost] TEXT NULL,\r\n" + 
                        "\t\t\t\t[TypeCovered] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Weight] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[RecordDataDescription]  TEXT NULL,\r\n" + 
                        "\t\t\t\t[DnsEntryId] INTEGER NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(DnsEntryId) REFERENCES " + 
                        "DnsEntries(ID) ON DELETE SET NULL );");
            // The brackets let names that are also SQL keywords, such as Key, be used as plain
            // column names. The declared types BLOB, INTEGER and TEXT decide the storage affinity
            // of each column. Each row belongs to at most one DnsEntries row.
            asqLiteDatabase.ExecuteNonQuery(createCommand);
            
            //Adding RecordDataStrings table
            createCommand = ("CREATE TABLE IF NOT EXISTS RecordDataStrings( " + 
                        "\r\n\t\t\t\t[ID] INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                        "\t\t\t\t[StringValue] TEXT NOT NULL,\r\n" + 
                        "\t\t\t\t[RecordDataAnomaliesId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[RecordDataStringId] INTEGER " + "NULL,\r\n" + 
                        "\t\t\t\t[RecordDataTypeId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[RecordDataWinServerIpv4Id] " + "INTEGER NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (RecordDataAnomaliesId)" + 
                        " REFERENCES RecordData(ID) " + "ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (RecordDataStringId) " + 
                        "REFERENCES RecordData(ID) " + 
                        "ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (RecordDataTypeId) " + 
                        "REFERENCES RecordData(ID) " + 
                        "ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (RecordDataWinServerIpv4Id) " + 
                        "REFERENCES RecordData(ID) " + 
                        "ON DELETE SET NULL );");
            // All four ...Id columns point at RecordData. The column that is set tells which list
            // a string belongs to; for example, RecordDataTypeId 5 makes the string part of the
            // type list of RecordData row 5.
            asqLiteDatabase.ExecuteNonQuery(createCommand);

            //Adding RouteEntries Table
            createCommand = ("CREATE TABLE IF NOT EXISTS RouteEntries( " + 
                        "\r\n\t\t\t\t[ID] INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                        "\t\t\t\t[RowId] GUID NULL,\r\n" + 
                        "\t\t\t\t[Destination] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Gateway] TEXT NULL,\r\n" + 
                        "\t\t\t\t[RouteInterface] TEXT NULL,\r\n" + 
                        "\t\t\t\t[IsAutoconfigureAddress] " + "BOOLEAN NULL,\r\n" + 
                        "\t\t\t\t[IsImmortal] BOOLEAN NULL,\r\n" + 
                        "\t\t\t\t[IsIPv6] BOOLEAN NULL,\r\n" + 
                        "\t\t\t\t[IsLoopback] BOOLEAN NULL,\r\n" + 
                        "\t\t\t\t[IsPublish] BOOLEAN NULL,\r\n" + 
                        "\t\t\t\t[Metric] UNSIGNED INT NULL,\r\n" + 
                        "\t\t\t\t[Netmask] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Origin] TEXT NULL,\r\n" + 
                        "\t\t\t\t[PreferredLifetime] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Protocol] TEXT NULL,\r\n" + 
                        "\t\t\t\t[RouteAge] TEXT NULL,\r\n" + 
                        "\t\t\t\t[RouteType] TEXT NULL,\r\n" + 
                        "\t\t\t\t[ValidLifetime] TEXT NULL,\r\n" + 
                        "\t\t\t\t[AuditResultId] INTEGER NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(AuditResultId) REFERENCES " + 
                        "AuditResults(ID) ON DELETE SET NULL );");
            // Metric is declared UNSIGNED INT and gets integer affinity like the other
            // INT-containing types. The Is... flags are BOOLEAN and default to NULL.
            asqLiteDatabase.ExecuteNonQuery(createCommand);
            
            asqLiteDatabase.SetDatabaseVersion(new System.Version("1.1.5.0"));
        }
        
        
        /// <summary>
        /// This method upgrades an IOC Finder 1.7.4.0 version of an IOC Finder database to an IOC Finder 1.7.5.0 version
        /// </summary>
        /// <param name="database">
        /// The database to upgrade
        /// </param>
        public void Upgrade1150to1160(IDatabaseInterface database) {
            SQLiteDatabase asqLiteDatabase = database as SQLiteDatabase;
            if ((asqLiteDatabase == null)
                        || (asqLiteDatabase.IsOpen == false)) {
                throw new System.ApplicationException("No database to Open");
            }
            
            // PersistenceRelations links one Persistence row to a registry item, a file or a
            // service. There is one nullable column for each, and each is cleared on its own when
            // the matching parent is deleted.
            string createCommand = ("CREATE TABLE IF NOT EXISTS PersistenceRelations (" + 
                        " [ID] INTEGER NOT NULL PRIMARY KEY, " + 
                        "[RegistryId] INTEGER NULL, " + 
                        "[FileId] INTEGER NULL, " + 
                        "[ServiceId] INTEGER NULL, " + 
                        "[PersistenceId] INTEGER NULL, " + 
                        "FOREIGN KEY (RegistryId) REFERENCES RegistryItems(ID) ON DELETE SET NULL, " + 
                        "FOREIGN KEY (FileId) REFERENCES FileItems(ID) ON DELETE SET NULL," + 
                        "FOREIGN KEY (PersistenceId) REFERENCES Persistence(ID) ON DELETE SET NULL," + 
                        "FOREIGN KEY (ServiceId) REFERENCES ServiceItems(ID) ON DELETE SET NULL\t " + 
                        ");");
            // PersistenceRelations references the Persistence table created in the previous step.
            // The statement order within this method does not matter for that link.
            asqLiteDatabase.ExecuteNonQuery(createCommand);
            
            //Adding 2 columns to systeminfo table
            DataSet systeminfo = asqLiteDatabase.ExecuteQuery("SELECT * FROM Systems", null);
            // Systems was created in Upgrade1100to1110, so on a database that went through the
            // chain this probe finds it. The two columns below are checked separately.
            if ((systeminfo != null) 
                        && ((systeminfo.Tables != null) 
                        && (systeminfo.Tables.Count > 0))) {
                if (!systeminfo.Tables[0].Columns.Contains("LitmusScriptID")) {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " + 
                                "Systems " + 
                                "ADD COLUMN [LitmusScriptID] TEXT NULL"));
                }
                if (!systeminfo.Tables[0].Columns.Contains("ContainmentState")) {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " + 
                                "Systems " + 
                                "ADD COLUMN [ContainmentState] TEXT NULL"));
                }
            }
            
            // AnalysisSessionInfo gets CollectionType only when the table is returned and does not
            // already have that column.
            DataSet analysissessioninfo = asqLiteDatabase.ExecuteQuery("SELECT * FROM AnalysisSessionInfo", null);
            if ((analysissessioninfo != null) 
                        && ((analysissessioninfo.Tables != null) 
                        && ((analysissessioninfo.Tables.Count > 0) 
                        && !analysissessioninfo.Tables[0].Columns.Contains("CollectionType")))) {
                asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " + 
                            "AnalysisSessionInfo ADD COLUMN [CollectionType] TEXT NULL"));
            }
            
            // AgentEventId is added as a plain column with no REFERENCES clause, so SQLite does
            // not check it against AgentEvents. That table is created just below, after this
            // ALTER.
            DataSet timeRelations = asqLiteDatabase.ExecuteQuery("SELECT * FROM TimeRelations", null);
            if ((timeRelations != null) 
                        && ((timeRelations.Tables != null) 
                        && ((timeRelations.Tables.Count > 0) 
                        && !timeRelations.Tables[0].Columns.Contains("AgentEventId")))) {
                asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " + 
                            "TimeRelations ADD COLUMN [AgentEventId] INTEGER NULL"));
            }
            
            // AgentEvents is the parent table that every ...AgentEvents table created below, and
            // AgentEventFields, point at through AgentEventId. Each such child row is set to NULL
            // rather than deleted when its event goes.
            createCommand = ("CREATE TABLE IF NOT EXISTS [AgentEvents]" + 
                        "\r\n\t\t\t(\r\n" + 
                        "\t\t\t\t[ID] INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                        "\t\t\t\t[EventTimestamp] TIMESTAMP NULL,\t\r\n" + 
                        "\t\t\t\t[EventType] TEXT NULL\r\n" + "\t\t\t);");
            // AgentEvents has to be created before the child tables only in terms of statement
            // order. IF NOT EXISTS keeps a repeated run from touching existing event rows.
            asqLiteDatabase.ExecuteNonQuery(createCommand);
            
            // AgentEventFields stores name and value pairs. One AgentEvents row can own any number
            // of EventFieldName and EventFieldValue rows.
            createCommand = ("CREATE TABLE IF NOT EXISTS" + 
                        " [AgentEventFields]\r\n\t\t\t(\r\n" + 
                        "\t\t\t\t[ID] INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                        "\t\t\t\t[EventFieldName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[EventFieldValue] TEXT NULL,\r\n" + 
                        "\t\t\t\t[AgentEventId] INTEGER NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(AgentEventId)" + 
                        " REFERENCES AgentEvents(ID)" + 
                        " ON DELETE SET NULL\r\n" + "\t\t\t);");
            asqLiteDatabase.ExecuteNonQuery(createCommand);
            
            // RegKeyAgentEvents is altered again in Upgrade1160to1170, which adds Key and Data.
            // The 2.x steps alter a differently named RegistryKeyAgentEvents table instead.
            createCommand = ("CREATE TABLE IF NOT EXISTS" + 
                        " [RegKeyAgentEvents]" + 
                        "\r\n\t\t\t(\r\n" + 
                        "\t\t\t\t[ID] INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                        "\t\t\t\t[Hive] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Path] TEXT NULL,\r\n" + 
                        "\t\t\t\t[NotificationType] TEXT NULL,\r\n" + 
                        "\t\t\t\t[ValueName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[ValueType] TEXT NULL,\r\n" + 
                        "\t\t\t\t[TextValue] TEXT NULL,\r\n" + 
                        "\t\t\t\t[AgentEventId] INTEGER NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(AgentEventId)" + 
                        " REFERENCES AgentEvents(ID) " + 
                        "ON DELETE SET NULL\r\n" + "\t\t\t);");
            asqLiteDatabase.ExecuteNonQuery(createCommand);

            createCommand = ("CREATE TABLE IF NOT EXISTS" + 
                        " [AddressNotificationAgentEvents]" + 
                        "\r\n\t\t\t(\r\n" + 
                        "\t\t\t\t[ID] INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                        "\t\t\t\t[Address] TEXT NULL,\r\n" + 
                        "\t\t\t\t[AgentEventId] INTEGER NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(AgentEventId)" + 
                        " REFERENCES AgentEvents(ID) " + 
                        "ON DELETE SET NULL\r\n" + "\t\t\t);");
            asqLiteDatabase.ExecuteNonQuery(createCommand);
            
            // Data and TextData are both TEXT. IsClosed is a BOOLEAN flag, and the seven columns
            // added in the next step extend this table further.
            createCommand = ("CREATE TABLE IF NOT EXISTS" + 
                        " [FileWriteAgentEvents]" + 
                        "\r\n\t\t\t(\r\n" + 
                        "\t\t\t\t[ID] INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                        "\t\t\t\t[FullPath] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Size] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[Md5Sum] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Pid] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[NumWrites] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[BytesWritten] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[DataOffset] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[Data] TEXT NULL,\r\n" + 
                        "\t\t\t\t[TextData] TEXT NULL,\r\n" + 
                        "\t\t\t\t[IsClosed] BOOLEAN NULL,\r\n" + 
                        "\t\t\t\t[AgentEventId] INTEGER NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(AgentEventId)" + 
                        " REFERENCES AgentEvents(ID)" + 
                        " ON DELETE SET NULL" + 
                        "\r\n\t\t\t);");
            asqLiteDatabase.ExecuteNonQuery(createCommand);


            // Pid and both port columns are UNSIGNED INT, so they get integer affinity. Protocol
            // is free TEXT.
            createCommand = ("CREATE TABLE IF NOT EXISTS" + 
                        " [NetworkAgentEvents]" + 
                        "\r\n\t\t\t(\r\n" + 
                        "\t\t\t\t[ID] INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                        "\t\t\t\t[Pid] UNSIGNED INT NULL,\r\n" + 
                        "\t\t\t\t[LocalAddress] TEXT NULL,\r\n" + 
                        "\t\t\t\t[LocalPort] UNSIGNED INT NULL,\r\n" + 
                        "\t\t\t\t[RemoteAddress] TEXT NULL,\r\n" + 
                        "\t\t\t\t[RemotePort] UNSIGNED INT NULL,\r\n" + 
                        "\t\t\t\t[Protocol] TEXT NULL,\r\n" + 
                        "\t\t\t\t[AgentEventId] INTEGER NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(AgentEventId)" + 
                        " REFERENCES AgentEvents(ID)" + 
                        " ON DELETE SET NULL\r\n" + 
                        "\t\t\t);");
            asqLiteDatabase.ExecuteNonQuery(createCommand);

            // ImageLoadAgentEvents gets four more columns in the next step and a ParentPID column
            // in Upgrade2030to2040.
            createCommand = ("CREATE TABLE IF NOT EXISTS" + 
                        " [ImageLoadAgentEvents]" + 
                        "\r\n\t\t\t(\r\n" + 
                        "\t\t\t\t[ID] INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                        "\t\t\t\t[Pid] UNSIGNED INT NULL,\r\n" + 
                        "\t\t\t\t[FullPath] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Username] TEXT NULL,\r\n" + 
                        "\t\t\t\t[ImageType] TEXT NULL,\r\n" + 
                        "\t\t\t\t[AgentEventId] INTEGER NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(AgentEventId) REFERENCES" + 
                        " AgentEvents(ID) ON DELETE SET NULL\r\n" + 
                        "\t\t\t);");
            asqLiteDatabase.ExecuteNonQuery(createCommand);
            
            // DnsLookupAgentEvents starts with only Hostname and Pid. ProcessName is added in the
            // next step.
            createCommand = ("CREATE TABLE IF NOT EXISTS" + 
                        " [DnsLookupAgentEvents]" + 
                        "\r\n\t\t\t(\r\n" + 
                        "\t\t\t\t[ID] INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                        "\t\t\t\t[Hostname] TEXT NULL,\r\n" + 
                        "\t\t\t\t[Pid] UNSIGNED INT NULL,\r\n" + 
                        "\t\t\t\t[AgentEventId] INTEGER NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(AgentEventId) REFERENCES" + 
                        " AgentEvents(ID) ON DELETE SET NULL\r\n" + 
                        "\t\t\t);");
            asqLiteDatabase.ExecuteNonQuery(createCommand);

            // Once this is stored, Upgrade1160to1170 runs next. That step alters several of the
            // tables created above, so it depends on this one having completed.
            asqLiteDatabase.SetDatabaseVersion(new System.Version("1.1.6.0"));
        }
        public void Upgrade1160to1170(IDatabaseInterface database)
        {
            SQLiteDatabase asqLiteDatabase = database as SQLiteDatabase;
            // The guard runs before any probe. No column is added unless the database is an open
            // SQLiteDatabase.
            if ((asqLiteDatabase == null)
                        || (asqLiteDatabase.IsOpen == false))
            {
                throw new System.ApplicationException("No database to Open");
            }

            // Adding 2 columns to the Systems table
            DataSet systeminfo = asqLiteDatabase.ExecuteQuery("SELECT * FROM Systems", null);
            // ClockSkew and StateAgentStatus are checked one by one, so a Systems table that has
            // one of them still gets the other.
            if ((systeminfo != null)
                        && ((systeminfo.Tables != null)
                        && (systeminfo.Tables.Count > 0)))
            {
                if (!systeminfo.Tables[0].Columns.Contains("ClockSkew"))
                {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " +
                                "Systems " +
                                "ADD COLUMN [ClockSkew] TEXT NULL"));
                }
                if (!systeminfo.Tables[0].Columns.Contains("StateAgentStatus"))
                {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " +
                                "Systems " +
                                "ADD COLUMN [StateAgentStatus] TEXT NULL"));
                }
            }


            //Adding 1 column to TaskActions table
            DataSet taskactions = asqLiteDatabase.ExecuteQuery("SELECT * FROM TaskActions", null);
            // The extra parentheses group the Tables, Count and column checks, but every condition
            // is joined by &&, so the result is the same as the flat form used elsewhere.
            if ((taskactions != null)
                        && ((taskactions.Tables != null)
                        && (taskactions.Tables.Count > 0)
                        && !taskactions.Tables[0].Columns.Contains("IsMD5InWhitelist")))
            {
                asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " +
                            "TaskActions " +
                            "ADD COLUMN [IsMD5InWhitelist] BOOLEAN NULL"));
            }
                     

            //Adding 2 columns to ServiceItemsTable table
            DataSet serviceitems = asqLiteDatabase.ExecuteQuery("SELECT * FROM ServiceItems", null);
            // ServiceItems gets two whitelist flags, one for the service path and one for the
            // service DLL, each added only if missing.
            if ((serviceitems != null)
                        && ((serviceitems.Tables != null)
                        && (serviceitems.Tables.Count > 0)))
            {
                if (!serviceitems.Tables[0].Columns.Contains("IsPathMD5InWhitelist"))
                {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " +
                                "ServiceItems " +
                                "ADD COLUMN [IsPathMD5InWhitelist] BOOLEAN NULL"));
                }
                if (!serviceitems.Tables[0].Columns.Contains("IsServiceDllMD5InWhitelist"))
                {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " +
                                "ServiceItems " +
                                "ADD COLUMN [IsServiceDllMD5InWhitelist] BOOLEAN NULL"));
                }
            }
            //Adding 3 columns to Persistence Table table
            DataSet persistenceitems = asqLiteDatabase.ExecuteQuery("SELECT * FROM Persistence", null);
            // Persistence gets three flags that match its three hashed groups: the item itself,
            // its path and its service DLL.
            if ((persistenceitems != null)
                        && ((persistenceitems.Tables != null)
                        && (persistenceitems.Tables.Count > 0)))
            {
                if (!persistenceitems.Tables[0].Columns.Contains("IsMD5InWhitelist"))
                {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " +
                                "Persistence " +
                                "ADD COLUMN [IsMD5InWhitelist] BOOLEAN NULL"));
                }
                if (!persistenceitems.Tables[0].Columns.Contains("IsPathMD5InWhitelist"))
                {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " +
                                "Persistence " +
                                "ADD COLUMN [IsPathMD5InWhitelist] BOOLEAN NULL"));
                }
                if (!persistenceitems.Tables[0].Columns.Contains("IsServiceDllMD5InWhitelist"))
                {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " +
                                "Persistence " +
                                "ADD COLUMN [IsServiceDllMD5InWhitelist] BOOLEAN NULL"));
                }
            }

            //Adding columns based on the FileWriteAgentEvents table
            DataSet fileWriteEvents = asqLiteDatabase.ExecuteQuery("SELECT * FROM FileWriteAgentEvents", null);
            // FileWriteAgentEvents gets up to seven columns here. Upgrade1170to1180 checks five of
            // the same names again, and for those the checks find nothing to add.
            if ((fileWriteEvents != null)
                        && ((fileWriteEvents.Tables != null)
                        && (fileWriteEvents.Tables.Count > 0)))
            {
                if (!fileWriteEvents.Tables[0].Columns.Contains("IsMD5InWhitelist"))
                {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " +
                                "FileWriteAgentEvents " +
                                "ADD COLUMN [IsMD5InWhitelist] BOOLEAN NULL"));
                }
                if (!fileWriteEvents.Tables[0].Columns.Contains("ProcessName"))
                {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " +
                                "FileWriteAgentEvents " +
                                "ADD COLUMN [ProcessName] TEXT NULL"));
                }
                if (!fileWriteEvents.Tables[0].Columns.Contains("FilePath"))
                {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " +
                                "FileWriteAgentEvents " +
                                "ADD COLUMN [FilePath] TEXT NULL"));
                }
                if (!fileWriteEvents.Tables[0].Columns.Contains("FileName"))
                {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " +
                                "FileWriteAgentEvents " +
                                "ADD COLUMN [FileName] TEXT NULL"));
                }
                if (!fileWriteEvents.Tables[0].Columns.Contains("FileExt"))
                {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " +
                                "FileWriteAgentEvents " +
                                "ADD COLUMN [FileExt] TEXT NULL"));
                }
                if (!fileWriteEvents.Tables[0].Columns.Contains("Drive"))
                {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " +
                                "FileWriteAgentEvents " +
                                "ADD COLUMN [Drive] TEXT NULL"));
                }
                if (!fileWriteEvents.Tables[0].Columns.Contains("Device"))
                {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " +
                                "FileWriteAgentEvents " +
                                "ADD COLUMN [Device] TEXT NULL"));
                }
            }

            //Adding 4 columns to ImageLoadAgentEvents table
            DataSet imageload = asqLiteDatabase.ExecuteQuery("SELECT * FROM ImageLoadAgentEvents", null);
            // ImageLoadAgentEvents gets the same path-split columns as FileWriteAgentEvents,
            // without Drive and Device.
            if ((imageload != null)
                        && ((imageload.Tables != null)
                        && (imageload.Tables.Count > 0)))
            {
                if (!imageload.Tables[0].Columns.Contains("ProcessName"))
                {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " +
                                "ImageLoadAgentEvents " +
                                "ADD COLUMN [ProcessName] TEXT NULL"));
                }
                if (!imageload.Tables[0].Columns.Contains("FilePath"))
                {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " +
                                "ImageLoadAgentEvents " +
                                "ADD COLUMN [FilePath] TEXT NULL"));
                }
                if (!imageload.Tables[0].Columns.Contains("FileName"))
                {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " +
                                "ImageLoadAgentEvents " +
                                "ADD COLUMN [FileName] TEXT NULL"));
                }
                if (!imageload.Tables[0].Columns.Contains("FileExt"))
                {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " +
                                "ImageLoadAgentEvents " +
                                "ADD COLUMN [FileExt] TEXT NULL"));
                }
            }


            //Adding 2 Columns to RegKeyAgentEvents Table
            DataSet regKeyAgentEvents = asqLiteDatabase.ExecuteQuery("SELECT * FROM RegKeyAgentEvents", null);
            if ((regKeyAgentEvents != null)
                        && ((regKeyAgentEvents.Tables != null)
                        && (regKeyAgentEvents.Tables.Count > 0)))
            {
                // Key is bracketed in the ALTER statement so that it can serve as a plain column
                // name. Queries that read it have to quote it the same way.
                if (!regKeyAgentEvents.Tables[0].Columns.Contains("Key"))
                {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " +
                                "RegKeyAgentEvents " +
                                "ADD COLUMN [Key] TEXT NULL"));
                }
                if (!regKeyAgentEvents.Tables[0].Columns.Contains("Data"))
                {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " +
                                "RegKeyAgentEvents " +
                                "ADD COLUMN [Data] TEXT NULL"));
                }
            }

            DataSet volumeItems = asqLiteDatabase.ExecuteQuery("SELECT * FROM VolumeItems", null);
            // PrefetchId is added as TEXT, with no foreign key. Its values are not checked against
            // Prefetch.
            if ((volumeItems != null) && 
                (volumeItems.Tables != null) && 
                (volumeItems.Tables.Count > 0) &&
                !volumeItems.Tables[0].Columns.Contains("PrefetchId"))
            {
                asqLiteDatabase.ExecuteNonQuery("ALTER TABLE VolumeItems ADD COLUMN [PrefetchId] TEXT NULL");
            }

            //Adding 1 Column to "NetworkAgentEvents" table
            DataSet networkAgentEvents = asqLiteDatabase.ExecuteQuery("SELECT * FROM NetworkAgentEvents", null);
            // NetworkAgentEvents and DnsLookupAgentEvents each get ProcessName under one combined
            // condition, so an existing column or a missing table means no ALTER for that table.
            if ((networkAgentEvents != null) && 
                (networkAgentEvents.Tables != null) && 
                (networkAgentEvents.Tables.Count > 0) &&
                !networkAgentEvents.Tables[0].Columns.Contains("ProcessName"))
            {
                asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " +
                            "NetworkAgentEvents " +
                            "ADD COLUMN [ProcessName] TEXT NULL"));
            }

            DataSet dnsLookupAgentEvents = asqLiteDatabase.ExecuteQuery("SELECT * FROM DnsLookupAgentEvents", null);
            if ((dnsLookupAgentEvents != null) && 
                (dnsLookupAgentEvents.Tables != null) && 
                (dnsLookupAgentEvents.Tables.Count > 0) && 
                !dnsLookupAgentEvents.Tables[0].Columns.Contains("ProcessName"))
            {
                asqLiteDatabase.ExecuteNonQuery("ALTER TABLE DnsLookupAgentEvents ADD COLUMN [ProcessName] TEXT NULL");
            }
                
            // FileStreams gets the same IsMD5InWhitelist flag as the other hashed item tables.
            DataSet filestreams = asqLiteDatabase.ExecuteQuery("SELECT * FROM FileStreams", null);
            if ((filestreams != null) && 
                (filestreams.Tables != null) && 
                (filestreams.Tables.Count > 0) && 
                !filestreams.Tables[0].Columns.Contains("IsMD5InWhitelist"))
            {
                asqLiteDatabase.ExecuteNonQuery("ALTER TABLE FileStreams ADD COLUMN [IsMD5InWhitelist] BOOLEAN NULL");
            }
            // UniqueProcessId references UniqueProcesses(rowid), SQLite's implicit row key, rather
            // than a declared ID column. Each PIDPivots row links one PID value to process, event,
            // port, service, restore and agent-event rows through nullable columns.
            string createCommand = ("CREATE TABLE IF NOT EXISTS [PIDPivots]" + 
                        "\r\n\t\t\t([ID] INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                        "\t\t\t[PID] INTEGER NULL,\t\r\n" + 
                        "\t\t\t[ProcessId] INTEGER NULL,\r\n" + 
                        "\t\t\t[ProcessParentId] INTEGER NULL,\r\n" + 
                        "\t\t\t[EventsId] INTEGER NULL,\r\n" + 
                        "\t\t\t[PortsId] INTEGER NULL,\r\n" + 
                        "\t\t\t[ServiceId] INTEGER NULL,\r\n" + 
                        "\t\t\t[RestoreId] INTEGER NULL,\r\n" + 
                        "\t\t\t[DnsLookupAgentEventId] INTEGER NULL,\r\n" + 
                        "\t\t\t[FileWriteAgentEventId] INTEGER NULL,\r\n" + 
                        "\t\t\t[NetworkAgentEventId] INTEGER NULL,\r\n" + 
                        "\t\t\t[ImageLoadAgentEventId] INTEGER" + 
                        " NULL,\r\n\t\t\t" + "[UniqueProcessId] INTEGER" + " NULL,\t\t\r\n" + 
                        "\t\t\tFOREIGN KEY (ProcessId) REFERENCES " + 
                        "Processes(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\tFOREIGN KEY (ProcessParentId)" + 
                        " REFERENCES Processes(ID) ON DELETE SET NULL,\t\r\n" + 
                        "\t\t\tFOREIGN KEY (EventsId)" + 
                        " REFERENCES EventLogItems(ID)" + 
                        " ON DELETE SET NULL,\r\n" + 
                        "\t\t\tFOREIGN KEY (PortsId)" + 
                        " REFERENCES Ports(ID)" + 
                        " ON DELETE SET NULL,\r\n" + 
                        "\t\t\tFOREIGN KEY(ServiceId)" + 
                        " REFERENCES ServiceItems(ID)" + 
                        " ON DELETE SET NULL,\r\n" + 
                        "\t\t\tFOREIGN KEY (RestoreId)" + 
                        " REFERENCES SystemRestores(ID)" + 
                        " ON DELETE SET NULL,\r\n" + 
                        "\t\t\tFOREIGN KEY(DnsLookupAgentEventId)" + 
                        " REFERENCES DnsLookupAgentEvents(ID)" + 
                        " ON DELETE SET NULL,\r\n" + 
                        "\t\t\tFOREIGN KEY(FileWriteAgentEventId)" + 
                        " REFERENCES FileWriteAgentEvents(ID)" + 
                        " ON DELETE SET NULL,\t\r\n" + 
                        "\t\t\tFOREIGN KEY(NetworkAgentEventId)" + 
                        " REFERENCES NetworkAgentEvents(ID)" + 
                        " ON DELETE SET NULL,\t\r\n" + 
                        "\t\t\tFOREIGN KEY(ImageLoadAgentEventId)" + 
                        " REFERENCES ImageLoadAgentEvents(ID)" + 
                        " ON DELETE SET NULL,\t\r\n" + 
                        "\t\t\tFOREIGN KEY (UniqueProcessId) " + 
                        "REFERENCES UniqueProcesses(rowid) " + 
                        "ON DELETE SET NULL\r\n" + 
                        "\t\t\t);");
            // PIDPivots is created after every table it references, except Processes,
            // EventLogItems, Ports, ServiceItems and UniqueProcesses, which this class does not
            // create.
            asqLiteDatabase.ExecuteNonQuery(createCommand);

            // SQL keywords are case-insensitive, so Null here means the same as NULL. FileId is
            // declared TEXT yet references FileItems(ID); SQLite accepts the declaration and
            // compares values under the column's affinity.
            createCommand = ("CREATE TABLE IF NOT EXISTS [PathPivots]" + 
                        "\r\n\t\t\t(\t[ID] INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                        "\t\t\t\t[PossibleParentId] INTEGER Null," + 
                        "\r\n\t\t\t\t[RegistryId] INTEGER Null,\r\n" + 
                        "\t\t\t\t[RegistryStringsId] INTEGER Null,\t\t\t\r\n" + 
                        "\t\t\t\t[AbsolutePath] TEXT NULL,\t\t\t\r\n" + 
                        "\t\t\t\t[PossibleDirectoryPath] TEXT NULL,\t\t\t\r\n" + 
                        "\t\t\t\t[PossibleFileName] TEXT NULL,\r\n" + 
                        "\t\t\t\t[DriveIndependentPath] TEXT NULL,\r\n" + 
                        "\t\t\t\t[FileId] TEXT NULL,\r\n" + 
                        "\t\t\t\t[ProcessId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[UniqueProcessId] INTEGER NULL,\t\t\r\n" + 
                        "\t\t\t\tFOREIGN KEY (ProcessId) REFERENCES " + 
                        "Processes(ID)" + 
                        " ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (RegistryId)" + 
                        " REFERENCES RegistryItems(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (RegistryStringsId)" + 
                        " REFERENCES RegistryItemStrings(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (FileId)" + 
                        " REFERENCES FileItems(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (UniqueProcessId)" + 
                        " REFERENCES UniqueProcesses(rowid)" + 
                        " ON DELETE SET NULL\r\n" + 
                        "\t\t\t);");
            // PathPivots splits one path into AbsolutePath, PossibleDirectoryPath,
            // PossibleFileName and DriveIndependentPath. It links the path to registry, file and
            // process rows that mention it.
            asqLiteDatabase.ExecuteNonQuery(createCommand);
            
            //Adding TagRelations Table
            createCommand = ("CREATE TABLE [TagRelations]" + 
                        "\r\n\t\t\t(\r\n" + 
                        "\t\t\t\t[ID] INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                        "\t\t\t\t[Tag] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[Comment] TEXT NULL,\r\n" + 
                        "\t\t\t\t[AuditType] TEXT NULL,\r\n" + 
                        "\t\t\t\t[FileItemId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[ProcessId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[SystemId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[RegistryId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[EventsId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[PortsId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[TaskId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[PEInfoId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[DnsId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[PrefetchId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[RestoreId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[UserId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[VolumeId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[UrlHistoryId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[CookieHistoryId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[FormHistoryId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[FileDownloadId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[AgentEventId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[PersistenceId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[ArpEntryId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[RouteEntryId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[RegistryHiveId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[ServiceItemId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[HookId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[ModuleItemId] INTEGER NULL,\r\n" + 
                        "\t\t\t\t[DiskId] INTEGER NULL,\t\r\n" + 
                        "\t\t\t\t[DeviceId] INTEGER NULL,\t\r\n" + 
                        "\t\t\t\t[TimelineId] INTEGER NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (FileItemId) REFERENCES " + 
                        "FileItems(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (ProcessId) " + 
                        "REFERENCES Processes(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (SystemId) " + 
                        "REFERENCES Systems(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (RegistryId) " + 
                        "REFERENCES RegistryItems(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (EventsId) " + 
                        "REFERENCES EventLogItems(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (PortsId) " + 
                        "REFERENCES Ports(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (TaskId) " + 
                        "REFERENCES TaskItems(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (PEInfoId) " + 
                        "REFERENCES PEInfos(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (DnsId) " + 
                        "REFERENCES DnsEntries(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (PrefetchId) " + 
                        "REFERENCES Prefetch(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (RestoreId) " + 
                        "REFERENCES SystemRestores(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (UserId) REFERENCES UserAccounts(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (VolumeId) REFERENCES VolumeItems(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (UrlHistoryId) " + 
                        "REFERENCES UrlHistory(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (CookieHistoryId)" + 
                        " REFERENCES CookieHistory(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (FormHistoryId) " + 
                        "REFERENCES FormHistory(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (FileDownloadId) " + 
                        "REFERENCES FileDownloadHistory(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (AgentEventId) " + 
                        "REFERENCES AgentEventId(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(PersistenceId) " + 
                        "REFERENCES Persistence(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(ArpEntryId) " + 
                        "REFERENCES ArpEntries(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(RouteEntryId) " + 
                        "REFERENCES RouteEntries(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(RegistryHiveId) " + 
                        "REFERENCES RegistryHives(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(ServiceItemId) " + 
                        "REFERENCES ServiceItems(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(HookId) REFERENCES Hooks(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(ModuleItemId) REFERENCES ModuleItems(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(DiskId) REFERENCES DiskItems(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY(DeviceId) REFERENCES DeviceTree(ID) ON DELETE SET NULL,\r\n" + 
                        "\t\t\t\tFOREIGN KEY (TimelineId) " + 
                        "REFERENCES TimeRelations(ID) ON DELETE SET NULL\r\n" + 
                        "\t\t\t);");
            // Each TagRelations row carries a Tag, a Comment and an AuditType, and points at the
            // tagged item through one of its nullable ...Id columns. Upgrade1190to2000 drops this
            // table once its transition calls have run.
            asqLiteDatabase.ExecuteNonQuery(createCommand);

            // This version write comes after all three CREATE statements. The TagRelations
            // statement is the last schema change in the step.
            asqLiteDatabase.SetDatabaseVersion(new System.Version("1.1.7.0"));
        }
        
        
        /// <summary>
        /// Checks the five FileWriteAgentEvents columns that Upgrade1160to1170 already adds. On a
        /// database that went through that step, all five are present, and only the version
        /// changes.
        /// </summary>
        public void Upgrade1170to1180(IDatabaseInterface database) {
            SQLiteDatabase asqLiteDatabase = database as SQLiteDatabase;
            if ((asqLiteDatabase == null)
                        || (asqLiteDatabase.IsOpen == false)) {
                throw new System.ApplicationException("No database to Open");
            }
            
            DataSet fileWriteEvent = asqLiteDatabase.ExecuteQuery("SELECT * FROM FileWriteAgentEvents", null);
            // If the probe returns no DataSet or no table, all five checks are skipped, and the
            // method still writes 1.1.8.0.
            if ((fileWriteEvent != null) && (fileWriteEvent.Tables != null) && (fileWriteEvent.Tables.Count > 0)) {
                if (!fileWriteEvent.Tables[0].Columns.Contains("FilePath")) {
                    asqLiteDatabase.ExecuteNonQuery("ALTER TABLE FileWriteAgentEvents ADD COLUMN [FilePath] TEXT NULL");
                }
                if (!fileWriteEvent.Tables[0].Columns.Contains("FileName")) {
                    asqLiteDatabase.ExecuteNonQuery("ALTER TABLE FileWriteAgentEvents ADD COLUMN [FileName] TEXT NULL");
                }
                if (!fileWriteEvent.Tables[0].Columns.Contains("FileExt")) {
                     asqLiteDatabase.ExecuteNonQuery("ALTER TABLE FileWriteAgentEvents ADD COLUMN [FileExt] TEXT NULL");
                }
                if (!fileWriteEvent.Tables[0].Columns.Contains("Drive")) {
                    asqLiteDatabase.ExecuteNonQuery("ALTER TABLE FileWriteAgentEvents ADD COLUMN [Drive] TEXT NULL");
                }
                if (!fileWriteEvent.Tables[0].Columns.Contains("Device")) {
                        asqLiteDatabase.ExecuteNonQuery("ALTER TABLE FileWriteAgentEvents ADD COLUMN [Device] TEXT NULL");
                }
            }
            
            asqLiteDatabase.SetDatabaseVersion(new System.Version("1.1.8.0"));
        }
        
        public void Upgrade1180to1190(IDatabaseInterface database) {
            SQLiteDatabase asqLiteDatabase = database as SQLiteDatabase;
            if ((asqLiteDatabase == null) 
                        || (asqLiteDatabase.IsOpen == false)) {
                throw new System.ApplicationException("No database to Open");
            }
            
            DataSet systeminfo = asqLiteDatabase.ExecuteQuery("SELECT * FROM Systems", null);
            if ((systeminfo != null) 
                        && ((systeminfo.Tables != null) 
                        && (systeminfo.Tables.Count > 0))) {
                if (!systeminfo.Tables[0].Columns.Contains("ApplicationVersion")) {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " + 
                                "Systems " + 
                                "ADD COLUMN [ApplicationVersion] TEXT NULL"));
                }
                if (!systeminfo.Tables[0].Columns.Contains("ApplicationConfigHash")) {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " + 
                                "Systems " + 
                                "ADD COLUMN [ApplicationConfigHash] TEXT NULL"));
                }
                if (!systeminfo.Tables[0].Columns.Contains("PrimaryIPAddress")) {
                    asqLiteDatabase.ExecuteNonQuery(("ALTER TABLE " + 
                                "Systems " + 
                                "ADD COLUMN [PrimaryIPAddress] TEXT NULL"));
                }
            }
            
            asqLiteDatabase.SetDatabaseVersion(new System.Version("1.1.9.0"));
        }
        
        public void Upgrade1190to2000(IDatabaseInterface database) {
            SQLiteDatabase sqlDb = database as SQLiteDatabase;
            // Unlike the earlier steps, this check sits outside the try, so a wrong or closed
            // database still throws ApplicationException to the caller. Everything inside the try
            // is caught and rolled back instead.
            if (sqlDb == null || !sqlDb.IsOpen) {
                throw new ApplicationException("No database to Upgrade");
            }

            // Only failures inside this try are caught. The exception is swallowed, so the method
            // returns normally either way, and a caller can tell success from failure only through
            // the stored version.
            try {
                // For whatever reason, folks get mad when they upgrade and stuff isn't there.
                // We'll use a transaction here so that their 1.9 database isn't corrupted partway through.
                sqlDb.BeginTransaction(false);
                // Create the new tables for Agent and Portable 2 database tables
                sqlDb.ExecuteNonQuery("CREATE TABLE ItemSummaries\r\n" + 
                            "\t\t\t\t\t(\r\n" + 
                            "\t\t\t\t\t\tID INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                            "\t\t\t\t\t\tItemID INTEGER NOT NULL,\r\n" + 
                            "\t\t\t\t\t\tAuditType TEXT NULL,\r\n" + 
                            "\t\t\t\t\t\tRowGUID TEXT NULL,\r\n" + 
                            "\t\t\t\t\t\tTag INTEGER NULL,\r\n" + 
                            "\t\t\t\t\t\tComment TEXT NULL,\r\n" + 
                            "\t\t\t\t\t\tSummary1 TEXT NULL,\r\n" + 
                            "\t\t\t\t\t\tSummary2 TEXT NULL,\r\n" + 
                            "\t\t\t\t\t\tSummary3 TEXT NULL,\r\n" + 
                            "\t\t\t\t\t\tSummary4 TEXT NULL,\r\n" + 
                            "\t\t\t\t\t\tSummary5 TEXT NULL,\r\n" + 
                            "\t\t\t\t\t\tSummary6 TEXT NULL,\r\n" + 
                            "\t\t\t\t\t\tSummary7 TEXT NULL,\r\n" + 
                            "\t\t\t\t\t\tSummary8 TEXT NULL,\r\n" + 
                            "\t\t\t\t\t\tUniqueUsername TEXT NULL,\r\n" + 
                            "\t\t\t\t\t\tUniquePID1 INTEGER NULL,\r\n" + 
                            "\t\t\t\t\t\tUniquePID2 INTEGER NULL,\r\n" + 
                            "\t\t\t\t\t\tNormalizedPath TEXT NULL\r\n" + 
                            "\t\t\t\t\t);");
                // TimelineItems points at ItemSummaries, which is created one statement earlier in
                // the same transaction. Each timeline row links one EventTimestamp and EventType
                // to one summary row. In ItemSummaries, ItemID is the only NOT NULL column besides
                // ID.
                sqlDb.ExecuteNonQuery("CREATE TABLE TimelineItems\r\n" + 
                            "\t\t\t\t\t(\r\n" + 
                            "\t\t\t\t\t\tID INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                            "\t\t\t\t\t\tEventTimestamp TIMESTAMP NULL,\t\r\n" + 
                            "\t\t\t\t\t\tEventType TEXT NULL,\r\n" + 
                            "\t\t\t\t\t\tItemSummaryID INTEGER NULL,\r\n" + 
                            "\t\t\t\t\t\tFOREIGN KEY(ItemSummaryID) " + 
                            "REFERENCES ItemSummaries(ID) ON DELETE SET NULL\r\n" + 
                            "\t\t\t\t\t);");

                // Now copy over the data
                SQLiteDatabaseTransitionHelper transitionHelper = new SQLiteDatabaseTransitionHelper(sqlDb);
                // The data moves in five transactions: system information and agent events;
                // registry; browser history and processes; files; then everything else. Each
                // CommitTransaction makes its batch permanent, so if a later batch throws, only
                // the open batch is rolled back, earlier batches stay applied, and the stored
                // version is still 1.1.9.0.
                transitionHelper.TransitionSystemInformation();
                transitionHelper.TransitionAgentEvents();
                // This first commit also makes the two CREATE TABLE statements permanent. After
                // it, ItemSummaries and TimelineItems exist whether or not the later batches
                // succeed.
                sqlDb.CommitTransaction();
                
                // Each later batch opens a new transaction, so at most one is active at a time,
                // and every Commit or RollBack call matches one Begin.
                sqlDb.BeginTransaction(false);
                transitionHelper.TransitionRegistry();
                sqlDb.CommitTransaction();
                
                // Browser history and processes share one transaction, so either both of these
                // transition calls are kept or neither is.
                sqlDb.BeginTransaction(false);
                transitionHelper.TransitionBrowserHistory();
                transitionHelper.TransitionProcesses();
                sqlDb.CommitTransaction();
                
                // Files get a transaction of their own, separate from the large final batch that
                // follows.
                sqlDb.BeginTransaction(false);
                transitionHelper.TransitionFiles();
                sqlDb.CommitTransaction();
                
                sqlDb.BeginTransaction(false);
                // This last batch holds the remaining eighteen transition calls, the two drops and
                // the version write. It is committed as one unit.
                transitionHelper.TransitionDNSEntries();

                transitionHelper.TransitionDisks();
                transitionHelper.TransitionNetworks();
                transitionHelper.TransitionHooks();
                transitionHelper.TransitionPrefetch();
                transitionHelper.TransitionSystemRestores();
                transitionHelper.TransitionServices();
                transitionHelper.TransitionUniquePivotFilters();
                transitionHelper.TransitionPEInfos();
                transitionHelper.TransitionDrivers();
                transitionHelper.TransitionStrings();
                transitionHelper.TransitionMRI();
                transitionHelper.TransitionPersistence();
                transitionHelper.TransitionIOCReports();
                transitionHelper.TransitionUsers();
                transitionHelper.TransitionEvents();
                transitionHelper.TransitionTasks();
                transitionHelper.TransitionSessionInformation();
                // This is the last transition call, run before the drops so that every transition
                // step runs while TagRelations and TimeRelations still exist.
                transitionHelper.TransitionPersisenceRelations();
                
                // The drops come after all transition calls in this batch. They are inside the
                // same transaction, so a failure later in the batch rolls them back together with
                // the copied data.
                sqlDb.ExecuteNonQuery("DROP TABLE TagRelations;");
                sqlDb.ExecuteNonQuery("DROP TABLE TimeRelations;");
                sqlDb.SetDatabaseVersion(new Version("2.0.0.0"));
                sqlDb.CommitTransaction();

                // This needs to happen to the ENTIRE database, done after the HX 2 changes
                sqlDb.InitializeInsertIDs();
            }
            catch (Exception) {
                // RollBackTransaction undoes only the batch that was open when the exception was
                // thrown. Batches committed earlier are kept. The exception is not rethrown.
                sqlDb.RollBackTransaction();
            }
        }

        public void Upgrade2000to2010(IDatabaseInterface database)
        {
            SQLiteDatabase sqlDb = database as SQLiteDatabase;
            if (sqlDb == null || !sqlDb.IsOpen) {
                throw new ApplicationException("No database to Upgrade");
            }

            try {
                sqlDb.BeginTransaction(false);
                sqlDb.ExecuteNonQuery("ALTER TABLE RegistryKeyAgentEvents ADD COLUMN [OriginalPath] TEXT NULL");
                // The column and the new version are committed together. If the ALTER raises, the
                // catch rolls both back, and the stored version stays 2.0.0.0.
                sqlDb.SetDatabaseVersion(new Version("2.0.1.0"));
                sqlDb.CommitTransaction();
            }
            catch (Exception) {
                // The exception is swallowed after the rollback, as in every 2.x step, so the
                // caller sees a normal return.
                sqlDb.RollBackTransaction();
            }
        }

        public void Upgrade2010to2020(IDatabaseInterface database) {
            SQLiteDatabase sqlDb = database as SQLiteDatabase;
            if (sqlDb == null || !sqlDb.IsOpen) {
                throw new ApplicationException("No database to Upgrade");
            }

            try {
                sqlDb.BeginTransaction(false);

                sqlDb.ExecuteNonQuery("ALTER TABLE SystemInformation ADD COLUMN [Drives] TEXT NULL");
                sqlDb.ExecuteNonQuery("ALTER TABLE SystemInformation ADD COLUMN [LoggedOnUser] TEXT NULL");
                sqlDb.SetDatabaseVersion(new Version("2.0.2.0"));
                sqlDb.CommitTransaction();
            }
            catch (Exception) {
                sqlDb.RollBackTransaction();
            }
        }
        
        public void Upgrade2020to2030(IDatabaseInterface database) {
            SQLiteDatabase sqlDb = database as SQLiteDatabase;
            
            if (sqlDb == null || !sqlDb.IsOpen) {
                throw new ApplicationException("No database to Upgrade");
            }
            try {
                // All ALTER and UPDATE statements up to the version write share this transaction.
                // The analysis pass below runs after it has been committed.
                sqlDb.BeginTransaction(false);
                
                // Add the 'Hash' and 'IsDuplicate' columns to the ItemSummaries table
                sqlDb.ExecuteNonQuery("ALTER TABLE ItemSummaries ADD COLUMN [Hash] INTEGER  NULL");
                // Existing rows get NULL in both new columns. The UPDATE that follows sets
                // IsDuplicate to 0 in every row, while Hash stays NULL. Drivers and DeviceTree
                // follow the same add-then-fill pattern: Constituents becomes 1 and MasterItemID
                // copies the row's own ID, so a Drivers row with ID 42 ends with MasterItemID 42.
                sqlDb.ExecuteNonQuery("ALTER TABLE ItemSummaries ADD COLUMN [IsDuplicate] BOOLEAN  NULL");
                // Assume every item is not a duplicate until we find out otherwise
                sqlDb.ExecuteNonQuery("UPDATE ItemSummaries SET IsDuplicate=0");
                
                // Add the 'Constitutent' column to the Drivers table
                sqlDb.ExecuteNonQuery("ALTER TABLE Drivers ADD COLUMN [Constituents] INTEGER  NULL");
                // Set the Constituents field to 1 for all old rows in the Drivers table
                sqlDb.ExecuteNonQuery("UPDATE Drivers SET Constituents=1");
                
                // Add the 'MasterItemID' column to the Drivers table
                sqlDb.ExecuteNonQuery("ALTER TABLE Drivers ADD COLUMN [MasterItemID] INTEGER  NULL");
                // Set MasterItemID to the ID in the Drivers table for all old rows in the Drivers table
                sqlDb.ExecuteNonQuery("UPDATE Drivers SET MasterItemID=ID");
                
                // Add the 'Constituent' column to the DeviceTree table
                sqlDb.ExecuteNonQuery("ALTER TABLE DeviceTree ADD COLUMN [Constituents] INTEGER  NULL");
                // Set the Constituents field to 1 for all old rows in the DeviceTree table
                sqlDb.ExecuteNonQuery("UPDATE DeviceTree SET Constituents=1");
                
                // Upgrade the database version number
                sqlDb.SetDatabaseVersion(new Version("2.0.3.0"));
                
                sqlDb.CommitTransaction();
                
                // Insert IDs are re-initialized after the commit, so they reflect the tables as
                // they stand once the new columns are filled.
                sqlDb.InitializeInsertIDs();
                
                using (SQLiteAnalysisEngine engine = new SQLiteAnalysisEngine()) {
                    // The engine works on this same open database object, so every tree and index
                    // it builds is written into the database being upgraded.
                    engine.DatabaseInterface = sqlDb;
                    engine.CreateDeviceTree();
                    engine.CalculateMalwareRatingIndex(false);
                    // The device tree is built before the malware rating index and the process
                    // tree. All later steps in this block run on the data these earlier steps
                    // leave behind.
                    engine.CreateProcessTree();
                    engine.DatabaseInterface = sqlDb;
                    engine.DetermineUniqueFilterFields();
                    engine.AnalyzeAgentEventBoundaries();
                    engine.CreateRegistryTree();
                    engine.CreateDirectoryTree();
                    engine.AnalyzeHookTrustStatus();
                    // MD5 whitelisting is the last step. It runs after hook trust analysis and
                    // after the registry and directory trees have been built.
                    engine.PerformMD5Whitelisting();
                }
            } catch (Exception) {
                // Any exception from the ALTERs, the commit, InitializeInsertIDs or the engine
                // steps ends here and is not rethrown.
                sqlDb.RollBackTransaction();
            }
        }
        //AddHXIOC 
        public void Upgrade2030to2040(IDatabaseInterface database){
            SQLiteDatabase sqlDb = database as SQLiteDatabase;
            if (sqlDb == null || !sqlDb.IsOpen) {
                throw new ApplicationException("No database to Upgrade");
            }

            try {
                // Every statement up to the version write runs in this one transaction, so the
                // whole set of changes is committed together or rolled back together.
                sqlDb.BeginTransaction(false);
                //Adding new ColumnName To ImageLoadAgentEvents
                sqlDb.ExecuteNonQuery("ALTER TABLE ImageLoadAgentEvents ADD COLUMN [ParentPID] INTEGER  NULL");

                // ProcessAgentEvents links each row both to an AgentEvents row and to an
                // ItemSummaries row. Either link is set to NULL when its parent is deleted.
                string createCommand = ("CREATE TABLE IF NOT EXISTS ProcessAgentEvents(" + 
                            "\r\n\t\t\t\t\tID INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                            "\t\t\t\t\tFullPath TEXT NULL,\r\n" + 
                            "\t\t\t\t\tParentPID INTEGER NULL,\r\n" + 
                            "\t\t\t\t\tParentProcessName TEXT NULL,\r\n" + 
                            "\t\t\t\t\tParentFullPath TEXT NULL,\r\n" + 
                            "\t\t\t\t\tUsername TEXT NULL,\r\n" + 
                            "\t\t\t\t\tNotificationType TEXT NULL,\r\n" + 
                            "\t\t\t\t\tStartTime TIMESTAMP NULL,\r\n" + 
                            "\t\t\t\t\tMD5 TEXT NULL,\r\n" + 
                            "\t\t\t\t\tAgentEventID INTEGER NULL,\r\n" + 
                            "\t\t\t\t\tItemSummaryID INTEGER NULL,\r\n" + 
                            "\t\t\t\t\tFOREIGN KEY(AgentEventID) REFERENCES AgentEvents(ID) ON DELETE SET NULL,\r\n" + 
                            "\t\t\t\t\tFOREIGN KEY(ItemSummaryID) " + 
                            "REFERENCES ItemSummaries(ID) ON DELETE SET NULL);");
                //Adding ProcessAgentEvents table
                sqlDb.ExecuteNonQuery(createCommand);
                
                // UrlMonitorAgentEvents has the same pair of AgentEventID and ItemSummaryID links
                // as ProcessAgentEvents. Remote and local ports are INTEGER columns.
                createCommand = ("CREATE TABLE UrlMonitorAgentEvents(" + 
                            "\r\n\t\t\t\t\tID INTEGER NOT NULL PRIMARY KEY,\r\n" + 
                            "\t\t\t\t\tHostname TEXT NULL,\r\n" + 
                            "\t\t\t\t\tRequestUrl TEXT NULL,\r\n" + 
                            "\t\t\t\t\tUrlMethod TEXT NULL,\r\n" + 
                            "\t\t\t\t\tUserAgent TEXT NULL,\r\n" + 
                            "\t\t\t\t\tHttpHeader TEXT NULL,\r\n" + 
                            "\t\t\t\t\tRemoteIpAddress TEXT NULL,\r\n" + 
                            "\t\t\t\t\tRemotePort INTEGER NULL,\r\n" + 
                            "\t\t\t\t\tLocalPort INTEGER NULL,\r\n" + 
                            "\t\t\t\t\tFullPath TEXT NULL,\r\n" + 
                            "\t\t\t\t\tUsername TEXT NULL,\r\n" + 
                            "\t\t\t\t\tAgentEventID INTEGER NULL,\r\n" + 
                            "\t\t\t\t\tItemSummaryID INTEGER NULL,\r\n" + 
                            "\t\t\t\t\tFOREIGN KEY(AgentEventID) REFERENCES AgentEvents(ID) ON DELETE SET NULL,\r\n" + 
                            "\t\t\t\t\tFOREIGN KEY(ItemSummaryID) " + 
                            "REFERENCES ItemSummaries(ID) ON DELETE SET NULL);");
                //Adding UrlMonitorAgentEvents table
                sqlDb.ExecuteNonQuery(createCommand);
                
                // ID INTEGER PRIMARY KEY without NOT NULL still becomes the rowid alias, so an ID
                // is assigned when none is given. RawId is the only column that must be supplied.
                createCommand = ("CREATE TABLE IF NOT EXISTS Alerts(" + 
                            "\r\n\t\t\t\t\tID INTEGER PRIMARY KEY,\r\n" + 
                            "\t\t\t\t\tRawId TEXT NOT NULL,\r\n" + 
                            "\t\t\t\t\tAgentId TEXT,\r\n" + 
                            "\t\t\t\t\tConditionId TEXT,\r\n" + 
                            "\t\t\t\t\tThreatId TEXT,\r\n" + 
                            "\t\t\t\t\tMarker TEXT,\r\n" + 
                            "\t\t\t\t\tMatchHash TEXT,\r\n" + 
                            "\t\t\t\t\tEventAt TIMESTAMP,\r\n" + 
                            "\t\t\t\t\tMatchedAt TIMESTAMP,\r\n" + 
                            "\t\t\t\t\tReportedAt TIMESTAMP,\r\n" + 
                            "\t\t\t\t\tType TEXT,\r\n" + 
                            "\t\t\t\t\tDeleted BOOLEAN);");
                //Adding Alerts Table
                sqlDb.ExecuteNonQuery(createCommand);
                
                // An IOCAlerts row uses the same ID as the Alerts row it extends; for example, the
                // IOC details of alert 7 are IOCAlerts row 7. With no ON DELETE action, and with
                // foreign keys enforced, that Alerts row cannot be deleted while the IOCAlerts row
                // exists.
                createCommand = ("CREATE TABLE IF NOT EXISTS IOCAlerts(" + 
                            "\r\n\t\t\t\t\tID INTEGER PRIMARY KEY,\r\n" + 
                            "\t\t\t\t\tAlertEventType TEXT,\r\n" + 
                            "\t\t\t\t\tIndicatorId TEXT,\r\n" + 
                            "\t\t\t\t\tMatchTimestamp TIMESTAMP,\r\n" + 
                            "\t\t\t\t\tConditionId TEXT, \r\n" + 
                            "\t\t\t\t\tEventId TEXT,\r\n" + 
                            "\t\t\t\t\tIsEventAvailable BOOLEAN,\r\n" + 
                            "\t\t\t\t\tFOREIGN KEY(ID) REFERENCES Alerts(ID));");
                //Adding IOCAlerts Table
                sqlDb.ExecuteNonQuery(createCommand);
                
                // IOCData holds DataKey and DataValue pairs. Each pair belongs to one IOCAlerts
                // row through AlertID, and one alert can own many pairs.
                createCommand = ("CREATE TABLE IF NOT EXISTS IOCData(" + 
                            "\r\n\t\t\t\t\tID INTEGER PRIMARY KEY,\r\n" + 
                            "\t\t\t\t\tAlertID INTEGER,\r\n" + 
                            "\t\t\t\t\tDataKey TEXT,\r\n" + 
                            "\t\t\t\t\tDataValue TEXT,\r\n" + 
                            "\t\t\t\t\tFOREIGN KEY(AlertID) REFERENCES IOCAlerts(ID));");
                //Adding IOCData Table
                sqlDb.ExecuteNonQuery(createCommand);
                
                // EXDAlertAgentEvents shares its ID with an Alerts row in the same way as
                // IOCAlerts. It also links to AgentEvents and ItemSummaries through nullable
                // columns that are set to NULL on delete.
                createCommand = ("CREATE TABLE IF NOT EXISTS EXDAlertAgentEvents(" + 
                            "\r\n\t\t\t\t\tID INTEGER PRIMARY KEY,\r\n" + 
                            "\t\t\t\t\tEarliestDetectionTime TIMESTAMP,\r\n" + 
                            "\t\t\t\t\tParentProcessId INTEGER,\r\n" + 
                            "\t\t\t\t\tAgentEventID INTEGER,\r\n" + 
                            "\t\t\t\t\tItemSummaryID INTEGER,\r\n" + 
                            "\t\t\t\t\tFOREIGN KEY(ID) REFERENCES Alerts(ID),\r\n" + 
                            "\t\t\t\t\tFOREIGN KEY(AgentEventID) REFERENCES AgentEvents(ID) ON DELETE SET NULL,\r\n" + 
                            "\t\t\t\t\tFOREIGN KEY(ItemSummaryID) " + 
                            "REFERENCES ItemSummaries(ID) ON DELETE SET NULL);");
                //Adding EXDAlertAgentEvents Table
                sqlDb.ExecuteNonQuery(createCommand);
                
                // EXDAnalysisDetails rows hang off EXDAlertAgentEvents through AlertID. The Json
                // column keeps each detail's content as text.
                createCommand = ("CREATE TABLE IF NOT EXISTS EXDAnalysisDetails(" + 
                            "\r\n\t\t\t\t\tID INTEGER PRIMARY KEY,\r\n" + 
                            "\t\t\t\t\tAlertID INTEGER,\r\n" + 
                            "\t\t\t\t\tDetailType TEXT,\r\n" + 
                            "\t\t\t\t\tDetailTime TIMESTAMP,\r\n" + 
                            "\t\t\t\t\tJson TEXT,\r\n" + 
                            "\t\t\t\t\tFOREIGN KEY(AlertID) REFERENCES EXDAlertAgentEvents(ID));");
                //Adding EXDAnalysisDetails Table
                sqlDb.ExecuteNonQuery(createCommand);
                
                // ID is TEXT, so it is an ordinary primary key rather than the rowid, and
                // AlertConditionRelations, ConditionThreatRelations and AlertTests refer to
                // conditions by that text value.
                createCommand = ("CREATE TABLE IF NOT EXISTS AlertConditions(" + 
                            "\r\n\t\t\t\t\tID TEXT PRIMARY KEY,\r\n" + 
                            "\t\t\t\t\tUUID TEXT,\r\n" + 
                            "\t\t\t\t\tHashVersion TEXT,\r\n" + 
                            "\t\t\t\t\tEnabled BOOLEAN,\r\n" + 
                            "\t\t\t\t\tEventType TEXT,\r\n" + 
                            "\t\t\t\t\tConditionTimeStamp TIMESTAMP,\r\n" + 
                            "\t\t\t\t\tUpdatedBy TEXT);");
                //Adding AlertConditions Table
                sqlDb.ExecuteNonQuery(createCommand);
                
                // The composite primary key lets each condition-alert pair appear only once. One
                // alert can still match many conditions, and one condition many alerts.
                createCommand = ("CREATE TABLE IF NOT EXISTS AlertConditionRelations(" + 
                            "\r\n\t\t\t\t\tConditionId TEXT NOT NULL,\r\n" + 
                            "\t\t\t\t\tAlertId INTEGER NOT NULL,\r\n" + 
                            "\t\t\t\t\tPRIMARY KEY (ConditionId, AlertId),\r\n" + 
                            "\t\t\t\t\tFOREIGN KEY(ConditionId) REFERENCES AlertConditions(ID),\r\n" + 
                            "\t\t\t\t\tFOREIGN KEY(AlertId) REFERENCES Alerts(ID));");
                //Adding AlertConditionRelations Table
                sqlDb.ExecuteNonQuery(createCommand);
                
                // ConditionThreatRelations is keyed by the pair, like AlertConditionRelations.
                // Type describes the link. Threats, which it references, is created further down
                // in this transaction.
                createCommand = ("CREATE TABLE ConditionThreatRelations(" + 
                            "\r\n\t\t\t\t\tConditionId TEXT NOT NULL,\r\n" + 
                            "\t\t\t\t\tThreatId TEXT NOT NULL,\r\n" + 
                            "\t\t\t\t\tType TEXT,\r\n" + 
                            "\t\t\t\t\tPRIMARY KEY (ConditionId, ThreatId),\r\n" + 
                            "\t\t\t\t\tFOREIGN KEY(ConditionId) REFERENCES AlertConditions(ID),\r\n" + 
                            "\t\t\t\t\tFOREIGN KEY(ThreatId) REFERENCES Threats(ID));");
                //Adding ConditionThreatRelations Table
                sqlDb.ExecuteNonQuery(createCommand);
                
                // AlertTests rows belong to one condition through ConditionId. A condition can own
                // many Token, Operator and Value tests.
                createCommand = ("CREATE TABLE IF NOT EXISTS AlertTests(" + 
                            "\r\n\t\t\t\t\tID INTEGER PRIMARY KEY,\r\n" + 
                            "\t\t\t\t\tConditionId TEXT,\r\n" + 
                            "\t\t\t\t\tToken TEXT,\r\n" + 
                            "\t\t\t\t\tOperator TEXT,\r\n" + 
                            "\t\t\t\t\tConditionType TEXT,\r\n" + 
                            "\t\t\t\t\tValue TEXT,\r\n" + 
                            "\t\t\t\t\tFOREIGN KEY(ConditionId) REFERENCES AlertConditions(ID));");
                //Adding AlertTests Table
                sqlDb.ExecuteNonQuery(createCommand);
                
                // Threats uses a TEXT primary key like AlertConditions. Every other column is
                // nullable, so a threat row needs nothing but its ID.
                createCommand = ("CREATE TABLE IF NOT EXISTS Threats(" + 
                            "\r\n\t\t\t\t\tID TEXT PRIMARY KEY,\r\n" + 
                            "\t\t\t\t\tUriName TEXT,\r\n" + 
                            "\t\t\t\t\tExternalId TEXT,\r\n" + 
                            "\t\t\t\t\tName TEXT,\r\n" + 
                            "\t\t\t\t\tDisplayName TEXT,\r\n" + 
                            "\t\t\t\t\tThreatType TEXT,\r\n" + 
                            "\t\t\t\t\tSubType TEXT,\r\n" + 
                            "\t\t\t\t\tThreatSignature TEXT,\r\n" + 
                            "\t\t\t\t\tRawSignature TEXT,\r\n" + 
                            "\t\t\t\t\tIntelVersion TEXT,\r\n" + 
                            "\t\t\t\t\tMeta TEXT,\r\n" + 
                            "\t\t\t\t\tInputType TEXT,\r\n" + 
                            "\t\t\t\t\tActiveSince TIMESTAMP,\r\n" + 
                            "\t\t\t\t\tUpdateTime TIMESTAMP,\r\n" + 
                            "\t\t\t\t\tCreateText TEXT,\r\n" + 
                            "\t\t\t\t\tCreateActor TEXT,\r\n" + 
                            "\t\t\t\t\tPendingChanges TEXT,\r\n" + 
                            "\t\t\t\t\tRevision TEXT,\r\n" + 
                            "\t\t\t\t\tCategory TEXT,\r\n" + 
                            "\t\t\t\t\tUpdateActor TEXT,\r\n" + 
                            "\t\t\t\t\tDescription TEXT,\r\n" + 
                            "\t\t\t\t\tOriginText TEXT,\r\n" + 
                            "\t\t\t\t\tOriginActorId TEXT,\r\n" + 
                            "\t\t\t\t\tExecuted BOOLEAN,\r\n" + 
                            "\t\t\t\t\tDetected BOOLEAN,\r\n" + 
                            "\t\t\t\t\tOrigin TEXT,\r\n" + 
                            "\t\t\t\t\tFOREIGN KEY(ID) REFERENCES Alerts(ThreatId));");
                //Adding Threats Table
                sqlDb.ExecuteNonQuery(createCommand);
                
                // ApplianceUri is declared with a type but no NULL keyword. SQLite columns are
                // nullable unless NOT NULL is given, so existing rows read NULL here.
                sqlDb.ExecuteNonQuery("ALTER TABLE SessionInformation ADD COLUMN [ApplianceUri] TEXT");
                
                // Upgrade the database version number
                sqlDb.SetDatabaseVersion(new Version("2.0.4.0"));
                
                sqlDb.CommitTransaction();
            } catch (Exception) {
                // The rollback covers every CREATE and ALTER in this step, since all of them ran
                // in the one transaction opened above.
                sqlDb.RollBackTransaction();
            }
        }
        
        /// <summary>
        /// Raises the PropertyChanging event
        /// </summary>
        /// <param name="property">
        /// The name of the property that is changing
        /// </param>
        protected virtual void OnPropertyChanging(string property) {
            // The handler is copied to a local before the null check, so the check and the call
            // use the same delegate, even if a subscriber is removed on another thread in between.
            PropertyChangingEventHandler handler = this.PropertyChanging;
            if (handler == null) {
                return;
            }
            // The event arguments carry the property name passed by the setter, here always
            // VersionToUpgradeDelegateMapping.
            handler(this, new PropertyChangingEventArgs(property));
        }
        
        /// <summary>
        /// Raises the PropertyChanged event
        /// </summary>
        /// <param name="property">
        /// The name of the property that changed
        /// </param>
        protected virtual void OnPropertyChanged(string property) {
            // This follows the same copy-then-check pattern as OnPropertyChanging. With no
            // subscribers, nothing is allocated or raised.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler == null) {
                return;
            }
            // This is raised after the field already holds the new dictionary, so handlers reading
            // the property see the new value.
            handler(this, new PropertyChangedEventArgs(property));
        }

    }
}
