/*
 * Scans indicator documents from a controller feed for Content nodes that lack a type attribute,
 * fills each one from a terms database keyed on the sibling Context search text, and posts the
 * repaired document back to its own URI. InnerExecute checks the inputs, loads the terms list and
 * checks the backup directory. It then builds the feed URI and a shared WebClient, checks the
 * controller version and hands control to the base command. For each entry, OnFeedEntryAvailable
 * loads the document, patches it in memory, writes an optional disk backup, uploads it and records
 * the URI as fixed, failed or skipped. The four lists feed the summary printed at the end of
 * InnerExecute.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using ElleRia.Utils;
using Quarizo.Model;

namespace Quarizo.Commands
{
    /// <summary>
    /// Downloads a series of IOCs from a Quarizo Controller and scan for missing display types and repairs them
    /// </summary>
    [CommandLineCommand("fixindicators", Usage = "Scans the Indicators on a given controller for missing Display Types on the Content of Indicator Terms.  Fixing them before posting them back to the controller.")]
    public class FixMissingDisplayTypesCommand : DownloadFeedEntriesCommand
    {
        /// <summary>
        /// Raised at the start of each feed entry, with a percentage built from the entry index and
        /// total; the command is both sender and user state.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;
        protected virtual void OnProgressChanged(ProgressChangedEventArgs e)
        {
            // With no subscriber the event is simply not raised.
            if (ProgressChanged == null)
                return;
            ProgressChanged(this, e);
        }

        #region Command Line Parameters

        /// <summary>
        /// WriteBackup joins this value to the file name and adds a slash when it lacks one;
        /// InnerExecute requires it to be missing or empty when backups are on.
        /// </summary>
        [CommandLineParameter("backupdir", DefaultValue="./backup/", Usage="Directory where copies of modified indicators will be stored as backup")]
        public String BackupDir { get; set; }

        /// <summary>
        /// Loaded once in InnerExecute; a missing file, unreadable XML or an empty term list aborts
        /// the run before any download.
        /// </summary>
        [CommandLineFileParameter("terms", Usage="Path to an iocterms database", DefaultValue="./Data/mir.iocterms")]
        public String TermsPath { get; set; }

        /// <summary>
        /// When set, InnerExecute skips the backup directory checks and OnFeedEntryAvailable
        /// uploads without writing a copy first.
        /// </summary>
        [CommandLineParameter("nobackup", Usage="Turn this flag on to skip writing backup indicators to disk.")]
        public Boolean NoBackup { get; set; }

        /// <summary>
        /// Resolved against the controller URI, so a value with a leading slash replaces that URI's
        /// path rather than extending it.
        /// </summary>
        [CommandLineParameter("iocroot", Usage="The path to POST indicators on the controller", DefaultValue="/workspaces/1/indicators/all/")]
        public String IndicatorRoot { get; set; }

        [CommandLineParameter("controller", Usage = "The URI of a MIR controller (such as https://controller.example)", IsRequired=true)]
        public String MirControllerUri { get; set; }

        /// <summary>
        /// Parsed with the Version constructor even when noversioncheck is set, so a malformed
        /// value still ends the run with Result -2.
        /// </summary>
        [CommandLineParameter("minversion", DefaultValue = "1.5.6.0", AdvancedUsage = "The minimum MIR controller version that supports import of the specified IOCs. Specify -noversioncheck to try regardless.")]
        public String MinVersion { get; set; }

        [CommandLineParameter("noversioncheck", AdvancedUsage = "When specified, minversion is ignored and no version check occurs.")]
        public Boolean NoVersionCheck { get; set; }

        #endregion

        #region Event Handlers

        #region OnFeedEntryAvailable
        /// <summary>
        /// Takes in an Indicator, extracts the IndicatorItems, and checks for missing types and fixes them
        /// </summary>
        /// <param name="xrs"></param>
        /// <param name="indicatorUri"></param>
        /// <param name="itemIndex"></param>
        /// <param name="itemsTotal"></param>
        /// <param name="item"></param>
        /// <returns>False</returns>
        protected override bool OnFeedEntryAvailable(System.Xml.XmlReaderSettings xrs, Uri indicatorUri, int itemIndex, int itemsTotal, System.ServiceModel.Syndication.SyndicationItem item)
        {
            // Reported before any validation, so a failing entry still advances progress.
            OnProgressChanged(new ProgressChangedEventArgs(Describe.IntPercent(itemIndex, itemsTotal), this));
            //basic safety correction
            if (indicatorUri == null) throw new ApplicationException("Invalid Indicator Uri detected");
            // Any exception from loading, XPath selection, lookup or backup path building lands in
            // the catch below, marks this URI failed and lets the feed continue.
            try
            {
                using (XmlReader r = XmlReaderUtils.CreateXmlReader(indicatorUri.AbsoluteUri, xrs, Credentials))
                {
                    // fixedtypes counts Content nodes found without a type, whether or not they
                    // get repaired; badterms counts the ones that could not be.
                    int fixedtypes = 0, badterms = 0;
                    //load xml
                    XmlDocument doc = new XmlDocument();
                    // The whole document is kept in memory so attributes can be added and the full
                    // XML re-serialized for upload.
                    doc.Load(r);
                    //setup the name spaces
                    IocNamespaceManager = ConfigureIocNamespaces(doc);
                    //select the content nodes
                    XmlNodeList indicators = doc.SelectNodes(iocXpath, IocNamespaceManager);
                    //store off the indicator ID for back ups
                    XmlNode indicator_node = doc.SelectSingleNode(iocUidXpath, IocNamespaceManager);
                    //store the unmodified indicator xml for back ups
                    XmlNode unusedMapIndicatorXml = doc.SelectSingleNode(uiocXpath, IocNamespaceManager);
                    // Captured before any attribute is appended, so the backup holds the ioc
                    // element as it was downloaded, without the resource wrapper.
                    string backup = unusedMapIndicatorXml.OuterXml;
                    // A document with no IndicatorItem leaves both counters at zero and ends up in
                    // the skipped list.
                    if (indicators != null && indicators.Count > 0)
                    {
                        //Iterate through each content node
                        foreach (object o in indicators)
                        {
                            XmlNode innerInd = o as XmlNode;
                            // Throwing here is caught below, so the whole indicator is marked
                            // failed.
                            if (innerInd == null) throw new ApplicationException("Invalid XmlNode Detected");
                            //select the type
                            XmlNode type = innerInd.SelectSingleNode(contentTypeXpath, IocNamespaceManager);
                            //select the content
                            XmlNode content = innerInd.SelectSingleNode(contentXpath, IocNamespaceManager);
                            //select the search
                            XmlNode intext = innerInd.SelectSingleNode(contextSearchXpath, IocNamespaceManager);
                            //if content is available and type is missing
                            if (content != null && type == null)
                            {
                                // Counted before knowing whether a type can be found, which lets
                                // the save test below require that every counted node was
                                // repaired.
                                fixedtypes++;
                                //no search context to link with
                                if (intext == null)
                                {
                                    // Without a search context there is nothing to look up. The
                                    // indicator is marked failed and counted as a bad term, so it
                                    // does not reach the save branch.
                                    badterms++;
                                    AddToFailedIndicators(indicatorUri.ToString());
                                }
                                //context available look for term
                                else
                                {
                                    // Reads the search attribute's text, which must match a term's
                                    // Text exactly.
                                    string tt = GetTypeForSearchTerm(intext.Value);
                                    //term missing, can't fix
                                    if (string.IsNullOrEmpty(tt))
                                    {
                                        // An empty or null type counts as unknown; the document
                                        // will not be saved, but the term is still recorded once
                                        // for the summary warning.
                                        badterms++;
                                        //output term
                                        AddToUnknownTerms(intext.Value);
                                    }
                                    else
                                    {
                                        //term available insert type
                                        XmlAttribute d = doc.CreateAttribute("type");
                                        // The attribute is created without a namespace, matching
                                        // the unprefixed @type the type XPath tests for.
                                        d.Value = tt;
                                        //insert type attribute onto content node
                                        content.Attributes.Append(d);
                                    }
                                }
                            }
                        }
                    }
                    //Make sure everything got fixed
                    if (fixedtypes > 0 && badterms == 0)
                    {
                        //Save new document to controller
                        bool m = true;
                        //write back ups 
                        if (!NoBackup)
                        {
                            // Example: three untyped Content nodes, all found in the terms list,
                            // give fixedtypes 3 and badterms 0, so a backup is written and the
                            // document uploaded; if one of the three is unknown, badterms is 1 and
                            // the indicator is only marked failed. The backup is named after the
                            // ioc id, or a new GUID when the id is absent.
                            m = WriteBackup(backup, indicator_node != null ? indicator_node.Value : null);
                        }
                        // A failed backup stops the entry before upload, so no controller copy is
                        // changed without its disk copy.
                        if (!m)
                        {
                            AddToFailedIndicators(indicatorUri.ToString());
                            return false;
                        }
                        // The whole patched document is uploaded to the same URI it was read from;
                        // the logged count is fixedtypes.
                        if (!SaveToController(doc, indicatorUri)) AddToFailedIndicators(indicatorUri.ToString());
                        else AddToFixedIndicators(indicatorUri.ToString(), fixedtypes);
                    }
                    else if(fixedtypes > 0 || badterms>0)
                        AddToFailedIndicators(indicatorUri.ToString());
                    else AddToSkippedIndicators(indicatorUri.ToString());
                }
            }
            catch (Exception e)
            {
                WriteError(e.Message);
                // Failed marking is deduplicated, so an entry already marked earlier is not logged
                // twice.
                AddToFailedIndicators(indicatorUri.ToString());
            }
            // Every path, including the early return after a failed backup, returns false.
            return false;
        }
        #endregion
        #endregion

        #region WriteBackup
        /// <summary>
        /// Writes backup of an IOC to Disk before updating on MIR Controller
        /// </summary>
        /// <param name="backup"></param>
        /// <param name="uid"></param>
        /// <returns></returns>
        private bool WriteBackup(string backup, string uid)
        {
            // Creates the directory on first use, since InnerExecute accepts a backup directory
            // that does not exist yet.
            if (!System.IO.Directory.Exists(BackupDir)) Directory.CreateDirectory(BackupDir);
            // Example: BackupDir "./backup" and uid "abc" give "./backup/abc.ioc". The uid comes
            // from the downloaded document, which is why the containment check follows.
            string path = $"{BackupDir}{(BackupDir.EndsWith("/")?"":"/")}{(string.IsNullOrEmpty(uid)?Guid.NewGuid().ToString():uid)}.ioc";
            try
            {
                // Thrown inside the try, so an escaping path is logged and reported as false
                // instead of stopping the run.
                if (!IsInsideDirectory(BackupDir, path)) throw new ApplicationException("Backup file location is outside of the backup directory");
                // File.Create overwrites any existing file with the same name.
                using (StreamWriter f = new StreamWriter(File.Create(path))) f.Write(backup);
            }
            catch (Exception e)
            {
                // Placeholders are used out of order: {0} is the uid, {3} the path, {1} a newline
                // and {2} the exception message.
                WriteError("Failed to write a backup file for {0} at {3}.{1}{2}", uid, Environment.NewLine, e.Message, path);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both paths are made absolute and the root gets a trailing separator, so
        /// "/data/backup2/x.ioc" is not treated as inside "/data/backup"; the comparison ignores
        /// case.
        /// </summary>
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            string root = Path.GetFullPath(baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) root += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        #region Management Methods
        /// <summary>
        /// Adds an Indicator URI to the Failed Indicator List (or Log File)
        /// </summary>
        /// <param name="uri"></param>
        private void AddToFailedIndicators(string uri)
        {
            // The fields are already initialized, so this only matters if they are ever cleared to
            // null; each URI is stored and logged once however many failure paths reach it.
            if (FailedIndicators == null) FailedIndicators = new List<string>();
            if (!FailedIndicators.Contains(uri)) {
                FailedIndicators.Add(uri);
                WriteLine("Failed to fix {0}", uri);
            }
        }

        /// <summary>
        /// Adds an indicator URI to the Fixed Indicator List (or Log File)
        /// </summary>
        /// <param name="uri"></param>
        private void AddToFixedIndicators(string uri, int count)
        {
            if (FixedIndicators == null) FixedIndicators = new List<string>();
            if (!FixedIndicators.Contains(uri)) {
                FixedIndicators.Add(uri);
                WriteLine("Fixed {0} missing types in {1}", count, uri);
            }
        }

        /// <summary>
        /// Adds an indicator URI to the Skipped Indicator List (or Log File)
        /// </summary>
        /// <param name="uri"></param>
        private void AddToSkippedIndicators(string uri)
        {
            // Skipped URIs are counted in the summary but not logged individually.
            if (SkippedIndicators == null) SkippedIndicators = new List<string>();
            if (!SkippedIndicators.Contains(uri))
            {
                SkippedIndicators.Add(uri);
            }
        }

        /// <summary>
        /// Adds an search term to a list of terms with no types
        /// </summary>
        /// <param name="term"></param>
        private void AddToUnknownTerms(string term)
        {
            // Terms are deduplicated by exact, case-sensitive text.
            if (UnknownTerms == null) UnknownTerms = new List<string>();
            if (!UnknownTerms.Contains(term)) {
                UnknownTerms.Add(term);
            }
        }

        /// <summary>
        /// These four lists are the only per-run results; the summary totals are their counts.
        /// </summary>
        private List<string> FailedIndicators = new List<string>();
        private List<string> FixedIndicators = new List<string>();
        private List<string> SkippedIndicators = new List<string>();
        private List<string> UnknownTerms = new List<string>();
        #endregion

        #region XPATHS
        /// <summary>
        /// The leading // matches IndicatorItem elements at any depth, including ones nested inside
        /// indicator logic.
        /// </summary>
        private string iocXpath = "//ns0:IndicatorItem";
        /// <summary>
        /// The resource root is unprefixed, so it matches only an element with no namespace, while
        /// ioc must be in the ns0 namespace.
        /// </summary>
        private string iocUidXpath = "/resource/ns0:ioc/@id";
        /// <summary>
        /// Relative to each IndicatorItem, like the Content paths below.
        /// </summary>
        private string contextSearchXpath = "ns0:Context/@search";
        private string contextTypeXpath = "ns0:Context/@type";
        private string contentTypeXpath = "ns0:Content/@type";
        private string contentXpath = "ns0:Content";
        /// <summary>
        /// The ioc element whose outer XML becomes the backup text.
        /// </summary>
        private string uiocXpath = "/resource/ns0:ioc";
        #endregion


        #region Save To MIR Controller
        /// <summary>
        /// UploadString with no method argument sends a POST; any error, including a missing
        /// client, is logged and turned into false.
        /// </summary>
        private bool SaveToController(XmlDocument doc, Uri indicatorUri)
        {
            try
            {
                if (WebClient == null) throw new NullReferenceException("this.WebClient");
                WebClient.UploadString(indicatorUri, doc.OuterXml);
            }
            catch (Exception e)
            {
                WriteError(e.Message);
                return false;
            }
            return true;
        }
        #endregion

        #region Terms Database Lookup
        /// <summary>
        /// Linear scan where the first exact match wins; null when no term matches.
        /// </summary>
        private string GetTypeForSearchTerm(string search)
        {
            // Propagates to OnFeedEntryAvailable's catch, so the indicator is marked failed.
            if (Terms == null) throw new ApplicationException("No Terms File Found");
            foreach (var ti in Terms.Terms)
            {
                if (ti.Text != search) continue;
                return ti.DisplayType;
            }
            return null;
        }
        #endregion

        #region Web Client
        /// <summary>
        /// Created in InnerExecute, shared with the version check sub-command and disposed once the
        /// summary is printed.
        /// </summary>
        private WebClient WebClient { get; set; }
        #endregion
        
        #region Namespace
        //our namespaces for parsing IOCs
        public XmlNamespaceManager IocNamespaceManager { get; set; }

        //Setup IOC name space
        public virtual XmlNamespaceManager ConfigureIocNamespaces(XmlDocument doc)
        {
            // Bound to this document's NameTable, which is why OnFeedEntryAvailable rebuilds it
            // for every document.
            XmlNamespaceManager returnValue = new XmlNamespaceManager(doc.NameTable);
            // Every XPath in this class uses the ns0 prefix registered here.
            returnValue.AddNamespace("ns0", "http://schemas.quarizo.com/2010/ioc");
            return returnValue;
        }
        #endregion

        #region Format Web Exceptions Method
        /// <summary>
        /// Trys to grab response from a web exception
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        private string FormatWebException(Exception ex)
        {
            // Only a WebException that carries a response yields text; anything else returns null
            // and the caller prints nothing extra.
            WebException webEx = ex as WebException;
            if (webEx != null && webEx.Response != null) // full details available
            {
                // Read the entire response
                string responseText = null;
                // Reads the full response body so controller error details reach the log as
                // "[status] uri", a blank line, then the body.
                using (StreamReader rdr = new StreamReader(webEx.Response.GetResponseStream()))
                {
                    responseText = rdr.ReadToEnd();
                }
                return string.Format("[{0}] {1}\n\n{2}",
                    webEx.Status, webEx.Response.ResponseUri, responseText);
            }
            return null;
        }
        #endregion

        #region Terms File
        private IocTermList Terms { get; set; }
        #endregion

        #region Version check

        private CheckControllerVersionCommand CheckVersion { get; set; }
        #endregion

        #region Inner Execute
        protected override void InnerExecute()
        {
            //check required params
            if (string.IsNullOrEmpty(User) || string.IsNullOrEmpty(Pass)) throw new ApplicationException("Username and Password are required");
            // Inputs are checked in order: credentials, then the terms file, then the backup
            // directory, before any network call.
            if (string.IsNullOrEmpty(TermsPath) || !File.Exists(TermsPath)) throw new FileNotFoundException("No Terms file found", TermsPath);
            try
            {
                Terms = Xml.Deserialize<IocTermList>(TermsPath);
            }
            catch (Exception e)
            {
                throw new ApplicationException(
                    $"Unable to open the terms path {TermsPath}.{Environment.NewLine}{e.Message}");
            }
            // An empty term list would fail every lookup, so the run stops here instead.
            if (Terms == null || Terms.Terms == null || Terms.Terms.Count <= 0) throw new ApplicationException($"Terms file {TermsPath} does not contain any valid terms");
            if (!NoBackup)
            {
                if (string.IsNullOrEmpty(BackupDir)) throw new FileNotFoundException( "backupdir is required when nobackup is not set",BackupDir);
                if(Directory.Exists(BackupDir))
                {
                    //check for files
                    DirectoryInfo z = new DirectoryInfo(BackupDir);
                    // An existing backup directory with any file or subdirectory aborts the run.
                    if(z.GetFiles().Length>0 || z.GetDirectories().Length>0)throw new ApplicationException("Backup Directory must be an empty folder, or a valid directory location to be created");
                }
            }

            //setup feed Uri
            Uri t = new Uri(MirControllerUri);
            Uri u = new Uri(t, IndicatorRoot);
            //Build rooted Uri for FeedUri
            FeedUri = new Uri(t,u).ToString();

            if (FeedUri == null) throw new ApplicationException("Feed Uri not available");

            // Credentials already set are kept; otherwise they are built from User and Pass.
            if (Credentials==null) Credentials = XmlReaderUtils.GetCredentials(User, Pass, true);
           
            //Initialize Web Client
            WebClient = new WebClient();
            // The same credentials serve the feed reader and the upload client.
            WebClient.Credentials = Credentials;

            try
            {
                CheckVersion = new CheckControllerVersionCommand() { WebClient = WebClient, MirControllerUri = MirControllerUri };
                // The version check runs through the shared WebClient before any indicator is
                // read.
                ExecuteSubCommand(CheckVersion);
                var minversion = new Version(MinVersion);
                if (!NoVersionCheck && CheckVersion.ControllerVersion < minversion)
                    throw new ApplicationException(string.Format("Aborting. Controller does not meet minimum version requirement {0} (Reports {1})", minversion, CheckVersion.ControllerVersion));
            }
            catch (Exception sc)
            {
                // Failures from the sub-command or the version comparison are stored, logged and
                // end the run with Result -2 without touching any indicator.
                Exception = sc;
                WriteError("Error contacting {0}:\n{1}", MirControllerUri, sc.Message);
                string fullerror = FormatWebException(sc);
                if (fullerror != null)
                {
                    WriteError(1, fullerror);
                }
                Result = -2;
                return;
            }
            // Runs the base command's feed processing, through which the override above receives
            // entries and fills the result lists.
            base.InnerExecute();
            WriteLine("");
            WriteLine("");
            WriteLine("Indicator Fixing Completed");
            WriteLine("======================================");
            // The scanned total sums three lists of distinct URIs.
            WriteLine("Indicators Scanned: {0}", SkippedIndicators.Count + FailedIndicators.Count + FixedIndicators.Count);
            WriteLine("Fixed: {0}", FixedIndicators.Count);
            WriteLine("Failed: {0}", FailedIndicators.Count);
            WriteLine("======================================");
            // Unknown terms are listed so the run can be repeated with a terms file that includes
            // them.
            if (UnknownTerms.Count > 0)
            {
                WriteLine("");
                WriteLine("WARNING: The following IOC terms were not found in {0}",TermsPath);
                WriteLine("Please run again with an IOC terms file which includes them using the 'terms' argument");
                WriteLine("======================================");
                foreach (var str in UnknownTerms) WriteLine(" {0}", str);
                WriteLine("======================================");
            }
            //release the web client
            WebClient.Dispose();
            // Cleared after disposal so later code sees no client instead of a disposed one.
            WebClient = null;
        }
        #endregion
    }
}
