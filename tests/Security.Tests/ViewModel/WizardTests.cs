using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using BelbeVia;
using BelbeVia.Data;
using BelbeVia.Data.AuditData;
using BelbeVia.Data.SQLite;
using BelbeVia.UI.ViewModel;
using Security.Tests.Outside;
using Xunit;

namespace Security.Tests.ViewModel
{
    /// <summary>
    /// New sessions, collection, portable collectors and IOC reports through the load-configuration wizard: each entry point raises its request, the
    /// wizard (LoadConfigurationViewModel) is answered as RequestHandlers.ShowLoadConfigurationDialog answers
    /// it, and the caller goes on with what the wizard handed back.
    /// </summary>
    [Collection("ApplicationManager")]
    public class WizardTests : IDisposable
    {
        private readonly OutsideFixture outside = new OutsideFixture();
        /// <summary>
        /// Every request the handler answered, in order, so tests can check the mode and what was
        /// handed back.
        /// </summary>
        private readonly List<LoadConfigurationRequestEventArgs> answered = new List<LoadConfigurationRequestEventArgs>();

        public void Dispose()
        {
            // Closed before the shared reference is dropped, so the next test in the collection
            // starts with no session.
            if (UserViewModel.ApplicationManager.CurrentSession != null)
            {
                UserViewModel.ApplicationManager.CurrentSession.Close();
                UserViewModel.ApplicationManager.CurrentSession = null;
            }
            outside.Dispose();
        }

        /// <summary>
        /// The request handler of the dialog: the wizard for the requested mode, the user's steps, then OK
        /// (which must be shown and enabled) hands the wizard's choices back.
        /// </summary>
        private LoadConfigurationRequestEventHandler Wizard(Action<LoadConfigurationViewModel> user)
        {
            return (sender, args) =>
            {
                var model = new LoadConfigurationViewModel(args.Mode);
                // The proposed session paths land under the fixture root, for example
                // Root/AnalysisSession1/AnalysisSession1.mans.
                model.Location = outside.Root;
                user(model);
                // Fails with the mode named if the user's steps did not reach an enabled OK.
                Assert.True(model.ShowOk && model.IsConfigurationValid, args.Mode + " has no enabled OK");
                // Modes without a script step have no ScriptViewModel and hand back a null Script.
                args.Script = model.ScriptViewModel == null ? null : model.ScriptViewModel.Script;
                args.AuditLocation = model.AuditLocation;
                args.PortableLocation = model.PortableLocation;
                args.SessionLocation = model.AnalysisLocation;
                args.UseIocs = model.UseIocs;
                args.IOCLocations = model.IOCDirectoryLocations;
                args.IOCLocation = model.IOCDirectoryLocation;
                args.AuditHandling = model.AuditHandling;
                answered.Add(args);
            };
        }

        private static void Next(LoadConfigurationViewModel model)
        {
            // Fails with the mode named when Next is hidden or disabled at this step.
            Assert.True(model.ShowNext && model.NextCommand.CanExecute(null), model.Mode + " has no enabled Next");
            model.NextCommand.Execute(null);
        }

        /// <summary>Chooses the IOC folder, waits for its validation and unticks all but the kept indicator.</summary>
        private static void ChooseIocs(LoadConfigurationViewModel model, string folder, string kept)
        {
            model.IOCDirectoryLocation = folder;
            IndicatorValidationsViewModel indicators = model.IndicatorValidationViewModel;
            // Indicator validation finishes after the folder is set. This polls every 20 ms for up
            // to 30 s; if it never finishes, the count check below fails.
            for (DateTime end = DateTime.Now.AddSeconds(30); indicators.Unitialized && DateTime.Now < end; )
            {
                Thread.Sleep(20);
            }
            // Both written indicators must validate and start out ticked.
            Assert.Equal(2, indicators.ValidationResults.Count(v => v.IsValid && v.IsSelected));
            // Single requires exactly one indicator other than the kept one.
            indicators.ValidationResults.Single(v => v.Result.Location != kept).IsSelected = false;
        }

