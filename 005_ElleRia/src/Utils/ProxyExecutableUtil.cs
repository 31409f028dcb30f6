using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO.Pipes;
using ElleRia.Properties;
using Microsoft.Win32.SafeHandles;
using System.Security.AccessControl;
using System.Security.Principal;

namespace ElleRia.Utils {
    /// <summary>
    /// ProxyExecutableUtil executes the "ProxyExecutable" command.
    /// </summary>
    public class ProxyExecutableUtil : INotifyPropertyChanged, INotifyPropertyChanging
    {
        #region NamedPipes

        /// <summary>
        /// These mirror Win32 named-pipe, access and error values and are passed straight to
        /// kernel32, so they must keep these exact numbers.
        /// </summary>
        public const UInt32 FILE_FLAG_FIRST_PIPE_INSTANCE = 0x00080000;
        public const UInt32 FILE_FLAG_WRITE_THROUGH = 0x80000000;
        public const UInt32 FILE_FLAG_OVERLAPPED = 0x40000000;

        public const UInt32 PIPE_ACCESS_OUTBOUND = 0x00000002;
        public const UInt32 PIPE_ACCESS_DUPLEX = 0x00000003;
        public const UInt32 PIPE_ACCESS_INBOUND = 0x00000001;

        public const UInt32 PIPE_WAIT = 0x00000000;
        public const UInt32 PIPE_NOWAIT = 0x00000001;
        public const UInt32 PIPE_READMODE_BYTE = 0x00000000;
        public const UInt32 PIPE_READMODE_MESSAGE = 0x00000002;
        public const UInt32 PIPE_TYPE_BYTE = 0x00000000;
        public const UInt32 PIPE_TYPE_MESSAGE = 0x00000004;
        public const UInt32 PIPE_CLIENT_END = 0x00000000;
        public const UInt32 PIPE_SERVER_END = 0x00000001;

        public const UInt32 PIPE_UNLIMITED_INSTANCES = 255;

        public const UInt32 NMPWAIT_WAIT_FOREVER = 0xffffffff;
        public const UInt32 NMPWAIT_NOWAIT = 0x00000001;
        public const UInt32 NMPWAIT_USE_DEFAULT_WAIT = 0x00000000;

        public const UInt32 GENERIC_READ = 0x80000000;
        public const UInt32 GENERIC_WRITE = 0x40000000;
        public const UInt32 GENERIC_EXECUTE = 0x20000000;
        public const UInt32 GENERIC_ALL = 0x10000000;

        public const UInt32 CREATE_NEW = 1;
        public const UInt32 CREATE_ALWAYS = 2;
        public const UInt32 OPEN_EXISTING = 3;
        public const UInt32 OPEN_ALWAYS = 4;
        public const UInt32 TRUNCATE_EXISTING = 5;

        public const Int32 INVALID_HANDLE_VALUE = -1;

