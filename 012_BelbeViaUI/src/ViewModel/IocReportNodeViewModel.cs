using System;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// The navigation node of one IOC report of the session; its view shows the report's HTML in
    /// a browser. The browser is a native window drawn above WPF content, so the view is told when
    /// an open menu would be hidden under it.
    /// </summary>
    public class IocReportNodeViewModel : NavigationNodeViewModel
    {
        #region Private Data Members

        private IOCFinderReport report;

        #endregion

        #region Constructors

        /// <summary>
        /// The node of the report.
        /// </summary>
        public IocReportNodeViewModel(IOCFinderReport report)
        {
            this.Report = report;
            this.DisplayName = report != null ? report.Title : null;
            if (Manager != null)
            {
                Manager.MenuOpenChanged += Manager_MenuOpenChanged;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The report.
        /// </summary>
        public IOCFinderReport Report
        {
            get { return report; }
            set
            {
                if (value != report)
                {
                    OnPropertyChanging("Report");
                    OnPropertyChanging("ReportURL");
                    report = value;
                    OnPropertyChanged("Report");
                    OnPropertyChanged("ReportURL");
                }
            }
        }

        /// <summary>
        /// The location of the report's HTML.
        /// </summary>
        public string ReportURL
        {
            get { return report != null ? report.HtmlOutputLocation : null; }
        }

        /// <summary>
        /// Whether a menu is open over the browser.
        /// </summary>
        public bool IsBrowserOccluded
        {
            get { return Manager != null && Manager.MenuOpen; }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when a menu opens or closes over the browser.
        /// </summary>
        public event EventHandler BrowserOccludedChanging;

        private void Manager_MenuOpenChanged(object sender, EventArgs e)
        {
            EventHandler handler = BrowserOccludedChanging;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
