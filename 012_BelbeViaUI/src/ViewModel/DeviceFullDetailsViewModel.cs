/*
 * Loads the details of one device tree entry and exposes them as bindable properties for a view.
 * Setting DeviceTreeId starts a BackgroundWorker that reads the DeviceTree row, then the
 * DeviceItems row and the DriverItems row it links to, and writes the values into properties. Each
 * property setter raises changing and changed notifications only when the value differs. The
 * OnPropertyChanged override is the single hook that turns a DeviceTreeId change into a load.
 * Changes that arrive while a load is running set a flag, so one more load runs after the current
 * one ends and reads the latest id.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Interop;
using BelbeVia.Data;


using System.Xml.Serialization;

using log4net;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// Manager, OnPropertyChanging and the base OnPropertyChanged are not declared here and are
    /// inherited through UserViewModel. Every setter below calls them in the order changing,
    /// assign, changed.
    /// </summary>
    public class DeviceFullDetailsViewModel : UserViewModel
    {
        /// <summary>
        /// The id of the DeviceTree row to show. Null makes the worker return at once, which leaves
        /// whatever was loaded before on screen.
        /// </summary>
        private long? deviceTreeId;
        /// <summary>
        /// Copied from the DeviceId column of the loaded DeviceTree row. A null value makes the
        /// load clear and hide the device section instead of querying DeviceItems.
        /// </summary>
        private long? deviceId;
        /// <summary>
        /// Copied from the DriverId column of the loaded DeviceTree row. A null value makes the
        /// load clear and hide the driver section instead of querying DriverItems.
        /// </summary>
        private long? driverId;

        /// <summary>
        /// The logger is named after the declaring type, found through reflection. It is used only
        /// to record load errors reported by the completed handler.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        // Constructor
        public DeviceFullDetailsViewModel()
        {
            // One worker serves every load for this instance. DoWork is attached once here, while
            // RunWorkerCompleted is attached per run, so the two handlers follow different
            // lifetimes.
            worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
        }

        /// <summary>
        /// Every setter funnels through here, so the base notification always fires first and any
        /// reaction comes after the new value is stored.
        /// </summary>
        protected override void OnPropertyChanged(string property)
        {
            base.OnPropertyChanged(property);
            switch (property)
            {
                // Only a DeviceTreeId change starts a load. DeviceId and DriverId are also set
                // during a load, but that does not start another one.
                case "DeviceTreeId":
                    this.OnDeviceTreeIDChanged();
                    break;
            }
        }

        public long? DeviceTreeId
        {
            get { return deviceTreeId; }
            set
            {
                // Because of this check, assigning the id already shown raises no notification and
                // does not reload.
                if (value != deviceTreeId)
                {
                    OnPropertyChanging("DeviceTreeId");
                    deviceTreeId = value;
                    OnPropertyChanged("DeviceTreeId");
                }
            }
        }
        public long? DeviceId
        {
            get { return deviceId; }
            set
            {
                if (value != deviceId)
                {
                    OnPropertyChanging("DeviceId");
                    deviceId = value;
                    OnPropertyChanged("DeviceId");
                }
            }
        }
        public long? DriverId
        {
            get { return driverId; }
            set
            {
                if (value != driverId)
                {
                    OnPropertyChanging("DriverId");
                    driverId = value;
                    OnPropertyChanged("DriverId");
                }
            }
        }

        /// <summary>
        /// Starts a load, or marks one as pending. The completed handler calls this again, which is
        /// how a pending load gets run.
        /// </summary>
        private void OnDeviceTreeIDChanged()
        {
            // A BackgroundWorker throws InvalidOperationException if RunWorkerAsync is called
            // while it is busy, so a busy worker only records the request.
            if (!worker.IsBusy)
            {
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                worker.RunWorkerAsync();
            }
            else
            {
                // Example: ids 5, 6 and 7 are set while the load for 4 runs. The flag is set three
                // times, but only one extra load follows, and it reads DeviceTreeId, so it loads
                // 7.
                workerQueued = true;
            }
        }

        /// <summary>
        /// Runs on a thread pool thread. Results are not passed through e.Result but written
        /// straight into the properties, so their change notifications are raised from this thread.
        /// Any exception thrown here surfaces as e.Error in the completed handler.
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // DeviceTreeId is read again here rather than captured when the load was requested, so
            // a queued load always uses the newest value.
            if (!(DeviceTreeId.HasValue))
            {
                return;
            }

            // Retrieve the session and the database
            if ((Manager == null) || (Manager.CurrentSession == null))
            {
                // The same session and database checks are repeated in both fill methods, which
                // use the database on their own.
                throw new ApplicationException("Database not available");
            }
            IDatabaseInterface iface = Manager.CurrentSession.Database;
            if ((iface == null) || (!iface.IsOpen))
            {
                throw new ApplicationException("Database not available or open");
            }


            // The id is passed as a query parameter rather than pasted into the SQL text.
            string queryString = "SELECT * FROM DeviceTree WHERE ID = @deviceTreeId";
            QueryParameter param = new QueryParameter("@deviceTreeId", DeviceTreeId);
            System.Data.DataRow row = iface.ExecuteQueryFirstRowOnly(queryString, param);
            // An id with no matching row leaves every property as it was, including the device and
            // driver sections.
            if (row == null)
            {
                return;
            }

            Name = row["Name"] as string;
            DeviceType = row["DeviceType"] as string;
            // A cast with as long? yields null both for DBNull and for a boxed value of any type
            // other than long, and either case is treated as "no device".
            DeviceId = row["DeviceId"] as long?;
            DriverId = row["DriverId"] as long?;

            // DeviceId has to be assigned before this branch, because FillDeviceIdFields reads the
            // property rather than taking a parameter.
            if (DeviceId.HasValue)
            {
                FillDeviceIdFields();
            }
            else
            {
                ClearDeviceIdFields();
            }

            if (DriverId.HasValue)
            {
                FillDriverIdFields();
            }
            else
            {
                ClearDriverIdFields();
            }
        }

        /// <summary>
        /// Detaching first keeps the handler count at one, because OnDeviceTreeIDChanged attaches
        /// it again for the queued run. An exception thrown in DoWork ends up in e.Error, which
        /// is logged here; a failed load leaves the previous values on screen.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            worker.RunWorkerCompleted -= worker_RunWorkerCompleted;
            if (e.Error != null)
            {
                log.Error("Failed to load device tree entry details", e.Error);
            }
            // The flag is cleared before the restart, so a change that arrives during the new run
            // can queue yet another load.
            if (workerQueued)
            {
                workerQueued = false;
                this.OnDeviceTreeIDChanged();
            }
        }

        /// <summary>
        /// DriverInfoVisible and DeviceInfoVisible are set only by the clear and fill methods,
        /// which show or hide whole sections of the view.
        /// </summary>
        private bool driverInfoVisible;
        public bool DriverInfoVisible
        {
            get { return driverInfoVisible; }
            set
            {
                if (value != driverInfoVisible)
                {
                    OnPropertyChanging("DriverInfoVisible");
                    driverInfoVisible = value;
                    OnPropertyChanged("DriverInfoVisible");
                }
            }
        }

        private bool deviceInfoVisible;
        public bool DeviceInfoVisible
        {
            get { return deviceInfoVisible; }
            set
            {
                if (value != deviceInfoVisible)
                {
                    OnPropertyChanging("DeviceInfoVisible");
                    deviceInfoVisible = value;
                    OnPropertyChanged("DeviceInfoVisible");
                }
            }
        }

        /// <summary>
        /// Resets the driver section when the tree row has no DriverId. Setting
        /// DriverStringsViewModel to null means the next driver load creates a new strings grid
        /// model, while the imports and exports models are kept and only retargeted.
        /// </summary>
        private void ClearDriverIdFields()
        {
            DriverInfoVisible = false;
            DriverStringsViewModel = null;
            Irps = null;
            DriverName = null;
            DriverObjectAddress = null;
            DriverInit = null;
            DriverStartIO = null;
            DriverUnload = null;
            ImageSize = null;
            ImageBase = null;
        }
        private void FillDriverIdFields()
        {
            // The caller invokes this only when DriverId has a value, so visibility becomes true.
            // The guard below returns with the section hidden if the method is called otherwise.
            DriverInfoVisible = DriverId.HasValue;
            if (!(DriverId.HasValue))
            {
                return;
            }            

            // Retrieve the session and the database
            if ((Manager == null) || (Manager.CurrentSession == null))
            {
                throw new ApplicationException("Database not available");
            }
            IDatabaseInterface iface = Manager.CurrentSession.Database;
            if ((iface == null) || (!iface.IsOpen))
            {
                throw new ApplicationException("Database not available or open");
            }

            // The DriverItems row is fetched by primary key, so at most one row is expected.
            string queryString = @"SELECT drv.* FROM DriverItems drv WHERE drv.ID = @driverId";
            QueryParameter param = new QueryParameter("@driverId", DriverId);
            System.Data.DataRow row = iface.ExecuteQueryFirstRowOnly(queryString, param);

            // Each column is read with an as cast, so a DBNull value or a mismatched type becomes
            // null rather than throwing.
            DriverName = row["DriverName"] as string;
            DriverObjectAddress = row["DriverObjectAddress"] as long?;
            DriverInit = row["DriverInit"] as long?;
            DriverStartIO = row["DriverStartIo"] as long?;
            DriverUnload = row["DriverUnload"] as long?;
            ImageBase = row["ImageBase"] as long?;
            ImageSize = row["ImageSize"] as long?;

            // The signature and hash fields are set here but are not reset by ClearDriverIdFields.
            DigSigExists = row["SignatureExists"] as bool?;
            DigSigVerified = row["SignatureVerified"] as bool?;
            DigSigIssuer = row["CertificateIssuer"] as string;

            Md5 = row["Md5Sum"] as string;
            IsMd5InWhitelist = row["IsMD5InWhitelist"] as bool?;
            Sha1 = row["Sha1Sum"] as string;
            Sha256 = row["Sha256Sum"] as string;

            // The list is built in a local and then assigned in one step, so bindings see a single
            // replacement of Irps rather than 28 separate additions. The entries keep this fixed
            // order, and each address is null when its column is DBNull.
            ObservableCollection<IRPItem> irpsTmp = new ObservableCollection<IRPItem>();
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_CLEANUP", IRPAddress = row["IrpMJCleanup"] as long?});
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_CLOSE", IRPAddress = row["IrpMJClose"] as long? });
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_CREATE", IRPAddress = row["IrpMJCreate"] as long? });
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_CREATE_MAILSLOT", IRPAddress = row["IrpMJCreateMailslot"] as long? });
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_CREATE_NAMED_PIPE", IRPAddress = row["IrpMJCreateNamedPipe"] as long? });
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_DEVICE_CHANGE", IRPAddress = row["IrpMJDeviceChange"] as long? });
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_DEVICE_CONTROL", IRPAddress = row["IrpMJDeviceControl"] as long? });
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_DIRECTORY_CONTROL", IRPAddress = row["IrpMJDirectoryControl"] as long? });
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_FILE_SYSTEM_CONTROL", IRPAddress = row["IrpMJFileSystemControl"] as long? });
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_FLUSH_BUFFERS", IRPAddress = row["IrpMjFlushBuffers"] as long? });
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_INTERNAL_DEVICE_CONTROL", IRPAddress = row["IrpMJInternalDeviceControl"] as long? });
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_LOCK_CONTROL", IRPAddress = row["IrpMJLockControl"] as long? });
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_PNP", IRPAddress = row["IrpMJPnp"] as long? });
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_POWER", IRPAddress = row["IrpMJPower"] as long? });
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_QUERY_INFORMATION", IRPAddress = row["IrpMJQueryInformation"] as long? });
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_QUERY_QUOTA", IRPAddress = row["IrpMJQueryQuota"] as long? });
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_QUERY_SECURITY", IRPAddress = row["IrpMJQuerySecurity"] as long? });
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_QUERY_VOLUME_INFORMATION", IRPAddress = row["IrpMJQueryVolumeInformation"] as long? });
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_READ", IRPAddress = row["IrpMJRead"] as long? });
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_SET_EA", IRPAddress = row["IrpMJSetEa"] as long? });
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_SET_INFORMATION", IRPAddress = row["IrpMJSetInformation"] as long? });
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_SET_QUOTA", IRPAddress = row["IrpMJSetQuota"] as long? });
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_SET_SECURITY", IRPAddress = row["IrpMJSetSecurity"] as long? });
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_SET_VOLUME_INFORMATION", IRPAddress = row["IrpMJSetVolumeInformation"] as long? });
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_SHUTDOWN", IRPAddress = row["IrpMJShutdown"] as long? });
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_SYSTEM_CONTROL", IRPAddress = row["IrpMJSystemControl"] as long? });
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_WRITE", IRPAddress = row["IrpMJWrite"] as long? });
            irpsTmp.Add(new IRPItem() { IRPName = "IRP_MJ_QUERY_EA", IRPAddress = row["IrpMJQueryEa"] as long? });
            Irps = irpsTmp;

            // The grid models are created the first time a driver is shown and reused afterwards.
            // Only their IdFilter is moved to the new driver.
            if (DriverStringsViewModel == null)
            {
                DriverStringsViewModel = VirtualizedGridViewModelFactory.GetVirtualizedGridViewModelFromType(VirtualizedGridViewModelType.DriverStrings, NavigationContext.Default);
            }
            // IdFilter is set on every load, including reuse, so the grid follows the current
            // DriverId.
            DriverStringsViewModel.IdFilter = DriverId;

            if (ImportsViewModel == null)
            {
                ImportsViewModel = VirtualizedGridViewModelFactory.GetVirtualizedGridViewModelFromType(VirtualizedGridViewModelType.DriverImports, NavigationContext.Default);
            }
            ImportsViewModel.IdFilter = DriverId;

            if (ExportsViewModel == null)
            {
                ExportsViewModel = VirtualizedGridViewModelFactory.GetVirtualizedGridViewModelFromType(VirtualizedGridViewModelType.DriverExports, NavigationContext.Default);
            }
            ExportsViewModel.IdFilter = DriverId;            
        }

        /// <summary>
        /// Resets the device section when the tree row has no DeviceId. DeviceDriverName is not
        /// part of this reset.
        /// </summary>
        private void ClearDeviceIdFields()
        {
            DeviceInfoVisible = false;
            DeviceName = null;
            DeviceObject = null;
            AttDeviceName = null;
            AttachedDeviceObject = null;
            AttDriverName = null;
            AttachedDriverObject = null;
            AttToDeviceName = null;
            AttachedToDeviceObject = null;
            AttToDriverName = null;
            AttachedToDriverObject = null;
        }
        /// <summary>
        /// As with the driver fill, the caller invokes this only when DeviceId has a value, so
        /// DeviceInfoVisible ends up true.
        /// </summary>
        private void FillDeviceIdFields()
        {
            DeviceInfoVisible = DeviceId.HasValue;
            if (!(DeviceId.HasValue))
            {
                return;
            }

            // Retrieve the session and the database
            if ((Manager == null) || (Manager.CurrentSession == null))
            {
                throw new ApplicationException("Database not available");
            }
            IDatabaseInterface iface = Manager.CurrentSession.Database;
            if ((iface == null) || (!iface.IsOpen))
            {
                throw new ApplicationException("Database not available or open");
            }
            
            string queryString = @"SELECT * FROM DeviceItems WHERE ID = @deviceId";
            QueryParameter param = new QueryParameter("@deviceId", DeviceId);
            System.Data.DataRow row = iface.ExecuteQueryFirstRowOnly(queryString, param);

            DeviceName = row["DeviceName"] as string;
            // An empty or null device name is always shown as "(unnamed)", because a device row
            // exists here.
            if (string.IsNullOrEmpty(DeviceName))
            {
                DeviceName = "(unnamed)";
            }
            DeviceObject = row["DeviceObject"] as long?;
            AttachedDeviceObject = row["AttachedDeviceObject"] as long?;
            AttDeviceName = row["AttachedDeviceName"] as string;
            // Attached names get the placeholder only when the matching object address exists.
            // Example: AttachedDeviceObject null with an empty name leaves AttDeviceName null, so
            // no phantom attachment is shown.
            if (string.IsNullOrEmpty(AttDeviceName))
            {
                if (AttachedDeviceObject.HasValue)
                {
                    AttDeviceName = "(unnamed)";
                }
            }
            AttDriverName = row["AttachedDriverName"] as string;
            AttachedDriverObject = row["AttachedDriverObject"] as long?;
            AttachedToDeviceObject = row["AttachedToDeviceObject"] as long?;
            AttToDeviceName = row["AttachedToDeviceName"] as string;
            if (string.IsNullOrEmpty(AttToDeviceName))
            {
                if (AttachedToDeviceObject.HasValue)
                {
                    AttToDeviceName = "(unnamed)";
                }
            }
            AttToDriverName = row["AttachedToDriverName"] as string;
            AttachedToDriverObject = row["AttachedToDriverObject"] as long?;
            // DeviceDriverName comes from the DeviceItems row and is separate from DriverName,
            // which the driver section reads from DriverItems.
            DeviceDriverName = row["DriverName"] as string;
        }

        /// <summary>
        /// The three grid view models come from VirtualizedGridViewModelFactory, and each is
        /// filtered by DriverId in FillDriverIdFields.
        /// </summary>
        private VirtualizedGridViewModel driverStringsViewModel;
        public VirtualizedGridViewModel DriverStringsViewModel
        {
            get { return driverStringsViewModel; }
            set
            {
                if (value != driverStringsViewModel)
                {
                    OnPropertyChanging("DriverStringsViewModel");
                    driverStringsViewModel = value;
                    OnPropertyChanged("DriverStringsViewModel");
                }
            }
        }
        private VirtualizedGridViewModel importsViewModel;
        public VirtualizedGridViewModel ImportsViewModel
        {
            get { return importsViewModel; }
            set
            {
                if (value != importsViewModel)
                {
                    OnPropertyChanging("ImportsViewModel");
                    importsViewModel = value;
                    OnPropertyChanged("ImportsViewModel");
                }
            }
        }
        private VirtualizedGridViewModel exportsViewModel;
        public VirtualizedGridViewModel ExportsViewModel
        {
            get { return exportsViewModel; }
            set
            {
                if (value != exportsViewModel)
                {
                    OnPropertyChanging("ExportsViewModel");
                    exportsViewModel = value;
                    OnPropertyChanged("ExportsViewModel");
                }
            }
        }

        // devicetree item (common)
        private string name;
        /// <summary>
        /// Name and DeviceType come from the DeviceTree row. Neither clear method touches them, so
        /// they change only when a row is found.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                if (value != name)
                {
                    OnPropertyChanging("Name");
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        private string deviceType;
        public string DeviceType
        {
            get { return deviceType; }
            set
            {
                if (value != deviceType)
                {
                    OnPropertyChanging("DeviceType");
                    deviceType = value;
                    OnPropertyChanged("DeviceType");
                }
            }
        }

        // driver item
        private ObservableCollection<IRPItem> irps;
        /// <summary>
        /// Holds one entry per IRP major function name with its address from the driver row. The
        /// whole list is replaced on each driver load and set to null when there is no driver.
        /// </summary>
        public ObservableCollection<IRPItem> Irps
        {
            get { return irps; }
            set
            {
                if (value != irps)
                {
                    OnPropertyChanging("Irps");
                    irps = value;
                    OnPropertyChanged("Irps");
                }
            }
        }
        private string driverName;
        public string DriverName
        {
            get { return driverName; }
            set
            {
                if (value != driverName)
                {
                    OnPropertyChanging("DriverName");
                    driverName = value;
                    OnPropertyChanged("DriverName");
                }
            }
        }
        /// <summary>
        /// Addresses such as this one are held as long? so that a missing column value stays null
        /// rather than becoming zero.
        /// </summary>
        private long? driverObjectAddress;
        public long? DriverObjectAddress
        {
            get { return driverObjectAddress; }
            set
            {
                if (value != driverObjectAddress)
                {
                    OnPropertyChanging("DriverObjectAddress");
                    driverObjectAddress = value;
                    OnPropertyChanged("DriverObjectAddress");
                }
            }
        }
        private long? driverInit;
        public long? DriverInit
        {
            get { return driverInit; }
            set
            {
                if (value != driverInit)
                {
                    OnPropertyChanging("DriverInit");
                    driverInit = value;
                    OnPropertyChanged("DriverInit");
                }
            }
        }
        /// <summary>
        /// The signature fields are three-valued: null means the row held no value, which is
        /// distinct from false.
        /// </summary>
        private bool? digSigExists;
        public bool? DigSigExists
        {
            get { return digSigExists; }
            set
            {
                if (value != digSigExists)
                {
                    OnPropertyChanging("DigSigExists");
                    digSigExists = value;
                    OnPropertyChanged("DigSigExists");
                }
            }
        }
        private bool? digSigVerified;
        public bool? DigSigVerified
        {
            get { return digSigVerified; }
            set
            {
                if (value != digSigVerified)
                {
                    OnPropertyChanging("DigSigVerified");
                    digSigVerified = value;
                    OnPropertyChanged("DigSigVerified");
                }
            }
        }
        private string digSigIssuer;
        public string DigSigIssuer
        {
            get { return digSigIssuer; }
            set
            {
                if (value != digSigIssuer)
                {
                    OnPropertyChanging("DigSigIssuer");
                    digSigIssuer = value;
                    OnPropertyChanged("DigSigIssuer");
                }
            }
        }
        private long? driverStartIO;
        public long? DriverStartIO
        {
            get { return driverStartIO; }
            set
            {
                if (value != driverStartIO)
                {
                    OnPropertyChanging("DriverStartIO");
                    driverStartIO = value;
                    OnPropertyChanged("DriverStartIO");
                }
            }
        }
        private string md5;
        public string Md5
        {
            get { return md5; }
            set
            {
                if (value != md5)
                {
                    OnPropertyChanging("Md5");
                    md5 = value;
                    OnPropertyChanged("Md5");
                }
            }
        }
        /// <summary>
        /// Read from the IsMD5InWhitelist column. It stays null when that column is DBNull.
        /// </summary>
        private bool? isMd5InWhitelist;
        public bool? IsMd5InWhitelist
        {
            get { return isMd5InWhitelist; }
            set
            {
                if (value != isMd5InWhitelist)
                {
                    OnPropertyChanging("IsMd5InWhitelist");
                    isMd5InWhitelist = value;
                    OnPropertyChanged("IsMd5InWhitelist");
                }
            }
        }
        private string sha1;
        public string Sha1
        {
            get { return sha1; }
            set
            {
                if (value != sha1)
                {
                    OnPropertyChanging("Sha1");
                    sha1 = value;
                    OnPropertyChanged("Sha1");
                }
            }
        }
        private string sha256;
        public string Sha256
        {
            get { return sha256; }
            set
            {
                if (value != sha256)
                {
                    OnPropertyChanging("Sha256");
                    sha256 = value;
                    OnPropertyChanged("Sha256");
                }
            }
        }
        private long? driverUnload;
        public long? DriverUnload
        {
            get { return driverUnload; }
            set
            {
                if (value != driverUnload)
                {
                    OnPropertyChanging("DriverUnload");
                    driverUnload = value;
                    OnPropertyChanged("DriverUnload");
                }
            }
        }
        private long? imageBase;
        public long? ImageBase
        {
            get { return imageBase; }
            set
            {
                if (value != imageBase)
                {
                    OnPropertyChanging("ImageBase");
                    imageBase = value;
                    OnPropertyChanged("ImageBase");
                }
            }
        }
        private long? imageSize;
        public long? ImageSize
        {
            get { return imageSize; }
            set
            {
                if (value != imageSize)
                {
                    OnPropertyChanging("ImageSize");
                    imageSize = value;
                    OnPropertyChanged("ImageSize");
                }
            }
        }

        // device item
        private string deviceName;
        /// <summary>
        /// Never null or empty after a device load, because FillDeviceIdFields substitutes
        /// "(unnamed)".
        /// </summary>
        public string DeviceName
        {
            get { return deviceName; }
            set
            {
                if (value != deviceName)
                {
                    OnPropertyChanging("DeviceName");
                    deviceName = value;
                    OnPropertyChanged("DeviceName");
                }
            }
        }
        private long? deviceObject;
        public long? DeviceObject
        {
            get { return deviceObject; }
            set
            {
                if (value != deviceObject)
                {
                    OnPropertyChanging("DeviceObject");
                    deviceObject = value;
                    OnPropertyChanged("DeviceObject");
                }
            }
        }
        private string deviceDriverName;
        public string DeviceDriverName
        {
            get { return deviceDriverName; }
            set
            {
                if (value != deviceDriverName)
                {
                    OnPropertyChanging("DeviceDriverName");
                    deviceDriverName = value;
                    OnPropertyChanged("DeviceDriverName");
                }
            }
        }
        private string attDeviceName;
        public string AttDeviceName
        {
            get { return attDeviceName; }
            set
            {
                if (value != attDeviceName)
                {
                    OnPropertyChanging("AttDeviceName");
                    attDeviceName = value;
                    OnPropertyChanged("AttDeviceName");
                }
            }
        }
        /// <summary>
        /// Holds the address that decides whether AttDeviceName gets the "(unnamed)" placeholder.
        /// </summary>
        private long? attachedDeviceObject;
        public long? AttachedDeviceObject
        {
            get { return attachedDeviceObject; }
            set
            {
                if (value != attachedDeviceObject)
                {
                    OnPropertyChanging("AttachedDeviceObject");
                    attachedDeviceObject = value;
                    OnPropertyChanged("AttachedDeviceObject");
                }
            }
        }
        private string attDriverName;
        public string AttDriverName
        {
            get { return attDriverName; }
            set
            {
                if (value != attDriverName)
                {
                    OnPropertyChanging("AttDriverName");
                    attDriverName = value;
                    OnPropertyChanged("AttDriverName");
                }
            }
        }
        private long? attachedDriverObject;
        public long? AttachedDriverObject
        {
            get { return attachedDriverObject; }
            set
            {
                if (value != attachedDriverObject)
                {
                    OnPropertyChanging("AttachedDriverObject");
                    attachedDriverObject = value;
                    OnPropertyChanged("AttachedDriverObject");
                }
            }
        }
        private string attToDeviceName;
        public string AttToDeviceName
        {
            get { return attToDeviceName; }
            set
            {
                if (value != attToDeviceName)
                {
                    OnPropertyChanging("AttToDeviceName");
                    attToDeviceName = value;
                    OnPropertyChanged("AttToDeviceName");
                }
            }
        }
        private long? attachedToDeviceObject;
        public long? AttachedToDeviceObject
        {
            get { return attachedToDeviceObject; }
            set
            {
                if (value != attachedToDeviceObject)
                {
                    OnPropertyChanging("AttachedToDeviceObject");
                    attachedToDeviceObject = value;
                    OnPropertyChanged("AttachedToDeviceObject");
                }
            }
        }
        private string attToDriverName;
        public string AttToDriverName
        {
            get { return attToDriverName; }
            set
            {
                if (value != attToDriverName)
                {
                    OnPropertyChanging("AttToDriverName");
                    attToDriverName = value;
                    OnPropertyChanged("AttToDriverName");
                }
            }
        }
        private long? attachedToDriverObject;
        public long? AttachedToDriverObject
        {
            get { return attachedToDriverObject; }
            set
            {
                if (value != attachedToDriverObject)
                {
                    OnPropertyChanging("AttachedToDriverObject");
                    attachedToDriverObject = value;
                    OnPropertyChanged("AttachedToDriverObject");
                }
            }
        }
        
        /// <summary>
        /// Set while a load is running to request exactly one follow-up load. It is read and
        /// cleared in the completed handler.
        /// </summary>
        private bool workerQueued;

        /// <summary>
        /// Assigned once in the constructor and shared by every load. IsBusy on this worker is what
        /// serialises the loads.
        /// </summary>
        private BackgroundWorker worker;
    }
}