        private string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Lowercase hex with the dashes removed. For example, bytes 0x0A,0xFF become
                // "0A-FF" and then "0aff".
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        [Fact]
        public void EveryNewSessionEntryPoint_OpensTheWizardOnAStepThatFinishes_AndGetsWhatItReads()
        {
            string audit = outside.Folder("audit");
            // Only a BatchResults.xml present: the assertions need the folder accepted by the
            // wizard, not loaded.
            File.WriteAllText(Path.Combine(audit, "BatchResults.xml"), "<batchresult />");
            string image = Path.Combine(outside.Root, "memory.img");
            File.WriteAllText(image, "image");
            var home = new LoadSessionViewModel();
            home.RegisterLoadConfigurationRequestHandler(Wizard(model =>
            {
                if (model.Mode == LoadConfigurationMode.AnalyzeAuditDirectory)
                {
                    model.AuditLocation = audit;
                    Next(model);
                }
                if (model.Mode == LoadConfigurationMode.AnalyzeImage)
                {
                    model.ImageLocation = image;
                    Next(model);
                }
            }));

            foreach (var command in new[] { home.LoadSessionFromAuditCommand, home.LoadSessionFromAuditCmdLineCommand, home.LoadSessionFromImageCommand })
            {
                // Only the command-line entry point receives the audit folder as its parameter;
                // the others read it from the wizard.
                command.ExecuteStart(command == home.LoadSessionFromAuditCmdLineCommand ? audit : null);
                Assert.Null(command.ProgressData.Exception);
            }

            // One request per entry point, in the order the commands ran.
            Assert.Equal(new[] { LoadConfigurationMode.AnalyzeAuditDirectory, LoadConfigurationMode.AnalyzeAuditDirectoryFromCmdLine, LoadConfigurationMode.AnalyzeImage },
                answered.Select(a => a.Mode).ToArray());
            // All three propose the same first session path under the Location the handler sets.
            Assert.All(answered, a => Assert.Equal(Path.Combine(outside.Root, "AnalysisSession1", "AnalysisSession1.mans"), a.SessionLocation));
            Assert.Equal(audit, answered[0].AuditLocation);
            Assert.True(answered[2].Script.FromImage);
            Assert.Equal(image, answered[2].Script.ImageLocation);
        }

        [Fact]
        public void AnalyzeThisComputer_CreatesTheProposedSessionFolder_AndStoresThisComputer()
        {
            string files = outside.Folder("files");
            File.WriteAllText(Path.Combine(files, "note.txt"), "note");
            var home = new LoadSessionViewModel();
            home.RegisterLoadConfigurationRequestHandler(Wizard(model =>
            {
                // Only the test folder's files are listed, with MD5 on, so the Files check below
                // has one known row.
                var script = (AuditScript)model.ScriptViewModel.Script;
                script.FileParameters.Enabled = true;
                script.FileParameters.Mode = FileParameters.FileMode.API;
                script.FileParameters.Path = files;
                script.FileParameters.MD5 = true;
            }));
            // The command only raises the request; the load it would queue is built by hand below.
            home.LoadSessionFromLocalCommand.ExecuteStart(null);
            LoadConfigurationRequestEventArgs args = answered.Single();
            Assert.Equal(LoadConfigurationMode.AnalyzeLocalAudit, args.Mode);

            // The load the command queues with the wizard's answer (its follow-ups need WPF).
            var load = new LoadSessionViewModel.ProcessLoadSessionViewModelCommand(home)
            {
                Mode = args.Mode, Script = args.Script, SessionLocation = args.SessionLocation, AuditHandling = args.AuditHandling
            };
            load.ExecuteStart(null);

            Assert.Null(load.ProgressData.Exception);
            AnalysisSession session = UserViewModel.ApplicationManager.CurrentSession;
            Assert.Equal(Path.Combine(outside.Root, "AnalysisSession1", "AnalysisSession1.mans"), session.SessionLocation);
            Assert.Equal(Md5("note"), session.Database.ExecuteScalar("SELECT MD5 FROM Files WHERE FileName = @name", new QueryParameter("@name", "note.txt")));
            // A row for this test's own process shows that this computer was audited.
            Assert.NotNull(session.Database.ExecuteQueryFirstRowOnly("SELECT * FROM Processes WHERE PID = @pid", new QueryParameter("@pid", Process.GetCurrentProcess().Id)));
        }

