using System;
using System.IO;
using ElleRia.Utils;
using Xunit;

namespace Security.Tests.Outside
{
    /// <summary>
    /// The outside-program tests run one at a time and apart from the others: the agent writes one log, and the
    /// delegators save their folders in the one user.config.
    /// </summary>
    [CollectionDefinition("Outside", DisableParallelization = true)]
    public class OutsideCollection
    {
    }

    /// <summary>
    /// Puts the outside programs (the stand-ins, and the proxy host) where the program looks for them beside the
    /// application, and writes the test's input: a folder, IOC files.
    /// </summary>
    public sealed class OutsideFixture : IDisposable
    {
        public const string IocNamespace = "http://schemas.quarizo.com/2010/ioc";

        public OutsideFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "outside-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);

            lock (PlaceLock)
            {
                if (!placed)
                {
                    Place();
                    placed = true;
                }
            }
        }

        private static readonly object PlaceLock = new object();
        private static bool placed;

        /// <summary>
        /// StandIns.targets puts Agent/ and IOCFinder/ beside the test assembly; the proxy host goes to ElleRia/
        /// under the application folder (once for all tests).
        /// </summary>
        private static void Place()
        {
            string bin = Path.GetDirectoryName(typeof(OutsideFixture).Assembly.Location);
            string app = AssemblyUtils.GetApplicationDir();
            foreach (string file in new[] { "Agent/x64/mAgent.exe", "Agent/x86/mAgent.exe", "IOCFinder/x64/IOCFinder.exe",
                "IOCFinder/x86/IOCFinder.exe", "ElleRia.Utils.Uac.exe", "ElleRia.dll" })
            {
                string target = Path.GetFullPath(Path.Combine(app, file.StartsWith("ElleRia") ? "ElleRia" : string.Empty, file));
                if (target != Path.GetFullPath(Path.Combine(bin, file)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(Path.Combine(bin, file), target, true);
                }
            }
        }

        /// <summary>
        /// The test's own temporary folder.
        /// </summary>
        public string Root { get; private set; }

        /// <summary>
        /// A new folder under Root.
        /// </summary>
        public string Folder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(Root, name)).FullName;
        }

        /// <summary>
        /// An IOC file with one Indicator of the given operator over IndicatorItems "document|search|condition|content".
        /// </summary>
        public string WriteIoc(string folder, string name, string op, params string[] terms)
        {
            string items = string.Empty;
            foreach (string term in terms)
            {
                string[] p = term.Split('|');
                items += "<IndicatorItem condition='" + p[2] + "'><Context document='" + p[0] + "' search='" + p[1] + "' type='mir'/>"
                    + "<Content type='string'>" + p[3] + "</Content></IndicatorItem>";
            }
            string file = Path.Combine(folder, name + ".ioc");
            File.WriteAllText(file, "<ioc xmlns='" + IocNamespace + "' id='" + name + "'><short_description>" + name + "</short_description>"
                + "<definition><Indicator operator='" + op + "'>" + items + "</Indicator></definition></ioc>");
            return file;
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
