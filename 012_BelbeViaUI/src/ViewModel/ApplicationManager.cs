/*
 * Holds the shared analysis components of the UI (database factory, rating engine, tag,
 * acquisition, timeline, whitelisting and report managers) and keeps them pointed at the database
 * of whichever analysis session is open. Every property setter raises PropertyChanging and
 * PropertyChanged, and OnPropertyChanged first runs an internal reaction for a few property names:
 * setting CurrentSession sets Database, and setting Database pushes that database into each
 * component. The class also keeps a persisted list of recently opened session locations and a
 * persisted show-on-start-up flag in the application settings, guarded by a shared settings lock.
 * Its custom events use lock-free add and remove accessors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelbeVia.Data;
using BelbeVia.Data.AuditData;
using System.ComponentModel;
using BelbeVia.Core;
using ElleRia.Utils;
using System.Collections.ObjectModel;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// Listeners of PropertyChanged see the new value only after the internal reaction for that
    /// property has already run, so dependent components are updated by the time the event arrives.
    /// </summary>
    public class ApplicationManager : INotifyPropertyChanging, INotifyPropertyChanged
    {
        private IDatabaseInterfaceFactory databaseFactory;
        private IAuditDataFactory dataFactory;
        private MalwareRatingIndexRulesConfiguration mriConfiguration;
        private MalwareRatingIndexEngine mriEngine;
        private IAnalysisEngine analysisEngine;
        private TagManager tagManager;
        private AcquisitionManager acquisitionManager;
        private WhitelistingAnalysisEngine whitelistingAnalysisEngine;
        private TimelineManager timelineConfiguration;
        private ViewModelCommandManager commandManager;
        private IOCReportManager iocReportManager;
        private IDatabaseInterface database;
        private AnalysisSession currentSession;
        private NavigationViewModel navigationViewModel;
        /// <summary>
        /// Seeded once from the saved setting when the manager is created; later changes go back to
        /// the settings through OnShowOnStartUpChanged.
        /// </summary>
        private bool showOnStartUp = Properties.Settings.Default.ShowOnStartUp;
        
        /// <summary>
        /// The order matters: DataFactory must be set before AcquisitionManager is built from it,
        /// MriConfiguration before MriEngine, and AnalysisEngine before WhitelistingAnalysisEngine
        /// is read from it. Database is still null here, so none of the components is given a
        /// database until a session or database is assigned.
        /// </summary>
        public ApplicationManager(IDatabaseInterfaceFactory databaseFactory, IAuditDataFactory dataFactory)
        {
            DatabaseFactory = databaseFactory;
            DataFactory = dataFactory;
            IOCReportManager = new IOCReportManager();
            CommandManager = new ViewModelCommandManager();
            AcquisitionManager = new AcquisitionManager(DataFactory.GetDataUtility());
            TimelineConfiguration = new TimelineManager();
            MriConfiguration = MalwareRatingIndexRulesConfiguration.OpenMalwareRatingIndexConfiguration();
            MriEngine = new MalwareRatingIndexEngine(MriConfiguration);
            // Inside this class the bare name TagManager means the property, so the namespace
            // prefix is needed to reach the type's static Manager instance.
            TagManager = ViewModel.TagManager.Manager;
            AnalysisEngine = DatabaseFactory.GetAnalysisEngine();
            // The as cast leaves WhitelistingAnalysisEngine null when the engine's whitelisting
            // engine is of another type; OnDatabaseChanged checks for null before using it.
            this.WhitelistingAnalysisEngine = AnalysisEngine.WhitelistingEngine as WhitelistingAnalysisEngine;
        }

        #region Database / Analysis
        public IDatabaseInterfaceFactory DatabaseFactory
        {
            get
            {
                return databaseFactory;
            }
            set
            {
                // Setting the same reference again raises no events; otherwise PropertyChanging
                // fires with the old value still in place, then the field changes, then
                // PropertyChanged fires. The other setters below follow this pattern.
                if (value != databaseFactory)
                {
                    OnPropertyChanging("DatabaseFactory");
                    databaseFactory = value;
                    OnPropertyChanged("DatabaseFactory");
                }
            }
        }
        public IAuditDataFactory DataFactory
        {
            get
            {
                return dataFactory;
            }
            set
            {
                if (value != dataFactory)
                {
                    OnPropertyChanging("DataFactory");
                    dataFactory = value;
                    OnPropertyChanged("DataFactory");
                }
            }
        }
        #endregion

        #region Start Up Set

        public bool ShowOnStartUp
        {
            get { return showOnStartUp; }
            // A real change reaches OnShowOnStartUpChanged through OnPropertyChanged, which writes
            // the flag to the settings and saves them.
            set
            {
                if (value != showOnStartUp)
                {
                    OnPropertyChanging("ShowOnStartUp");
                    showOnStartUp = value;
                    OnPropertyChanged("ShowOnStartUp");
                }
            }
        }

        #endregion

        #region Analysis Managers

        public MalwareRatingIndexRulesConfiguration MriConfiguration
        {
            get
            {
                return mriConfiguration;
            }
            set
            {
                if(value != mriConfiguration)
                {
                    OnPropertyChanging("MriConfiguration");
                    mriConfiguration = value;
                    OnPropertyChanged("MriConfiguration");
                }
            }
        }

        public MalwareRatingIndexEngine MriEngine
        {
            get
            {
                return mriEngine;
            }
            set
            {
                if(value != mriEngine)
                {
                    OnPropertyChanging("MriEngine");
                    mriEngine = value;
                    OnPropertyChanged("MriEngine");
                }
            }
        }

        public IAnalysisEngine AnalysisEngine
        {
            get
            {
                return analysisEngine;
            }
            set
            {
                if(value != analysisEngine)
                {
                    OnPropertyChanging("AnalysisEngine");
                    analysisEngine = value;
                    OnPropertyChanged("AnalysisEngine");
                }
            }

        }

        public TagManager TagManager
        {
            get
            {
                return tagManager;
            }
            set
            {
                if(value != tagManager)
                {
                    OnPropertyChanging("TagManager");
                    tagManager = value;
                    OnPropertyChanged("TagManager");
                }
            }
        }

        public AcquisitionManager AcquisitionManager
        {
            get
            {
                return acquisitionManager;
            }
            set
            {
                if(value != acquisitionManager)
                {
                    OnPropertyChanging("AcquisitionManager");
                    acquisitionManager = value;
                    OnPropertyChanged("AcquisitionManager");
                }
            }
        }

        public WhitelistingAnalysisEngine WhitelistingAnalysisEngine
        {
            get
            {
                return whitelistingAnalysisEngine;
            }
            set
            {
                if(value != whitelistingAnalysisEngine)
                {
                    OnPropertyChanging("WhitelistingAnalysisEngine");
                    whitelistingAnalysisEngine = value;
                    OnPropertyChanged("WhitelistingAnalysisEngine");
                }
            }
        }
         
        public TimelineManager TimelineConfiguration
        {
            get
            {
                return timelineConfiguration;
            }
            set
            {
                if(value != timelineConfiguration)
                {
                    OnPropertyChanging("TimelineConfiguration");
                    timelineConfiguration = value;
                    OnPropertyChanged("TimelineConfiguration");
                }
            }
        }

        public ViewModelCommandManager CommandManager
        {
            get
            {
                return commandManager;
            }
            set
            {
                if(commandManager != value)
                {
                    OnPropertyChanging("CommandManager");
                    commandManager = value;
                    OnPropertyChanged("CommandManager");
                }
            }
        }
 
        public IOCReportManager IOCReportManager
        {
            get
            {
                return iocReportManager;
            }
            set
            {
                if(iocReportManager != value)
                {
                    OnPropertyChanging("IOCReportManager");
                    iocReportManager = value;
                    OnPropertyChanged("IOCReportManager");
                }
            }
        }

        #endregion

        #region Database / Sessions

        public IDatabaseInterface Database
        {
            get
            {
                return database;
            }
            // Assigning a different value, including null, runs OnDatabaseChanged through
            // OnPropertyChanged before PropertyChanged listeners are called.
            set
            {
                if(value != database)
                {
                    OnPropertyChanging("Database");
                    database = value;
                    OnPropertyChanged("Database");
                }
            }
        }
        /// <summary>
        /// Copies Database into seven components: acquisition, whitelisting, timeline, tag, rating
        /// engine, IOC report and analysis engine. A null database is passed on as well, which
        /// detaches all of them. MriConfiguration and CommandManager are not touched. Any component
        /// whose property is null at that moment is skipped and does not catch up later unless
        /// Database changes again.
        /// </summary>
        protected virtual void OnDatabaseChanged()
        {
            if(AcquisitionManager != null)
            {
                AcquisitionManager.Database = Database;
            }
            if(WhitelistingAnalysisEngine != null)
            {
                WhitelistingAnalysisEngine.Database = Database;
            }
            if(TimelineConfiguration != null)
            {
                TimelineConfiguration.Database = Database;
            }
            if(TagManager != null)
            {
                TagManager.Database = Database;
            }
            if(MriEngine != null)
            {
                MriEngine.Database = Database;
            }
            if(IOCReportManager != null)
            {
                IOCReportManager.Database = Database;
            }
            if(AnalysisEngine != null)
            {
                // The analysis engine exposes its database under the name DatabaseInterface rather
                // than Database.
                AnalysisEngine.DatabaseInterface = Database;
            }
        }

        public AnalysisSession CurrentSession
        {
            get
            {
                return currentSession;
            }
            // A change runs OnCurrentSessionChanged, which may change Database, so
            // PropertyChanging and PropertyChanged for Database are raised inside the notification
            // for CurrentSession.
            set
            {
                if (value != currentSession)
                {
                    OnPropertyChanging("CurrentSession");
                    currentSession = value;
                    OnPropertyChanged("CurrentSession");
                }
            }
        }
        
        /// <summary>
        /// Called from OnPropertyChanged after currentSession has been assigned. It moves Database
        /// to the new session's database, sets the file locations on the acquisition and report
        /// managers, and then raises CurrentSessionChanged with the new session.
        /// </summary>
        protected virtual void OnCurrentSessionChanged()
        {
            if (CurrentSession == null)
            {
                // Closing the session clears Database, which detaches every component. The
                // acquisition and report locations are not reset in this branch and keep their
                // previous values.
                Database = null;
            }
            else
            {
                // This assignment runs the whole OnDatabaseChanged step at once, so the components
                // already hold the new database when the location properties below are set.
                Database = CurrentSession.Database;
                if (AcquisitionManager != null)
                {
                    // Each location is resolved to a full path through the session. When the
                    // session has no AuditInformation the location becomes null rather than
                    // keeping the value from the previous session.
                    AcquisitionManager.ImageLocation = CurrentSession.AuditInformation != null ? CurrentSession.GetLocationFullPath(CurrentSession.AuditInformation.MemoryImageLocation) : null;
                    AcquisitionManager.DownloadLocation = CurrentSession.AuditInformation != null ? CurrentSession.GetLocationFullPath(CurrentSession.AuditInformation.AcquisitionsLocation) : null;
                }
                if (IOCReportManager != null)
                {
                    IOCReportManager.AuditLocation = CurrentSession.AuditInformation != null ? CurrentSession.GetLocationFullPath(CurrentSession.AuditInformation.AuditLocation) : null;
                }
            }
            // Raised after Database and the locations are updated, so subscribers see a consistent
            // state; the event value is the session, or null when it was closed.
            OnCurrentSessionChanged(CurrentSession);
        }
        
        /// <summary>
        /// Backing delegate for CurrentSessionChanged; it is null while nothing is subscribed.
        /// </summary>
        event EventHandler<ValueEventArgs> currentSessionChanged;
        public event EventHandler<ValueEventArgs> CurrentSessionChanged
        {
            // Lock-free subscribe: read the current delegate, combine it with the new handler, and
            // publish the result only if the field still holds what was read. The same loop is
            // used by every event in this class.
            add
            {
                EventHandler<ValueEventArgs> handler = currentSessionChanged;
                EventHandler<ValueEventArgs> previous;
                do
                {
                    previous = handler;
                    EventHandler<ValueEventArgs> newHandler = (EventHandler<ValueEventArgs>)Delegate.Combine(previous, value);
                    // CompareExchange returns the field's value as it was before the call. If
                    // another thread changed the field in the meantime, that value differs from
                    // previous, nothing is written, and the loop retries with the newer delegate.
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler<ValueEventArgs>>(ref currentSessionChanged, newHandler, previous);
                }
                while (handler != previous);
            }
            remove
            {
                EventHandler<ValueEventArgs> handler = currentSessionChanged;
                EventHandler<ValueEventArgs> previous;
                do
                {
                    previous = handler;
                    // Delegate.Remove returns the list unchanged when the handler is not
                    // subscribed, and returns null when the last handler is removed.
                    EventHandler<ValueEventArgs> newHandler = (EventHandler<ValueEventArgs>)Delegate.Remove(previous, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler<ValueEventArgs>>(ref currentSessionChanged, newHandler, previous);
                }
                while (handler != previous);
            }
        }
        
        protected virtual void OnCurrentSessionChanged(AnalysisSession session)
        {
            // Reading the field into a local first means a handler removed on another thread after
            // the null check cannot turn the call into a null invocation.
            EventHandler<ValueEventArgs> handler = currentSessionChanged;
            if (handler != null)
            {
                handler(this, new ValueEventArgs()
                {
                    Value = session
                });
            }
        }
        #endregion

        #region Start Up: Navigation 

        public NavigationViewModel NavigationViewModel
        {
            get
            {
                return navigationViewModel;
            }
            set
            {
                if(value != navigationViewModel)
                {
                    OnPropertyChanging("NavigationViewModel");
                    navigationViewModel = value;
                    OnPropertyChanged("NavigationViewModel");
                }
            }
        }

        event EventHandler<ValueEventArgs> navigationViewModelLoaded;
        public event EventHandler<ValueEventArgs> NavigationViewModelLoaded
        {
            add
            {
                EventHandler<ValueEventArgs> handler = navigationViewModelLoaded;
                EventHandler<ValueEventArgs> previous;
                do
                {
                    previous = handler;
                    EventHandler<ValueEventArgs> newHandler = (EventHandler<ValueEventArgs>)Delegate.Combine(previous, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler<ValueEventArgs>>(ref navigationViewModelLoaded, newHandler, previous);
                }
                while (handler != previous);
            }
            remove
            {
                EventHandler<ValueEventArgs> handler = navigationViewModelLoaded;
                EventHandler<ValueEventArgs> previous;
                do
                {
                    previous = handler;
                    EventHandler<ValueEventArgs> newHandler = (EventHandler<ValueEventArgs>)Delegate.Remove(previous, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler<ValueEventArgs>>(ref navigationViewModelLoaded, newHandler, previous);
                }
                while (handler != previous);
            }
        }
        /// <summary>
        /// Public so the code that loads the navigation model can report it. The property is stored
        /// first, raising its own PropertyChanged, and NavigationViewModelLoaded follows with the
        /// same model as its value.
        /// </summary>
        public virtual void OnNavigationViewModelLoaded(NavigationViewModel model)
        {
            this.NavigationViewModel = model;
            EventHandler<ValueEventArgs> handler = navigationViewModelLoaded;
            if (handler != null)
            {
                handler(this, new ValueEventArgs() { Value = model });
            }
        }
        #endregion

        #region Sessions
        event EventHandler recentSessionChanged;
        public event EventHandler RecentSessionChanged
        {
            add
            {
                EventHandler handler = recentSessionChanged;
                EventHandler previous;
                do
                {
                    previous = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(previous, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref recentSessionChanged, newHandler, previous);
                }
                while (handler != previous);
            }
            remove
            {
                EventHandler handler = recentSessionChanged;
                EventHandler previous;
                do
                {
                    previous = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(previous, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref recentSessionChanged, newHandler, previous);
                }
                while (handler != previous);
            }
        }

        /// <summary>
        /// Tells listeners that the recent-sessions list in the settings was modified; it carries
        /// no data, so listeners call GetRecentSessions again to read the new list.
        /// </summary>
        protected virtual void OnRecentSessionChanged()
        {
            EventHandler handler = recentSessionChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns a new collection copied from the settings in stored order, oldest first and most
        /// recent last, so changing it does not change the saved list. A missing list is created
        /// empty and saved, and an empty collection is returned.
        /// </summary>
        public virtual ObservableCollection<string> GetRecentSessions()
        {
            ObservableCollection<string> sessions = new ObservableCollection<string>();
            if (Properties.Settings.Default.RecentlyOpenedSessions == null)
            {
                lock (SettingsUpgradeUtil.SettingsMutex)
                {
                    Properties.Settings.Default.RecentlyOpenedSessions = new System.Collections.Specialized.StringCollection();
                    Properties.Settings.Default.Save();
                }
            }
            // The copy is read outside the settings lock; only the creation of the missing list
            // above is guarded.
            foreach (string location in Properties.Settings.Default.RecentlyOpenedSessions)
            {
                sessions.Add(location);
            }
            return sessions;

        }
        
        /// <summary>
        /// Records a location as the most recently used by keeping it at the end of the list, saves
        /// the settings, and then raises RecentSessionChanged. A missing list is created on demand
        /// inside the lock.
        /// </summary>
        public virtual void AddRecentSession(string location)
        {
            lock (SettingsUpgradeUtil.SettingsMutex)
            {
                if (Properties.Settings.Default.RecentlyOpenedSessions == null)
                {
                    Properties.Settings.Default.RecentlyOpenedSessions = new System.Collections.Specialized.StringCollection();
                }

                if (!Properties.Settings.Default.RecentlyOpenedSessions.Contains(location))
                {
                    // The oldest entry sits at index 0. With NumberOfRecentlyOpenedSessions set to
                    // 5 and the list holding A, B, C, D, E, adding F removes A and leaves B, C, D,
                    // E, F.
                    if (Properties.Settings.Default.RecentlyOpenedSessions.Count >= Properties.Settings.Default.NumberOfRecentlyOpenedSessions)
                    {
                        Properties.Settings.Default.RecentlyOpenedSessions.RemoveAt(0);
                    }

                    Properties.Settings.Default.RecentlyOpenedSessions.Add(location);
                    Properties.Settings.Default.Save();
                }
                else
                {
                    // A location already in the list is removed and added again, so it moves to
                    // the end. The count stays the same and nothing is evicted; for example,
                    // adding B to A, B, C gives A, C, B.
                    Properties.Settings.Default.RecentlyOpenedSessions.Remove(location);
                    Properties.Settings.Default.RecentlyOpenedSessions.Add(location);
                    Properties.Settings.Default.Save();
                }
            }

            // Raised after the lock is released, so handlers can call GetRecentSessions or other
            // settings code without running inside this lock.
            OnRecentSessionChanged();
        }
       
        /// <summary>
        /// Removes the given location from the saved list and saves the settings. Nothing happens
        /// when the location is not in the list.
        /// </summary>
        public virtual void RemoveRecentAnalysisSession(string location)
        {
            if (Properties.Settings.Default.RecentlyOpenedSessions != null)
            {
                lock (SettingsUpgradeUtil.SettingsMutex)
                {
                    Properties.Settings.Default.RecentlyOpenedSessions.Remove(location);
                    Properties.Settings.Default.Save();
                }
            }

            // Raised in every case, even when the list is missing or did not contain the location.
            OnRecentSessionChanged();
        }
        #endregion

        #region Start Up: Show On Start Up 

        /// <summary>
        /// Saves the new ShowOnStartUp value to the settings right away, so it holds on the next
        /// launch.
        /// </summary>
        void OnShowOnStartUpChanged()
        {
            Properties.Settings.Default.ShowOnStartUp = ShowOnStartUp;
            Properties.Settings.Default.Save();
        }
         
        #endregion

        #region INotifyPropertyChanging / INotifyPropertyChanged
        PropertyChangingEventHandler propertyChanging;
        public event PropertyChangingEventHandler PropertyChanging
        {
            add
            {
                PropertyChangingEventHandler handler = propertyChanging;
                PropertyChangingEventHandler previous;
                do
                {
                    previous = handler;
                    PropertyChangingEventHandler newHandler = (PropertyChangingEventHandler)Delegate.Combine(previous, value);
                    handler = System.Threading.Interlocked.CompareExchange<PropertyChangingEventHandler>(ref propertyChanging, newHandler, previous);
                }
                while (handler != previous);
            }
            remove
            {
                PropertyChangingEventHandler handler = propertyChanging;
                PropertyChangingEventHandler previous;
                do
                {
                    previous = handler;
                    PropertyChangingEventHandler newHandler = (PropertyChangingEventHandler)Delegate.Remove(previous, value);
                    handler = System.Threading.Interlocked.CompareExchange<PropertyChangingEventHandler>(ref propertyChanging, newHandler, previous);
                }
                while (handler != previous);
            }
        }
        /// <summary>
        /// Invoked by every setter before the field changes, so listeners can still read the old
        /// value.
        /// </summary>
        protected virtual void OnPropertyChanging(string property)
        {
            PropertyChangingEventHandler handler = propertyChanging;
            if (handler != null)
            {
                handler(this, new PropertyChangingEventArgs(property));
            }
        }

        PropertyChangedEventHandler propertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler handler = propertyChanged;
                PropertyChangedEventHandler previous;
                do
                {
                    previous = handler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Combine(previous, value);
                    handler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref propertyChanged, newHandler, previous);
                }
                while (handler != previous);
            }
            remove
            {
                PropertyChangedEventHandler handler = propertyChanged;
                PropertyChangedEventHandler previous;
                do
                {
                    previous = handler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Remove(previous, value);
                    handler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref propertyChanged, newHandler, previous);
                }
                while (handler != previous);
            }
        }
        /// <summary>
        /// The switch runs the internal reaction for a property before outside listeners are
        /// notified. Names not in the list, such as the component properties, go straight to the
        /// event.
        /// </summary>
        protected virtual void OnPropertyChanged(string property)
        {
            switch (property)
            {
                case "Database":
                    OnDatabaseChanged();
                    break;
                case "CurrentSession":
                    OnCurrentSessionChanged();
                    break;
                case "MenuOpen":
                    OnMenuOpenChanged();
                    break;
                case "ShowOnStartUp":
                    OnShowOnStartUpChanged();
                    break;
            }

            // Reached for every property name, including Database when it is changed by the
            // CurrentSession reaction, so listeners get both notifications.
            PropertyChangedEventHandler handler = propertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        /// <summary>
        /// Has no link to the settings or to the components; its only effect is the MenuOpenChanged
        /// event.
        /// </summary>
        bool menuOpen;
        public bool MenuOpen
        {
            get
            {
                return menuOpen;
            }
            set
            {
                // Only a real change raises PropertyChanging and PropertyChanged and, through
                // OnPropertyChanged, MenuOpenChanged.
                if (value != menuOpen)
                {
                    OnPropertyChanging("MenuOpen");
                    menuOpen = value;
                    OnPropertyChanged("MenuOpen"); 
                }
            }
        }
        EventHandler menuOpenChanged;
        public event EventHandler MenuOpenChanged
        {
            add
            {
                EventHandler handler = menuOpenChanged;
                EventHandler previous;
                do
                {
                    previous = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(previous, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref menuOpenChanged, newHandler, previous);
                }
                while (handler != previous);
            }
            remove
            {
                EventHandler handler = menuOpenChanged;
                EventHandler previous;
                do
                {
                    previous = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(previous, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref menuOpenChanged, newHandler, previous);
                }
                while (handler != previous);
            }
        }
        /// <summary>
        /// Runs through OnPropertyChanged, so MenuOpenChanged fires before PropertyChanged for
        /// MenuOpen. It carries no value, so listeners read MenuOpen to get the new state.
        /// </summary>
        protected virtual void OnMenuOpenChanged()
        {
            EventHandler handler = menuOpenChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