        [Fact]
        public void IocCollector_WithOneOfTwoIndicatorsTicked_GoesOn_AndHandsBackThatIndicator()
        {
            string iocs = outside.Folder("iocs");
            // The kept indicator tests processes and the dropped one tests files, so the
            // handed-back script shows which indicators stayed ticked.
            string kept = outside.WriteIoc(iocs, "kept", "OR", "ProcessItem|ProcessItem/name|is|evil.exe");
            outside.WriteIoc(iocs, "dropped", "OR", "FileItem|FileItem/Md5sum|is|00112233445566778899aabbccddeeff");
            var home = new LoadSessionViewModel();
            home.RegisterLoadConfigurationRequestHandler(Wizard(model =>
            {
                ChooseIocs(model, iocs, kept);
                Next(model);
                // The collector location is set after Next, on the step that follows indicator
                // choice.
                model.PortableLocation = Path.Combine(outside.Root, "collector");
            }));

            home.GenerateIOCCollectorCommand.ExecuteStart(null);

            Assert.Null(home.GenerateIOCCollectorCommand.ProgressData.Exception);
            LoadConfigurationRequestEventArgs args = answered.Single();
            Assert.Equal(LoadConfigurationMode.IOCCollector, args.Mode);
            Assert.Equal(new[] { kept }, args.IOCLocations);
            // Only the kept indicator's process term enables a module; the unticked file term
            // enables none.
            Assert.True(((AuditScript)args.Script).ProcessParameters.Enabled);
            Assert.False(((AuditScript)args.Script).FileParameters.Enabled);
        }

        [Fact]
        public void NewIocReport_OnAReopenedSession_FindsItsCollectedMd5s_AndRunsTheTickedIndicator()
        {
            string audit = outside.Folder("md5-audit");
            // The audit records MD5 as collected, so the file MD5 term counts as collected after
            // reopening.
            File.WriteAllText(Path.Combine(audit, "BatchResults.xml"),
                "<batchresult xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><moduleresults>"
                + "<moduleresult xsi:type='AuditModuleResult'><config xsi:type='ParameterListModuleConfig'><parameters>"
                + "<param name='MD5'><value xsi:type='xsd:boolean'>true</value></param></parameters></config>"
                + "<auditdata generator='w32apifiles' itemSchemaLocation='http://schemas.quarizo.com/2013/11/mir.w32files' href='files.xml' />"
                + "</moduleresult></moduleresults></batchresult>");
            File.WriteAllText(Path.Combine(audit, "files.xml"), "<itemList generator='w32apifiles' itemSchemaLocation='http://schemas.quarizo.com/2013/11/mir.w32files'>"
                + "<FileItem><FileName>evil.exe</FileName><Md5sum>00112233445566778899aabbccddeeff</Md5sum></FileItem></itemList>");
            string sessionFile = Path.Combine(outside.Folder("saved"), "saved.mans");
            // Saved, closed and reopened, so the check below covers what a reopened session knows
            // of its collected data.
            AnalysisSession saved = AnalysisSession.Create(sessionFile);
            saved.LoadFromAuditLocation(audit, new SQLiteFactory(), new AuditDataFactory(), SourceAuditHandlingMethod.UseOriginalLocation);
            saved.Close();
            // Reopened as the open command does (its message dialogs need WPF).
            AnalysisSession reopened = AnalysisSession.Open(sessionFile);
            reopened.Load(new SQLiteFactory(), new AuditDataFactory());
            UserViewModel.ApplicationManager.CurrentSession = reopened;
            var home = new LoadSessionViewModel();
            string iocs = outside.Folder("iocs");
            string kept = outside.WriteIoc(iocs, "evil", "OR", "FileItem|FileItem/Md5sum|is|00112233445566778899aabbccddeeff");
            outside.WriteIoc(iocs, "other", "OR", "FileItem|FileItem/Md5sum|is|ffeeddccbbaa99887766554433221100");
            home.RegisterLoadConfigurationRequestHandler(Wizard(model =>
            {
                ChooseIocs(model, iocs, kept);
                // No term of either indicator may be reported as not collected.
                Assert.All(model.IndicatorValidationViewModel.ValidationResults, v => Assert.Empty(v.NotCollectedTerms));
            }));

            // The request RunIOCReportViewModelCommand raises (through the dispatcher, which needs WPF).
            var request = new LoadConfigurationRequestEventArgs(LoadConfigurationMode.FollowUpIOC, UserViewModel.ApplicationManager.DataFactory.GetDataUtility());
            home.OnLoadConfigurationRequest(request);
            // Runs with the locations the handler wrote into the request.
            home.RunIOCReport.ExecuteStart(request.IOCLocations);

            // The message carries the exception text; with no exception it is empty.
            Assert.True(home.RunIOCReport.ProgressData.Exception == null, "" + home.RunIOCReport.ProgressData.Exception);
            Assert.Equal(new[] { kept }, request.IOCLocations);
            IOCFinderReport report = UserViewModel.ApplicationManager.IOCReportManager.Reports.Last();
            // Only the ticked indicator was run.
            Assert.Equal(1, report.IocCount);
            // The single hit comes from "evil", whose MD5 matches the file in files.xml.
            Assert.Equal("evil", Path.GetFileNameWithoutExtension(report.HitSummaries.Single().IocPath));
        }
    }
}
