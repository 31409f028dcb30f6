/*
 * Loads a per-user XML file of audit module settings into this object, and tracks three user
 * options whose starting values come from user-scoped application settings. The static open
 * methods deserialize a file and stamp its location on the result as Path. The parameterless open
 * first copies the bundled default file into the user's application-data folder if it is absent.
 * SaveConfiguration writes the XML back to Path, copies the three options into settings and raises
 * ConfigurationChanged. The Get* helpers look up a named item and its modules and reduce them to a
 * mode string or a parameter's text, returning null as soon as any step of the lookup is missing.
 */
using System;
using System.IO;
using System.Windows;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Reflection;
using log4net;
using ElleRia.Utils;

namespace BelbeVia.Data
{
    /// <summary>
    /// Only AuditConfigurations reaches the XML; the other public properties are marked XmlIgnore,
    /// so the file holds module settings alone.
    /// </summary>
    [Serializable]
    [XmlRoot( "BaseAuditConfigurations" )]
    public class ScriptOptionsConfiguration : INotifyPropertyChanging, INotifyPropertyChanged
    {
        #region Properties
        //Member Specific Interface
        private static ILog log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

        /// <summary>
        /// Each repeated BaseAuditConfiguration element becomes one entry; the Get* helpers later
        /// index this list by item name, such as "RegistryItem".
        /// </summary>
        [XmlElement( "BaseAuditConfiguration" )]
        public BaseAuditConfigurationList AuditConfigurations { get; set; }

        /// <summary>
        /// These initializers also run when XmlSerializer builds an instance, so every loaded
        /// configuration starts with the last saved user settings rather than anything from the
        /// XML.
        /// </summary>
        private bool preserveTimes = Properties.ScriptOptionsConfigurationSettings.Default.PreserveTimes;
        private bool rawMode = Properties.ScriptOptionsConfigurationSettings.Default.RawMode;
        private bool preventHibernation = Properties.ScriptOptionsConfigurationSettings.Default.PreventHibernation;
        /// <summary>
        /// Set only by OpenScriptOptionsConfiguration or a caller; SaveConfiguration writes to it,
        /// so an instance built any other way has a null Path until one is assigned.
        /// </summary>
        private string path;

        [XmlIgnore]
        public bool PreserveTimes
        {
            get { return preserveTimes; }
            set
            {
                // Events fire only on a real change; Changing goes before the assignment and
                // Changed after it, so handlers see the old value and then the new one. RawMode,
                // PreventHibernation and Path follow the same pattern.
                if ( value != preserveTimes )
                {
                    OnPropertyChanging( "PreserveTimes" );
                    preserveTimes = value;
                    OnPropertyChanged( "PreserveTimes" );
                }
            }
        }

        [XmlIgnore]
        public bool RawMode
        {
            get { return rawMode; }
            set
            {
                if ( value != rawMode )
                {
                    OnPropertyChanging( "RawMode" );
                    rawMode = value;
                    OnPropertyChanged( "RawMode" );
                }
            }
        }

        [XmlIgnore]
        public bool PreventHibernation
        {
            get { return preventHibernation; }
            set
            {
                if ( value != preventHibernation )
                {
                    OnPropertyChanging( "PreventHibernation" );
                    preventHibernation = value;
                    OnPropertyChanged( "PreventHibernation" );
                }
            }
        }

        /// <summary>
        /// Ignored by the serializer so the file's own location is never written into the file.
        /// </summary>
        [XmlIgnore]
        public string Path
        {
            get { return path; }
            set
            {
                if ( value != path )
                {
                    OnPropertyChanging( "Path" );
                    path = value;
                    OnPropertyChanged( "Path" );
                }
            }
        }

        #endregion

        /// <summary>
        /// Reads the shipped default file next to the application, not the per-user copy;
        /// ResetToDefaults relies on this to get pristine module settings.
        /// </summary>
        public static ScriptOptionsConfiguration OpenDefaultScriptOptionsConfiguration()
        {
            string baseAuditConfigurationDefaultPath = AssemblyUtils.GetPathRelativeToApplication( Properties.ScriptOptionsConfigurationSettings.Default.DefaultScriptOptionsConfigurationLocation );
            return OpenScriptOptionsConfiguration( baseAuditConfigurationDefaultPath );
        }

