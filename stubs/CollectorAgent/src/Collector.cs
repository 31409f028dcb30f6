// Part of the collector agent stand-in: collects what a module asks for from this machine and writes it as an
// item list (<itemList generator itemSchemaLocation> with one element per item) or as acquired files.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Xml;

namespace CollectorAgent
{
    /// <summary>
    /// Collects the modules it knows from this machine into the result folder.
    /// </summary>
    public class Collector
    {
        #region Fields

        private const string SchemaBase = "http://schemas.quarizo.com/2013/11/";

        private readonly string folder;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a collector that writes into the given result folder.
        /// </summary>
        public Collector(string folder)
        {
            this.folder = folder;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Collects one module; false when the module is not one this agent collects.
        /// </summary>
        public bool Collect(string module, ModuleParameters parameters, ModuleOutput result)
        {
            switch (module)
            {
                case "w32system":
                    WriteItems(result, "mir.w32system", "SystemInfoItem", new[] { SystemInfo() });
                    return true;
                case "w32processes-memory":
                case "w32processes-API":
                case "w32processes-handle":
                    WriteItems(result, "mir.w32processes", "ProcessItem", Processes(parameters));
                    return true;
                case "w32apifiles":
                case "w32rawfiles":
                    WriteItems(result, "mir.w32files", "FileItem", Files(parameters));
                    return true;
                case "w32useraccounts":
                    WriteItems(result, "mir.w32useraccounts", "UserItem", Users());
                    return true;
                case "w32processes-memoryacquire":
                    AcquireProcess(parameters, result);
                    return true;
                case "w32driver-memoryacquire":
                    AcquireDriver(parameters, result);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the items as "&lt;module&gt;.xml" (numbered when the module runs again).
        /// </summary>
        private void WriteItems(ModuleOutput result, string schema, string element, IEnumerable<List<KeyValuePair<string, object>>> items)
        {
            string name = result.Module + ".xml";
            for (int i = 1; File.Exists(Path.Combine(folder, name)); i++)
            {
                name = string.Format("{0}.{1}.xml", result.Module, i);
            }
            using (XmlWriter w = XmlWriter.Create(Path.Combine(folder, name), new XmlWriterSettings { Indent = true }))
            {
                w.WriteStartElement("itemList");
                w.WriteAttributeString("generator", result.Module);
                w.WriteAttributeString("generatorVersion", result.Version);
                w.WriteAttributeString("itemSchemaLocation", SchemaBase + schema);
                foreach (List<KeyValuePair<string, object>> item in items)
                {
                    w.WriteStartElement(element);
                    w.WriteAttributeString("created", XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc));
                    foreach (KeyValuePair<string, object> field in item.Where(f => f.Value != null))
                    {
                        w.WriteElementString(field.Key, ToXml(field.Value));
                    }
                    w.WriteEndElement();
                    result.ItemCount++;
                }
                w.WriteEndElement();
            }
            result.Files[name] = SchemaBase + schema;
        }

        private static string ToXml(object value)
        {
            if (value is DateTime)
            {
                return XmlConvert.ToString(((DateTime)value).ToUniversalTime(), XmlDateTimeSerializationMode.Utc);
            }
            if (value is TimeSpan)
            {
                return XmlConvert.ToString((TimeSpan)value);
            }
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        #endregion

        #region Audits

        private static IEnumerable<List<KeyValuePair<string, object>>> Processes(ModuleParameters parameters)
        {
            string pidText = parameters["pid"];
            string nameFilter = parameters["process name"];
            foreach (Process process in Process.GetProcesses().OrderBy(p => p.Id))
            {
                if (!string.IsNullOrEmpty(pidText) && pidText != "0" && pidText != process.Id.ToString())
                {
                    continue;
                }
                ProcessInfo info = ProcessInfo.Read(process);
                if (info == null || (!string.IsNullOrEmpty(nameFilter) && !string.Equals(nameFilter, info.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }
                yield return new List<KeyValuePair<string, object>>
                {
                    Field("pid", info.Pid),
                    Field("parentpid", info.ParentPid),
                    Field("Username", info.User),
                    Field("path", info.Directory),
                    Field("name", info.Name),
                    Field("arguments", info.Arguments),
                    Field("startTime", info.StartTime),
                };
            }
        }

        private static IEnumerable<List<KeyValuePair<string, object>>> Files(ModuleParameters parameters)
        {
            string root = parameters["Path"];
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
            {
                throw new ApplicationException(string.Format("The Path parameter must name an existing folder; it is '{0}'.", root));
            }
            string pattern = parameters["Regex"];
            Regex regex = string.IsNullOrEmpty(pattern) ? null : new Regex(pattern, RegexOptions.IgnoreCase);
            bool md5 = parameters.IsSet("MD5");
            foreach (string file in Directory.EnumerateFiles(Path.GetFullPath(root), "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                if (regex != null && !regex.IsMatch(file))
                {
                    continue;
                }
                FileInfo fi = new FileInfo(file);
                yield return new List<KeyValuePair<string, object>>
                {
                    Field("FullPath", fi.FullName),
                    Field("Drive", Path.GetPathRoot(fi.FullName).TrimEnd('\\', '/')),
                    Field("FilePath", fi.DirectoryName),
                    Field("FileName", fi.Name),
                    Field("FileExtension", fi.Extension),
                    Field("SizeInBytes", fi.Length),
                    Field("Created", fi.CreationTimeUtc),
                    Field("Modified", fi.LastWriteTimeUtc),
                    Field("Accessed", fi.LastAccessTimeUtc),
                    Field("Changed", fi.LastWriteTimeUtc),
                    Field("Md5sum", md5 ? Md5(file) : null),
                };
            }
        }

        private static List<KeyValuePair<string, object>> SystemInfo()
        {
            string os = Environment.OSVersion.ToString();
            string release = ReadFirstLine("/proc/sys/kernel/osrelease");
            string cpu = File.Exists("/proc/cpuinfo") ? File.ReadLines("/proc/cpuinfo").Where(l => l.StartsWith("model name")).Select(l => l.Split(':')[1].Trim()).FirstOrDefault() : null;
            Dictionary<string, long> memory = File.Exists("/proc/meminfo") ? File.ReadLines("/proc/meminfo")
                .Select(l => l.Split(':')).Where(p => p.Length == 2).ToDictionary(p => p[0], p => long.Parse(p[1].Trim().Split(' ')[0]) * 1024) : new Dictionary<string, long>();
            string uptime = ReadFirstLine("/proc/uptime");
            string ip = Dns.GetHostAddresses(Dns.GetHostName()).Where(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).Select(a => a.ToString()).FirstOrDefault();
            return new List<KeyValuePair<string, object>>
            {
                Field("machine", Environment.MachineName),
                Field("totalphysical", memory.ContainsKey("MemTotal") ? (object)memory["MemTotal"] : null),
                Field("availphysical", memory.ContainsKey("MemAvailable") ? (object)memory["MemAvailable"] : null),
                Field("uptime", uptime == null ? TimeSpan.FromMilliseconds(Environment.TickCount & int.MaxValue) : TimeSpan.FromSeconds(Math.Floor(double.Parse(uptime.Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture)))),
                Field("OS", release == null ? os : os + " " + release),
                Field("OSbitness", Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit"),
                Field("hostname", Dns.GetHostName()),
                Field("date", DateTime.UtcNow),
                Field("user", Environment.UserName),
                Field("domain", Environment.UserDomainName),
                Field("processor", cpu),
                Field("timezoneStandard", TimeZoneInfo.Local.StandardName),
                Field("primaryIpv4Address", ip),
            };
        }

        /// <summary>
        /// The accounts of /etc/passwd here (the Windows account database is not read by this stand-in).
        /// </summary>
        private static IEnumerable<List<KeyValuePair<string, object>>> Users()
        {
            if (!File.Exists("/etc/passwd"))
            {
                throw new ApplicationException("No account database this agent can read.");
            }
            foreach (string[] entry in File.ReadLines("/etc/passwd").Select(l => l.Split(':')).Where(p => p.Length >= 7))
            {
                yield return new List<KeyValuePair<string, object>>
                {
                    Field("Username", entry[0]),
                    Field("SecurityID", entry[2]),
                    Field("fullname", entry[4].Split(',')[0]),
                    Field("homedirectory", entry[5]),
                    Field("scriptpath", entry[6]),
                };
            }
        }

        #endregion

        #region Acquisitions

        /// <summary>
        /// Process acquisition: the process's image file, taken from this machine; the memory image the script
        /// names is not read.
        /// </summary>
        private void AcquireProcess(ModuleParameters parameters, ModuleOutput result)
        {
            int pid;
            if (!int.TryParse(parameters["pid"], out pid) || pid <= 0)
            {
                Nothing(result, string.Format("No process id given ('{0}').", parameters["pid"]));
                return;
            }
            ProcessInfo info;
            try
            {
                info = ProcessInfo.Read(Process.GetProcessById(pid));
            }
            catch (ArgumentException)
            {
                info = null;
            }
            if (info == null)
            {
                Nothing(result, string.Format("Process {0} was not found.", pid));
                return;
            }
            if (info.Directory == null)
            {
                Nothing(result, string.Format("Process {0} has no image to acquire.", pid));
                return;
            }
            string name = string.Format("{0}-{1}.process.mem", info.Name, pid);
            File.Copy(Path.Combine(info.Directory, info.Name), Path.Combine(folder, name));
            Acquired(result, name);
        }

        /// <summary>
        /// Driver acquisition: the driver's file, found by name among this machine's drivers (System32\drivers
        /// on Windows, the kernel's module tree on Linux).
        /// </summary>
        private void AcquireDriver(ModuleParameters parameters, ModuleOutput result)
        {
            string driver = parameters["driver name"];
            if (string.IsNullOrEmpty(driver))
            {
                Nothing(result, "No driver name given.");
                return;
            }
            string baseName = Path.GetFileNameWithoutExtension(Path.GetFileName(driver.Replace('\\', '/'))).Replace('-', '_');
            List<string> roots = new List<string> { Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "drivers") };
            string release = ReadFirstLine("/proc/sys/kernel/osrelease");
            if (release != null)
            {
                roots.Add(Path.Combine("/lib/modules", release));
            }
            string found = roots.Where(Directory.Exists)
                .SelectMany(r => Directory.EnumerateFiles(r, "*", SearchOption.AllDirectories))
                .FirstOrDefault(f => string.Equals(Path.GetFileName(f).Split('.')[0].Replace('-', '_'), baseName, StringComparison.OrdinalIgnoreCase));
            if (found == null)
            {
                Nothing(result, string.Format("Driver '{0}' was not found on this machine.", driver));
                return;
            }
            string name = Path.GetFileName(found);
            File.Copy(found, Path.Combine(folder, name));
            Acquired(result, name);
        }

        private static void Acquired(ModuleOutput result, string file)
        {
            result.Files[file] = null;
            result.ItemCount++;
        }

        private static void Nothing(ModuleOutput result, string message)
        {
            result.AcquiredNothing = true;
            result.Message = message;
        }

        #endregion

        #region Helpers

        private static KeyValuePair<string, object> Field(string name, object value)
        {
            return new KeyValuePair<string, object>(name, value);
        }

        private static string ReadFirstLine(string file)
        {
            return File.Exists(file) ? File.ReadLines(file).FirstOrDefault() : null;
        }

        private static string Md5(string file)
        {
            try
            {
                using (MD5 md5 = MD5.Create())
                using (FileStream stream = File.OpenRead(file))
                {
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
                }
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }

        #endregion
    }
}
