namespace BelbeVia.Redline
{
    using System.ComponentModel;
    using System.Reflection;
    using System.Windows;
    using BelbeVia.Redline.ViewModel;
    using BelbeVia.UI;
    using BelbeVia.UI.ViewModel;

    /// <summary>
    /// Interaction logic for MainWindow.xaml: answers the requests the view models raise (dialogs,
    /// file and folder choices, the configuration wizard, the options, ...) and routes closing
    /// through the view model's close command.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Fields

        private readonly ApplicationViewModel viewModel;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class for the view model and
        /// registers the request handlers on it and on its load session and progress models.
        /// </summary>
        public MainWindow(ApplicationViewModel viewModel)
        {
            this.InitializeComponent();
            this.viewModel = viewModel;
            this.DataContext = viewModel;

            RequestHandlers.RegisterDefaults(viewModel);
            RequestHandlers.RegisterDefaults(viewModel.LoadSessionViewModel);
            RequestHandlers.RegisterDefaults(viewModel.ProgressViewModel);

            viewModel.RegisterSessionInfoRequestHandler(this.SessionInfoRequested);
            viewModel.RegisterConfigurationRequestHandler(this.ConfigurationRequested);
            viewModel.RegisterAboutRequestHandler(this.AboutRequested);
            viewModel.RegisterAcquisitionHistoryRequestHandler(this.AcquisitionHistoryRequested);
            viewModel.RegisterBackgroundProgressRequestHandler(this.BackgroundProgressRequested);
            viewModel.ProgressViewModel.RegisterBackgroundProgressRequestHandler(this.BackgroundProgressRequested);
            viewModel.LoadSessionViewModel.RegisterLoadConfigurationRequestHandler(this.LoadConfigurationRequested);
            viewModel.LoadSessionViewModel.RegisterCollectorInstructionsRequestHandler(this.CollectorInstructionsRequested);
        }

        #endregion

        #region Request Handlers

        /// <summary>
        /// Shows the configuration wizard for the requested mode and hands its choices back, or
        /// cancels the request.
        /// </summary>
        private void LoadConfigurationRequested(object sender, LoadConfigurationRequestEventArgs args)
        {
            var model = new LoadConfigurationViewModel(args.Mode);
            var dialog = new LoadConfigurationDialog(model) { Owner = this };
            if (dialog.ShowDialog() != true)
            {
                args.Cancel = true;
                return;
            }

            args.Script = model.ScriptViewModel == null ? null : model.ScriptViewModel.Script;
            args.AuditLocation = model.AuditLocation;
            args.PortableLocation = model.PortableLocation;
            args.SessionLocation = model.AnalysisLocation;
            args.UseIocs = model.UseIocs;
            args.IOCLocations = model.IOCDirectoryLocations;
            args.IOCLocation = model.IOCDirectoryLocation;
            args.AuditHandling = model.AuditHandling;
            args.Handled = true;
        }

        /// <summary>
        /// Tells where the new collector was saved and how it is used.
        /// </summary>
        private void CollectorInstructionsRequested(object sender, CollectorInstructionsRequestEventArgs args)
        {
            MessageBox.Show(
                this,
                string.Format(
                    "The collector was saved to:\n{0}\n\nCopy this folder to the computer to audit and run the collector there as an administrator. " +
                    "Then open the folder of its results here with \"Open audit results\".",
                    args.PathToCollector),
                "Collector Created",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
            args.Handled = true;
        }

        private void SessionInfoRequested(object sender, RequestorEventArgs args)
        {
            var model = new AnalysisSessionInfoViewModel();
            RequestHandlers.RegisterDefaults(model);
            new AnalysisSessionInfoDialog(model) { Owner = this }.ShowDialog();
            args.Handled = true;
        }

        private void ConfigurationRequested(object sender, OpenOptionsRequestEventArgs args)
        {
            new OptionsDialog(new RedlineConfigViewModel(), args.Page) { Owner = this }.ShowDialog();
            args.Handled = true;
        }

        private void AboutRequested(object sender, RequestorEventArgs args)
        {
            Assembly assembly = Assembly.GetEntryAssembly() ?? typeof(MainWindow).Assembly;
            MessageBox.Show(
                this,
                string.Format("Quarizo Redline\nVersion {0}", assembly.GetName().Version),
                "About Redline",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
            args.Handled = true;
        }

        private void AcquisitionHistoryRequested(object sender, RequestorEventArgs args)
        {
            new AcquisitionHistoryDialog(new AcquisitionHistoryViewModel()) { Owner = this }.Show();
            args.Handled = true;
        }

        private void BackgroundProgressRequested(object sender, RequestorEventArgs args)
        {
            new BackgroundProgressDialog(this.viewModel.ProgressViewModel) { Owner = this }.Show();
            args.Handled = true;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Closing goes through the close command (which may ask to confirm and shuts the program
        /// down); the window itself closes only once the view model is finalizing.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (this.viewModel.Finalizing)
            {
                return;
            }

            e.Cancel = true;
            if (this.viewModel.CloseApplicationCommand.CanExecute(null))
            {
                this.viewModel.CloseApplicationCommand.Execute(null);
            }
        }

        #endregion
    }
}