        public static ScriptOptionsConfiguration OpenScriptOptionsConfiguration( string path )
        {
            // The explicit check raises FileNotFoundException with the path as its message before
            // any reader is opened.
            if ( !File.Exists( path ) )
            {
                throw new FileNotFoundException( path );
            }

            ScriptOptionsConfiguration bac = null;
            XmlSerializer serializer = new XmlSerializer( typeof( ScriptOptionsConfiguration ) );
            using ( System.Xml.XmlTextReader reader =
                new System.Xml.XmlTextReader( path ) )
            {
                // With no resolver, references to external resources inside the XML are not
                // followed while reading.
                reader.XmlResolver = null;
                bac = ( ScriptOptionsConfiguration )serializer.Deserialize( reader );
                // Path is XmlIgnore, so it has to be set after deserializing; the change events it
                // raises have no handlers yet, because the object was only just created.
                bac.Path = path;
            }
            return bac;
        }

        /// <summary>
        /// Opens the per-user copy under the application-data folder, seeding it from the shipped
        /// default on first use so later user edits are kept.
        /// </summary>
        public static ScriptOptionsConfiguration OpenScriptOptionsConfiguration()
        {
            string baseAuditConfigurationDefaultPath = AssemblyUtils.GetPathRelativeToApplication( Properties.ScriptOptionsConfigurationSettings.Default.DefaultScriptOptionsConfigurationLocation );
            string company = AssemblyUtils.GetAssemblyAttributePropertyValue( typeof( AssemblyCompanyAttribute ), "Company" );
            string product = AssemblyUtils.GetAssemblyAttributePropertyValue( typeof( AssemblyProductAttribute ), "Product" );
            // The separators are made the platform's (a no-op on Windows), so that under Mono the folder
            // created below is the one the copy writes into.
            string directory = System.IO.Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ), string.Format( "{0}\\{1}\\Configuration\\ScriptBuilder\\", company, product ).Replace( '\\', System.IO.Path.DirectorySeparatorChar ) );
            // Uses the same company and product folders plus the setting's relative path, for
            // example
            // company\product\./Configuration/ScriptBuilder/DefaultBaseAuditConfiguration.xml. The
            // folder created below matches this file's folder only while that setting points into
            // Configuration/ScriptBuilder.
            string file = System.IO.Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ), string.Format( "{0}\\{1}\\{2}", company, product, Properties.ScriptOptionsConfigurationSettings.Default.DefaultScriptOptionsConfigurationLocation ).Replace( '\\', System.IO.Path.DirectorySeparatorChar ) );

            if ( !Directory.Exists( directory ) )
                Directory.CreateDirectory( directory );

            // The copy happens only when the file is missing, so an existing user file is never
            // replaced by the default.
            if (!File.Exists(file))
                File.Copy(baseAuditConfigurationDefaultPath, file, true);
            
            // A final existence check turns a still-missing file into an ApplicationException that
            // names the expected path.
            if ( !File.Exists( file ) )
                throw new ApplicationException( string.Format( "Error retrieving Malware Risk Index Configuration File at {0}", file ) );

            return OpenScriptOptionsConfiguration( file );
        }

        /// <summary>
        /// Order matters: the XML is written first, then the user settings, then the event, so if
        /// serialization throws, neither the settings nor the listeners are touched.
        /// </summary>
        public void SaveConfiguration()
        {
            XmlSerializer serializer = new XmlSerializer( typeof( ScriptOptionsConfiguration ) );
            // The writer opens the file at Path and overwrites its earlier contents; a null
            // encoding makes XmlTextWriter write UTF-8.
            using ( System.Xml.XmlTextWriter writer =
                new System.Xml.XmlTextWriter( Path, null ) )
            {
                serializer.Serialize( writer, this );
            }


            // These three options are XmlIgnore, so user settings are their only store; after
            // Save, the next instance picks them up through the field initializers.
            Properties.ScriptOptionsConfigurationSettings.Default.PreserveTimes = PreserveTimes;
            Properties.ScriptOptionsConfigurationSettings.Default.RawMode = RawMode;
            Properties.ScriptOptionsConfigurationSettings.Default.PreventHibernation = PreventHibernation;

            Properties.ScriptOptionsConfigurationSettings.Default.Save();
            OnConfigurationChanged();
        }

        /// <summary>
        /// Replaces only the module settings with those from the shipped default. The three options
        /// and Path are left as they are, nothing is saved, and no PropertyChanged is raised for
        /// AuditConfigurations; listeners learn of the change through ResetOccured.
        /// </summary>
        public void ResetToDefaults()
        {
            AuditConfigurations = OpenDefaultScriptOptionsConfiguration().AuditConfigurations;
            OnResetOccured();
        }

        public event EventHandler ConfigurationChanged;

        protected virtual void OnConfigurationChanged()
        {
            // With no handler attached, raising the event does nothing.
            if ( ConfigurationChanged != null )
                ConfigurationChanged( this, EventArgs.Empty );
        }

        public event EventHandler ResetOccured;

        protected virtual void OnResetOccured()
        {
            if ( ResetOccured != null )
                ResetOccured( this, EventArgs.Empty );
        }



        /// <summary>
        /// Maps the raw and API registry modules to a mode: raw on with API on gives "Both", raw on
        /// alone gives "Raw", and raw off gives "API" whatever the API flag is, so both off still
        /// reads "API". Returns null if the item or either module is absent.
        /// </summary>
        public string GetRegistryMode()
        {
            if ( AuditConfigurations == null )
                return null;

            BaseAuditConfiguration bac = AuditConfigurations[ "RegistryItem" ];
            if ( bac == null )
                return null;

            BaseAuditConfigurationModule raw = bac.Modules[ "w32registryraw" ];
            BaseAuditConfigurationModule api = bac.Modules[ "w32registryapi" ];

            if ( raw == null || api == null )
                return null;

            if ( raw.Enabled )
            {
                if ( api.Enabled )
                    return "Both";
                return "Raw";
            }
            return "API";
        }

        /// <summary>
        /// The path, the two regexes and the depth are read only from the raw registry module's
        /// parameters; the API module's parameters are never consulted.
        /// </summary>
        public string GetRegistryPath()
        {
            if ( AuditConfigurations == null )
                return null;

            BaseAuditConfiguration bac = AuditConfigurations[ "RegistryItem" ];
            if ( bac == null )
                return null;

            BaseAuditConfigurationModule raw = bac.Modules[ "w32registryraw" ];
            if ( raw == null || raw.ModuleParams == null )
                return null;

            // The value is returned as text via ToString, so a numeric or other typed value comes
            // back in its string form.
            BaseModuleParam param = raw.ModuleParams[ "Path" ];
            if ( param == null || param.ParamValue == null )
                return null;
            return param.ParamValue.ToString();
        }

        public string GetRegistryPathRegex()
        {
            if ( AuditConfigurations == null )
                return null;

            BaseAuditConfiguration bac = AuditConfigurations[ "RegistryItem" ];
            if ( bac == null )
                return null;

            BaseAuditConfigurationModule raw = bac.Modules[ "w32registryraw" ];
            if ( raw == null || raw.ModuleParams == null )
                return null;

            BaseModuleParam param = raw.ModuleParams[ "Path Regex" ];
            if ( param == null || param.ParamValue == null )
                return null;
            return param.ParamValue.ToString();
        }

        public string GetRegistryValueRegex()
        {
            if ( AuditConfigurations == null )
                return null;

            BaseAuditConfiguration bac = AuditConfigurations[ "RegistryItem" ];
            if ( bac == null )
                return null;

            BaseAuditConfigurationModule raw = bac.Modules[ "w32registryraw" ];
            if ( raw == null || raw.ModuleParams == null )
                return null;

            BaseModuleParam param = raw.ModuleParams[ "Value Regex" ];
            if ( param == null || param.ParamValue == null )
                return null;
            return param.ParamValue.ToString();
        }

        public string GetRegistryDepth()
        {
            if ( AuditConfigurations == null )
                return null;

            BaseAuditConfiguration bac = AuditConfigurations[ "RegistryItem" ];
            if ( bac == null )
                return null;

            BaseAuditConfigurationModule raw = bac.Modules[ "w32registryraw" ];
            if ( raw == null || raw.ModuleParams == null )
                return null;

            BaseModuleParam param = raw.ModuleParams[ "Depth" ];
            if ( param == null || param.ParamValue == null )
                return null;
            return param.ParamValue.ToString();
        }


        /// <summary>
        /// The same mapping as GetRegistryMode, applied to the raw and API file modules of
        /// "FileItem".
        /// </summary>
        public string GetFileMode()
        {
            if ( AuditConfigurations == null )
                return null;

            BaseAuditConfiguration bac = AuditConfigurations[ "FileItem" ];
            if ( bac == null )
                return null;

            BaseAuditConfigurationModule raw = bac.Modules[ "w32rawfiles" ];
            BaseAuditConfigurationModule api = bac.Modules[ "w32apifiles" ];
            if ( raw == null || api == null )
                return null;

            if ( raw.Enabled )
            {
                if ( api.Enabled )
                    return "Both";
                return "Raw";
            }
            return "API";
        }

        /// <summary>
        /// Like the registry getters, the file path, regex and depth come only from the raw file
        /// module.
        /// </summary>
        public string GetFilePath()
        {
            if ( AuditConfigurations == null )
                return null;

            BaseAuditConfiguration bac = AuditConfigurations[ "FileItem" ];
            if ( bac == null )
                return null;

            BaseAuditConfigurationModule raw = bac.Modules[ "w32rawfiles" ];
            if ( raw == null || raw.ModuleParams == null )
                return null;

            BaseModuleParam param = raw.ModuleParams[ "Path" ];
            if ( param == null || param.ParamValue == null )
                return null;
            return param.ParamValue.ToString();
        }

        public string GetFileRegex()
        {
            if ( AuditConfigurations == null )
                return null;

            BaseAuditConfiguration bac = AuditConfigurations[ "FileItem" ];
            if ( bac == null )
                return null;

            BaseAuditConfigurationModule raw = bac.Modules[ "w32rawfiles" ];
            if ( raw == null || raw.ModuleParams == null )
                return null;

            BaseModuleParam param = raw.ModuleParams[ "Regex" ];
            if ( param == null || param.ParamValue == null )
                return null;
            return param.ParamValue.ToString();
        }

        public string GetFileDepth()
        {
            if ( AuditConfigurations == null )
                return null;

            BaseAuditConfiguration bac = AuditConfigurations[ "FileItem" ];
            if ( bac == null )
                return null;

            BaseAuditConfigurationModule raw = bac.Modules[ "w32rawfiles" ];
            if ( raw == null || raw.ModuleParams == null )
                return null;

            BaseModuleParam param = raw.ModuleParams[ "Depth" ];
            if ( param == null || param.ParamValue == null )
                return null;
            return param.ParamValue.ToString();
        }



        public string GetTargetBrowser()
        {
            if ( AuditConfigurations == null )
                return null;

            BaseAuditConfiguration bac = AuditConfigurations[ "UrlHistoryItem" ];
            if ( bac == null )
                return null;

            BaseAuditConfigurationModule api = bac.Modules[ "urlhistory" ];
            if ( api == null || api.ModuleParams == null )
                return null;

            BaseModuleParam param = api.ModuleParams[ "TargetBrowser" ];
            // "All" is reported as null, just like a missing value, so callers cannot tell the two
            // apart. The comparison is exact and case-sensitive, so "all" is returned as it is.
            if ( param == null || param.ParamValue == null || param.ParamValue.ToString().Equals( "All" ) )
                return null;
            return param.ParamValue.ToString();
        }

        /// <summary>
        /// Reads the history file location from the same "urlhistory" module; null when the module,
        /// its parameters or the value is missing.
        /// </summary>
        public string GetPathToHistoryFiles()
        {
            if ( AuditConfigurations == null )
                return null;

            BaseAuditConfiguration bac = AuditConfigurations[ "UrlHistoryItem" ];
            if ( bac == null )
                return null;

            BaseAuditConfigurationModule api = bac.Modules[ "urlhistory" ];
            if ( api == null || api.ModuleParams == null )
                return null;

            BaseModuleParam param = api.ModuleParams[ "PathToHistoryFiles" ];
            if ( param == null || param.ParamValue == null )
                return null;
            return param.ParamValue.ToString();
        }


        /// <summary>
        /// Reduces the three process modules to one mode. Handles on together with memory or API on
        /// gives "All", and handles alone gives "Handles". With handles off, memory on gives "All"
        /// if API is on and "Memory" otherwise. With both handles and memory off, the result is
        /// "API" whatever API's own flag says.
        /// </summary>
        public string GetProcessMode()
        {
            if ( AuditConfigurations == null )
                return null;

            BaseAuditConfiguration bac = AuditConfigurations[ "ProcessItem" ];
            if ( bac == null )
                return null;

            BaseAuditConfigurationModule handles = bac.Modules[ "w32processes-handle" ];
            BaseAuditConfigurationModule memory = bac.Modules[ "w32processes-memory" ];
            BaseAuditConfigurationModule api = bac.Modules[ "w32processes-API" ];
            if ( handles == null || memory == null || api == null )
                return null;

            if ( handles.Enabled )
            {
                if ( api.Enabled || memory.Enabled )
                    return "All";
                return "Handles";
            }
            else if ( memory.Enabled )
            {
                // Handles is already known to be off in this branch, so only the API flag decides
                // between "All" and "Memory".
                if ( api.Enabled || handles.Enabled )
                    return "All";
                return "Memory";
            }
            return "API";
        }



        #region INotifies

        /// <summary>
        /// The setters raise these events with property names passed as plain strings, so renaming
        /// a property also means updating its string in the setter.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanging( string property )
        {
            if ( PropertyChanging != null )
                PropertyChanging( this, new PropertyChangingEventArgs( property ) );
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged( string property )
        {
            if ( PropertyChanged != null )
                PropertyChanged( this, new PropertyChangedEventArgs( property ) );
        }

        #endregion
    }
}
