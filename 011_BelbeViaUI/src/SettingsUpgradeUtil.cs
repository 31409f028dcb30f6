using BelbeVia.Core;
using BelbeVia.UI.Properties;

namespace BelbeVia.UI
{
    /// <summary>
    /// Utilities for handling user settings like migrating settings when the user has
    /// install a new version (clean install or upgrade)
    /// </summary>
    public static class SettingsUpgradeUtil
    {
        /// <summary>
        /// In a user scenario, the .config file doesn't go away between installs, but the .exe does. As a result
        /// settings need to be upgraded between installs if they exist, to do this, we check the current assembly
        /// version to see if we've been newly installed or not.
        /// </summary>
        public static void UpgradeSettingsIfFirstRun()
        {
            // The lock shares a mutex with the core upgrade utility, so two callers cannot upgrade
            // and save the same settings at once.
            lock (BelbeVia.Core.SettingsUpgradeUtil.SettingsMutex)
            {
                if (Settings.Default.UpgradeRequired)
                {
                    // Upgrade pulls values from the previous version's store; the flag is cleared
                    // and saved right after, so this runs once per install.
                    Settings.Default.Upgrade();
                    Settings.Default.UpgradeRequired = false;
                    Settings.Default.Save();
                }

                // View settings have their own flag and are upgraded on their own, so one set can
                // migrate while the other is already current.
                if (ViewSettings.Default.UpgradeRequired)
                {
                    ViewSettings.Default.Upgrade();
                    ViewSettings.Default.UpgradeRequired = false;
                    ViewSettings.Default.Save();
                }
            }
        }
    }
}
