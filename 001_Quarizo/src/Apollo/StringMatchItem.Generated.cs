/*
 * Holds the values describing one string match: a device path, nullable sector and offset numbers,
 * an optional FileItem, a regex string and a snippet string. Each is kept in a private backing
 * field behind a pass-through property, and nothing is computed. XmlSerializer handles it under
 * the mir.stringmatch type name.
 */
using System;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

using Quarizo;

namespace Quarizo.Apollo {
	[global::Quarizo.XsdDataFormatAttribute("http://schemas.quarizo.com/2013/11/", "mir.stringmatch", ContainerName="itemList", Priority=0, MemberOf="ResultDataOnly")]
	public class StringMatchItem : ItemBase {
		#region Private Members
		private string devicePath;
		private UInt64? sector;
		private UInt64? offset;
		private FileItem file;
		private string regex;
		private string snippet;
		#endregion // Private Members

		#region Properties
		/// <summary>
		/// With no XmlElement attributes, the serializer names elements after the properties, so
		/// renaming DevicePath or any property below changes the XML element name.
		/// </summary>
		[Display(SingularNoun="Device Path")]
		public string DevicePath
		{ 
			get { return devicePath; }
			set { devicePath = value; }
		}

		/// <summary>
		/// Sector and Offset are nullable, so either can be left unset and reads as null instead of
		/// zero.
		/// </summary>
		[Display(SingularNoun="Sector")]
		public UInt64? Sector
		{ 
			get { return sector; }
			set { sector = value; }
		}

		[Display(SingularNoun="Offset")]
		public UInt64? Offset
		{ 
			get { return offset; }
			set { offset = value; }
		}

		[Display(SingularNoun="File")]
		public FileItem File
		{ 
			get { return file; }
			set { file = value; }
		}

		[Display(SingularNoun="Regex")]
		public string Regex
		{ 
			get { return regex; }
			set { regex = value; }
		}

		[Display(SingularNoun="Snippet")]
		public string Snippet
		{ 
			get { return snippet; }
			set { snippet = value; }
		}

		#endregion // Properties
	}


}
