using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using BelbeVia;
using BelbeVia.Data;
using BelbeVia.Data.AuditData;
using BelbeVia.Data.FentaLio;
using BelbeVia.Data.SQLite;
using ElleRia.Utils;
using Quarizo.Model;
using static Security.Tests.IocTool.IocToolRun;
using Xunit;

namespace Security.Tests.Loader
{
    /// <summary>
    /// Below the screen: an audit results folder is imported into a new session database through
    /// AnalysisSession with the real SQLite and audit data factories, and read back. Also collector
    /// scripts written from session modules and from IOCs, and indicator validation.
    /// </summary>
    [Collection("BelbeVia user data")]
    public class AuditLoadTests : IDisposable
    {
        /// <summary>
        /// These namespace declarations let the script and batch result XML use xsi:type.
        /// </summary>
        private const string Ns = "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"";
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own root folder.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "loader-" + Guid.NewGuid().ToString("N"));

        public AuditLoadTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        private static string Process(int pid, string name)
        {
            // Each process has parent pid 4; name may be empty.
            return "<ProcessItem uid=\"p" + pid + "\"><pid>" + pid + "</pid><parentpid>4</parentpid><path>C:\\Windows\\System32</path><name>" + name
                + "</name><arguments>-k</arguments><startTime>2020-01-02T03:04:05Z</startTime></ProcessItem>";
        }

        /// <summary>
        /// A v2 audit folder: manifest and script, a processes file with its issues file, a files file.
        /// </summary>
        private string MakeAudit(string processItems)
        {
            string dir = Path.Combine(root, "audit");
            Directory.CreateDirectory(dir);
            // The manifest lists two audits. The processes audit has an item payload and an issues
            // payload, and the files audit has one payload.
            File.WriteAllText(Path.Combine(dir, "manifest.json"),
                "{\"audits\":[{\"generator\":\"w32processes-API\",\"results\":[{\"type\":\"application/xml\",\"payload\":\"proc.xml\"},"
                + "{\"type\":\"application/vnd.issues+xml\",\"payload\":\"proc.issues.xml\"}]},"
                + "{\"generator\":\"w32apifiles\",\"results\":[{\"type\":\"application/xml\",\"payload\":\"files.xml\"}]}]}");
            File.WriteAllText(Path.Combine(dir, "Script.xml"),
                "<script " + Ns + "><commands>"
                + "<command xsi:type=\"ExecuteModuleCommand\"><module name=\"w32processes-API\" /><config xsi:type=\"ParameterListModuleConfig\"><parameters>"
                + "<param name=\"Prevent Hibernation\"><value xsi:type=\"xsd:boolean\">true</value></param></parameters></config></command>"
                + "<command xsi:type=\"ExecuteModuleCommand\"><module name=\"w32apifiles\" /></command></commands></script>");
            File.WriteAllText(Path.Combine(dir, "proc.xml"),
                "<itemList generator=\"w32processes-API\" itemSchemaLocation=\"http://schemas.vendor.example/2013/11/mir.w32processes\">"
                + processItems + "</itemList>");
            File.WriteAllText(Path.Combine(dir, "proc.issues.xml"),
                "<IssueList generator=\"w32processes-API\"><Issue number=\"12\" level=\"Error\" summary=\"Access denied\" code=\"5\" /></IssueList>");
            File.WriteAllText(Path.Combine(dir, "files.xml"),
                "<itemList generator=\"w32apifiles\" itemSchemaLocation=\"http://schemas.vendor.example/2013/11/mir.w32files\">"
                + "<FileItem uid=\"f1\"><FullPath>C:\\Windows\\notepad.exe</FullPath><FilePath>C:\\Windows</FilePath><FileName>notepad.exe</FileName>"
                + "<SizeInBytes>1024</SizeInBytes><Created>2020-01-02T03:04:05Z</Created><Modified>2020-01-03T03:04:05Z</Modified></FileItem></itemList>");
            // The hit and the condition are joined by condition_id c1 into the one alert that is
            // read back below.
            File.WriteAllText(Path.Combine(dir, "hits.json"),
                "[{\"_id\":\"h1\",\"condition_id\":\"c1\",\"matched_at\":\"2020-01-02T03:04:06Z\",\"deleted\":\"false\",\"source\":\"IOC\","
                + "\"key\":{\"event_id\":\"1\",\"indicator_id\":\"i1\",\"match_timestamp\":\"2020-01-02T03:04:06Z\",\"event_type\":\"processEvent\",\"condition_id\":\"c1\"},"
                + "\"values\":{\"processEvent/processPath\":\"C:\\\\evil.exe\"}}]");
            File.WriteAllText(Path.Combine(dir, "conditions.json"),
                "[{\"_id\":\"c1\",\"uuid\":\"u1\",\"hash_version\":\"1\",\"enabled\":\"true\",\"event_type\":\"processEvent\",\"timestamp\":\"2020-01-01T00:00:00Z\","
                + "\"updated_by\":\"me\",\"condition\":{\"tests\":[{\"token\":\"processEvent/processPath\",\"operator\":\"contains\",\"type\":\"text\",\"value\":\"evil\"}]}}]");
            return dir;
        }

