/*
 * Holds the user-configurable settings for a browser history audit on top of the shared script
 * parameters: the target browser, an optional history-file path and six on/off gathering options.
 * Each property setter raises the changing and changed notifications only when the value really
 * differs. FixScript and GetDiff work as a pair over those six flags. GetDiff reports a flag only
 * where the other configuration has it on and this one has it off, which is exactly the case in
 * which FixScript turns this flag on. Both methods then hand the shared parameters to the base
 * class.
 */
using System;
using BelbeVia.Data.AuditData;


namespace BelbeVia.Data
{
    /// <summary>
    /// Class which <b>inherits</b> <see cref="AuditScriptParameters"/> and adds browser specific parameters.  
    /// Thid allows <see cref="BrowserHistoryParameters"/> to be populated with common script paramters that
    /// <see cref="AuditScriptParameters"/> can hold as well as browser specific paramters held by
    /// this class.
    /// </summary>
    /// <remarks>
    /// These parameters are what can be confgired by a user.  <see cref="AuditScriptParameters"/> must be inherited by any 
    /// parameters to enforce strict <b><i>is a</i></b> 'Is A' semantics.
    /// </remarks>
    public class BrowserHistoryParameters : AuditScriptParameters
    {
        /// <summary>
        /// TargetBrowser and PathToHistoryFiles take part in Equals, but FixScript and GetDiff do
        /// not touch them.
        /// </summary>
        private object targetBrowser;
        private string pathToHistoryFiles;
        private bool getIndexedPageContent;
        private bool getThumbnails;
        /// <summary>
        /// The four gathering flags start enabled, while thumbnails and indexed page content start
        /// disabled.
        /// </summary>
        private bool cookies = true;
        private bool fileDownloads = true;
        private bool formHistory = true;
        private bool urlHistory = true;

        /// <summary>
        /// Only the base class supplies the hash, and none of the browser fields declared here feed
        /// into it.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            BrowserHistoryParameters other = obj as BrowserHistoryParameters;

            if (other == null)
            {
                return false;
            }

            // All eight browser properties must match before base.Equals is asked about the shared
            // parameters, and obj itself is passed on rather than the cast reference.
            return (
                 AreParametersEqual(this.GetThumbnails, other.GetThumbnails) &&
                 AreParametersEqual(this.GetIndexedPageContent, other.GetIndexedPageContent) &&
                 AreParametersEqual(this.TargetBrowser, other.TargetBrowser) &&
                 AreParametersEqual(this.Cookies, other.Cookies) &&
                 AreParametersEqual(this.FileDownloads, other.FileDownloads) &&
                 AreParametersEqual(this.FormHistory, other.FormHistory) &&
                 AreParametersEqual(this.UrlHistory, other.UrlHistory) &&
                 AreParametersEqual(this.PathToHistoryFiles, other.PathToHistoryFiles) && base.Equals(obj));
        }

        /// <summary>
        /// Merges another configuration into this one, and a null argument or one of another type
        /// leaves this object untouched.
        /// </summary>
        public override void FixScript(AuditScriptParameters that)
        {
            if (that == null)
                return;

            BrowserHistoryParameters other = that as BrowserHistoryParameters;

            if (other == null)
                return;

            // Each flag is copied only when the other side has it on, so a merge can switch a flag
            // on but never off; e.g. this.Cookies false and other.Cookies true gives true, while
            // this true and other false stays true. Going through the properties means
            // notifications fire only for flags that actually change.
            if (other.GetThumbnails)
            {
                this.GetThumbnails = other.GetThumbnails;
            }

            if (other.GetIndexedPageContent)
            {
                this.GetIndexedPageContent = other.GetIndexedPageContent;
            }

            if (other.Cookies)
            {
                this.Cookies = other.Cookies;
            }

            if (other.FileDownloads)
            {
                this.FileDownloads = other.FileDownloads;
            }

            if (other.FormHistory)
            {
                this.FormHistory = other.FormHistory;
            }

            if (other.UrlHistory)
            {
                this.UrlHistory = other.UrlHistory;
            }

            // The shared parameters are merged by the base class after the browser flags.
            base.FixScript(that);
        }

