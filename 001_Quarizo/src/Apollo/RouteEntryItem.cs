/*
 * Describes one routing-table entry as a data-only record for XmlSerializer. Each property is
 * bound to a fixed element name and is read-only in property grids. The class attribute registers
 * it as an XSD data format in the ResultDataOnly set, contained in itemList.
 */
using System;
using System.Xml.Serialization;

using Quarizo;

namespace Quarizo.Apollo
{
	/// <summary>
	/// Uses the same namespace URI as the ARP entry format and differs only in the format name, so
	/// FentaLioFormat's host aliases apply to both alike.
	/// </summary>
	[XsdDataFormat("http://schemas.quarizo.com/2013/11/", "mir.w32network-route", ContainerName = "itemList", MemberOf = "ResultDataOnly")]
	public class RouteEntryItem : ItemBase
	{
		/// <summary>
		/// IsIPv6 is the only non-nullable value field here, so a record without this element reads
		/// back as false.
		/// </summary>
		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("IsIPv6")]
		[Display(SingularNoun = "Is IPv6")]
		public bool IsIPv6 { get; set; }

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("Interface")]
		[Display(SingularNoun = "Interface")]
		public string Interface { get; set; }

		/// <summary>
		/// Destination, Gateway and Netmask are kept as text and never parsed, so any address
		/// notation passes through as written.
		/// </summary>
		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("Destination")]
		[Display(SingularNoun = "Destination")]
		public string Destination { get; set; }

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("Gateway")]
		[Display(SingularNoun = "Gateway")]
		public string Gateway { get; set; }

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("Netmask")]
		[Display(SingularNoun = "Netmask")]
		public string Netmask { get; set; }

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("RouteType")]
		[Display(SingularNoun = "Route Type")]
		public RouteTypes? RouteType { get; set; }

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("Protocol")]
		[Display(SingularNoun = "Protocol")]
		public string Protocol { get; set; }

		/// <summary>
		/// The lifetime and age values are nullable TimeSpans mapped through Quarizo.Duration.
		/// Without the Type argument, XmlSerializer cannot read or write them in this format.
		/// </summary>
		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("ValidLifetime", Type=typeof(Quarizo.Duration))]
		[Display(SingularNoun = "Valid Lifetime")]
		public TimeSpan? ValidLifetime { get; set; }

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("PreferredLifetime", Type = typeof(Quarizo.Duration))]
		[Display(SingularNoun = "Preferred Lifetime")]
		public TimeSpan? PreferredLifetime { get; set; }

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("RouteAge", Type = typeof(Quarizo.Duration))]
		[Display(SingularNoun = "Route Age")]
		public TimeSpan? RouteAge { get; set; }

		/// <summary>
		/// UInt64? lets an absent metric stay null and apart from a metric of zero.
		/// </summary>
		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("Metric")]
		[Display(SingularNoun = "Metric")]
		public UInt64? Metric { get; set; }

		/// <summary>
		/// These flags are three-state: true, false, or null when no value was given.
		/// </summary>
		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("IsLoopback")]
		[Display(SingularNoun = "Is Loopback")]
		public Boolean? IsLoopback { get; set; }

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("IsAutoconfigureAddress")]
		[Display(SingularNoun = "Is Auto-configure Address")]
		public Boolean? IsAutoconfigureAddress { get; set; }

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("IsPublish")]
		[Display(SingularNoun = "Is Publish")]
		public Boolean? IsPublish { get; set; }

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("IsImmortal")]
		[Display(SingularNoun = "Is Immortal")]
		public Boolean? IsImmortal { get; set; }

		/// <summary>
		/// Origin is a plain string, unlike RouteType, so this class enforces no set of values for
		/// it.
		/// </summary>
		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("Origin")]
		[Display(SingularNoun = "Origin")]
		public string Origin { get; set; }
	}
}
