/*
 * Holds one loaded-module record from a driver module list as read-only properties for XML
 * serialization and display. The three address fields are shown in hexadecimal through
 * HexConverter and an editor type named by string, while size, name and path are plain values.
 * Every value is nullable or a reference, so a missing element stays null.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Quarizo.Model;

namespace Quarizo.Apollo
{
	[XsdDataFormat("http://schemas.quarizo.com/2013/11/", "mir.w32drivers-modulelist",
		ContainerName = "itemList", MemberOf = "ResultDataOnly")]
	public class ModuleItem : ItemBase
	{
		[Display(SingularNoun = "Module Address")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(Quarizo.HexConverter))]
		[ReadOnly(true)]
		public ulong? ModuleAddress { get; set; }

		[Display(SingularNoun = "Module Init")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(Quarizo.HexConverter))]
		[ReadOnly(true)]
		public ulong? ModuleInit { get; set; }

		[Display(SingularNoun = "Module Base")]
		[Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
		[TypeConverter(typeof(Quarizo.HexConverter))]
		[ReadOnly(true)]
		public ulong? ModuleBase { get; set; }

		[Display(SingularNoun = "Module Size")]
		[ReadOnly(true)]
		public ulong? ModuleSize { get; set; }

		[Display(SingularNoun = "Module Name")]
		[ReadOnly(true)]
		public string ModuleName { get; set; }

		[Display(SingularNoun = "Module Path")]
		[ReadOnly(true)]
		public string ModulePath { get; set; }
	}
}
