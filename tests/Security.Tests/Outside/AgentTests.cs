using System.IO;
using BelbeVia;
using BelbeVia.Data;
using Xunit;

namespace Security.Tests.Outside
{
    /// <summary>
    /// D4: collect from this computer with the collector agent (its stand-in), started through the proxy host.
    /// </summary>
    public class AgentTests : IClassFixture<OutsideFixture>
    {
        private readonly OutsideFixture fixture;

        public AgentTests(OutsideFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void RunAuditStartsTheAgentAndFindsItsResultFolderInTheLog()
        {
            string files = fixture.Folder("collected");
            File.WriteAllText(Path.Combine(files, "note.txt"), "note");
            MemoryzeDelegator delegator = new MemoryzeDelegator
            {
                BaseDirectory = fixture.Folder("audits"),
                ScriptLocation = fixture.WriteScript("Script.xml", "w32processes-memory", "w32apifiles|Path=" + files + "|MD5=true"),
            };

            delegator.RunAudit();

            Assert.Null(delegator.ProgressData.Exception);
            Assert.Equal(ProgressState.Completed, delegator.ProgressData.State);
            Assert.Equal(delegator.BaseDirectory, Path.GetDirectoryName(delegator.OutputDirectory));
            Assert.True(File.Exists(Path.Combine(delegator.OutputDirectory, "Script.xml")));
            Assert.Contains("<FileName>note.txt</FileName>", File.ReadAllText(Path.Combine(delegator.OutputDirectory, "w32apifiles.xml")));
            delegator.CheckErrorCondition();
        }
    }
}
