namespace BelbeVia.UI
{
    using System.Windows;
    using BelbeVia.UI.ViewModel;

    /// <summary>
    /// Interaction logic for AcquisitionHistoryDialog.xaml
    /// </summary>
    public partial class AcquisitionHistoryDialog : Window
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AcquisitionHistoryDialog"/> class with
        /// the entries' output folders checked again.
        /// </summary>
        public AcquisitionHistoryDialog(AcquisitionHistoryViewModel model)
        {
            this.InitializeComponent();
            model.Refresh();
            this.DataContext = model;
        }

        #endregion

        #region Event Handlers

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion
    }
}
