/*
 * Manages the SQLite tables for the device and process trees and the MRI scoring results: scores,
 * hits, sections, handles and the hit and section refinements. It also raises the object's
 * property notifications and shuts the database down. Each Clear method drops a table and
 * recreates it with its schema. Each Insert method writes one row through a parameterized command
 * that is built on first use and kept in CommandLookup. Row IDs come from per-table counters held
 * in memory, which InitializeInsertIDs seeds from each table's MAX(ID), so it must run on an open
 * connection before inserting into tables that already hold rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using log4net;

namespace BelbeVia.Data.SQLite
{
    /// <summary>
    /// DatabaseInterface abstection for SQLite.
    /// </summary>
    public partial class SQLiteDatabase : IDatabaseInterface, INotifyPropertyChanging, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// One logger for the whole class, named after the declaring type found by reflection
        /// rather than a hard-coded type name.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region Constructors

        public SQLiteDatabase()
            : base()
        {

        }
        #endregion

        #region Properties

        private Dictionary<string, SQLiteCommand> commandLookup = new Dictionary<string, SQLiteCommand>();

        public Dictionary<string, sqlMergeStrat> StrategyLookup = new Dictionary<string, sqlMergeStrat>();

        private List<string> InsertedConditionIds = new List<string>();

        private List<string> InsertedThreatIds = new List<string>();

        #endregion

        #region DeviceTree

        /// <summary>
        /// Drops and recreates DeviceTree, so every existing row is lost; IF EXISTS lets the same
        /// call create the table on a fresh database. CurrentDeviceTreeID is not changed here, so
        /// numbering continues from its last value after a clear.
        /// </summary>
        public void ClearDeviceTree()
        {
            this.ExecuteNonQuery("DROP TABLE IF EXISTS DeviceTree;");
            // ON DELETE SET NULL keeps a tree row when its referenced Drivers, DriverDevices or
            // ItemSummaries row is deleted, and sets only the link column to NULL; SQLite enforces
            // this only when foreign key support is switched on for the connection.
            this.ExecuteNonQuery(@"CREATE TABLE DeviceTree
				(
					ID INTEGER NOT NULL PRIMARY KEY,
					Depth INTEGER NULL,
					HasChildren BOOLEAN NULL,
					DeviceType TEXT NULL,
					Name TEXT NULL,
					TrustStatus TEXT NULL,
					DriverID INTEGER NULL,
					DeviceID INTEGER NULL,
					Constituents INTEGER NULL,
					ItemSummaryID INTEGER NULL,
					FOREIGN KEY( DriverID ) REFERENCES Drivers(ID) ON DELETE SET NULL,
					FOREIGN KEY( DeviceID ) REFERENCES DriverDevices(ID) ON DELETE SET NULL,
					FOREIGN KEY( ItemSummaryID ) REFERENCES ItemSummaries(ID) ON DELETE SET NULL 
				);");
        } //Close Clear All Device Tree

        /// <summary>
        /// Builds the insert command on first access and returns the same cached command
        /// afterwards, so the SQL is parsed into a command object once per key rather than once per
        /// row.
        /// </summary>
        private SQLiteCommand InsertProcessTreeCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertProcessTreeCommand"))
                    InitializeInsertProcessTreeCommand();
                return CommandLookup["InsertProcessTreeCommand"];
            }
        }

        /// <summary>
        /// Declares the four named parameters with no values; InsertProcessTree fills them on each
        /// call. With no Connection this returns without registering anything, so the getter's
        /// lookup then finds no entry under the key.
        /// </summary>
        private void InitializeInsertProcessTreeCommand()
        {
            if (Connection == null) return;
            var cmd = Connection.CreateCommand();
            cmd.CommandText = "INSERT INTO ProcessTree ( ID, Depth, HasChildren, ProcessID ) VALUES  (@id, @depth, @haschildren, @processid );";
            cmd.Parameters.Add(new SQLiteParameter("@id"));
            cmd.Parameters.Add(new SQLiteParameter("@depth"));
            cmd.Parameters.Add(new SQLiteParameter("@haschildren"));
            cmd.Parameters.Add(new SQLiteParameter("@processid"));
            CommandLookup.Add("InsertProcessTreeCommand", cmd);
        }

        /// <summary>
        /// Not every inserted column is bound from an argument: callers supply depth, child flag
        /// and process, and the primary key always comes from the in-memory counter. Unlike the MRI
        /// inserts, the new ID is not returned; within the class it is left in
        /// CurrentProcessTreeID.
        /// </summary>
        public void InsertProcessTree(long? depth = null, bool? hasChildren = null, long? processid = null)
        {
            // The counter is advanced before the insert runs, so a counter at 4 gives this row ID
            // 5. If ExecuteNonQuery throws, the counter stays at 5 and the next row gets 6.
            var id = ++CurrentProcessTreeID;
            InsertProcessTreeCommand.Parameters["@id"].Value = id;
            InsertProcessTreeCommand.Parameters["@depth"].Value = depth;
            InsertProcessTreeCommand.Parameters["@haschildren"].Value = hasChildren;
            InsertProcessTreeCommand.Parameters["@processid"].Value = processid;
            InsertProcessTreeCommand.ExecuteNonQuery();
        }

        public void ClearProcessTree()
        {
            this.ExecuteNonQuery("DROP TABLE IF EXISTS ProcessTree;");
            this.ExecuteNonQuery(@"CREATE TABLE ProcessTree 
				( 
					ID INTEGER NOT NULL PRIMARY KEY, 
					DEPTH INTEGER NULL,
					HasChildren BOOLEAN NULL,
					ProcessID INTEGER NULL,
					FOREIGN KEY (ProcessID) REFERENCES Processes(ID) ON DELETE SET NULL
				);");
        }

        /// <summary>
        /// Seeds every insert counter from the highest ID already stored, so the next generated ID
        /// is one past it. Without this, a counter that has not been seeded can repeat an existing
        /// ID, and the INTEGER PRIMARY KEY then rejects the insert. The insertIdsInitialized flag
        /// makes later calls return at once.
        /// </summary>
        public void InitializeInsertIDs()
        {
            if (this.Connection == null || insertIdsInitialized) return;
            // MAX(ID) on an empty table yields SQL NULL, and the as Int64? cast turns any result
            // that is not a boxed long into null. Either way the counter becomes 0 and the first
            // insert uses ID 1. If MRIHits holds IDs up to 7, the counter becomes 7 and the next
            // hit gets 8.
            var c = ExecuteScalar("Select MAX(ID) FROM MRIHits") as Int64?;
            this.CurrentMRIHitID = c.HasValue ? c.Value : 0;
            c = ExecuteScalar("Select MAX(ID) FROM MRIHitsRefinement") as Int64?;
            this.CurrentMRIHitRefinementID = c.HasValue ? c.Value : 0;
            c = ExecuteScalar("Select MAX(ID) FROM MRISections") as Int64?;
            this.CurrentMRISectionID = c.HasValue ? c.Value : 0;
            c = ExecuteScalar("Select MAX(ID) FROM MRISectionsRefinement") as Int64?;
            this.CurrentMRISectionRefinementID = c.HasValue ? c.Value : 0;
            c = ExecuteScalar("Select MAX(ID) FROM MRIScores") as Int64?;
            this.CurrentMRIScoreID = c.HasValue ? c.Value : 0;
            c = ExecuteScalar("Select MAX(ID) FROM MRIHandles") as Int64?;
            this.CurrentMRIHandleID = c.HasValue ? c.Value : 0;
            c = ExecuteScalar("Select MAX(ID) FROM MRIHandles") as Int64?;
            this.CurrentMRIHandleID = c.HasValue ? c.Value : 0;
            c = ExecuteScalar("Select MAX(ID) FROM HookTrustStatus") as Int64?;
            this.CurrentHookTrustStatusID = c.HasValue ? c.Value : 0;
            c = ExecuteScalar("Select MAX(ID) FROM DeviceTree") as Int64?;
            this.CurrentDeviceTreeID = c.HasValue ? c.Value : 0;
            c = ExecuteScalar("Select MAX(ID) FROM ProcessTree") as Int64?;
            this.CurrentProcessTreeID = c.HasValue ? c.Value : 0;
            c = ExecuteScalar("Select MAX(ID) FROM ItemSummaries") as Int64?;
            this.CurrentItemSummaryID = c.HasValue ? c.Value : 0;
            // Set only after every query has succeeded. If one throws part way, the flag stays
            // false and the next call reruns all the queries.
            insertIdsInitialized = true;
        }

        /// <summary>
        /// Same lazy, cached pattern as the other command getters, keyed by its own name in
        /// CommandLookup.
        /// </summary>
        private SQLiteCommand InsertMRIScoreCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertMRIScoreCommand"))
                    InitializeInsertMRIScoreCommand();
                return CommandLookup["InsertMRIScoreCommand"];
            }
        }

        /// <summary>
        /// With no Connection nothing is registered, and the getter's lookup that follows finds no
        /// command.
        /// </summary>
        private void InitializeInsertMRIScoreCommand()
        {
            if (Connection == null) return;
            var cmd = Connection.CreateCommand();
            cmd.CommandText = "INSERT INTO MRIScores ( ID, Score, ProcessID ) VALUES  ( @id, @score, @processid );";
            cmd.Parameters.Add(new SQLiteParameter("@id"));
            cmd.Parameters.Add(new SQLiteParameter("@score"));
            cmd.Parameters.Add(new SQLiteParameter("@processid"));
            CommandLookup.Add("InsertMRIScoreCommand", cmd);
        }

        /// <summary>
        /// Returns the generated ID so callers can refer to the score row they just wrote; the ID
        /// is taken from CurrentMRIScoreID rather than from SQLite.
        /// </summary>
        public long InsertMRIScore(long? score = null, long? procID = null)
        {
            var id = ++CurrentMRIScoreID;
            InsertMRIScoreCommand.Parameters["@id"].Value = id;
            InsertMRIScoreCommand.Parameters["@score"].Value = score;
            InsertMRIScoreCommand.Parameters["@processid"].Value = procID;
            InsertMRIScoreCommand.ExecuteNonQuery();
            return id;
        }

        private SQLiteCommand InsertMRIHitCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertMRIHitCommand"))
                    InitializeInsertMRIHitCommand();
                return CommandLookup["InsertMRIHitCommand"];
            }
        }

        /// <summary>
        /// Seven parameters, in the same order as the columns listed in the SQL; MRIHitRefinementID
        /// and ProcessID are the link columns.
        /// </summary>
        private void InitializeInsertMRIHitCommand()
        {
            if (Connection == null) return;
            var cmd = Connection.CreateCommand();
            cmd.CommandText = "INSERT INTO MRIHits ( ID, RuleID, HitType, ScoreModifier, HitDescription, MRIHitRefinementID, ProcessID ) VALUES  ( @id, @ruleid, @type, @scoremodifier, @description, @mrirefineid, @processid );";
            cmd.Parameters.Add(new SQLiteParameter("@id"));
            cmd.Parameters.Add(new SQLiteParameter("@ruleid"));
            cmd.Parameters.Add(new SQLiteParameter("@type"));
            cmd.Parameters.Add(new SQLiteParameter("@scoremodifier"));
            cmd.Parameters.Add(new SQLiteParameter("@description"));
            cmd.Parameters.Add(new SQLiteParameter("@mrirefineid"));
            cmd.Parameters.Add(new SQLiteParameter("@processid"));
            CommandLookup.Add("InsertMRIHitCommand", cmd);
        }

        /// <summary>
        /// Every parameter is overwritten on each call, so nothing from a previous call carries
        /// over on the shared cached command. The generated ID is returned, and refineID is stored
        /// as given in MRIHitRefinementID.
        /// </summary>
        public long InsertMRIHit(string ruleID = null, string hittype = null, double? modifier = null, string desc = null, long? refineID = null, long? procID = null)
        {
            var id = ++CurrentMRIHitID;
            InsertMRIHitCommand.Parameters["@id"].Value = id;
            InsertMRIHitCommand.Parameters["@ruleid"].Value = ruleID;
            InsertMRIHitCommand.Parameters["@type"].Value = hittype;
            InsertMRIHitCommand.Parameters["@scoremodifier"].Value = modifier;
            InsertMRIHitCommand.Parameters["@description"].Value = desc;
            InsertMRIHitCommand.Parameters["@mrirefineid"].Value = refineID;
            InsertMRIHitCommand.Parameters["@processid"].Value = procID;
            InsertMRIHitCommand.ExecuteNonQuery();
            return id;
        }

        private SQLiteCommand InsertMRIHitRefinementCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertMRIHitRefinementCommand"))
                    InitializeInsertMRIHitRefinementCommand();
                return CommandLookup["InsertMRIHitRefinementCommand"];
            }
        }

        /// <summary>
        /// Same column set as MRIHits except that Comment replaces HitDescription and there is no
        /// refinement link.
        /// </summary>
        private void InitializeInsertMRIHitRefinementCommand()
        {
            if (Connection == null) return;
            var cmd = Connection.CreateCommand();
            cmd.CommandText = "INSERT INTO MRIHitsRefinement ( ID, RuleID, HitType, ScoreModifier, Comment, ProcessID ) VALUES  ( @id, @ruleid, @type, @scoremodifier, @comment, @processid );";
            cmd.Parameters.Add(new SQLiteParameter("@id"));
            cmd.Parameters.Add(new SQLiteParameter("@ruleid"));
            cmd.Parameters.Add(new SQLiteParameter("@type"));
            cmd.Parameters.Add(new SQLiteParameter("@scoremodifier"));
            cmd.Parameters.Add(new SQLiteParameter("@comment"));
            cmd.Parameters.Add(new SQLiteParameter("@processid"));
            CommandLookup.Add("InsertMRIHitRefinementCommand", cmd);
        }

        /// <summary>
        /// Increments CurrentMRIHitRefinementID, binds all six parameters and returns the new ID.
        /// </summary>
        public long InsertMRIHitRefinement(string ruleID = null, string hittype = null, double? modifier = null, string comment = null, long? procID = null)
        {
            var id = ++CurrentMRIHitRefinementID;
            InsertMRIHitRefinementCommand.Parameters["@id"].Value = id;
            InsertMRIHitRefinementCommand.Parameters["@ruleid"].Value = ruleID;
            InsertMRIHitRefinementCommand.Parameters["@type"].Value = hittype;
            InsertMRIHitRefinementCommand.Parameters["@scoremodifier"].Value = modifier;
            InsertMRIHitRefinementCommand.Parameters["@comment"].Value = comment;
            InsertMRIHitRefinementCommand.Parameters["@processid"].Value = procID;
            InsertMRIHitRefinementCommand.ExecuteNonQuery();
            return id;
        }

        private SQLiteCommand InsertMRISectionCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertMRISectionCommand"))
                    InitializeInsertMRISectionCommand();
                return CommandLookup["InsertMRISectionCommand"];
            }
        }

        /// <summary>
        /// Both numeric values and their display strings (OccurrenceAsDisplayed,
        /// SectionCountAsDisplayed) are stored as separate columns, so the text is kept as given
        /// rather than formatted from the numbers later.
        /// </summary>
        private void InitializeInsertMRISectionCommand()
        {
            if (Connection == null) return;
            var cmd = Connection.CreateCommand();
            cmd.CommandText = "INSERT INTO MRISections ( ID, Occurrence, OccurrenceAsDisplayed, SectionCount, SectionCountAsDisplayed, ScoreModifier, TrustStatus, ProcessSectionID, ProcessID ) VALUES  ( @id, @occurrence, @occurrenceasdisplayed, @sectioncount, @sectioncountasdisplayed, @scoremodifier, @truststatus, @processsectionid, @processid );";
            cmd.Parameters.Add(new SQLiteParameter("@id"));
            cmd.Parameters.Add(new SQLiteParameter("@occurrence"));
            cmd.Parameters.Add(new SQLiteParameter("@occurrenceasdisplayed"));
            cmd.Parameters.Add(new SQLiteParameter("@sectioncount"));
            cmd.Parameters.Add(new SQLiteParameter("@sectioncountasdisplayed"));
            cmd.Parameters.Add(new SQLiteParameter("@scoremodifier"));
            cmd.Parameters.Add(new SQLiteParameter("@truststatus"));
            cmd.Parameters.Add(new SQLiteParameter("@processsectionid"));
            cmd.Parameters.Add(new SQLiteParameter("@processid"));
            CommandLookup.Add("InsertMRISectionCommand", cmd);
        }

        /// <summary>
        /// Binds all nine parameters from the arguments and the counter; sectionID goes to
        /// ProcessSectionID and processID to ProcessID.
        /// </summary>
        public long InsertMRISection(double? occurrence = null, string occurrencedisplay = null, long? count = null, string countdisplay = null, double? scoremodifier = null, string truststatus = null, long? sectionID = null, long? processID = null)
        {
            var id = ++CurrentMRISectionID;
            InsertMRISectionCommand.Parameters["@id"].Value = id;
            InsertMRISectionCommand.Parameters["@occurrence"].Value = occurrence;
            InsertMRISectionCommand.Parameters["@occurrenceasdisplayed"].Value = occurrencedisplay;
            InsertMRISectionCommand.Parameters["@sectioncount"].Value = count;
            InsertMRISectionCommand.Parameters["@sectioncountasdisplayed"].Value = countdisplay;
            InsertMRISectionCommand.Parameters["@scoremodifier"].Value = scoremodifier;
            InsertMRISectionCommand.Parameters["@truststatus"].Value = truststatus;
            InsertMRISectionCommand.Parameters["@processsectionid"].Value = sectionID;
            InsertMRISectionCommand.Parameters["@processid"].Value = processID;
            InsertMRISectionCommand.ExecuteNonQuery();
            return id;
        }

        private SQLiteCommand InsertMRISectionRefinementCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertMRISectionRefinementCommand"))
                    InitializeInsertMRISectionRefinementCommand();
                return CommandLookup["InsertMRISectionRefinementCommand"];
            }
        }

        /// <summary>
        /// Only four columns: an ID, a trust status and the two process links.
        /// </summary>
        private void InitializeInsertMRISectionRefinementCommand()
        {
            if (Connection == null) return;
            var cmd = Connection.CreateCommand();
            cmd.CommandText = "INSERT INTO MRISectionsRefinement ( ID, TrustStatus, ProcessSectionID, ProcessID ) VALUES  ( @id, @truststatus, @processsectionid, @processid );";
            cmd.Parameters.Add(new SQLiteParameter("@id"));
            cmd.Parameters.Add(new SQLiteParameter("@truststatus"));
            cmd.Parameters.Add(new SQLiteParameter("@processsectionid"));
            cmd.Parameters.Add(new SQLiteParameter("@processid"));
            CommandLookup.Add("InsertMRISectionRefinementCommand", cmd);
        }

        /// <summary>
        /// Increments CurrentMRISectionRefinementID, binds the three arguments and returns the new
        /// ID.
        /// </summary>
        public long InsertMRISectionRefinement(string truststatus = null, long? procSectionID = null, long? procID = null)
        {
            var id = ++CurrentMRISectionRefinementID;
            InsertMRISectionRefinementCommand.Parameters["@id"].Value = id;
            InsertMRISectionRefinementCommand.Parameters["@truststatus"].Value = truststatus;
            InsertMRISectionRefinementCommand.Parameters["@processsectionid"].Value = procSectionID;
            InsertMRISectionRefinementCommand.Parameters["@processid"].Value = procID;
            InsertMRISectionRefinementCommand.ExecuteNonQuery();
            return id;
        }

        private SQLiteCommand InsertMRIHandleCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertMRIHandleCommand"))
                    InitializeInsertMRIHandleCommand();
                return CommandLookup["InsertMRIHandleCommand"];
            }
        }

        /// <summary>
        /// MRIHandles has no process link column, so handle rows are not tied to a process by this
        /// insert.
        /// </summary>
        private void InitializeInsertMRIHandleCommand()
        {
            if (Connection == null) return;
            var cmd = Connection.CreateCommand();
            cmd.CommandText = "INSERT INTO MRIHandles ( ID, MRIHandleName, MRIHandleCount, MRIHandleCountAsDisplayed, TrustStatus ) VALUES  ( @id, @handlename, @handlecount, @handlecountasdisplayed, @truststatus );";
            cmd.Parameters.Add(new SQLiteParameter("@id"));
            cmd.Parameters.Add(new SQLiteParameter("@handlename"));
            cmd.Parameters.Add(new SQLiteParameter("@handlecount"));
            cmd.Parameters.Add(new SQLiteParameter("@handlecountasdisplayed"));
            cmd.Parameters.Add(new SQLiteParameter("@truststatus"));
            CommandLookup.Add("InsertMRIHandleCommand", cmd);
        }

        /// <summary>
        /// Increments CurrentMRIHandleID and returns it. The count and its display string are bound
        /// separately, matching the two columns.
        /// </summary>
        public long InsertMRIHandle(string name = null, long? count = null, string countdisplay = null, string truststatus = null)
        {
            var id = ++CurrentMRIHandleID;
            InsertMRIHandleCommand.Parameters["@id"].Value = id;
            InsertMRIHandleCommand.Parameters["@handlename"].Value = name;
            InsertMRIHandleCommand.Parameters["@handlecount"].Value = count;
            InsertMRIHandleCommand.Parameters["@handlecountasdisplayed"].Value = countdisplay;
            InsertMRIHandleCommand.Parameters["@truststatus"].Value = truststatus;
            InsertMRIHandleCommand.ExecuteNonQuery();
            return id;
        }

        /// <summary>
        /// Clears everything ClearMRIScores clears, then also drops and recreates the two
        /// refinement tables. Calling ClearMRIScores alone leaves existing refinement rows in
        /// place.
        /// </summary>
        public void ClearMRIScoresAndRefinements()
        {
            this.ClearMRIScores();
            this.ExecuteNonQuery("DROP TABLE IF EXISTS MRIHitsRefinement;");
            this.ExecuteNonQuery(@"CREATE TABLE MRIHitsRefinement
				(
					ID INTEGER NOT NULL PRIMARY KEY,
					RuleID TEXT NULL,
					ScoreModifier FLOAT NULL,
					HitType TEXT NULL,
					Comment TEXT NULL,
					ProcessID INTEGER NULL,
					FOREIGN KEY(ProcessID) REFERENCES Processes(ID) ON DELETE SET NULL
				);");
            this.ExecuteNonQuery("DROP TABLE IF EXISTS MRISectionsRefinement;");
            this.ExecuteNonQuery(@"CREATE TABLE MRISectionsRefinement
				(
					ID INTEGER NOT NULL PRIMARY KEY,
					TrustStatus TEXT NULL,
					ProcessSectionID INTEGER NULL,
					ProcessID INTEGER NULL,
					FOREIGN KEY(ProcessSectionID) REFERENCES ProcessSections(ID) ON DELETE SET NULL,
					FOREIGN KEY(ProcessID) REFERENCES Processes(ID) ON DELETE SET NULL
				);");
        }

        /// <summary>
        /// Drops and recreates MRIHits, MRISections, MRIScores and MRIHandles, losing all their
        /// rows. The refinement tables and every ID counter are left as they are.
        /// </summary>
        public void ClearMRIScores()
        {
            this.ExecuteNonQuery("DROP TABLE IF EXISTS MRIHits;");
            this.ExecuteNonQuery(@"CREATE TABLE MRIHits
				(
					ID INTEGER NOT NULL PRIMARY KEY,
					RuleID TEXT NULL,
					HitType TEXT NULL,
					ScoreModifier FLOAT NULL,
					HitDescription TEXT NULL,
					MRIHitRefinementID INTEGER NULL,
					ProcessID INTEGER NULL,
					FOREIGN KEY(ProcessID) REFERENCES Processes(ID) ON DELETE SET NULL,
					FOREIGN KEY(MRIHitRefinementID) REFERENCES MRIHitRefinement(ID) ON DELETE SET NULL
				);");
            this.ExecuteNonQuery("DROP TABLE IF EXISTS MRISections;");
            this.ExecuteNonQuery(@"CREATE TABLE MRISections
				(
					ID INTEGER NOT NULL PRIMARY KEY,
					Occurrence FLOAT NULL,
					OccurrenceAsDisplayed TEXT NULL,
					SectionCount INTEGER NULL,
					SectionCountAsDisplayed TEXT NULL,
					ScoreModifier FLOAT NULL,
					TrustStatus TEXT NULL,
					ProcessSectionID INTEGER NULL,
					ProcessID INTEGER NULL,
					FOREIGN KEY(ProcessSectionID) REFERENCES ProcessSections(ID) ON DELETE SET NULL,
					FOREIGN KEY(ProcessID) REFERENCES Processes(ID) ON DELETE SET NULL
				);");
            this.ExecuteNonQuery("DROP TABLE IF EXISTS MRIScores;");
            this.ExecuteNonQuery(@"CREATE TABLE MRIScores
				( 
					ID INTEGER NOT NULL PRIMARY KEY,
					Score INTEGER NULL,
					ProcessID INTEGER NULL,
					FOREIGN KEY(ProcessID) REFERENCES Processes(ID) ON DELETE SET NULL 
				);");
            // Unlike the other MRI tables, MRIHandles declares no foreign keys.
            this.ExecuteNonQuery("DROP TABLE IF EXISTS MRIHandles;");
            this.ExecuteNonQuery(@"CREATE TABLE MRIHandles
				( 
					ID INTEGER NOT NULL PRIMARY KEY,
					MRIHandleName TEXT NULL,
					MRIHandleCount INTEGER NULL, 
					MRIHandleCountAsDisplayed TEXT NULL, 
					TrustStatus TEXT NULL 
				);");
        }
        #endregion

        #region INotifyPropertyChanging
        /// <summary>
        /// The explicit add and remove accessors store subscribers in the propertyChanging delegate
        /// field, which OnPropertyChanging reads.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging
        {
            add { this.propertyChanging += value; }
            remove { this.propertyChanging -= value; }
        }

        /// <summary>
        /// Copies the delegate to a local before the null check, so the check and the call use the
        /// same delegate even if the last subscriber is removed in between.
        /// </summary>
        protected virtual void OnPropertyChanging(string property)
        {
            var handler = this.propertyChanging;
            if (handler != null)
            {
                handler(this, new PropertyChangingEventArgs(property));
            }
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { this.propertyChanged += value; }
            remove { this.propertyChanged -= value; }
        }

        /// <summary>
        /// Changes to Connection or Version first run the matching internal hook, so subscribers
        /// are notified only after that hook has finished. Any other property name only raises the
        /// event.
        /// </summary>
        protected virtual void OnPropertyChanged(string property)
        {
            switch (property)
            {
                case "Connection":
                    this.OnConnectionChanged();
                    break;
                case "Version":
                    this.OnVersionChanged();
                    break;
            }
            var handler = this.propertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Disposes each cached insert command; Close calls it before the connection itself is
        /// closed.
        /// </summary>
        protected void DisposeCommands()
        {
            foreach (var c in this.CommandLookup.Values)
            {
                c.Dispose();
            }
        }

        /// <summary>
        /// Acts only while IsOpen is true. Close sets IsOpen to false, so a second Dispose does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (this.IsOpen)
            {
                this.Close();
            }
        }

        /// <summary>
        /// The order matters: the rollback and the command disposal both happen while the
        /// connection still exists, and only then is the connection closed and disposed.
        /// CacheLoaded and IsOpen are reset even when there was no connection.
        /// </summary>
        public void Close()
        {
            if (this.Connection != null)
            {
                // Any transaction still pending is discarded rather than committed, so writes not
                // yet committed are lost on Close.
                this.RollBackTransaction();
                this.DisposeCommands();
                this.Connection.Close();
                this.Connection.Dispose();
                // Setting Connection to null makes a later Close skip this block. The command
                // initializers also return early while it is null.
                this.Connection = null;
            }
            this.CacheLoaded = false;
            this.IsOpen = false;
        }
        #endregion
    }
}
