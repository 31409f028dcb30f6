/*
 * Describes a host's system snapshot as one XML record: identity, operating system, memory, time
 * settings, network adapters and containment fields. Most properties wrap a private field and bind
 * to a short element name that differs from the property name, so the element strings, not the C#
 * names, fix the format. Nested BiosInfo and NetworkInfo, with NetworkInfo's IpInfo and
 * IpGateways, serialize as child elements and arrays. Their ToString overrides give short labels
 * for display.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using Quarizo;

namespace Quarizo.Apollo
{
	/// <summary>
	/// One SystemInfoItem describes one host, and IsSingleRecord marks the format as holding a
	/// single record inside the itemList container. MemberOf places it in the ResultDataOnly set,
	/// which FentaLioFormat publishes.
	/// </summary>
	[XsdDataFormat("http://schemas.quarizo.com/2013/11/", "mir.w32system", IsSingleRecord = true, ContainerName = "itemList", MemberOf = "ResultDataOnly")]
	[XmlType("SystemInfoItem")]
	public class SystemInfoItem : ItemBase
	{
		/// <summary>
		/// Each private field backs exactly one property and is touched only by that property's
		/// getter and setter, so the class holds no state beyond the serialized values.
		/// </summary>
		private string drives;

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("drives")]
		[Display(SingularNoun = "Drives")]
		public string Drives
		{
			get { return this.drives; }
			set
			{ this.drives = value; }
		}
		
		private string loggedOnUser;

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("loggedOnUser")]
		[Display(SingularNoun = "Logged on User")]
		public string LoggedOnUser
		{
			get { return this.loggedOnUser; }
			set
			{ this.loggedOnUser = value; }
		}
		
		private string systemDirectory;

		/// <summary>
		/// The element name is "directory", not the property name. Renaming the property keeps the
		/// XML format, while editing this string changes it.
		/// </summary>
		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("directory")]
		[Display(SingularNoun = "System Directory")]
		public string SystemDirectory
		{
			get { return this.systemDirectory; }
			set
			{ this.systemDirectory = value; }
		}
		
		private string machineName;

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("machine")]
		[Display(SingularNoun = "Machine Name")]
		public string MachineName
		{
			get { return this.machineName; }
			set
			{ this.machineName = value; }
		}
		
		/// <summary>
		/// Nullable, so a record without a memory figure leaves it null instead of reporting zero
		/// bytes. The Display label gives bytes as the unit.
		/// </summary>
		private Nullable<UInt64> totalPhysicalMemory;

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("totalphysical")]
		[Display(SingularNoun = "Total Physical Memory (in Bytes)")]
		public Nullable<UInt64> TotalPhysicalMemory
		{
			get { return this.totalPhysicalMemory; }
			set
			{ this.totalPhysicalMemory = value; }
		}
		
		private Nullable<UInt64> availablePhysicalMemory;

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("availphysical")]
		[Display(SingularNoun = "Available Physical Memory (in Bytes)")]
		public Nullable<UInt64> AvailablePhysicalMemory
		{
			get { return this.availablePhysicalMemory; }
			set
			{ this.availablePhysicalMemory = value; }
		}
		
		/// <summary>
		/// Unlike ClockSkew, UpTime is not nullable, so a record without an uptime element keeps
		/// TimeSpan.Zero.
		/// </summary>
		private TimeSpan uptime;

		/// <summary>
		/// TimeSpan has no XML form of its own. The Type argument routes this element through
		/// Quarizo.Duration, and removing it would change or break the serialized format.
		/// </summary>
		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("uptime", Type = typeof(Quarizo.Duration))]
		[Display(SingularNoun = "Uptime")]
		public TimeSpan UpTime
		{
			get { return this.uptime; }
			set
			{ this.uptime = value; }
		}
		
		private string osString;

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("OS")]
		[Display(SingularNoun = "Operating System")]
		public string OsString
		{
			get { return this.osString; }
			set
			{ this.osString = value; }
		}
		
		private string osBitness;

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("OSbitness")]
		[Display(SingularNoun = "Operating System Bitness")]
		public string OsBitness
		{
			get { return this.osBitness; }
			set
			{ this.osBitness = value; }
		}
		
		private string hostname;

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("hostname")]
		[Display(SingularNoun = "Hostname")]
		public string Hostname
		{
			get { return this.hostname; }
			set
			{ this.hostname = value; }
		}
		
		/// <summary>
		/// A nullable DateTime lets a missing system date stay null rather than becoming
		/// DateTime.MinValue.
		/// </summary>
		private Nullable<DateTime> systemDate;

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("date")]
		[Display(SingularNoun = "System Date")]
		public Nullable<DateTime> SystemDate
		{
			get { return this.systemDate; }
			set
			{ this.systemDate = value; }
		}
		
		private string loggedInUser;

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("user")]
		[Display(SingularNoun = "Logged in User")]
		public string LoggedInUser
		{
			get { return this.loggedInUser; }
			set
			{ this.loggedInUser = value; }
		}
		
		private string domain;

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("domain")]
		[Display(SingularNoun = "Domain")]
		public string Domain
		{
			get { return this.domain; }
			set
			{ this.domain = value; }
		}
		
		private string processorIdentity;

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("processor")]
		[Display(SingularNoun = "Processor")]
		public string ProcessorIdentity
		{
			get { return this.processorIdentity; }
			set
			{ this.processorIdentity = value; }
		}
		
		private string patchLevel;

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("patchLevel")]
		[Display(SingularNoun = "Patch Level")]
		public string PatchLevel
		{
			get { return this.patchLevel; }
			set
			{ this.patchLevel = value; }
		}
		
		private string osBuild;

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("buildNumber")]
		[Display(SingularNoun = "OS Build Number")]
		public string OsBuild
		{
			get { return this.osBuild; }
			set
			{ this.osBuild = value; }
		}
		
		private string procType;

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("procType")]
		[Display(SingularNoun = "Processor Type")]
		public string ProcType
		{
			get { return this.procType; }
			set
			{ this.procType = value; }
		}
		
		private string productId;

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("productID")]
		[Display(SingularNoun = "Product ID")]
		public string ProductId
		{
			get { return this.productId; }
			set
			{ this.productId = value; }
		}
		
		private string productName;

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("productName")]
		[Display(SingularNoun = "Product Name")]
		public string ProductName
		{
			get { return this.productName; }
			set
			{ this.productName = value; }
		}
		
		private string registeredOrganization;

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("regOrg")]
		[Display(SingularNoun = "Registered Organization")]
		public string RegisteredOrganization
		{
			get { return this.registeredOrganization; }
			set
			{ this.registeredOrganization = value; }
		}
		
		private string registeredOwner;

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("regOwner")]
		[Display(SingularNoun = "Registered Owner")]
		public string RegisteredOwner
		{
			get { return this.registeredOwner; }
			set
			{ this.registeredOwner = value; }
		}
		
		private Nullable<DateTime> installDate;

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("installDate")]
		[Display(SingularNoun = "Install Date")]
		public Nullable<DateTime> InstallDate
		{
			get { return this.installDate; }
			set
			{ this.installDate = value; }
		}
		
		/// <summary>
		/// This top-level MAC element sits beside the per-adapter MAC inside each networkInfo, so
		/// the same element name appears at two depths.
		/// </summary>
		private string primaryNetworkAdapterMAC;

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("MAC")]
		[Display(SingularNoun = "MAC Address")]
		public string PrimaryNetworkAdapterMAC
		{
			get { return this.primaryNetworkAdapterMAC; }
			set
			{ this.primaryNetworkAdapterMAC = value; }
		}
		
		private string timezoneDST;

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("timezoneDST")]
		[Display(SingularNoun = "Timezone (DST)")]
		public string TimeZoneDST
		{
			get { return this.timezoneDST; }
			set
			{ this.timezoneDST = value; }
		}
		
		private string timezoneStandard;

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("timezoneStandard")]
		[Display(SingularNoun = "Timezone (Standard)")]
		public string TimeZoneStandard
		{
			get { return this.timezoneStandard; }
			set
			{ this.timezoneStandard = value; }
		}


		private string stateAgentStatus;
		
		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("stateAgentStatus")]
		[Display(SingularNoun = "State Agent Status")]
		public string StateAgentStatus
		{
			get { return this.stateAgentStatus; }
			set
			{ this.stateAgentStatus = value; }
		}

		/// <summary>
		/// Nullable and routed through Quarizo.Duration, like UpTime, so a missing clock skew stays
		/// null instead of zero.
		/// </summary>
		private Nullable<TimeSpan> clockSkew;

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("clockSkew", Type = typeof(Quarizo.Duration))]
		[Display(SingularNoun = "Clock Skew")]
		public Nullable<TimeSpan> ClockSkew
		{
			get { return this.clockSkew; }
			set
			{ this.clockSkew = value; }
		}

		/// <summary>
		/// These later members use auto-properties instead of backing fields. Their XML and display
		/// behaviour comes from the attributes alone, so both styles serialize the same way.
		/// </summary>
		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("appVersion")]
		[Display(SingularNoun = "Application Version")]
		public string AppVersion { get; set; }

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("appConfigHash")]
		[Display(SingularNoun = "Application Configuration Hash")]
		public string AppConfigHash { get; set; }

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("primaryIpv4Address")]
		[Display(SingularNoun = "Primary IPv4 Address")]
		public string PrimaryIPv4Address { get; set; }

		/// <summary>
		/// Sits next to primaryIpv4Address, so a record can carry both a general primary address
		/// and an IPv4-specific one.
		/// </summary>
		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("primaryIpAddress")]
		[Display(SingularNoun = "Primary Address")]
		public string PrimaryIPAddress { get; set; }

		/// <summary>
		/// Held as a free string, so this class enforces no set of allowed states.
		/// </summary>
		private string containmentState;

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("containmentState")]
		[Display(SingularNoun = "Containment State")]
		public string ContainmentState
		{
			get { return this.containmentState; }
			set
			{ this.containmentState = value; }
		}

		private StringList containmentWhitelistArray;

		/// <summary>
		/// XmlArray plus XmlArrayItem give a containmentWhitelistArray wrapper element with one ip
		/// child per entry, so two entries produce two ip elements inside it.
		/// </summary>
		[System.ComponentModel.ReadOnly(true)]
		[XmlArray("containmentWhitelistArray")]
		[XmlArrayItem("ip")]
		[Display(SingularNoun = "Containment White List Array", Hide = true)]
		public StringList ContainmentWhitelistArray
		{
			get { return this.containmentWhitelistArray; }
			set
			{ this.containmentWhitelistArray = value; }
		}

		private string litmusScriptID;

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("litmusScriptID")]
		[Display(SingularNoun = "Litmus ScriptID")]
		public string LitmusScriptID
		{
			get { return this.litmusScriptID; }
			set
			{ this.litmusScriptID = value; }
		}

		/// <summary>
		/// Nested type for the biosInfo element, reached only through the Bios property.
		/// </summary>
		public class BiosInfo
		{
			private string biosDate;

			[System.ComponentModel.ReadOnly(true)]
			[XmlElement("biosDate")]
			[Display(SingularNoun = "BIOS Date")]
			public string BiosDateString
			{
				get { return this.biosDate; }
				set
				{ this.biosDate = value; }
			}

			private string biosVersion;

			[System.ComponentModel.ReadOnly(true)]
			[XmlElement("biosVersion")]
			[Display(SingularNoun = "BIOS Version")]
			public string BiosVersion
			{
				get { return this.biosVersion; }
				set
				{ this.biosVersion = value; }
			}

			/// <summary>
			/// Prints the version and then the date in brackets, so version "V1" with date string
			/// "D1" gives "V1 [D1]". A null part prints as empty.
			/// </summary>
			public override string ToString()
			{
				return string.Format("{0} [{1}]", BiosVersion, BiosDateString);
			}
		}
		private BiosInfo bios;
		
		/// <summary>
		/// ExpandableObjectConverter lets a property grid open Bios into its two fields instead of
		/// showing only its ToString text.
		/// </summary>
		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("biosInfo")]
		[System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
		[Display(SingularNoun = "BIOS Info")]
		public BiosInfo Bios
		{
			get { return this.bios; }
			set
			{ this.bios = value; }
		}

		/// <summary>
		/// Describes one network adapter. Instances live in NetworkInfoList and serialize as
		/// networkInfo elements inside networkArray.
		/// </summary>
		public class NetworkInfo
		{
			private string adapter;

			[System.ComponentModel.ReadOnly(true)]
			[XmlElement("adapter")]
			[Display(SingularNoun = "Adapter")]
			public string Adapter
			{
				get { return this.adapter; }
				set
				{ this.adapter = value; }
			}

			/// <summary>
			/// Description is the only NetworkInfo property without ReadOnly(true), so a property
			/// grid allows editing it. It is also what ToString returns.
			/// </summary>
			private string description;

			[XmlElement("description")]
			[Display(SingularNoun = "Description")]
			public string Description
			{
				get { return this.description; }
				set
				{ this.description = value; }
			}

			private string macAddress;

			[System.ComponentModel.ReadOnly(true)]
			[XmlElement("MAC")]
			[Display(SingularNoun = "MAC Address")]
			public string MacAddress
			{
				get { return this.macAddress; }
				set
				{ this.macAddress = value; }
			}

			/// <summary>
			/// Describes one address entry of an adapter, serialized as an ipInfo element under
			/// ipArray.
			/// </summary>
			public class IpInfo
			{
				private string ipAddress;

				[System.ComponentModel.ReadOnly(true)]
				[XmlElement("ipAddress")]
				[Display(SingularNoun = "IP Address")]
				public string IpAddress
				{
					get { return this.ipAddress; }
					set
					{ this.ipAddress = value; }
				}

				[System.ComponentModel.ReadOnly(true)]
				[XmlElement("ipv6Address")]
				[Display(SingularNoun = "IP Address")]
				public string Ipv6Address { get; set; }

				private string subnetMask;

				[System.ComponentModel.ReadOnly(true)]
				[XmlElement("subnetMask")]
				[Display(SingularNoun = "Subnet Mask")]
				public string SubnetMask
				{
					get { return this.subnetMask; }
					set
					{ this.subnetMask = value; }
				}
                /// <summary>
                /// Reads the fields directly and leaves out Ipv6Address, so address "A" with mask
                /// "M" prints "Ip:A Mask:M", and an entry with only an IPv6 address prints "Ip:
                /// Mask:".
                /// </summary>
                public override string ToString()
                {
                    return string.Format("Ip:{0} Mask:{1}",this.ipAddress,this.subnetMask);
                }
			}

			/// <summary>
			/// Holds the IPv4 and IPv6 gateway lists together. Both are hidden by default, and the
			/// second Display attribute hides them again in the grid context.
			/// </summary>
			public class IpGateways
			{
				[System.ComponentModel.ReadOnly(true)]
				[XmlElement("ipGateway")]
				[Display(SingularNoun = "IP Gateway List", Hide = true)]
				[Display(Context = "grid", Hide = true)]
				public StringList IpGatewayList { get; set; }

				[System.ComponentModel.ReadOnly(true)]
				[XmlElement("ipv6Gateway")]
				[Display(SingularNoun = "IP V6 Gateway List", Hide = true)]
				[Display(Context = "grid", Hide = true)]
				public StringList Ipv6GatewayList { get; set; }
			}

			private List<IpInfo> ipInfoList;
			
			[XmlArray("ipArray")]
			[XmlArrayItem("ipInfo")]
			[System.ComponentModel.ReadOnly(true)]
			[Display(SingularNoun = "IP Info List", Hide = true)]
			public List<IpInfo> IpInfoList
			{
				get { return this.ipInfoList; }
				set
				{ this.ipInfoList = value; }
			}

			/// <summary>
			/// This property is named IpGatewayList but its type is IpGateways, whose own
			/// IpGatewayList holds the IPv4 strings. In XML it is an ipGatewayArray element whose
			/// children are the ipGateway and ipv6Gateway elements.
			/// </summary>
			[XmlElement("ipGatewayArray")]
			[System.ComponentModel.ReadOnly(true)]
			public IpGateways IpGatewayList { get; set; }

			/// <summary>
			/// Gives a dhcpServerArray wrapper element with one dhcpServer child per server string.
			/// </summary>
			[XmlArray("dhcpServerArray")]
			[XmlArrayItem("dhcpServer")]
			[System.ComponentModel.ReadOnly(true)]
			[Display(SingularNoun = "DHCP Server List", Hide = true)]
			[Display(Context = "grid", Hide = true)]
			public StringList DhcpServerList { get; set; }

			/// <summary>
			/// Nullable, so a missing lease time stays null instead of DateTime.MinValue.
			/// </summary>
			private Nullable<DateTime> dhcpLeaseExpires;

			[System.ComponentModel.ReadOnly(true)]
			[XmlElement("dhcpLeaseExpires")]
			[Display(SingularNoun = "DHCP Lease Expires")]
			public Nullable<DateTime> DhcpLeaseExpires
			{
				get { return this.dhcpLeaseExpires; }
				set
				{ this.dhcpLeaseExpires = value; }
			}

			private Nullable<DateTime> dhcpLeaseObtained;

			[System.ComponentModel.ReadOnly(true)]
			[XmlElement("dhcpLeaseObtained")]
			[Display(SingularNoun = "DHCP Lease Obtained")]
			public Nullable<DateTime> DhcpLeaseObtained
			{
				get { return this.dhcpLeaseObtained; }
				set
				{ this.dhcpLeaseObtained = value; }
			}

            /// <summary>
            /// Returns Description, which is null when the adapter has none.
            /// </summary>
            public override string ToString() { return Description; }
        }
		private List<NetworkInfo> networkInfoList;
		
		/// <summary>
		/// The two Display attributes hide the list both by default and in the grid context. In XML
		/// it is a networkArray element with one networkInfo child per adapter.
		/// </summary>
		[System.ComponentModel.ReadOnly(true)]
		[XmlArrayItem("networkInfo")]
		[XmlArray("networkArray")]
		[Display(Context = "grid", Hide = true)]
		[Display(SingularNoun = "Network Info List", Hide = true)]
		public List<NetworkInfo> NetworkInfoList
		{
			get { return this.networkInfoList; }
			set
			{ this.networkInfoList = value; }
		}
	}
}
