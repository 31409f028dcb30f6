using BelbeVia.Properties;

namespace BelbeVia.Core
{
    // If this is the first run, then we will need to setup our settings defaults.
    public static class SettingsUpgradeUtil
    {
        /// <summary>
        /// Other code touching Settings.Default can lock this same object to serialize with the
        /// upgrade.
        /// </summary>
        public static object SettingsMutex = new object();

        /// <summary>
        /// Upgrades the settings file if this is the first run after an upgrade.
        /// </summary>
        /// https://social.msdn.microsoft.com/Forums/en-US/e7a61e42-683e-414a-8a72-f9d310626306/c-settingsdefault-upgrade-not-working?forum=csharpgeneral
        public static void UpgradeSettingsIfFirstRun()
        {
            // Shared lock so concurrent callers cannot both see UpgradeRequired true and upgrade
            // twice.
            lock (SettingsMutex)
            {
                // Upgrade() copies values from the previous version's settings; clearing the flag
                // afterward and saving keeps it from running on later starts.
                if (Settings.Default.UpgradeRequired)
                {
                    Settings.Default.Upgrade();
                    Settings.Default.UpgradeRequired = false;
                    Settings.Default.Save();
                }
            }
        }
    }
}
