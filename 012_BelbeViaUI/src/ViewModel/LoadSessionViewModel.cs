/*
 * Creates and opens analysis sessions and builds portable collector packages for a view model.
 * Each task is split into two commands. A front command gathers any missing input by raising a
 * configuration or file-location request, then queues a processing command. The processing command
 * does the file and session work while reporting progress, and queues follow-up commands for the
 * analysis engine and navigation. Opening a .mans file dispatches on its content: a database, an
 * XML descriptor or a zip package. The view model caches one instance of each command and keeps a
 * most-recent-first list of sessions that it refreshes from the manager's change event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using System.Data;
using ElleRia.Utils;
using System.Diagnostics;

using log4net;

using BelbeVia.Core;
using BelbeVia.Data;
using BelbeVia.Data.AuditData;
using BelbeVia.UI.ViewModel.Commands;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// Hosts the session and collector commands as nested types. Each nested command reaches its
    /// owner by casting ViewModel to LoadSessionViewModel, and returns without doing anything when
    /// that cast fails.
    /// </summary>
    public class LoadSessionViewModel : UserViewModel
    {
        #region Logger
        /// <summary>
        /// Shared logger; in this class it records only the exceptions swallowed while cleaning up
        /// after a failed or cancelled package load.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion Logger

        #region Public Types
        /// <summary>
        /// First half of creating a new session: collects the script, audit path, IOC list and
        /// session location, asks the view for whatever is missing, and hands everything to a
        /// ProcessLoadSessionViewModelCommand.
        /// </summary>
        public class LoadSessionViewModelCommand : UserViewModelCommand
        {
            #region Public Properties
            /// <summary>
            /// Decides which inputs are required here and which loading routine the processing
            /// command runs; the owning view model's cached command properties set it per instance.
            /// </summary>
            public LoadConfigurationMode Mode { get; set; }
            /// <summary>
            /// Passed on to the session loader; starts as Move and is replaced by the dialog's
            /// choice whenever the configuration request is raised.
            /// </summary>
            public SourceAuditHandlingMethod AuditHandling { get; set; }
            #endregion Public Properties

            #region Constructor
            public LoadSessionViewModelCommand(UserViewModel viewModel)
                : base(viewModel)
            {
                IsManaged = true;
                IsSilent = true;
                RunAsynchronously = false;
                // Defaults that hold until a creator overrides them; each cached command property
                // assigns its own Mode.
                Mode = LoadConfigurationMode.AnalyzeLocalAudit;
                AuditHandling = SourceAuditHandlingMethod.Move;
            }
            #endregion Constructor

            #region Command Methods
            public override bool CanExecute(object parameter)
            {
                bool canExecute = base.CanExecute(parameter);
                return (canExecute);
            }
            #endregion Command Methods

            /// <summary>
            /// The parameter may carry either a ready script or an audit directory path; the
            /// as-casts leave whichever does not match as null.
            /// </summary>
            protected override void ExecuteCommand(object parameter)
            {
                LoadSessionViewModel model = this.ViewModel as LoadSessionViewModel;
                if (model == null) return;

                IScriptAdapter script = parameter as IScriptAdapter;
                string auditLocation = parameter as string;

                bool useIocs = false;
                List<string> iocs = null;
                string sessionLocation = null;
                // The request is raised when the mode's required input is absent: a script for
                // local or image analysis, a path for directory analysis, and always for the
                // command-line mode. For example, AnalyzeAuditDirectory with parameter C:\audits
                // skips the dialog and loads that folder directly, while AnalyzeLocalAudit with
                // the same string still prompts because no script came in.
                if (((Mode == LoadConfigurationMode.AnalyzeLocalAudit || Mode == LoadConfigurationMode.AnalyzeImage) && script == null) ||
                    ((Mode == LoadConfigurationMode.AnalyzeAuditDirectory && string.IsNullOrEmpty(auditLocation))) ||
                    (Mode == LoadConfigurationMode.AnalyzeAuditDirectoryFromCmdLine))
                {
                    LoadConfigurationRequestEventArgs e = new LoadConfigurationRequestEventArgs(Mode, this.ViewModel.Manager.DataFactory.GetDataUtility());
                    model.OnLoadConfigurationRequest(e);
                    // A cancelled request abandons the whole load: nothing is queued and the
                    // current session stays open.
                    if (e.Cancel)
                    {
                        return;
                    }
                    script = e.Script;
                    // In command-line mode the audit path comes from the parameter, so the
                    // dialog's path is ignored and only its other settings are used.
                    if (Mode != LoadConfigurationMode.AnalyzeAuditDirectoryFromCmdLine)
                    {
                        auditLocation = e.AuditLocation;
                    }
                    useIocs = e.UseIocs;
                    iocs = e.IOCLocations;
                    sessionLocation = e.SessionLocation;
                    // Stored on the command itself, so the chosen handling carries over into later
                    // runs of this same cached command instance.
                    this.AuditHandling = e.AuditHandling;
                }

                // All gathered values are copied into a fresh processing command on every run;
                // session creation, loading and queuing of follow-ups happen there, not here.
                this.EnqueueCommand(
                    new ProcessLoadSessionViewModelCommand(this.ViewModel)
                    {
                        Mode = this.Mode,
                        AuditHandling = this.AuditHandling,
                        UseIocs = useIocs,
                        Path = auditLocation,
                        Iocs = iocs,
                        Script = script,
                        SessionLocation = sessionLocation
                    }
                );
            }

            protected override void ExecuteCommandCompleted() { }
        }

        /// <summary>
        /// Second half of creating a session: replaces the current session with a new one at
        /// SessionLocation, loads it according to Mode, attaches it to the analysis engine and
        /// queues the follow-up commands. The open command also queues it to convert XML
        /// descriptors and zip packages.
        /// </summary>
        public class ProcessLoadSessionViewModelCommand : UserViewModelCommand
        {
            /// <summary>
            /// A public field so that Cancel can reach the session being loaded, and so the open
            /// command's completion handler can close it after a failed or cancelled load.
            /// </summary>
            public AnalysisSession Session;
            #region Public Properties
            public LoadConfigurationMode Mode { get; set; }
            public bool UseIocs { get; set; }
            public IScriptAdapter Script { get; set; }
            public string Path { get; set; }
            public List<string> Iocs { get; set; }
            public string SessionLocation { get; set; }
            /// <summary>
            /// Nothing in this command's constructor sets this property, so a run created without
            /// assigning it carries the enum's default value.
            /// </summary>
            public SourceAuditHandlingMethod AuditHandling { get; set; }
            #endregion Public Properties

            #region Constructor
            public ProcessLoadSessionViewModelCommand(UserViewModel viewModel)
                : base(viewModel)
            {
                IsManaged = true;
                AllowsCancel = true;
                RunAsynchronously = false;
            }
            protected override void InitializeProgressData()
            {
                base.InitializeProgressData();
                ProgressData.Title = "Create New Analysis Session";
                ProgressData.Description = "Creating a new Analysis Session and Loading it from the specified audit";
            }
            #endregion Constructor

            #region Command Methods
            public override bool CanExecute(object parameter)
            {
                bool canExecute = base.CanExecute(parameter);
                return (canExecute);
            }
            /// <summary>
            /// Besides flagging the command, passes cancellation on to the session so that a load
            /// already under way can stop.
            /// </summary>
            public override void Cancel()
            {
                base.Cancel();
                if (Session != null)
                {
                    Session.Cancel();
                }
            }
            protected override void ExecuteCommand(object parameter)
            {
                LoadSessionViewModel model = this.ViewModel as LoadSessionViewModel;
                if (model == null) return;
                // The IOC report is queued before the session is even created, so it sits ahead of
                // the pre-analysis and navigation commands queued below.
                if (UseIocs)
                {
                    this.EnqueueCommand(
                        model.RunIOCReport,
                        Iocs
                    );
                }

                // The previous session is closed before any file at the new location is touched,
                // so only one session is current at a time.
                if (model.Manager.CurrentSession != null)
                {
                    model.Manager.CurrentSession.Close();
                }

                // An existing file at the target path is deleted rather than reused. The
                // XML-descriptor path depends on this after taking its backup copy. For a zip
                // package the session path is the package's own path, so any file still there is
                // removed here.
                if (File.Exists(SessionLocation))
                {
                    File.Delete(SessionLocation);
                }
                // The wizard proposes a new folder for the session (Location\AnalysisSessionN\),
                // which the session's script, audits and database are written into.
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(SessionLocation)));
                // Progress is subscribed only for the duration of the load, so the session's
                // reports are routed to this command's OnProgress handler.
                Session = AnalysisSession.Create(SessionLocation);
                Session.Progress += OnProgress;
                // Both directory modes load existing audit files from Path, while the local and
                // image modes run Script to produce the audit. Any other mode, such as
                // Unitialized, throws before the session is attached anywhere.
                if (this.Mode == LoadConfigurationMode.AnalyzeAuditDirectory || this.Mode == LoadConfigurationMode.AnalyzeAuditDirectoryFromCmdLine)
                {
                    Session.LoadFromAuditLocation(
                        Path,
                        this.ViewModel.Manager.DatabaseFactory,
                        this.ViewModel.Manager.DataFactory,
                        AuditHandling);
                }
                else if ((this.Mode == LoadConfigurationMode.AnalyzeLocalAudit) || (this.Mode == LoadConfigurationMode.AnalyzeImage))
                {
                    Session.RunScriptAndLoadAudit(
                        Script,
                        this.ViewModel.Manager.DatabaseFactory,
                        this.ViewModel.Manager.DataFactory,
                        AuditHandling);
                }
                else
                {
                    throw new ApplicationException(string.Format("{0} Load Configuration Mode not supported", this.Mode.ToString()));
                }

                // Loading reports failure through ProgressData instead of throwing. A stored
                // exception is rethrown so that this command fails; a Failed state without an
                // exception carries on.
                if ((Session.ProgressData != null) && (Session.ProgressData.State == ProgressState.Failed))
                {
                    if (Session.ProgressData.Exception != null)
                    {
                        throw Session.ProgressData.Exception;
                    }
                }
                Session.Progress -= OnProgress;
                // Cancellation is checked only after the load returns; a cancelled session is
                // neither attached to the engine nor made current.
                if (Cancelled) return;

                // From here on the engine works against the new session's database; this must be
                // set before PreAnalysisCommand, which receives the same engine.
                IAnalysisEngine engine = this.ViewModel.Manager.AnalysisEngine;
                engine.DatabaseInterface = Session.Database;

                this.EnqueueCommand(
                    new PreAnalysisCommand(model)
                    {
                        AnalysisEngine = engine
                    }
                );

                // Queued after the pre-analysis command so that it sits behind it; the view
                // model's cached navigation command instance is reused.
                this.EnqueueCommand(
                    model.BuildNavigationViewModel
                );

                // The session is recorded as recent and made current last, after its follow-up
                // commands are queued.
                if (model.Manager != null)
                {
                    model.Manager.AddRecentSession(Session.SessionLocation);
                    model.Manager.CurrentSession = Session;
                }
            }
            protected override void ExecuteCommandCompleted() { }
            #endregion Command Methods
        }

        /// <summary>
        /// First half of opening a saved session: takes a path from the parameter, or asks the view
        /// for one through a file-open request filtered to .mans files, then queues the processing
        /// command with that path.
        /// </summary>
        public class OpenSessionViewModelCommand : UserViewModelCommand
        {
            #region Constructor
            public OpenSessionViewModelCommand(UserViewModel viewModel)
                : base(viewModel)
            {
                AllowsCancel = false;
                IsManaged = true;
                IsSilent = true;
                RunAsynchronously = false;
            }
            protected override void InitializeProgressData()
            {
                base.InitializeProgressData();
                ProgressData.Title = "Open an Analysis Session";
                ProgressData.Description = "Opening a previously saved Analysis Session and Loading it";
            }
            #endregion Constructor

            #region Command Methods
            public override bool CanExecute(object parameter)
            {
                bool canExecute = base.CanExecute(parameter);
                return (canExecute);
            }
            protected override void ExecuteCommand(object parameter)
            {
                LoadSessionViewModel model = this.ViewModel as LoadSessionViewModel;
                if (model == null) return;

                string location = parameter as string;
                // An empty or non-string parameter triggers the file dialog; a caller that passes
                // a path skips it.
                if (string.IsNullOrEmpty(location))
                {
                    FileLocationRequestEventArgs e = new FileLocationRequestEventArgs()
                    {
                        RequestType = FileLocationRequestType.OpenFile,
                        DefaultExt = ".mans",
                        Filter = "Malware Analysis Sessions|*.mans|All Files (*.*)|*.*"
                    };
                    model.OnFileLocationRequest(e);
                    // Cancelling the dialog ends the command without queuing anything.
                    if (e.Cancel)
                    {
                        return;
                    }
                    location = e.FileLocation;
                }

                this.EnqueueCommand(
                    new ProcessOpenSessionViewModelCommand(this.ViewModel),
                    location
                );
            }
            protected override void ExecuteCommandCompleted() { }
            #endregion Command Methods
        }

        /// <summary>
        /// Opens whatever the chosen .mans path holds. A session database is opened in place. An
        /// XML descriptor or a zip package is converted into a new session by queuing a
        /// ProcessLoadSessionViewModelCommand.
        /// </summary>
        public class ProcessOpenSessionViewModelCommand : UserViewModelCommand
        {
            /// <summary>
            /// Names of the children of the XML descriptor's root element that hold the audit
            /// folder and the IOC folder.
            /// </summary>
            private const string AuditPathTag = "AuditPath";
            private const string IocPathTag = "IocPath";

            /// <summary>
            /// Set only by LoadTriageCollection; the completion handler uses it to know which files
            /// to remove, and does nothing for loads started without it.
            /// </summary>
            private TriageCollectionInfo triageInfo = null;

            #region Public Properties
            /// <summary>
            /// Set only when a database session is opened directly; conversions load their session
            /// inside the queued command instead.
            /// </summary>
            public AnalysisSession Session { get; set; }
            #endregion Public Properties

            #region Constructor
            public ProcessOpenSessionViewModelCommand(UserViewModel viewModel)
                : base(viewModel)
            {
                AllowsCancel = true;
                IsManaged = true;
                RunAsynchronously = false;
            }
            protected override void InitializeProgressData()
            {
                base.InitializeProgressData();
                ProgressData.Title = "Open an Analysis Session";
                ProgressData.Description = "Opening a previously saved Analysis Session and Loading it";
            }
            #endregion Constructor

            #region Command Methods
            /// <summary>
            /// Cancels the open and any session load in progress. The command also calls it itself
            /// when the user declines to remove a missing file or declines an upgrade.
            /// </summary>
            public override void Cancel()
            {
                base.Cancel();
                if (Session != null)
                {
                    Session.Cancel();
                }
            }
            public override bool CanExecute(object parameter)
            {
                bool canExecute = base.CanExecute(parameter);
                return (canExecute);
            }
            /// <summary>
            /// DebuggerStepThrough makes the debugger step over this method instead of into it.
            /// </summary>
            [DebuggerStepThrough]
            protected override void ExecuteCommand(object parameter)
            {
                LoadSessionViewModel model = this.ViewModel as LoadSessionViewModel;
                if (model == null) return;

                string location = parameter as string;
                // Repeats the front command's prompt, so this command also works when queued
                // without a path.
                if (string.IsNullOrEmpty(location))
                {
                    FileLocationRequestEventArgs e = new FileLocationRequestEventArgs()
                    {
                        RequestType = FileLocationRequestType.OpenFile,
                        DefaultExt = ".mans",
                        Filter = "Malware Analysis Sessions|*.mans|All Files (*.*)|*.*"
                    };
                    model.OnFileLocationRequest(e);
                    if (e.Cancel)
                    {
                        return;
                    }
                    location = e.FileLocation;
                }

                // A missing file leads to an offer to drop it from the recent list, after which
                // the command cancels instead of failing.
                if (!string.IsNullOrEmpty(location) && !File.Exists(location))
                {
                    MessageBoxResult answer = model.RequestMessageDialog(
                        string.Format("\"{0}\" does not exist.\r\nWould you like to remove the reference to it from Recent Analysis Sessions?", location),
                        "Recent Session not Found",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question,
                        MessageBoxResult.No,
                        MessageBoxOptions.None);

                    if (answer == MessageBoxResult.Yes)
                    {
                        model.Manager.RemoveRecentAnalysisSession(location);
                    }

                    this.Cancel();
                    return;
                }

                // The extension test is case-insensitive through ToUpper, so pkg.MANS and pkg.mans
                // both pass; any other extension, or none at all, ends in an exception.
                string extension = Path.GetExtension(location);

                if (string.IsNullOrEmpty(extension) == false && extension.ToUpper().Equals(".MANS"))
                {
                    // The content decides the format, tested in this order: a database file, then
                    // a file whose first bytes read as an XML declaration, and finally a zip
                    // package. Only the last two are converted into a new session.
                    if (DatabaseUtil.IsDatabaseFile(location, this.ViewModel.Manager.DatabaseFactory))
                    {
                        this.OpenSession(model, location);
                    }
                    else if (IsXmlFile(location))
                    {
                        if (!OpenXml(model, location))
                        {
                            throw new ApplicationException(string.Format("Redline does not recognize format for file:  {0}", location));
                        }
                    }
                    else
                    {
                        if (!LoadTriageCollection(model, location))
                        {
                            throw new ApplicationException(string.Format("Redline does not recognize format for file:  {0}", location));
                        }
                    }
                }
                else
                {
                    throw new ApplicationException(string.Format("Redline does not recognize file:  {0}", location));
                }


            }

            /// <summary>
            /// Detects an XML declaration by decoding up to the first ten bytes as UTF-8 and
            /// comparing the first five characters with &lt;?xml. Any error while opening or
            /// reading yields false, which sends the caller on to the zip check.
            /// </summary>
            private bool IsXmlFile(string filePath)
            {
                bool retValue = false;

                try
                {
                    using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read))
                    {
                        byte[] sample = new byte[10];
                        UTF8Encoding encode = new UTF8Encoding(true);

                        // An empty file reads zero bytes, so the result stays false.
                        if (fs.Read(sample, 0, 10) > 0)
                        {
                            if (encode.GetString(sample).Substring(0, 5) == "<?xml")
                            {
                                retValue = true;
                            }
                        }
                    }
                }
                catch (Exception)
                { }

                return retValue;
            }
            /// <summary>
            /// Turns an XML descriptor into a new session stored at the descriptor's own path. It
            /// reads the audit and IOC folders from the descriptor, backs the file up beside
            /// itself, and queues a directory load that overwrites it. Returns true whenever the
            /// load is queued; malformed XML or I/O errors propagate as exceptions instead.
            /// </summary>
            private bool OpenXml(LoadSessionViewModel model, string filePath)
            {
                bool retValue = false;

                ProcessLoadSessionViewModelCommand loadCmd = null;

                string auditPath = string.Empty;
                string iocPath = string.Empty;
                List<string> iocs = null;
                XElement root;
                // DTD processing is prohibited and no resolver is set, so parsing the descriptor
                // cannot pull in external entities or documents.
                XmlReaderSettings readerSettings = new XmlReaderSettings()
                {
                    DtdProcessing = DtdProcessing.Prohibit,
                    XmlResolver = null
                };
                using (XmlReader reader = XmlReader.Create(filePath, readerSettings))
                {
                    root = XElement.Load(reader);
                }

                if (root != null)
                {

                    // The lookup takes the first child with this name directly under the root; if
                    // no AuditPath element exists, the audit path stays empty.
                    XElement pathElement = root.Element(AuditPathTag);
                    if (pathElement != null)
                    {
                        auditPath = pathElement.Value;
                        // A relative path is taken from the descriptor's folder, so
                        // C:\cases\s.mans with AuditPath audits resolves to C:\cases\audits; a
                        // rooted path is used unchanged.
                        if (!Path.IsPathRooted(auditPath))
                        {
                            auditPath = Path.Combine(Path.GetDirectoryName(filePath), auditPath);
                        }
                    }

                    pathElement = root.Element(IocPathTag);
                    if (pathElement != null)
                    {
                        iocPath = pathElement.Value;
                        if (!Path.IsPathRooted(iocPath))
                        {
                            iocPath = Path.Combine(Path.GetDirectoryName(filePath), iocPath);
                        }
                        // Every file directly inside the IOC folder becomes an IOC, without
                        // descending into subfolders; a folder that does not exist throws here.
                        iocs = new List<string>(Directory.EnumerateFiles(iocPath));
                    }
                }

                // The copy is needed because the queued load deletes the file at SessionLocation,
                // which here is the descriptor itself. Its name is the file name plus .backup, for
                // example s.mans.backup, passed with the folder through
                // PathUtils.MakeDistinguishedPath.
                string oldFilename = PathUtils.MakeDistinguishedPath(Path.GetDirectoryName(filePath), string.Format("{0}.backup", Path.GetFileName(filePath)));
                File.Copy(filePath, oldFilename);

                // If Readonly, let's try to toggle it (Hopefully we have permissions to do that)
                FileAttributes fileAttributes = File.GetAttributes(filePath);
                // Clearing the flag lets the load command's File.Delete succeed; setting Normal
                // also replaces every other attribute of the file.
                if ((fileAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    File.SetAttributes(filePath, FileAttributes.Normal);
                }

                // UseIocs is true exactly when an IocPath element was present. AuditHandling is
                // not assigned, so this load uses the enum's default handling.
                loadCmd = new ProcessLoadSessionViewModelCommand(this.ViewModel)
                {
                    Mode = BelbeVia.Data.LoadConfigurationMode.AnalyzeAuditDirectory,
                    UseIocs = iocs != null ? true : false,
                    Iocs = iocs,
                    Path = auditPath,
                    SessionLocation = filePath
                };

                // The handler is attached here too, but triageInfo is not set on this path, so the
                // handler returns at once and no cleanup follows a failed conversion.
                loadCmd.ExecuteCompleted += loadSessionViewModelCommand_ExecuteCompleted;

                // A null parameter is enough because the processing command reads everything from
                // its properties.
                this.EnqueueCommand(
                    loadCmd,
                    null
                );
                retValue = true;
                return (retValue);
            }

            /// <summary>
            /// Unpacks a zip package and queues a directory load of the extracted folder into a
            /// session at the package's path. Returns false when the file is not a zip, when
            /// extraction reports an exception or no folder, or when anything throws; the caller
            /// then raises the format error.
            /// </summary>
            private bool LoadTriageCollection(LoadSessionViewModel model, string filePath)
            {
                bool retVal = false;

                ProcessLoadSessionViewModelCommand loadCmd = null;

                try
                {
                    if (ZipUtil.TestIfZip(filePath))
                    {
                        // Relocation happens first, so the extraction, the session path and the
                        // cached cleanup data all refer to the package's final location.
                        filePath = RelocateTriage(filePath);

                        ZipUtil.UnZipInfo unzipInfo = ZipUtil.Unzip(filePath);

                        // Built from the relocated path's folder and base name plus .mans. Only
                        // .mans files reach this point, so the result equals the package path
                        // itself: C:\in\pkg\pkg.mans stays C:\in\pkg\pkg.mans.
                        string sessionLocation = string.Format(@"{0}\{1}.mans", Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath));

                        //  Check whether something bad happened during Unzipping.
                        if (unzipInfo.UnzipException == null && string.IsNullOrEmpty(unzipInfo.FolderPath) == false)
                        {
                            // Cache the input info for comparison on completion
                            triageInfo = new TriageCollectionInfo();
                            // The session path and unzip result are kept so the completion handler
                            // can delete what this load produced and restore the file at
                            // BackupPath.
                            triageInfo.SessionLocation = sessionLocation;
                            triageInfo.TriagePackage = unzipInfo;

                            // AuditHandling is not assigned here either, so the extracted audits
                            // are handled with the enum's default.
                            loadCmd = new ProcessLoadSessionViewModelCommand(this.ViewModel)
                            {
                                Mode = BelbeVia.Data.LoadConfigurationMode.AnalyzeAuditDirectory,
                                UseIocs = false,
                                Path = unzipInfo.FolderPath,
                                SessionLocation = sessionLocation
                            };

                            loadCmd.ExecuteCompleted += loadSessionViewModelCommand_ExecuteCompleted;

                            this.EnqueueCommand(loadCmd, null);
                            retVal = true;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception, including one from relocating or extracting, is swallowed
                    // here; the caller reports it only as an unrecognised format.
                    retVal = false;
                }
                return (retVal);
            }


            /// <summary>
            /// Moves a package that shares its folder with other files into a new folder of its
            /// own, named after the package; a package already alone is returned unchanged. Each
            /// name clash adds a bracketed counter to the previous candidate, so for C:\in\pkg.mans
            /// the tries are C:\in\pkg, then C:\in\pkg[1], then C:\in\pkg[1][2].
            /// </summary>
            private string RelocateTriage(string filePath)
            {
                string newPath = filePath;
                string directory = Path.GetFileNameWithoutExtension(filePath);
                bool triageIsAlone = true;
                DirectoryInfo di = new DirectoryInfo(Path.GetDirectoryName(filePath));

                // The count includes the package itself, so any second file, even an unrelated
                // one, triggers the move; subdirectories are not counted.
                if (di.EnumerateFiles().Count() > 1)
                {
                    triageIsAlone = false;
                }

                if (!triageIsAlone)
                {
                    string fp = Path.Combine(Path.GetDirectoryName(filePath), directory);
                    int index = 1;
                    while (Directory.Exists(fp))
                    {
                        fp = string.Format("{0}[{1}]", fp, index++);
                    }

                    Directory.CreateDirectory(fp);

                    newPath = Path.Combine(fp, Path.GetFileName(filePath));

                    // If the move fails, File.Move throws, and LoadTriageCollection turns that
                    // into a false result.
                    File.Move(filePath, newPath);
                }

                return (newPath);
            }
            /// <summary>
            /// Runs when a queued conversion load finishes. If a load of an unpacked package was
            /// cancelled or failed, it closes the session, deletes the session file and its .cache
            /// sibling, moves the file at BackupPath back to the session path and removes the
            /// extracted folder. After a successful load it leaves everything in place.
            /// </summary>
            private void loadSessionViewModelCommand_ExecuteCompleted(object sender, EventArgs e)
            {
                ProcessLoadSessionViewModelCommand psd = sender as ProcessLoadSessionViewModelCommand;

                // Returns early unless the sender is a load command with progress data and a
                // created session, and this command recorded package data. XML conversions, and
                // loads that failed before Create, are therefore skipped.
                if (psd == null ||
                    psd.ProgressData == null ||
                    psd.Session == null ||
                    triageInfo == null)
                    return;

                try
                {
                    //If we were canceled by the user or failed, clean up the files and directories
                    if (psd.ProgressData.State == ProgressState.Cancelled ||
                        psd.ProgressData.State == ProgressState.Failed)
                    {
                        psd.Session.Close();

                        if (string.IsNullOrEmpty(triageInfo.SessionLocation) == false)
                        {
                            if (File.Exists(triageInfo.SessionLocation))
                            {
                                File.Delete(triageInfo.SessionLocation);
                            }

                            // The cache file is named after the session file with .cache appended:
                            // pkg.mans gives pkg.mans.cache in the same folder.
                            string cachePath = Path.Combine(Path.GetDirectoryName(triageInfo.SessionLocation), string.Format("{0}.cache", Path.GetFileName(triageInfo.SessionLocation)));
                            if (File.Exists(cachePath))
                            {
                                File.Delete(cachePath);
                            }
                        }

                        if (triageInfo.TriagePackage != null)
                        {
                            // The session file was deleted above, so moving the backup onto
                            // SessionLocation does not collide with it.
                            if (string.IsNullOrEmpty(triageInfo.TriagePackage.BackupPath) == false && File.Exists(triageInfo.TriagePackage.BackupPath))
                            {
                                File.Move(triageInfo.TriagePackage.BackupPath, triageInfo.SessionLocation);
                            }

                            if (string.IsNullOrEmpty(triageInfo.TriagePackage.FolderPath) == false && Directory.Exists(triageInfo.TriagePackage.FolderPath))
                            {
                                // The recursive delete removes the whole extracted folder together
                                // with its contents.
                                Directory.Delete(triageInfo.TriagePackage.FolderPath, true);
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Cleanup errors are only logged at debug level, so a partial cleanup is not
                    // shown to the user.
                    log.Debug(exc);
                }
            }

            /// <summary>
            /// Opens an existing session database in place. It confirms a format upgrade if one is
            /// needed and loads the session with progress passed on. It then attaches the session
            /// to the engine, queues the analysis check and navigation building, and makes it
            /// current.
            /// </summary>
            private void OpenSession(LoadSessionViewModel model, string path)
            {
                // Declining the upgrade cancels the command before the file is opened, so a file
                // in the older format is left untouched.
                if (DatabaseUtil.IsUpgradeRequired(path, this.ViewModel.Manager.DatabaseFactory))
                {
                    MessageBoxResult answer = model.RequestMessageDialog(
                        "This session file must be upgraded to be compatible with this version of Redline.  After upgrading it will no longer be usable with earlier versions of Redline.\r\nAre you sure you want to proceed?",
                        "Analysis Session Requires Upgrading",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question,
                        MessageBoxResult.No,
                        MessageBoxOptions.None);

                    if (answer == MessageBoxResult.No)
                    {
                        this.Cancel();
                        return;
                    }
                }

                Session = AnalysisSession.Open(path);
                // A null result, or a session that did not open, fails the command with the path
                // in the message.
                if ((Session == null) || (!Session.IsOpen))
                {
                    throw new ApplicationException(String.Format("Unable to Open Session at {0}", path));
                }

                Session.Progress += OnProgress;
                Session.Load(this.ViewModel.Manager.DatabaseFactory, this.ViewModel.Manager.DataFactory);
                Session.Progress -= OnProgress;
                // A cancelled load returns before the path is added to the recent list or the
                // session made current.
                if (Cancelled) return;
                model.Manager.AddRecentSession(path);

                IAnalysisEngine engine = this.ViewModel.Manager.AnalysisEngine;
                engine.DatabaseInterface = Session.Database;

                // Reopened sessions queue CheckAnalysesCommand, while newly created ones queue
                // PreAnalysisCommand; both receive the engine already pointed at this session's
                // database.
                this.EnqueueCommand(
                    new CheckAnalysesCommand(model)
                    {
                        AnalysisEngine = engine
                    }
                );

                this.EnqueueCommand(
                    model.BuildNavigationViewModel
                );

                if (this.ViewModel.Manager != null)
                {
                    this.ViewModel.Manager.CurrentSession = Session;
                }
            }
            protected override void ExecuteCommandCompleted() { }
            #endregion Command Methods
        }

        /// <summary>
        /// First half of building a portable collector. It gathers the script, the target folder
        /// and the IOC files through a configuration request made in InitMode. It then checks the
        /// folder and queues ProcessGenerateCollectorViewModelCommand to write the package.
        /// </summary>
        public class GenerateCollectorViewModelCommand : UserViewModelCommand
        {
            #region Constructor
            public GenerateCollectorViewModelCommand(UserViewModel viewModel, LoadConfigurationMode _init_mode)
                : base(viewModel)
            {
                IsManaged = true;
                IsSilent = true;
                RunAsynchronously = false;
                // The mode tells the configuration request which collector variant to set up; the
                // three cached collector commands differ only in this value.
                InitMode = _init_mode;
            }
            private LoadConfigurationMode initMode;
            private LoadConfigurationMode InitMode
            {
                get { return initMode; }
                set
                {
                    if (value != initMode)
                    {
                        OnPropertyChanging("InitMode");
                        initMode = value;
                        OnPropertyChanged("InitMode");
                    }
                }
            }
            #endregion Constructor

            #region Command Methods
            public override bool CanExecute(object parameter)
            {
                bool canExecute = base.CanExecute(parameter);
                return (canExecute);
            }
            protected override void InitializeProgressData()
            {
                base.InitializeProgressData();
                ProgressData.Title = "Create a Portable Collector";
                ProgressData.Description = "Creating a Portable Collector Package for Auditing Other Machines";
                ProgressData.TotalCount = 5;
            }
            protected override void ExecuteCommand(object parameter)
            {
                LoadSessionViewModel model = this.ViewModel as LoadSessionViewModel;
                if (model == null) return;

                // Both the manager and its data factory are needed to build the configuration
                // request, so their absence is treated as an initialisation error.
                if (model.Manager == null || model.Manager.DataFactory == null)
                {
                    throw new ApplicationException("Application was not properly initialized");
                }

                string parameterLocation = parameter as string;
                IScriptAdapter parameterScript = parameter as IScriptAdapter;

                List<string> iocs = null;
                // A single parameter cannot be both a string and an IScriptAdapter, so at least
                // one of the two is null and the configuration request is raised on every run; IOC
                // locations come only from that request.
                if (string.IsNullOrEmpty(parameterLocation) || parameterScript == null)
                {
                    LoadConfigurationRequestEventArgs e = new LoadConfigurationRequestEventArgs(this.InitMode, this.ViewModel.Manager.DataFactory.GetDataUtility());

                    model.OnLoadConfigurationRequest(e);
                    if (e.Cancel)
                    {
                        return;
                    }
                    parameterLocation = e.PortableLocation;
                    parameterScript = e.Script;
                    iocs = e.IOCLocations;
                }

                // A request that returns without a script is an error rather than a silent cancel.
                if (parameterScript == null)
                {
                    throw new ApplicationException("Failure to create a correctly configured script");
                }

                // The folder is created if missing and then tested again, so a path that still
                // does not exist fails with its own message.
                if (Directory.Exists(parameterLocation) == false)
                {
                    Directory.CreateDirectory(parameterLocation);
                }

                if (Directory.Exists(parameterLocation) == false)
                {
                    throw new ApplicationException(string.Format("Unable to save agent to {0}", parameterLocation));
                }
                // The package must go into an empty folder, so a folder holding any file or
                // subfolder is refused. This also keeps the later File.Copy calls, which do not
                // overwrite, from meeting existing files.
                if (Directory.GetFileSystemEntries(parameterLocation).Count() > 0)
                {
                    throw new ApplicationException(string.Format("Portable Agent can only be saved to an empty directory.\n{0} is not empty", parameterLocation));
                }

                // The location travels as the command parameter, while the script and the IOC list
                // travel as properties.
                this.EnqueueCommand(
                    new ProcessGenerateCollectorViewModelCommand(this.ViewModel)
                    {
                        Script = parameterScript,
                        IOCLocations = iocs,
                    },
                    parameterLocation
                );
            }
            protected override void ExecuteCommandCompleted() { }
            #endregion Command Methods
        }

        /// <summary>
        /// Writes the portable collector package into an empty folder. The package holds the
        /// configured script, helper scripts and agent executables copied from the application's
        /// Configuration/Portable and Agent folders, plus any IOC files. When all are written it
        /// asks the view to show collector instructions for that folder.
        /// </summary>
        public class ProcessGenerateCollectorViewModelCommand : UserViewModelCommand
        {
            #region Constructor
            public ProcessGenerateCollectorViewModelCommand(UserViewModel viewModel)
                : base(viewModel)
            {
                IsManaged = true;
                IsSilent = false;
                // The copy sequence has no cancel checks; a failing copy stops it and leaves
                // behind the files copied so far.
                AllowsCancel = false;
                RunAsynchronously = false;
            }
            #endregion Constructor

            #region Command Methods
            public override bool CanExecute(object parameter)
            {
                bool canExecute = base.CanExecute(parameter);
                return (canExecute);
            }
            protected override void InitializeProgressData()
            {
                base.InitializeProgressData();
                ProgressData.Title = "Create a Portable Collector";
                ProgressData.Description = "Creating a Portable Collector Package for Auditing Other Machines";
                ProgressData.TotalCount = 5;
            }

            public IScriptAdapter Script { get; set; }
            public List<string> IOCLocations { get; set; }
            protected override void ExecuteCommand(object parameter)
            {
                LoadSessionViewModel model = this.ViewModel as LoadSessionViewModel;
                if (model == null) return;

                if (model.Manager == null || model.Manager.DataFactory == null)
                {
                    throw new ApplicationException("Application was not properly initialized");
                }

                string parameterLocation = parameter as string;
                IScriptAdapter parameterScript = this.Script;

                // When queued without a location or script, falls back to a configuration request
                // in Unitialized mode; IOC files are never taken from that request, only from
                // IOCLocations.
                if (string.IsNullOrEmpty(parameterLocation) || parameterScript == null)
                {
                    LoadConfigurationRequestEventArgs e = new LoadConfigurationRequestEventArgs(LoadConfigurationMode.Unitialized, this.ViewModel.Manager.DataFactory.GetDataUtility());

                    model.OnLoadConfigurationRequest(e);
                    if (e.Cancel)
                    {
                        return;
                    }
                    parameterLocation = e.PortableLocation;
                    parameterScript = e.Script;
                }

                if (parameterScript == null)
                {
                    throw new ApplicationException("Failure to create a correctly configured script");
                }

                // The same folder checks as the front command, repeated because this command can
                // also be queued directly.
                if (Directory.Exists(parameterLocation) == false)
                {
                    Directory.CreateDirectory(parameterLocation);
                }

                if (Directory.Exists(parameterLocation) == false)
                {
                    throw new ApplicationException(string.Format("Unable to save agent to {0}", parameterLocation));
                }
                if (Directory.GetFileSystemEntries(parameterLocation).Count() > 0)
                {
                    throw new ApplicationException(string.Format("Portable Agent can only be saved to an empty directory.\n{0} is not empty", parameterLocation));
                }

                this.UpdateProgress("Copying the configured Audit Script", true);

                // The adapter writes the script itself into the package root, using the data
                // utility from the manager's data factory.
                parameterScript.CreateScriptFile(model.Manager.DataFactory.GetDataUtility(), Path.Combine(parameterLocation, "MemoryzeAuditScript.xml"));

                this.UpdateProgress("Copying the Priviledge Escalation Utils", true);
                // Sources are resolved against the application folder by
                // PathUtils.MakeApplicationRelative; every File.Copy here runs without overwrite
                // and throws if its source is missing.
                string elevateSrc = PathUtils.MakeApplicationRelative(@"./Configuration/Portable/elevate.cmd");
                string elevateVbsSrc = PathUtils.MakeApplicationRelative(@"./Configuration/Portable/elevate.vbs");
                File.Copy(elevateSrc, Path.Combine(parameterLocation, @"./elevate.cmd"));
                File.Copy(elevateVbsSrc, Path.Combine(parameterLocation, @"./elevate.vbs"));

                this.UpdateProgress("Copying the Single Click Automation Utils", true);
                string helperSrc = PathUtils.MakeApplicationRelative(@"./Configuration/Portable/Helper.bat");
                string runRedlineAuditSrc = PathUtils.MakeApplicationRelative(@"./Configuration/Portable/RunRedlineAudit.bat");
                string readmeSrc = PathUtils.MakeApplicationRelative(@"./Configuration/Portable/Readme.txt");
                string getSessionSrc = PathUtils.MakeApplicationRelative(@"./Configuration/Portable/getNextSessionFolder.js");
                string finishAnalysisSrc = PathUtils.MakeApplicationRelative(@"./Configuration/Portable/finishAnalysis.js");
                File.Copy(helperSrc, Path.Combine(parameterLocation, @"./Helper.bat"));
                File.Copy(runRedlineAuditSrc, Path.Combine(parameterLocation, @"./RunRedlineAudit.bat"));
                File.Copy(readmeSrc, Path.Combine(parameterLocation, @"./Readme.txt"));
                File.Copy(getSessionSrc, Path.Combine(parameterLocation, @"./getNextSessionFolder.js"));
                File.Copy(finishAnalysisSrc, Path.Combine(parameterLocation, @"./finishAnalysis.js"));

                this.UpdateProgress("Copying the Agent Executables", true);

                // Both agent builds are shipped, each in its own x64 or x86 subfolder.
                string agent64Src = PathUtils.MakeApplicationRelative(@"./Agent/x64/mAgent.exe");
                string agent86Src = PathUtils.MakeApplicationRelative(@"./Agent/x86/mAgent.exe");

                Directory.CreateDirectory(Path.Combine(parameterLocation, @"./x64/"));
                Directory.CreateDirectory(Path.Combine(parameterLocation, @"./x86/"));

                File.Copy(agent64Src, Path.Combine(parameterLocation, @"./x64/mAgent.exe"));
                File.Copy(agent86Src, Path.Combine(parameterLocation, @"./x86/mAgent.exe"));

                // IOC files are copied flat into an IOCs subfolder under their own names; if two
                // sources share a file name, the second copy throws.
                if ((IOCLocations != null) && (IOCLocations.Count > 0))
                {
                    Directory.CreateDirectory(Path.Combine(parameterLocation, "IOCs"));
                    foreach (string location in IOCLocations)
                    {
                        File.Copy(location, Path.Combine(parameterLocation, "IOCs", Path.GetFileName(location)));
                    }
                }

                // Raised only after every file has been written.
                model.OnRequestCollectorInstructions(parameterLocation);
            }
            protected override void ExecuteCommandCompleted() { }
            #endregion Command Methods
        }
        #endregion Public Types

        #region Public Properties
        /// <summary>
        /// Each command property creates its instance on first read and returns the same one
        /// afterwards. Bindings and callers therefore share state, such as the AuditHandling that a
        /// LoadSessionViewModelCommand keeps between runs.
        /// </summary>
        private LoadSessionViewModelCommand loadSessionFromLocalCommand = null;
        public LoadSessionViewModelCommand LoadSessionFromLocalCommand
        {
            get
            {
                if (loadSessionFromLocalCommand == null)
                {
                    loadSessionFromLocalCommand = new LoadSessionViewModelCommand(this)
                    {
                        Mode = LoadConfigurationMode.AnalyzeLocalAudit,
                    };
                }
                return (loadSessionFromLocalCommand);
            }
        }

        /// <summary>
        /// Same lazy pattern; image analysis, like local analysis, requires a script and prompts
        /// when none is passed.
        /// </summary>
        private LoadSessionViewModelCommand loadSessionFromImageCommand = null;
        public LoadSessionViewModelCommand LoadSessionFromImageCommand
        {
            get
            {
                if (loadSessionFromImageCommand == null)
                {
                    loadSessionFromImageCommand = new LoadSessionViewModelCommand(this)
                    {
                        Mode = LoadConfigurationMode.AnalyzeImage,
                    };
                }
                return (loadSessionFromImageCommand);
            }
        }

        /// <summary>
        /// Directory analysis prompts only when no audit path string is passed.
        /// </summary>
        private LoadSessionViewModelCommand loadSessionFromAuditCommand = null;
        public LoadSessionViewModelCommand LoadSessionFromAuditCommand
        {
            get
            {
                if (loadSessionFromAuditCommand == null)
                {
                    loadSessionFromAuditCommand = new LoadSessionViewModelCommand(this)
                    {
                        Mode = LoadConfigurationMode.AnalyzeAuditDirectory,
                    };
                }
                return (loadSessionFromAuditCommand);
            }
        }

        /// <summary>
        /// The command-line variant always raises the configuration request but keeps the audit
        /// path passed as its parameter.
        /// </summary>
        private LoadSessionViewModelCommand loadSessionFromAuditCmdLineCommand = null;
        public LoadSessionViewModelCommand LoadSessionFromAuditCmdLineCommand
        {
            get
            {
                if (loadSessionFromAuditCmdLineCommand == null)
                {
                    loadSessionFromAuditCmdLineCommand = new LoadSessionViewModelCommand(this)
                    {
                        Mode = LoadConfigurationMode.AnalyzeAuditDirectoryFromCmdLine,
                    };
                }
                return (loadSessionFromAuditCmdLineCommand);
            }
        }

        private OpenSessionViewModelCommand openSessionCommand = null;
        public OpenSessionViewModelCommand OpenSessionCommand
        {
            get
            {
                if (openSessionCommand == null)
                {
                    openSessionCommand = new OpenSessionViewModelCommand(this);
                }
                return (openSessionCommand);
            }
        }

        /// <summary>
        /// The three collector commands differ only in the mode given to the constructor, which
        /// selects the collector variant that the configuration request sets up.
        /// </summary>
        private GenerateCollectorViewModelCommand generateComprehensiveCollectorCommand = null;
        public GenerateCollectorViewModelCommand GenerateComprehensiveCollectorCommand
        {
            get
            {
                if (generateComprehensiveCollectorCommand == null)
                {
                    generateComprehensiveCollectorCommand = new GenerateCollectorViewModelCommand(this, LoadConfigurationMode.ComprehensiveCollector);
                }
                return (generateComprehensiveCollectorCommand);
            }
        }
        private GenerateCollectorViewModelCommand generateStandardCollectorCommand = null;
        public GenerateCollectorViewModelCommand GenerateStandardCollectorCommand
        {
            get
            {
                if (generateStandardCollectorCommand == null)
                {
                    generateStandardCollectorCommand = new GenerateCollectorViewModelCommand(this, LoadConfigurationMode.StandardCollector);
                }
                return (generateStandardCollectorCommand);
            }
        }
        private GenerateCollectorViewModelCommand generateIOCCollectorCommand = null;
        public GenerateCollectorViewModelCommand GenerateIOCCollectorCommand
        {
            get
            {
                if (generateIOCCollectorCommand == null)
                {
                    generateIOCCollectorCommand = new GenerateCollectorViewModelCommand(this, LoadConfigurationMode.IOCCollector);
                }
                return (generateIOCCollectorCommand);
            }
        }

        /// <summary>
        /// Shared instance that both the creating and the opening paths queue after a session has
        /// loaded.
        /// </summary>
        private BuildNavigationViewModelCommand buildNavigationViewModel = null;
        public BuildNavigationViewModelCommand BuildNavigationViewModel
        {
            get
            {
                if (buildNavigationViewModel == null)
                {
                    buildNavigationViewModel = new BuildNavigationViewModelCommand(this);
                }
                return (buildNavigationViewModel);
            }
        }

        /// <summary>
        /// Shared instance, queued with the IOC file list as its parameter when a new session is
        /// created with IOCs.
        /// </summary>
        private RunIOCReportViewModelCommand runIOCReport = null;
        public RunIOCReportViewModelCommand RunIOCReport
        {
            get
            {
                if (runIOCReport == null)
                {
                    runIOCReport = new RunIOCReportViewModelCommand(this);
                }
                return (runIOCReport);
            }
        }

        /// <summary>
        /// Holds the recent-session paths for display; UpdateRecentSessions replaces it as a whole
        /// rather than editing it in place.
        /// </summary>
        private ObservableCollection<string> recentSessions = null;
        public ObservableCollection<string> RecentSessions
        {
            get
            {
                return (recentSessions);
            }

            set
            {
                // Notifications fire only when a different collection instance is assigned.
                if (value != recentSessions)
                {
                    OnPropertyChanging("RecentSessions");
                    recentSessions = value;
                    OnPropertyChanged("RecentSessions");
                }
            }
        }
        /// <summary>
        /// Copies the manager's list into a new collection, inserting each item at the front, so a
        /// list a, b, c becomes c, b, a. Building a fresh collection makes the setter raise its
        /// change notifications.
        /// </summary>
        protected virtual void UpdateRecentSessions()
        {
            ObservableCollection<string> recentSessionReversed = new ObservableCollection<string>();
            foreach (string session in this.Manager.GetRecentSessions())
            {
                recentSessionReversed.Insert(0, session);
            }
            this.RecentSessions = recentSessionReversed;
        }

        /// <summary>
        /// Keeps RecentSessions in step with the manager; the constructor subscribes it.
        /// </summary>
        protected void Manager_RecentSessionChanged(object sender, EventArgs e)
        {
            UpdateRecentSessions();
        }

        private bool helpText;
        public bool HelpText
        {
            get { return (helpText); }
            set
            {
                if (value != helpText)
                {
                    OnPropertyChanging("HelpText");
                    helpText = value;
                    OnPropertyChanged("HelpText");
                }
            }
        }

        protected override void OnPropertyChanged(string property)
        {
            base.OnPropertyChanged(property);
        }

        #endregion Public Properties

        #region Constructors
        /// <summary>
        /// The list is filled before the subscription, so the first list reflects the manager's
        /// state at construction.
        /// </summary>
        public LoadSessionViewModel()
            :base()
        {
            UpdateRecentSessions();

            if (Manager != null)
            {
                Manager.RecentSessionChanged += new EventHandler(Manager_RecentSessionChanged);
            }

            // The four flags match the four request kinds this view model raises: configuration,
            // file location, collector instructions and message dialogs.
            this.SupportsLoadConfigurationRequesting = true;
            this.SupportsFileLocationRequesting = true;
            this.SupportsCollectorInstructionsRequesting = true;
            this.SupportsDisplayDialogRequesting = true; 
        }
        #endregion Constructors
    }
}
