/*
 * Writes rows into summary and analysis tables of a SQLite database through parameterized INSERT
 * commands that are built once and then reused. Each table pairs a lazy property, which builds its
 * command on first use and caches it in CommandLookup under a fixed string key, with a public
 * method that overwrites every parameter value and executes that command. Several inserts number
 * their rows from shared counters such as CurrentItemSummaryID, and each advances its counter
 * before the statement runs. The Clear methods drop and recreate a table so that later inserts
 * start from an empty one. InsertDeviceTree chains two inserts, writing an item summary first and
 * then linking the device row to it.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace BelbeVia.Data.SQLite
{
    public partial class SQLiteDatabase : IDatabaseInterface
    {

        #region Dictionary and Command Generators

        #region ItemSummary Command

        /// <summary>
        /// Builds the item-summary INSERT with eighteen named parameters, one per column, and
        /// caches it in CommandLookup. No values are set here; every insert call fills all eighteen
        /// before executing.
        /// </summary>
        private void InitializeInsertItemSummaryCommand()
        {
            // With no connection object the method returns without storing anything, so
            // CommandLookup gains no entry under this key and a later lookup of the command finds
            // nothing.
            if (Connection == null)
                return;
            SQLiteCommand command = Connection.CreateCommand();
            // ID is listed explicitly, so the row number comes from the counter in
            // InsertItemSummary rather than from SQLite.
            command.CommandText = "INSERT INTO ItemSummaries" +
                "( ID, ItemID, AuditType, RowGUID, Summary1, Summary2, Summary3, Summary4" +
                ", Summary5, Summary6, Summary7, Summary8, UniqueUsername, UniquePID1" +
                ", UniquePID2, NormalizedPath, Hash, IsDuplicate)" +
                " VALUES ( @id, @itemid, @audittype, @guid, @summary1, @summary2, @summary3" +
                ", @summary4, @summary5, @summary6, @summary7, @summary8, @username" +
                ", @pid1, @pid2, @path, @hash, @isduplicate" +
                " );";

            // These names must match the @ placeholders in CommandText exactly, because
            // InsertItemSummary sets values by name. A new column has to be added in four places:
            // the column list, the VALUES list, here, and the insert method.
            command.Parameters.Add(new SQLiteParameter("@id"));
            command.Parameters.Add(new SQLiteParameter("@itemid"));
            command.Parameters.Add(new SQLiteParameter("@audittype"));
            command.Parameters.Add(new SQLiteParameter("@guid"));
            command.Parameters.Add(new SQLiteParameter("@summary1"));
            command.Parameters.Add(new SQLiteParameter("@summary2"));
            command.Parameters.Add(new SQLiteParameter("@summary3"));
            command.Parameters.Add(new SQLiteParameter("@summary4"));
            command.Parameters.Add(new SQLiteParameter("@summary5"));
            command.Parameters.Add(new SQLiteParameter("@summary6"));
            command.Parameters.Add(new SQLiteParameter("@summary7"));
            command.Parameters.Add(new SQLiteParameter("@summary8"));
            command.Parameters.Add(new SQLiteParameter("@username"));
            command.Parameters.Add(new SQLiteParameter("@pid1"));
            command.Parameters.Add(new SQLiteParameter("@pid2"));
            command.Parameters.Add(new SQLiteParameter("@path"));
            command.Parameters.Add(new SQLiteParameter("@hash"));
            command.Parameters.Add(new SQLiteParameter("@isduplicate"));
            // Caching keeps one command and one set of parameter objects for every later summary
            // insert instead of rebuilding them per row.
            CommandLookup.Add("InsertItemSummaryCommand", command);
        }
        /// <summary>
        /// Reserves the next summary ID, binds every column from summary, runs the insert and
        /// returns that ID so callers can link to the new row. summary must be non-null because its
        /// members are read unconditionally. itemID is stored as given; InsertDeviceTree passes its
        /// own row ID here.
        /// </summary>
        public long InsertItemSummary(long itemID, ItemSummary summary)
        {
            // The shared counter advances before the statement executes, so a failed insert still
            // uses up its number. With CurrentItemSummaryID at 10, this row gets 11 and the
            // counter stays at 11. IDs stay distinct only while calls run one at a time and every
            // ItemSummaries insert goes through this counter.
            long id = CurrentItemSummaryID = CurrentItemSummaryID + 1;
            InsertItemSummaryCommand.Parameters["@id"].Value = id;
            InsertItemSummaryCommand.Parameters["@itemid"].Value = itemID;
            // AuditType is stored as its ToString text.
            InsertItemSummaryCommand.Parameters["@audittype"].Value = summary.AuditType.ToString();
            InsertItemSummaryCommand.Parameters["@guid"].Value = summary.RowGUID;
            // Each summary slot is stored as text. A null slot stays null, and anything else is
            // converted with ToString, so a slot holding 42 is written as "42". The null check
            // avoids calling ToString on a missing value.
            InsertItemSummaryCommand.Parameters["@summary1"].Value = summary.Summary1 == null ? null : summary.Summary1.ToString();
            InsertItemSummaryCommand.Parameters["@summary2"].Value = summary.Summary2 == null ? null : summary.Summary2.ToString();
            InsertItemSummaryCommand.Parameters["@summary3"].Value = summary.Summary3 == null ? null : summary.Summary3.ToString();
            InsertItemSummaryCommand.Parameters["@summary4"].Value = summary.Summary4 == null ? null : summary.Summary4.ToString();
            InsertItemSummaryCommand.Parameters["@summary5"].Value = summary.Summary5 == null ? null : summary.Summary5.ToString();
            InsertItemSummaryCommand.Parameters["@summary6"].Value = summary.Summary6 == null ? null : summary.Summary6.ToString();
            InsertItemSummaryCommand.Parameters["@summary7"].Value = summary.Summary7 == null ? null : summary.Summary7.ToString();
            InsertItemSummaryCommand.Parameters["@summary8"].Value = summary.Summary8 == null ? null : summary.Summary8.ToString();
            // The property names differ from the column names: Username, PID1, PID2 and Path feed
            // UniqueUsername, UniquePID1, UniquePID2 and NormalizedPath. These assignments are the
            // only place that mapping is defined.
            InsertItemSummaryCommand.Parameters["@username"].Value = summary.Username;
            InsertItemSummaryCommand.Parameters["@pid1"].Value = summary.PID1;
            InsertItemSummaryCommand.Parameters["@pid2"].Value = summary.PID2;
            InsertItemSummaryCommand.Parameters["@path"].Value = summary.Path;
            InsertItemSummaryCommand.Parameters["@hash"].Value = summary.Hash;
            InsertItemSummaryCommand.Parameters["@isduplicate"].Value = summary.IsDuplicate;
            // Every parameter was overwritten above, so no value from the previous row can carry
            // over into this one.
            InsertItemSummaryCommand.ExecuteNonQuery();
            return id;
        }
        #endregion

        #region AuditModuleIssue Command

        /// <summary>
        /// Builds the command on first access and returns the cached instance afterwards, so
        /// repeated inserts cost only a dictionary-style lookup by key.
        /// </summary>
        private SQLiteCommand InsertAuditModuleIssueCommand { get { if (!CommandLookup.ContainsKey("InsertAuditModuleIssueCommand")) InitializeInsertAuditModuleIssueCommand(); return CommandLookup["InsertAuditModuleIssueCommand"]; } }
        private void InitializeInsertAuditModuleIssueCommand()
        {
            if (Connection == null)
                return;
            SQLiteCommand command = Connection.CreateCommand();
            // As with item summaries, ID is supplied from a counter, which keeps the stored value
            // equal to what InsertAuditModuleIssue returns.
            command.CommandText = "INSERT INTO AuditModuleIssues" +
                "( ID, Generator, Number, Level, Summary, Code, Reference, Context, ContextSummary)" +
                "VALUES ( @id, @generator, @number, @level, @summary, @code, @reference, @context, @contextsummary);";
            command.Parameters.Add(new SQLiteParameter("@id"));
            command.Parameters.Add(new SQLiteParameter("@generator"));
            command.Parameters.Add(new SQLiteParameter("@number"));
            command.Parameters.Add(new SQLiteParameter("@level"));
            command.Parameters.Add(new SQLiteParameter("@summary"));
            command.Parameters.Add(new SQLiteParameter("@code"));
            command.Parameters.Add(new SQLiteParameter("@reference"));
            command.Parameters.Add(new SQLiteParameter("@context"));
            command.Parameters.Add(new SQLiteParameter("@contextsummary"));
            CommandLookup.Add("InsertAuditModuleIssueCommand", command);
        }
        /// <summary>
        /// Every field is optional, and arguments that are not passed are written with their null
        /// defaults. The returned ID comes from CurrentAuditModuleIssueID, for example 7 when the
        /// counter held 6.
        /// </summary>
        public long InsertAuditModuleIssue(string generator = null, long? number = null, string level = null, string summary = null, string code = null, string reference = null, string context = null, string contextsummary = null)
        {
            // Uses the same reserve-then-insert order as InsertItemSummary: the counter moves even
            // if the statement then fails.
            long id = CurrentAuditModuleIssueID = CurrentAuditModuleIssueID + 1;
            InsertAuditModuleIssueCommand.Parameters["@id"].Value = id;
            InsertAuditModuleIssueCommand.Parameters["@generator"].Value = generator;
            // When number has no value the boxed parameter value is null, not zero.
            InsertAuditModuleIssueCommand.Parameters["@number"].Value = number;
            InsertAuditModuleIssueCommand.Parameters["@level"].Value = level;
            InsertAuditModuleIssueCommand.Parameters["@summary"].Value = summary;
            InsertAuditModuleIssueCommand.Parameters["@code"].Value = code;
            InsertAuditModuleIssueCommand.Parameters["@reference"].Value = reference;
            InsertAuditModuleIssueCommand.Parameters["@context"].Value = context;
            InsertAuditModuleIssueCommand.Parameters["@contextsummary"].Value = contextsummary;
            InsertAuditModuleIssueCommand.ExecuteNonQuery();
            return id;
        }
        #endregion

        #region Unique Processes Command
        /// <summary>
        /// Uses the same lazy build-and-cache pattern as the other command properties, under its
        /// own key.
        /// </summary>
        private SQLiteCommand InsertUniqueProcessesCommand { get { if (!CommandLookup.ContainsKey("InsertUniqueProcessesCommand")) InitializeInsertUniqueProcessesCommand(); return CommandLookup["InsertUniqueProcessesCommand"]; } }
        private void InitializeInsertUniqueProcessesCommand()
        {
            if (Connection == null)
                return;
            SQLiteCommand command = Connection.CreateCommand();
            // The UniqueProcesses table has no key column, so this insert carries no ID and
            // repeated calls with the same values store separate rows.
            command.CommandText = "INSERT INTO UniqueProcesses " +
                "( PID, Path, ProcessName, Arguments ) " +
                "VALUES " +
                " ( @pid, @path, @name, @args );";
            command.Parameters.Add(new SQLiteParameter("@pid"));
            command.Parameters.Add(new SQLiteParameter("@path"));
            command.Parameters.Add(new SQLiteParameter("@name"));
            command.Parameters.Add(new SQLiteParameter("@args"));
            CommandLookup.Add("InsertUniqueProcessesCommand", command);
        }
        /// <summary>
        /// Writes one process row. Unlike the counted inserts it returns nothing, because the table
        /// has no ID to hand back.
        /// </summary>
        public void InsertUniqueProcesses(long? pid = null, string path = null, string name = null, string args = null)
        {
            InsertUniqueProcessesCommand.Parameters["@pid"].Value = pid;
            InsertUniqueProcessesCommand.Parameters["@path"].Value = path;
            InsertUniqueProcessesCommand.Parameters["@name"].Value = name;
            InsertUniqueProcessesCommand.Parameters["@args"].Value = args;
            InsertUniqueProcessesCommand.ExecuteNonQuery();
        }
        /// <summary>
        /// Empties the table by dropping and recreating it, leaving the four nullable columns below
        /// and no rows. IF EXISTS lets this run on a database where the table was never created.
        /// </summary>
        public void ClearUniqueProcesses()
        {
            // The drop must come first; otherwise CREATE TABLE, which has no IF NOT EXISTS, would
            // fail on the existing table.
            this.ExecuteNonQuery("DROP TABLE IF EXISTS UniqueProcesses;");
            this.ExecuteNonQuery("CREATE TABLE UniqueProcesses " +
                "( " +
                    "PID INTEGER NULL," +
                    "Path TEXT NULL," +
                    "ProcessName TEXT NULL," +
                    "Arguments TEXT NULL" +
                ");");
        }
        #endregion
        #region Unique Users Command
        /// <summary>
        /// Uses the same lazy pattern; the command is built only when InsertUniqueUsers first needs
        /// it.
        /// </summary>
        private SQLiteCommand InsertUniqueUsersCommand { get { if (!CommandLookup.ContainsKey("InsertUniqueUsersCommand")) InitializeInsertUniqueUsersCommand(); return CommandLookup["InsertUniqueUsersCommand"]; } }
        private void InitializeInsertUniqueUsersCommand()
        {
            if (Connection == null)
                return;
            SQLiteCommand command = Connection.CreateCommand();
            // Three text columns with no key, so the same user, SID and type can be stored more
            // than once.
            command.CommandText = "INSERT INTO UniqueUsers " +
                "( Username, SID, SIDType ) " +
                "VALUES " +
                " ( @user, @sid, @sidtype );";
            command.Parameters.Add(new SQLiteParameter("@user"));
            command.Parameters.Add(new SQLiteParameter("@sid"));
            command.Parameters.Add(new SQLiteParameter("@sidtype"));
            CommandLookup.Add("InsertUniqueUsersCommand", command);
        }
        /// <summary>
        /// Every value is optional, and an omitted one is written as null.
        /// </summary>
        public void InsertUniqueUsers(string user = null, string sid = null, string sidtype = null)
        {
            InsertUniqueUsersCommand.Parameters["@user"].Value = user;
            InsertUniqueUsersCommand.Parameters["@sid"].Value = sid;
            InsertUniqueUsersCommand.Parameters["@sidtype"].Value = sidtype;
            InsertUniqueUsersCommand.ExecuteNonQuery();
        }
        /// <summary>
        /// Resets UniqueUsers the same way ClearUniqueProcesses resets its table: drop it if
        /// present, then recreate it empty with three nullable text columns.
        /// </summary>
        public void ClearUniqueUsers()
        {
            this.ExecuteNonQuery("DROP TABLE IF EXISTS UniqueUsers;");
            this.ExecuteNonQuery("CREATE TABLE UniqueUsers " +
                "( " +
                    "Username TEXT NULL," +
                    "SID TEXT NULL," +
                    "SIDType TEXT NULL" +
                ");");
        }
        #endregion

        #region Agent Events Metadata Command
        private SQLiteCommand InsertAgentEventsMetadataCommand { get { if (!CommandLookup.ContainsKey("InsertAgentEventsMetadataCommand")) InitializeInsertAgentEventsMetadataCommand(); return CommandLookup["InsertAgentEventsMetadataCommand"]; } }
        private void InitializeInsertAgentEventsMetadataCommand()
        {
            if (Connection == null)
                return;
            SQLiteCommand command = Connection.CreateCommand();
            // ID is left out of the column list. In the table built by ClearAgentEventsMetadata,
            // ID is INTEGER PRIMARY KEY, and SQLite assigns such a column itself when no value is
            // given.
            command.CommandText = "INSERT INTO AgentEventsMetadata " +
                "( EventType, HasEvents, EarliestEvent, LatestEvent ) " +
                "VALUES " +
                " ( @event, @hasevents, @earliest, @latest );";
            command.Parameters.Add(new SQLiteParameter("@event"));
            command.Parameters.Add(new SQLiteParameter("@hasevents"));
            command.Parameters.Add(new SQLiteParameter("@earliest"));
            command.Parameters.Add(new SQLiteParameter("@latest"));
            CommandLookup.Add("InsertAgentEventsMetadataCommand", command);
        }
        /// <summary>
        /// The exists argument is stored in HasEvents, and earliest and latest go into the
        /// TIMESTAMP columns. A DateTime? without a value is passed as null.
        /// </summary>
        public void InsertAgentEventsMetadata(string eventType = null, bool? exists = null, DateTime? earliest = null, DateTime? latest = null)
        {
            InsertAgentEventsMetadataCommand.Parameters["@event"].Value = eventType;
            InsertAgentEventsMetadataCommand.Parameters["@hasevents"].Value = exists;
            InsertAgentEventsMetadataCommand.Parameters["@earliest"].Value = earliest;
            InsertAgentEventsMetadataCommand.Parameters["@latest"].Value = latest;
            InsertAgentEventsMetadataCommand.ExecuteNonQuery();
        }
        public void ClearAgentEventsMetadata()
        {
            this.ExecuteNonQuery("DROP TABLE IF EXISTS AgentEventsMetadata;");
            // HasEvents and both timestamps are nullable, so a row can record an event type whose
            // presence or time range is unknown.
            this.ExecuteNonQuery("CREATE TABLE AgentEventsMetadata " +
                "( " +
                    "ID INTEGER NOT NULL PRIMARY KEY, " +
                    "EventType TEXT NULL, " +
                    "HasEvents BOOLEAN NULL, " +
                    "EarliestEvent TIMESTAMP NULL, " +
                    "LatestEvent TIMESTAMP NULL  " +
                ");");
        }
        #endregion

        #region RegistryTree Command
        private SQLiteCommand InsertRegistryTreeCommand { get { if (!CommandLookup.ContainsKey("InsertRegistryTreeCommand")) InitializeInsertRegistryTreeCommand(); return CommandLookup["InsertRegistryTreeCommand"]; } }
        private void InitializeInsertRegistryTreeCommand()
        {
            if (Connection == null)
                return;
            SQLiteCommand command = Connection.CreateCommand();
            // The caller supplies the node's ID and parent link. The insert method sets the
            // Selected, Displayed and Expanded columns itself instead of taking them from
            // arguments.
            command.CommandText = "INSERT INTO RegistryTree " +
                "( ID, Name, TreePath, HasChildren, Selected, Displayed, Expanded, ParentID, RegistryKeyID ) " +
                "VALUES " +
                " (@id, @name, @path, @haschildren, @selected, @displayed, @expanded, @parentid, @registryid );";
            command.Parameters.Add(new SQLiteParameter("@id"));
            command.Parameters.Add(new SQLiteParameter("@name"));
            command.Parameters.Add(new SQLiteParameter("@path"));
            command.Parameters.Add(new SQLiteParameter("@haschildren"));
            command.Parameters.Add(new SQLiteParameter("@selected"));
            command.Parameters.Add(new SQLiteParameter("@displayed"));
            command.Parameters.Add(new SQLiteParameter("@expanded"));
            command.Parameters.Add(new SQLiteParameter("@parentid"));
            command.Parameters.Add(new SQLiteParameter("@registryid"));
            CommandLookup.Add("InsertRegistryTreeCommand", command);
        }
        /// <summary>
        /// Inserts one registry tree node. A null id lets SQLite choose one, because ID is INTEGER
        /// PRIMARY KEY in the table that ClearRegistryTree creates.
        /// </summary>
        public void InsertRegistryTree(long? id = null, string name = null, string path = null, bool? hasChildren = null, long? parentId = null, long? registryId = null)
        {
            InsertRegistryTreeCommand.Parameters["@id"].Value = id;
            InsertRegistryTreeCommand.Parameters["@name"].Value = name;
            InsertRegistryTreeCommand.Parameters["@path"].Value = path;
            InsertRegistryTreeCommand.Parameters["@haschildren"].Value = hasChildren;
            // Selected and Displayed always start as false for a new node.
            InsertRegistryTreeCommand.Parameters["@selected"].Value = false;
            InsertRegistryTreeCommand.Parameters["@displayed"].Value = false;
            // Expanded is true only for a node without a parent: a null parentId gives true, and a
            // parentId of 3 gives false.
            InsertRegistryTreeCommand.Parameters["@expanded"].Value = (parentId == null);
            InsertRegistryTreeCommand.Parameters["@parentid"].Value = parentId;
            InsertRegistryTreeCommand.Parameters["@registryid"].Value = registryId;
            InsertRegistryTreeCommand.ExecuteNonQuery();
        }
        public void ClearRegistryTree()
        {
            this.ExecuteNonQuery("DROP TABLE IF EXISTS RegistryTree;");
            // When the referenced RegistryKeys row is deleted, this foreign key sets RegistryKeyID
            // to null instead of removing the tree row. SQLite applies the rule only when
            // foreign-key enforcement is on for the connection.
            this.ExecuteNonQuery("CREATE TABLE RegistryTree " +
                "( " +
                    "ID INTEGER NOT NULL PRIMARY KEY, " +
                    "Name TEXT NULL,"  +
                    "TreePath TEXT NULL," +
                    "HasChildren BOOLEAN NULL," +
                    "Selected BOOLEAN NULL," +
                    "Displayed BOOLEAN NULL," +
                    "Expanded BOOLEAN NULL," +
                    "ParentID INTEGER NULL," +
                    "RegistryKeyID INTEGER NULL ," +
                    "FOREIGN KEY (RegistryKeyID) REFERENCES RegistryKeys(ID) ON DELETE SET NULL" +
                ");");
        }
        #endregion
        #region DirectoryTree Command
        private SQLiteCommand InsertDirectoryTreeCommand { get { if (!CommandLookup.ContainsKey("InsertDirectoryTreeCommand")) InitializeInsertDirectoryTreeCommand(); return CommandLookup["InsertDirectoryTreeCommand"]; } }
        private void InitializeInsertDirectoryTreeCommand()
        {
            if (Connection == null)
                return;
            SQLiteCommand command = Connection.CreateCommand();
            // Uses the same column layout as the RegistryTree insert, with FileID in place of
            // RegistryKeyID.
            command.CommandText = "INSERT INTO DirectoryTree " +
                "( ID, Name, TreePath, HasChildren, Selected, Displayed, Expanded, ParentID, FileID ) " +
                "VALUES " +
                " (@id, @name, @path, @haschildren, @selected, @displayed, @expanded, @parentid, @fileid );";
            command.Parameters.Add(new SQLiteParameter("@id"));
            command.Parameters.Add(new SQLiteParameter("@name"));
            command.Parameters.Add(new SQLiteParameter("@path"));
            command.Parameters.Add(new SQLiteParameter("@haschildren"));
            command.Parameters.Add(new SQLiteParameter("@selected"));
            command.Parameters.Add(new SQLiteParameter("@displayed"));
            command.Parameters.Add(new SQLiteParameter("@expanded"));
            command.Parameters.Add(new SQLiteParameter("@parentid"));
            command.Parameters.Add(new SQLiteParameter("@fileid"));
            CommandLookup.Add("InsertDirectoryTreeCommand", command);
        }
        /// <summary>
        /// Mirrors InsertRegistryTree: Selected and Displayed start false, and Expanded is true
        /// only when parentId is null.
        /// </summary>
        public void InsertDirectoryTree(long? id = null, string name = null, string path = null, bool? hasChildren = null, long? parentId = null, long? fileId = null)
        {
            InsertDirectoryTreeCommand.Parameters["@id"].Value = id;
            InsertDirectoryTreeCommand.Parameters["@name"].Value = name;
            InsertDirectoryTreeCommand.Parameters["@path"].Value = path;
            InsertDirectoryTreeCommand.Parameters["@haschildren"].Value = hasChildren;
            InsertDirectoryTreeCommand.Parameters["@selected"].Value = false;
            InsertDirectoryTreeCommand.Parameters["@displayed"].Value = false;
            InsertDirectoryTreeCommand.Parameters["@expanded"].Value = (parentId == null);
            InsertDirectoryTreeCommand.Parameters["@parentid"].Value = parentId;
            InsertDirectoryTreeCommand.Parameters["@fileid"].Value = fileId;
            InsertDirectoryTreeCommand.ExecuteNonQuery();
        }
        public void ClearDirectoryTree()
        {
            this.ExecuteNonQuery("DROP TABLE IF EXISTS DirectoryTree;");
            // Same layout as RegistryTree, except that FileID references Files(ID) and is set to
            // null when that file row is deleted, subject to SQLite foreign-key enforcement.
            this.ExecuteNonQuery("CREATE TABLE DirectoryTree " +
                "( " +
                    "ID INTEGER NOT NULL PRIMARY KEY, " +
                    "Name TEXT NULL," +
                    "TreePath TEXT NULL," +
                    "HasChildren BOOLEAN NULL," +
                    "Selected BOOLEAN NULL," +
                    "Displayed BOOLEAN NULL," +
                    "Expanded BOOLEAN NULL," +
                    "ParentID INTEGER NULL," +
                    "FileID INTEGER NULL," +
                    "FOREIGN KEY (FileID) REFERENCES Files(ID) ON DELETE SET NULL" +
                ");");
        }
        #endregion

        #region HookTrustStatus Command
        private SQLiteCommand InsertHookTrustStatusCommand { get { if (!CommandLookup.ContainsKey("InsertHookTrustStatusCommand")) InitializeInsertHookTrustStatusCommand(); return CommandLookup["InsertHookTrustStatusCommand"]; } }
        private void InitializeInsertHookTrustStatusCommand()
        {
            if (Connection == null)
                return;
            SQLiteCommand command = Connection.CreateCommand();
            // ID is supplied from CurrentHookTrustStatusID, not left to SQLite, so the counter and
            // the table's keys stay in step.
            command.CommandText = "INSERT INTO HookTrustStatus " +
                "( ID, TrustStatus, HookID ) " +
                "VALUES " +
                " (@id, @trust, @hookid );";
            command.Parameters.Add(new SQLiteParameter("@id"));
            command.Parameters.Add(new SQLiteParameter("@trust"));
            command.Parameters.Add(new SQLiteParameter("@hookid"));
            CommandLookup.Add("InsertHookTrustStatusCommand", command);
        }
        /// <summary>
        /// Takes the ID from CurrentHookTrustStatusID before inserting. The ID is not returned, so
        /// callers cannot get the new row's key from this method.
        /// </summary>
        public void InsertHookTrustStatus(string trust = null, long? hookId = null)
        {
            long id = CurrentHookTrustStatusID = CurrentHookTrustStatusID + 1;
            InsertHookTrustStatusCommand.Parameters["@id"].Value = id;
            InsertHookTrustStatusCommand.Parameters["@trust"].Value = trust;
            InsertHookTrustStatusCommand.Parameters["@hookid"].Value = hookId;
            InsertHookTrustStatusCommand.ExecuteNonQuery();
        }
        public void ClearHookTrustStatus()
        {
            this.ExecuteNonQuery("DROP TABLE IF EXISTS HookTrustStatus;");
            // The HookID link to Hook(ID) is set to null rather than removing this row when that
            // hook is deleted, if foreign keys are enforced.
            this.ExecuteNonQuery("CREATE TABLE HookTrustStatus " +
                "( " +
                    "ID INTEGER NOT NULL PRIMARY KEY, " +
                    "TrustStatus TEXT NULL," +
                    "HookID INTEGER NULL," +
                    "FOREIGN KEY (HookID) REFERENCES Hook(ID) ON DELETE SET NULL" +
                ");");
        }
        #endregion

        #region DeviceTree Command
        private SQLiteCommand InsertDeviceTreeCommand { get { if (!CommandLookup.ContainsKey("InsertDeviceTreeCommand")) InitializeInsertDeviceTreeCommand(); return CommandLookup["InsertDeviceTreeCommand"]; } }
        private void InitializeInsertDeviceTreeCommand()
        {
            if (Connection == null)
                return;
            SQLiteCommand command = Connection.CreateCommand();
            // Each device row points at an item summary row through ItemSummaryID, which
            // InsertDeviceTree fills from the summary it writes first.
            command.CommandText = "INSERT INTO DeviceTree " +
                "( ID, Depth, HasChildren, DeviceType, Name, TrustStatus, DriverID, DeviceID, ItemSummaryID, Constituents ) " +
                "VALUES " +
                " (@id, @depth, @haschildren, @devicetype, @name, @truststatus, @driverid, @deviceid, @itemsummaryid, @constituents );";
            command.Parameters.Add(new SQLiteParameter("@id"));
            command.Parameters.Add(new SQLiteParameter("@depth"));
            command.Parameters.Add(new SQLiteParameter("@haschildren"));
            command.Parameters.Add(new SQLiteParameter("@devicetype"));
            command.Parameters.Add(new SQLiteParameter("@name"));
            command.Parameters.Add(new SQLiteParameter("@truststatus"));
            command.Parameters.Add(new SQLiteParameter("@driverid"));
            command.Parameters.Add(new SQLiteParameter("@deviceid"));
            command.Parameters.Add(new SQLiteParameter("@itemsummaryid"));
            command.Parameters.Add(new SQLiteParameter("@constituents"));
            CommandLookup.Add("InsertDeviceTreeCommand", command);
        }
        /// <summary>
        /// Requires a non-null summary despite the default, because InsertItemSummary reads its
        /// members. Writes two rows in order: the summary first, then the device row that
        /// references it.
        /// </summary>
        public void InsertDeviceTree(ItemSummary summary = null, long? depth = null, bool? haschildren = null, string devicetype = null,
            string name = null, string truststatus = null, long? driverid = null, long? deviceid = null, long? constituents = null)
        {
            // The device ID is reserved before the summary insert so it can be stored as the
            // summary's ItemID. With CurrentDeviceTreeID at 4 and CurrentItemSummaryID at 10, the
            // summary row gets ID 11 and ItemID 5, and the device row gets ID 5 with ItemSummaryID
            // 11.
            long id = CurrentDeviceTreeID = CurrentDeviceTreeID + 1;
            // This method does not wrap the two inserts in a transaction. If the device insert
            // below fails, this summary row stays unless a caller's transaction rolls it back.
            long summaryId = this.InsertItemSummary(id, summary);
            InsertDeviceTreeCommand.Parameters["@id"].Value = id;
            InsertDeviceTreeCommand.Parameters["@depth"].Value = depth;
            InsertDeviceTreeCommand.Parameters["@haschildren"].Value = haschildren;
            InsertDeviceTreeCommand.Parameters["@devicetype"].Value = devicetype;
            InsertDeviceTreeCommand.Parameters["@name"].Value = name;
            InsertDeviceTreeCommand.Parameters["@truststatus"].Value = truststatus;
            InsertDeviceTreeCommand.Parameters["@driverid"].Value = driverid;
            InsertDeviceTreeCommand.Parameters["@deviceid"].Value = deviceid;
            InsertDeviceTreeCommand.Parameters["@itemsummaryid"].Value = summaryId;
            InsertDeviceTreeCommand.Parameters["@constituents"].Value = constituents;
            // Every device parameter, including the summary link, was set above, so nothing from
            // the previous device row carries over.
            InsertDeviceTreeCommand.ExecuteNonQuery();
        }
        #endregion

        #endregion
    }
}
