using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ElleRia.Utils;

namespace Security.Tests.IocTool
{
    /// <summary>Runs the toolset's commands as its Main does, in a temporary folder, and writes small IOC files.</summary>
    public sealed class IocToolRun : IDisposable
    {
        /// <summary>
        /// This is the IOC namespace that every written ioc declares.
        /// </summary>
        public const string Ns = "http://schemas.quarizo.com/2010/ioc";

        public IocToolRun()
        {
            // Each run gets a new GUID-named folder so that tests never share files.
            Dir = Path.Combine(Path.GetTempPath(), "ioctool-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
        }

        public string Dir { get; private set; }
        public string Output { get; private set; }
        public string Error { get; private set; }

        public string PathOf(string name)
        {
            return Path.Combine(Dir, name);
        }

        /// <summary>The application loads Program's commands; the one named by args[0] is created and run.</summary>
        public int Run(params string[] args)
        {
            var app = new CommandLineApplication();
            app.LoadCommands(global::Quarizo.Program.Commands);
            // args[0] picks the command type. The full array, name included, is then passed to
            // ExecuteCommand.
            var command = (ICommandLineCommand)Activator.CreateInstance(app.CLICommandTypes[args[0]]);
            var output = new StringWriter();
            var error = new StringWriter();
            // Output and Error are set in finally so that tests can read them after the command
            // throws.
            try
            {
                // TextReader.Null means the command reads no input.
                return app.ExecuteCommand(TextReader.Null, output, error, command, args);
            }
            finally
            {
                Output = output.ToString();
                Error = error.ToString();
            }
        }

        /// <summary>Writes an ioc (in a resource unless bare) with one indicator of the given items.</summary>
        public string WriteIoc(string name, string id, string items, bool bare = false, string modified = "2020-01-01T00:00:00Z", string op = "OR")
        {
            // Values are inserted without escaping, so ids, items and dates must not contain
            // quotes or angle brackets. Every ioc gets two threatgroup links, APT and other, and
            // an indicator with the id plus "-i".
            string ioc = "<ioc xmlns='" + Ns + "' id='" + id + "' last-modified='" + modified + "'><short_description>" + id + "</short_description>" +
                "<links><link rel='threatgroup'>APT</link><link rel='threatgroup'>other</link></links>" +
                "<definition><Indicator operator='" + op + "' id='" + id + "-i'>" + items + "</Indicator></definition></ioc>";
            File.WriteAllText(PathOf(name), bare ? ioc : "<resource name='" + id + "'>" + ioc + "</resource>");
            return PathOf(name);
        }

        public static string Item(string search, string content, string type = "string", string document = "FileItem", string contextType = "mir")
        {
            // The item id is the search text, so two items with the same search in one indicator
            // share an id.
            return "<IndicatorItem id='" + search + "' condition='is'><Context document='" + document + "' search='" + search + "' type='" + contextType + "'/>" +
                "<Content" + (type == null ? "" : " type='" + type + "'") + ">" + content + "</Content></IndicatorItem>";
        }

        public string WriteTerms(string name, params string[] textAndType)
        {
            string xml = "<iocterms>";
            // Arguments come in text and display-type pairs. An odd count throws
            // IndexOutOfRangeException at the last text.
            for (int i = 0; i < textAndType.Length; i += 2)
            {
                xml += "<iocterm text='" + textAndType[i] + "' display-type='" + textAndType[i + 1] + "'/>";
            }
            File.WriteAllText(PathOf(name), xml + "</iocterms>");
            return PathOf(name);
        }

        /// <summary>Starts the stand-in controller over a folder of this run on a free loopback port.</summary>
        public global::IocController.ControllerServer StartController(string folder, string version, out string uri)
        {
            // Port 0 lets the system choose a free port. The probe is stopped so that the server
            // can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            uri = "http://127.0.0.1:" + port + "/";
            var server = new global::IocController.ControllerServer(uri, PathOf(folder), version, "admin", "pw");
            server.Start();
            return server;
        }

        public void Dispose()
        {
            try
            {
                // A failed cleanup must not fail the test, so an IOException is ignored.
                Directory.Delete(Dir, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