        public const UInt32 ERROR_PIPE_BUSY = 231;
        public const UInt32 ERROR_NO_DATA = 232;
        public const UInt32 ERROR_PIPE_NOT_CONNECTED = 233;
        public const UInt32 ERROR_MORE_DATA = 234;
        public const UInt32 ERROR_PIPE_CONNECTED = 535;
        public const UInt32 ERROR_PIPE_LISTENING = 536;
        /// <summary>
        /// Sequential layout keeps the field order that Marshal.StructureToPtr writes out for
        /// CreateNamedPipe, so the fields must not be reordered.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class SECURITY_ATTRIBUTES : IDisposable
        {
            internal int nLength;
            internal IntPtr lpSecurityDescriptor;
            internal int bInheritHandle;
            /// <summary>
            /// Create a security descriptor with a null DACL, which grants access to everyone.
            /// </summary>
            /// <returns></returns>
            public static SECURITY_ATTRIBUTES GetNullDacl()
            {
                RawSecurityDescriptor sd = new RawSecurityDescriptor(ControlFlags.DiscretionaryAclPresent, null, null, null, null);
                SECURITY_ATTRIBUTES sa = new SECURITY_ATTRIBUTES();
                // nLength must equal the marshalled size of this struct, not the managed size.
                sa.nLength = Marshal.SizeOf(typeof(SECURITY_ATTRIBUTES));

                // A value of 1 makes the pipe handle inheritable by child processes.
                Int32 allowInherit = 1;
                sa.bInheritHandle = allowInherit;

                // The struct carries only a pointer, so the binary descriptor is copied to
                // unmanaged memory. Dispose or the finalizer frees it.
                byte[] buffer = new byte[sd.BinaryLength];
                sd.GetBinaryForm(buffer, 0);
                sa.lpSecurityDescriptor = Marshal.AllocHGlobal(buffer.Length);
                Marshal.Copy(buffer, 0, sa.lpSecurityDescriptor, buffer.Length);

                return sa;
            }
            /// <summary>
            /// Same layout as GetNullDacl, but the descriptor is parsed from the SDDL string. The
            /// caller owns the unmanaged block and must Dispose it.
            /// </summary>
            public static SECURITY_ATTRIBUTES GetStrictDacl()
            {
                RawSecurityDescriptor sd = new RawSecurityDescriptor("D:(A;;FA;;;BA)(A;;FWFR;;;AU)");
                SECURITY_ATTRIBUTES sa = new SECURITY_ATTRIBUTES();
                sa.nLength = Marshal.SizeOf(typeof(SECURITY_ATTRIBUTES));

                Int32 allowInherit = 1;
                sa.bInheritHandle = allowInherit;

                byte[] buffer = new byte[sd.BinaryLength];
                sd.GetBinaryForm(buffer, 0);
                sa.lpSecurityDescriptor = Marshal.AllocHGlobal(buffer.Length);
                Marshal.Copy(buffer, 0, sa.lpSecurityDescriptor, buffer.Length);

                return sa;
            }
            /// <summary>
            /// Zeroing the pointer after freeing makes repeated calls, including the one from the
            /// finalizer, do nothing.
            /// </summary>
            public void Dispose()
            {
                lock (this)
                {
                    if (lpSecurityDescriptor != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(lpSecurityDescriptor);
                        lpSecurityDescriptor = IntPtr.Zero;
                    }
                }
            }
            /// <summary>
            /// Backstop that frees the descriptor if Dispose was never called.
            /// </summary>
            ~SECURITY_ATTRIBUTES()
            {
                Dispose();
            }
        }
        [DllImport("Kernel32.dll", SetLastError = true)]
        static extern IntPtr CreateNamedPipe(                                   //Creates an instance of a named pipe and returns aHANDLE for subsequent pipe operations
            String lpName,                                //Pipe Name
            UInt32 dwOpenMode,                            //Open mode
            UInt32 dwPipeMode,                            //Pipe-specific modes
            UInt32 nMaxInstances,                         //Maximum number of instances
            UInt32 nOutBufferSize,                        //Output buffer size
            UInt32 nInBufferSize,                         //Input buffer size
            UInt32 nDefaultTimeOut,                       //Default time-out
            IntPtr lpSecurityAttributes);               //Security
        [DllImport("Kernel32.dll", SetLastError = true)]
        static extern IntPtr CreateNamedPipe(                                   //Creates an instance of a named pipe and returns a HANDLE for subsequent pipe operations
            String lpName,                                //Pipe Name
            UInt32 dwOpenMode,                            //Open mode
            UInt32 dwPipeMode,                            //Pipe-specific modes
            UInt32 nMaxInstances,                         //Maximum number of instances
            UInt32 nOutBufferSize,                        //Output buffer size
            UInt32 nInBufferSize,                         //Input buffer size
            UInt32 nDefaultTimeOut);
        /// <summary>
        /// Create Named Pipe.
        /// </summary>
        /// <param name="pipeName"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        public static System.IO.Pipes.NamedPipeServerStream Create(string pipeName, PipeDirection direction)
        {
            NamedPipeServerStream pipeStream;
            IntPtr hNamedPipe = IntPtr.Zero;

            // Mono off Windows has no kernel32 CreateNamedPipe; its own NamedPipeServerStream serves the same
            // pipe name there (the proxy's NamedPipeClientStream reaches it). Windows keeps the pipe below.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                return new NamedPipeServerStream(pipeName, direction);
            }

            string fullPipeName = @"\\.\pipe\" + pipeName;

