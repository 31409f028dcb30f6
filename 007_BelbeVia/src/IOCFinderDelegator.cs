/*
 * Runs an external finder executable, once for a doc report and once for an HTML report, against a
 * source audit and a folder of IOC files, then rewrites the HTML output for display.
 * RunReportGeneration blocks the calling thread: it starts each run through ProxyExecutableUtil,
 * polls the RunFinished flag that proxy_ProxyRunFinished sets, and asks the proxy to cancel when
 * Cancelled becomes true. Each line the process prints comes through proxyReport_InputReceived to
 * ParseReportGenerationOutput, which fills the shared Report and ProgressData. Failures are not
 * rethrown; they are reported through ProgressData and the Progress event, and Report is set to
 * null.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.IO;
using System.Reflection;
using log4net;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.CompilerServices;
using BelbeVia.Data;
using BelbeVia.Core;
using ElleRia.Utils;
using System.Windows;
using BelbeVia.Properties;
using Microsoft.CSharp.RuntimeBinder;


namespace BelbeVia
{
	/// <summary>
	/// Runs IOC Finder report generation.
	/// </summary>
	public class IOCFinderDelegator : INotifyPropertyChanging, INotifyPropertyChanged, IProgressProvider
	{
// *******************************************************************
// METHODS
// *******************************************************************

		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Rebuilt at the start of each run and filled in while output is parsed; it is null after
		/// a failed run.
		/// </summary>
		private IOCFinderReport report;
		private string baseDirectory = MemoryzeDelegator.GetBaseAuditDirectory();
		private string auditLocation;

		/// <summary>
		/// By default only the HTML report is produced.
		/// </summary>
		private bool generateDocReport = false;
		private bool generateHtmlReport = true;

		/// <summary>
		/// Cleared before each process run and set by proxy_ProxyRunFinished; the wait loops in
		/// RunReportGeneration poll it.
		/// </summary>
		private bool RunFinished = false;

		private ProgressData progressData;

		/// <summary>
		/// Returns the configured report folder if it exists or can be created, and otherwise
		/// "IOCReports" under the temp path. Whichever folder is chosen is saved back to the
		/// settings as a full path on every call.
		/// </summary>
		public static string GetDefaultReportDirectory()
		{
			string reportDir = null;
			if (!string.IsNullOrEmpty(Settings.Default.DefaultIOCReportDirectory))
			{
				if (Directory.Exists(Settings.Default.DefaultIOCReportDirectory))
				{
					reportDir = Settings.Default.DefaultIOCReportDirectory;
				}
				else
				{
					try
					{
						// CreateDirectory throws when the folder cannot be made, so the catch
						// below supplies the temp fallback.
						DirectoryInfo dir = Directory.CreateDirectory(Settings.Default.DefaultIOCReportDirectory);
						if (dir != null)
						{
							reportDir = dir.FullName;
						}
					}
					catch (Exception ex)
					{
						//must not have had read/write access to that directory
						reportDir = string.Format("{0}IOCReports", Path.GetTempPath());
						// GetTempPath ends with a separator, so plain concatenation gives a valid
						// child folder.
						log.DebugFormat("Failed to create directory at {0}. Error:\"{1}\". Using {2}", Settings.Default.DefaultIOCReportDirectory, ex.Message, reportDir);
					}
				}
			}

			// Covers an empty setting and a creation that returned no folder.
			if (reportDir == null || !Directory.Exists(reportDir))
			{
				reportDir = string.Format("{0}IOCReports", Path.GetTempPath());
				Directory.CreateDirectory(reportDir);
			}

			// Settings writes are serialized on the shared settings mutex.
			lock (SettingsUpgradeUtil.SettingsMutex)
			{
				Settings.Default.DefaultIOCReportDirectory = Path.GetFullPath(reportDir);
				Settings.Default.Save();
			}

			return reportDir;
		}

		/// <summary>
		/// Creates the folder if needed and saves its full path as the default. Creation failures
		/// surface as exceptions from CreateDirectory or the ApplicationException below.
		/// </summary>
		public static void SetDefaultReportDirectory(string location)
		{
			if (!Directory.Exists(location))
			{
				DirectoryInfo dir = Directory.CreateDirectory(location);
				if (dir == null)
				{
					throw new ApplicationException(string.Format("Failed to create directory at '{0}'.", location));
				}
			}

			lock (SettingsUpgradeUtil.SettingsMutex)
			{
				Settings.Default.DefaultIOCReportDirectory = Path.GetFullPath(location);
				Settings.Default.Save();
			}
		}

		public IOCFinderDelegator()
		{
			Assembly a = Assembly.GetExecutingAssembly();
			string execDir = Path.GetDirectoryName(a.Location);
		}

		public string BaseDirectory
		{
			get { return baseDirectory; }
			set
			{
				// Each setter raises PropertyChanging and PropertyChanged only when the value
				// actually differs. Setting the same value again raises neither event.
				if (value != baseDirectory)
				{
					OnPropertyChanging(@"BaseDirectory");
					baseDirectory = value;
					OnPropertyChanged(@"BaseDirectory");
				}
			}
		}

		public IOCFinderReport Report
		{
			get { return report; }
			set
			{
				if (value != this.report)
				{
					OnPropertyChanging(@"Report");
					this.report = value;
					OnPropertyChanged(@"Report");
				}
			}
		}

		public string AuditLocation
		{
			get { return auditLocation; }
			set
			{
				if (value != auditLocation)
				{
					OnPropertyChanging(@"AuditLocation");
					this.auditLocation = value;
					OnPropertyChanged(@"AuditLocation");
				}
			}
		}

		public bool GenerateDocReport
		{
			get { return generateDocReport; }
			set
			{
				if (value != generateDocReport)
				{
					OnPropertyChanging(@"GenerateDocReport");
					generateDocReport = value;
					OnPropertyChanged(@"GenerateDocReport");
				}
			}
		}

		public bool GenerateHtmlReport
		{
			get { return generateHtmlReport; }
			set
			{
				if (value != generateHtmlReport)
				{
					OnPropertyChanging(@"GenerateHtmlReport");
					generateHtmlReport = value;
					OnPropertyChanged(@"GenerateHtmlReport");
				}
			}
		}

		private bool cancelled = false;
		/// <summary>
		/// Set from outside during a run to stop it. Each run resets it to false at the start and
		/// sets it to true when the proxy reports a user cancellation.
		/// </summary>
		public bool Cancelled
		{
			get { return cancelled; }
			set
			{
				if (value != cancelled)
				{
					OnPropertyChanging(@"Cancelled");
					cancelled = value;
					OnPropertyChanged(@"Cancelled");
				}
			}
		}

		/// <summary>
		/// Any output line containing "Searched" counts as one completed step of progress.
		/// </summary>
		private Regex searchregex = new Regex("(?:.*Searched.*)");
		/// <summary>
		/// Takes the total from a line such as "Beginning search of audit bundle (2 of 5)", which
		/// yields "5".
		/// </summary>
		private Regex bundleCountRegex = new Regex(@"(?:.*)(?:Beginning\ssearch\sof\saudit\sbundle.*)(?:\(\d*\sof\s)(?<count>\d*)(?:\).*)");
		/// <summary>
		/// From a line such as "... 12 iocs were loaded." it yields "12".
		/// </summary>
		private Regex iocCountRegex = new Regex(@"(?:.*\s)(?<count>\d*)(?:\siocs\swere\sloaded\..*)");
		/// <summary>
		/// The path is everything after "at " up to the last "...", because ".*" is greedy.
		/// </summary>
		private Regex docregex = new Regex(@"(?:.*Generating\sdocx\sreport\sat\s)(?<path>.*)(?:\.\.\.)");
		private Regex htmlregex = new Regex(@"(?:.*Generating\sHTML\sreport\sat\s)(?<path>.*)(?:\.\.\.)");
		/// <summary>
		/// Matches any line with at least three commas. The greedy groups leave the last three
		/// fields to host, path and count, so "a,b,c,d,e" gives date "a,b", host "c", path "d" and
		/// count "e".
		/// </summary>
		private Regex hitregex = new Regex(@"(?<date>.*)(?:\,)(?<host>.*)(?:\,)(?<path>.*)(?:\,)(?<count>.*)");

		/// <summary>
		/// Post-processes a finished HTML report folder in place. It trims ByHost.html and removes
		/// its indicator link cells, hides the header and footer of index.html and turns the page
		/// background white. Both originals are first saved as .bak files.
		/// </summary>
		public void ConvertReport(string iocLocation)
		{
			if (string.IsNullOrEmpty(iocLocation) || !Directory.Exists(iocLocation))
			{
				throw new ApplicationException(string.Format("HTML Report location not found at {0}", iocLocation));
			}

			DirectoryInfo d = new DirectoryInfo(iocLocation);
			FileInfo index = null;
			FileInfo byHosts = null;
			// Only the top level of the folder is searched, and names are compared with exact
			// case.
			foreach (var file in d.GetFiles())
			{
				if (file.Name == "index.html")
				{
					index = file;
				}
				if (file.Name == "ByHost.html")
				{
					byHosts = file;
				}
			}
			// Both pages are required, so a folder without either one fails before any file is
			// written.
			if (index == null)
			{
				throw new ApplicationException(string.Format("index.html not found in {0}", iocLocation));
			}
			if (byHosts == null)
			{
				throw new ApplicationException(string.Format("by_host.html not found in {0}", iocLocation));
			}

			string indexText = File.ReadAllText(index.FullName);
			string byHostsText = File.ReadAllText(byHosts.FullName);

			//remove inner scroll bar stuff from by host string
			string find = "<div class=\"module_body module_body_border\"><ul id=\"siglist\">";
			int hostsSigListStartIndex = 0;
			string bywashost = "";
			// The first 74 characters are kept and the text up to the signature list is dropped.
			// If the marker is absent, bywashost stays empty.
			if ((hostsSigListStartIndex = byHostsText.IndexOf(find)) != -1)
			{
				bywashost = byHostsText.Substring(0, 74) + byHostsText.Substring(hostsSigListStartIndex);
			}

			//hrefs that contain the Indicator Name matching the file name in other strings cause an error
			//to avoid it these substrings of text are removed, the printouts are still good without them
			Regex hrefs = new Regex(@"(<td>\r\n<a class=\""mir\"" href=.*?\r\n.*?\r\n\r\n      </td>)", RegexOptions.None);
			MatchCollection hmatchs = hrefs.Matches(bywashost);
			bywashost = hrefs.Replace(bywashost, " ");

			// The backup holds the original text, and the trimmed text then replaces ByHost.html.
			File.WriteAllText(byHosts.FullName + ".bak", byHostsText);
			File.WriteAllText(byHosts.FullName, bywashost);

			// An index.html.bak left by an earlier report in the same folder is replaced, like
			// ByHost.html.bak, so a folder can be converted again.
			File.Copy(index.FullName, string.Format("{0}.bak", index.FullName), true);
			//Do a string replace to fix any issues there

			string indexReplace = @"
<!--<div id=""main_wrapper"">--><div id=""main""><div id=""mainOverview""><div id=""MAIN"">
<div id=""IOC_BODY""><div align=""center""><img src=""img/indicator.white.gif"" width=""16"" height=""16""></div></div>
<span id=""Search_Results""></span>
</div></div></div></div>
<!--</div>-->";

			string topFind = @"<div id=""head_wrapper""><div id=""head"">
<div id=""logo""><a href=""./""><img src="".//img/logo_quarizo_intelligent_response.png"" alt=""Quarizo Intelligent Reponse""></a></div>
<div class=""topmenu"" id=""utility_nav""></div>
<div class=""topmenu"" id=""cntList""></div>
</div></div>
<div id=""column_wrapper"">
<span id=""controller_indicator""></span><div id=""left_menu_wrapper"" class=""clear""><div id=""left"">
<div id=""hosts_menu"">
<a href=""javascript:void(0)"" class=""dspleft"" onclick='WhereAmI(""hosts_menu""); showAJAXLoading=true;$(""#IOC_BODY"").load(""ByHost.html"");'>View by Hosts</a><span class=""indicator""></span>
</div>
<div id=""indicator_menu"">
<a href=""javascript:void(0)"" class=""dspleft"" onclick='WhereAmI(""indicator_menu""); showAJAXLoading=true;$(""#IOC_BODY"").load(""BySig.html"");'>View by Indicator</a><span class=""indicator""></span>
</div>
</div></div>
<div id=""main_wrapper""><div id=""main""><div id=""mainOverview""><div id=""MAIN"">
<div id=""IOC_BODY""><div align=""center""><img src=""img/indicator.white.gif"" width=""16"" height=""16""></div></div>
<span id=""Search_Results""></span>
</div></div></div></div>
</div>";

			string footFind = @"<div id=""foot_wrapper""><div id=""foot"">
      Copyright ";
			string footFind2 = @" 2011 Quarizo
    </div></div>";
			//Header and Footer fixing
			string darkSearch = @"
body { 
	background: #dfe2e3;
	text-align: left ;
	font-family: Helvetica, Arial, sans-serif;
	font-size: 12px;
	color: #333;
	padding:0;margin:0;
	
} ";
			string lightReplace = @"
body { 
	background: #ffffff;
	text-align: left ;
	font-family: Helvetica, Arial, sans-serif;
	font-size: 12px;
	color: #333;
	padding:0;margin:0;
	
} ";
			// Each Replace needs an exact match, including whitespace and line endings. If a block
			// is not found, that part of the page is left unchanged. The footer is hidden by
			// turning its start and end into an HTML comment.
			string indexFixed = indexText.Replace(topFind, indexReplace);
			indexFixed = indexFixed.Replace(footFind, "<!-- ");
			indexFixed = indexFixed.Replace(footFind2, " -->");
			indexFixed = indexFixed.Replace(darkSearch, lightReplace);

			File.WriteAllText(index.FullName, indexFixed);
		}

		/// <summary>
		/// Runs the doc report and then the HTML report for one IOC folder. The HTML output goes to
		/// a new GUID-named folder under the temp path, and the path the process announces is then
		/// converted. Completion, cancellation or failure is published through ProgressData.
		/// </summary>
		public void RunReportGeneration(string iocLocation, string sourceAudit, string title)
		{
			//Set the Execuatbke we want to be using

			this.ProgressData = new ProgressData()
									  {
										  Title = @"Running IOC Finder Report Generator",
										  TotalCount = 2,
										  CompletedCount = 0,
										  StartTime = DateTime.Now,
										  State = ProgressState.Initialized,
									  };
			// At this point Report still holds whatever the previous run left, which is null on a
			// fresh instance, so only the per-format factor applies: with both formats on, 2*20+2
			// = 42.
			this.CalculateTotalProgress();
			try
			{
				this.Cancelled = false;
				this.Report = new IOCFinderReport
				{
					Created = DateTime.Now,
					IocDirectoryLocation = iocLocation,
				};

				// The executable path comes from the x64 or x86 setting, chosen by the platform.
				string fileToUse = null;
				if (SystemUtils.Is64Bit())
				{
					fileToUse = AssemblyUtils.GetPathRelativeToApplication(Settings.Default.IOCFinderx64);
				}
				else
				{
					fileToUse = AssemblyUtils.GetPathRelativeToApplication(Settings.Default.IOCFinderx86);
				}
				log.InfoFormat("Using '{0}' as the IOC Finder Location", fileToUse);

				// GetTempFileName creates the temp file, and ".doc" is added to its name to form
				// the output path.
				string argsDoc = GetReportDocArguments(
					iocLocation,
					sourceAudit,
					string.Format(@"{0}.doc", System.IO.Path.GetTempFileName()));

				string argsHtml = GetReportHtmlArguments(
					iocLocation,
					sourceAudit,
					Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(@"d")));

				string proxyLocation = AssemblyUtils.GetPathRelativeToApplication(Settings.Default.ProxyExecutableUtilLocation);
				log.InfoFormat(@"Using '{0}' as the Run Proxy Location", proxyLocation);

				// The description always shows the doc arguments, even when only the HTML run will
				// happen.
				this.ProgressData.Description = string.Format("Starting Process: {0} {1}", fileToUse, argsDoc);
				this.ProgressData.State = ProgressState.Running;
				OnProgress();

				// The two runs are sequential and each waits for its own RunFinished, so
				// RunFinished must be reset before each BeginProxyRun.
				if (GenerateDocReport)
				{
					this.RunFinished = false;

					ProxyExecutableUtil util = new ProxyExecutableUtil();
					util.Filename = fileToUse;
					util.Arguments = argsDoc;
					util.ProxyExecutableUtilLocation = proxyLocation;
					util.InputReceived += proxyReport_InputReceived;
					util.ProxyRunFinished += proxy_ProxyRunFinished;
					util.BeginProxyRun();

					// Once Cancelled is true, Cancel is sent once. After that the loop only sleeps
					// until the proxy reports that it has finished.
					while (!this.RunFinished)
					{
						if (this.Cancelled == true)
						{
							log.Debug(@"[MemoryzeDelegator]: Cancelled.  Attempting to Cancel Proxy");
							if (!util.Cancelled)
							{
								util.Cancel();
							}
							else
							{
								Thread.Sleep(Settings.Default.ProcessWaitTicks);
							}
						}
						else
						{
							Thread.Sleep(Settings.Default.ProcessWaitTicks);
						}
					}
					util.InputReceived -= proxyReport_InputReceived;
					util.ProxyRunFinished -= proxy_ProxyRunFinished;
					// A Win32Exception carrying the user-cancel message counts as a cancellation
					// rather than a failure. Any other exception propagates to the catch below.
					if (util.Exception != null)
					{
						if (util.Exception is System.ComponentModel.Win32Exception && util.Exception.Message.Contains(@"The operation was canceled by the user"))
						{
							this.Cancelled = true;
						}
						else
						{
							throw util.Exception;
						}
					}

					log.InfoFormat(@"{0}: IOC Finder Report Generation Completed", DateTime.Now);
					// A nonzero exit code fails the run only when it was not cancelled.
					if (util.ExitCode != 0 && !this.Cancelled)
					{
						throw new ApplicationException(string.Format("IOC Finder process exited with an Error: Error Code #{0}", util.ExitCode));
					}

				}

				if (GenerateHtmlReport)
				{
					this.RunFinished = false;

					ProxyExecutableUtil util = new ProxyExecutableUtil();
					util.Filename = fileToUse;
					util.Arguments = argsHtml;
					util.ProxyExecutableUtilLocation = proxyLocation;
					util.InputReceived += proxyReport_InputReceived;
					util.ProxyRunFinished += proxy_ProxyRunFinished;
					util.BeginProxyRun();

					while (!this.RunFinished)
					{
						if (this.Cancelled == true)
						{
							log.Debug(@"[MemoryzeDelegator]: Cancelled.  Attempting to Cancel Proxy");
							if (!util.Cancelled)
							{
								util.Cancel();
							}
							else
							{
								Thread.Sleep(Settings.Default.ProcessWaitTicks);
							}
						}
						else
						{
							Thread.Sleep(Settings.Default.ProcessWaitTicks);
						}
					}
					util.InputReceived -= proxyReport_InputReceived;
					util.ProxyRunFinished -= proxy_ProxyRunFinished;
					if (util.Exception != null)
					{
						if (util.Exception is System.ComponentModel.Win32Exception && util.Exception.Message.Contains(@"The operation was canceled by the user"))
						{
							this.Cancelled = true;
						}
						else
						{
							throw util.Exception;
						}
					}

					if (util.ExitCode != 0 && !this.Cancelled)
					{
						throw new ApplicationException(string.Format("IOC Finder process exited with an Error: Error Code #{0}", util.ExitCode));
					}

					//Validate Report that was returned
					if (this.Report == null ||
						(string.IsNullOrEmpty(this.Report.HtmlOutputLocation) && this.GenerateHtmlReport) ||
						(string.IsNullOrEmpty(this.Report.DocOutputLocation) && this.GenerateDocReport))
					{
						// The output locations are set only by ParseReportGenerationOutput from
						// the process's "Generating ... report at" lines. A missing location for a
						// requested format means the process never announced that report.
						throw new ApplicationException(string.Format("IOC Finder process did not generate the requested IOC Report properly"));
					}
					// Here the conversion runs even after a cancellation.
					this.ConvertReport(Report.HtmlOutputLocation);
					Report.ValidateHtmlOutputLocation();

					log.InfoFormat(@"{0}: IOC Finder Report Generation Completed", DateTime.Now);
				}


				// Every path that reaches here marks the progress as full, whether the run
				// completed or was cancelled.
				this.ProgressData.Description = @"IOC Finder Report Generation Completed";
				this.ProgressData.CompletedCount = this.ProgressData.TotalCount;

				if (this.Cancelled)
				{
					this.ProgressData.State = ProgressState.Cancelled;
				}
				else
				{
					this.ProgressData.State = ProgressState.Completed;
				}
				this.ProgressData.CompletionTime = DateTime.Now;
				OnProgress();
			}
			catch (Exception ex)
			{
				// Exceptions end here and are not rethrown. Callers see them only through
				// ProgressData.Exception and the Failed state.
				this.ProgressData.Description = ex.Message;
				this.ProgressData.Exception = ex;
				this.ProgressData.State = ProgressState.Failed;
				this.ProgressData.CompletionTime = DateTime.Now;
				OnProgress();
				this.Report = null;
			}
		}


		/// <summary>
		/// Works like the single-folder overload, but first copies the listed IOC files into a new
		/// folder under iocFolder. The HTML output goes to iocFolder\IOCReport, and the conversion
		/// is skipped when the run was cancelled.
		/// </summary>
		public void RunReportGeneration(List<string> iocLocations, string sourceAudit, string iocFolder, string title)
		{
			//Set the Execuatbke we want to be using


			this.ProgressData = new ProgressData()
			{
				Title = @"Running IOC Finder Report Generator",
				TotalCount = 2,
				CompletedCount = 0,
				StartTime = DateTime.Now,
				State = ProgressState.Initialized,
			};
			this.CalculateTotalProgress();
			try
			{
				this.Cancelled = false;
				this.Report = new IOCFinderReport
				{
					Created = DateTime.Now,
				};

				string fileToUse = null;
				if (SystemUtils.Is64Bit())
				{
					fileToUse = AssemblyUtils.GetPathRelativeToApplication(Settings.Default.IOCFinderx64);
				}
				else
				{
					fileToUse = AssemblyUtils.GetPathRelativeToApplication(Settings.Default.IOCFinderx86);
				}
				log.InfoFormat("Using '{0}' as the IOC Finder Location", fileToUse);


				//Create the temp directory full of iocs we are going to search for
				string iocLocation = this.CreateTempIOCsDirectoryFromList(iocLocations,iocFolder);
				// Report is created before the IOC folder exists, so its location is filled in
				// here.
				Report.IocDirectoryLocation = iocLocation;

				string argsDoc = GetReportDocArguments(
					iocLocation,
					sourceAudit,
					string.Format(@"{0}.doc", System.IO.Path.GetTempFileName()));

				string argsHtml = GetReportHtmlArguments(
					iocLocation,
					sourceAudit,
					Path.Combine(iocFolder,@"IOCReport"));





				string proxyLocation = AssemblyUtils.GetPathRelativeToApplication(Settings.Default.ProxyExecutableUtilLocation);
				log.InfoFormat(@"Using '{0}' as the Run Proxy Location", proxyLocation);

				this.ProgressData.Description = string.Format("Starting Process: {0} {1}", fileToUse, argsDoc);
				this.ProgressData.State = ProgressState.Running;
				OnProgress();

				if (GenerateDocReport)
				{
					this.RunFinished = false;

					ProxyExecutableUtil util = new ProxyExecutableUtil();
					util.Filename = fileToUse;
					util.Arguments = argsDoc;
					util.ProxyExecutableUtilLocation = proxyLocation;
					util.InputReceived += proxyReport_InputReceived;
					util.ProxyRunFinished += proxy_ProxyRunFinished;
					util.BeginProxyRun();

					while (!this.RunFinished)
					{
						if (this.Cancelled == true)
						{
							log.Debug(@"[MemoryzeDelegator]: Cancelled.  Attempting to Cancel Proxy");
							if (!util.Cancelled)
							{
								util.Cancel();
							}
							else
							{
								Thread.Sleep(Settings.Default.ProcessWaitTicks);
							}
						}
						else
						{
							Thread.Sleep(Settings.Default.ProcessWaitTicks);
						}
					}
					util.InputReceived -= proxyReport_InputReceived;
					util.ProxyRunFinished -= proxy_ProxyRunFinished;
					if (util.Exception != null)
					{
						if (util.Exception is System.ComponentModel.Win32Exception && util.Exception.Message.Contains(@"The operation was canceled by the user"))
						{
							this.Cancelled = true;
						}
						else
						{
							throw util.Exception;
						}
					}

					log.InfoFormat(@"{0}: IOC Finder Report Generation Completed", DateTime.Now);
					if (util.ExitCode != 0 && !this.Cancelled)
					{
						throw new ApplicationException(string.Format("IOC Finder process exited with an Error: Error Code #{0}", util.ExitCode));
					}

				}

				if (GenerateHtmlReport)
				{
					this.RunFinished = false;

					ProxyExecutableUtil util = new ProxyExecutableUtil();
					util.Filename = fileToUse;
					util.Arguments = argsHtml;
					util.ProxyExecutableUtilLocation = proxyLocation;
					util.InputReceived += proxyReport_InputReceived;
					util.ProxyRunFinished += proxy_ProxyRunFinished;
					util.BeginProxyRun();

					while (!this.RunFinished)
					{
						if (this.Cancelled == true)
						{
							log.Debug(@"[MemoryzeDelegator]: Cancelled.  Attempting to Cancel Proxy");
							if (!util.Cancelled)
							{
								util.Cancel();
							}
							else
							{
								Thread.Sleep(Settings.Default.ProcessWaitTicks);
							}
						}
						else
						{
							Thread.Sleep(Settings.Default.ProcessWaitTicks);
						}
					}
					util.InputReceived -= proxyReport_InputReceived;
					util.ProxyRunFinished -= proxy_ProxyRunFinished;
					if (util.Exception != null)
					{
						if (util.Exception is System.ComponentModel.Win32Exception && util.Exception.Message.Contains(@"The operation was canceled by the user"))
						{
							this.Cancelled = true;
						}
						else
						{
							throw util.Exception;
						}
					}

					if (util.ExitCode != 0 && !this.Cancelled)
					{
						throw new ApplicationException(string.Format("IOC Finder process exited with an Error: Error Code #{0}", util.ExitCode));
					}

					//Validate Report that was returned
					if (this.Report == null ||
						(string.IsNullOrEmpty(this.Report.HtmlOutputLocation) && this.GenerateHtmlReport) ||
						(string.IsNullOrEmpty(this.Report.DocOutputLocation) && this.GenerateDocReport))
					{
						throw new ApplicationException(string.Format("IOC Finder process did not generate the requested IOC Report properly"));
					}

					// Unlike the single-folder overload, a cancelled run leaves the HTML output
					// unconverted.
					if (!this.Cancelled)
					{
						this.ConvertReport(Report.HtmlOutputLocation);

						Report.ValidateHtmlOutputLocation();
					}

					log.InfoFormat(@"{0}: IOC Finder Report Generation Completed", DateTime.Now);
				}


				this.ProgressData.Description = @"IOC Finder Report Generation Completed";
				this.ProgressData.CompletedCount = this.ProgressData.TotalCount;

				if (this.Cancelled)
				{
					this.ProgressData.State = ProgressState.Cancelled;
				}
				else
				{
					this.ProgressData.State = ProgressState.Completed;
				}
				this.ProgressData.CompletionTime = DateTime.Now;
				OnProgress();
			}
			catch (Exception ex)
			{
				// Report is cleared before progress is published, so Progress handlers see a null
				// Report on failure.
				this.Report = null;
				this.ProgressData.Description = ex.Message;
				this.ProgressData.Exception = ex;
				this.ProgressData.State = ProgressState.Failed;
				this.ProgressData.CompletionTime = DateTime.Now;
				OnProgress();
			}
		}


		/// <summary>
		/// May be raised on the proxy's thread. It only flips the flag that the blocking wait loop
		/// reads.
		/// </summary>
		private void proxy_ProxyRunFinished(object sender, System.EventArgs e)
		{
			this.RunFinished = true;
		}

		/// <summary>
		/// Output that arrives before ProgressData exists, or with args that are not
		/// ValueEventArgs, is ignored.
		/// </summary>
		private void proxyReport_InputReceived(object sender, System.EventArgs e)
		{
			if (this.ProgressData == null)
			{
				return;
			}
			ValueEventArgs args = e as ValueEventArgs;
			if (args == null)
			{
				return;
			}
			ParseReportGenerationOutput(args.Value as string);
		}

		/// <summary>
		/// Each output line is tested against every regex independently, so one line can update
		/// several fields. The line always becomes the progress description and raises Progress,
		/// even when Report is null.
		/// </summary>
		protected virtual void ParseReportGenerationOutput(string output)
		{
			if (string.IsNullOrEmpty(output) || this.ProgressData == null)
			{
				return;
			}
			// The report fields below are updated only while a run has a Report.
			if (this.Report != null)
			{
				Match iocCountMatch = iocCountRegex.Match(output);
				if (iocCountMatch.Success)
				{
					Group g = iocCountMatch.Groups["count"];
					string iocCount = g.Value;
					this.Report.IOCCountString = iocCount;
				}

				Match bundleCountMatch = bundleCountRegex.Match(output);
				if (bundleCountMatch.Success)
				{
					Group g = bundleCountMatch.Groups["count"];
					string bundleCount = g.Value;
					// Only the first bundle count is kept. That first value also triggers the only
					// recount of TotalCount during a run.
					if (string.IsNullOrEmpty(this.Report.BundleCountString))
					{
						Report.BundleCountString = bundleCount;
						this.CalculateTotalProgress();
					}
				}

				// CompletedCount grows by one per "Searched" line and is not capped at TotalCount
				// here.
				Match match = searchregex.Match(output);
				if (match.Success)
				{
					this.ProgressData.CompletedCount = this.ProgressData.CompletedCount + 1;
				}
				// Any line with three commas becomes a hit summary, including lines that are not
				// hit records.
				Match hitMatch = hitregex.Match(output);
				if (hitMatch.Success)
				{
					Group dateGroup = hitMatch.Groups["date"];
					string dateString = dateGroup.Value;
					Group hostGroup = hitMatch.Groups["host"];
					string hostString = hostGroup.Value;
					Group pathGroup = hitMatch.Groups["path"];
					string pathString = pathGroup.Value;
					Group countGroup = hitMatch.Groups["count"];
					string countString = countGroup.Value;

					IOCHitSummary summ = new IOCHitSummary()
											 {
												 DateString = dateString,
												 IocPath = pathString,
												 Hostname = hostString,
												 CountString = countString,
											 };
					Report.AddSummary(summ);

				}
				{
					// When the path is announced more than once, the later line overwrites the
					// earlier one.
					Match dm = docregex.Match(output);
					if (dm.Success)
					{
						Group g = dm.Groups["path"];
						string docLocation = g.Value;
						this.Report.DocOutputLocation = docLocation;
					}
					Match hm = htmlregex.Match(output);
					if (hm.Success)
					{
						Group g = hm.Groups["path"];
						string htmlLocation = g.Value;
						this.Report.HtmlOutputLocation = htmlLocation;
					}

				}
			}

			// Progress is raised for every line that has text.
			this.ProgressData.Description = output;
			OnProgress();
		}

		/// <summary>
		/// Allows 20 steps per enabled format, multiplies by the bundle count when Report has one,
		/// and adds 2. For example, with both formats on and 3 bundles the total is 2*20*3+2 = 122.
		/// A bundle count of 0 leaves only the final 2.
		/// </summary>
		private void CalculateTotalProgress()
		{
			int totalCount = 0;
			//iocs = 20 & bundles = 20
			int temp = 0;
			if (this.GenerateDocReport)
			{
				temp++;
			}
			if (this.GenerateHtmlReport)
			{
				temp++;
			}
			totalCount = temp*20;
			// A negative BundleCount skips the multiplication and keeps the plain per-format
			// total.
			if (this.Report != null && this.Report.BundleCount >= 0)
			{
				totalCount = totalCount*this.Report.BundleCount;
			}

			//+2 for know before and after stuffs
			totalCount = totalCount + 2;

			if (this.ProgressData != null)
			{
				this.ProgressData.TotalCount = totalCount;
				OnProgress();
			}
		}

		/// <summary>
		/// Builds the finder's "report" command line for doc output. All three paths are quoted and
		/// made absolute against the current directory.
		/// </summary>
		protected virtual string GetReportDocArguments(string iocs, string sourcedata, string output)
		{
			return string.Format(
				@"report -i ""{0}"" -s ""{1}"" -t doc -o ""{2}""",
				Path.GetFullPath(iocs),
				Path.GetFullPath(sourcedata),
				Path.GetFullPath(output));
		}

		protected virtual string GetReportHtmlArguments(string iocs, string sourcedata, string output)
		{
			return string.Format(
				@"report -i ""{0}"" -s ""{1}"" -t html -o ""{2}""",
				Path.GetFullPath(iocs),
				Path.GetFullPath(sourcedata),
				Path.GetFullPath(output));
		}

		/// <summary>
		/// Creates a fresh folder under iocFolder and copies each listed IOC file into it by file
		/// name, returning the folder path. Files with the same name overwrite each other.
		/// </summary>
		protected virtual string CreateTempIOCsDirectoryFromList(List<string> iocs,string iocFolder)
		{
			string value = Path.Combine(iocFolder, @"SourceIOCs");
			int i = 0;
			// The counter is appended to the already-extended name, so the tried names are
			// SourceIOCs, SourceIOCs0, SourceIOCs01, SourceIOCs012 and so on.
			while (Directory.Exists(value))
			{
				value = string.Format(@"{0}{1}",value,i++);
			}
			Directory.CreateDirectory(value);

			foreach (string ioc in iocs)
			{
				// Combine joins with the platform's separator: "\\" on Windows, as before, and "/" under Mono,
				// where a "\\" would become part of the file name beside the folder.
				File.Copy(Path.GetFullPath(ioc), Path.GetFullPath(Path.Combine(value, Path.GetFileName(ioc))), true);
			}
			return value;
		}
		#region INotifyPropertyChanging Members
		public event ProgressEventHandler Progress;
		public ProgressData ProgressData
		{
			get { return progressData; }
			set
			{
				if (value != this.progressData)
				{
					OnPropertyChanging(@"ProgressData");
					this.progressData = value;
					OnPropertyChanged(@"ProgressData");
				}
			}
		}
		/// <summary>
		/// Publishes the current ProgressData.
		/// </summary>
		protected virtual void OnProgress()
		{
			OnProgress(this.ProgressData);
		}

		protected virtual void OnProgress(ProgressData progressData)
		{
			// The handler is copied to a local first, so an unsubscribe between the null check and
			// the call cannot leave a null delegate.
			ProgressEventHandler progress = this.Progress;
			if (progress != null)
			{
				progress(this, new ProgressEventArgs(progressData));
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;
		protected virtual void OnPropertyChanging(string property)
		{
			PropertyChangingEventHandler change = this.PropertyChanging;
			if (change != null)
			{
				change(this, new PropertyChangingEventArgs(property));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string property)
		{
			PropertyChangedEventHandler push = this.PropertyChanged;
			if (push != null)
			{
				push(this, new PropertyChangedEventArgs(property));
			}
		}
		#endregion
	}
}
