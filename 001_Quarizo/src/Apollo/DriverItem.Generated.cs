/*
 * Defines a result record for one driver that XmlSerializer reads from and writes to XML. The
 * record has only auto properties and adds nothing beyond what HashItem provides. Most numeric
 * values are nullable 64-bit integers, so an element missing from the XML leaves the property null
 * rather than zero. Properties marked with HexConverter and HexNumberEditor are shown and edited
 * in a property grid through those types. ReadOnly(true) applies only to the grid: every property
 * keeps a public setter, which XmlSerializer needs in order to fill it while reading. The
 * XsdDataFormat attribute ties the class to a schema namespace and type name.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;

using Quarizo;

namespace Quarizo.Apollo {
	/// <summary>
	/// Declares the schema namespace and the type name mir.w32drivers-memory for this class, and
	/// puts its items in a container named itemList. Priority and MemberOf are passed as given.
	/// </summary>
	[global::Quarizo.XsdDataFormatAttribute("http://schemas.quarizo.com/2013/11/", "mir.w32drivers-memory", ContainerName="itemList", Priority=0, MemberOf="ResultDataOnly")]
	public class DriverItem : HashItem {
		#region Properties
		/// <summary>
		/// The editor and its base type are named by assembly-qualified strings, so they are
		/// resolved by reflection at run time and this assembly needs no compile-time reference to
		/// Quarizo.Model.UI. A misspelt name shows up only at run time, when no editor can be
		/// loaded.
		/// </summary>
		[Display(SingularNoun="Driver Object Address")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		public UInt64? DriverObjectAddress
		{ get; set; }

		/// <summary>
		/// ImageSize has no HexConverter or hex editor, so the grid shows it through the default
		/// converter for UInt64?, in decimal, while the neighbouring addresses use the hex types.
		/// </summary>
		[Display(SingularNoun="Image Size")]
		[ReadOnly(true)]
		public UInt64? ImageSize
		{ get; set; }

		[Display(SingularNoun="Image Base")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		public UInt64? ImageBase
		{ get; set; }

		/// <summary>
		/// A null DriverName is left out of the written XML, and it stays null when the element is
		/// absent on read.
		/// </summary>
		[Display(SingularNoun="Driver Name")]
		[ReadOnly(true)]
		public string DriverName
		{ get; set; }

		[Display(SingularNoun="Driver Init")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		public UInt64? DriverInit
		{ get; set; }

		[Display(SingularNoun="Driver Start I/O")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		public UInt64? DriverStartIo
		{ get; set; }

		[Display(SingularNoun="Driver Unload")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		public UInt64? DriverUnload
		{ get; set; }

		/// <summary>
		/// XmlElement on an array with no XmlArray wrapper writes each device as a repeated
		/// DeviceItem sibling directly under this item. For example, three devices give three
		/// DeviceItem elements with no enclosing list element. Display is applied twice, once
		/// plainly and once for the grid context, which compiles only because that attribute allows
		/// multiple uses; both hide the property.
		/// </summary>
		[Display(SingularNoun="Device Items", Hide=true)]
		[XmlElement("DeviceItem")]
		[ReadOnly(true)]
		[Display(Context="grid", Hide=true)]
		public DeviceItem[] DeviceItems
		{ get; set; }

		/// <summary>
		/// Each IRP_MJ property from here on pins its element name with XmlElement, so the XML uses
		/// IRP_MJ_CREATE and the like whatever the C# property is called. Renaming a property
		/// leaves the XML unchanged, but editing an XmlElement string stops existing documents from
		/// filling that property.
		/// </summary>
		[Display(SingularNoun="IRP_MJ_CREATE")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		[XmlElement("IRP_MJ_CREATE")]
		public UInt64? IrpMJCreate
		{ get; set; }

		/// <summary>
		/// Here XmlElement comes before ReadOnly, unlike its neighbours. This has no effect,
		/// because attribute order carries no meaning to the serializer or the grid.
		/// </summary>
		[Display(SingularNoun="IRP_MJ_CREATE_NAMED_PIPE")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[XmlElement("IRP_MJ_CREATE_NAMED_PIPE")]
		[ReadOnly(true)]
		public UInt64? IrpMJCreateNamedPipe
		{ get; set; }

		[Display(SingularNoun="IRP_MJ_CLOSE")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		[XmlElement("IRP_MJ_CLOSE")]
		public UInt64? IrpMJClose
		{ get; set; }

		[Display(SingularNoun="IRP_MJ_READ")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		[XmlElement("IRP_MJ_READ")]
		public UInt64? IrpMJRead
		{ get; set; }

		[Display(SingularNoun="IRP_MJ_WRITE")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		[XmlElement("IRP_MJ_WRITE")]
		public UInt64? IrpMJWrite
		{ get; set; }

		[Display(SingularNoun="IRP_MJ_QUERY_INFORMATION")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		[XmlElement("IRP_MJ_QUERY_INFORMATION")]
		public UInt64? IrpMJQueryInformation
		{ get; set; }

		[Display(SingularNoun="IRP_MJ_SET_INFORMATION")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		[XmlElement("IRP_MJ_SET_INFORMATION")]
		public UInt64? IrpMJSetInformation
		{ get; set; }

		/// <summary>
		/// The XML element is IRP_MJ_QUERY_EA, set by XmlElement. Code and data bindings that refer
		/// to the C# property must use the name IrpMYQueryEa exactly as written.
		/// </summary>
		[Display(SingularNoun="IRP_MJ_QUERY_EA")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		[XmlElement("IRP_MJ_QUERY_EA")]
		public UInt64? IrpMYQueryEa
		{ get; set; }

		[Display(SingularNoun="IRP_MJ_SET_EA")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		[XmlElement("IRP_MJ_SET_EA")]
		public UInt64? IrpMJSetEa
		{ get; set; }

		/// <summary>
		/// The C# name is cased IrpMjFlushBuffers, and callers must match that casing. The XML name
		/// comes from XmlElement, not from the property name.
		/// </summary>
		[Display(SingularNoun="IRP_MJ_FLUSH_BUFFERS")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		[XmlElement("IRP_MJ_FLUSH_BUFFERS")]
		public UInt64? IrpMjFlushBuffers
		{ get; set; }

		[Display(SingularNoun="IRP_MJ_QUERY_VOLUME_INFORMATION")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		[XmlElement("IRP_MJ_QUERY_VOLUME_INFORMATION")]
		public UInt64? IrpMJQueryVolumeInformation
		{ get; set; }

		[Display(SingularNoun="IRP_MJ_SET_VOLUME_INFORMATION")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		[XmlElement("IRP_MJ_SET_VOLUME_INFORMATION")]
		public UInt64? IrpMJSetVolumeInformation
		{ get; set; }

		[Display(SingularNoun="IRP_MJ_DIRECTORY_CONTROL")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		[XmlElement("IRP_MJ_DIRECTORY_CONTROL")]
		public UInt64? IrpMJDirectoryControl
		{ get; set; }

		[Display(SingularNoun="IRP_MJ_FILE_SYSTEM_CONTROL")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		[XmlElement("IRP_MJ_FILE_SYSTEM_CONTROL")]
		public UInt64? IrpMJFileSystemControl
		{ get; set; }

		[Display(SingularNoun="IRP_MJ_DEVICE_CONTROL")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		[XmlElement("IRP_MJ_DEVICE_CONTROL")]
		public UInt64? IrpMJDeviceControl
		{ get; set; }

		[Display(SingularNoun="IRP_MJ_INTERNAL_DEVICE_CONTROL")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		[XmlElement("IRP_MJ_INTERNAL_DEVICE_CONTROL")]
		public UInt64? IrpMJInternalDeviceControl
		{ get; set; }

		[Display(SingularNoun="IRP_MJ_SHUTDOWN")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		[XmlElement("IRP_MJ_SHUTDOWN")]
		public UInt64? IrpMJShutdown
		{ get; set; }

		[Display(SingularNoun="IRP_MJ_LOCK_CONTROL")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		[XmlElement("IRP_MJ_LOCK_CONTROL")]
		public UInt64? IrpMJLockControl
		{ get; set; }

		[Display(SingularNoun="IRP_MJ_CLEANUP")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		[XmlElement("IRP_MJ_CLEANUP")]
		public UInt64? IrpMJCleanup
		{ get; set; }

		[Display(SingularNoun="IRP_MJ_CREATE_MAILSLOT")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		[XmlElement("IRP_MJ_CREATE_MAILSLOT")]
		public UInt64? IrpMJCreateMailslot
		{ get; set; }

		[Display(SingularNoun="IRP_MJ_QUERY_SECURITY")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		[XmlElement("IRP_MJ_QUERY_SECURITY")]
		public UInt64? IrpMJQuerySecurity
		{ get; set; }

		[Display(SingularNoun="IRP_MJ_SET_SECURITY")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		[XmlElement("IRP_MJ_SET_SECURITY")]
		public UInt64? IrpMJSetSecurity
		{ get; set; }

		[Display(SingularNoun="IRP_MJ_POWER")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		[XmlElement("IRP_MJ_POWER")]
		public UInt64? IrpMJPower
		{ get; set; }

		[Display(SingularNoun="IRP_MJ_SYSTEM_CONTROL")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		[XmlElement("IRP_MJ_SYSTEM_CONTROL")]
		public UInt64? IrpMJSystemControl
		{ get; set; }

		[Display(SingularNoun="IRP_MJ_DEVICE_CHANGE")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		[XmlElement("IRP_MJ_DEVICE_CHANGE")]
		public UInt64? IrpMJDeviceChange
		{ get; set; }

		[Display(SingularNoun="IRP_MJ_QUERY_QUOTA")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		[XmlElement("IRP_MJ_QUERY_QUOTA")]
		public UInt64? IrpMJQueryQuota
		{ get; set; }

		[Display(SingularNoun="IRP_MJ_SET_QUOTA")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		[XmlElement("IRP_MJ_SET_QUOTA")]
		public UInt64? IrpMJSetQuota
		{ get; set; }

		[Display(SingularNoun="IRP_MJ_PNP")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(HexConverter))]
		[ReadOnly(true)]
		[XmlElement("IRP_MJ_PNP")]
		public UInt64? IrpMJPnp
		{ get; set; }

		/// <summary>
		/// These signature and certificate values carry no ReadOnly or Display attributes, unlike
		/// the properties above, so a property grid treats them as editable. bool? keeps three
		/// states, with null meaning the element was absent rather than false.
		/// </summary>
		[XmlElement("SignatureExists")]
		public bool? SignatureExists
		{ get; set; }

		[XmlElement("SignatureVerified")]
		public bool? SignatureVerified
		{ get; set; }

		/// <summary>
		/// XmlElement repeats the property name here, which keeps the element name fixed even if
		/// the property is renamed.
		/// </summary>
		[XmlElement("SignatureDescription")]
		public string SignatureDescription
		{ get; set; }

		[XmlElement("CertificateSubject")]
		public string CertificateSubject
		{ get; set; }

		[XmlElement("CertificateIssuer")]
		public string CertificateIssuer
		{ get; set; }

		/// <summary>
		/// Serialized as one nested PEInfo element whose content comes from PEInfo's own members.
		/// It is null when the element is absent and hidden in the grid context.
		/// </summary>
		[XmlElement("PEInfo")]
		[Display(Context="grid", Hide=true)]
		public PEInfo PEInfo { get; set; }

		/// <summary>
		/// XmlArray with XmlArrayItem gives a wrapper, unlike DeviceItems. For example, two strings
		/// are written as one StringList element holding two string elements. StringList must be a
		/// collection type the serializer can fill item by item.
		/// </summary>
		[XmlArray("StringList")]
		[XmlArrayItem("string")]
		[Display(SingularNoun="Strings", Hide=true)]
		[ReadOnly(true)]
		public StringList Strings { get; set; }

		#endregion // Properties
	}


}
