namespace BelbeVia.UI
{
    using System;
    using System.Windows;
    using BelbeVia;
    using Microsoft.Win32;

    /// <summary>
    /// The answers to the requests a view model raises for a message box or a file or folder
    /// location: each shows the dialog and writes the user's choice back into the request's
    /// arguments (Cancel when the user declines).
    /// </summary>
    public static class RequestHandlers
    {
        #region Public Methods

        /// <summary>
        /// Registers the message box and file location handlers on a view model that raises those
        /// requests and has no handler yet (a handler already there is kept).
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
