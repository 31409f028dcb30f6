// Stand-in for the outside Ookii.Dialogs.Wpf library: the folder dialog 011's options view calls,
// handed on to WinForms' FolderBrowserDialog.
using System.Reflection;

[assembly: AssemblyTitle("Ookii.Dialogs.Wpf (stand-in)")]
[assembly: AssemblyVersion("1.0.0.0")]

namespace Ookii.Dialogs.Wpf
{
    using System.Windows.Forms;

    /// <summary>
    /// Lets the user pick a folder.
    /// </summary>
    public class VistaFolderBrowserDialog
    {
        /// <summary>
        /// The chosen folder (also the one shown first).
        /// </summary>
        public string SelectedPath { get; set; }

        /// <summary>
        /// Shows the dialog; true when the user chose a folder.
        /// </summary>
        public bool? ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = this.SelectedPath ?? string.Empty;
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }

                this.SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