            //DACL granting full control to Administrators, and read/write to Authenticated Users.
            ProxyExecutableUtil.SECURITY_ATTRIBUTES sa = ProxyExecutableUtil.SECURITY_ATTRIBUTES.GetStrictDacl();
            // The P/Invoke takes an IntPtr, so the struct is copied into a fresh block. fDeleteOld
            // is false because that block holds nothing yet.
            IntPtr pSa = Marshal.AllocHGlobal(sa.nLength);
            Marshal.StructureToPtr(sa, pSa, false);
            // FILE_FLAG_FIRST_PIPE_INSTANCE makes this call fail if any process already holds a
            // pipe of this name, so the pipe is never joined to a pre-existing one. One instance
            // allows a single client, and the 1024-byte inbound buffer suits a read-only server.
            // FILE_FLAG_OVERLAPPED lets ProxyRun wait for the client with BeginWaitForConnection.
            hNamedPipe = CreateNamedPipe(fullPipeName, PIPE_ACCESS_DUPLEX | FILE_FLAG_FIRST_PIPE_INSTANCE | FILE_FLAG_OVERLAPPED, PIPE_WAIT, 1, 0, 1024, NMPWAIT_WAIT_FOREVER, pSa);

            // Failure returns INVALID_HANDLE_VALUE (-1). The last error is read right away, before
            // other calls can overwrite it.
            if (hNamedPipe.ToInt32() == INVALID_HANDLE_VALUE)
            {
                throw new System.ComponentModel.Win32Exception("Error creating named pipe " + fullPipeName + " . Internal error: " + Marshal.GetLastWin32Error().ToString());
            }
            // Once the pipe exists, the unmanaged copies of the attributes and descriptor are no
            // longer needed.
            Marshal.FreeHGlobal(pSa);
            sa.Dispose();

            // ownsHandle is true, so disposing the stream closes the pipe handle.
            SafePipeHandle handle = new SafePipeHandle(hNamedPipe, true);
            // isAsync is true as the handle is overlapped; isConnected is false, so the stream
            // waits for a client through BeginWaitForConnection.
            pipeStream = new NamedPipeServerStream(direction, true, false, handle);
            return pipeStream;
        }
        #endregion

        #region DebugProperty

        /// <summary>
        /// Gets or Sets ProxyExecutableUtilLocation
        /// </summary>
        public string ProxyExecutableUtilLocation
        {
            get { return proxyExecutableUtilLocation; }
            set
            {
                if (value != proxyExecutableUtilLocation)
                {
                    OnPropertyChanging("ProxyExecutableUtilLocation");
                    proxyExecutableUtilLocation = value;
                    OnPropertyChanged("ProxyExecutableUtilLocation");
                }
            }
        }
        /// <summary>
        /// Passed through AssemblyUtils.GetPathRelativeToApplication in ProxyRun before use.
        /// </summary>
        private string proxyExecutableUtilLocation = "./ElleRia.Utils.Uac.exe";

        /// <summary>
        /// Get or Set Filename
        /// </summary>
        public string Filename
        {
            get { return filename; }
            set
            {
                if (value != filename)
                {
                    OnPropertyChanging("Filename");
                    filename = value;
                    OnPropertyChanged("Filename");
                }
            }
        }
        private string filename;

        /// <summary>
        /// Get or Set Arguments
        /// </summary>
        public string Arguments
        {
            get { return arguments; }
            set
            {
                if (value != arguments)
                {
                    OnPropertyChanging("Arguments");
                    arguments = value;
                    OnPropertyChanged("Arguments");
                }
            }
        }
        private string arguments;

        /// <summary>
        /// Get or Set StreamName
        /// </summary>
        public string StreamName
        {
            get { return streamName; }
            set
            {
                if (value != streamName)
                {
                    OnPropertyChanging("StreamName");
                    streamName = value;
                    OnPropertyChanged("StreamName");
                }
            }
        }
        /// <summary>
        /// A fresh GUID per instance gives each run its own pipe name. The "D" format is 32 hex
        /// digits in 8-4-4-4-12 groups with hyphens, 36 characters in all.
        /// </summary>
        private string streamName = Guid.NewGuid().ToString("D");
        #endregion

        #region Events

        /// <summary>
        /// Raised when ProxyExecutableUtil receives input from the co-process.
        /// </summary>
        public event EventHandler InputReceived;
        /// <summary>
        /// Lines carrying the PID marker are consumed here to set Pid and never reach
        /// InputReceived. For example, "[ProxyExecutableCommand] PID=4120" sets Pid to 4120. A
        /// non-numeric remainder makes Convert.ToInt32 throw, which ProxyRun stores in Exception.
        /// </summary>
        protected virtual void OnInputReceived(String input)
        {
            //if this is the pid value, then save it for later.  Otherwise raise InputReceived.
            if ((input != null) && (input.StartsWith("[ProxyExecutableCommand] PID=")))
            {
                Pid = Convert.ToInt32(input.Replace("[ProxyExecutableCommand] PID=", ""));
            }
            else
            {
                var e = InputReceived;
                if (e != null)
                {
                    e(this, new ValueEventArgs() { Value = input });
                }
            }
        }
        
