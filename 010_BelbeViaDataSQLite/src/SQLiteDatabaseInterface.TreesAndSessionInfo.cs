/*
 * Builds three derived tables from analysis data already stored in SQLite, then manages the
 * single-row AnalysisSessionInfo settings and host rows through cached commands. The device tree
 * and the process hierarchy are each written in pre-order: every row carries a Depth, and its
 * descendants follow it directly. A HasChildren flag is set afterwards by row ID, and that ID
 * comes from a counter (CurrentDeviceTreeID, CurrentHierarchicalProcessID) that is reset to 0
 * before each build. Driver hooks get one HookTrustStatus row each, based on signature flags and
 * how many hooks share the hooked module. The session setters fill parameters on lazily created
 * SQLiteCommand objects and write to the row with ID 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.Data;
using BelbeVia.Data;
using log4net;
using BelbeVia;

namespace BelbeVia.Data.SQLite
{
    public partial class SQLiteDatabaseInterface : IDatabaseInterface
    {
		#region Methods

		/// <summary>
		/// Generates the driver tree.
		/// </summary>
		void CreateDeviceTree()
		{
			// Every builder, recursive helper and insert helper repeats this open check, so a
			// closed database fails before any query runs.
			if (!IsOpen || Connection == null)
				throw new ApplicationException("Please open the database before attempting to Generate Driver Tree");

			// Drivers are read in name order, so the tree's top-level DRV rows appear
			// alphabetically.
			const string driversQuery =
				"SELECT dvr.* " +
				"FROM DriverItems dvr " +				
				"ORDER BY DriverName ASC;";
			const string deviceItemsQuery =
				"SELECT dev.* " +
				"FROM DeviceItems dev " +
				"WHERE dev.DriverId = @id;";			

			// The dataset is disposed when the loop ends; the nested per-driver device queries
			// open their own datasets inside it.
			using (DataSet drvrsDataset = ExecuteQuery(driversQuery))
			{
				if (drvrsDataset == null || drvrsDataset.Tables == null || drvrsDataset.Tables.Count <= 0)
					throw new ApplicationException("Query did not return the expected results");

				// Resetting the counter to 0 means the first inserted row gets ID 1. This only
				// matches the table's own IDs if DeviceTree is empty when the build starts.
				CurrentDeviceTreeID = 0;
				foreach (DataRow driverRow in drvrsDataset.Tables[0].Rows)
				{
					// ID is read with a hard Int64 cast, which is how SQLite returns INTEGER
					// columns; a DBNull here would throw InvalidCastException.
					long driverId = (Int64)driverRow["ID"];
					var driverName = (driverRow["DriverName"] as string);
					// The "as bool?" cast turns DBNull into null, so a driver with no recorded
					// signature flags stays at trust Unknown.
					var driverSigExists = driverRow["SignatureExists"] as bool?;
					var driverSigVerified = driverRow["SignatureVerified"] as bool?;
					var driverCertIssuer = driverRow["CertificateIssuer"];
					var driverAddr = driverRow["DriverObjectAddress"];

                    DriverTrustStatus trust = DriverTrustStatus.Unknown;

                    // Trust becomes DigitallySignedAndVerified only when both flags are present
                    // and true. For example, SignatureExists=true with SignatureVerified=false
                    // stays Unknown.
                    if (driverSigExists.HasValue && (bool)driverSigExists.Value && driverSigVerified.HasValue && (bool)driverSigVerified.Value)
                    {
                        trust = DriverTrustStatus.DigitallySignedAndVerified;
                    }

                    // A driver is a depth-0 row with a null DeviceId. Its returned row ID is kept
                    // so the HasChildren flag can be set once its devices are known.
                    long driverItemRowId = AddDeviceTreeItem(0, driverId, null, DeviceType.DRV.ToString(), trust, driverName);

					bool hasChildren = false;

					// One query runs per driver, fetching every device whose DriverId points back
					// at this driver.
					using (DataSet deviceDataset = ExecuteQuery(deviceItemsQuery,
						new QueryParameter("@id", driverId)))
					{
						if (deviceDataset == null || deviceDataset.Tables == null || deviceDataset.Tables.Count <= 0)
							throw new ApplicationException("Query did not return the expected results");

						foreach (DataRow deviceItemRow in deviceDataset.Tables[0].Rows)
						{
							long deviceId = (Int64)deviceItemRow["ID"];
							var deviceName = (deviceItemRow["DeviceName"] as string);
							var deviceObj = deviceItemRow["DeviceObject"];
							var attachedDeviceName = (deviceItemRow["AttachedDeviceName"] as string);
							var attachedDeviceObj = (deviceItemRow["AttachedDeviceObject"] as long?);
							var attachedDriverName = (deviceItemRow["AttachedDriverName"] as string);

							// Devices with a null or empty name are stored as "(unnamed)" so the
							// tree row always has a display name.
							string name = string.IsNullOrEmpty(deviceName) ? "(unnamed)" : deviceName;
							// Device rows sit at depth 1 and inherit their driver's trust status
							// rather than having one of their own.
							long deviceItemRowId = AddDeviceTreeItem(1, driverId, deviceId, DeviceType.DEV.ToString(), trust, name);
							hasChildren = true;

							// A device with an attached device name or attached driver name starts
							// a chain that is followed from depth 2 downwards.
							if (!string.IsNullOrEmpty(attachedDeviceName) || !string.IsNullOrEmpty(attachedDriverName))
							{
								RecurseAttachedDevice(attachedDeviceName, attachedDriverName, attachedDeviceObj, 2);
								// The device row is flagged after the recursive call returns,
								// whatever that call inserted.
								SetDeviceTreeHasChildren(deviceItemRowId);
							}
						}
					}
					// The driver is flagged only if at least one device row was inserted beneath
					// it.
					if (hasChildren)
					{
						SetDeviceTreeHasChildren(driverItemRowId);
					}
				}
			}
		}

		/// <summary>
		/// Follows one attachment link. It finds drivers named attachedDriver, then adds only the
		/// device whose DeviceObject equals attachedDeviceObject. For example, if device D1 reports
		/// attached object 16 owned by driver B, and B has devices with objects 16 and 32, only the
		/// one with 16 becomes an ATT row at the given depth. A null attachedDeviceObject matches
		/// nothing, so no row is added.
		/// </summary>
		void RecurseAttachedDevice(string attachedDevice, string attachedDriver, long? attachedDeviceObject, int depth)
		{
			if (!IsOpen || Connection == null)
				throw new ApplicationException("Please open the database before attempting to Generate Driver Tree");

			const string driversQuery = 
				"SELECT dvr.* " +
				"FROM DriverItems dvr " +			
				"WHERE dvr.DriverName = @name;";
			const string deviceItemsQuery =
				"SELECT dev.* " +
				"FROM DeviceItems dev " +				
				"WHERE dev.DriverId = @id;";
			
			using (DataSet drvrsDataset = ExecuteQuery(driversQuery,
					new QueryParameter("@name", attachedDriver)))
			{
				if (drvrsDataset == null || drvrsDataset.Tables == null || drvrsDataset.Tables.Count <= 0)
					throw new ApplicationException("Query did not return the expected results");

				// Several drivers can share a name; each one's devices are scanned for the
				// matching object.
				foreach (DataRow driverRow in drvrsDataset.Tables[0].Rows)
				{
					long driverId = (Int64)driverRow["ID"];
					var driverSigExists = driverRow["SignatureExists"] as bool?;
					var driverSigVerified = driverRow["SignatureVerified"] as bool?;
					var driverCertIssuer = driverRow["CertificateIssuer"];

                    DriverTrustStatus trust = DriverTrustStatus.Unknown;

                    if (driverSigExists.HasValue && (bool)driverSigExists.Value && driverSigVerified.HasValue && (bool)driverSigVerified.Value)
                    {
                        trust = DriverTrustStatus.DigitallySignedAndVerified;
                    }	

					using (DataSet deviceDataset = ExecuteQuery(deviceItemsQuery,
						new QueryParameter("@id", driverId)))
					{
						if (deviceDataset == null || deviceDataset.Tables == null || deviceDataset.Tables.Count <= 0)
							throw new ApplicationException("Query did not return the expected results");

						foreach (DataRow deviceItemRow in deviceDataset.Tables[0].Rows)
						{
							long deviceId = (Int64)deviceItemRow["ID"];
							var deviceName = (deviceItemRow["DeviceName"] as string);
							var deviceObj = (deviceItemRow["DeviceObject"] as long?);
							var attachedToDeviceName = deviceItemRow["AttachedToDeviceName"];
							var attachedToDriverName = deviceItemRow["AttachedToDriverName"];
							var attachedDeviceName = (deviceItemRow["AttachedDeviceName"] as string);
							var attachedDeviceObj = (deviceItemRow["AttachedDeviceObject"] as long?);
							var attachedDriverName = (deviceItemRow["AttachedDriverName"] as string);

							// The match is on the device object value, not on the device name
							// passed in as attachedDevice.
							if (deviceObj.HasValue && attachedDeviceObject.HasValue && deviceObj.Value == attachedDeviceObject.Value)
							{
								// An unnamed attached device is labelled with its driver name, for
								// example "(unnamed) - B", so that repeated unnamed entries can
								// still be told apart.
								string name = string.IsNullOrEmpty(deviceName) ? 
									string.Format("(unnamed) - {0}", attachedDriver) : deviceName;
								long deviceItemRowId = AddDeviceTreeItem(depth, driverId, deviceId, DeviceType.ATT.ToString(), trust, name);

								if (!string.IsNullOrEmpty(attachedDeviceName) || !string.IsNullOrEmpty(attachedDriverName))
								{
									// The attachment chain continues one level deeper and stops
									// when a matched device reports neither an attached device
									// name nor an attached driver name.
									RecurseAttachedDevice(attachedDeviceName, attachedDriverName, attachedDeviceObj, depth + 1);
									SetDeviceTreeHasChildren(deviceItemRowId);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Inserts one DeviceTree row and returns the predicted row ID. SetDeviceTreeHasChildren
		/// later uses that value as the row's ID.
		/// </summary>
		long AddDeviceTreeItem(long depth, long? driverId, long? deviceId, string deviceType, DriverTrustStatus trust, string name)
		{
			if (!IsOpen || Connection == null)
				throw new ApplicationException("Please open the database before attempting to Build Device Tree Table");

			// The counter is incremented before the insert. After three calls following a reset,
			// the rows are predicted to have IDs 1, 2 and 3.
			long lastRow = CurrentDeviceTreeID = CurrentDeviceTreeID + 1;

			string query =
				"INSERT INTO DeviceTree ( " +
					"Depth, " +
					"DriverId, " +
					"DeviceId, " +
					"DeviceType, " +
					"TrustStatus, " +
					"Name ) " +
					"VALUES ( " +
					"@depth, " +
					"@driverid, " +
					"@deviceid, " +
					"@devicetype, " +
					"@truststatus, " +
					"@name );";
			// Enum values are stored by name (for example "DRV" or "DigitallySignedAndVerified"),
			// not as numbers.
			ExecuteNonQuery(query,
				new QueryParameter("@depth", depth),
				new QueryParameter("@driverid", driverId),
				new QueryParameter("@deviceid", deviceId),
				new QueryParameter("@devicetype", deviceType),
				new QueryParameter("@truststatus", trust.ToString()),
				new QueryParameter("@name", name));

			return lastRow;
		}

		/// <summary>
		/// HasChildren is only ever set to true here; rows that never get this update keep whatever
		/// default the table gives them.
		/// </summary>
		void SetDeviceTreeHasChildren(long id)
		{
			if (!IsOpen || Connection == null)
				throw new ApplicationException("Please open the database before attempting to Build Device Tree Table");

			string query =
				"UPDATE DeviceTree " +
				"SET HasChildren = @haschildren " +
				"WHERE ID = @id;";
			ExecuteNonQuery(query, 
				new QueryParameter("@haschildren", true),
				new QueryParameter("@id", id));
		}



		/// <summary>
		/// Generates the hook trust status.
		/// </summary>
		void CreateHookTrustStatus()
		{
			if (!IsOpen || Connection == null)
				throw new ApplicationException("Please open the database before attempting to Generate Hook Trust Status");

			// Only hooks described as 'Driver' get a status, and each one gets exactly one
			// HookTrustStatus row.
			const string hooksQuery =
				"SELECT h.* " +
				"FROM Hooks h " +
				"WHERE h.HookDescription = 'Driver';";

			using (DataSet dataset = ExecuteQuery(hooksQuery))
			{
				if (dataset == null || dataset.Tables == null || dataset.Tables.Count <= 0)
					throw new ApplicationException("Query did not return the expected results");

                foreach (DataRow hookRow in dataset.Tables[0].Rows)
				{
					long hookId = (Int64)hookRow["ID"];
					var hookedModule = (hookRow["HookedModule"] as string);
					var hookingModule = (hookRow["HookingModule"] as string);
					var hookingSigExists = hookRow["HookingSignatureExists"] as bool?;
					var hookingSigVerified = hookRow["HookingSignatureVerified"] as bool?;
					var hookingCertIssuer = hookRow["HookingCertificateIssuer"];

					// A hook with no hooking module is Untrusted, whatever its signature flags
					// say.
					if (string.IsNullOrEmpty(hookingModule))
					{
						AddHookTrustStatus(HookTrustStatus.Untrusted, hookId);
						continue;
					}

					// Modules hooked fewer times than the configured threshold require a signed
					// and verified hooking module; anything else is Untrusted. For example, with a
					// threshold of 5, a module hooked 2 times by an unsigned driver is Untrusted.
					if (CountDriverHooks(hookedModule) < Properties.Settings.Default.DriverHookCountTrustThreshold)
					{
						// The empty branch lets signed and verified hooks fall through to the
						// check below, which gives them DigitallySignedAndVerified.
						if (hookingSigExists != null && (bool)hookingSigExists == true &&
							hookingSigVerified != null && (bool)hookingSigVerified == true)
						{
						}
						else
						{
							AddHookTrustStatus(HookTrustStatus.Untrusted, hookId);
							continue;
						}
					}

					// When the count reaches the threshold or more, signed and verified hooks are
					// trusted, and all the rest fall through to Unknown.
					if (hookingSigExists != null && (bool)hookingSigExists == true &&
						hookingSigVerified != null && (bool)hookingSigVerified == true)
					{
						AddHookTrustStatus(HookTrustStatus.DigitallySignedAndVerified, hookId);
							continue;
					}
					
					// Unknown is reached only by a hook whose module count is at or above the
					// threshold and whose hooking module lacks a verified signature.
					AddHookTrustStatus(HookTrustStatus.Unknown, hookId);
				}
			}
		}

		/// <summary>
		/// Counts the driver hooks on one hooked module. This runs once per hook row, so a module
		/// with many hooks is counted once for each of them.
		/// </summary>
		int CountDriverHooks(string hookedModule)
		{
			if (!IsOpen || Connection == null)
				throw new ApplicationException("Please open the database before attempting to Generate Hook Trust Status");

			const string hooksQuery =
				"SELECT Count(*) " +
				"FROM Hooks h " +
				"WHERE h.HookDescription = 'Driver' " + 
				"AND h.HookedModule = @module;";

			object result = ExecuteScalar(hooksQuery,
				new QueryParameter("@module", hookedModule));

			// SQLite's COUNT(*) comes back as Int64; it is unboxed first and then narrowed to int
			// for the threshold comparison.
			long count = (Int64)result;
			return (int)count;
		}

		void AddHookTrustStatus(HookTrustStatus status, long hookId)
		{
			if (!IsOpen || Connection == null)
				throw new ApplicationException("Please open the database before attempting to Build Hierarchical Processes Table");

			string query =
				"INSERT INTO HookTrustStatus ( " +
					"TrustStatus, " +
					"HookId) " +
					"VALUES ( " +
					"@truststatus, " +
					"@hookid );";
			ExecuteNonQuery(query,
				new QueryParameter("@truststatus", status.ToString()),
				new QueryParameter("@hookid", hookId));
		}



		/// <summary>
		/// Generates Hierarchical processes.
		/// </summary>
		void CreateHierarchicalProcesses()
		{
			// The counter restarts at 0, so the first process row gets ID 1. This matches the
			// table's IDs only if HierarchicalProcesses starts empty.
			CurrentHierarchicalProcessID = 0;
			var processes = new List<HierarchicalProcessStub>();

			// Only the ID and the two pid columns are loaded. Ordering by Pid fixes the order in
			// which siblings and roots are written.
			const string processesQuery =
				"SELECT p.ID, p.Pid, p.ParentPid " +
				"FROM Processes p " +
				"ORDER BY p.Pid ASC;";
			using (DataSet dataset = ExecuteQuery(processesQuery))
			{
				if (dataset == null || dataset.Tables == null || dataset.Tables.Count <= 0)
					throw new ApplicationException("Query did not return the expected results");

				foreach (DataRow row in dataset.Tables[0].Rows)
				{
					long procId = (Int64)row["ID"];
					long? pid = (row["Pid"] as long?);
					// A DBNull ParentPid becomes null, and a null ParentPid never equals the root
					// value 0.
					long? parentPid = (row["ParentPid"] as long?);

					processes.Add(new HierarchicalProcessStub
					{
						Id = procId,
						Pid = pid,
						ParentPid = parentPid
					});
				}
			}

			// An empty process list still reaches the recursion, which then inserts nothing.
			if (processes != null && processes.Count >= 0)
			{
				RecurseProcessesHierarchically(processes, null, 0);
			}
		}

		/// <summary>
		/// Writes the children of parent in pre-order and returns whether any were written. The
		/// root call passes a null parent and matches ParentPid 0. For example, with pid 4 (parent
		/// 0), 100 (parent 4) and 200 (parent 999, not present), the rows are 4 at depth 0, 100 at
		/// depth 1, then 200 at depth 0.
		/// </summary>
		bool RecurseProcessesHierarchically(List<HierarchicalProcessStub> processes, HierarchicalProcessStub parent, long depth)
		{
			bool hasChildren = false;

			// A null parent means the top level, where processes whose ParentPid is 0 are the
			// roots.
			long? parentPid = 0;
			if (parent != null)
			{
				parentPid = parent.Pid;
			}

			foreach (var process in processes)
			{
				// Both sides are long?, so a null ParentPid never equals the root value 0.
				// A process that is its own parent gets no children here, so it does not match
				// itself again and ParentPid-0 processes stay at the root only.
				if (process.ParentPid == parentPid && (parent == null || parent.Pid != parent.ParentPid))
				{
					// The row is inserted before its children are searched, so its predicted ID is
					// known when HasChildren needs to be set.
					long rowId = AddHierarchicalProcess(depth, process.Id);
					bool childHasChildren = RecurseProcessesHierarchically(processes, process, depth + 1);
					if (childHasChildren)
					{
						SetHierarchicalProcessHasChildren(rowId);
					}
					hasChildren = true;
				}
				else if (parent == null)
				{
					// Find scans the whole list, so each root-level check is linear and the whole
					// pass grows with the square of the process count.
					var parentexists = processes.Find(
						proc => proc.Pid == process.ParentPid
					);
					if (parentexists == null)
					{
						long rowId = AddHierarchicalProcess(depth, process.Id);
						bool childHasChildren = RecurseProcessesHierarchically(processes, process, depth + 1);
						if (childHasChildren)
						{
							SetHierarchicalProcessHasChildren(rowId);
						}
						hasChildren = true;
					}
				}
			}

			return hasChildren;
		}

		void SetHierarchicalProcessHasChildren(long id)
		{
			if (!IsOpen || Connection == null)
				throw new ApplicationException("Please open the database before attempting to Build Hierarchical Processes Table");

			string query =
				"UPDATE HierarchicalProcesses " +
				"SET HasChildren = @haschildren " +
				"WHERE ID = @id;";
			ExecuteNonQuery(query,
				new QueryParameter("@haschildren", true),
				new QueryParameter("@id", id));
		}

		/// <summary>
		/// Inserts one HierarchicalProcesses row that refers to a Processes row by its ID (not its
		/// pid), and returns the counter value as the row's predicted ID.
		/// </summary>
		long AddHierarchicalProcess(long depth, long procID)
		{
			if (!IsOpen || Connection == null)
				throw new ApplicationException("Please open the database before attempting to Build Hierarchical Processes Table");

			long lastRow = CurrentHierarchicalProcessID = CurrentHierarchicalProcessID + 1;

			string query =
				"INSERT INTO HierarchicalProcesses ( " +
				"Depth, " +
				"ProcessId ) " +
				"VALUES ( " +
				"@depth, " +
				"@processid );";
			ExecuteNonQuery(query,
				new QueryParameter("@depth", depth),
				new QueryParameter("@processid", procID));

			return lastRow;
		}



		/// <summary>
		/// The first read of this or any of the session command properties below builds all eleven
		/// session commands at once; later reads reuse the cached objects.
		/// </summary>
		SQLiteCommand InsertVersionCommand
		{
			get
			{
				if (insertVersionCommand == null)
					InitializeInsertVersionCommand();
				return insertVersionCommand;
			}
		}

		public SQLiteCommand UpdateVersionCommand
		{
			get
			{
				if (updateVersionCommand == null)
					InitializeInsertVersionCommand();
				return updateVersionCommand;
			}
		}

		SQLiteCommand UpdateSessionVersionCommand
		{
			get
			{
				if (updateSessionVersionCommand == null)
					InitializeInsertVersionCommand();
				return updateSessionVersionCommand;
			}
		}

		/// <summary>
		/// The ALTER TABLE commands have no parameters and are simply executed as they are.
		/// </summary>
		SQLiteCommand AddSessionVersionCommand
		{
			get
			{
				if (addSessionVersionCommand == null)
					InitializeInsertVersionCommand();
				return addSessionVersionCommand;
			}
		}

		SQLiteCommand UpdateAuditLocationCommand
        {
			get
			{
				if (updateAuditLocationCommand == null)
					InitializeInsertVersionCommand();
				return updateAuditLocationCommand;
			}
		}

		SQLiteCommand AddAuditLocationCommand
		{
			get
			{
				if (addAuditLocationCommand == null)
					InitializeInsertVersionCommand();
				return addAuditLocationCommand;
			}
		}

		SQLiteCommand UpdateDigSigsAvailableCommand
		{
			get
			{
				if (updateDigSigsAvailableCommand == null)
					InitializeInsertVersionCommand();
				return updateDigSigsAvailableCommand;
			}
		}

		SQLiteCommand UpdateBatchResultPathCommand
		{
			get
			{
				if (updateBatchResultPathCommand == null)
					InitializeInsertVersionCommand();
				return updateBatchResultPathCommand;
			}
		}

		SQLiteCommand UpdateMemoryImageLocationCommand
		{
			get
			{
				if (updateMemoryImageLocationCommand == null)
					InitializeInsertVersionCommand();
				return updateMemoryImageLocationCommand;
			}
		}
		
		SQLiteCommand UpdateAuditHashCommand
		{
			get
			{
				if (updateAuditHashCommand == null)
					InitializeInsertVersionCommand();
				return updateAuditHashCommand;
			}
		}

		SQLiteCommand UpdateAcquisitionLocationCommand
        {
			get
			{
				if (updateAcquisitionLocationCommand == null)
					InitializeInsertVersionCommand();
				return updateAcquisitionLocationCommand;
			}
		}

		/// <summary>
		/// If Connection is null it returns without assigning anything, so the property that called
		/// it returns null.
		/// </summary>
		void InitializeInsertVersionCommand()
		{
			if (Connection == null)
				return;

			SQLiteCommand insertCmd = Connection.CreateCommand();
			insertCmd.CommandText =
				"INSERT INTO AnalysisSessionInfo( Version ) VALUES ( @version );";
			// Parameters are created without values; each setter assigns them by name right before
			// every execution.
			insertCmd.Parameters.Add(new SQLiteParameter("@version"));


			SQLiteCommand updateCmd = Connection.CreateCommand();
			updateCmd.CommandText =
				"Update AnalysisSessionInfo SET Version = @version WHERE ID = @id;";
			updateCmd.Parameters.Add(new SQLiteParameter("@id"));
			updateCmd.Parameters.Add(new SQLiteParameter("@version"));


			SQLiteCommand updateSessionVersionCmd = Connection.CreateCommand();
			updateSessionVersionCmd.CommandText =
				"Update AnalysisSessionInfo SET SessionVersion = @sessionversion WHERE ID = @id;";
			updateSessionVersionCmd.Parameters.Add(new SQLiteParameter("@id"));
			updateSessionVersionCmd.Parameters.Add(new SQLiteParameter("@sessionversion"));


			SQLiteCommand updateAuditLocationCmd = Connection.CreateCommand();
			updateAuditLocationCmd.CommandText =
				"Update AnalysisSessionInfo SET AuditLocation = @auditlocation WHERE ID = @id;";
			updateAuditLocationCmd.Parameters.Add(new SQLiteParameter("@id"));
			updateAuditLocationCmd.Parameters.Add(new SQLiteParameter("@auditlocation"));


			SQLiteCommand updateDigSigsAvailableCmd = Connection.CreateCommand();
			updateDigSigsAvailableCmd.CommandText =
				"Update AnalysisSessionInfo SET DigSigsAvailable = @DigSigsAvailable WHERE ID = @id;";
			updateDigSigsAvailableCmd.Parameters.Add(new SQLiteParameter("@id"));
			updateDigSigsAvailableCmd.Parameters.Add(new SQLiteParameter("@DigSigsAvailable"));


			SQLiteCommand updateBatchResultPathCmd = Connection.CreateCommand();
			updateBatchResultPathCmd.CommandText =
				"Update AnalysisSessionInfo SET BatchResultPath = @BatchResultPath WHERE ID = @id;";
			updateBatchResultPathCmd.Parameters.Add(new SQLiteParameter("@id"));
			updateBatchResultPathCmd.Parameters.Add(new SQLiteParameter("@BatchResultPath"));


			SQLiteCommand updateMemoryImageLocationCmd = Connection.CreateCommand();
			updateMemoryImageLocationCmd.CommandText =
				"Update AnalysisSessionInfo SET MemoryImageLocation = @MemoryImageLocation WHERE ID = @id;";
			updateMemoryImageLocationCmd.Parameters.Add(new SQLiteParameter("@id"));
			updateMemoryImageLocationCmd.Parameters.Add(new SQLiteParameter("@MemoryImageLocation"));


			SQLiteCommand updateAuditHashCmd = Connection.CreateCommand();
			updateAuditHashCmd.CommandText =
				"Update AnalysisSessionInfo SET AuditHash = @AuditHash WHERE ID = @id;";
			updateAuditHashCmd.Parameters.Add(new SQLiteParameter("@id"));
			updateAuditHashCmd.Parameters.Add(new SQLiteParameter("@AuditHash"));


			SQLiteCommand updateAcquisitionLocationCmd = Connection.CreateCommand();
			// The column name is AcquisitionsLocation (plural), while the parameter is
			// @acquisitionlocation.
			updateAcquisitionLocationCmd.CommandText =
				"Update AnalysisSessionInfo SET AcquisitionsLocation = @acquisitionlocation WHERE ID = @id;";
			updateAcquisitionLocationCmd.Parameters.Add(new SQLiteParameter("@id"));
			updateAcquisitionLocationCmd.Parameters.Add(new SQLiteParameter("@acquisitionlocation"));


			SQLiteCommand addSessionVersionCmd = Connection.CreateCommand();
			// SQLite rejects ADD for a column that already exists, so this may only run against a
			// table that lacks SessionVersion; the same holds for AuditLocation below.
			addSessionVersionCmd.CommandText = "ALTER TABLE AnalysisSessionInfo ADD SessionVersion TEXT";

			SQLiteCommand addAuditLocationCmd = Connection.CreateCommand();
			addAuditLocationCmd.CommandText = "ALTER TABLE AnalysisSessionInfo ADD AuditLocation TEXT";


			//Assign the custom variables
			insertVersionCommand = insertCmd;
			updateVersionCommand = updateCmd;
			updateSessionVersionCommand = updateSessionVersionCmd;
			updateAuditLocationCommand = updateAuditLocationCmd;
			updateDigSigsAvailableCommand = updateDigSigsAvailableCmd;
			updateBatchResultPathCommand = updateBatchResultPathCmd;
			updateMemoryImageLocationCommand = updateMemoryImageLocationCmd;
			updateAuditHashCommand = updateAuditHashCmd;
			addSessionVersionCommand = addSessionVersionCmd;
			addAuditLocationCommand = addAuditLocationCmd;
            updateAcquisitionLocationCommand = updateAcquisitionLocationCmd;
		}

		/// <summary>
		/// A null version tells SetDatabaseVersion to write GetExpectedVersion().
		/// </summary>
		public void SetDatabaseVersionToExpectedVersion()
		{
			SetDatabaseVersion(null);
		}

		public void SetDatabaseVersion(Version ver)
		{
			// The expected version is computed even when ver is given, and is then overwritten.
			string strVersion = GetExpectedVersion().ToString();

			if (ver != null)
				strVersion = ver.ToString();

			// With no stored Version, a new row is inserted carrying only the version. Otherwise
			// the existing row with ID 1 is updated.
			if (Version == null)
			{
				InsertVersionCommand.Parameters["@version"].Value = strVersion;
                InsertVersionCommand.ExecuteNonQuery();
			}
			else
			{
				UpdateVersionCommand.Parameters["@version"].Value = strVersion;
				UpdateVersionCommand.Parameters["@id"].Value = 1; //The only row in this table
                UpdateVersionCommand.ExecuteNonQuery();
			}
		}

		public void SetSessionVersion(Version sessionversion)
		{
			// Unlike the other setters, this one rejects null rather than writing a NULL.
			if (sessionversion == null)
				throw new ApplicationException("Session Vesion can not be null");

            UpdateSessionVersionCommand.Parameters["@sessionversion"].Value = sessionversion.ToString();
			UpdateSessionVersionCommand.Parameters["@id"].Value = 1; //The only row in this table
			UpdateSessionVersionCommand.ExecuteNonQuery();
		}

		public void SetAuditLocation(string auditLocation)
		{
			UpdateAuditLocationCommand.Parameters["@auditlocation"].Value = auditLocation;
			UpdateAuditLocationCommand.Parameters["@id"].Value = 1; //The only row in this table
			UpdateAuditLocationCommand.ExecuteNonQuery();
		}

		public void SetDigSigsAvailable(bool isDigSignatureAvailable)
		{
			UpdateDigSigsAvailableCommand.Parameters["@DigSigsAvailable"].Value = isDigSignatureAvailable;
			UpdateDigSigsAvailableCommand.Parameters["@id"].Value = 1; //The only row in this table
			UpdateDigSigsAvailableCommand.ExecuteNonQuery();
		}

		/// <summary>
		/// The path is written first, so an exception while hashing leaves the new path stored next
		/// to the previous AuditHash.
		/// </summary>
		public void SetBatchResultPath(string path, bool updateAuditHash = true)
		{
			UpdateBatchResultPathCommand.Parameters["@BatchResultPath"].Value = path;
			UpdateBatchResultPathCommand.Parameters["@id"].Value = 1; //The only row in this table
			UpdateBatchResultPathCommand.ExecuteNonQuery();

			if (updateAuditHash)
			{
				// The hash is taken of the file at path at the moment of this call.
				UpdateAuditHashCommand.Parameters["@AuditHash"].Value = ComputeHashUtil.GetFileHashString(path);
				UpdateAuditHashCommand.Parameters["@id"].Value = 1; //The only row in this table
				UpdateAuditHashCommand.ExecuteNonQuery();
			}
		}

        public void SetAcquisitionLocation(string location)
        {
            UpdateAcquisitionLocationCommand.Parameters["@acquisitionlocation"].Value = location;
            UpdateAcquisitionLocationCommand.Parameters["@id"].Value = 1; //The only row in this table
            UpdateAcquisitionLocationCommand.ExecuteNonQuery();
        }

		public void SetMemoryImageLocation(string memoryImageLocation)
		{
			UpdateMemoryImageLocationCommand.Parameters["@MemoryImageLocation"].Value = memoryImageLocation;
			UpdateMemoryImageLocationCommand.Parameters["@id"].Value = 1; //The only row in this table
			UpdateMemoryImageLocationCommand.ExecuteNonQuery();
		}

		/// <summary>
		/// Runs the ALTER TABLE that adds the SessionVersion column. SetSessionVersion needs that
		/// column to exist.
		/// </summary>
		public void AddSessionVersion()
		{
			AddSessionVersionCommand.ExecuteNonQuery();			
		}

		public void AddAuditLocation()
		{
			AddAuditLocationCommand.ExecuteNonQuery();
		}



		/// <summary>
		/// MRI InsertUpdate Command
		/// </summary>

		public void SetMRIConfigUid(string uid)
		{
			if (MRIConfigUid == uid)
				return;

			// Whether to insert or update is decided by the stored Version, not by the cached uid.
			// With no Version, a new row holding only MRIConfigUid is inserted.
			if (Version == null)
			{
				InsertMRIConfigUidCommand.Parameters["@uid"].Value = uid;
                InsertMRIConfigUidCommand.ExecuteNonQuery();
			}
			else
			{
				UpdateMRIConfigUidCommand.Parameters["@uid"].Value = uid;
				UpdateMRIConfigUidCommand.Parameters["@id"].Value = 1; //The only row in this table
				UpdateMRIConfigUidCommand.ExecuteNonQuery();
			}

			MRIConfigUid = uid;
		}

		SQLiteCommand InsertMRIConfigUidCommand
		{
			get
			{
				if (insertMRIConfigUidCommand == null)
					InitializeMRIConfigUidCommand();
				return insertMRIConfigUidCommand;
			}
		}	

		public SQLiteCommand UpdateMRIConfigUidCommand
        {
			get
			{
				if (updateMRIConfigUidCommand == null)
					InitializeMRIConfigUidCommand();
				return updateMRIConfigUidCommand;
			}
		}

		/// <summary>
		/// Builds the MRIConfigUid insert and update commands together; with a null Connection
		/// neither is created and both properties return null.
		/// </summary>
		void InitializeMRIConfigUidCommand()
		{
			if (Connection == null)
				return;

			SQLiteCommand insertCmd = Connection.CreateCommand();
			insertCmd.CommandText =
				"INSERT INTO AnalysisSessionInfo( MRIConfigUid ) VALUES ( @uid );";
			insertCmd.Parameters.Add(new SQLiteParameter("@uid"));

			SQLiteCommand updateCmd = Connection.CreateCommand();
			updateCmd.CommandText =
				"Update AnalysisSessionInfo SET MRIConfigUid = @uid WHERE ID = @id;";
			updateCmd.Parameters.Add(new SQLiteParameter("@id"));
			updateCmd.Parameters.Add(new SQLiteParameter("@uid"));

			//Assign the custom variables
			insertMRIConfigUidCommand = insertCmd;
			updateMRIConfigUidCommand = updateCmd;
		}



		/// <summary>
		/// Host InsertUpdate Command
		/// </summary>

		SQLiteCommand InsertHostCommand
		{
			get
			{
				if (insertHostCommand == null)
					InitializeInsertHostCommand();
				return insertHostCommand;
			}
		}

		void InitializeInsertHostCommand()
		{
			if (Connection == null)
				return;

			SQLiteCommand insertCmd = Connection.CreateCommand();
			insertCmd.CommandText =
				"INSERT INTO Hosts( ID, Hostname )" +
                "VALUES ( @id, @hostname );";
			insertCmd.Parameters.Add(new SQLiteParameter("@id"));
			insertCmd.Parameters.Add(new SQLiteParameter("@hostname"));

			//Assign the custom variables
			insertHostCommand = insertCmd;
		}

		/// <summary>
		/// The host ID comes from CurrentHostID, not from the database, and is written explicitly,
		/// so the returned ID is known without a query. For example, a counter at 2 inserts and
		/// returns 3.
		/// </summary>
		public long InsertHost(string hostname = null)
		{
			long lastRow = CurrentHostID = CurrentHostID + 1;

			InsertHostCommand.Parameters["@id"].Value = lastRow;
			InsertHostCommand.Parameters["@hostname"].Value = hostname;
            InsertHostCommand.ExecuteNonQuery();

            return lastRow;
		}



		/// <summary>
		/// Something Results InsertUpdate Command
		/// </summary>

		SQLiteCommand InsertAuditResultCommand
		{
			get
			{
				if (insertAuditResultCommand == null)
					InitializeInsertAuditResultCommand();
				return insertAuditResultCommand;
			}
		}
		#endregion
    }
}
