/*
 * Loads the network adapters with SystemID '1' from the session database into NetworkInfo objects
 * for a grid-based navigation node. For each adapter row, InitializeContent runs three queries
 * keyed by the adapter ID to collect its IP address/mask pairs, DHCP servers and gateways. It
 * attaches each result as a list. NetworkInfo derives its HasIpInfos, HasDhcpServers and
 * HasIpGateways flags when a list is assigned, and IpInfoViewModel holds one address/mask pair.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using BelbeVia.Data;

namespace BelbeVia.UI.ViewModel
{
  public class NetwokAdaptersNodeViewModel : GridNodeViewModel
  {
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    public NetwokAdaptersNodeViewModel(AuditTypeContext context)
      : base(AuditType.SystemNetworkAdapters, context)
    {
    }

    #region NetworkInfoList

    private List<NetworkInfo> networkInfoList = null;
    /// <summary>
    /// The setter notifies on every assignment, even of the same list. Items added later with
    /// List.Add raise no notification of their own.
    /// </summary>
    public List<NetworkInfo> NetworkInfoList
    {
      get { return networkInfoList; }
      set
      {
        OnPropertyChanging("NetworkInfoList");
        networkInfoList = value;
        OnPropertyChanged("NetworkInfoList");
      }
    }

    #endregion

    /// <summary>
    /// A missing manager or session, or a missing or closed database, throws to the caller because
    /// those checks sit before the try. Any error inside the try is only logged at debug level.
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
        throw new ApplicationException("Can not update System's Network Adapter Information, database not yet opened");
      }

      try
      {
        // An existing list is appended to, not cleared, so a second run adds every adapter again.
        if (NetworkInfoList == null)
        {
          NetworkInfoList = new List<NetworkInfo>();
        }
        const string sql = "SELECT * FROM NetworkAdapters Where SystemID = '1'";
        foreach (DataRow row in database.ExecuteQueryEnumerable(sql))
        {
          var networkInfo = new NetworkInfo();
          // A cast with as string yields null for DBNull or any non-string value, so such fields
          // stay null instead of failing.
          networkInfo.Adapter = row["Adapter"] as string;
          networkInfo.Description = row["Description"] as string;
          networkInfo.MacAddress = row["MACAddress"] as string;

          // DBNull.ToString() is empty, so a null column leaves the date null. Other text goes
          // through DateTime.Parse with the current culture. A FormatException jumps to the catch
          // below, and the load ends with the adapters added so far.
          if (!string.IsNullOrEmpty(row["DHCPLeaseExpires"].ToString()))
          {
            networkInfo.DhcpLeaseExpires = DateTime.Parse(row["DHCPLeaseExpires"].ToString());
          }

          if (!string.IsNullOrEmpty(row["DHCPLeaseObtained"].ToString()))
          {
            networkInfo.DhcpLeaseObtained = DateTime.Parse(row["DHCPLeaseObtained"].ToString());
          }


          // The ID is read through its text, so a null or non-numeric ID throws and ends the loop
          // just as an unreadable date does.
          int networkAdapterId = int.Parse(row["ID"].ToString());
          var ipInfoList = new List<IpInfoViewModel>();
          var dhcpServerList = new List<string>();
          var ipGatewayList = new List<string>();

          const string netAdapterIPAddressSql = "SELECT * FROM NetworkAdapterIPAddresses Where NetworkAdapterID = @netId";
          foreach (DataRow inRow in database.ExecuteQueryEnumerable(netAdapterIPAddressSql, new QueryParameter("@netId", networkAdapterId)))
          {
            var ipInfo = new IpInfoViewModel();
            ipInfo.IpAddress = inRow["IPAddress"] as string;
            ipInfo.SubnetMask = inRow["SubnetMask"] as string;
            // A pair is kept when either half is present. For example, an address with an empty
            // mask is kept, while a row with both empty is dropped.
            if (!string.IsNullOrEmpty(ipInfo.IpAddress) || !string.IsNullOrEmpty(ipInfo.SubnetMask))
            {
              ipInfoList.Add(ipInfo);
            }
          }
          // The lists are filled before being assigned because assignment is what computes the Has
          // flags. Adding to a list afterwards would not update its flag.
          networkInfo.IpInfoList = ipInfoList;

          const string dhcpServerSql = "SELECT * FROM NetworkAdapterDHCPServers Where NetworkAdapterID = @netId";
          foreach (DataRow inRow in database.ExecuteQueryEnumerable(dhcpServerSql, new QueryParameter("@netId", networkAdapterId)))
          {
            // Empty and DBNull addresses are skipped; duplicate addresses are kept.
            if (!string.IsNullOrEmpty(inRow["IPAddress"].ToString()))
            {
              dhcpServerList.Add(inRow["IPAddress"].ToString());
            }
          }
          networkInfo.DhcpServerList = dhcpServerList;

          const string ipGatewaySql = "SELECT * FROM NetworkAdapterIPGateways Where NetworkAdapterID = @netId";
          foreach (DataRow inRow in database.ExecuteQueryEnumerable(ipGatewaySql, new QueryParameter("@netId", networkAdapterId)))
          {
            if (!string.IsNullOrEmpty(inRow["IPAddress"].ToString()))
            {
              ipGatewayList.Add(inRow["IPAddress"].ToString());
            }
          }
          networkInfo.IpGatewayList = ipGatewayList;

          NetworkInfoList.Add(networkInfo);
        }

        // This check is reached only when the loop finishes. An exception skips it, so a failed
        // load does not set the loading-problem fields.
        if (NetworkInfoList == null || NetworkInfoList.Count <= 0)
        {
          HasLoadingProblems = true;
          LoadingProblemsTitle = "Network Adapter Information Not Available";
          LoadingProblemsDescription = "No network adapter information was found for this machine";
        }
      }
      catch (Exception ex)
      {
        log.DebugFormat("System network information does not exist: {0}", ex.Message);
      }
    }
  }

  public class NetworkInfo : UserViewModel
  {
    #region Adapter

    private string adapter = null;
    public string Adapter
    {
      get { return adapter; }
      set
      {
        OnPropertyChanging("Adapter");
        adapter = value;
        OnPropertyChanged("Adapter");
      }
    }

    #endregion

    #region Description

    private string description = null;
    public string Description
    {
      get { return description; }
      set
      {
        OnPropertyChanging("Description");
        description = value;
        OnPropertyChanged("Description");
      }
    }

    #endregion

    #region MacAddress

    private string macAddress = null;
    public string MacAddress
    {
      get { return macAddress; }
      set
      {
        OnPropertyChanging("MacAddress");
        macAddress = value;
        OnPropertyChanged("MacAddress");
      }
    }

    #endregion

    #region HasIpInfos

    private bool hasIpInfos = false;
    public bool HasIpInfos
    {
      get { return hasIpInfos; }
      set
      {
        if (value != hasIpInfos)
        {
          OnPropertyChanging("HasIpInfos");
          hasIpInfos = value;
          OnPropertyChanged("HasIpInfos");
        }
      }
    }

    #endregion

    #region IpInfoList

    private List<IpInfoViewModel> ipInfoList = null;
    public List<IpInfoViewModel> IpInfoList
    {
      get { return ipInfoList; }
      set
      {
        OnPropertyChanging("IpInfoList");
        ipInfoList = value;
        OnPropertyChanged("IpInfoList");
      }
    }

    /// <summary>
    /// The flag is true only for a non-null list with at least one entry. For example, assigning an
    /// empty list sets it to false.
    /// </summary>
    protected virtual void OnIpInfoListChanged()
    {
      HasIpInfos = (IpInfoList != null && IpInfoList.Count > 0);
    }

    #endregion

    #region HasIpGateways

    private bool hasIpGateways = false;
    public bool HasIpGateways
    {
      get { return hasIpGateways; }
      set
      {
        if (value != hasIpGateways)
        {
          OnPropertyChanging("HasIpGateways");
          hasIpGateways = value;
          OnPropertyChanged("HasIpGateways");
        }
      }
    }

    #endregion

    #region IpGatewayList

    private List<string> ipGatewayList = null;
    public List<string> IpGatewayList
    {
      get { return ipGatewayList; }
      set
      {
        OnPropertyChanging("IpGatewayList");
        ipGatewayList = value;
        OnPropertyChanged("IpGatewayList");
      }
    }

    protected virtual void OnIpGatewayListChanged()
    {
      HasIpGateways = (IpGatewayList != null && IpGatewayList.Count > 0);
    }

    #endregion

    #region HasDhcpServers

    private bool hasDhcpServers = false;
    public bool HasDhcpServers
    {
      get { return hasDhcpServers; }
      set
      {
        if (value != hasDhcpServers)
        {
          OnPropertyChanging("HasDhcpServers");
          hasDhcpServers = value;
          OnPropertyChanged("HasDhcpServers");
        }
      }
    }

    #endregion

    #region DhcpServerList

    private List<string> dhcpServerList = null;
    public List<string> DhcpServerList
    {
      get { return dhcpServerList; }
      set
      {
        OnPropertyChanging("DhcpServerList");
        dhcpServerList = value;
        OnPropertyChanged("DhcpServerList");
      }
    }

    protected virtual void OnDhcpServerListChanged()
    {
      HasDhcpServers = (DhcpServerList != null && DhcpServerList.Count > 0);
    }

    #endregion

    #region DhcpLeaseExpires

    private DateTime? dhcpLeaseExpires = null;
    public DateTime? DhcpLeaseExpires
    {
      get { return dhcpLeaseExpires; }
      set
      {
        OnPropertyChanging("DhcpLeaseExpires");
        dhcpLeaseExpires = value;
        OnPropertyChanged("DhcpLeaseExpires");
      }
    }

    #endregion

    #region DhcpLeaseObtained

    private DateTime? dhcpLeaseObtained = null;
    public DateTime? DhcpLeaseObtained
    {
      get { return dhcpLeaseObtained; }
      set
      {
        OnPropertyChanging("DhcpLeaseObtained");
        dhcpLeaseObtained = value;
        OnPropertyChanged("DhcpLeaseObtained");
      }
    }

    #endregion

    /// <summary>
    /// Each list change recomputes its Has flag before the base notification for the list, so
    /// listeners to the list already see the updated flag.
    /// </summary>
    protected override void OnPropertyChanged(string property)
    {
      switch (property)
      {
        case "DhcpServerList": OnDhcpServerListChanged(); break;
        case "IpGatewayList": OnIpGatewayListChanged(); break;
        case "IpInfoList": OnIpInfoListChanged(); break;
      }
      base.OnPropertyChanged(property);
    }
  }

  /// <summary>
  /// Either part of the pair may be null, because InitializeContent keeps a pair when only one half
  /// is present.
  /// </summary>
  public class IpInfoViewModel : UserViewModel
  {
    #region IpAddress

    private string ipAddress = null;
    public string IpAddress
    {
      get { return ipAddress; }
      set
      {
        OnPropertyChanging("IpAddress");
        ipAddress = value;
        OnPropertyChanged("IpAddress");
      }
    }

    #endregion

    #region SubnetMask

    private string subnetMask = null;
    public string SubnetMask
    {
      get { return subnetMask; }
      set
      {
        OnPropertyChanging("SubnetMask");
        subnetMask = value;
        OnPropertyChanged("SubnetMask");
      }
    }

    #endregion
  }
}
