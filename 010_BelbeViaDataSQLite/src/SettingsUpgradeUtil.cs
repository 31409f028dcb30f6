using System.Linq;
using BelbeVia.Data.SQLite.Properties;

namespace BelbeVia.Data.SQLite
{
    public static class SettingsUpgradeUtil
    {
        public static void UpgradeSettingsIfFirstRun()
        {
            //putting a lock so that UpgradeRequired False happen once only.
            lock (BelbeVia.Core.SettingsUpgradeUtil.SettingsMutex)
            {
                if (Settings.Default.UpgradeRequired == true)
                {
                    // Upgrade copies settings saved by an earlier build; the flag is then cleared
                    // and saved so this runs only on the first start after an update.
                    Settings.Default.Upgrade();
                    //this Upgradeing done only once, set default to off again. 
                    //make sure you have save the settings so that next time when run, it read from default file
                    Settings.Default.UpgradeRequired = false;
                    Settings.Default.Save();
                }

            }

        }
    }
}
