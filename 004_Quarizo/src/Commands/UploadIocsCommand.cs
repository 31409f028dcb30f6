#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using Quarizo.Commands;
using Quarizo.Model;
using ElleRia.Utils;

using System.ComponentModel;
using System.Xml.Xsl;
using System.Reflection;
using System.Xml.XPath;

#endregion

namespace Quarizo.Commands
{
    /// <summary>
    /// Posts .ioc files to a controller. Before sending each file, it looks for remote indicators
    /// with the same uid and replaces, skips or labels them. Files without collisions are posted as
    /// new indicators. Progress is reported through counters and events.
    /// </summary>
    [CommandLineCommand(
        "upload",
        Usage = "Uplaod a directory of ioc files onto a controller")]
    public class UploadIocsCommand
        : CommandLineCommandBase
        , INotifyPropertyChanged
    {
        #region Generic Properties

        /// <summary>
        /// Gets or sets the iocpath.
        /// </summary>
        /// <value>The iocpath.</value>
        [CommandLineFileParameter("ioc", Usage = "An .ioc file to import", MustExist = true)]
        public string IocPath { get; set; }

        /// <summary>
        /// IocPaths is not a command-line parameter. Callers may set it directly, and InnerExecute
        /// merges it with IocDir or IocPath.
        /// </summary>
        public List<string> IocPaths { get; set; }

        /// <summary>
        /// Gets or sets the iocdir.
        /// </summary>
        /// <value>The iocdir.</value>
        [CommandLineParameter("iocdir", Usage = "A directory containing .ioc files to import")]
        public string IocDir { get; set; }

        /// <summary>
        /// Gets or sets the iocpattern.
        /// </summary>
        /// <value>The iocpattern.</value>
        [CommandLineParameter("iocpattern", AdvancedUsage = "Pattern for ioc files", DefaultValue = "*.ioc")]
        public string IocPattern { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether subdirectories are scanned.
        /// </summary>
        [CommandLineParameter("recurse", AdvancedUsage = "Recurse subdirectories when scanning for .ioc files")]
        public bool RecurseSubDirectories { get; set; }

        /// <summary>
        /// Gets or sets the user.
        /// </summary>
        /// <value>The user.</value>
        [CommandLineParameter("user", Usage = "The user credential for the controller")]
        public String User { get; set; }


        /// <summary>
        /// Gets or sets the pass.
        /// </summary>
        /// <value>The pass.</value>
        [CommandLineParameter("pass", Usage = "The password for the controller")]
        public String Pass { get; set; }

        /// <summary>
        /// Gets or sets the indicatorroot.
        /// </summary>
        /// <value>The indicatorroot.</value>
        [CommandLineParameter("iocroot", Usage = "The path to POST indicators on the controller", DefaultValue = "/workspaces/1/indicators/all/")]
        public String IndicatorRoot { get; set; }

        /// <summary>
        /// Gets or sets the miruri.
        /// </summary>
        /// <value>The miruri.</value>
        [CommandLineParameter("controller", IsRequired = true, Usage = "The URI of a MIR controller (such as https://controller.example)")]
        public String MirControllerUri { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the upload
        /// process checks to see if its otherwise going to clobber around
        /// </summary>
        /// <value>Flag is set to false by default</value>
        [CommandLineParameter("nocheck", AdvancedUsage = "When specified, skips check for existing ioc with same uid")]
        public bool NoCheckExists { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the upload process 
        /// will replace iocs in the collection comparison that are newer
        /// </summary>
        /// <value>
        ///   <c>true</c> if [replace]; otherwise, <c>false</c>.
        /// </value>
        [CommandLineParameter("replace", AdvancedUsage = "When specified, replaces indicators with same uid if the local indicator's last-modified date is newer")]
        public bool ReplaceIfNewer { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the upload process 
        /// will replace iocs in the collection comparison regardless of
        /// version or date
        /// </summary>
        /// <value>
        ///   <c>true</c> if [replace]; otherwise, <c>false</c>.
        /// </value>
        [CommandLineParameter("force-replace", AdvancedUsage = "When specified, replaces indicators with same uid regardless of last-modified or signature")]
        public bool ForceReplace { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [apply label on collision].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [apply label on collision]; otherwise, <c>false</c>.
        /// </value>
        [CommandLineParameter("label-collisions", AdvancedUsage = "When specified, appends a label to indicators which would be replaced. Specify the label with 'collision-label-format'.")]
        public bool ApplyLabelOnCollision { get; set; }

        /// <summary>
        /// Gets or sets the label applied to colliding indicators
        /// </summary>
        /// <value>
        /// The collision label.
        /// </value>
        [CommandLineParameter("collision-label-format", AdvancedUsage = "Specifies the format used for labels applied by the 'label-collisions' switch.")]
        public string CollisionLabelText { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [apply label on import].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [apply label on import]; otherwise, <c>false</c>.
        /// </value>
        [CommandLineParameter("label", AdvancedUsage = "When specified, appends a label to indicators as they are imported. Specify the label with 'label-format'")]
        public bool ApplyLabelOnImport { get; set; }


        /// <summary>
        /// Gets or sets a value for a label to display uploaded indicators with
        /// </summary>
        /// <value>
        /// The indicator label.
        /// </value>
        [CommandLineParameter("label-format", AdvancedUsage = "Specifies the format used for labels applied by the 'label' switch.")]
        public string ImportedLabelText { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the upload process 
        /// terminates on a per-indicator basis when an error occurs or 
        /// continues processing the next indicator.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [failfast]; otherwise, <c>false</c>.
        /// </value>
        [CommandLineParameter("failfast", AdvancedUsage = "When specified, terminates the upload operation on any error rather than continuing to the next file.")]
        public bool FailFast { get; set; }

        /// <summary>
        /// When this is not set, loose certificate-name checking is configured before any request.
        /// </summary>
        [CommandLineParameter("strictssl", AdvancedUsage = "When specified, uses strict SSL cert validation (Certificate names must match)")]
        public bool StrictSsl { get; set; }

        [CommandLineParameter("attributespath", AdvancedUsage = "Path to a URL to apply a label to a resource", DefaultValue = "attributes/")]
        public string AttributesPath { get; set; }

        [CommandLineParameter("label-filter-format", AdvancedUsage = "Format for a path to filter for a label by name", DefaultValue = "/workspaces/1/attributes/all/?filter=name,like,%22{0}%22")]
        public string LabelFilterFormat { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the upload process 
        /// will ignore minimum version requriements and attempt to upload anyway
        /// </summary>
        /// <value>
        ///   <c>true</c> if [noversioncheck]; otherwise, <c>false</c>.
        /// </value>
        [CommandLineParameter("noversioncheck", AdvancedUsage = "When specified, minversion is ignored and no version check occurs.")]
        public bool NoVersionCheck { get; set; }

        /// <summary>
        /// The value is parsed with System.Version, so it must be two to four dot-separated
        /// numbers.
        /// </summary>
        [CommandLineParameter("minversion", AdvancedUsage = "The minimum MIR controller version that supports import of the specified IOCs. Specify -noversioncheck to try regardless.", DefaultValue = "1.3.19.11")]
        public string MinVersion { get; set; }
        
        [CommandLineParameter("maxonethreeversion", AdvancedUsage = "The minimum MIR 1.3 controller version that supports import of the specified IOC files. Specify -noversioncheck to try regardless.", DefaultValue = "1.5.6.0")]
        public string MaxOneThreeVersion { get; set; }

        /// <summary>
        /// IocPaths is overwritten in InnerExecute from the controller version. The attribute is
        /// metadata only and does not initialise the property.
        /// </summary>
        [DefaultValue(false)]
        public bool IsOneThree { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the href attribute that 
        /// the IOC editor assigns is stripped from the document before upload.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [suppress strip resource href]; otherwise, <c>false</c>.
        /// </value>
        [CommandLineParameter("nostriphref", AdvancedUsage = "When specified, does not strip the href attribute from uploaded ioc resources.")]
        public bool SuppressStripResourceHref { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the name attribute of the
        /// resource element is set to the short description of the containing ioc..
        /// </summary>
        /// <value>
        ///   <c>true</c> if [suppress sync resource name with ioc]; otherwise, <c>false</c>.
        /// </value>
        [CommandLineParameter("nosyncresourcename", AdvancedUsage = "When specified, does not set the resource name attribute to match the ioc's short description.")]
        public bool SuppressSyncResourceNameWithIoc { get; set; }

        public string ResultCollisionLabelUri { get; set; }

        public string ResultImportedLabelUri { get; set; }

        /// <summary>
        /// Ids are compared ignoring case. An empty or unset list imports every file.
        /// </summary>
        [CommandLineParameter("id", AdvancedUsage = "When specified, only specified ids are imported.")]
        public string[] IncludeOnlyIdList { get; set; }

        /// <summary>
        /// Gets or sets the credentials.
        /// </summary>
        /// <value>The credentials.</value>
        public ICredentials Credentials { get; set; }

        /// <summary>
        /// Gets or sets the uris of iocs which would be replaced
        /// </summary>
        /// <value>
        /// The force replaced URI.
        /// </value>
        public List<string> ForceReplacedUris { get; set; }

        /// <summary>
        /// Gets or sets the ids of iocs which were sent
        /// </summary>
        /// <value>
        /// The sent ids.
        /// </value>
        public List<string> SentUris { get; set; }




        /// <summary>
        /// Occurs when [progress changed].
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;



        /// <summary>
        /// Called when [progress changed].
        /// </summary>
        /// <param name="e">The <see cref="System.ComponentModel.ProgressChangedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnProgressChanged(ProgressChangedEventArgs e)
        {
            // The handler is copied locally so that an unsubscribe between the null check and the
            // call cannot leave a null delegate.
            ProgressChangedEventHandler handler = ProgressChanged;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Gets the UID.
        /// </summary>
        /// <param name="iocpath">The iocpath.</param>
        /// <returns></returns>
        protected virtual string GetUid(string iocpath)
        {
            if (iocpath == null)
                return null;

            // The file is opened and parsed only to read the indicator Id. A missing or malformed
            // file throws to the caller.
            using (XmlReader reader = XmlReader.Create(iocpath))
            {
                IocReader ioc_reader = new IocReader();

                IndicatorOfCompromise ioc = ioc_reader.ReadIndicatorFromIocResource(reader);
                string iocid = ioc.Id;
                return iocid;
            }
        }

        /// <summary>
        /// Strips the encoding preamble.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="encoding">The encoding.</param>
        /// <returns></returns>
        public static string StripEncodingPreamble(string text, Encoding encoding)
        {
            byte[] utf8_test = encoding.GetBytes(text);
            byte[] utf8_preamble = encoding.GetPreamble();

            // With no preamble for the encoding, or text shorter than the preamble, the text is
            // returned unchanged.
            if (utf8_preamble.Length == 0 || utf8_test.Length < utf8_preamble.Length)
                return text;

            for (int i = 0; i < utf8_preamble.Length; i++)
            {
                if (utf8_preamble[i] != text[i])
                    return text.Substring(i);
            }

            return text.Substring(utf8_preamble.Length);
        }

        /// <summary>
        /// Uploads the ioc.
        /// </summary>
        /// <param name="wc"></param>
        /// <param name="postUri">The post URI.</param>
        /// <param name="path">The path.</param>
        public bool UploadIoc(WebClient wc, Uri postUri, string path)
        {
           // No date threshold is given, so only the id filter can stop the upload.
           return UploadIoc(wc, postUri, path, null);
        }

        /// <summary>
        /// Uploads the ioc.
        /// </summary>
        /// <param name="wc"></param>
        /// <param name="postUri">The post URI.</param>
        /// <param name="path">The path.</param>
        /// <param name="onlyIfNewerThan"></param>
        public bool UploadIoc(WebClient wc, Uri postUri, string path, DateTime? onlyIfNewerThan)
        {
            string uid=GetUid(path);

            if (IncludeOnlyIdList != null && IncludeOnlyIdList.Length > 0)
            {
                // The id filter matches ignoring case and ignores null entries in the list. Files
                // it excludes return false without being posted.
                if (null == IncludeOnlyIdList.FirstOrDefault(thisid => thisid != null && thisid.ToLower() == uid.ToLower()))
                {
                    WriteLine(1, "Skipping {0}: does not match any of the {1} ids specified.", uid, IncludeOnlyIdList.Length);
                    return false;
                }
            }


            IocReader reader = new IocReader();
            object response = null;

            XmlDocument xdoc = new XmlDocument();
            // A null resolver keeps the loader from fetching external DTDs or entities referenced
            // by the ioc file.
            xdoc.XmlResolver = null;
            using(StreamReader tr=new StreamReader(path,false))
               xdoc.Load(tr);

            IndicatorOfCompromise iocdoc = reader.ReadIndicatorFromIocResource(xdoc);
            if (iocdoc == null)
                throw new ApplicationException(string.Format("Failed to read ioc from {0}", path));


            // The upload is skipped when the local LastModified is equal to or older than the
            // threshold.
            if (onlyIfNewerThan != null)
            {
                if (iocdoc.LastModified <= onlyIfNewerThan.Value)
                    return false;
            }

            // Both attribute edits change xdoc. They must happen before xdoc is serialized into
            // sourceXml, or the posted XML will not contain them.
            if (!SuppressStripResourceHref)
            {
                // Remove the href because we're changing the content
                reader.SetResourceAttribute(xdoc, "href", null);
            }

            if (!SuppressSyncResourceNameWithIoc)
            {
                reader.SetResourceAttribute(xdoc, "name", iocdoc.ShortDescription);
            }

            string sourceXml = xdoc.OuterXml;

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            // Reparsing the serialized string gives the stylesheet its own copy of the edited
            // document.
            doc.LoadXml(sourceXml);
            XslCompiledTransform xsl = new XslCompiledTransform(true);
            XsltSettings compilerSettings = new XsltSettings(true, true);
            XmlUrlResolver resolver = new XmlUrlResolver();
            // transform the ioc document
            string xsltFile = "uioc-to-eioc.xslt";
            // The stylesheet is looked for in the working directory first, then in the application
            // directory. If neither has it, the XML is sent untransformed.
            if (!File.Exists(xsltFile))
                xsltFile = Path.Combine(AssemblyUtils.GetApplicationDir(), xsltFile);

            if (File.Exists(xsltFile))
            {
                xsl.Load(xsltFile, compilerSettings, resolver);
                XmlWriterSettings settings = null;

                if (xsl != null)
                    settings = xsl.OutputSettings;

                StringBuilder builder = new StringBuilder();
                XmlWriter writer = XmlWriter.Create(builder, settings);
                xsl.Transform((IXPathNavigable)doc, writer);
                sourceXml = builder.ToString();
            }


            // The 1.3 path applies two more stylesheets in sequence. Each is applied only if its
            // file is found, and each replaces sourceXml with its output.
            if (IsOneThree)
            {
                XslCompiledTransform xsl13 = new XslCompiledTransform(true);
                XsltSettings compilerSettings13 = new XsltSettings(true, true);
                XmlUrlResolver resolver13 = new XmlUrlResolver();
                // transform the ioc document
                string ioc13xsltFile = "ioc-14-to-133.xslt";
                if (!File.Exists(ioc13xsltFile))
                    ioc13xsltFile = Path.Combine(AssemblyUtils.GetApplicationDir(), ioc13xsltFile);

                if (File.Exists(ioc13xsltFile))
                {
                    xsl13.Load(ioc13xsltFile, compilerSettings13, resolver13);
                    XmlWriterSettings settings13 = null;
                    if (xsl13 != null)
                        settings13 = xsl13.OutputSettings;
                    StringBuilder builder13 = new StringBuilder();
                    XmlWriter writer13 = XmlWriter.Create(builder13, settings13);
                    xsl13.Transform((IXPathNavigable)xdoc, writer13);
                    sourceXml = builder13.ToString();
                }

                // At this point we have the IOC formatted backward into 1.3 indicators
                

                
                // convert the 1.3 to mir 1.3
                XmlDocument docIoc13 = new XmlDocument();
                // This parses whatever sourceXml holds at this point, so it still works when the
                // 1.4-to-1.3 stylesheet was not found.
                docIoc13.LoadXml(sourceXml);
                XslCompiledTransform xslIoc13 = new XslCompiledTransform(true);
                XsltSettings compilerSettingsIoc13 = new XsltSettings(true, true);
                XmlUrlResolver resolverIoc13 = new XmlUrlResolver();
                // transform the ioc document
                string ioc133hantXsltFile = "ioc-133-to-mir133.xslt";
                if (!File.Exists(ioc133hantXsltFile))
                    ioc133hantXsltFile = Path.Combine(AssemblyUtils.GetApplicationDir(), ioc133hantXsltFile);

                if (File.Exists(ioc133hantXsltFile))
                {
                    xslIoc13.Load(ioc133hantXsltFile, compilerSettingsIoc13, resolverIoc13);
                    XmlWriterSettings settingsIoc13 = null;

                    if (xslIoc13 != null)
                        settingsIoc13 = xslIoc13.OutputSettings;

                    StringBuilder builderIoc13 = new StringBuilder();
                    XmlWriter writerIoc13 = XmlWriter.Create(builderIoc13, settingsIoc13);
                    xslIoc13.Transform((IXPathNavigable)docIoc13, writerIoc13);
                    sourceXml = builderIoc13.ToString();
                }
            }

            // The transforms write into a StringBuilder, and an XmlWriter over a StringBuilder
            // declares encoding="utf-16". That declaration is removed by exact text on the next
            // lines because the body is posted as a plain string. The trim then drops the line
            // breaks and spaces left in front.
            sourceXml = StripEncodingPreamble(sourceXml, Encoding.UTF8);
            // remove the junk tags
            sourceXml = sourceXml.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", "");
            sourceXml = sourceXml.Replace("<!--Converted from an OpenIOC ioc element-->", "");
            sourceXml = sourceXml.TrimStart(new[] { '\r', '\n', ' ' });
            // post to the upload url with credentials and the open document encoded as utf8
            response = wc.UploadString(postUri, sourceXml);

            // verify the results
            string updatedIocXml = response as string;
            // The controller's reply is parsed as an ioc entry, and its Id is recorded as sent. If
            // the reply cannot be parsed, the exception reaches the caller's catch and counts as a
            // failure even though the post already completed.
            updatedIocXml = StripEncodingPreamble(updatedIocXml, Encoding.UTF8);
            IOCEntry updatedIoc = reader.ReadIocEntryFromIocResource(updatedIocXml);
            response = updatedIoc.Id;
            SentUris.Add(response.ToString());
            return true;

        }


        #region Progress properties

        private static string _SentCountMemberName;

        private int _SentCount;
        
        /// <summary>
        /// Gets or sets the sent count.
        /// </summary>
        /// <value>The sent count.</value>
        public virtual int SentCount
        {
            get { return _SentCount; }
            set
            {
                _SentCount = value;

                // The backing field is always updated. The event is raised only when there are
                // subscribers.
                if (null == PropertyChanged)
                    return;


                // The name is cached from the setter's method name minus its four-character
                // prefix, so "set_SentCount" becomes "SentCount". The field is static, so the name
                // is shared by every instance.
                if (_SentCountMemberName == null)
                    _SentCountMemberName = MethodBase.GetCurrentMethod().Name.Remove(0, 4);

                PropertyChanged(this, new PropertyChangedEventArgs(_SentCountMemberName));
            }
        }

        private static string _TotalToSendMemberName;
        private int _TotalToSend;
        /// <summary>
        /// Gets or sets the total to send.
        /// </summary>
        /// <value>The total to send.</value>
        public virtual int TotalToSend
        {
            get { return _TotalToSend; }
            set
            {
                _TotalToSend = value;

                if (null == PropertyChanged)
                    return;


                if (_TotalToSendMemberName == null)
                    _TotalToSendMemberName = MethodBase.GetCurrentMethod().Name.Remove(0, 4);

                PropertyChanged(this, new PropertyChangedEventArgs(_TotalToSendMemberName));
            }
        }


        private static string _FailedCountMemberName;

        private int _FailedCount;
        /// <summary>
        /// Gets or sets the failed count.
        /// </summary>
        /// <value>The failed count.</value>
        public virtual int FailedCount
        {
            get { return _FailedCount; }
            set
            {
                _FailedCount = value;

                if (null == PropertyChanged)
                    return;


                if (_FailedCountMemberName == null)
                    _FailedCountMemberName = MethodBase.GetCurrentMethod().Name.Remove(0, 4);

                PropertyChanged(this, new PropertyChangedEventArgs(_FailedCountMemberName));
            }
        }




        private static string _ReadCountMemberName;

        private int _ReadCount;
        /// <summary>
        /// Gets or sets the read count.
        /// </summary>
        /// <value>The read count.</value>
        public virtual int ReadCount
        {
            get { return _ReadCount; }
            set
            {
                _ReadCount = value;

                if (null == PropertyChanged)
                    return;


                if (_ReadCountMemberName == null)
                    _ReadCountMemberName = MethodBase.GetCurrentMethod().Name.Remove(0, 4);

                PropertyChanged(this, new PropertyChangedEventArgs(_ReadCountMemberName));
            }
        }

        #endregion

        #region INotifyPropertyChanging and INotifyPropertyChanged implementations
        /// <summary>
        /// Occurs when a property value is about to change.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;
        protected virtual void OnPropertyChanging(string property)
        {
            if (null != PropertyChanging)
                PropertyChanging(this, new PropertyChangingEventArgs(property));
        }

        public event PropertyChangedEventHandler PropertyChanged; //no default delegate - we need to know if no one is listening

        protected virtual void OnPropertyChanged(string property)
        {
            if (null != PropertyChanged)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #endregion

        #region SkippedCount
        private int skippedCount;
        public int SkippedCount
        {
            get { return skippedCount; }
            set
            {
                // Changing and changed events fire only when the value actually differs.
                if (value != skippedCount)
                {
                    OnPropertyChanging("SkippedCount");
                    skippedCount = value;
                    OnPropertyChanged("SkippedCount");
                }
            }
        }
        #endregion
        #region SkippedInstances
        private int skippedInstances;
        public int SkippedInstances
        {
            get { return skippedInstances; }
            set
            {
                if (value != skippedInstances)
                {
                    OnPropertyChanging("SkippedInstances");
                    skippedInstances = value;
                    OnPropertyChanged("SkippedInstances");
                }
            }
        }
        #endregion

        #region ReplacedCount
        private int replacedCount;
        public int ReplacedCount
        {
            get { return replacedCount; }
            set
            {
                if (value != replacedCount)
                {
                    OnPropertyChanging("ReplacedCount");
                    replacedCount = value;
                    OnPropertyChanged("ReplacedCount");
                }
            }
        }
        #endregion
        #region ReplacedInstances
        private int replacedInstances;
        public int ReplacedInstances
        {
            get { return replacedInstances; }
            set
            {
                if (value != replacedInstances)
                {
                    OnPropertyChanging("ReplacedInstances");
                    replacedInstances = value;
                    OnPropertyChanged("ReplacedInstances");
                }
            }
        }
        #endregion


        /// <summary>
        /// This is assigned during InnerExecute and keeps the controller version that was checked.
        /// </summary>
        public CheckControllerVersionCommand CheckVersion { get; set; }

        #endregion

        /// <summary>
        /// executes the command
        /// </summary>
        protected override void InnerExecute()
        {
            // Label texts fall back to ControllerImportInfo defaults only when empty, so an
            // explicit value always wins.
            if (string.IsNullOrEmpty(ImportedLabelText))
                ImportedLabelText = ControllerImportInfo.GetDefault().ImportedLabelText;
            if (string.IsNullOrEmpty(CollisionLabelText))
                CollisionLabelText = ControllerImportInfo.GetDefault().CollisionLabelText;

            // Both lists are recreated on every run, so results from an earlier run on the same
            // instance are discarded.
            ForceReplacedUris = new List<string>();
            SentUris = new List<string>();


            // The three input sources are mutually exclusive. Failing this check aborts before any
            // network call.
            if (!IsOnlyOneNotNullOrEmpty(IocPath, IocDir, IocPaths))
                throw new CommandLineException("Specify path, directory, but not both") { Instance = this };


            // build the post url
            Uri miruri = new Uri(MirControllerUri);
            Uri posturi = new Uri(miruri, IndicatorRoot);

            if (!StrictSsl)
            {
                WriteLine(1, "Using loose SSL requirements (allow unmatched name)");
                XmlReaderUtils.ConfigureWeakSslWarnings();
            }

            // Credentials are built from User and Pass only if none were preset, so credentials
            // supplied by a caller take precedence.
            if (Credentials == null)
                Credentials = XmlReaderUtils.GetCredentials(User, Pass, true);

            // apply credentials
            using (WebClient wc = new WebClient())

            {
                wc.Credentials = Credentials;

                // fetch the mir server version
                try
                {

                    CheckVersion = new CheckControllerVersionCommand
                    {
                        WebClient = wc,
                        MirControllerUri = this.MirControllerUri,
                    };
                    ExecuteSubCommand(CheckVersion);

                    // Any failure in this block is reported as a contact error and returns
                    // NotFound. That includes a MinVersion or MaxOneThreeVersion string that
                    // Version cannot parse, which is parsed even when NoVersionCheck is set.
                    Version vMin = new Version(MinVersion);
                    if (!NoVersionCheck && CheckVersion.ControllerVersion < vMin)
                    {
                        throw new ApplicationException(
                            string.Format(
                                "Aborting. Controller does not meet minimum version requirement {0} (Reports {1})",
                                vMin, CheckVersion.ControllerVersion));
                    }

                    if (CheckVersion.ControllerVersion >= new Version(MaxOneThreeVersion))
                    {
                        IsOneThree = false;
                    }
                    else
                    {
                        IsOneThree = true;
                    }

                }
                catch (Exception ex)
                {
                    Exception = ex;
                    WriteError("Error contacting {0}:\n{1}", miruri, ex.Message);
                    string webMessage = FormatWebException(ex);
                    if (webMessage != null)
                        WriteError(1, webMessage);

                    Result = ReturnCode.NotFound;
                    return;
                }

                // IocPaths may be pre-filled by a caller. Directory matches or the single path are
                // appended to it.
                if (IocPaths == null)
                    IocPaths = new List<string>();

                if (!string.IsNullOrEmpty(IocDir))
                {
                    string[] paths = Directory.GetFiles(IocDir, IocPattern,
                                                        RecurseSubDirectories
                                                            ? SearchOption.AllDirectories
                                                            : SearchOption.TopDirectoryOnly);
                    IocPaths.AddRange(paths);
                }
                else
                {
                    IocPaths.Add(IocPath);
                }

                // Null entries are dropped, which covers IocPath being unset when IocPaths was
                // supplied. Duplicates are removed by exact string only, so different casing or
                // relative and absolute forms of one file are both kept.
                IocPaths = new List<string>(IocPaths.Where(id => id != null).Distinct());

                // Every file is parsed for its uid before anything is sent. An unreadable file
                // throws here, outside any catch in this method, and aborts the whole run.
                List<string> uids = IocPaths.ConvertAll(path => GetUid(path));
                CompareIndicatorsToControllerCommand compareCommand = new CompareIndicatorsToControllerCommand
                {
                    Credentials = Credentials,
                    IdsToCheck = uids,
                    MirControllerUri = MirControllerUri,
                    Verbosity = 2
                };

                // display progress to end users by raisig progress events of this type
                compareCommand.ProgressChanged += (s, e) => OnProgressChanged(new ProgressChangedEventArgs(e.ProgressPercentage, "Checking Collisions"));

                // With NoCheckExists, the comparison is never executed, and its collision list is
                // left as the command created it.
                if (!NoCheckExists)
                    ExecuteSubCommand(compareCommand);

                TotalToSend = IocPaths.Count;


                WriteLine("Sending {0} iocs to {1}", TotalToSend, posturi);
                foreach (string path in IocPaths)
                {
                    int forceReplaceInstances = 0;
                    int skippedInstancesCount = 0;
                    int skippedCollisionCount = 0;

                    // ReadCount is incremented inside the call, so the printed position is
                    // 1-based, for example "[3/10]".
                    WriteLine(1, "[{0}/{1}] {2}", ReadCount += 1, TotalToSend, path);
                    OnProgressChanged(new ProgressChangedEventArgs(Describe.IntPercent(ReadCount, TotalToSend), "Sending"));
                    string uid = GetUid(path);
                    // Collision handling is skipped whenever RemoteCollidingIocs is null. Every
                    // file then goes straight to the new-indicator post.
                    if (compareCommand.RemoteCollidingIocs != null)
                    {
                        // The query is lazy and is enumerated twice, once by Count() and once by
                        // the foreach. It selects every remote entry whose Id equals this file's
                        // uid, so one file may touch several remote URIs.
                        var uris = compareCommand.RemoteCollidingIocs.Where(kv => kv.Value.Id == uid);

                        if (ForceReplace)
                            WriteLine(1, "Replacing all {1} instances of {0}", uid, uris.Count());


                        foreach (KeyValuePair<Uri, IOCEntry> kv in uris)
                        {
                            if (ForceReplace || ReplaceIfNewer)
                            {
                                // Post collided iocs to all colliding parties
                                try
                                {
                                    // -force-replace
                                    if (ForceReplace)
                                    {
                                        // A forced replace posts to the existing instance's URI
                                        // regardless of dates.
                                        UploadIoc(wc, kv.Key, path);
                                        ReplacedInstances += 1;
                                        forceReplaceInstances++;
                                    }
                                    else
                                    {
                                        // The remote instance's last-modified date is passed as
                                        // the threshold. A false return means the local file is
                                        // not newer, and equal dates count as not newer.
                                        if (UploadIoc(wc, kv.Key, path, kv.Value.LastModified) == false)
                                        {
                                            WriteLine(1, "Not replacing {0} [{1}]: local has same or older last-modified date.", uid, kv.Key);
                                            skippedInstancesCount++;
                                            SkippedInstances += 1;
                                            if (ApplyLabelOnCollision)
                                            {
                                                ApplyLabel(wc, kv.Key, CollisionLabelText);
                                                WriteLine(1, "  Labeled {0} '{1}'", kv.Key, CollisionLabelText);
                                            }
                                        }
                                        else
                                        {
                                            WriteLine(2, "Replacing {0} [{1}]: local has a newer last-modified date.", uid, kv.Key);
                                            ReplacedInstances += 1;
                                            forceReplaceInstances++;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    FailedCount += 1;

                                    WriteError("Error replacing {0} ({3}) with {1}:\n{2}", kv.Key, IocPath, ex.Message,
                                               path);

                                    string webMessage = FormatWebException(ex);
                                    if (webMessage != null)
                                        WriteError(webMessage);
                                }
                            }
                            else
                            {

                                WriteLine(1, "Skipped {0} due to collision", uid, uris.Count());
                                skippedCollisionCount++;

                                SkippedCount += 1;
                                if (ApplyLabelOnCollision)
                                {
                                    ApplyLabel(wc, kv.Key, CollisionLabelText);
                                    WriteLine(1, "  Labeled {0} '{1}'", kv.Key, CollisionLabelText);
                                }
                                else
                                {
                                    WriteLine(2, "  {0}", kv.Key);
                                }
                            }
                        }
                    }

                    // The review link is built with the label text inserted into
                    // LabelFilterFormat. With label "collision" and the default, this gives
                    // .../workspaces/1/attributes/all/?filter=name,like,%22collision%22.
                    if (ApplyLabelOnCollision)
                        ResultCollisionLabelUri = new Uri(miruri, string.Format(LabelFilterFormat, CollisionLabelText)).AbsoluteUri;
                    // -replace upload new
                    if (forceReplaceInstances == 0 && skippedCollisionCount == 0 && skippedInstancesCount == 0)
                    {
                        try
                        {
                            UploadIoc(wc, posturi, path);
                            SentCount += 1;
                        }
                        catch (Exception ex)
                        {
                            FailedCount += 1;

                            WriteError("Error sending {0} ({2}) :\n{1}", IocPath, ex.Message, path);
                            string webMessage = FormatWebException(ex);
                            if (webMessage != null)
                                WriteError(webMessage);
                        }
                    }
                    // ReplacedCount counts files that had at least one colliding instance, not
                    // instances. ReplacedInstances and SkippedInstances hold the per-instance
                    // numbers.
                    if (forceReplaceInstances > 0 || skippedCollisionCount > 0 || skippedInstancesCount > 0)
                        ReplacedCount += 1;

                    // FailedCount is cumulative across files. With FailFast, the loop stops after
                    // the first file that records any failure, and the remaining paths are neither
                    // read nor counted.
                    if (FailedCount > 0 && FailFast)
                        break;

                }

                WriteLine("{0} read:  {1} new, {2} collisions ({3} instances replaced / {4} instances ignored due to date / {5} instances skipped), {6} failed", ReadCount, SentCount, ReplacedCount,
                          ReplacedInstances, SkippedInstances, SkippedCount, FailedCount);
                if(ResultCollisionLabelUri!=null)
                    WriteLine("Review collisions at {0}", ResultCollisionLabelUri);
            }
        }

        private bool ApplyLabel(WebClient wc, Uri uri, string labelText)
        {
            // AttributesPath is relative, so it is appended only when the indicator URI ends in
            // '/'. For example, .../indicators/all/42/ gives .../indicators/all/42/attributes/.
            // Without the slash, the last segment is replaced.
            Uri labelsUri = new Uri(uri, AttributesPath);
            string tmpl_txt;

            // use label-template.xml if it exists
            if (File.Exists("label-template.xml"))
            {
                tmpl_txt = File.ReadAllText("label-template.xml");
            }
            else
            {
                tmpl_txt = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<resource xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" name=\"{0}\" xsi:type=\"Label\" mime_type=\"application/vnd.quarizo.label+xml\"></resource>";
            }

            // The label goes into an attribute value, so double quotes become &quot; before
            // formatting.
            string xmlLabel = labelText.Replace("\"", "&quot;");
            string fmtLabel = string.Format(tmpl_txt, xmlLabel);
            string result = wc.UploadString(labelsUri, fmtLabel);
            // Success is judged only by whether the controller's reply contains the escaped label
            // text.
            return result.Contains(xmlLabel);
        }

        /// <summary>
        /// Formats the web exception.
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <returns></returns>
        private string FormatWebException(Exception ex)
        {
            WebException webEx = ex as WebException;

            // Response is null when no HTTP reply was received, for example on a name resolution
            // failure. In that case null is returned and the callers print nothing extra.
            if (webEx != null && webEx.Response != null)
            {
                string output = null;
                using (StreamReader reader = new StreamReader(webEx.Response.GetResponseStream()))
                {
                    output = reader.ReadToEnd();
                }
                return string.Format("[{0}] {1}\n\n{2}", webEx.Status, webEx.Response.ResponseUri, output);
            }
            return null;
        }
    }
}
