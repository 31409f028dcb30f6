namespace BelbeVia.UI
{
    /// <summary>
    /// Interaction logic for NamedSectionDetailsView.xaml
    /// </summary>
    public partial class NamedSectionDetailsView : UserView
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="NamedSectionDetailsView"/> class.
        /// </summary>
        public NamedSectionDetailsView()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
