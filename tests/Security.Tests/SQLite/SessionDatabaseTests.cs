using System;
using System.Data;
using System.IO;
using System.Linq;
using BelbeVia;
using BelbeVia.Data;
using BelbeVia.Data.SQLite;
using BelbeVia.UI.ViewModel;
using Xunit;

namespace Security.Tests.SQLite
{
    /// <summary>
    /// The session database: created from the shipped schema, filled through the inserts the loader
    /// calls, queried through the filter builders, reopened and upgraded, as AnalysisSession and the grids use it.
    /// </summary>
    public class SessionDatabaseTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "sqlite-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string location;

        public SessionDatabaseTests()
        {
            Directory.CreateDirectory(dir);
            location = Path.Combine(dir, "session.mans");
        }

        public void Dispose()
        {
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        private static SQLiteDatabase NewDatabase()
        {
            return (SQLiteDatabase)new SQLiteFactory().GetDatabaseInterface();
        }

        /// <summary>
        /// Two processes and one URL history entry, as the loader stores them; returns the open database.
        /// </summary>
        private SQLiteDatabase CreateFilledSession()
        {
            var db = NewDatabase();
            db.Open(location, true);
            db.BeginTransaction();
            db.InsertProcess(new SQLiteDatabase.ItemSummary { AuditType = AuditType.Processes, Summary1 = "System" },
                pid: 4, name: "System", path: @"C:\Windows\System32", starttime: new DateTime(2020, 1, 1, 8, 0, 0));
            db.InsertProcess(new SQLiteDatabase.ItemSummary { AuditType = AuditType.Processes, Summary1 = "evil.exe" },
                pid: 666, parentPid: 4, name: "evil.exe", path: @"C:\Temp\my_tools", starttime: new DateTime(2020, 1, 1, 9, 0, 0));
            db.InsertURLHistoryItem(new SQLiteDatabase.ItemSummary { AuditType = AuditType.URLHistory, Summary1 = "http://example.test/" },
                browsername: "TestBrowser", url: "http://example.test/", lastvisitdate: new DateTime(2020, 1, 1, 10, 0, 0), visitcount: 3);
            db.CommitTransaction();
            return db;
        }

        [Fact]
        public void NewSession_StoresRowsSummariesAndTimeline_AndFiltersThem()
        {
            using (var db = CreateFilledSession())
            {
                Assert.Equal(new Version("2.0.4.0"), db.Version);
                Assert.Equal(2L, db.ExecuteScalar("SELECT COUNT(*) FROM Processes"));
                Assert.Equal(1L, db.ExecuteScalar("SELECT COUNT(*) FROM URLHistory"));
                Assert.Equal(3L, db.ExecuteScalar("SELECT COUNT(*) FROM ItemSummaries"));
                Assert.Equal("URLHistory/LastVisitDate", db.ExecuteScalar(
                    "SELECT t.EventType FROM TimelineItems t JOIN ItemSummaries s ON s.ID = t.ItemSummaryID WHERE s.AuditType = 'URLHistory'"));

                // a grid's filter through the query util, into a cached query table
                QueryParameter[] parameters;
                var filter = new SimpleFilterSpec { FilterField = "ProcessName", FilterOperator = FilterOperator.Like, FilterValue = "evil" };
                var query = new SQLiteQueryUtil().BuildCacheQuery("SELECT * FROM Processes %WHERE CLAUSE% %SORT CLAUSE%", null, filter, out parameters);
                var cacheTable = db.FindOrCreateCachedQueryTable(query, query, null, parameters);
                var rows = db.ExecuteQuery("SELECT * FROM " + cacheTable).Tables[0].Rows;
                Assert.Single(rows);
                Assert.Equal(666L, Convert.ToInt64(rows[0]["PID"]));

                // an equality filter on a value holding a LIKE wildcard character
                filter = new SimpleFilterSpec { FilterField = "Path", FilterOperator = FilterOperator.Equal, FilterValue = @"C:\Temp\my_tools" };
                query = new SQLiteQueryUtil().BuildCountQuery("SELECT COUNT(*) FROM Processes %WHERE CLAUSE%", filter, out parameters);
                Assert.Equal(1L, db.ExecuteScalar(query, parameters));

                // and through the query builder that VirtualizedGridViewModel takes from the factory
                var builder = new SQLiteFactory().GetQueryBuilder();
                builder.DefaultCountQuery = "SELECT COUNT(*) FROM Processes %WHERE CLAUSE%";
                var spec = new FilterSpec { FilterField = "PID", FilterOperator = FilterOperator.Equal, FilterValue = 666L };
                var count = builder.BuildCountQuery(spec, out parameters);
                Assert.Equal(1L, db.ExecuteScalar(count, parameters));
            }
        }

        [Fact]
        public void OrFilterOfTheTagsNode_AndTheUnknownAgentEventsQuery_FindTheirRows()
        {
            using (var db = CreateFilledSession())
            {
                db.BeginTransaction();
                long unknown = db.InsertUnknownAgentEventItem(new SQLiteDatabase.ItemSummary { AuditType = AuditType.UnknownAgentEvents,
                    Summary1 = "fooEvent (Unrecognized type)" }, new DateTime(2020, 1, 1), "unknownEvent");
                db.InsertProcessAgentEventItem(new SQLiteDatabase.ItemSummary { AuditType = AuditType.ProcessAgentEvents }, new DateTime(2020, 1, 1), "processEvent", 4);
                db.CommitTransaction();
                var tags = new TagManager { Database = db };
                tags.CreateOrUpdateTagRelation(null, AuditType.Processes, 2, null, 2);
                tags.CreateOrUpdateTagRelation(null, AuditType.URLHistory, null, "seen", 3);

                // TagAuditTypeFactory's filter (the factories hold WPF resources, which Mono lacks): Comment set
                // OR (Tag > 0 AND Tag set), into a cached query table.
                var tagged = new ComplexFilterSpec { FilterCondition = FilterCondition.OR };
                var tag = new ComplexFilterSpec { FilterCondition = FilterCondition.AND };
                tag.Filters.Add(new SimpleFilterSpec { FilterField = "Tag", FilterOperator = FilterOperator.GreaterThan, FilterValue = 0 });
                tag.Filters.Add(new SimpleFilterSpec { FilterField = "Tag", FilterOperator = FilterOperator.NotNull });
                tagged.Filters.Add(new SimpleFilterSpec { FilterField = "Comment", FilterOperator = FilterOperator.NotNull });
                tagged.Filters.Add(tag);
                QueryParameter[] parameters;
                var query = new SQLiteQueryUtil().BuildCacheQuery("SELECT DISTINCT(master.ID) as MasterID FROM ItemSummaries master %WHERE CLAUSE% %SORT CLAUSE%;",
                    null, tagged, out parameters);
                var rows = db.ExecuteQuery("SELECT MasterID FROM " + db.FindOrCreateCachedQueryTable(query, query, null, parameters) + " ORDER BY MasterID").Tables[0].Rows;
                Assert.Equal(new long[] { 2, 3 }, rows.Cast<DataRow>().Select(row => Convert.ToInt64(row["MasterID"])).ToArray());

                // UnknownAgentEventsAuditTypeFactory's details query, for the grid's row.
                var details = db.ExecuteQueryFirstRowOnly("SELECT EventTimeStamp, Tag, Summary1 AS 'EventType' from AgentEvents ae INNER JOIN ItemSummaries itsm " +
                    "ON ItemSummaryID = itsm.ID WHERE AuditType = 'UnknownAgentEvents' AND ItemID = @RowID", new QueryParameter("@RowID", unknown));
                Assert.Equal("fooEvent (Unrecognized type)", details["EventType"]);
            }
        }

        [Fact]
        public void SameItemTwice_SecondSummaryIsFlaggedDuplicate()
        {
            using (var db = NewDatabase())
            {
                db.Open(location, true);
                db.BeginTransaction();
                for (int i = 0; i < 2; i++)
                {
                    db.InsertProcess(new SQLiteDatabase.ItemSummary { AuditType = AuditType.Processes }, pid: 4, name: "System", path: @"C:\Windows");
                }
                db.CommitTransaction();
                Assert.Equal(2L, db.ExecuteScalar("SELECT COUNT(*) FROM Processes"));
                Assert.Equal(1L, db.ExecuteScalar("SELECT COUNT(*) FROM ItemSummaries WHERE IsDuplicate"));
            }
        }

        [Fact]
        public void ItemsDifferingOnlyInNonAsciiLetters_AreNotDuplicates()
        {
            using (var db = NewDatabase())
            {
                db.Open(location, true);
                db.BeginTransaction();
                db.InsertProcess(new SQLiteDatabase.ItemSummary { AuditType = AuditType.Processes }, pid: 4, name: "café.exe", path: @"C:\Windows");
                db.InsertProcess(new SQLiteDatabase.ItemSummary { AuditType = AuditType.Processes }, pid: 4, name: "cafè.exe", path: @"C:\Windows");
                db.CommitTransaction();
                Assert.Equal(0L, db.ExecuteScalar("SELECT COUNT(*) FROM ItemSummaries WHERE IsDuplicate"));
            }
        }

        [Fact]
        public void Probe_TellsASessionFromAnotherFile()
        {
            CreateFilledSession().Close();
            var text = Path.Combine(dir, "notes.txt");
            File.WriteAllText(text, "not a session database, only some text long enough to fill a page header");
            Assert.True(NewDatabase().IsDatabaseFile(location));
            Assert.False(NewDatabase().IsDatabaseFile(text));
        }

        [Fact]
        public void PostLoadAnalyses_BuildProcessAndRegistryTrees()
        {
            using (var db = CreateFilledSession())
            {
                db.BeginTransaction();
                db.InsertRegistryKey(new SQLiteDatabase.ItemSummary { AuditType = AuditType.Registry }, hive: "HKLM",
                    keypath: @"SOFTWARE\Run", path: @"HKLM\SOFTWARE\Run\evil", valuename: "evil", registrytype: "REG_SZ");
                db.CommitTransaction();

                // as the program runs them after a load: the engine from the factory, on the session's database
                var engine = new SQLiteFactory().GetAnalysisEngine();
                engine.DatabaseInterface = db;
                engine.CreateProcessTree();
                engine.CreateRegistryTree();

                Assert.Equal("System:0 evil.exe:1", db.ExecuteScalar(
                    "SELECT group_concat(p.ProcessName || ':' || t.Depth, ' ') FROM ProcessTree t JOIN Processes p ON p.ID = t.ProcessID ORDER BY t.Depth"));
                Assert.Equal(@"HKLM HKLM\SOFTWARE HKLM\SOFTWARE\Run HKLM\SOFTWARE\Run\evil",
                    db.ExecuteScalar("SELECT group_concat(TreePath, ' ') FROM RegistryTree"));
            }
        }

        [Fact]
        public void CustomSqlFunction_RunsInAQuery()
        {
            using (var db = CreateFilledSession())
            {
                Assert.Equal(1L, db.ExecuteScalar("SELECT COUNT(*) FROM Processes WHERE ProcessName REGEXP @pattern",
                    new QueryParameter("@pattern", @"^ev.l\.exe$")));
            }
        }

        [Fact]
        public void RegexFilter_ThroughTheGridsQueryBuilder_MatchesThePattern()
        {
            using (var db = CreateFilledSession())
            {
                var builder = new SQLiteFactory().GetQueryBuilder();
                builder.DefaultCountQuery = "SELECT COUNT(*) FROM Processes %WHERE CLAUSE%";
                QueryParameter[] parameters;
                var count = builder.BuildCountQuery(new FilterSpec { FilterField = "ProcessName", FilterOperator = FilterOperator.Regex, FilterValue = @"^ev.l\.exe$" }, out parameters);
                Assert.Equal(1L, db.ExecuteScalar(count, parameters));
            }
        }

        [Fact]
        public void StartsWithFilter_ThroughBothQueryBuilders_MatchesAValueEqualToTheOperand()
        {
            using (var db = CreateFilledSession())
            {
                var builder = new SQLiteFactory().GetQueryBuilder();
                builder.DefaultCountQuery = "SELECT COUNT(*) FROM Processes %WHERE CLAUSE%";
                QueryParameter[] parameters;
                var count = builder.BuildCountQuery(new FilterSpec { FilterField = "ProcessName", FilterOperator = FilterOperator.StartsWith, FilterValue = "evil.exe" }, out parameters);
                Assert.Equal(1L, db.ExecuteScalar(count, parameters));

                var filter = new SimpleFilterSpec { FilterField = "ProcessName", FilterOperator = FilterOperator.StartsWith, FilterValue = "evil.exe" };
                count = new SQLiteQueryUtil().BuildCountQuery("SELECT COUNT(*) FROM Processes %WHERE CLAUSE%", filter, out parameters);
                Assert.Equal(1L, db.ExecuteScalar(count, parameters));
            }
        }

        [Fact]
        public void SavedSession_ReopensWithoutUpgrade_AndKeepsAddingRows()
        {
            CreateFilledSession().Close();

            var db = NewDatabase();
            Assert.False(db.IsUpgradeRequired(location));
            db.Open(location);
            Assert.True(db.IsExpectedVersion);
            // the summary counter goes on from the stored rows
            db.InsertHiveItem(new SQLiteDatabase.ItemSummary { AuditType = AuditType.Hives }, "SYSTEM", @"HKLM\SYSTEM");
            Assert.Equal(4L, db.ExecuteScalar("SELECT MAX(ID) FROM ItemSummaries"));
            db.Close();
        }

        /// <summary>
        /// A database of the previous schema version (2.0.3.0): the new schema less what the 2.0.3 to 2.0.4 step adds.
        /// </summary>
        private void MakePreviousVersion(bool keepParentPid)
        {
            using (var db = CreateFilledSession())
            {
                foreach (var table in new[] { "ProcessAgentEvents", "UrlMonitorAgentEvents", "Alerts", "IOCAlerts", "IOCData", "EXDAlertAgentEvents",
                    "EXDAnalysisDetails", "AlertConditions", "AlertConditionRelations", "ConditionThreatRelations", "AlertTests", "Threats" })
                {
                    db.ExecuteNonQuery("DROP TABLE " + table);
                }
                db.ExecuteNonQuery("ALTER TABLE SessionInformation DROP COLUMN ApplianceUri");
                if (!keepParentPid)
                {
                    db.ExecuteNonQuery("ALTER TABLE ImageLoadAgentEvents DROP COLUMN ParentPID");
                }
                db.SetDatabaseVersion(new Version("2.0.3.0"));
                db.Close();
            }
        }

        [Fact]
        public void PreviousVersion_IsUpgradedToCurrent()
        {
            MakePreviousVersion(false);

            // as AnalysisSession.Load does it
            IDatabaseInterface db = new SQLiteFactory().GetDatabaseInterface();
            Assert.True(db.IsUpgradeRequired(location));
            db.Open(location);
            Assert.False(db.IsExpectedVersion);
            Assert.True(db.SupportsUpgrade);
            Assert.True(db.Upgrade());
            Assert.Equal(new Version("2.0.4.0"), db.Version);
            Assert.Equal(0L, db.ExecuteScalar("SELECT COUNT(*) FROM Alerts"));
            Assert.Equal(2L, db.ExecuteScalar("SELECT COUNT(*) FROM Processes"));
            Assert.False(File.Exists(location + ".bak"));
            db.Close();
        }

        [Fact]
        public void OldUsers_AreAllMovedToTheNewSchema()
        {
            // a 1.1.9 session's users: alice has two item tags, bob only a tag on a timeline entry
            using (var db = NewDatabase())
            {
                db.Open(location, true);
                db.ExecuteNonQuery("DROP TABLE Users");
                db.ExecuteNonQuery("CREATE TABLE UserAccounts (ID INTEGER PRIMARY KEY, RowId TEXT, Description TEXT, Disabled BOOLEAN, FullName TEXT, " +
                    "GroupNames TEXT, HomeDirectory TEXT, LastLogin TIMESTAMP, LockedOut BOOLEAN, PasswordRequired BOOLEAN, ScriptPath TEXT, SID TEXT, " +
                    "SIDType TEXT, Username TEXT, UserPasswordAge TEXT)");
                db.ExecuteNonQuery("CREATE TABLE TagRelations (ID INTEGER PRIMARY KEY, Tag INTEGER, Comment TEXT, UserId INTEGER, TimelineId INTEGER)");
                db.ExecuteNonQuery("CREATE TABLE TimeRelations (ID INTEGER PRIMARY KEY, RelatedColumn TEXT, RelatedValue TIMESTAMP, UserId INTEGER)");
                db.ExecuteNonQuery("INSERT INTO UserAccounts (ID, Username) VALUES (1, 'alice'), (2, 'bob')");
                db.ExecuteNonQuery("INSERT INTO TagRelations (Tag, Comment, UserId, TimelineId) VALUES (1, 'seen', 1, NULL), (2, 'again', 1, NULL), (3, 'late', 2, 7)");

                new SQLiteDatabaseTransitionHelper(db).TransitionUsers();
                Assert.Equal("alice bob", db.ExecuteScalar("SELECT group_concat(Username, ' ') FROM (SELECT Username FROM Users ORDER BY ID)"));
            }
        }

        [Fact]
        public void FailedUpgrade_RestoresTheBackup()
        {
            // ParentPID already there: the 2.0.3 to 2.0.4 step fails and rolls back
            MakePreviousVersion(true);

            var db = NewDatabase();
            db.Open(location);
            Assert.False(db.Upgrade());
            Assert.False(File.Exists(location + ".bak"));
            db.Close();

            db = NewDatabase();
            db.Open(location);
            Assert.Equal(new Version("2.0.3.0"), db.Version);
            db.Close();
        }
    }
}
