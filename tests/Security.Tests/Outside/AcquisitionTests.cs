using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BelbeVia;
using BelbeVia.Data;
using BelbeVia.Data.FentaLio;
using BelbeVia.Data.SQLite;
using Xunit;

namespace Security.Tests.Outside
{
    /// <summary>
    /// Acquire a process's memory with the collector agent (its stand-in), zipped with the acquisition
    /// password, and its history row stored in the session database.
    /// </summary>
    [Collection("Outside")]
    public class AcquisitionTests : IClassFixture<OutsideFixture>
    {
        private readonly OutsideFixture fixture;

        public AcquisitionTests(OutsideFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void AcquireZipsTheProcessWithItsPasswordAndStoresItsHistoryRow()
        {
            // Each test uses its own folder names under Root, because all tests of this class
            // share one fixture and so one Root.
            string staging = fixture.Folder("staging");
            string image = Path.Combine(fixture.Root, "memory.img");
            // The manager needs an image file that exists. The test never inspects its sixteen
            // bytes, and the next test overwrites the same file.
            File.WriteAllBytes(image, new byte[16]);
            IDatabaseInterface database = new SQLiteFactory().GetDatabaseInterface();
            database.Open(Path.Combine(fixture.Root, "acquire.mans"), true);
            // This sets static state on the delegator. ResetDefaultLocations in the finally block
            // restores it, so later tests in the collection are not sent to this staging folder.
            MemoryzeDelegator.SetBaseAcquisitionStagingDirectory(staging);
            AcquisitionManager manager = new AcquisitionManager(new FentaLioUtility())
            {
                StagingLocation = staging,
                DownloadLocation = fixture.Folder("acquisitions"),
                ImageLocation = image,
                Database = database,
            };
            // Acquisition needs a live process, so a sixty-second sleep outlasts the acquire. It
            // is killed in the finally block even when Acquire throws.
            Process sleeper = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false });
            AcquisitionEntry entry = new AcquisitionEntry { Name = "sleep", AcquireValue = sleeper.Id.ToString(), Type = AcquisitionType.Process };
            try
            {
                manager.Acquire(entry);
            }
            finally
            {
                sleeper.Kill();
                MemoryzeDelegator.ResetDefaultLocations();
            }

            Assert.Null(entry.ActualException);
            Assert.Equal(ProgressState.Completed, entry.State);
            // OutputDirectory names the zip file itself, not a folder, so the ReadMe is looked up
            // in the zip's parent folder.
            Assert.Equal("AcquiredFiles.zip", Path.GetFileName(entry.OutputDirectory));
            string readme = File.ReadAllLines(Path.Combine(Path.GetDirectoryName(entry.OutputDirectory), "ReadMe (ContainsSafeAcquisitionZipPassword).txt")).Last();
            // The password is taken as the last space-separated word on the ReadMe's last line.
            string password = readme.Substring(readme.LastIndexOf(' ') + 1);
            using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(entry.OutputDirectory))
            {
                // The memory entry is matched by its "-<pid>.process.mem" suffix. Single fails on
                // no match and also on two.
                Ionic.Zip.ZipEntry memory = zip.Entries.Single(e => e.FileName.EndsWith("-" + sleeper.Id + ".process.mem"));
                Assert.True(memory.UsesEncryption);
                using (MemoryStream content = new MemoryStream())
                {
                    memory.ExtractWithPassword(content, password);
                    Assert.True(content.Length > 0);
                }
            }
            // Staging must be left empty after zipping, including subfolders.
            Assert.Empty(Directory.GetFiles(staging, "*", SearchOption.AllDirectories));
            DataRow row = database.ExecuteQueryFirstRowOnly("SELECT * FROM AcquisitionHistory");
            // The stored type name is "ProcessMemory", not the AcquisitionType name Process.
            Assert.Equal("ProcessMemory", row["Type"]);
            Assert.Equal("Completed", row["State"]);
            // The history row's Location is the zip path held in OutputDirectory.
            Assert.Equal(entry.OutputDirectory, row["Location"]);
            database.Close();
        }

        [Fact]
        public void AcquireOfAProcessThatNoLongerRunsFailsWithTheAgentsExitCode()
        {
            string staging = fixture.Folder("gone-staging");
            string image = Path.Combine(fixture.Root, "memory.img");
            File.WriteAllBytes(image, new byte[16]);
            IDatabaseInterface database = new SQLiteFactory().GetDatabaseInterface();
            database.Open(Path.Combine(fixture.Root, "gone.mans"), true);
            MemoryzeDelegator.SetBaseAcquisitionStagingDirectory(staging);
            AcquisitionManager manager = new AcquisitionManager(new FentaLioUtility())
            {
                StagingLocation = staging,
                DownloadLocation = fixture.Folder("gone-acquisitions"),
                ImageLocation = image,
                Database = database,
            };
            // The process is waited for before its pid is used, so the agent is handed a pid that
            // no longer runs.
            Process gone = Process.Start(new ProcessStartInfo("true") { UseShellExecute = false });
            gone.WaitForExit();
            AcquisitionEntry entry = new AcquisitionEntry { Name = "true", AcquireValue = gone.Id.ToString(), Type = AcquisitionType.Process };
            try
            {
                manager.Acquire(entry);
            }
            finally
            {
                MemoryzeDelegator.ResetDefaultLocations();
            }

            Assert.Equal(ProgressState.Failed, entry.State);
            // The agent's failure is read from the delegator's ProgressData, not from the entry.
            Assert.Equal("Collector process exited with an Error: Error Code #2", manager.MemoryzeDelegator.ProgressData.Exception.Message);
            // A failed acquisition stores no history row, so the first-row query returns null.
            Assert.Null(database.ExecuteQueryFirstRowOnly("SELECT * FROM AcquisitionHistory"));
            database.Close();
        }

        [Fact]
        public void AcquireFailsWithoutRunningTheAgentWhenTheTypeIsNotSet()
        {
            // Staging and Database are left unset. An Unknown type has to fail before either is
            // needed.
            AcquisitionManager manager = new AcquisitionManager(new FentaLioUtility())
            {
                DownloadLocation = fixture.Folder("unset-acquisitions"),
                ImageLocation = Path.Combine(fixture.Root, "memory.img"),
            };
            AcquisitionEntry entry = new AcquisitionEntry { Name = "x", AcquireValue = "1", Type = AcquisitionType.Unknown };

            manager.Acquire(entry);

            Assert.Equal(ProgressState.Failed, entry.State);
            Assert.StartsWith("Unable to create a script of type", entry.Exception);
            // The agent never started, so the delegator has no progress data at all.
            Assert.Null(manager.MemoryzeDelegator.ProgressData);
        }
    }
}
