using System;
using System.IO;
using BelbeVia;
using BelbeVia.Data;
using BelbeVia.Data.AuditData;
using Xunit;

namespace Security.Tests.BelbeVia
{
    /// <summary>Analysis session: create, open, close, and a load that fails is reported as an error.</summary>
    public class SessionTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "bv-session-" + Guid.NewGuid().ToString("N"));

        public SessionTests()
        {
            Directory.CreateDirectory(this.dir);
        }

        public void Dispose()
        {
            Directory.Delete(this.dir, true);
        }

        /// <summary>The database the program hands in cannot be opened (a locked file).</summary>
        private class LockedDatabaseFactory : IDatabaseInterfaceFactory
        {
            /// <summary>
            /// The load fails here. The other members throw NotSupportedException, so reaching any
            /// of them would fail the test with a different exception.
            /// </summary>
            public IDatabaseInterface GetDatabaseInterface() { throw new IOException("database is locked"); }
            public IAnalysisEngine GetAnalysisEngine() { throw new NotSupportedException(); }
            public IQueryUtil GetQueryUtil() { throw new NotSupportedException(); }
            public IQueryBuilder GetQueryBuilder() { throw new NotSupportedException(); }
        }

        /// <summary>Never reached: the load fails at the database first.</summary>
        private class UnusedAuditDataFactory : IAuditDataFactory
        {
            public IAuditInformation GetAuditInformationFromAuditLocation(string location) { throw new NotSupportedException(); }
            public IAuditInformation GetAuditInformationFromAuditLocation(string location, string memoryLocation, string acquisitionLocation, string sessionLocation, SourceAuditHandlingMethod auditHandling) { throw new NotSupportedException(); }
            public IAuditInformation GetAuditInformationFromDatabase(IDatabaseInterface database) { throw new NotSupportedException(); }
            public IDataUtility GetDataUtility() { throw new NotSupportedException(); }
            public IAuditDataLoader GetAuditDataLoader() { throw new NotSupportedException(); }
        }

        [Fact]
        public void CreateAndOpen_OpenOnlyExistingSessions()
        {
            string path = Path.Combine(this.dir, "case.mans");
            AnalysisSession created = AnalysisSession.Create(path);
            Assert.True(created.IsOpen);
            Assert.Equal(path, created.SessionLocation);
            // An empty path is refused.
            Assert.Throws<ApplicationException>(() => AnalysisSession.Create(""));

            // Create does not write the file, so opening the same path still fails until the file
            // exists.
            Assert.Throws<FileNotFoundException>(() => AnalysisSession.Open(path));
            // An empty file is enough to open; the session stays unloaded until a Load.
            File.WriteAllText(path, "");
            using (AnalysisSession opened = AnalysisSession.Open(path))
            {
                Assert.True(opened.IsOpen);
                Assert.False(opened.IsLoaded);
            }
        }

        /// <summary>The audit is copied into the session's Audits folder, then the database fails: the
        /// progress ends as Error (the state the load screen checks) and carries the exception.</summary>
        [Fact]
        public void LoadFromAuditLocation_CopiesAudit_ThenReportsFailureAsError()
        {
            string audit = Path.Combine(this.dir, "host1-audit");
            Directory.CreateDirectory(audit);
            File.WriteAllText(Path.Combine(audit, "w32system.xml"), "<itemList/>");
            AnalysisSession session = AnalysisSession.Create(Path.Combine(this.dir, "session", "case.mans"));
            // The session's folder is made only after Create has been given a path inside it.
            Directory.CreateDirectory(Path.Combine(this.dir, "session"));

            // With Copy, the audit folder lands under the session's Audits folder by its own name
            // and the source stays in place.
            session.LoadFromAuditLocation(audit, new LockedDatabaseFactory(), new UnusedAuditDataFactory(), SourceAuditHandlingMethod.Copy);

            Assert.True(File.Exists(Path.Combine(this.dir, "session", AnalysisSession.AuditDirName, "host1-audit", "w32system.xml")));
            Assert.True(File.Exists(Path.Combine(audit, "w32system.xml")));
            // The failure is reported through ProgressData, not thrown; Exception is the factory's
            // own exception.
            Assert.Equal(ProgressState.Failed, session.ProgressData.State);
            Assert.Equal("database is locked", session.ProgressData.Exception.Message);
            Assert.False(session.IsLoaded);
        }

        [Fact]
        public void Load_OfUnopenedSession_Throws_AndFailedOpenIsError()
        {
            string path = Path.Combine(this.dir, "case.mans");
            File.WriteAllText(path, "");
            AnalysisSession session = AnalysisSession.Open(path);
            // A failing load does not throw.
            session.Load(new LockedDatabaseFactory(), new UnusedAuditDataFactory());
            Assert.Equal(ProgressState.Failed, session.ProgressData.State);

            // Close without a database leaves the session open; the load refuses nothing else then.
            session.Close();
            Assert.True(session.IsOpen);
            // A session that was never opened throws ApplicationException, instead of reporting
            // through ProgressData as an opened session does.
            Assert.Throws<ApplicationException>(() => new AnalysisSession().Load(new LockedDatabaseFactory(), new UnusedAuditDataFactory()));
        }
    }
}
