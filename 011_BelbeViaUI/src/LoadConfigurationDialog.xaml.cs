namespace BelbeVia.UI
{
    using System.Windows;
    using BelbeVia.UI.ViewModel;

    /// <summary>
    /// Interaction logic for LoadConfigurationDialog.xaml: the wizard that answers a load
    /// configuration request.
    /// </summary>
    public partial class LoadConfigurationDialog : Window
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadConfigurationDialog"/> class.
        /// </summary>
        public LoadConfigurationDialog(LoadConfigurationViewModel model)
        {
            this.InitializeComponent();
            RequestHandlers.RegisterDefaults(model);
            this.DataContext = model;
        }

        #endregion

        #region Event Handlers

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        #endregion
    }
}
