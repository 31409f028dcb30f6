using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using System.ComponentModel;

using log4net;

using ElleRia.Utils;

using BelbeVia.Data;
using BelbeVia.UI.ViewModel.Properties;
using BelbeVia.Core;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// Manages the state of the DataGrid Wrapper object.
    /// </summary>
    public class DataGridViewLayoutUtil : INotifyPropertyChanging, INotifyPropertyChanged
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static DataGridViewLayoutUtil manager;

        // The main variables that we need.
        private ViewLayoutInfoMap viewLayouts;

        /// <summary>
        /// Singleton-ized instance of the Manager.
        /// </summary>
        public static DataGridViewLayoutUtil Manager
        {
            get
            {
                // Created lazily on first access; Initialize throws when no layouts can be loaded.
                if (manager == null)
                {
                    Initialize();
                }
                return manager;
            }
        }

        /// <summary>
        /// Default constructor for the DataGridWrapper singleton (hence to be private).
        /// </summary>
        private DataGridViewLayoutUtil()
        {
        }

        /// <summary>
        /// Initialize the DataGridViewLayoutUtil from the Settings.
        /// </summary>
        public static void Initialize()
        {
            // The file is read only when the user settings hold no layouts, so once layouts have
            // been saved they take precedence over the defaults file.
            if (Settings.Default.DefaultViewLayOutSettings == null)
            {
                lock (SettingsUpgradeUtil.SettingsMutex)
                {
                    Settings.Default.DefaultViewLayOutSettings = LoadDefaultViewLayoutSettings();
                    Settings.Default.Save();
                }
            }

            // A missing defaults file leaves this null, and the manager is never created.
            if (Settings.Default.DefaultViewLayOutSettings == null)
            {
                throw new ApplicationException("Could not load layouts");
            }

            manager = new DataGridViewLayoutUtil() { ViewLayouts = Settings.Default.DefaultViewLayOutSettings };
        }

        /// <summary>
        /// Load View Layout Settings from the file
        /// </summary>
        public static ViewLayoutInfoMap LoadDefaultViewLayoutSettings()
        {
            // Get handle to the settings
            ViewLayoutInfoMap viewLayoutSettings = null;
            string filePath = ElleRia.Utils.PathUtils.MakeApplicationRelative(Settings.Default.DefaultViewLayoutSettingFile);
            // Check for existance and load default settings if there.
            if (File.Exists(filePath))
            {
                // An existing but unreadable or malformed file is logged and yields null, as a
                // missing one does, so nothing is stored and the next Initialize reads it again.
                try
                {
                    XmlSerializer settingsSeriallizer = new XmlSerializer(typeof(ViewLayoutInfoMap));
                    viewLayoutSettings = settingsSeriallizer.Deserialize(File.OpenRead(filePath)) as ViewLayoutInfoMap;
                }
                catch (Exception e)
                {
                    log.ErrorFormat("Error attempting to load the Default View Layout Settings from {0}:\n{1}", filePath, e.Message);
                    viewLayoutSettings = null;
                }
            }

            // Null when the file does not exist or cannot be read.
            return viewLayoutSettings;
        }

        /// <summary>
        /// Get/Set the ViewLayouts
        /// </summary>
        public ViewLayoutInfoMap ViewLayouts
        {
            get
            {
                return viewLayouts;
            }
            set
            {
                // Events fire only when a different map instance is assigned; reassigning the same
                // map raises nothing.
                if (value != viewLayouts)
                {
                    OnPropertyChanging("ViewLayouts");
                    viewLayouts = value;
                    OnPropertyChanged("ViewLayouts");
                }
            }
        }

        /// <summary>
        /// Get the ViewLayoutInfo based on the context and name
        /// </summary>
        /// <param name="name"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public GridViewLayoutInfo GetViewLayout(string name, AuditTypeContext context)
        {
            if (ViewLayouts == null)
            {
                throw new ApplicationException("View Layouts were not properly initialized");
            }

            // Only the name is checked; the context is always usable as an enum.
            if (string.IsNullOrEmpty(name))
            {
                throw new ApplicationException("Name or Context is empty");
            }

            // Build the key
            string contextString = EnumUtils.GetEnumStringValue(context);
            // The key is the name, an underscore, then the context, e.g. name "Files" gives
            // "Files_" followed by the context text.
            string keyName = string.Format("{0}_{1}", name, contextString);

            // Get the ViewLayout
            GridViewLayoutInfo viewLayout = null;

            if (ViewLayouts.ContainsKey(keyName))
            {
                viewLayout = ViewLayouts[keyName];
            }
            // A key that is present but maps to null is treated the same as a missing key and goes
            // to the fallback.
            if (viewLayout == null)
            {
                // All is the last fallback, so a miss on it has nowhere further to look.
                if (context == AuditTypeContext.All)
                {
                    throw new ApplicationException(string.Format("Layout for {0} not found", keyName));
                }

                // assume the all was NOT the context, so let's look for all
                string allKeyName = string.Format("{0}_{1}", name, EnumUtils.GetEnumStringValue(AuditTypeContext.All));
                // Falls back to the general layout for the same view name when there is none for
                // this audit type.
                if (ViewLayouts.ContainsKey(allKeyName))
                {
                    viewLayout = ViewLayouts[allKeyName];
                }
                if (viewLayout == null)
                {
                    throw new ApplicationException(string.Format("Layout {0} or {1} not found", keyName, allKeyName));
                }
            }


            return viewLayout;
        }

        /// <summary>
        /// Set the ViewLayout, Name, Context Triple in the Settings and Save it.
        /// </summary>
        /// <param name="layout"></param>
        /// <param name="name"></param>
        /// <param name="context"></param>
        public void SaveViewLayout(GridViewLayoutInfo layout, string name, AuditTypeContext context)
        {
            try
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new ApplicationException("Name or Context is empty");
                }

                // Build the key
                string contextString = EnumUtils.GetEnumStringValue(context);
                string keyName = string.Format("{0}_{1}", name, contextString);
                // Shares the settings lock so the map edit and Save are not interleaved with other
                // settings writers.
                lock (SettingsUpgradeUtil.SettingsMutex)
                {

                    // See if it already exists
                    if (ViewLayouts.ContainsKey(keyName))
                    {
                        // Replace the entry
                        ViewLayouts[keyName] = layout;
                    }
                    else
                    {
                        // Add the entry
                        ViewLayouts.Add(keyName, layout);
                    }

                    // Save it to the file
                    Properties.Settings.Default.DefaultViewLayOutSettings = ViewLayouts;
                    Properties.Settings.Default.Save();
                }
            }
            catch (Exception e)
            {
                // Failures, including an empty name, are logged and swallowed, so the caller is
                // not told that the layout was not stored.
                log.ErrorFormat("Error attempting to save the Default View Layout Settings from DataGridViewLayoutManager:\n{0}", e.Message);
            }
        }

        /// <summary>
        /// Reload the layout from the file the settings represented
        /// </summary>
        public void ReloadLayout()
        {
            try
            {
                lock (SettingsUpgradeUtil.SettingsMutex)
                {
                    // Overwrites any user-saved layouts with the file contents; if the file is
                    // missing, null is stored, and the next Initialize reads the file again.
                    Settings.Default.DefaultViewLayOutSettings = LoadDefaultViewLayoutSettings();
                    Settings.Default.Save();
                    ViewLayouts = Settings.Default.DefaultViewLayOutSettings;
                }

            }
            catch (Exception e)
            {
                log.ErrorFormat("Error attempting to save the Default View Layout Settings from DataGridViewLayoutManager:\n{0}", e.Message);
            }
        }

        #region INotifyPropertyChanging Members

        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanging(string property)
        {
            // Copied to a local so that an unsubscribe between the check and the call cannot leave
            // it null.
            PropertyChangingEventHandler handler = PropertyChanging;
            if (handler != null)
            {
                handler(this, new PropertyChangingEventArgs(property));
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string property)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion
    }
}
