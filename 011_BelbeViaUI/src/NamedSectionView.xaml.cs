namespace BelbeVia.UI
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using BelbeVia.UI.ViewModel;

    /// <summary>
    /// Interaction logic for NamedSectionView.xaml
    /// </summary>
    public partial class NamedSectionView : UserView
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="NamedSectionView"/> class.
        /// </summary>
        public NamedSectionView()
        {
            // Loads the markup that builds the three-column grid, with the splitter in the middle
            // column and the details view in the right column; the splitter and details view
            // fields stay null until this runs.
            InitializeComponent();
        }
        #endregion
    }
}
