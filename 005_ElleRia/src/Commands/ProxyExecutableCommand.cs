using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using ElleRia.Utils;
using ElleRia.Properties;


namespace ElleRia.Commands
{
	/// <summary>
	/// Runs Filename from its own folder and relays a PID line, then every line the child writes to
	/// stdout or stderr, to the parent over the named pipe StreamName.
	/// </summary>
	[CommandLineCommand("proxyexecutable", Usage = "")]
	public class ProxyExecutableCommand : CommandLineCommandBase
	{
		private StreamReader stdout;
		private StreamReader stderr;
		private BackgroundWorker stdoutWorker;
		private BackgroundWorker stderrWorker;

		[CommandLineFileParameter("filename")]
		public string Filename { get; set; }

		[CommandLineParameter("arguments")]
		public string Arguments { get; set; }

		[CommandLineParameter("streamname")]
		public string StreamName { get; set; }

		public StreamWriter OutputStream { get; set; }

		protected override void InnerExecute()
		{
			if (!File.Exists(Filename))
				throw new ApplicationException(string.Format("Cannot start '{0}', File not found", Filename));

			string streamName = StreamName;
			if (string.IsNullOrEmpty(streamName))
				streamName = Settings.Default.DefaultStreamName;
			
			try
			{
				// connect to our output stream so that we can pipe all of our output to our parent
				NamedPipeClientStream client = new NamedPipeClientStream(".", streamName, PipeDirection.Out);
				// Connect() with no timeout blocks until the parent has created the pipe server
				// under this name.
				client.Connect();
				// AutoFlush sends each line to the parent as soon as it is written, not when a
				// buffer fills.
				OutputStream = new StreamWriter(client) { AutoFlush = true };

				// we have to save the current directory because we have to temporarily change it in order to execute the command from its local directory
				string curDir = Directory.GetCurrentDirectory();
				Directory.SetCurrentDirectory(Path.GetDirectoryName(Filename));

				ProcessStartInfo pinfo = new ProcessStartInfo();
				pinfo.FileName = Filename;
				pinfo.CreateNoWindow = true;
				// Redirecting standard output and error requires UseShellExecute to be false.
				pinfo.UseShellExecute = false;
				pinfo.RedirectStandardError = true;
				pinfo.RedirectStandardOutput = true;

				if (!string.IsNullOrEmpty(Arguments)) 
					pinfo.Arguments = Arguments;

				Process process = new Process();
				process.StartInfo = pinfo;

				process.Start();
				// The PID line is written before either reader starts, so the parent always sees
				// it first.
				int pid = process.Id;
				
				// write our process ID
				OutputStream.WriteLine("[ProxyExecutableCommand] PID={0}", pid);

				// grab our streams
				stdout = process.StandardOutput;
				stderr = process.StandardError;
				
				// we will spawn two worker thread to capture responses from the secondary executable and
				//  redirect them to the output stream
				stdoutWorker = new BackgroundWorker();
				// Each stream gets its own reader thread so the child cannot stall on a full
				// stderr pipe while stdout is being read, or the other way round.
				stdoutWorker.DoWork += new DoWorkEventHandler(stdoutWorker_DoWork);
				stdoutWorker.RunWorkerAsync();

				stderrWorker = new BackgroundWorker();
				stderrWorker.DoWork += new DoWorkEventHandler(stderrWorker_DoWork);
				stderrWorker.RunWorkerAsync();

				process.WaitForExit();
				// The host exits with the child's exit code (GetResultAsInt).
				Result = process.ExitCode;
				// Exit alone does not mean the readers have drained the trailing output; waiting
				// on both workers lets the last lines reach the pipe before returning.
				while (stderrWorker.IsBusy || stdoutWorker.IsBusy)
					System.Threading.Thread.Sleep(250);

				Directory.SetCurrentDirectory(curDir);


			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		void stderrWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			if (stderr == null) return;
			// ReadLine returns null once the child closes the stream, which ends the loop.
			string line = stderr.ReadLine();
			while (line != null)
			{
				this.WriteLine(line);
				line = stderr.ReadLine();
			}
		}

		void stdoutWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			if (stdout == null) return;
			string line = stdout.ReadLine();
			while (line != null)
			{
				this.WriteLine(line);
				line = stdout.ReadLine();
			}
		}


		private void process_DataReceived(object sender, DataReceivedEventArgs e)
		{
			WriteLine(e.Data);
		}


		/// <summary>
		/// Throws if called before the pipe has been connected.
		/// </summary>
		protected virtual void WriteLine(string str)
		{
			if (OutputStream == null) throw new ApplicationException("StreamWriter is not properly initialized");

			// Both reader workers write here at once; a StreamWriter is not thread safe, so each line
			// and its flush (AutoFlush) are written under one lock.
			lock (OutputStream)
			{
				OutputStream.WriteLine(str);
			}
		}
	}
}
