/*
 * Fills a navigation node with the system-information record that has ID '1' in the session
 * database. InitializeContent copies that row's columns into the bindable properties below,
 * parsing dates and durations from text. When the row has no primary IP address, it falls back to
 * the first stored adapter address. A missing row sets the loading-problem fields instead, while a
 * missing or closed database throws. Every property raises OnPropertyChanging and
 * OnPropertyChanged around its assignment.
 */
using System;
using System.Data;
using System.Reflection;
using BelbeVia.Data;

namespace BelbeVia.UI.ViewModel
{
  public class SystemInformationNodeViewModel : NavigationNodeViewModel
  {
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    public SystemInformationNodeViewModel(AuditTypeContext context)
      : base(AuditType.SystemInformation)
    {
    }

    /// <summary>
    /// The manager, session and database checks throw to the caller. Everything after them sits in
    /// the try, where any exception is only logged at debug level. Properties are assigned in
    /// order, so if one parse throws, the earlier properties keep their new values and the later
    /// ones keep their old values.
    /// </summary>
    protected override void InitializeContent()
    {
      if (Manager == null || Manager.CurrentSession == null)
      {
        throw new ApplicationException("Database not available");
      }

      var database = Manager.CurrentSession.Database;
      if (database == null || !database.IsOpen)
      {
        throw new ApplicationException("Can not update System Information, database not yet opened");
      }

      try
      {
        const string sql = "SELECT * FROM SystemInformation WHERE ID = '1'";
        // Only the first row of the result is used. Null means there is no record and leads to the
        // else branch.
        DataRow row = database.ExecuteQueryFirstRowOnly(sql);
        if (row != null)
        {
          // The empty-text check skips DBNull, whose ToString() is empty. The as long? cast yields
          // a value only when the column holds a boxed long; an int or string column sets the
          // property to null without error.
          if (!string.IsNullOrEmpty(row["AvailablePhysicalMemory"].ToString()))
          {
            AvailablePhysicalMemory = row["AvailablePhysicalMemory"] as long?;
          }
          // The BIOS date stays as the stored string; only InstallDate and SystemDate are parsed.
          BiosDateString = row["BiosDate"] as string;
          BiosVersion = row["BiosVersion"] as string;
          Domain = row["Domain"] as string;
          Hostname = row["Hostname"] as string;
          // DateTime.Parse reads the text with the current culture. Text it cannot read throws
          // FormatException, which ends the copy at this point.
          if (!string.IsNullOrEmpty(row["InstallDate"].ToString()))
          {
            InstallDate = DateTime.Parse(row["InstallDate"].ToString());
          }
          LoggedInUser = row["LoggedInUser"] as string;
          MachineName = row["MachineName"] as string;
          OsBitness = row["OsBitness"] as string;
          OsBuild = row["OsBuild"] as string;
          OsString = row["OsString"] as string;
          PatchLevel = row["PatchLevel"] as string;
          // Some properties take a column with a different name: PrimaryNetworkAdapterMAC from
          // NetworkAdapter, ProcType from ProcessorType, RegisteredOrganization from Organization
          // and RegisteredOwner from Owner.
          PrimaryNetworkAdapterMAC = row["NetworkAdapter"] as string;
          ProcessorIdentity = row["ProcessorIdentity"] as string;
          ProcType = row["ProcessorType"] as string;
          ProductId = row["ProductId"] as string;
          ProductName = row["ProductName"] as string;
          RegisteredOrganization = row["Organization"] as string;
          RegisteredOwner = row["Owner"] as string;
          if (!string.IsNullOrEmpty(row["SystemDate"].ToString()))
          {
            SystemDate = DateTime.Parse(row["SystemDate"].ToString());
          }
          SystemDirectory = row["SystemDirectory"] as string;
          TimeZoneDST = row["TimeZoneDST"] as string;
          TimeZoneStandard = row["TimeZoneStandard"] as string;
          if (!string.IsNullOrEmpty(row["TotalPhysicalMemory"].ToString()))
          {
            TotalPhysicalMemory = row["TotalPhysicalMemory"] as long?;
          }
          // Uptime and ClockSkew are parsed as TimeSpan text. For example, 1.02:03:04 becomes one
          // day, two hours, three minutes and four seconds.
          if (!string.IsNullOrEmpty(row["Uptime"].ToString()))
          {
            UpTime = TimeSpan.Parse(row["Uptime"].ToString());
          }
          LitmusScriptID = row["LitmusScriptID"] as string;
          ContainmentState = row["ContainmentState"] as string;
          if (!string.IsNullOrEmpty(row["ClockSkew"].ToString()))
          {
            ClockSkew = TimeSpan.Parse(row["ClockSkew"].ToString());
          }
          StateAgentStatus = row["StateAgentStatus"] as string;
          Drives = row["Drives"] as string;
          LoggedOnUser = row["LoggedOnUser"] as string;

          PrimaryIPAddress = row["PrimaryIPAddress"] as string;
          // An empty primary address, null included, triggers the fallback to the adapter IP
          // table.
          if (string.IsNullOrEmpty(PrimaryIPAddress))
          {
            // The query has no filter or ordering, so it takes whichever address row the database
            // returns first, from any adapter.
            DataRow networkRow = database.ExecuteQueryFirstRowOnly("SELECT * FROM NetworkAdapterIPAddresses");
            if (networkRow != null)
            {
              string ip = networkRow["IPAddress"] as string;
              string subnetMask = networkRow["SubnetMask"] as string;
              PrimaryIPAddress = string.Format("{0} ({1})",
                string.IsNullOrEmpty(ip) ? "0.0.0.0" : ip,
                string.IsNullOrEmpty(subnetMask) ? "0.0.0.0" : subnetMask);
            }
            else
            {
              // This is used when the table has no rows, so PrimaryIPAddress is not left empty
              // once this step is reached.
              PrimaryIPAddress = "[Not Available]";
            }
          }
        }
        else
        {
          // Only a missing row reaches here; an exception is logged instead and leaves these
          // fields unchanged.
          HasLoadingProblems = true;
          LoadingProblemsTitle = "System Information Not Available";
          LoadingProblemsDescription = "No system information was found for this machine";
        }
      }
      catch (Exception ex)
      {
        log.DebugFormat("System information does not exist: {0}", ex.Message);
      }
    }