        private AnalysisSession Load(string audit)
        {
            AnalysisSession session = AnalysisSession.Create(Path.Combine(root, "session.mans"));
            session.LoadFromAuditLocation(audit, new SQLiteFactory(), new AuditDataFactory(), SourceAuditHandlingMethod.UseOriginalLocation);
            return session;
        }

        private static long Count(IDatabaseInterface db, string table)
        {
            return Convert.ToInt64(db.ExecuteScalar("SELECT COUNT(*) FROM " + table));
        }

        [Fact]
        public void LoadFromAuditLocation_FillsTheSessionDatabase_AndTheReopenedSessionReadsItBack()
        {
            // The pid 4 process has an empty name and is read back as System.
            AnalysisSession session = Load(MakeAudit(Process(8, "smss.exe") + Process(4, "")));
            Assert.True(session.IsLoaded);
            IDatabaseInterface db = session.Database;
            Assert.Equal(2, Count(db, "Processes"));
            Assert.Equal("System", db.ExecuteScalar("SELECT ProcessName FROM Processes WHERE PID = @pid", new QueryParameter("@pid", 4)));
            Assert.Equal(1, Count(db, "Files"));
            // Three summaries: two processes and one file.
            Assert.Equal(3, Count(db, "ItemSummaries"));
            Assert.True(Count(db, "TimelineItems") >= 3);
            // The first connection is closed before the session is opened again from its location.
            db.Close();

            AnalysisSession reopened = AnalysisSession.Open(session.SessionLocation);
            reopened.Load(new SQLiteFactory(), new AuditDataFactory());
            try
            {
                IAuditInformation info = reopened.AuditInformation;
                Assert.Equal(CollectionType.RedlineSessionAudit_v2, info.CollectionType);
                // The item counts per generator equal the items in each file (2 and 1).
                Assert.Equal(2, info.AuditModules["w32processes-API"].Sum(m => m.AuditItemsCount));
                Assert.Equal(1, info.AuditModules["w32apifiles"].Sum(m => m.AuditItemsCount));
                // This issue comes from proc.issues.xml.
                AuditIssue issue = info.AuditModules["w32processes-API"][0].Issues.Single();
                Assert.Equal(AuditIssueLevel.Error, issue.Level);
                Assert.Equal("Access denied", issue.Summary);
                // The alert's values come from hits.json and its test comes from conditions.json.
                Alert alert = info.IocAlerts.Single();
                Assert.Equal("C:\\evil.exe", alert.Values["processEvent/processPath"]);
                Assert.Equal("evil", alert.Condition.Tests.Single().Value);
            }
            finally
            {
                reopened.Database.Close();
            }
        }

        [Fact]
        public void LoadFromAuditLocation_WithAMalformedAuditFile_ReportsTheParsingError()
        {
            // The second process has a non-numeric pid. That stores none of the processes,
            // smss.exe included, while files.xml still loads.
            AnalysisSession session = Load(MakeAudit(Process(8, "smss.exe") + "<ProcessItem><pid>eight</pid></ProcessItem>"));
            try
            {
                Assert.Equal(0, Count(session.Database, "Processes"));
                Assert.Equal(1, Count(session.Database, "Files"));
                // The parsing error is reported as issue number 9998.
                AuditIssue issue = session.AuditInformation.Issues.Single(i => i.Number == 9998);
                Assert.Equal(AuditIssueLevel.Error, issue.Level);
                IAuditInformation info = new AuditDataFactory().GetAuditInformationFromDatabase(session.Database);
                // The failed module keeps its file location and has issues, but 0 items.
                Assert.Contains(info.AuditModules["w32processes-API"], m => m.HasIssues && m.AuditFileLocation != null && m.AuditItemsCount == 0);
            }
            finally
            {
                session.Database.Close();
            }
        }

