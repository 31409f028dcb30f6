/*
 * Base theme dictionary. Setting StyleUsageMode to a new value calls the subclass's
 * UpdateResources. LicenseKey reads and writes the static Licenser, so it is shared by every
 * instance.
 */
using System.Windows;

namespace Xceed.Wpf.DataGrid.ThemePack
{
    public abstract class ThemeResourceDictionary : ResourceDictionary
    {
        protected ThemeResourceDictionary()
        {
        }

        public string LicenseKey
        {
            get
            {
                return Licenser.LicenseKey;
            }
            set
            {
                Licenser.LicenseKey = value;
            }
        }

        public StyleUsageMode StyleUsageMode
        {
            get
            {
                return m_styleUsageMode;
            }
            set
            {
                // Assigning the current value again skips the rebuild.
                if( value != m_styleUsageMode )
                {
                    m_styleUsageMode = value;
                    this.UpdateResources();
                }
            }
        }

        protected abstract void UpdateResources();

        private StyleUsageMode m_styleUsageMode;
    }
}
