/*
 * Describes one ARP cache entry as a data-only record that XmlSerializer reads and writes. Each
 * property is bound to a fixed element name and marked read-only for property grids. The class
 * attribute registers it as an XSD data format whose lists sit inside an itemList container.
 */
using System;
using System.Xml.Serialization;

using Quarizo;

namespace Quarizo.Apollo
{
	/// <summary>
	/// The namespace URI and format name identify this format, and FentaLioFormat adds aliases that
	/// swap the host part of this URI for each of its other schema hosts.
	/// </summary>
	[XsdDataFormat("http://schemas.quarizo.com/2013/11/", "mir.w32network-arp", ContainerName = "itemList", MemberOf = "ResultDataOnly")]
	public class ArpEntryItem : ItemBase
	{
		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("Interface")]
		[Display(SingularNoun = "Interface")]
		public string Interface { get; set; }

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("PhysicalAddress")]
		[Display(SingularNoun = "Physical Address")]
		public string PhysicalAddress { get; set; }

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("IPv6Address")]
		[Display(SingularNoun = "IPv6 Address")]
		public string IPv6Address { get; set; }

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("IPv4Address")]
		[Display(SingularNoun = "IPv4 Address")]
		public string IPv4Address { get; set; }

		/// <summary>
		/// Nullable enums let an entry carry no cache type or state at all, instead of taking the
		/// enum's default member.
		/// </summary>
		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("CacheType")]
		[Display(SingularNoun = "Cache Type")]
		public ArpCacheTypes? CacheType { get; set; }

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("InterfaceType")]
		[Display(SingularNoun = "Interface Type")]
		public string InterfaceType { get; set; }

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("State")]
		[Display(SingularNoun = "State")]
		public ArpStateTypes? State { get; set; }

		/// <summary>
		/// IsRouter is not nullable, so an entry without this element reads back as false.
		/// </summary>
		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("IsRouter")]
		[Display(SingularNoun = "Is Router")]
		public bool IsRouter { get; set; }

		/// <summary>
		/// The reachability times are durations, not timestamps, and are serialized through
		/// Quarizo.Duration.
		/// </summary>
		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("LastReachable", Type = typeof(Quarizo.Duration))]
		[Display(SingularNoun = "Last Reachable")]
		public TimeSpan? LastReachable { get; set; }

		[System.ComponentModel.ReadOnly(true)]
		[XmlElement("LastUnreachable", Type = typeof(Quarizo.Duration))]
		[Display(SingularNoun = "Last Unreachable")]
		public TimeSpan? LastUnreachable { get; set; }
	}
}
