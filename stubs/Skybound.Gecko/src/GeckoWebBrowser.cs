// Stand-in for the outside browser control: the members 011's IocReportView calls, handed on
// to WinForms' WebBrowser (the browser engine that Windows carries).
using System.Reflection;

[assembly: AssemblyTitle("Skybound.Gecko (stand-in)")]
[assembly: AssemblyVersion("1.0.0.0")]

namespace Skybound.Gecko
{
    using System.Windows.Forms;

    /// <summary>
    /// Start of the browser engine.
    /// </summary>
    public static class Xpcom
    {
        /// <summary>
        /// The engine folder named at start.
        /// </summary>
        public static string BinDirectory { get; private set; }

        /// <summary>
        /// Starts the engine from <paramref name="binDirectory"/>; the WebBrowser this stand-in hands on
        /// to is part of Windows, so only the folder is kept.
        /// </summary>
        public static void Initialize(string binDirectory)
        {
            BinDirectory = binDirectory;
        }
    }

    /// <summary>
    /// A browser control.
    /// </summary>
    public class GeckoWebBrowser : WebBrowser
    {
        /// <summary>
        /// Creates a browser that shows no script error dialogs.
        /// </summary>
        public GeckoWebBrowser()
        {
            this.ScriptErrorsSuppressed = true;
        }

        /// <summary>
        /// Whether the browser's own context menu is turned off.
        /// </summary>
        public bool NoDefaultContextMenu
        {
            get { return !this.IsWebBrowserContextMenuEnabled; }
            set { this.IsWebBrowserContextMenuEnabled = !value; }
        }
    }
}