        [Fact]
        public void LoadFromAuditLocation_OfABatchResultFolder_StoresTheModuleConfiguration()
        {
            string dir = Path.Combine(root, "v1");
            Directory.CreateDirectory(dir);
            // The generator attribute has surrounding spaces, yet the module is found under
            // "w32processes-API" without them.
            File.WriteAllText(Path.Combine(dir, "BatchResults.xml"),
                "<batchresult " + Ns + "><moduleresults><moduleresult xsi:type=\"AuditModuleResult\"><config xsi:type=\"ParameterListModuleConfig\"><parameters>"
                + "<param name=\"pid\"><value xsi:type=\"xsd:string\">8</value></param></parameters></config>"
                + "<auditdata generator=\" w32processes-API \" href=\"proc.xml\" /></moduleresult></moduleresults></batchresult>");
            File.WriteAllText(Path.Combine(dir, "proc.xml"),
                "<itemList generator=\"w32processes-API\" itemSchemaLocation=\"http://schemas.vendor.example/2013/11/mir.w32processes\">"
                + Process(8, "smss.exe") + "</itemList>");

            AnalysisSession session = Load(dir);
            try
            {
                IAuditInformation info = new AuditDataFactory().GetAuditInformationFromDatabase(session.Database);
                Assert.Equal(CollectionType.RedlineSessionAudit_v1, info.CollectionType);
                Assert.Equal(1, Count(session.Database, "Processes"));
                SessionAuditModuleParameter parameter = info.AuditModules["w32processes-API"].SelectMany(m => m.Configuration).Single();
                Assert.Equal("pid", parameter.Name);
                // The parameter value is kept as the string "8".
                Assert.Equal("8", parameter.Value);
            }
            finally
            {
                session.Database.Close();
            }
        }

