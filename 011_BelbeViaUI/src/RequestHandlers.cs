namespace BelbeVia.UI
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using BelbeVia;
    using BelbeVia.UI.ViewModel;
    using Microsoft.Win32;

    /// <summary>
    /// The answers to the requests a view model raises (a message box, a file or folder location,
    /// the load configuration wizard, collector instructions, session information, the options,
    /// about, acquisition history): each shows its dialog and writes the user's choice back into
    /// the request's arguments (Cancel when the user declines).
    /// </summary>
    public static class RequestHandlers
    {
        #region Public Methods

        /// <summary>
        /// Registers these handlers on a view model for each request it can raise that has no
        /// handler yet (a handler already there is kept).
        /// </summary>
        public static void RegisterDefaults(object model)
        {
            var dialogRequestor = model as IDisplayDialogRequestor;
            if (dialogRequestor != null)
            {
                dialogRequestor.RegisterDisplayDialogRequestHandler(ShowDisplayDialog);
            }

            var fileRequestor = model as IFileLocationRequestor;
            if (fileRequestor != null)
            {
                fileRequestor.RegisterFileLocationRequestHandler(ShowFileLocationDialog);
            }

            var configurationRequestor = model as ILoadConfigurationRequestor;
            if (configurationRequestor != null)
            {
                configurationRequestor.RegisterLoadConfigurationRequestHandler(ShowLoadConfigurationDialog);
            }

            var instructionsRequestor = model as ICollectorInstructionsRequestor;
            if (instructionsRequestor != null)
            {
                instructionsRequestor.RegisterCollectorInstructionsRequestHandler(ShowCollectorInstructions);
            }

            var sessionInfoRequestor = model as ISessionInfoRequestor;
            if (sessionInfoRequestor != null)
            {
                sessionInfoRequestor.RegisterSessionInfoRequestHandler(ShowSessionInfoDialog);
            }

            var optionsRequestor = model as IConfigurationRequestor;
            if (optionsRequestor != null)
            {
                optionsRequestor.RegisterConfigurationRequestHandler(ShowOptionsDialog);
            }

            var aboutRequestor = model as IAboutRequestor;
            if (aboutRequestor != null)
            {
                aboutRequestor.RegisterAboutRequestHandler(ShowAbout);
            }

            var historyRequestor = model as IAcquisitionHistoryRequestor;
            if (historyRequestor != null)
            {
                historyRequestor.RegisterAcquisitionHistoryRequestHandler(ShowAcquisitionHistory);
            }
        }

        /// <summary>
        /// Tells where the new collector was saved and how it is used.
        /// </summary>
        public static void ShowCollectorInstructions(object sender, CollectorInstructionsRequestEventArgs args)
        {
            RunOnUiThread(() =>
            {
                ShowMessage(
                    string.Format(
                        "The collector was saved to:\n{0}\n\nCopy this folder to the computer to audit and run the collector there as an administrator. " +
                        "Then open the folder of its results here with \"Open audit results\".",
                        args.PathToCollector),
                    "Collector Created");
                args.Handled = true;
            });
        }

        /// <summary>
        /// Shows the open session's information (audit, memory image and acquisition locations).
        /// </summary>
        public static void ShowSessionInfoDialog(object sender, RequestorEventArgs args)
        {
            RunOnUiThread(() =>
            {
                var model = new AnalysisSessionInfoViewModel();
                RegisterDefaults(model);
                new AnalysisSessionInfoDialog(model) { Owner = GetOwner() }.ShowDialog();
                args.Handled = true;
            });
        }

        /// <summary>
        /// Shows the options at the requested page.
        /// </summary>
        public static void ShowOptionsDialog(object sender, OpenOptionsRequestEventArgs args)
        {
            RunOnUiThread(() =>
            {
                new OptionsDialog(new RedlineConfigViewModel(), args.Page) { Owner = GetOwner() }.ShowDialog();
                args.Handled = true;
            });
        }

        /// <summary>
        /// Shows the product name and the program's version.
        /// </summary>
        public static void ShowAbout(object sender, RequestorEventArgs args)
        {
            RunOnUiThread(() =>
            {
                Assembly assembly = Assembly.GetEntryAssembly() ?? typeof(RequestHandlers).Assembly;
                string product = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false)
                    .OfType<AssemblyProductAttribute>().Select(a => a.Product).FirstOrDefault() ?? assembly.GetName().Name;
                ShowMessage(string.Format("{0}\nVersion {1}", product, assembly.GetName().Version), "About");
                args.Handled = true;
            });
        }

        /// <summary>
        /// Shows the acquisitions of the session.
        /// </summary>
        public static void ShowAcquisitionHistory(object sender, RequestorEventArgs args)
        {
            RunOnUiThread(() =>
            {
                new AcquisitionHistoryDialog(new AcquisitionHistoryViewModel()) { Owner = GetOwner() }.Show();
                args.Handled = true;
            });
        }

        /// <summary>
        /// Shows the configuration wizard for the requested mode and hands its choices back (the
        /// script, audit, collector, session and IOC locations), or cancels the request.
        /// </summary>
        public static void ShowLoadConfigurationDialog(object sender, LoadConfigurationRequestEventArgs args)
        {
            RunOnUiThread(() =>
            {
                var model = new LoadConfigurationViewModel(args.Mode);
                var dialog = new LoadConfigurationDialog(model) { Owner = GetOwner() };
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
            });
        }

        /// <summary>
        /// Shows the requested message (or the error, with its details when asked) and stores the
        /// button the user chose in DialogResult.
        /// </summary>
        public static void ShowDisplayDialog(object sender, DisplayDialogRequestEventArgs args)
        {
            RunOnUiThread(() =>
            {
                string message = args.Message;
                string title = args.Title;
                MessageBoxButton buttons = args.Buttons;
                MessageBoxImage image = args.Image;
                if (args.Mode != DisplayDialogMode.Message)
                {
                    title = string.IsNullOrEmpty(title) ? "Error" : title;
                    buttons = MessageBoxButton.OK;
                    image = MessageBoxImage.Error;
                    if (args.Mode == DisplayDialogMode.DetailedError && args.Exception != null)
                    {
                        message = args.Exception.ToString();
                    }
                }

                Window owner = GetOwner();
                args.DialogResult = owner != null
                    ? MessageBox.Show(owner, message ?? string.Empty, title ?? string.Empty, buttons, image, args.DefaultResult, args.Options)
                    : MessageBox.Show(message ?? string.Empty, title ?? string.Empty, buttons, image, args.DefaultResult, args.Options);
                args.Handled = true;
            });
        }

        /// <summary>
        /// Shows an open-file, save-file or folder dialog and stores the chosen path in
        /// FileLocation, or sets Cancel.
        /// </summary>
        public static void ShowFileLocationDialog(object sender, FileLocationRequestEventArgs args)
        {
            RunOnUiThread(() =>
            {
                string location = null;
                switch (args.RequestType)
                {
                    case FileLocationRequestType.OpenDirectory:
                        using (var folderDialog = new System.Windows.Forms.FolderBrowserDialog())
                        {
                            folderDialog.SelectedPath = args.InitialDirectory ?? args.FileLocation ?? string.Empty;
                            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                location = folderDialog.SelectedPath;
                            }
                        }

                        break;
                    case FileLocationRequestType.SaveFile:
                        var saveDialog = new SaveFileDialog
                        {
                            DefaultExt = args.DefaultExt,
                            Filter = args.Filter ?? string.Empty,
                            FileName = args.DefaultFilename ?? string.Empty,
                            InitialDirectory = args.InitialDirectory ?? string.Empty,
                            OverwritePrompt = args.OverwritePrompt,
                        };
                        if (ShowCommonDialog(saveDialog))
                        {
                            location = saveDialog.FileName;
                        }

                        break;
                    default:
                        var openDialog = new OpenFileDialog
                        {
                            DefaultExt = args.DefaultExt,
                            Filter = args.Filter ?? string.Empty,
                            FileName = args.DefaultFilename ?? string.Empty,
                            InitialDirectory = args.InitialDirectory ?? string.Empty,
                        };
                        if (ShowCommonDialog(openDialog))
                        {
                            location = openDialog.FileName;
                        }

                        break;
                }

                args.FileLocation = location;
                args.Cancel = location == null;
                args.Handled = true;
            });
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// The window that owns a dialog: the active window, else the main window.
        /// </summary>
        internal static Window GetOwner()
        {
            if (Application.Current == null)
            {
                return null;
            }

            foreach (Window window in Application.Current.Windows)
            {
                if (window.IsActive)
                {
                    return window;
                }
            }

            return Application.Current.MainWindow;
        }

        /// <summary>
        /// Shows an information message over the owner window.
        /// </summary>
        internal static void ShowMessage(string message, string title)
        {
            Window owner = GetOwner();
            if (owner != null)
            {
                MessageBox.Show(owner, message, title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Shows a file dialog over the owner window; true when the user chose a file.
        /// </summary>
        internal static bool ShowCommonDialog(CommonDialog dialog)
        {
            Window owner = GetOwner();
            return (owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog()) == true;
        }

        /// <summary>
        /// Runs the action on the application's thread (requests may come from a background
        /// command) and waits for it.
        /// </summary>
        internal static void RunOnUiThread(Action action)
        {
            if (Application.Current == null || Application.Current.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(action);
            }
        }

        #endregion
    }
}
