using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BelbeVia;
using BelbeVia.Data;
using BelbeVia.Data.SQLite;
using BelbeVia.UI.ViewModel;
using BelbeVia.UI.ViewModel.Commands;
using Xunit;

namespace Security.Tests.ViewModel
{
    /// <summary>
    /// Background tasks and progress: how UserViewModelCommand runs a command's work, its
    /// completion and the commands it queued, and how the ViewModelCommandManager runs managed
    /// background commands.
    /// </summary>
    [Collection("ApplicationManager")]
    public class CommandTests
    {
        /// <summary>A command that records what ran, optionally failing or cancelling itself.</summary>
        private class RecordingCommand : UserViewModelCommand
        {
            private readonly List<string> log;
            private readonly string name;

            public RecordingCommand(List<string> log, string name, bool managed = false, bool asynchronous = false)
                : base(new UserViewModel())
            {
                this.log = log;
                this.name = name;
                IsManaged = managed;
                RunAsynchronously = asynchronous;
            }

            public Exception Failure { get; set; }
            public bool CancelDuringWork { get; set; }
            public bool WorkUntilCancelled { get; set; }
            public List<RecordingCommand> Next { get; } = new List<RecordingCommand>();

            protected override void ExecuteCommand(object parameter)
            {
                lock (log) { log.Add(name + ":" + parameter); }
                foreach (RecordingCommand next in Next)
                {
                    EnqueueCommand(next, name);
                }
                if (CancelDuringWork)
                {
                    Cancel();
                }
                for (DateTime deadline = DateTime.Now.AddSeconds(20); WorkUntilCancelled && !Cancelled && DateTime.Now < deadline; )
                {
                    Thread.Sleep(10);
                }
                if (Failure != null)
                {
                    throw Failure;
                }
            }

            protected override void ExecuteCommandCompleted()
            {
                lock (log) { log.Add(name + " completed"); }
            }
        }

        [Fact]
        public void UnmanagedCommand_RunsWorkCompletionThenQueuedCommandsInOrder()
        {
            var log = new List<string>();
            var first = new RecordingCommand(log, "first");
            first.Next.Add(new RecordingCommand(log, "second"));
            first.Next.Add(new RecordingCommand(log, "third"));

            first.Execute("p");

            Assert.Equal(new[] { "first:p", "first completed", "second:first", "second completed", "third:first", "third completed" }, log);
            Assert.Equal(ProgressState.Completed, first.ProgressData.State);
        }

        [Fact]
        public void FailingWork_IsRecordedAndThrown_QueuedCommandsDoNotRun()
        {
            var log = new List<string>();
            var command = new RecordingCommand(log, "load") { Failure = new InvalidOperationException("broken audit") };
            command.Next.Add(new RecordingCommand(log, "navigation"));

            var thrown = Assert.Throws<ApplicationException>(() => command.ExecuteSynchronously(null));

            Assert.IsType<InvalidOperationException>(thrown.InnerException);
            Assert.Equal(ProgressState.Failed, command.ProgressData.State);
            Assert.DoesNotContain("navigation:load", log);
        }

        [Fact]
        public void CancelledWork_EndsCancelled_QueuedCommandsDoNotRun()
        {
            var log = new List<string>();
            var command = new RecordingCommand(log, "load") { CancelDuringWork = true };
            command.Next.Add(new RecordingCommand(log, "navigation"));

            command.ExecuteSynchronously(null);

            Assert.True(command.Cancelled);
            Assert.Equal(ProgressState.Cancelled, command.ProgressData.State);
            Assert.DoesNotContain("navigation:load", log);
        }

        [Fact]
        public void CommandManager_RunsBackgroundCommandsOneAtATimeInQueueOrder()
        {
            var log = new List<string>();
            var manager = new ViewModelCommandManager();
            var commands = new[] { new RecordingCommand(log, "a", true, true), new RecordingCommand(log, "b", true, true), new RecordingCommand(log, "c", true, true) };

            foreach (RecordingCommand command in commands)
            {
                manager.RunInBackground(command, 1);
            }

            DateTime deadline = DateTime.Now.AddSeconds(20);
            while (DateTime.Now < deadline && (manager.Worker.IsBusy || Array.Exists(commands, c => c.ProgressData == null || c.ProgressData.State != ProgressState.Completed)))
            {
                Thread.Sleep(20);
            }

            Assert.Equal(new[] { "a:1", "a completed", "b:1", "b completed", "c:1", "c completed" }, log);
            Assert.Equal(3, manager.History.Count);
        }

