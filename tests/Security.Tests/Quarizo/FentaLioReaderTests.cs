using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Quarizo;
using Quarizo.Apollo;
using Quarizo.Model;
using Xunit;

namespace Security.Tests.Quarizo
{
    /// <summary>Reading audit files: FentaLioReader finds the item type from itemSchemaLocation.</summary>
    public class FentaLioReaderTests
    {
        private static List<object> Read(string xml, out FentaLioReader reader)
        {
            reader = new FentaLioReader();
            using (XmlReader xr = XmlReader.Create(new StringReader(xml)))
            {
                xr.MoveToContent();
                reader.DetectSchema(xr);
                return reader.ReadItemList(xr).Cast<object>().ToList();
            }
        }

        /// <summary>Two item lists of two types; the process list names a schema base other than its class's.</summary>
        [Fact]
        public void ReadItemList_YieldsTypedItemsOfEachList()
        {
            FentaLioReader reader;
            List<object> processes = Read(
                "<itemList itemSchemaLocation='http://schemas.quarizo.com/2013/11/mir.w32processes' generator='w32processes-memory' generatorVersion='1.0'>" +
                "<ProcessItem uid='1'><pid>4</pid><name>System</name></ProcessItem>" +
                "<ProcessItem uid='2'><pid>312</pid><parentpid>4</parentpid><name>smss.exe</name></ProcessItem></itemList>", out reader);

            Assert.Equal(typeof(ProcessItem), reader.DetectedItemTypes[0]);
            Assert.Equal("w32processes-memory", reader.DetectedSchema.Generator);
            Assert.Equal(new uint?[] { 4, 312 }, processes.Cast<ProcessItem>().Select(p => p.Pid));
            Assert.Equal("smss.exe", ((ProcessItem)processes[1]).Name);

            List<object> registry = Read(
                "<itemList itemSchemaLocation='http://schemas.quarizo.com/2013/11/mir.w32registry'>" +
                "<RegistryItem uid='3'><Path>HKLM\\SOFTWARE\\Run\\x</Path><Type>REG_SZ</Type><Text>c:\\x.exe</Text></RegistryItem></itemList>", out reader);

            RegistryItem value = Assert.IsType<RegistryItem>(Assert.Single(registry));
            Assert.Equal(RegistryItem.RegistryTypes.REG_SZ, value.Type);
            Assert.Equal("c:\\x.exe", value.TextValues.Single());
        }

        /// <summary>Reading a list of the same type again, as for each file of an audit, loads no further assembly.</summary>
        [Fact]
        public void ReadItemList_SameTypeAgain_LoadsNoNewAssembly()
        {
            const string xml = "<itemList itemSchemaLocation='http://schemas.quarizo.com/2013/11/mir.w32processes'>" +
                "<ProcessItem uid='1'><pid>4</pid><name>System</name></ProcessItem></itemList>";
            FentaLioReader reader;
            Read(xml, out reader);
            int loaded = AppDomain.CurrentDomain.GetAssemblies().Length;

            Read(xml, out reader);
            Read(xml, out reader);

            Assert.Equal(loaded, AppDomain.CurrentDomain.GetAssemblies().Length);
        }

        /// <summary>A schema location no format names is refused with the reader's error.</summary>
        [Fact]
        public void DetectSchema_UnknownSchemaLocation_IsRefused()
        {
            FentaLioReader reader;
            var e = Assert.Throws<ApplicationException>(() => Read(
                "<itemList itemSchemaLocation='http://schemas.quarizo.com/2013/11/mir.nosuchaudit'><x/></itemList>", out reader));
            Assert.Equal("Can't get DataFormat from http://schemas.quarizo.com/2013/11/mir.nosuchaudit", e.Message);
        }

        /// <summary>An item the serializer cannot read stops the list with an error naming the item.</summary>
        [Fact]
        public void ReadItemList_BadItem_ThrowsWithContext()
        {
            FentaLioReader reader;
            var e = Assert.Throws<ApplicationException>(() => Read(
                "<itemList itemSchemaLocation='http://schemas.vendor.example/2013/11/mir.w32processes'>" +
                "<ProcessItem><pid>not-a-number</pid></ProcessItem></itemList>", out reader));
            Assert.Contains("ProcessItem", e.Message);
        }

        /// <summary>An issue list, naming its own schema or none, is read as issues.</summary>
        [Theory]
        [InlineData("<IssueList itemSchemaLocation='http://schemas.quarizo.com/2013/11/issues'>")]
        [InlineData("<IssueList>")]
        public void ReadItemList_IssueList_YieldsIssues(string container)
        {
            FentaLioReader reader;
            List<object> issues = Read(
                container + "<Issue number='15001' level='Error' summary='Access denied' /></IssueList>", out reader);

            Issue issue = Assert.IsType<Issue>(Assert.Single(issues));
            Assert.Equal(IssueLevel.Error, issue.Level);
            Assert.Equal("15001", issue.Code);
        }

        /// <summary>A legacy container registered with its item types, naming no schema, is read as those items.</summary>
        [Fact]
        public void ReadItemList_RegisteredLegacyContainer_YieldsItsItems()
        {
            var reader = new FentaLioReader();
            reader.LegacyTypesByContainer = new Dictionary<string, Type[]> { { "ProcessList", new[] { typeof(ProcessItem) } } };
            using (XmlReader xr = XmlReader.Create(new StringReader("<ProcessList><ProcessItem><pid>4</pid></ProcessItem></ProcessList>")))
            {
                xr.MoveToContent();
                reader.DetectSchema(xr);
                ProcessItem process = Assert.IsType<ProcessItem>(Assert.Single(reader.ReadItemList(xr).Cast<object>()));
                Assert.Equal(4u, process.Pid);
            }
        }

        /// <summary>A data formats file adds a schema location for a known MIME type.</summary>
        [Fact]
        public void DataFormatsFile_AddsSchemaLocationForKnownMimeType()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file,
                "<dataFormats><format schema='http://schemas.test.example/9/procs' container='itemList' " +
                "mimeType='application/vnd.quarizo.mir.w32processes+xml' /></dataFormats>");

            DataFormat.InitializeKnownMimeTypesFromDataFormatsDatabase(file);

            Assert.Equal(typeof(ProcessItem), DataFormat.FromSchema("http://schemas.test.example/9/procs").RuntimeType);
        }

        /// <summary>Describing an item: its type and the visible properties, hex converters resolved.</summary>
        [Fact]
        public void ItemToString_DescribesVisibleProperties()
        {
            var module = new ModuleItem { ModuleName = "ntdll.dll", ModuleAddress = 0x7ff0 };

            string text = module.ToString();

            Assert.StartsWith("(ModuleItem) ", text);
            Assert.Contains("ModuleName:\"ntdll.dll\"", text);
            Assert.DoesNotContain("ItemId", text);
        }
    }
}
