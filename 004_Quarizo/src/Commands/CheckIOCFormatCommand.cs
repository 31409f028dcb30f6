/*
 * Classifies every IOC XML file in a folder, or one given file, by how its root is laid out, and
 * reports how many are not unencapsulated OpenIOC. InnerExecute lists the files and loads each one
 * into an XmlDocument. It builds a namespace manager from that document, stores it in
 * IocNamespaceManager and then calls GetIocFormat, which reads that property, so the manager must
 * be set first. Each file gets one console line and the run ends with a summary; ContainsNonUIOC
 * ends up true when any file that loaded was not unencapsulated.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Xml;
using Quarizo.Model;
using ElleRia.Utils;

namespace Quarizo.Commands
{
    [CommandLineCommand("checkformat", Usage="Checks for the IOC format of each IOC in a folder full of .ioc files")]
    public class CheckIOCFormatCommand : CommandLineCommandBase
    {
        /// <summary>
        /// These paths are absolute, so only the root decides the format. An encapsulated IOC has a
        /// mioc:ioc element directly under a resource root, and an unencapsulated one has mioc:ioc
        /// as the root itself. The old format has an unprefixed definition element under resource.
        /// The mioc prefix resolves only through a namespace manager that maps it, as
        /// ConfigureIocNamespaces does.
        /// </summary>
        private string EncapIocXPath = string.Format("/resource/{0}:ioc", "mioc");
        private string UnEncapIocXPath = string.Format("/{0}:ioc", "mioc");
        private string OldIocXPath = "/resource/definition";
        /// <summary>
        /// Backing delegate for ProgressChanged; the event's add and remove swap it atomically, and
        /// OnProgressChanged reads it once.
        /// </summary>
        private ProgressChangedEventHandler progressChangedHandler;

        [CommandLineParameter("iocdir", Usage="Directory containing indicator resources")]
        public string IocDir { get; set; }

        [CommandLineParameter("iocpath", Usage="File containing indicator resource")]
        public string IocPath { get; set; }

        [CommandLineParameter("iocfile-pattern", AdvancedUsage="Pattern for ioc files", DefaultValue="*.ioc")]
        public string IocFilePattern { get; set; }

        /// <summary>
        /// Set by InnerExecute at the end of a run: true when at least one file loaded but was not
        /// Unencapsulated, which includes Old and Unknown files. Files that threw are not counted.
        /// </summary>
        public bool ContainsNonUIOC { get; set; }

        public event ProgressChangedEventHandler ProgressChanged
        {
            // Lock-free subscribe: combine the new handler with the delegate last read, and
            // CompareExchange stores the result only if the field still holds that delegate. If
            // another thread changed the field meanwhile, the returned value becomes the new
            // current and the loop retries, so no concurrent subscription is lost.
            add
            {
                ProgressChangedEventHandler current = this.progressChangedHandler;
                ProgressChangedEventHandler previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref this.progressChangedHandler, (ProgressChangedEventHandler)Delegate.Combine(previous, value), previous);
                }
                while (current != previous);
            }
            // Same retry loop as add, using Delegate.Remove; removing a handler that is not
            // subscribed leaves the field unchanged and ends the loop on the first pass.
            remove
            {
                ProgressChangedEventHandler current = this.progressChangedHandler;
                ProgressChangedEventHandler previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref this.progressChangedHandler, (ProgressChangedEventHandler)Delegate.Remove(previous, value), previous);
                }
                while (current != previous);
            }
        }

        protected virtual void OnProgressChanged(ProgressChangedEventArgs e)
        {
            // Copied into a local so that a concurrent remove between the null check and the call
            // cannot leave a null to invoke.
            ProgressChangedEventHandler handler = this.progressChangedHandler;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public XmlNamespaceManager IocNamespaceManager { get; set; }

        /// <summary>
        /// Setup namespaces for IOC XPaths.
        /// </summary>
        /// <param name="doc">XmlDocument to create the namespacemanager from.</param>
        public virtual XmlNamespaceManager ConfigureIocNamespaces(XmlDocument doc)
        {
            // The manager is built on this document's NameTable, so it belongs to that one
            // document; InnerExecute rebuilds it for every file.
            XmlNamespaceManager newmgr = new XmlNamespaceManager(doc.NameTable);
            newmgr.AddNamespace("mioc", "http://schemas.quarizo.com/2010/ioc");
            return newmgr;
        }

        /// <summary>
        /// Gets the IOC Format for an IOC.
        /// </summary>
        /// <param name="doc">XmlDocument of IOC</param>
        /// <returns>Format of IOC</returns>
        public virtual IOCFormat GetIocFormat(XmlDocument doc)
        {

            // Does it encapsulate itself in iocs?
            XmlNode encapIoc = doc.SelectSingleNode(this.EncapIocXPath, this.IocNamespaceManager);
            // The checks run in this order and the first match wins, so a resource root that holds
            // both a mioc:ioc and a definition child is reported as Encapsulated.
            if (encapIoc != null)
                return IOCFormat.Encapsulated;

            // No namespace manager is passed, so definition matches only an element in no
            // namespace; a namespaced definition element falls through to the next check.
            XmlNode oldIoc = doc.SelectSingleNode(this.OldIocXPath);
            if (oldIoc != null)
                return IOCFormat.Old;

            XmlNode unencapIoc = doc.SelectSingleNode(this.UnEncapIocXPath, this.IocNamespaceManager);
            if (unencapIoc != null)
                return IOCFormat.Unencapsulated;


            // Anything else ends up here, such as a different root, or a document where the ioc
            // element sits in another namespace URI.
            return IOCFormat.Unknown;
        }

        protected override void InnerExecute()
        {
            // Reset first so that an instance run again does not keep the flag from an earlier
            // run.
            ContainsNonUIOC = false;
            if (this.IocDir != null || this.IocPath != null)
            {
                string[] files = null;
                // iocdir wins when both options are given; only the top folder is searched, using
                // IocFilePattern.
                if (this.IocDir != null)
                {
                    files = Directory.GetFiles(this.IocDir, this.IocFilePattern, SearchOption.TopDirectoryOnly);
                }
                else
                {
                    files = new string[] { this.IocPath };
                }

                this.WriteLine("Found {0} files", files.Length);
                // i is 1-based and advances only after a file loads, so a failed file does not use
                // up a number. With files A, B and C where B fails, the lines read [1/3] A and
                // [2/3] C, and the summary says 2 checked, 1 failed.
                int i = 1;
                int failures = 0;
                int nonUIOC = 0;
                foreach (string iocFilePath in files)
                {
                    try
                    {
                        using (var iocReader = XmlReader.Create(iocFilePath))
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.Load(iocReader);
                            // Must come before GetIocFormat, whose prefixed XPaths read this
                            // property.
                            this.IocNamespaceManager = this.ConfigureIocNamespaces(doc);
                            IOCFormat ioctype = this.GetIocFormat(doc);
                            if (ioctype == Model.IOCFormat.Old)
                            {
                                this.WriteLine("[{0}/{1}] {2} => Old IOC Format", i, files.Length, iocFilePath);
                            }
                            else if (ioctype == Model.IOCFormat.Unencapsulated)
                            {
                                this.WriteLine("[{0}/{1}] {2} => Unencapsulated OpenIOC Format", i, files.Length, iocFilePath);
                            }
                            else if (ioctype == Model.IOCFormat.Encapsulated)
                            {
                                this.WriteLine("[{0}/{1}] {2} => Encapsulated OpenIOC Format", i, files.Length, iocFilePath);
                            }
                            else
                            {
                                this.WriteLine("[{0}/{1}] {2} => Unknown Format", i, files.Length, iocFilePath);
                            }

                            // Unknown counts here too, not only Old and Encapsulated.
                            if (ioctype != IOCFormat.Unencapsulated)
                                nonUIOC += 1;

                            i += 1;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A load or parse error in one file is reported and counted, and the loop
                        // moves on to the next file.
                        this.WriteError("Error checking {0}: {1}", iocFilePath, ex);
                        failures += 1;
                    }
                }

                if (nonUIOC > 0)
                    this.ContainsNonUIOC = true;
                // i - 1 undoes the extra increment and gives the number of files that loaded.
                this.WriteLine("Checked {0} indicators ({1} failed) and {2} were not Unencapsulated OpenIOC format", i - 1, failures, nonUIOC);
            }
            else
            {
                // Reached when neither iocdir nor iocpath is given.
                throw new ApplicationException("Must specify iocdir");
            }
        }
    }
}
