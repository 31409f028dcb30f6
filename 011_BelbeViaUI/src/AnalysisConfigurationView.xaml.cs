namespace BelbeVia.UI
{
    using System.Windows.Controls;
    using System.Windows;
    using BelbeVia.UI.ViewModel;
    using System.Xml.Serialization;
    using BelbeVia.Core;
    using System.Security.Cryptography;

    /// <summary>
    /// Has no markup and sets no content, so the screen shows nothing beyond what the UserView base
    /// class supplies.
    /// </summary>
    public class AnalysisConfigurationView : UserView
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalysisConfigurationView"/> class.
        /// </summary>
        public AnalysisConfigurationView()
        {
        }
        #endregion
    }
}
