using System.Data;
using System.Diagnostics;
using System.IO;
using BelbeVia;
using BelbeVia.Data;
using BelbeVia.Data.AuditData;
using BelbeVia.Data.SQLite;
using Xunit;

namespace Security.Tests.Outside
{
    /// <summary>
    /// Collect from this computer with the collector agent (its stand-in), started through the proxy host,
    /// and load its result folder into the session.
    /// </summary>
    [Collection("Outside")]
    public class AgentTests : IClassFixture<OutsideFixture>
    {
        private readonly OutsideFixture fixture;

        public AgentTests(OutsideFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void RunScriptAndLoadAuditCollectsThisComputerIntoTheSession()
        {
            string files = fixture.Folder("collected");
            File.WriteAllText(Path.Combine(files, "note.txt"), "note");
            AuditScript script = new AuditScript(false);
            // Only processes and an API file listing of one folder are enabled, which keeps the
            // collection small.
            script.ProcessParameters.Enabled = true;
            script.FileParameters.Enabled = true;
            script.FileParameters.Mode = FileParameters.FileMode.API;
            script.FileParameters.Path = files;
            string sessionFile = Path.Combine(fixture.Folder("session"), "session.mans");

            AnalysisSession session = AnalysisSession.Create(sessionFile);
            // The script is run and its result loaded in one call. Errors surface in ProgressData,
            // not as an exception.
            session.RunScriptAndLoadAudit(script, new SQLiteFactory(), new AuditDataFactory(), SourceAuditHandlingMethod.UseOriginalLocation);

            Assert.Null(session.ProgressData.Exception);
            Assert.True(session.IsLoaded);
            // The result folder is found under Audits beside the session file.
            string audit = Directory.GetDirectories(Path.Combine(Path.GetDirectoryName(sessionFile), "Audits"))[0];
            Assert.True(File.Exists(Path.Combine(audit, "Script.xml")));
            // The session is closed before a second connection opens the same file.
            session.Close();
            IDatabaseInterface database = new SQLiteFactory().GetDatabaseInterface();
            database.Open(sessionFile);
            DataRow file = database.ExecuteQueryFirstRowOnly("SELECT * FROM Files WHERE FileName = @name", new QueryParameter("@name", "note.txt"));
            Assert.Equal(Path.Combine(files, "note.txt"), file["FullPath"]);
            // The collection ran on this computer, so the test's own process must be among the
            // stored processes.
            Assert.NotNull(database.ExecuteQueryFirstRowOnly("SELECT * FROM Processes WHERE PID = @pid", new QueryParameter("@pid", Process.GetCurrentProcess().Id)));
            database.Close();
        }
    }
}