    #region PrimaryIPAddress

    /// <summary>
    /// This setter compares with the current value and stays silent when it is unchanged.
    /// LitmusScriptID, ContainmentState, ClockSkew, StateAgentStatus, Drives and LoggedOnUser do
    /// the same, while the other properties notify on every assignment.
    /// </summary>
    private string primaryIPAddress = null;
    public string PrimaryIPAddress
    {
      get { return primaryIPAddress; }
      set
      {
        if (value != primaryIPAddress)
        {
          OnPropertyChanging("PrimaryIPAddress");
          primaryIPAddress = value;
          OnPropertyChanged("PrimaryIPAddress");
        }
      }
    }

    #endregion

    #region AvailablePhysicalMemory

    /// <summary>
    /// The value is left untouched when the column is empty, and set to null when the column holds
    /// something other than a long.
    /// </summary>
    private long? availablePhysicalMemory = null;
    public long? AvailablePhysicalMemory
    {
      get { return availablePhysicalMemory; }
      set
      {
        OnPropertyChanging("AvailablePhysicalMemory");
        availablePhysicalMemory = value;
        OnPropertyChanged("AvailablePhysicalMemory");
      }
    }

    #endregion

    #region BiosDateString

    /// <summary>
    /// This is the raw BIOS date text, never parsed, so its format is whatever the database stores.
    /// </summary>
    private string biosDateString = null;
    public string BiosDateString
    {
      get { return biosDateString; }
      set
      {
        OnPropertyChanging("BiosDateString");
        biosDateString = value;
        OnPropertyChanged("BiosDateString");
      }
    }

    #endregion

    #region BiosVersion

    private string biosVersion = null;
    public string BiosVersion
    {
      get { return biosVersion; }
      set
      {
        OnPropertyChanging("BiosVersion");
        biosVersion = value;
        OnPropertyChanged("BiosVersion");
      }
    }

    #endregion

    #region Domain

    private string domain = null;
    public string Domain
    {
      get { return domain; }
      set
      {
        OnPropertyChanging("Domain");
        domain = value;
        OnPropertyChanged("Domain");
      }
    }

    #endregion

    #region Hostname

    private string hostname = null;
    public string Hostname
    {
      get { return hostname; }
      set
      {
        OnPropertyChanging("Hostname");
        hostname = value;
        OnPropertyChanged("Hostname");
      }
    }

    #endregion

    #region InstallDate

