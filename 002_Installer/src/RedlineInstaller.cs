using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;

namespace Installer
{
    /// <summary>
    /// Custom installer to carry on the installation process
    /// </summary>
    [RunInstaller(true)]
    public class RedlineInstaller : System.Configuration.Install.Installer
    {
        #region fields

        private IContainer components;

        #endregion

        #region constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public RedlineInstaller()
            : base()
        {
            InitializeComponent();
        }

        #endregion

        #region component handling

        /// <summary>
        /// Releases the resources used by the installer
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the component container
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
        }

        #endregion

        #region overridden methods

        /// <summary>
        /// Customized behavior of the "Install" action
        /// </summary>
        /// <param name="stateSaver"></param>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
        }

        /// <summary>
        /// Customized behavior of the "uninstall" action
        /// </summary>
        /// <param name="savedState"></param>
        public override void Uninstall(IDictionary savedState)
        {
            // The standard uninstall runs first, so it completes even when the folder cleanup
            // below fails.
            base.Uninstall(savedState);

            // All three cleanup steps share one try block: the first exception skips the remaining
            // steps and is swallowed, so uninstall never fails because of them.
            try
            {
                string appDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string redlineResourcesPath = Path.Combine(appDataFolderPath, "Quarizo\\Quarizo Redline");
                if (Directory.Exists(redlineResourcesPath))
                {
                    // Recursive delete removes the per-user settings folder together with all of
                    // its contents.
                    Directory.Delete(redlineResourcesPath, true);
                }

                string lapDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string processVirtualizationPath = Path.Combine(lapDataPath, "Quarizo");
                if (Directory.Exists(processVirtualizationPath))
                {
                    string[] processVirtualizationFolders = Directory.GetDirectories(processVirtualizationPath);
                    foreach (string processVirtualizationFolder in processVirtualizationFolders)
                    {
                        // GetDirectories returns full paths, so the last backslash-separated
                        // segment is the folder's own name.
                        string[] processFolderParts = processVirtualizationFolder.Split('\\');
                        string processFolderName = processFolderParts[processFolderParts.Length - 1];
                        // The match ignores case, so "REDLINE.EXE_x" is deleted but "Other.exe_x"
                        // is not.
                        if (processFolderName.StartsWith("Redline.exe", true, System.Globalization.CultureInfo.InvariantCulture))
                        {
                            Directory.Delete(processVirtualizationFolder, true);
                        }
                    }
                }

                // If INSTALL_DIR is not passed, the null value makes Path.Combine throw and the
                // agent folder is left in place.
                string installation_dir = Context.Parameters["INSTALL_DIR"];
                string installation_agent_folder = Path.Combine(installation_dir, "Agent");
                if (Directory.Exists(installation_agent_folder))
                {
                    Directory.Delete(installation_agent_folder, true);
                }
            }
            catch (Exception) { }
        }

        #endregion

    }
}
