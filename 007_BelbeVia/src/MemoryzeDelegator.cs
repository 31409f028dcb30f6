/*
 * Runs an external collection agent through a proxy executable, follows the agent's log file to
 * learn where the audit was written, and reports progress through ProgressData and the Progress
 * event. Static helpers resolve the audit, acquisition and staging folders from application
 * settings, creating them or falling back to folders under the temp path, and save the resolved
 * path back. RunAudit starts the proxy and polls new log lines until proxy_ProxyRunFinished sets
 * RunFinished, while proxy_InputReceived feeds live output to the same parser,
 * CheckAuditDirectoryRegex, which sets OutputDirectory and advances the step count.
 * CheckErrorCondition turns a failed run into an exception afterwards.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using System.Reflection;
using ElleRia.Utils;
using BelbeVia.Core;
namespace BelbeVia
{
    public class MemoryzeDelegator : INotifyPropertyChanging, INotifyPropertyChanged, IProgressProvider
    {

        /// <summary>
        /// Set only by CheckAuditDirectoryRegex, and only when the directory parsed from agent
        /// output exists on disk; RunAudit resets it to null at the start of each run.
        /// </summary>
        private string outputDirectory;
        /// <summary>
        /// Set by a caller to request cancellation; RunAudit polls it and forwards the request to
        /// the proxy.
        /// </summary>
        private bool cancelled;

        /// <summary>
        /// Resolves the audit folder in stages: use the saved setting if that folder exists,
        /// otherwise try to create it, and if the setting is empty or creation fails use an
        /// AgentAudits folder under the temp path. Path.GetTempPath ends with a separator, so the
        /// format yields a path such as C:\Temp\AgentAudits. The full path is written back to
        /// settings, so each call saves settings even when nothing changed.
        /// </summary>
        public static string GetBaseAuditDirectory()
        {
            string result = null;
            
            if (!String.IsNullOrEmpty(Properties.Settings.Default.AgentAuditsLocation))
            {
                if (Directory.Exists(Properties.Settings.Default.AgentAuditsLocation))
                    result = Properties.Settings.Default.AgentAuditsLocation;
                else
                {
                    try
                    {

                        DirectoryInfo di = Directory.CreateDirectory(Properties.Settings.Default.AgentAuditsLocation);

                        if (di != null)
                            result = di.FullName;
                    }
                    catch (Exception ex)
                    {
#pragma warning disable 612
                        // Only the path is chosen here; the check below finds that it does not
                        // exist yet and creates it.
                        result = String.Format("{0}AgentAudits", Path.GetTempPath());
#pragma warning restore 612
                        log.DebugFormat("Failed to create directory at {0}. Error:\"{1}\". Using {2}",
                            Properties.Settings.Default.AgentAuditsLocation, ex.Message, result);
                    }
                }

            }
     

            // Covers both an empty setting, where result is still null, and a fallback path that
            // has not been created yet.
            if (result == null || !Directory.Exists(result))
            {
#pragma warning disable 612
                result = String.Format("{0}AgentAudits", Path.GetTempPath());
#pragma warning restore 612
                Directory.CreateDirectory(result);
            }


            // Settings are updated and saved under the shared settings mutex so other code locking
            // the same object does not interleave with the write.
            lock (SettingsUpgradeUtil.SettingsMutex)
            {
                // Stored as a full path, so a relative setting is normalized for later reads.
                Properties.Settings.Default.AgentAuditsLocation = Path.GetFullPath(result);
                Properties.Settings.Default.Save();
            }

            return result;
        }

        /// <summary>
        /// Same resolution as GetBaseAuditDirectory, applied to the acquisition setting with an
        /// AgentAcquisitions fallback under the temp path.
        /// </summary>
        public static string GetBaseAcquisitionDirectory()
        {
            string result = null;

            if (!String.IsNullOrEmpty(Properties.Settings.Default.DefaultAcquisitionLocation))
            {
                if (Directory.Exists(Properties.Settings.Default.DefaultAcquisitionLocation))
                    result = Properties.Settings.Default.DefaultAcquisitionLocation;
                else
                {
                    try
                    {

                        DirectoryInfo di = Directory.CreateDirectory(Properties.Settings.Default.DefaultAcquisitionLocation);

                        if (di != null)
                            result = di.FullName;
                    }
                    catch (Exception ex)
                    {
#pragma warning disable 612
                        result = String.Format("{0}AgentAcquisitions", Path.GetTempPath());
#pragma warning restore 612
                        log.DebugFormat("Failed to create directory at {0}. Error:\"{1}\". Using {2}",
                            Properties.Settings.Default.DefaultAcquisitionLocation, ex.Message, result);
                    }
                }

            }


            if (result == null || !Directory.Exists(result))
            {
#pragma warning disable 612
                result = String.Format("{0}AgentAcquisitions", Path.GetTempPath());
#pragma warning restore 612
                Directory.CreateDirectory(result);
            }


            lock (SettingsUpgradeUtil.SettingsMutex)
            {
                Properties.Settings.Default.DefaultAcquisitionLocation = Path.GetFullPath(result);
                Properties.Settings.Default.Save();
            }

            return result;
        }

        /// <summary>
        /// Same resolution as GetBaseAuditDirectory, applied to the staging setting with an UNSAFE
        /// fallback folder under the temp path.
        /// </summary>
        public static string GetBaseAcquisitionStagingDirectory()
        {
            string result = null;

            if (!String.IsNullOrEmpty(Properties.Settings.Default.DefaultAcquisitionUnsafeLocation))
            {
                if (Directory.Exists(Properties.Settings.Default.DefaultAcquisitionUnsafeLocation))
                    result = Properties.Settings.Default.DefaultAcquisitionUnsafeLocation;
                else
                {
                    try
                    {

                        DirectoryInfo di = Directory.CreateDirectory(Properties.Settings.Default.DefaultAcquisitionUnsafeLocation);

                        if (di != null)
                            result = di.FullName;
                    }
                    catch (Exception ex)
                    {
#pragma warning disable 612
                        result = String.Format("{0}UNSAFE", Path.GetTempPath());
#pragma warning restore 612
                        log.DebugFormat("Failed to create directory at {0}. Error:\"{1}\". Using {2}",
                            Properties.Settings.Default.DefaultAcquisitionUnsafeLocation, ex.Message, result);
                    }
                }

            }


            if (result == null || !Directory.Exists(result))
            {
#pragma warning disable 612
                result = String.Format("{0}UNSAFE", Path.GetTempPath());
#pragma warning restore 612
                Directory.CreateDirectory(result);
            }


            lock (SettingsUpgradeUtil.SettingsMutex)
            {
                Properties.Settings.Default.DefaultAcquisitionUnsafeLocation = Path.GetFullPath(result);
                Properties.Settings.Default.Save();
            }

            return result;
        }

        /// <summary>
        /// Creates the folder if needed and stores its full path as the staging setting; unlike the
        /// getters it has no temp fallback, so an exception from CreateDirectory reaches the
        /// caller.
        /// </summary>
        public static void SetBaseAcquisitionStagingDirectory(string location)
        {
            if (!Directory.Exists(location))
            {
                DirectoryInfo di = Directory.CreateDirectory(location);

                if(di == null)
                    throw new ApplicationException(String.Format("Failed to create directory at '{0}'.", location));
            }

            lock (SettingsUpgradeUtil.SettingsMutex)
            {
                Properties.Settings.Default.DefaultAcquisitionUnsafeLocation = Path.GetFullPath(location);
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Clears only the staging and audit settings; the next call to
        /// GetBaseAcquisitionStagingDirectory or GetBaseAuditDirectory then sees an empty setting,
        /// falls back to the temp-path folder and saves that.
        /// </summary>
        public static void ResetDefaultLocations()
        {
            lock (SettingsUpgradeUtil.SettingsMutex)
            {
                Properties.Settings.Default.DefaultAcquisitionUnsafeLocation = null;
                Properties.Settings.Default.AgentAuditsLocation = null;
                Properties.Settings.Default.Save();
            }
        }



        /// <summary>
        /// Evaluated for each new instance, so constructing a delegator resolves, possibly creates,
        /// and saves the audit folder setting.
        /// </summary>
        private string baseDirectory = GetBaseAuditDirectory();


        //Example Stdout
        //2012-12-12 09:09:07,305 [main] INFO sf.filesystem.BaseService - Checking if 'C:\Documents and Settings\user\Local Settings\Application Data\Temp\ManiacAgent\Audits' exists.
        //2012-12-12 09:09:07,327 [main] INFO sf.filesystem.BaseService - Creating directory 'C:\Documents and Settings\user\Local Settings\Application Data\Temp\ManiacAgent\Audits'.
        //2012-12-12 09:09:07,332 [main] INFO sf.scripting.ExecuteBatchCommand - Executing command '<sf:AgentCommand type="sfLocalAgent:createAudit">'...
        //2012-12-12 09:09:07,339 [main] INFO sf.agent.AcquisitionCommandExecuter - Will audit the response volume and all non-removable volumes.
        //2012-12-12 09:09:07,361 [main] INFO sf.scripting.ExecuteBatchCommand - Completed Command '<sf:AgentCommand type="sfLocalAgent:createAudit">'
        private Regex regex = new Regex(@"(?:.*Checking if ')(?<directory>.*)(?:' exists\..*)");
        /// <summary>
        /// Second directory pattern, capturing the quoted path from a line reporting where the
        /// batch result is saved; CheckAuditDirectoryRegex tries it after the pattern above.
        /// </summary>
        private Regex altregex = new Regex(@"(?:.*Saving batch result to ')(?<directory>.*)(?:'\.)");
        /// <summary>
        /// Lines matching either step pattern each add one to CompletedCount; in the sample output
        /// above, the Executing command and Completed Command lines count as two steps.
        /// </summary>
        private Regex stepregex = new Regex(@"(?:.*Executing command.*)");
        private Regex altstepregex = new Regex(@"(?:.*Completed Command.*)");
        //Strip the logger prefix from each log line so it doesn't clutter the progress description
        //2013-07-17 10:16:34,926 [sf::Redline sfAgent sfAgentLocal StartCommand AgentCommandExecuter AgentCommandExecuter] INFO - Scanning device for high performance persistence hooks...
        private Regex striplogregex = new Regex(@"(?:.*\[sf\:\:Redline sfAgentLocal sfAgentLocal StartCommand AgentCommandExecuter AgentCommandExecuter\].*- )(?<message>.*)");
        

        /// <summary>
        /// Points ScriptLocation at the audit script named in settings, resolved against the folder
        /// holding this assembly so it does not depend on the working directory.
        /// </summary>
        public MemoryzeDelegator()
        {

            Assembly a = Assembly.GetExecutingAssembly();

            string dir = Path.GetDirectoryName(a.Location);


           ScriptLocation = Path.Combine(dir, Properties.Settings.Default.DefaultMemoryzeAudit);
        }

        /// <summary>
        /// Location where Audits are written to. Read/Write
        /// </summary>
        public string BaseDirectory
        {
            get { return baseDirectory; }
            // Raises PropertyChanging and PropertyChanged only on an actual change; GetArguments
            // passes this folder to the agent as the -o argument.
            set
            {
                if (value != baseDirectory)
                {
                    OnPropertyChanging("BaseDirectory");
                    baseDirectory = value;
                    OnPropertyChanged("BaseDirectory");
                }
            }
        }


        /// <summary>
        /// Once the audit has been completed, this is the directory inside of the agent that stored the completed audit. Read Only.
        /// </summary>
        public string OutputDirectory
        {
            get { return outputDirectory; }
            set
            {
                if (value != outputDirectory)
                {
                    OnPropertyChanging("OutputDirectory");
                    outputDirectory = value;
                    OnPropertyChanged("OutputDirectory");
                }
            }
        }


        public bool Cancelled
        {
            get { return cancelled; }
            // Writable by callers to stop a run; RunAudit also sets it when the proxy reports that
            // the user cancelled.
            set
            {
                if (value != cancelled)
                {
                    OnPropertyChanging("Cancelled");
                    cancelled = value;
                    OnPropertyChanged("Cancelled");
                }
            }
        }

       
        
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Runs one audit synchronously on the calling thread, blocking until the proxy reports
        /// completion. Failures are not thrown to the caller: they end up in ProgressData with
        /// state Failed, so callers inspect ProgressData or call CheckErrorCondition afterwards.
        /// </summary>
        public void RunAudit()
        {
           
            // TotalCount is fixed at 10 while CompletedCount grows by one per step line, so the
            // count can pass or fall short of the total until it is set to the total on
            // completion.
            ProgressData = new ProgressData{Title = "Running Audit", TotalCount = 10, CompletedCount = 0, StartTime = DateTime.Now, State = ProgressState.Running};


            try
            {

                Cancelled = false;
                RunFinished = false;
                OutputDirectory = null;
                string auditExec = null;
                string string_CollectorErrLocation = null;

                Assembly a = Assembly.GetExecutingAssembly();

                string dir = Path.GetDirectoryName(a.Location);


                // Both the agent binary and the log file it writes depend on process bitness; the
                // log path comes from settings and is resolved relative to the application.
                if (SystemUtils.Is64Bit())
                {
                    string_CollectorErrLocation = AssemblyUtils.GetPathRelativeToApplication(
                                                                   Properties.Settings.Default.MIRAgentLogLocationx64);

                    auditExec = AssemblyUtils.GetPathRelativeToApplication(
                                                "./Agent/x64/mAgent.exe");
                }
                else
                {
                    string_CollectorErrLocation = AssemblyUtils.GetPathRelativeToApplication(
                                                                   Properties.Settings.Default.MIRAgentLogLocationx86);

                    auditExec = AssemblyUtils.GetPathRelativeToApplication(
                                                "./Agent/x86/mAgent.exe");
                }

                log.InfoFormat("Using '{0}' as the Memoryze Location", auditExec);

                string startArgs = GetArguments();

                // The agent is launched through this proxy executable, not directly; its output
                // and completion arrive as proxy events.
                string runProxy = AssemblyUtils.GetPathRelativeToApplication(
                                                 "./ElleRia/ElleRia.Utils.Uac.exe");
                log.InfoFormat("Using '{0}' as the Run Proxy Location", runProxy);
                ProgressData.Description = String.Format("Starting Process: {0} {1}",auditExec,startArgs);
                ProgressData.State = ProgressState.Running;
                OnProgress();
                
                StreamReader logreader = null;
               
                // When a log from an earlier run exists, the reader is moved to its end by reading
                // 300000-character blocks until EndOfStream, so the parser below sees only lines
                // written during this run. FileShare.ReadWrite lets the agent keep writing to the
                // file while it is open here.
                if (File.Exists(string_CollectorErrLocation))
                {
                    FileStream fs = new FileStream(string_CollectorErrLocation, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    logreader = new StreamReader(fs);
                    int densityOfReading = 300000;
                    char[] data = new char[densityOfReading];
                    while (!logreader.EndOfStream)
                    {
                        logreader.ReadBlock(data, 0, densityOfReading);
                        logreader.DiscardBufferedData();
                    }


                    log.Debug("[MemoryzeDelegator]: Log File Exists, Seeking to the end of file");
                                      
                }
                

                ProxyExecutableUtil proxy = new ProxyExecutableUtil();
                proxy.Filename = auditExec;
                proxy.Arguments = startArgs;
                proxy.ProxyExecutableUtilLocation = runProxy;

                // Subscribed before BeginProxyRun so no output or completion event is missed.
                proxy.InputReceived += proxy_InputReceived;
                proxy.ProxyRunFinished += proxy_ProxyRunFinished;

                proxy.BeginProxyRun();

                //File is created after the run 
                if (logreader == null)
                {
                    // No earlier log existed, so a file present now was created by this run and is
                    // read from its start.
                    if (File.Exists(string_CollectorErrLocation))
                    {
                        FileStream fs = new FileStream(string_CollectorErrLocation, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                        logreader = new StreamReader(fs);
                        log.Debug("[MemoryzeDelegator]: Log File did not Exist, creating reader post Memoryze Execution");
                    }

                }


                int numOfTimesToLog = 60;
                // Polls until the proxy finishes: with no reader yet it retries opening the log
                // each second, and with a reader it parses one line per pass, waiting five seconds
                // whenever no new line is available.
                while (!RunFinished && numOfTimesToLog > 0)
                {
                    // Cancel is sent to the proxy once; after that the loop only sleeps until
                    // RunFinished is set.
                    if (Cancelled)
                    {
                       log.Debug("[MemoryzeDelegator]: Cancelled.  Attempting to Cancel Proxy");
                       if (!proxy.Cancelled)
                            proxy.Cancel();
                       else
                            Thread.Sleep(1000);
                    }
                    else
                    {
                       if ((logreader == null) && File.Exists(string_CollectorErrLocation))
                       {
                          log.Debug("[MemoryzeDelegator]: log file still not found, attempting to open reader again.");
                          logreader = new StreamReader(new FileStream(string_CollectorErrLocation, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                       }
 
                       if (logreader == null)
                          Thread.Sleep(1000);
                       else
                       {
                          string line = logreader.ReadLine();
                          
                          if (!string.IsNullOrEmpty(line))
                          {
                             log.DebugFormat("[MemoryzeDelegator]: LOG - {0}", line);
                          }

                          if (line == null)
                             Thread.Sleep(5000);
                          else
                             CheckAuditDirectoryRegex(line);
                       }

                   }
               }

                if (proxy.Exception != null)
                {
                  // A Win32Exception whose message says the user cancelled is treated as a
                  // cancellation, not a failure; any other proxy exception is rethrown into the
                  // catch below and marks the run Failed.
                  if (proxy.Exception is Win32Exception && proxy.Exception.Message.Contains("The operation was canceled by the user"))
                  {
                    Cancelled = true;
                  }
                  else
                  {
                    throw proxy.Exception;
                  }
                }

                log.Debug("[MemoryzeDelegator]: Memoryze Run Finished");

                // After the proxy finishes, the rest of the log is drained so a directory line
                // written near the end is still parsed; without a reader at this point the output
                // folder cannot be found and the run fails.
                if (!Cancelled)
                {
                    if ((logreader == null) && File.Exists(string_CollectorErrLocation))
                        logreader = new StreamReader(new FileStream(string_CollectorErrLocation, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));

                    if (logreader == null)
                        throw new ApplicationException("Unable to access log file");

                    string line = logreader.ReadLine();
                   
                    while (line != null)
                    {
                        if (!string.IsNullOrEmpty(line))
                        {
                            log.DebugFormat("[MemoryzeDelegator]: LOG - {0}", line);
                        }

                        CheckAuditDirectoryRegex(line);
                        line = logreader.ReadLine();
                    }

                    // The directory line may appear late, so the log is re-read every five seconds
                    // up to 120 times, about ten minutes in all, stopping as soon as
                    // OutputDirectory is set.
                    int retryCount = 120;
                    while (String.IsNullOrEmpty(OutputDirectory) && retryCount > 0)
                    {
                        log.DebugFormat("[MemoryzeDelegator]: Still no OutputDirectory, try {0}", retryCount);

                        retryCount--;
                        Thread.Sleep(5000);

                        line = logreader.ReadLine();
                   
                        while (line != null)
                        {
                            if (!string.IsNullOrEmpty(line))
                            {
                                log.DebugFormat("[MemoryzeDelegator]: LOG - {0}", line);
                            }
                            CheckAuditDirectoryRegex(line);
                            line = logreader.ReadLine();
                        }
                    }
                }

                
                 Thread.Sleep(1000);

                //loop until the process has ran to completion
                while(!RunFinished)
                {
                    // Unlike the first loop, Cancel is sent on every one-second pass while
                    // Cancelled stays set.
                    if (Cancelled)
                       proxy.Cancel();

                    Thread.Sleep(1000);
                }


                log.InfoFormat("{0}: Memoryze Audit Completed", DateTime.Now);

                // A cancelled run is not treated as an error, even with a non-zero exit code or no
                // output folder.
                if (proxy.ExitCode != 0 && !Cancelled)
                    throw new ApplicationException(String.Format("Collector process exited with an Error: Error Code #{0}", proxy.ExitCode));

                if (String.IsNullOrEmpty(OutputDirectory) && !Cancelled)
                  throw new ApplicationException("Unable to determine where result documents were stored");


               ProgressData.Description = "Audit Completed";
               // Forces progress to the full total on completion however many step lines were
               // counted; for example 7 counted steps of 10 become 10 of 10.
               ProgressData.CompletedCount = ProgressData.TotalCount;
                    
               if (Cancelled)
               {
                  ProgressData.State = ProgressState.Cancelled;
               }
               else
               {
                  ProgressData.State = ProgressState.Completed;

                  // The audit script is moved, not copied, into the result folder as Script.xml,
                  // so afterwards it is no longer at ScriptLocation.
                  if (!string.IsNullOrEmpty(ScriptLocation) && !string.IsNullOrEmpty(OutputDirectory))
                     File.Move(ScriptLocation, Path.Combine(OutputDirectory, "Script.xml"));
               }

               ProgressData.CompletionTime = DateTime.Now;
               OnProgress();


            }
            catch(Exception ex)
            {
               // Any exception, including one rethrown from the proxy, is reported through
               // ProgressData and the Progress event instead of propagating to the caller.
               ProgressData.Description = ex.Message;
               ProgressData.Exception = ex;
               ProgressData.State = ProgressState.Failed;
               ProgressData.CompletionTime = DateTime.Now;
               OnProgress();
            }
        }

        /// <summary>
        /// Meant to be called after RunAudit: throws ApplicationException with a fixed user-facing
        /// message when no existing output folder was found or the run recorded an exception, after
        /// logging the underlying error as fatal.
        /// </summary>
        public void CheckErrorCondition()
        {
            if (OutputDirectory == null || !Directory.Exists(OutputDirectory) || (ProgressData != null && ProgressData.Exception != null))
            {
                string message = "Redline has encountered a conflict with an already running ElvoNia agent. Please contact support for potential workarounds.";
                log.Info(message);
                string logMessage = "Redline was unsuccessful in creating Acquisition Results to Analyze. {0}";
                if (ProgressData != null && ProgressData.Exception != null)
                {
                    logMessage = String.Format(logMessage, ProgressData.Exception.Message);
                    log.Fatal(logMessage, ProgressData.Exception);
                }
                else
                {
                    // Without a recorded exception the placeholder is filled with an empty string.
                    log.FatalFormat(logMessage, "");
                }
                throw new ApplicationException(message);
            }
        }


        /// <summary>
        /// The only place RunFinished becomes true; both wait loops in RunAudit end on it.
        /// </summary>
        private void proxy_ProxyRunFinished(object sender, EventArgs e)
        {
            RunFinished = true;
        }

        bool RunFinished = false;

        /// <summary>
        /// Parses live proxy output with the same parser used for log lines; events arriving before
        /// ProgressData exists, or without a ValueEventArgs payload, are ignored because the parser
        /// writes to ProgressData.
        /// </summary>
        private void proxy_InputReceived(object sender, EventArgs e)
        {
          if (ProgressData == null)
              return;

            ValueEventArgs vea = e as ValueEventArgs;
            if (vea == null)
                return;

            CheckAuditDirectoryRegex(vea.Value as string);
            Thread.Sleep(1);
        }

        /// <summary>
        /// Shared by the log loops and the proxy output handler. Both directory patterns are tried
        /// on each line, so if both match, the second one's path is kept; a path is accepted only
        /// if that folder exists. Step lines bump CompletedCount and become the description,
        /// trimmed to the text after the logger prefix when striplogregex matches. Null or empty
        /// input returns at once, which keeps the null from the end of the log away from the
        /// matchers.
        /// </summary>
        private void CheckAuditDirectoryRegex(string output)
        {
          if (String.IsNullOrEmpty(output))
          {
            return;
          }

            Match m = regex.Match(output);
            if (m.Success)
            {
                Group g = m.Groups["directory"];

                string dir = g.Value;
                if (Directory.Exists(dir))
                    OutputDirectory = dir;
            }

            //Sometimes quarizo decides to change stuff...
            Match m2 = altregex.Match(output);
            if (m2.Success)
            {
                Group g = m2.Groups["directory"];

                string dir = g.Value;
                if (Directory.Exists(dir))
                    OutputDirectory = dir;
            }

            Match step = stepregex.Match(output);
            Match stepalt = altstepregex.Match(output);


            if (step.Success || stepalt.Success)
            {
                ProgressData.CompletedCount = ProgressData.CompletedCount + 1;

                Match m3 = striplogregex.Match(output);
                if (m3.Success)
                {
                    Group messageGroup = m3.Groups["message"];
                    string msgTxt = messageGroup.Value;

                    if (!String.IsNullOrEmpty(msgTxt))
                    {
                        ProgressData.Description = msgTxt;
                    }

                }
                else
                {
                    ProgressData.Description = output;
                }
            }

            // Progress is raised only when the description differs from the last one reported, so
            // a counted step whose text repeats updates CompletedCount without an event.
            if (previousProgressString != ProgressData.Description)
            {
              OnProgress();
            }
        }
        
        /// <summary>
        /// Virtual so subclasses can change the agent command line; with BaseDirectory C:\Audits
        /// and ScriptLocation C:\App\audit.xml it yields -o "C:\Audits" -script "C:\App\audit.xml"
        /// -encoding none, both paths made absolute by GetFullPath.
        /// </summary>
        protected virtual string GetArguments()
        {
            return String.Format("-o \"{0}\" -script \"{1}\" -encoding none", Path.GetFullPath(BaseDirectory), Path.GetFullPath(ScriptLocation));
        }
  

        private string scriptLocation;
        public string ScriptLocation
        {
            get { return scriptLocation; }
            set
            {
                if (value != scriptLocation)
                {
                    OnPropertyChanging("ScriptLocation");
                    scriptLocation = value;
                    OnPropertyChanged("ScriptLocation");
                }
            }
        }


        #region IProgressProvider Members
        private ProgressData progressData;
        public ProgressData ProgressData
        {
            get { return progressData; }
            set
            {
                //intentional reference comparison
                if (value != progressData)
                {
                    OnPropertyChanging("ProgressData");
                    progressData = value;
                    OnPropertyChanged("ProgressData");
                }
            }
        }

        private ProgressEventHandler progress;
        public event ProgressEventHandler Progress
        {
          add { progress += value; }
          remove { progress -= value; }
        }

        protected virtual void OnProgress()
        {
            OnProgress(ProgressData);
        }

        /// <summary>
        /// Records the description before notifying, even with no subscribers, so
        /// CheckAuditDirectoryRegex can suppress repeats.
        /// </summary>
        protected virtual void OnProgress(ProgressData progressData)
        {
            if (progressData != null)
              previousProgressString = progressData.Description;

            ProgressEventHandler handler = progress;
            if (handler == null)
                return;

            handler(this, new ProgressEventArgs(progressData));
        }

        /// <summary>
        /// Description last passed to OnProgress; CheckAuditDirectoryRegex compares against it.
        /// </summary>
        private string previousProgressString;

        #endregion

        #region INotifyPropertyChanging Members
        private PropertyChangingEventHandler propertyChanging;
        public event PropertyChangingEventHandler PropertyChanging
        {
            add { propertyChanging += value; }
            remove { propertyChanging -= value; }
        }

        protected virtual void OnPropertyChanging(string property)
        {
            // Copied to a local so a handler removed on another thread between the null check and
            // the call cannot cause a null reference.
            PropertyChangingEventHandler handler = propertyChanging;
            if (handler == null)
                return;

            handler(this, new PropertyChangingEventArgs(property));
        }
        #endregion
        #region INotifyPropertyChanged Members
        private PropertyChangedEventHandler propertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { propertyChanged += value; }
            remove { propertyChanged -= value; }
        }

        protected virtual void OnPropertyChanged(string property)
        {
            PropertyChangedEventHandler handler = propertyChanged;
            if (handler == null)
                return;

            handler(this, new PropertyChangedEventArgs(property));
        }

        #endregion
    }
}