    /// <summary>
    /// The value is left untouched when the InstallDate column is empty, so a repeated load keeps
    /// an earlier date instead of resetting it to null.
    /// </summary>
    private DateTime? installDate = null;
    public DateTime? InstallDate
    {
      get { return installDate; }
      set
      {
        OnPropertyChanging("InstallDate");
        installDate = value;
        OnPropertyChanged("InstallDate");
      }
    }

    #endregion

    #region LoggedInUser

    private string loggedInUser = null;
    public string LoggedInUser
    {
      get { return loggedInUser; }
      set
      {
        OnPropertyChanging("LoggedInUser");
        loggedInUser = value;
        OnPropertyChanged("LoggedInUser");
      }
    }

    #endregion

    #region MachineName

    private string machineName = null;
    public string MachineName
    {
      get { return machineName; }
      set
      {
        OnPropertyChanging("MachineName");
        machineName = value;
        OnPropertyChanged("MachineName");
      }
    }

    #endregion

    #region OsBitness

    private string osBitness = null;
    public string OsBitness
    {
      get { return osBitness; }
      set
      {
        OnPropertyChanging("OsBitness");
        osBitness = value;
        OnPropertyChanged("OsBitness");
      }
    }

    #endregion

    #region OsBuild

    private string osBuild = null;
    public string OsBuild
    {
      get { return osBuild; }
      set
      {
        OnPropertyChanging("OsBuild");
        osBuild = value;
        OnPropertyChanged("OsBuild");
      }
    }

    #endregion

    #region OsString

    private string osString = null;
    public string OsString
    {
      get { return osString; }
      set
      {
        OnPropertyChanging("OsString");
        osString = value;
        OnPropertyChanged("OsString");
      }
    }

    #endregion

    #region PatchLevel

    private string patchLevel = null;
    public string PatchLevel
    {
      get { return patchLevel; }
      set
      {
        OnPropertyChanging("PatchLevel");
        patchLevel = value;
        OnPropertyChanged("PatchLevel");
      }
    }

    #endregion

    #region PrimaryNetworkAdapterMAC

    /// <summary>
    /// This comes from the NetworkAdapter column, not from the adapter tables that the IP fallback
    /// reads.
    /// </summary>
    private string primaryNetworkAdapterMAC = null;
    public string PrimaryNetworkAdapterMAC
    {
      get { return primaryNetworkAdapterMAC; }
      set
      {
        OnPropertyChanging("PrimaryNetworkAdapterMAC");
        primaryNetworkAdapterMAC = value;
        OnPropertyChanged("PrimaryNetworkAdapterMAC");
      }
    }

    #endregion

    #region ProcessorIdentity

    private string processorIdentity = null;
    public string ProcessorIdentity
    {
      get { return processorIdentity; }
      set
      {
        OnPropertyChanging("ProcessorIdentity");
        processorIdentity = value;
        OnPropertyChanged("ProcessorIdentity");
      }
    }

    #endregion

    #region ProcessorType

    /// <summary>
    /// The region is named after the ProcessorType column that feeds this property.
    /// </summary>
    private string procType = null;
    public string ProcType
    {
      get { return procType; }
      set
      {
        OnPropertyChanging("ProcType");
        procType = value;
        OnPropertyChanged("ProcType");
      }
    }

    #endregion

    #region ProductId

    private string productId = null;
    public string ProductId
    {
      get { return productId; }
      set
      {
        OnPropertyChanging("ProductId");
        productId = value;
        OnPropertyChanged("ProductId");
      }
    }

    #endregion

    #region ProductName

    private string productName = null;
    public string ProductName
    {
      get { return productName; }
      set
      {
        OnPropertyChanging("ProductName");
        productName = value;
        OnPropertyChanged("ProductName");
      }
    }

    #endregion

    #region Organization

    private string registeredOrganization = null;
    public string RegisteredOrganization
    {
      get { return registeredOrganization; }
      set
      {
        OnPropertyChanging("RegisteredOrganization");
        registeredOrganization = value;
        OnPropertyChanged("RegisteredOrganization");
      }
    }

    #endregion

    #region Owner

    private string registeredOwner = null;
    public string RegisteredOwner
    {
      get { return registeredOwner; }
      set
      {
        OnPropertyChanging("RegisteredOwner");
        registeredOwner = value;
        OnPropertyChanged("RegisteredOwner");
      }
    }

    #endregion

    #region SystemDate

    /// <summary>
    /// This is parsed like InstallDate and likewise kept when the column is empty.
    /// </summary>
    private DateTime? systemDate = null;
    public DateTime? SystemDate
    {
      get { return systemDate; }
      set
      {
        OnPropertyChanging("SystemDate");
        systemDate = value;
        OnPropertyChanged("SystemDate");
      }
    }

