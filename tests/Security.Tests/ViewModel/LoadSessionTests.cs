using System;
using System.IO;
using BelbeVia;
using BelbeVia.Data;
using BelbeVia.Data.AuditData;
using BelbeVia.UI.ViewModel;
using Xunit;

namespace Security.Tests.ViewModel
{
    /// <summary>
    /// New session from an audit results folder: LoadSessionViewModel's load command creates the
    /// session database from a made-up audit and makes it the application's current session.
    /// </summary>
    [Collection("ApplicationManager")]
    public class LoadSessionTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance, so runs never share audit or session files; Dispose
        /// deletes it.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "vm-load-" + Guid.NewGuid().ToString("n"));

        public void Dispose()
        {
            // ApplicationManager is shared by every test in the "ApplicationManager" collection,
            // so the session this test made current is cleared before the next test starts.
            UserViewModel.ApplicationManager.CurrentSession = null;
            // Directory.Delete throws IOException while a file inside is still held open. A
            // leftover temp folder must not fail the test.
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        /// <summary>An audit folder: the agent's batch result naming a file list and a process list, loaded in that order.</summary>
        private string WriteAudit()
        {
            string audit = Directory.CreateDirectory(Path.Combine(root, "audit")).FullName;
            // The files module is listed before the processes module. The cancel test depends on
            // that order: files load, then the cancel stops processes.
            File.WriteAllText(Path.Combine(audit, "BatchResults.xml"),
                "<batchresult xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'>" +
                "<processor xsi:type='AgentManagerInfo' name='agent' version='2.0' />" +
                "<moduleresults><moduleresult xsi:type='AuditModuleResult'>" +
                "<auditdata generator='w32apifiles' itemSchemaLocation='http://schemas.quarizo.com/2013/11/mir.w32files' href='f.xml' />" +
                "</moduleresult><moduleresult xsi:type='AuditModuleResult'>" +
                "<auditdata generator='w32processes-memory' generatorVersion='1.2' itemSchemaLocation='http://schemas.quarizo.com/2013/11/mir.w32processes' href='p.xml' />" +
                "</moduleresult></moduleresults></batchresult>");
            // Two processes, and the first test expects exactly these two rows.
            File.WriteAllText(Path.Combine(audit, "p.xml"),
                "<itemList itemSchemaLocation='http://schemas.quarizo.com/2013/11/mir.w32processes' generator='w32processes-memory' generatorVersion='1.2'>" +
                "<ProcessItem uid='1'><pid>4</pid><name>System</name></ProcessItem>" +
                "<ProcessItem uid='2'><pid>312</pid><parentpid>4</parentpid><name>smss.exe</name></ProcessItem></itemList>");
            File.WriteAllText(Path.Combine(audit, "f.xml"), "<itemList generator='w32apifiles' itemSchemaLocation='http://schemas.quarizo.com/2013/11/mir.w32files'>" +
                "<FileItem uid='f1'><FullPath>C:\\evil.exe</FullPath></FileItem></itemList>");
            return audit;
        }

        [Fact]
        public void LoadingAnAuditFolder_MakesTheNewSessionCurrent_AndRemembersIt()
        {
            string sessionLocation = Path.Combine(root, "case.mans");
            var model = new LoadSessionViewModel();
            var load = new LoadSessionViewModel.ProcessLoadSessionViewModelCommand(model)
            {
                Mode = LoadConfigurationMode.AnalyzeAuditDirectory,
                Path = WriteAudit(),
                SessionLocation = sessionLocation,
                AuditHandling = SourceAuditHandlingMethod.UseOriginalLocation
            };

            // The assertions below read the result straight after this call, so the load must have
            // ended by the time it returns.
            load.ExecuteStart(null);

            Assert.Null(load.ProgressData.Exception);
            AnalysisSession session = UserViewModel.ApplicationManager.CurrentSession;
            Assert.Equal(sessionLocation, session.SessionLocation);
            // The session's database must be the one the application hands out, not a second
            // connection.
            Assert.Same(session.Database, UserViewModel.ApplicationManager.Database);
            // A count of 2 means both ProcessItems from p.xml were stored under their names.
            Assert.Equal(2L, Convert.ToInt64(session.Database.ExecuteScalar("SELECT COUNT(*) FROM Processes WHERE ProcessName IN (@system, @smss);",
                new QueryParameter("@system", "System"), new QueryParameter("@smss", "smss.exe"))));
            // The new session path must also be recorded in the recent-sessions list.
            Assert.Contains(sessionLocation, UserViewModel.ApplicationManager.GetRecentSessions());
        }

        /// <summary>
        /// Cancel of the running load (as Background Tasks calls it) reaches the session, whose load stops
        /// before its next module and ends Cancelled, as the command does.
        /// </summary>
        [Fact]
        public void CancelDuringTheLoad_StopsItBeforeTheNextModule_AndEndsCancelled()
        {
            var load = new LoadSessionViewModel.ProcessLoadSessionViewModelCommand(new LoadSessionViewModel())
            {
                Mode = LoadConfigurationMode.AnalyzeAuditDirectory,
                Path = WriteAudit(),
                SessionLocation = Path.Combine(root, "cancelled.mans"),
                AuditHandling = SourceAuditHandlingMethod.UseOriginalLocation
            };
            // The description "Loading Audit Data from" appears once per module. The !Cancelled
            // guard cancels only on the first one, while the files module is loading.
            load.Progress += (sender, args) =>
            {
                if (args.Progress.Description.StartsWith("Loading Audit Data from") && !load.Cancelled)
                {
                    load.Cancel();
                }
            };

            load.ExecuteStart(null);

            Assert.Equal(ProgressState.Cancelled, load.ProgressData.State);
            Assert.Equal(ProgressState.Cancelled, load.Session.ProgressData.State);
            // The files module finished (1 row) even though the cancel came during it.
            Assert.Equal(1L, Convert.ToInt64(load.Session.Database.ExecuteScalar("SELECT COUNT(*) FROM Files;")));
            // The processes module never ran, so the cancel took effect before the next module.
            Assert.Equal(0L, Convert.ToInt64(load.Session.Database.ExecuteScalar("SELECT COUNT(*) FROM Processes;")));
            load.Session.Close();
            // A cancelled load must not leave a current session behind.
            Assert.Null(UserViewModel.ApplicationManager.CurrentSession);
        }

        [Fact]
        public void LoadingAFolderWithoutAudit_Fails_AndKeepsNoSession()
        {
            // The folder has no BatchResults.xml, so there is no audit to load and the load must
            // end Failed.
            string empty = Directory.CreateDirectory(Path.Combine(root, "empty")).FullName;
            var load = new LoadSessionViewModel.ProcessLoadSessionViewModelCommand(new LoadSessionViewModel())
            {
                Mode = LoadConfigurationMode.AnalyzeAuditDirectory,
                Path = empty,
                SessionLocation = Path.Combine(root, "none.mans"),
                AuditHandling = SourceAuditHandlingMethod.UseOriginalLocation
            };

            load.ExecuteStart(null);

            Assert.Equal(ProgressState.Failed, load.ProgressData.State);
            Assert.Null(UserViewModel.ApplicationManager.CurrentSession);
        }
    }
}
