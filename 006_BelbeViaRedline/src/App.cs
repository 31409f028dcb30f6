namespace BelbeVia.Redline
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Threading;
    using BelbeVia.Redline.Properties;
    using BelbeVia.Redline.ViewModel;
    using log4net;
    using log4net.Config;

    /// <summary>
    /// The desktop program: creates the application, its view model and the main window.
    /// </summary>
    public class App : Application
    {
        #region Fields

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Entry Point

        /// <summary>
        /// Starts the program. The Application is created first, because the view models hand work
        /// to its dispatcher. An optional argument opens a saved session (a file) or loads an audit
        /// results folder.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            XmlConfigurator.Configure();
            log.Info("Starting");

            var app = new App();
            app.DispatcherUnhandledException += App_DispatcherUnhandledException;

            var viewModel = new ApplicationViewModel();
            var window = new MainWindow(viewModel);
            window.Loaded += (sender, e) => OpenFromCommandLine(viewModel, args);
            return app.Run(window);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Opens the session file or loads the audit results folder named on the command line.
        /// </summary>
        private static void OpenFromCommandLine(ApplicationViewModel viewModel, string[] args)
        {
            if (args == null || args.Length == 0 || string.IsNullOrEmpty(args[0]))
            {
                return;
            }

            string path = args[0];
            if (Directory.Exists(path))
            {
                viewModel.LoadSessionViewModel.LoadSessionFromAuditCmdLineCommand.Execute(path);
            }
            else if (File.Exists(path))
            {
                viewModel.LoadSessionViewModel.OpenSessionCommand.Execute(path);
            }
        }

        /// <summary>
        /// Logs an error no code caught and shows it, in as much detail as the ShowErrorDetails
        /// setting asks, then lets the program go on.
        /// </summary>
        private static void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            log.Error("Unhandled exception", e.Exception);

            string message;
            switch (Settings.Default.ShowErrorDetails)
            {
                case ShowErrorDetails.Message:
                    message = e.Exception.Message;
                    break;
                case ShowErrorDetails.Detailed:
                    message = e.Exception.ToString();
                    break;
                default:
                    message = string.Format("{0}: {1}", e.Exception.GetType().Name, e.Exception.Message);
                    break;
            }

            MessageBox.Show(message, "Redline", MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
        }

        #endregion
    }
}
