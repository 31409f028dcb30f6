using System.IO;
using System.Linq;
using System.Xml;
using Quarizo;
using Quarizo.Model;
using Xunit;

namespace Security.Tests.Quarizo
{
    /// <summary>Collector scripts, batch results and issue lists through Quarizo.Xml.</summary>
    public class ScriptAndResultTests
    {
        private static string WriteTemp(string xml)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, xml);
            return path;
        }

        /// <summary>A script with a module command and a filter survives XML and back.</summary>
        [Fact]
        public void Script_RoundTripsThroughXml()
        {
            // A parameter is addressed by its definition name, spaces included.
            var config = new ParameterListModuleConfig(new ParameterList { new ParameterValue { ParamDefName = "prevent hibernation", ParamValue = "true" } });
            var command = new ExecuteModuleCommand(new VersionSelector("w32processes-memory", "1.2"), config);
            // A FilterModule created with defaults comes back with the module name "xpath".
            command.Filters = new ExecuteModuleCommand.FilterModuleList { new ExecuteModuleCommand.FilterModule() };
            var script = new Script(command, new HashDocumentContentCommand());

            string xml = Xml.SerializeToString(script);
            Script back;
            using (XmlReader xr = XmlReader.Create(new StringReader(xml)))
            {
                back = Xml.Deserialize<Script>(xr);
            }

            Assert.Contains("<module name=\"w32processes-memory\" version=\"1.2\"", xml);
            // Assert.Equal compares by Equals, so this passes only while Script compares by value.
            Assert.Equal(script, back);
            var hash = (HashDocumentContentCommand)back.CommandList[1];
            // This is the hash command's default result MIME type, since none was set.
            Assert.Equal("application/vnd.quarizo.hashlist+xml", hash.Result.MimeType);
            Assert.Equal("xpath", ((ExecuteModuleCommand)back.CommandList[0]).Filters[0].Module.Name);
        }

        /// <summary>A batch result names the module results, their configuration and audit data.</summary>
        [Fact]
        public void BatchResult_IsReadWithModuleResults()
        {
            string path = WriteTemp(
                "<batchresult xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'>" +
                "<processor xsi:type='AgentManagerInfo' name='agent' version='2.0'><issues href='issues.xml' /></processor>" +
                "<moduleresults><moduleresult xsi:type='AuditModuleResult'>" +
                "<config xsi:type='ParameterListModuleConfig'><parameters><param name='depth'><value xsi:type='xsd:string' xmlns:xsd='http://www.w3.org/2001/XMLSchema'>3</value></param></parameters></config>" +
                "<auditdata generator='w32processes-memory' generatorVersion='1.2' itemSchemaLocation='http://schemas.quarizo.com/2013/11/mir.w32processes' href='p.xml' />" +
                "</moduleresult></moduleresults></batchresult>");

            BatchResult result = Xml.Deserialize<BatchResult>(path);

            // The processor describes itself as name and version joined by a space.
            Assert.Equal("agent 2.0", result.BatchProcessorInfo.ToString());
            // An href is read into Address.
            Assert.Equal("issues.xml", result.BatchProcessorInfo.Issues.Address);
            var audit = Assert.IsType<AuditModuleResult>(Assert.Single(result.ModuleResults));
            Assert.Equal("p.xml", audit.AuditDataList.Single().Address);
            // Parameters are looked up by name and their value comes back as the string "3".
            Assert.Equal("3", ((ParameterListModuleConfig)audit.Configuration).Parameters["depth"].Value);
        }

        /// <summary>An issue list keeps its attributes and its issues, levels by name.</summary>
        [Fact]
        public void IssueList_IsReadWithAttributesAndLevels()
        {
            string path = WriteTemp(
                "<IssueList generator='w32files-api' generatorVersion='1.0'>" +
                "<Issue number='2' level='Warning' summary='Skipped' context='c:\\pagefile.sys' />" +
                "<Issue number='3' level='Fatal' summary='Crashed' /></IssueList>");

            IssueList issues = Xml.Deserialize<IssueList>(path);

            Assert.Equal("w32files-api", issues.Generator);
            // Levels are parsed from their names.
            Assert.Equal(new[] { IssueLevel.Warning, IssueLevel.Fatal }, issues.Select(i => i.Level).ToArray());
            // The issue format is "Level: (number) summary [context]".
            Assert.Equal("Warning: (2) Skipped [c:\\pagefile.sys]", issues[0].ToString());
        }
    }
}