        /// <summary>
        /// Get or Set Pid
        /// </summary>
        public int? Pid
        {
            get { return pid; }
            set
            {
                if (value != pid)
                {
                    OnPropertyChanging("Pid");
                    pid = value;
                    OnPropertyChanged("Pid");
                }
            }
        }
        private int? pid;
        
        /// <summary>
        /// Gets or sets exception
        /// </summary>
        public Exception Exception
        {
            get { return exception; }
            set
            {
                if (value != exception)
                {
                    OnPropertyChanging("Exception");
                    exception = value;
                    OnPropertyChanged("Exception");
                }
            }
        }
        private Exception exception;

        /// <summary>
        /// Get or Set ExitCode
        /// </summary>
        public int ExitCode
        {
            get { return exitCode; }
            set
            {
                if (value != exitCode)
                {
                    OnPropertyChanging("ExitCode");
                    exitCode = value;
                    OnPropertyChanged("ExitCode");
                }
            }
        }
        private int exitCode;

        /// <summary>
        /// Property to track the process.
        /// </summary>
        public Process RunningProcess
        {
            get { return runningProcess; }
            set
            {
                if (value != runningProcess)
                {
                    OnPropertyChanging("RunningProcess");
                    runningProcess = value;
                    OnPropertyChanged("RunningProcess");
                }
            }
        }
        private Process runningProcess = null;

