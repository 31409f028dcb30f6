using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelbeVia;
using BelbeVia.Data;
using BelbeVia.Data.SQLite;
using ElleRia.Utils;
using Xunit;

namespace Security.Tests.Engines
{
    /// <summary>
    /// The analysis engines over a session database the test fills, reached as the
    /// program reaches them: SQLiteFactory's analysis engine bound to the session database. The
    /// engine loads the per-user whitelist, which the whitelist test replaces and resets.
    /// </summary>
    [Collection("BelbeVia user data")]
    public class EngineTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "EngineTests-" + Guid.NewGuid().ToString("N"));
        private readonly IDatabaseInterface database;

        public EngineTests()
        {
            Directory.CreateDirectory(folder);
            database = new SQLiteFactory().GetDatabaseInterface();
            database.Open(Path.Combine(folder, "session.mans"), true);
        }

        public void Dispose()
        {
            database.Close();
            database.Dispose();
            try
            {
                Directory.Delete(folder, true);
            }
            catch (IOException)
            {
            }
        }

        private SQLiteAnalysisEngine CreateAnalysisEngine()
        {
            var engine = (SQLiteAnalysisEngine)new SQLiteFactory().GetAnalysisEngine();
            engine.DatabaseInterface = database;
            return engine;
        }

        private void Execute(string sql, params object[] values)
        {
            database.ExecuteNonQuery(sql, values.Select((value, i) => new QueryParameter("@p" + i, value)).ToArray());
        }

        private long Scalar(string sql, params object[] values)
        {
            return Convert.ToInt64(database.ExecuteScalar(sql, values.Select((value, i) => new QueryParameter("@p" + i, value)).ToArray()));
        }

        [Fact]
        public void Md5WhitelistingMarksOnlyTheWhitelistedMd5()
        {
            const string known = "0cc175b9c0f1b6a831c399e269772661";
            const string unknown = "92eb5ffee6ae2fec3ad71c777531578f";
            Execute("INSERT INTO Files (ID, FullPath, MD5) VALUES (1, 'C:\\a.exe', @p0), (2, 'C:\\b.exe', @p1);", known, unknown);

            SQLiteAnalysisEngine engine = CreateAnalysisEngine();
            IWhitelistingEngine whitelist = engine.WhitelistingEngine.Whitelist;
            string list = Path.Combine(folder, "whitelist.txt");
            File.WriteAllText(list, known + Environment.NewLine);
            whitelist.ImportWhitelistFromFile(list, true);
            try
            {
                Assert.False(engine.WhitelistingEngine.IsMD5WhitelistingUpToDate());

                engine.PerformMD5Whitelisting();

                Assert.Equal(1, Scalar("SELECT IsMD5InWhitelist FROM Files WHERE ID = 1;"));
                Assert.Equal(0, Scalar("SELECT IsMD5InWhitelist FROM Files WHERE ID = 2;"));
                Assert.True(engine.WhitelistingEngine.IsMD5WhitelistingUpToDate());
                Assert.True(engine.IsAnalysisCompleted(AnalysisType.MD5Whitelisting));
            }
            finally
            {
                whitelist.ResetToDefaults();
            }
        }

        /// <summary>
        /// Two svchost processes: one where the rule expects it, one elsewhere with a module no other
        /// process loads and that has no signature.
        /// </summary>
        private SQLiteAnalysisEngine CreateEngineWithTwoProcesses()
        {
            Execute(@"INSERT INTO Processes (ID, PID, ParentPID, Username, Path, ProcessName, Arguments) VALUES
                (1, 100, 4, 'NT AUTHORITY\SYSTEM', 'C:\Windows\System32', 'svchost.exe', 'svchost.exe -k netsvcs'),
                (2, 200, 4, 'bob', 'C:\Users\bob\AppData', 'svchost.exe', 'svchost.exe');");
            Execute(@"INSERT INTO ProcessSections (ID, SectionName, Mapped, Injected, SignatureExists, SignatureVerified, ProcessID) VALUES
                (1, 'C:\Windows\System32\ntdll.dll', 1, 0, 1, 1, 1),
                (2, 'C:\Windows\System32\ntdll.dll', 1, 0, 1, 1, 2),
                (3, 'C:\Users\bob\AppData\evil.dll', 1, 0, 0, 0, 2);");

            SQLiteAnalysisEngine engine = CreateAnalysisEngine();
            MalwareRatingIndexRulesConfiguration configuration = engine.MRIConfiguration;
            configuration.Rules.Clear();
            configuration.Rules.Add(new ExpectedPathForProcessRule() { ProcessName = "svchost.exe", ExpectedPath = @"C:\Windows\System32" });
            configuration.ImplicitTrustThreshold = 0.75;
            configuration.FindLoadOrderIssues = false;
            configuration.FindUnmappedProcesses = false;
            configuration.FindProcessesStartedByCommandShell = false;
            return engine;
        }

        private long Score(long processId)
        {
            return Scalar("SELECT Score FROM MRIScores WHERE ProcessID = @p0;", processId);
        }

        [Fact]
        public void MalwareRatingIndexScoresProcessesAndFollowsARuleChange()
        {
            SQLiteAnalysisEngine engine = CreateEngineWithTwoProcesses();

            engine.CalculateMalwareRatingIndex(false);

            Assert.Equal(0, Score(1));
            Assert.Equal(35, Score(2));
            Assert.Equal(TrustStatus.ImplicitlyTrusted.ToString(), database.ExecuteScalar("SELECT TrustStatus FROM MRISections WHERE ProcessSectionID = 2;"));
            Assert.Equal(TrustStatus.NoDigSigAvailable.ToString(), database.ExecuteScalar("SELECT TrustStatus FROM MRISections WHERE ProcessSectionID = 3;"));

            engine.MRIConfiguration.Rules.Add(new ExpectedPathForProcessRule() { ProcessName = "svchost.exe", ExpectedPath = @"C:\Users\bob\AppData" });
            engine.CalculateMalwareRatingIndex(false);
            Assert.Equal(35, Score(2));

            engine.CalculateMalwareRatingIndex(true);
            Assert.Equal(5, Score(2));
            Assert.Equal(2, Scalar("SELECT COUNT(*) FROM MRIScores;"));
            Assert.True(engine.IsAnalysisCompleted(AnalysisType.MRIScoring));
        }

        [Fact]
        public void MalwareRatingIndexThatFailsKeepsTheEarlierScores()
        {
            SQLiteAnalysisEngine engine = CreateEngineWithTwoProcesses();
            engine.CalculateMalwareRatingIndex(false);
            engine.MRIConfiguration.Rules.Add(new IgnoredSectionRule() { IgnoredSection = @"C:\Program Files (x86)\*", IsRegex = true });

            Assert.Throws<ArgumentException>(() => engine.CalculateMalwareRatingIndex(true));
            Assert.Equal(35, Score(2));
        }

        [Fact]
        public void MalwareRatingIndexRulesAndOptionsEachAddTheirHit()
        {
            Execute(@"INSERT INTO Processes (ID, PID, ParentPID, Path, ProcessName) VALUES
                (1, 10, 4, 'C:\Windows\System32', 'cmd.exe'), (2, 20, 10, 'C:\Temp', 'evil.exe'), (3, 30, 4, 'C:\Windows', 'note.exe');");
            Execute(@"INSERT INTO ProcessSections (ID, SectionName, Mapped, SignatureExists, SignatureVerified, CertificateSubject, ProcessID) VALUES
                (1, 'C:\Windows\System32\cmd.exe', 1, 1, 1, 'Microsoft Windows', 1), (2, 'C:\Windows\System32\ws2_32.dll', 1, 1, 1, 'Microsoft Windows', 1),
                (3, 'C:\Windows\note.exe', 1, 1, 1, 'Microsoft Windows', 3), (4, 'C:\Windows\System32\ws2_32.dll', 1, 1, 1, 'Microsoft Windows', 3),
                (5, 'C:\Temp\ws2_32.dll', 1, 0, 0, NULL, 2);");
            Execute("INSERT INTO PEInfos (ID, ProcessSectionID) VALUES (1, 5);");
            Execute("INSERT INTO PEInfoModuleImports (ID, Import, PEInfoID) VALUES (1, 'VirtualAllocEx', 1), (2, 'WriteProcessMemory', 1);");
            Execute(@"INSERT INTO ProcessHandles (ID, HandleName, HandleType, ProcessID) VALUES (1, '\Device\Harddisk0\DR0', 'File', 2), (2, '\Device\Afd', 'File', 1);");

            SQLiteAnalysisEngine engine = CreateAnalysisEngine();
            MalwareRatingIndexRulesConfiguration configuration = engine.MRIConfiguration;
            configuration.Rules.Clear();
            configuration.Rules.Add(new TrustedSignerRule() { TrustedSigner = "Microsoft Windows" });
            configuration.Rules.Add(new SuspiciousImportPackageRule() { Description = "injection", SuspiciousImports = new List<string>() { "VirtualAllocEx", "WriteProcessMemory" } });
            configuration.Rules.Add(new SuspiciousHandleRule() { Description = "disk", SuspiciousHandleRegex = @"\\Device\\Harddisk\d+\\DR\d+", SuspiciousHandleType = "File" });
            configuration.ImplicitTrustThreshold = 0.75;
            configuration.FindLoadOrderIssues = true;
            configuration.FindUnmappedProcesses = true;
            configuration.FindProcessesStartedByCommandShell = true;

            engine.CalculateMalwareRatingIndex(false);

            var hits = database.ExecuteQueryEnumerable("SELECT HitType FROM MRIHits WHERE ProcessID = 2 ORDER BY HitType;").Select(row => (string)row[0]);
            Assert.Equal(new[] { MalwareRatingIndexEngine.HitTypeLoadOrder, MalwareRatingIndexEngine.HitTypeStartedByCommandShell, MalwareRatingIndexEngine.HitTypeSuspiciousHandle,
                                 MalwareRatingIndexEngine.HitTypeSuspiciousImports, MalwareRatingIndexEngine.HitTypeUnmappedProcess }, hits);
            Assert.Equal(0, Scalar("SELECT COUNT(*) FROM MRIHits WHERE ProcessID <> 2;"));
            Assert.Equal(new long[] { 0, 100, 0 }, new[] { Score(1), Score(2), Score(3) });
            Assert.Equal(TrustStatus.Untrusted.ToString(), database.ExecuteScalar("SELECT TrustStatus FROM MRIHandles WHERE MRIHandleName LIKE '%DR0';"));
        }

        [Fact]
        public void MalwareRatingIndexReportOfAProcess()
        {
            SQLiteAnalysisEngine engine = CreateEngineWithTwoProcesses();
            engine.CalculateMalwareRatingIndex(false);

            MalwareRatingIndexReport report = engine.MRIEngine.GetReportForPid(200);

            Assert.Equal(2, report.ProcessID);
            Assert.Equal(35, report.Score);
            MalwareRatingIndexProcessScoreEntry hit = Assert.Single(report.ProcessScoreEntries);
            Assert.Equal(MalwareRatingIndexEngine.HitTypeUnexpectedPath, hit.HitType);
            Assert.Equal(30, hit.ScoreModifier);
            Assert.Contains(@"C:\Users\bob\AppData", hit.Description);
            Assert.Equal(new[] { 5.0, 0.0 }, report.ModuleScoreEntries.Select(module => module.ScoreModifier));
            Assert.Null(engine.MRIEngine.GetReportForPid(999));
        }

        [Fact]
        public void MalwareRatingIndexRulesSurviveSaveAndReset()
        {
            string path = Path.Combine(folder, "rules.xml");
            File.Copy(AssemblyUtils.GetPathRelativeToApplication("./Configuration/DefaultMalwareRatingIndexConfiguration.xml"), path);
            MalwareRatingIndexRulesConfiguration configuration = MalwareRatingIndexRulesConfiguration.OpenMalwareRatingIndexConfiguration(path);
            int defaults = configuration.Rules.Count;
            var added = new MriRule[]
            {
                new ExpectedPathForProcessRule() { ProcessName = "a.exe", ExpectedPath = @"C:" },
                new ExpectedUserForProcessRule() { ProcessName = "a.exe", ExpectedUser = "bob" },
                new ExpectedArgumentForProcessRule() { ProcessName = "a.exe", ExpectedArgument = "-x" },
                new SuspiciousImportPackageRule() { Description = "pack", SuspiciousImports = new List<string>() { "A", "B" } },
                new SuspiciousHandleRule() { Description = "handle", SuspiciousHandleRegex = "^x$", Process = "a.exe" },
                new TrustedSignerRule() { TrustedSigner = "Signer" },
                new IgnoredSectionRule() { IgnoredSection = "x.dll", IsRegex = true, Deleted = true }
            };
            configuration.Rules.AddRange(added);
            configuration.ImplicitTrustThreshold = 0.5;
            configuration.SaveConfiguration();

            MalwareRatingIndexRulesConfiguration reopened = MalwareRatingIndexRulesConfiguration.OpenMalwareRatingIndexConfiguration(path);
            Assert.Equal(0.5, reopened.ImplicitTrustThreshold);
            Assert.Equal(added, reopened.Rules.Skip(defaults));

            reopened.ResetToDefaults();
            reopened.SaveConfiguration();
            Assert.Equal(defaults, MalwareRatingIndexRulesConfiguration.OpenMalwareRatingIndexConfiguration(path).Rules.Count);
        }

        [Fact]
        public void DeviceTreeThatFailsIsReportedAndNotMarkedCompleted()
        {
            Execute("INSERT INTO Drivers (ID, DriverName, Constituents) VALUES (1, 'evil.sys', NULL);");
            SQLiteAnalysisEngine engine = CreateAnalysisEngine();

            Assert.Throws<InvalidCastException>(() => engine.CreateDeviceTree());
            Assert.False(engine.IsAnalysisCompleted(AnalysisType.DeviceTree));
        }

        [Fact]
        public void ProcessTreeWithAReusedPidInItsOwnLineIsBuiltOnce()
        {
            // PID 10 is reused by a grandchild of the first process 10
            var db = (SQLiteDatabase)database;
            db.BeginTransaction();
            db.InsertProcess(new SQLiteDatabase.ItemSummary { AuditType = AuditType.Processes }, pid: 10, parentPid: 4, name: "a.exe");
            db.InsertProcess(new SQLiteDatabase.ItemSummary { AuditType = AuditType.Processes }, pid: 20, parentPid: 10, name: "b.exe");
            db.InsertProcess(new SQLiteDatabase.ItemSummary { AuditType = AuditType.Processes }, pid: 10, parentPid: 20, name: "c.exe");
            db.CommitTransaction();

            CreateAnalysisEngine().CreateProcessTree();

            Assert.Equal("a.exe:0 b.exe:1 c.exe:2", database.ExecuteScalar(
                "SELECT group_concat(p.ProcessName || ':' || t.Depth, ' ') FROM (SELECT * FROM ProcessTree ORDER BY ID) t JOIN Processes p ON p.ID = t.ProcessID"));
        }

        [Fact]
        public void IocReportsOfASessionAreKeptInTheSession()
        {
            var report = new IOCFinderReport() { Title = "First", Created = new DateTime(2026, 1, 2), IocDirectoryLocation = @"C:\iocs" };
            report.AddSummary(new IOCHitSummary() { IocPath = @"C:\iocs\a.ioc", Count = 3 });

            var manager = new IOCReportManager() { Database = database };
            Assert.Empty(manager.Reports);
            manager.AddReport(report);

            var reopened = new IOCReportManager() { Database = database };
            IOCFinderReport listed = Assert.Single(reopened.Reports);
            Assert.Equal("First", listed.Title);
            Assert.Equal(new DateTime(2026, 1, 2), listed.Created);
            IOCHitSummary summary = Assert.Single(listed.HitSummaries);
            Assert.Equal(@"C:\iocs\a.ioc", summary.IocPath);
            Assert.Equal(3, summary.Count);
        }
    }
}