        /// <summary>
        /// Lists the settings where this configuration, recorded as expected, differs from another,
        /// recorded as actual.
        /// </summary>
        public override ScriptConfigDiffResult GetDiff(AuditScriptParameters that)
        {
            // Null is returned, rather than an empty result, when the other side is missing or is
            // not browser history parameters.
            if (that == null)
                return null;

            BrowserHistoryParameters other = that as BrowserHistoryParameters;

            if (other == null)
                return null;

            ScriptConfigDiffResult diffResult = new ScriptConfigDiffResult();
            diffResult.ConfigParamters = new ScriptConfigParamters();

            // "Other is on and the two differ" means this one is off, so only the off-here,
            // on-there case is recorded; e.g. this.GetThumbnails false and other true adds a
            // GetThumbnails entry with expected false and actual true, while this true and other
            // false adds nothing.
            if (other.GetThumbnails && this.GetThumbnails != other.GetThumbnails)
            {
                ScriptConfigParamter diffParamter = new ScriptConfigParamter();
                diffParamter.ParamterName = "GetThumbnails";
                diffParamter.ExpectedParameterVale = this.GetThumbnails;
                diffParamter.ActualParameterVale = other.GetThumbnails;
                diffResult.ConfigParamters.Add(diffParamter);
            }

            if (other.GetIndexedPageContent && this.GetIndexedPageContent != other.GetIndexedPageContent)
            {
                ScriptConfigParamter diffParamter = new ScriptConfigParamter();
                diffParamter.ParamterName = "GetIndexedPageContent";
                diffParamter.ExpectedParameterVale = this.GetIndexedPageContent;
                diffParamter.ActualParameterVale = other.GetIndexedPageContent;
                diffResult.ConfigParamters.Add(diffParamter);
            }

            if (other.Cookies && this.Cookies != other.Cookies)
            {
                ScriptConfigParamter diffParamter = new ScriptConfigParamter();
                diffParamter.ParamterName = "Cookies";
                diffParamter.ExpectedParameterVale = this.Cookies;
                diffParamter.ActualParameterVale = other.Cookies;
                diffResult.ConfigParamters.Add(diffParamter);
            }

            if (other.FileDownloads && this.FileDownloads != other.FileDownloads)
            {
                ScriptConfigParamter diffParamter = new ScriptConfigParamter();
                diffParamter.ParamterName = "FileDownloads";
                diffParamter.ExpectedParameterVale = this.FileDownloads;
                diffParamter.ActualParameterVale = other.FileDownloads;
                diffResult.ConfigParamters.Add(diffParamter);
            }

            if (other.FormHistory && this.FormHistory != other.FormHistory)
            {
                ScriptConfigParamter diffParamter = new ScriptConfigParamter();
                diffParamter.ParamterName = "FormHistory";
                diffParamter.ExpectedParameterVale = this.FormHistory;
                diffParamter.ActualParameterVale = other.FormHistory;
                diffResult.ConfigParamters.Add(diffParamter);
            }

            if (other.UrlHistory && this.UrlHistory != other.UrlHistory)
            {
                ScriptConfigParamter diffParamter = new ScriptConfigParamter();
                diffParamter.ParamterName = "UrlHistory";
                diffParamter.ExpectedParameterVale = this.UrlHistory;
                diffParamter.ActualParameterVale = other.UrlHistory;
                diffResult.ConfigParamters.Add(diffParamter);
            }

            // Differences in the shared parameters come from the base class and are appended after
            // the browser entries, so the browser flags always come first in the list.
            ScriptConfigDiffResult baseResult = base.GetDiff(other);

            if (baseResult != null && baseResult.ConfigParamters != null && baseResult.ConfigParamters.Count > 0)
            {
                foreach (ScriptConfigParamter baseDiffParamter in baseResult.ConfigParamters)
                {
                    diffResult.ConfigParamters.Add(baseDiffParamter);
                }
            }

            // For valid input the result and its parameter list are never null, even when no entry
            // was added.
            return diffResult;
        }

