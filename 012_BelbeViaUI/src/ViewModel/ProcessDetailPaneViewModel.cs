/*
 * Loads one process's details for display when its ID is set. A change of ID triggers a query of
 * the Processes table, and the first matching row fills the name, PIDs, user, path, arguments and
 * SID properties. A second query by the parent PID fills the parent's name. All properties raise
 * change notifications, but only ID checks for an actual change first, so the load runs only when
 * the ID differs.
 */
using System;
using System.Data;
using BelbeVia.Data;


namespace BelbeVia.UI.ViewModel
{
	public class ProcessDetailPaneViewModel : UserViewModel
	{
		#region Bound Properties

		private long id;

		public long ID
		{
			get { return id; }

			set
			{
				if (id != value)
				{
					OnPropertyChanging("ID");
					id = value;
					OnPropertyChanged("ID");
				}
			}
		}


		private string processName;

		public string ProcessName
		{
			get
			{
				return processName;
			}

			set
			{
				// Unlike ID, this setter and the ones below notify even when the value is
				// unchanged.
				OnPropertyChanging("ProcessName");
				processName = value;
				OnPropertyChanged("ProcessName");
			}
		}

		private int processPid;

		public int ProcessPid
		{
			get
			{
				return processPid;
			}

			set
			{
				OnPropertyChanging("ProcessPid");
				processPid = value;
				OnPropertyChanged("ProcessPid");
			}
		}

		private string parentProcessName;

		public string ParentProcessName
		{
			get
			{
				return parentProcessName;
			}

			set
			{
				OnPropertyChanging("ParentProcessName");
				parentProcessName = value;
				OnPropertyChanged("ParentProcessName");
			}
		}

		private int parentProcessPid;

		public int ParentProcessPid
		{
			get
			{
				return parentProcessPid;
			}

			set
			{
				OnPropertyChanging("ParentProcessPid");
				parentProcessPid = value;
				OnPropertyChanged("ParentProcessPid");
			}
		}

		private string username;

		public string Username
		{
			get
			{
				return username;
			}

			set
			{
				OnPropertyChanging("Username");
				username = value;
				OnPropertyChanged("Username");
			}
		}

		private string path;

		public string Path
		{
			get
			{
				return path;
			}

			set
			{
				OnPropertyChanging("Path");
				path = value;
				OnPropertyChanged("Path");
			}
		}

		private string arguments;

		public string Arguments
		{
			get
			{
				return arguments;
			}

			set
			{
				OnPropertyChanging("Arguments");
				arguments = value;
				OnPropertyChanged("Arguments");
			}
		}

		private string sid;

		public string Sid
		{
			get
			{
				return sid;
			}

			set
			{
				OnPropertyChanging("Sid");
				sid = value;
				OnPropertyChanged("Sid");
			}
		}

		#endregion


		#region Internal Methods

		protected override void OnPropertyChanged(string property)
		{
			// The base notification for ID is raised before the details are loaded.
			base.OnPropertyChanged(property);

			switch (property)
			{
				case "ID":
					UpdateProcessDetails();
					break;
			}
		}

		protected virtual void UpdateProcessDetails()
		{
			// Throws when no open database is reachable through the current session.
			if ((Manager       == null)        ||
			    (Manager.CurrentSession == null) ||
			    (Manager.CurrentSession.Database == null) ||
			    !Manager.CurrentSession.Database.IsOpen)
			{
				throw new ApplicationException("Database in null or not open");
			}

			// Zero is rejected, so changing ID back to zero throws from inside the setter.
			if (ID == 0)
			{
				throw new ApplicationException("ID can not be zero");
			}

			var query = @"SELECT * FROM Processes WHERE ID = @ID";

			// The ID is passed as its decimal string.
			var dataSet = Manager.CurrentSession.Database.ExecuteQuery
				(
				query,
				new QueryParameter("@ID", ID.ToString())
				);

			// Only the first row is used; with no row, every property keeps its previous value.
			if ((dataSet.Tables != null) &&
			    (dataSet.Tables.Count > 0) &&
			    (dataSet.Tables[0].Rows.Count > 0))
			{
				var res = dataSet.Tables[0].Rows[0];

				int pid;

				// When Pid does not parse, ProcessPid keeps its previous value, while pid is 0 and
				// is what the name shows.
				if (int.TryParse(res["Pid"].ToString(), out pid))
				{
					ProcessPid = pid;
				}

				// For example, Name "svchost.exe" with Pid 1234 gives "svchost.exe (1234)".
				ProcessName = string.Format("{0} ({1})", (string)res["Name"], pid);
				
				int parentPid;
				if (int.TryParse(res["ParentPid"].ToString(), out parentPid))
				{
					ParentProcessPid = parentPid;
				}
				
				// The "as string" casts turn DBNull into null.
				Username            = res["Username"] as string;
				Path                = res["Path"]     as string;
				Arguments           = res["Arguments"] as string;
				Sid                 = res["Sid"]      as string;

				var queryRelatedName = @"SELECT * FROM Processes WHERE Pid = @Pid";

				// Looks up the parent through the ParentProcessPid property, which keeps its
				// previous value when ParentPid does not parse; the first matching row supplies
				// the name.
				var parentResult = Manager.CurrentSession.Database.ExecuteQuery
					(
					queryRelatedName,
					new QueryParameter("@Pid", ParentProcessPid.ToString())
					);
				if ((parentResult.Tables != null) &&
					(parentResult.Tables.Count > 0) &&
					(parentResult.Tables[0].Rows.Count > 0))
				{
					var parentRes = parentResult.Tables[0].Rows[0];

					// Formatted like ProcessName with the parsed parent PID; when no parent row is
					// found, ParentProcessName keeps its previous value.
					ParentProcessName = string.Format("{0} ({1})", (string)parentRes["Name"], parentPid); 
				} 
			}
		}

		#endregion
	}
}