        [Fact]
        public void LoadFromAuditLocation_LoadsAnItemOfEveryGenerator()
        {
            string dir = Path.Combine(root, "all");
            Directory.CreateDirectory(dir);
            // Each generator except batchresult gets one item. Writable string properties become
            // "C:\x\" plus the name, DateTime properties become a fixed UTC time, and all other
            // properties keep their defaults.
            foreach (var generator in FentaLioConfiguration.AuditGeneratorMap.Where(g => g.Key != "batchresult"))
            {
                object item = Activator.CreateInstance(generator.Value);
                foreach (PropertyInfo property in generator.Value.GetProperties().Where(p => p.CanWrite && p.GetIndexParameters().Length == 0))
                {
                    Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    if (type == typeof(string) || type == typeof(DateTime))
                    {
                        property.SetValue(item, type == typeof(string) ? (object)("C:\\x\\" + property.Name) : new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc));
                    }
                }
                var text = new StringWriter();
                // The XML declaration is omitted so that the item can be embedded inside itemList.
                using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    new XmlSerializer(generator.Value).Serialize(writer, item);
                }
                // First throws if a generator's runtime type has no known data format.
                string schema = global::Quarizo.DataFormat.Known.First(f => f.RuntimeType == generator.Value).Schema;
                File.WriteAllText(Path.Combine(dir, generator.Key + ".xml"),
                    "<itemList generator=\"" + generator.Key + "\" itemSchemaLocation=\"" + schema + "\">" + text + "</itemList>");
            }

            AnalysisSession session = Load(dir);
            // One item summary per item: tags, comments and the Tags node go by (ItemID, AuditType).
            long doubled = Convert.ToInt64(session.Database.ExecuteScalar("SELECT COUNT(*) FROM (SELECT ItemID FROM ItemSummaries GROUP BY ItemID, AuditType HAVING COUNT(*) > 1);"));
            // The database is closed before the asserts so that a failing assert does not leave it
            // open.
            session.Database.Close();
            Assert.Equal(0L, doubled);

            // w32system2 has no item loader: its file is read but nothing is stored.
            Assert.All(session.AuditInformation.AuditModules.Values.SelectMany(m => m).Where(m => m.Generator != "w32system2"),
                m => Assert.True(m.AuditItemsCount == 1 && !m.HasIssues, m.Generator));
            // There is one module per generator except batchresult, hence Count - 1.
            Assert.Equal(FentaLioConfiguration.AuditGeneratorMap.Count - 1, session.AuditInformation.AuditModules.Count);
        }

        [Fact]
        public void ScriptBuiltFromTheSessionModules_IsWrittenForTheAgent()
        {
            AnalysisSession session = Load(MakeAudit(Process(8, "smss.exe")));
            session.Database.Close();
            IDataUtility utility = new AuditDataFactory().GetDataUtility();
            // The script holds only the modules found in the session: the two loaded ones, and not
            // w32registryraw.
            IScriptAdapter adapter = utility.GetScriptBuilder().BuildScriptAdapterFromSessionAuditModules(session.AuditInformation.AuditModules);

            string file = adapter.CreateScriptFile(utility, Path.Combine(root, "Script.xml"));

            Script script = XmlUtils.Deserialize<Script>(file);
            string[] modules = script.CommandList.OfType<ExecuteModuleCommand>().Select(c => c.Module.Name).ToArray();
            Assert.Contains("w32processes-API", modules);
            Assert.Contains("w32apifiles", modules);
            Assert.DoesNotContain("w32registryraw", modules);
        }

        [Fact]
        public void ScriptBuiltFromAnIoc_CollectsTheModulesItsTermsNeed_WithItsConditionsAsFilters()
        {
            string ioc = Path.Combine(root, "a.ioc");
            File.WriteAllText(ioc, "<ioc xmlns=\"http://schemas.quarizo.com/2010/ioc\" id=\"1\"><definition><Indicator operator=\"OR\" id=\"i1\">"
                + "<IndicatorItem id=\"a\" condition=\"is\"><Context document=\"FileItem\" search=\"FileItem/Md5sum\" type=\"mir\" />"
                + "<Content type=\"md5\">0123456789abcdef0123456789abcdef</Content></IndicatorItem>"
                + "<IndicatorItem id=\"b\" condition=\"contains\"><Context document=\"ProcessItem\" search=\"ProcessItem/name\" type=\"mir\" />"
                + "<Content type=\"string\">it's</Content></IndicatorItem></Indicator></definition></ioc>");
            IDataUtility utility = new AuditDataFactory().GetDataUtility();
            utility.InitializeIndicators(new[] { ioc });
            // The base is the empty script, so the only modules present are the ones the terms
            // require.
            IScriptAdapter adapter = utility.CreateScriptAdapterFromIndicators(new[] { ioc }.ToList(), false,
                AuditScript.GetPreconfiguredScriptByType(AuditScriptType.EmptyScript) as AuditScript);

            Script script = XmlUtils.Deserialize<Script>(adapter.CreateScriptFile(utility, Path.Combine(root, "Script.xml")));

            ExecuteModuleCommand[] commands = script.CommandList.OfType<ExecuteModuleCommand>().ToArray();
            // FileItem/Md5sum maps to w32rawfiles and ProcessItem/name maps to
            // w32processes-memory. The names are sorted so that command order does not matter.
            Assert.Equal(new[] { "w32processes-memory", "w32rawfiles" }, commands.Select(c => c.Module.Name).OrderBy(n => n).ToArray());
            ExecuteModuleCommand files = commands.Single(c => c.Module.Name == "w32rawfiles");
            // MD5 collection is switched on because an Md5sum term is present.
            Assert.Equal(true, ((ParameterListModuleConfig)files.Configuration).Parameters["MD5"].Value);
            // "is" becomes an equality test. The content it's contains an apostrophe, so the
            // contains filter quotes it with double quotes.
            Assert.Equal("/FileItem[(Md5sum = '0123456789abcdef0123456789abcdef')]", FilterOf(files));
            Assert.Equal("/ProcessItem[(contains(name, \"it's\"))]", FilterOf(commands.Single(c => c.Module.Name == "w32processes-memory")));
        }

        [Fact]
        public void IndicatorValidation_AgainstTheSessionModules_SortsTermsByWhetherTheyAreCollected()
        {
            string iocDir = Path.Combine(root, "iocs");
            Directory.CreateDirectory(iocDir);
            // Expected results in item order: the process name is collected by w32processes-API
            // (Supported). Md5sum is in w32apifiles, but MD5 is false (NotCollected).
            // FileItem/Nothing is unknown (Unsupported), and a non-mir context type is
            // Unsupported.
            File.WriteAllText(Path.Combine(iocDir, "b.ioc"), "<ioc xmlns=\"http://schemas.quarizo.com/2010/ioc\" id=\"2\"><definition><Indicator operator=\"OR\" id=\"i\">"
                + Item("ProcessItem/name", "v") + Item("FileItem/Md5sum", "v") + Item("FileItem/Nothing", "v") + Item("ProcessItem/name", "v", contextType: "other")
                + "</Indicator></definition></ioc>");
            var modules = new SessionAuditModules();
            modules.Add(new SessionAuditModule { Generator = "w32processes-API" });
            modules.Add(new SessionAuditModule { Generator = "w32apifiles", Configuration = new SessionAuditModuleParameters { new SessionAuditModuleParameter { Name = "MD5", Value = false } } });

            IocValidationResult result = new AuditDataFactory().GetDataUtility().GetScriptBuilder()
                .GetIndicatorValidationResults(iocDir, modules, LoadConfigurationMode.StandardCollector).Single();

            Assert.Equal(new[] { IndicatorTermValidationType.Supported, IndicatorTermValidationType.NotCollected, IndicatorTermValidationType.Unsupported, IndicatorTermValidationType.Unsupported },
                result.IndicatorTerms.Select(t => t.ValidationType).ToArray());
        }

        private static string FilterOf(ExecuteModuleCommand command)
        {
            var config = (ParameterListModuleConfig)command.Filters.Single().Configuration;
            // The expression is trimmed because it may carry surrounding whitespace.
            return config.Parameters["expression"].Value.ToString().Trim();
        }
    }
}
