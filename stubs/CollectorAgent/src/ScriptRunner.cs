// Part of the collector agent stand-in: runs a script's module commands and writes the result folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace CollectorAgent
{
    /// <summary>
    /// Runs the module commands of a script into one new result folder.
    /// </summary>
    public class ScriptRunner
    {
        #region Fields

        private const string XsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";

        private readonly AgentLog log;
        private readonly List<ModuleOutput> results = new List<ModuleOutput>();
        private readonly List<string[]> issues = new List<string[]>();

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a runner that logs to the given log.
        /// </summary>
        public ScriptRunner(AgentLog log)
        {
            this.log = log;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs every ExecuteModuleCommand of the script and returns the exit code.
        /// </summary>
        public int Run(string script, string output)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(script);
            List<XmlElement> commands = doc.GetElementsByTagName("command").OfType<XmlElement>()
                .Where(c => c.GetAttribute("type", XsiNamespace) == "ExecuteModuleCommand" && c["module"] != null).ToList();
            if (commands.Count == 0)
            {
                throw new ApplicationException(string.Format("Script '{0}' has no module commands.", script));
            }

            string folder = CreateResultFolder(output);
            log.Info(string.Format("Creating directory '{0}'.", folder));
            Collector collector = new Collector(folder);
            bool acquiredNothing = false;

            foreach (XmlElement command in commands)
            {
                string module = command["module"].GetAttribute("name").Trim();
                ModuleParameters parameters = new ModuleParameters(command["config"]);
                log.Info(string.Format("Executing command '{0}'...", module));
                ModuleOutput result = new ModuleOutput { Module = module, Version = command["module"].GetAttribute("version"), Config = command["config"] };
                try
                {
                    if (!collector.Collect(module, parameters, result))
                    {
                        AddIssue(module, "Warning", string.Format("Module '{0}' is not collected by this agent.", module));
                    }
                    else if (result.AcquiredNothing)
                    {
                        acquiredNothing = true;
                        AddIssue(module, "Error", result.Message);
                    }
                }
                catch (Exception ex)
                {
                    AddIssue(module, "Error", ex.Message);
                }
                results.Add(result);
                log.Info(string.Format("Completed Command '{0}': {1} item(s).", module, result.ItemCount));
            }

            WriteBatchResult(folder);
            log.Info(string.Format("Saving batch result to '{0}'.", folder));
            return acquiredNothing ? 2 : 0;
        }

        private void AddIssue(string module, string level, string summary)
        {
            issues.Add(new[] { module, level, summary });
            log.Error(string.Format("{0}: {1}", module, summary));
        }

        /// <summary>
        /// A folder named by the current time under the output folder, with a counter if that name is taken.
        /// </summary>
        private static string CreateResultFolder(string output)
        {
            string name = Path.Combine(Path.GetFullPath(output), DateTime.Now.ToString("yyyyMMddHHmmss"));
            string folder = name;
            for (int i = 1; Directory.Exists(folder); i++)
            {
                folder = name + "_" + i;
            }
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// BatchResults.xml: one module result per command, with its configuration and the item lists written;
        /// BatchResults.Issues.xml: the issues, when there are any.
        /// </summary>
        private void WriteBatchResult(string folder)
        {
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true };
            using (XmlWriter w = XmlWriter.Create(Path.Combine(folder, "BatchResults.xml"), settings))
            {
                w.WriteStartElement("batchresult");
                w.WriteAttributeString("xmlns", "xsi", null, XsiNamespace);
                w.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
                w.WriteStartElement("moduleresults");
                foreach (ModuleOutput result in results)
                {
                    w.WriteStartElement("moduleresult");
                    w.WriteAttributeString("type", XsiNamespace, "AuditModuleResult");
                    if (result.Config != null)
                    {
                        result.Config.WriteTo(w);
                    }
                    foreach (string file in result.Files.Where(f => f.Value != null).Select(f => f.Key))
                    {
                        w.WriteStartElement("auditdata");
                        w.WriteAttributeString("generator", result.Module);
                        w.WriteAttributeString("generatorVersion", result.Version);
                        w.WriteAttributeString("itemSchemaLocation", result.Files[file]);
                        w.WriteAttributeString("href", file);
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndElement();
            }

            if (issues.Count == 0)
            {
                return;
            }
            using (XmlWriter w = XmlWriter.Create(Path.Combine(folder, "BatchResults.Issues.xml"), settings))
            {
                w.WriteStartElement("IssueList");
                w.WriteAttributeString("xmlns", "xsi", null, XsiNamespace);
                w.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
                int number = 1;
                foreach (string[] issue in issues)
                {
                    w.WriteStartElement("Issue");
                    w.WriteAttributeString("number", (number++).ToString());
                    w.WriteAttributeString("level", issue[1]);
                    w.WriteAttributeString("summary", issue[2]);
                    w.WriteStartElement("context");
                    w.WriteAttributeString("type", XsiNamespace, "xsd:string");
                    w.WriteString(issue[0]);
                    w.WriteEndElement();
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
        }

        #endregion
    }

    /// <summary>
    /// What one module command produced: its files (item lists with their schema, or acquired files with
    /// none) and how many items.
    /// </summary>
    public class ModuleOutput
    {
        /// <summary>
        /// The module name (the generator of its item lists).
        /// </summary>
        public string Module { get; set; }

        /// <summary>
        /// The module version the script asked for.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// The command's config element, copied into the batch result.
        /// </summary>
        public XmlElement Config { get; set; }

        /// <summary>
        /// File name in the result folder, and its item schema (null for an acquired file).
        /// </summary>
        public Dictionary<string, string> Files { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Items written, or files acquired.
        /// </summary>
        public int ItemCount { get; set; }

        /// <summary>
        /// Set by an acquisition that found nothing to acquire; Message says why.
        /// </summary>
        public bool AcquiredNothing { get; set; }

        /// <summary>
        /// Why nothing was acquired.
        /// </summary>
        public string Message { get; set; }
    }

    /// <summary>
    /// The parameters of a module command's config (parameters/param[@name]/value), by name, ignoring case.
    /// </summary>
    public class ModuleParameters
    {
        private readonly List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Reads the params of a config element (which may be null).
        /// </summary>
        public ModuleParameters(XmlElement config)
        {
            if (config == null)
            {
                return;
            }
            foreach (XmlElement param in config.GetElementsByTagName("param").OfType<XmlElement>())
            {
                XmlElement value = param["value"];
                values.Add(new KeyValuePair<string, string>(param.GetAttribute("name"), value == null ? null : value.InnerText));
            }
        }

        /// <summary>
        /// The first non-empty value of the parameter, or null.
        /// </summary>
        public string this[string name]
        {
            get
            {
                return values.Where(v => string.Equals(v.Key, name, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(v.Value))
                    .Select(v => v.Value).FirstOrDefault();
            }
        }

        /// <summary>
        /// True when the parameter is set to true.
        /// </summary>
        public bool IsSet(string name)
        {
            return string.Equals(this[name], "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