        /// <summary>
        /// Should be set to true when someone closes the main window.
        /// </summary>
        public bool Cancelled
        {
            get { return cancelled; }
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
        private bool cancelled = false;

        /// <summary>
        /// Cancell the run (including all the children). Sets Cancelled = true
        /// </summary>
        public void Cancel()
        {
            // Set first so the ProxyRun loop, on the worker thread, stops at its next check.
            Cancelled = true;

            // No process runs before a run starts or after it has finished (RunningProcess is null,
            // and Pid names a process that has already exited): there is nothing to kill then.
            Process process = RunningProcess;
            if (process != null)
            {
                //Try to kill both processes (may not be able to kill parent process if it is elevated)...
                OnInputReceived(String.Format("Cancelling... Attempting to kill processes {0} and {1}", Pid, process.Id));
                // Pid is only known after the companion has sent its PID line. GetProcessById throws
                // ArgumentException if that process has already exited.
                if (Pid != null)
                    Process.GetProcessById((int)Pid).Kill();

                process.Kill();
                OnInputReceived("Cancelling... Proxy Processes Killed");
            }
        }
        #endregion

        /// <summary>Reads from the the co-process.</summary>
        private StreamReader InputStream { get; set; }

        /// <summary>
        /// Create the Arguments for the proxy call.
        /// </summary>
        /// <returns></returns>
        protected virtual string CreateProxyArguments()
        {
            string ans;
            // Embedded quotes are doubled so each value stays one quoted argument, e.g. a"b
            // becomes "a""b". Filename and Arguments must not be null here. StreamName is not
            // escaped, and a GUID holds no quotes. Mono off Windows splits a command line by the
            // shell's rules: a quote inside quotes is written \" there, and arguments ending in a
            // quote (which the proxy's switch parser strips, and Windows then closes by itself)
            // keep it behind a trailing space.
            bool unix = Environment.OSVersion.Platform == PlatformID.Unix;
            string quote = unix ? @"\""" : @"""""";
            ans =  String.Format("proxyexecutable -filename:\"{0}\" -arguments:\"{1}\" -streamname:\"{2}\"",
                Filename.Replace(@"""", quote),
                Arguments.Replace(@"""", quote) + (unix ? " " : string.Empty),
                StreamName);

            return ans;
        }

        /// <summary>
        /// Runs ProxyRun on a BackgroundWorker, and throws while a run is still in progress.
        /// </summary>
        public void BeginProxyRun()
        {
            if (!worker.IsBusy)
            {
                // The handlers of an earlier run are taken off first, so each run calls them once.
                worker.DoWork -= new DoWorkEventHandler(worker_DoWork);
                worker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                worker.DoWork += new DoWorkEventHandler(worker_DoWork);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                worker.RunWorkerAsync();
            }
            else
            {
                throw new ApplicationException("Proxy Run is already executing");
            }
        }
        
        /// <summary>
        /// Execute the proxy process.
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            ProxyRun();
        }
        System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();

        /// <summary>
        /// Signal that the proxy run has finished.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OnProxyRunFinished();
        }

        /// <summary>
        /// Exceptions are stored in Exception rather than rethrown, so callers should check
        /// Exception after ProxyRunFinished.
        /// </summary>
        public virtual void ProxyRun()
        {
            try
            {
                string relativePathName = AssemblyUtils.GetPathRelativeToApplication(ProxyExecutableUtilLocation);
                if (!File.Exists(relativePathName))
                {
                    throw new ApplicationException(String.Format("Proxy utility not found at '{0}'", relativePathName));
                }

                //Now try to create our UAC compliant co-process
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = relativePathName;
                psi.Arguments = CreateProxyArguments();
                // Verb "runas" only raises the elevation prompt through the shell, and shell
                // execution cannot redirect output, so the companion's output comes back over the
                // named pipe.
                psi.UseShellExecute = true;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.CreateNoWindow = true;
                psi.Verb = "runas";

                //Use a named pipe to read from the process
                System.IO.Pipes.NamedPipeServerStream stream = Create(StreamName, PipeDirection.In);

                InputStream = new StreamReader(stream);

                Process proxyProcess = new Process();
                proxyProcess.StartInfo = psi;
                // Set before Start so that Cancel can reach the process while the run is underway.
                RunningProcess = proxyProcess;
                proxyProcess.Start();

                // Waits until the companion opens the pipe. A companion that exits without opening it
                // (it failed or crashed) ends the wait, after one more wait for a connection made just
                // before its exit; the run then finishes with its exit code.
                IAsyncResult connection = stream.BeginWaitForConnection(null, null);
                bool exited = false;
                while (!connection.AsyncWaitHandle.WaitOne(Settings.Default.ProcessWaitTicks) && !exited)
                {
                    exited = proxyProcess.HasExited;
                }
                if (connection.IsCompleted)
                {
                    stream.EndWaitForConnection(connection);
                }
  
                while (!proxyProcess.HasExited)
                {
                    //If cancelled, stop, even if the process isn't done yet...
                    if (Cancelled)
                    {
                        OnInputReceived("Cancelling... Proxy Processes Killed");
                        break; 
                    }

                    // ReadLine blocks until a full line or end of stream, so Cancelled is only
                    // checked between lines. Null means the writing end closed.
                    string line = InputStream.ReadLine();
                    if (line != null)
                    {
                        OnInputReceived(line);
                    }
                    else
                    {
                        // Waits up to ProcessWaitTicks milliseconds before the loop checks
                        // HasExited again.
                        proxyProcess.WaitForExit(Settings.Default.ProcessWaitTicks);
                    }
                }

                // ExitCode keeps its previous value when the run was cancelled.
                if (!Cancelled)
                {
                    // The companion can exit with its last lines still in the pipe: they are read to the
                    // end of the stream (the writing end closed) before the run reports finished. A
                    // companion that never opened the pipe left nothing to read.
                    for (string line = stream.IsConnected ? InputStream.ReadLine() : null; line != null; line = InputStream.ReadLine())
                    {
                        OnInputReceived(line);
                    }
                    ExitCode = proxyProcess.ExitCode;
                }
                // Closing the pipe frees its name for the next run.
                InputStream.Dispose();

                // Only reached on the normal path. After an exception RunningProcess still refers
                // to the process.
                RunningProcess = null;
            }
            catch (Exception ex)
            {
                Exception = ex;
            }
        }

        /// <summary>
        /// Raised when the proxy runner finished.
        /// </summary>
        public event EventHandler ProxyRunFinished;
        protected virtual void OnProxyRunFinished()
        {            
            var e = ProxyRunFinished;
            if (e != null)
            {
                e(this, EventArgs.Empty);
            }
        }

        #region INotifyPropertyChanging Members

        /// <summary>
        /// Occurs when a property value is changing.
        /// </summary>   
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Raises the PropertyChangingEvent.
        /// </summary>
        /// <param name="property">
        /// The name of the property whose value is changing.
        /// </param>
        protected virtual void OnPropertyChanging(string property)
        {
            var e = PropertyChanging;
            if (e != null)
            {
                e(this, new PropertyChangingEventArgs(property));
            }
        }

        #endregion
        #region INotifyPropertyChanged Members
 
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string property)
        {
            var e = PropertyChanged;
            if (e != null)
            {
                e(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion
    }

    public class ValueEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or Sets Value
        /// </summary>
        public Object Value
        {
            get;
            set;
        }
    }
}
