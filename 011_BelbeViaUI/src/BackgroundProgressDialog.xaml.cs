namespace BelbeVia.UI
{
    using System.Windows;
    using BelbeVia.UI.ViewModel;

    /// <summary>
    /// Interaction logic for BackgroundProgressDialog.xaml
    /// </summary>
    public partial class BackgroundProgressDialog : Window
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundProgressDialog"/> class.
        /// </summary>
        public BackgroundProgressDialog(ProgressViewModel model)
        {
            this.InitializeComponent();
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