        [Fact]
        public void CommandManager_ModalQueue_GoesOnPastACommandThatCannotRunWhenItsTurnComes()
        {
            var log = new List<string>();
            var manager = new ViewModelCommandManager();
            var first = new RecordingCommand(log, "first", true) { WorkUntilCancelled = true };
            var stale = new RecordingCommand(log, "stale", true);
            var next = new RecordingCommand(log, "next", true);
            manager.RunModal(first, 1);
            manager.RunModal(stale, 1);
            manager.RunModal(next, 1);
            // Its view model is gone by the time its turn comes.
            stale.ViewModel = null;
            for (DateTime deadline = DateTime.Now.AddSeconds(20); DateTime.Now < deadline && (first.ProgressData == null || first.ProgressData.State != ProgressState.Running); )
            {
                Thread.Sleep(10);
            }

            first.Cancel();
            for (DateTime deadline = DateTime.Now.AddSeconds(10); DateTime.Now < deadline && !log.Contains("next completed"); )
            {
                Thread.Sleep(20);
            }

            Assert.Equal(new[] { "first:1", "first completed", "next:1", "next completed" }, log);
        }

        [Fact]
        public void CancelOfTheProgressScreens_ReachesARunningTaskThatAllowsIt()
        {
            var manager = new ViewModelCommandManager();
            var task = new RecordingCommand(new List<string>(), "load", true, true) { WorkUntilCancelled = true };
            var cancel = new ProgressViewModel.CancelTaskViewModelCommand(new UserViewModel());
            manager.RunInBackground(task, null);
            for (DateTime deadline = DateTime.Now.AddSeconds(20); DateTime.Now < deadline && (task.ProgressData == null || task.ProgressData.State != ProgressState.Running); )
            {
                Thread.Sleep(10);
            }
            Assert.False(cancel.CanExecute(task));

            task.AllowsCancel = true;
            cancel.Execute(task);
            for (DateTime deadline = DateTime.Now.AddSeconds(20); DateTime.Now < deadline && task.ProgressData.State != ProgressState.Cancelled; )
            {
                Thread.Sleep(10);
            }

            Assert.Equal(ProgressState.Cancelled, task.ProgressData.State);
            Assert.False(cancel.CanExecute(task));
        }

        /// <summary>
        /// Recalculating the MRI scores after a rule change (as saving the MRI rules does) with an
        /// ignored-section rule marked as a pattern but written as a plain path: the run fails.
        /// </summary>
        [Fact]
        public void FailedMriRecalculation_KeepsTheEarlierScores_AndNoLongerFollowsTheEngine()
        {
            string path = Path.Combine(Path.GetTempPath(), "vm-mri-" + Guid.NewGuid().ToString("n") + ".mans");
            IDatabaseInterface database = new SQLiteFactory().GetDatabaseInterface();
            database.Open(path, true);
            database.ExecuteNonQuery(@"INSERT INTO Processes (ID, PID, Path, ProcessName) VALUES (1, 100, 'C:\Tools', 'tool.exe');");
            database.ExecuteNonQuery(@"INSERT INTO ProcessSections (ID, SectionName, Mapped, ProcessID) VALUES (1, 'C:\Tools\tool.exe', 1, 1);");
            database.ExecuteNonQuery("INSERT INTO MRIScores (Score, ProcessID) VALUES (40, 1);");
            MalwareRatingIndexEngine engine = UserViewModel.ApplicationManager.MriEngine;
            MalwareRatingIndexRulesConfiguration saved = engine.Configuration;
            MalwareRatingIndexRulesConfiguration rules = MalwareRatingIndexRulesConfiguration.OpenDefaultMalwareRatingIndexConfiguration();
            rules.Rules.Clear();
            rules.Rules.Add(new IgnoredSectionRule() { IgnoredSection = @"C:\Program Files (x86)\*", IsRegex = true });
            UserViewModel.ApplicationManager.Database = database;
            engine.Configuration = rules;
            try
            {
                var command = new RecalculateMRIViewModelCommand(new UserViewModel());
                Assert.Throws<ApplicationException>(() => command.ExecuteSynchronously(null));

                Assert.Equal(40L, Convert.ToInt64(database.ExecuteScalar("SELECT Score FROM MRIScores WHERE ProcessID = 1;")));
                int reports = 0;
                command.Progress += (sender, args) => reports++;
                rules.Rules.Clear();
                engine.CalculateMalwareRatingIndex(true);
                Assert.Equal(0, reports);
            }
            finally
            {
                engine.Configuration = saved;
                UserViewModel.ApplicationManager.Database = null;
                database.Close();
                File.Delete(path);
                File.Delete(path + ".cache");
            }
        }
    }
}