        #region Browser History Audit Properties

        /// <summary>
        /// Category of browser, for this case "Browser"
        /// </summary>
        public object TargetBrowser
        {
            get { return this.targetBrowser; }
            set
            {
                // Because the field is typed object, this is a reference comparison, so an equal
                // value held in a different instance still counts as a change and raises the
                // notifications.
                if (value != this.targetBrowser)
                {
                    // The changing notification is raised while the field still holds the old
                    // value, and the changed notification only after the new value is stored.
                    this.OnPropertyChanging("TargetBrowser");
                    this.targetBrowser = value;
                    this.OnPropertyChanged("TargetBrowser");
                }
            }
        }

        /// <summary>
        /// Root path to browser support files, can be an UNC path
        /// Since ARTS could be running as a service in the context or a Local System account this
        /// is include as a way to access the files that are not in a standard location
        /// </summary>
        public string PathToHistoryFiles
        {
            get { return this.pathToHistoryFiles; }
            set
            {
                // String inequality compares content, so assigning an equal string in a new
                // instance raises no notification.
                if (value != this.pathToHistoryFiles)
                {
                    this.OnPropertyChanging("PathToHistoryFiles");
                    this.pathToHistoryFiles = value;
                    this.OnPropertyChanged("PathToHistoryFiles");
                }
            }
        }

        /// <summary>
        /// Option for IE only, indicates to include the cached page and it's meta data
        /// into the history.
        /// </summary>
        public bool GetIndexedPageContent
        {
            get { return this.getIndexedPageContent; }
            set
            {
                if (value != this.getIndexedPageContent)
                {
                    this.OnPropertyChanging("GetIndexedPageContent");
                    this.getIndexedPageContent = value;
                    this.OnPropertyChanged("GetIndexedPageContent");
                }
            }
        }

        /// <summary>
        /// Option for IE only, generates a thumbnail of each indexed page for convenience in
        /// reporting and reducing load on the browser when it is being visually displayed in
        /// the report
        /// </summary>
        public bool GetThumbnails
        {
            get { return this.getThumbnails; }
            set
            {
                if (value != this.getThumbnails)
                {
                    this.OnPropertyChanging("GetThumbnails");
                    this.getThumbnails = value;
                    this.OnPropertyChanged("GetThumbnails");
                }
            }
        }

        /// <summary>
        /// Flag to gather Cookies
        /// </summary>
        public bool Cookies
        {
            get { return this.cookies; }
            set
            {
                // Since this starts true, FixScript and GetDiff can only act on it once it has
                // been set false.
                if (value != this.cookies)
                {
                    this.OnPropertyChanging("Cookies");
                    this.cookies = value;
                    this.OnPropertyChanged("Cookies");
                }
            }
        }

        /// <summary>
        /// Flag to gather File Downloads
        /// </summary>
        public bool FileDownloads
        {
            get { return this.fileDownloads; }
            set
            {
                if (value != this.fileDownloads)
                {
                    this.OnPropertyChanging("FileDownloads");
                    this.fileDownloads = value;
                    this.OnPropertyChanged("FileDownloads");
                }
            }
        }

        /// <summary>
        /// Flag to gather Form History
        /// </summary>
        public bool FormHistory
        {
            get { return this.formHistory; }
            set
            {
                if (value != this.formHistory)
                {
                    this.OnPropertyChanging("FormHistory");
                    this.formHistory = value;
                    this.OnPropertyChanged("FormHistory");
                }
            }
        }

        /// <summary>
        /// Flag to gather Page History
        /// </summary>
        public bool UrlHistory
        {
            get { return this.urlHistory; }
            set
            {
                if (value != this.urlHistory)
                {
                    this.OnPropertyChanging("UrlHistory");
                    this.urlHistory = value;
                    this.OnPropertyChanged("UrlHistory");
                }
            }
        }

        #endregion

    }
}