    #endregion

    #region SystemDirectory

    private string systemDirectory = null;
    public string SystemDirectory
    {
      get { return systemDirectory; }
      set
      {
        OnPropertyChanging("SystemDirectory");
        systemDirectory = value;
        OnPropertyChanged("SystemDirectory");
      }
    }

    #endregion

    #region TimeZoneDST

    private string timeZoneDST = null;
    public string TimeZoneDST
    {
      get { return timeZoneDST; }
      set
      {
        OnPropertyChanging("TimeZoneDST");
        timeZoneDST = value;
        OnPropertyChanged("TimeZoneDST");
      }
    }

    #endregion

    #region TimeZoneStandard

    private string timeZoneStandard = null;
    public string TimeZoneStandard
    {
      get { return timeZoneStandard; }
      set
      {
        OnPropertyChanging("TimeZoneStandard");
        timeZoneStandard = value;
        OnPropertyChanged("TimeZoneStandard");
      }
    }

    #endregion

    #region TotalPhysicalMemory

    /// <summary>
    /// The same rules as AvailablePhysicalMemory apply: the value is kept when the column is empty
    /// and set to null when the column holds a non-long value.
    /// </summary>
    private long? totalPhysicalMemory = null;
    public long? TotalPhysicalMemory
    {
      get { return totalPhysicalMemory; }
      set
      {
        OnPropertyChanging("TotalPhysicalMemory");
        totalPhysicalMemory = value;
        OnPropertyChanged("TotalPhysicalMemory");
      }
    }

    #endregion

    #region UpTime

    /// <summary>
    /// This is parsed from the Uptime column text and kept when the column is empty.
    /// </summary>
    private TimeSpan? upTime = null;
    public TimeSpan? UpTime
    {
      get { return upTime; }
      set
      {
        OnPropertyChanging("UpTime");
        upTime = value;
        OnPropertyChanged("UpTime");
      }
    }

    #endregion

    #region LitmusScriptID

    private string litmusScriptID = null;
    public string LitmusScriptID
    {
      get { return litmusScriptID; }
      set
      {
        if (value != litmusScriptID)
        {
          OnPropertyChanging("LitmusScriptID");
          litmusScriptID = value;
          OnPropertyChanged("LitmusScriptID");
        }
      }
    }

    #endregion

    #region ContainmentState

    private string containmentState = null;
    public string ContainmentState
    {
      get { return containmentState; }
      set
      {
        if (value != containmentState)
        {
          OnPropertyChanging("ContainmentState");
          containmentState = value;
          OnPropertyChanged("ContainmentState");
        }
      }
    }

    #endregion

    #region ClockSkew

    /// <summary>
    /// The nullable durations are compared by value: equal durations, or both null, raise no
    /// notification.
    /// </summary>
    private TimeSpan? clockSkew = null;
    public TimeSpan? ClockSkew
    {
      get { return clockSkew; }
      set
      {
        if (value != clockSkew)
        {
          OnPropertyChanging("ClockSkew");
          clockSkew = value;
          OnPropertyChanged("ClockSkew");
        }
      }
    }

    #endregion

    #region StateAgentStatus

    private string stateAgentStatus = null;
    public string StateAgentStatus
    {
      get { return stateAgentStatus; }
      set
      {
        if (value != stateAgentStatus)
        {
          OnPropertyChanging("StateAgentStatus");
          stateAgentStatus = value;
          OnPropertyChanged("StateAgentStatus");
        }
      }
    }

    #endregion

    #region Drives

    /// <summary>
    /// This holds the Drives column as one string; it is not split here.
    /// </summary>
    private string drives = null;
    public string Drives
    {
      get { return drives; }
      set
      {
        if (value != drives)
        {
          OnPropertyChanging("Drives");
          drives = value;
          OnPropertyChanged("Drives");
        }
      }
    }

    #endregion

    #region LoggedOnUser

    /// <summary>
    /// This is distinct from LoggedInUser; each is filled from its own column.
    /// </summary>
    private string loggedOnUser = null;
    public string LoggedOnUser
    {
      get { return loggedOnUser; }
      set
      {
        if (value != loggedOnUser)
        {
          OnPropertyChanging("LoggedOnUser");
          loggedOnUser = value;
          OnPropertyChanged("LoggedOnUser");
        }
      }
    }

    #endregion

  }
}
