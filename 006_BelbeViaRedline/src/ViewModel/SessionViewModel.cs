using BelbeVia.UI.ViewModel;

namespace BelbeVia.Redline.ViewModel
{
    /// <summary>
    /// The open session as the main window shows it: its navigation (tree and pages).
    /// </summary>
    public class SessionViewModel : UserViewModel
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionViewModel"/> class.
        /// </summary>
        public SessionViewModel(NavigationViewModel navigationModel)
        {
            this.NavigationModel = navigationModel;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The navigation of the session.
        /// </summary>
        public NavigationViewModel NavigationModel { get; private set; }

        #endregion
    }
}
