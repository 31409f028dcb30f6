using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Quarizo;

namespace Quarizo.Apollo {
	public partial class PEInfo {
		/// <summary>
		/// Any sub-object left null here is simply omitted from the XML, so consumers have to allow
		/// each one to be missing.
		/// </summary>
		private DigitalSignatureInfo digitalSignature;
		/// <summary>
		/// Digital Signature information for the file.
		/// </summary>
		[XmlElement("DigitalSignature")]
		[TypeConverter(typeof(ExpandableObjectConverter))]
		public DigitalSignatureInfo DigitalSignature {
			get { return digitalSignature; }
			set { digitalSignature = value; }
		}

		public class DigitalSignatureInfo {

			/// <summary>
			/// Is a signature present or not.
			/// </summary>
			public bool? SignatureExists { get; set; }

			/// <summary>
			/// Is the signature verified or not.
			/// </summary>
			public bool? SignatureVerified { get; set; }

			/// <summary>
			/// Description of the signature.
			/// </summary>
			public string Description {
				get;
				set;
			}

			/// <summary>
			/// Issuer of the digital signature certificate.
			/// </summary>
			public string CertificateIssuer {
				get;
				set;
			}

			/// <summary>
			/// Subject of the digital signature certificate.
			/// </summary>
			public string CertificateSubject {
				get;
				set;
			}
		}

		/// <summary>
		/// The PE file type.
		/// </summary>
		[XmlElement("Type")]
		public PEType Type {
			get;
			set;
		}

		/// <summary>
		/// Also known as Subsystem
		/// </summary>
		[XmlElement("Subsystem")]
		public SubsystemType? Subsystem {
			get;
			set;
		}

		/// <summary>
		/// The virtual memory base address where this executable would ideally be loaded. Address is presented in hex.
		/// </summary>
		[XmlElement("BaseAddress")]
		public ulong? BaseAddress {
			get;
			set;
		}

		/// <summary>
		/// The time stamp stored inside of the PE file for file compilation
		/// </summary>
		[XmlElement("PETimeStamp")]
		public DateTime? PETimeStamp {
			get;
			set;
		}

		/// <summary>
		/// PEChecksumInfo holds the raw checksum, the API-read checksum and the computed checksum;
		/// a mismatch between them is what gets flagged.
		/// </summary>
		private PEChecksumInfo peChecksum;

		/// <summary>
		/// Contains information about checksums within the PE file itself. - PEChecksum
		/// </summary>
		[TypeConverter(typeof(ExpandableObjectConverter))]
		[XmlElement("PEChecksum")]
		public PEChecksumInfo PEChecksum {
			get { return peChecksum; }
			set { peChecksum = value; }
		}

		/// <summary>
		/// The number of extraneous bytes at the end of the PE File. This is also known as overlays.
		/// </summary>
		[XmlElement("ExtraneousBytes")]
		public long? ExtraneousBytes {
			get;
			set;
		}

		private ExportInfo exports;
		/// <summary>
		/// The list of exported functions
		/// </summary>
		[XmlElement("Exports")]
		[TypeConverter(typeof(ExpandableObjectConverter))]
		public ExportInfo Exports {
			get { return exports; }
			set { exports = value; }
		}


		private EPJumpCodeInfo epJumpCodeInfo;

		/// <summary>
		/// Notes about the assembly instructions at the entry point of a binary.
		/// </summary>
		[TypeConverter(typeof(ExpandableObjectConverter))]
		[XmlElement("EpJumpCodes")]
		public EPJumpCodeInfo EpJumpCodes {
			get { return epJumpCodeInfo; }
			set { epJumpCodeInfo = value; }
		}

		/// <summary>
		/// The list of anomalies found
		/// </summary>
		[XmlArray("DetectedAnomalies")]
		public ItemBase.StringList DetectedAnomalies {
			get;
			set;
		}

		/// <summary>
		/// The entry point signatures detected for this file.
		/// </summary>
		[TypeConverter(typeof(ExpandableObjectConverter))]
		[XmlElement("DetectedEntryPointSignature")]
		public List<EntryPointSignature> DetectedEntryPointSignature {
			get;
			set;
		}


		/// <summary>
		/// Some of the anomalies the execution makes note to.
		/// </summary>
		public class KnownAnomaly {

			public KnownAnomaly() { }
			//The following are possible anomalies that could be detected and could be added to the anomaly list.
			/// <summary>
			/// A section starts at an address that is not word-aligned
			/// </summary>
			public static readonly String SectionStartsUnaligned = "section_starts_unaligned";

			/// <summary>
			/// Checksum 0 indicates no checksum is set in the file
			/// </summary>
			public static readonly String ChecksumIsZero = "checksum_is_zero";

			/// <summary>
			/// Odd number of extraneous bytes found after the image
			/// </summary>
			public static readonly String ContainsEOFData = "contains_eof_data";

			/// <summary>
			///  Image size in PE header does not match the size calculated from sections
			/// </summary>
			public static readonly String IncorrectImageSize = "incorrect_imageSize";

			/// <summary>
			/// Import address table points to a non-executable section, most likely the file is corrupt
			/// </summary>
			public static readonly String CorruptedImports = "corrupted_imports";

			/// <summary>
			/// One or more sections have empty names
			/// </summary>
			public static readonly String EmptySectionName = "empty_section_name";

			/// <summary>
			/// One or more sections have non-ASCII names
			/// </summary>
			public static readonly String NonAsciiSectioNname = "non_ascii_section_name";

			/// <summary>
			/// Section file offsets overlap the PE header space
			/// </summary>
			public static readonly String OverlappingHeaders = "overlapping_headers";

			/// <summary>
			/// Optional header size greater than maximum size
			/// </summary>
			public static readonly String OversizedOptionalHeader = "oversized_optional_header";

			/// <summary>
			/// Some section(s) greater than 100 MB, which is too large to analyze
			/// </summary>
			public static readonly String OversizedSection = "oversized_section";

			/// <summary>
			/// The virtual address pointed to by the entry point field is not located in any section -- the file is corrupt or packed in an unusual way
			/// </summary>
			public static readonly String InvalidEntryPoint = "invalid_entry_point";
		}

		/// <summary>
		/// The number of sections that are present within the PE File.
		/// </summary>
		public class SectionsInfo {
			/// <summary>
			/// The header's declared count. ActualNumberOfSections is the count actually found;
			/// when they differ the header is inconsistent.
			/// </summary>
			public int? NumberOfSections {
				get;
				set;
			}
			public int? ActualNumberOfSections {
				get;
				set;
			}

			/// <summary>
			/// Each section is written as a repeated Section element with no wrapping list element.
			/// </summary>
			[XmlElement("Section")]
			public List<Section> Sections {
				get;
				set;
			}
		}

		private SectionsInfo sections;

		/// <summary>
		/// Information about sections within the PE Header.
		/// </summary>
		[XmlElement("Sections")]
		public SectionsInfo Sections {
			get { return sections; }
			set { sections = value; }
		}

		#region Import Info!
		private List<Module> importedModules;

		/// <summary>
		/// The list of imported modules.
		/// </summary>
		public List<Module> ImportedModules {
			get { return importedModules; }
			set { importedModules = value; }
		}

		/// <summary>
		/// A module containing imported functions
		/// </summary>
		public class Module {
			public Module() { }

			/// <summary>
			/// A null imports array is passed straight to StringList. NumberOfFunctions is not set
			/// from the array length and stays null.
			/// </summary>
			public Module(string name, params string[] imports)
				: this() {
				this.name = name;
				this.ImportedFunctions = new ItemBase.StringList(imports);
			}

			private String name;

			/// <summary>
			/// The name of the module with the imports.
			/// </summary>
			public String Name {
				get { return name; }
				set { name = value; }
			}

			/// <summary>
			/// The number of imported functions
			/// </summary>
			public int? NumberOfFunctions {
				get;
				set;
			}

			/// <summary>
			/// The list of imported functions
			/// </summary>
			public ItemBase.StringList ImportedFunctions {
				get;
				set;
			}

		}

		#endregion Import Info!

		#region version info
		/// <summary>
		/// The element names are fixed by these attributes; renaming the property does not change
		/// the XML.
		/// </summary>
		[XmlArray("VersionInfoList")]
		[XmlArrayItem("VersionInfoItem")]
		public List<VersionInfoItem> VersionInfoList {
			get { return versionInfoList; }
			set { versionInfoList = value; }
		}
		private List<VersionInfoItem> versionInfoList;
		/// <summary>
		/// A version information item containing all the data in the root of the version info block for the supplied language.
		/// </summary>
		public class VersionInfoItem {
			public VersionInfoItem() { }

			/// <summary>
			/// LegalTrademarks, PrivateBuild and SpecialBuild are not among these parameters and
			/// stay null after construction.
			/// </summary>
			public VersionInfoItem(string language, string prodName, string prodVers, string comments, string companyName, string fileDesc, string fileVers, string internalName, string legalCopyright, string origFilename) {
				this.language = language;
				this.prodName = prodName;
				this.prodVers = prodVers;
				this.comments = comments;
				this.companyName = companyName;
				this.fileDesc = fileDesc;
				this.fileVers = fileVers;
				this.internalName = internalName;
				this.legalCopyright = legalCopyright;
				this.origFilename = origFilename;
			}
			private string language;
			/// <summary>
			/// Language.
			/// </summary>
			public string Language {
				get { return this.language; }
				set { this.language = value; }
			}

			private string prodName;
			/// <summary>
			/// Product Name.
			/// </summary>
			public string ProductName {
				get { return this.prodName; }
				set { this.prodName = value; }
			}

			private string prodVers;
			/// <summary>
			/// Product Version.
			/// </summary>
			public string ProductVersion {
				get { return this.prodVers; }
				set { this.prodVers = value; }
			}

			private string comments;
			/// <summary>
			/// Comments.
			/// </summary>
			public string Comments {
				get { return this.comments; }
				set { this.comments = value; }
			}

			private string companyName;
			/// <summary>
			/// Company Name.
			/// </summary>
			public string CompanyName {
				get { return this.companyName; }
				set { this.companyName = value; }
			}

			private string fileDesc;
			/// <summary>
			/// File Description.
			/// </summary>
			public string FileDescription {
				get { return this.fileDesc; }
				set { this.fileDesc = value; }
			}

			private string fileVers;
			/// <summary>
			/// File Version.
			/// </summary>
			public string FileVersion {
				get { return this.fileVers; }
				set { this.fileVers = value; }
			}

			private string internalName;
			/// <summary>
			/// Internal Name.
			/// </summary>
			public string InternalName {
				get { return this.internalName; }
				set { this.internalName = value; }
			}

			private string legalCopyright;
			/// <summary>
			/// Legal Copyright.
			/// </summary>
			public string LegalCopyright {
				get { return this.legalCopyright; }
				set { this.legalCopyright = value; }
			}

			private string legalTrademarks;
			/// <summary>
			/// Legal Trademarks.
			/// </summary>
			public string LegalTrademarks {
				get { return this.legalTrademarks; }
				set { this.legalTrademarks = value; }
			}

			private string origFilename;
			/// <summary>
			/// Original Filename.
			/// </summary>
			public string OriginalFilename {
				get { return this.origFilename; }
				set { this.origFilename = value; }
			}

			private string privateBuild;
			/// <summary>
			/// Private Build.
			/// </summary>
			public string PrivateBuild {
				get { return this.privateBuild; }
				set { this.privateBuild = value; }
			}

			private string specialBuild;
			/// <summary>
			/// Special Build.
			/// </summary>
			public string SpecialBuild {
				get { return this.specialBuild; }
				set { this.specialBuild = value; }
			}
		}
		#endregion version info

		#region resource info
		[XmlArray("ResourceInfoList")]
		[XmlArrayItem("ResourceInfoItem")]
		public List<ResourceInfoItem> ResourceInfoList {
			get { return resourceInfoList; }
			set { resourceInfoList = value; }
		}
		private List<ResourceInfoItem> resourceInfoList;
		/// <summary>
		/// A resource information item containing information about data included in the executable's resource section
		/// </summary>
		public class ResourceInfoItem {
			public ResourceInfoItem() { }

			/// <summary>
			/// The array is stored by reference, not copied, so later changes to the caller's
			/// buffer show up here. Size is passed separately and is not checked against the data
			/// length.
			/// </summary>
			public ResourceInfoItem(string name, string type, long? size, string language, byte[] data) {
				this.name = name;
				this.type = type;
				this.size = size;
				this.language = language;
				this.data = data;
			}
			private string name;
			/// <summary>
			/// Resource name.
			/// </summary>
			public string Name {
				get { return this.name; }
				set { this.name = value; }
			}

			private string type;
			/// <summary>
			/// Resource type.
			/// </summary>
			public string Type {
				get { return this.type; }
				set { this.type = value; }
			}

			private long? size;
			/// <summary>
			/// Resource size.
			/// </summary>
			public long? Size {
				get { return this.size; }
				set { this.size = value; }
			}

			private string language;
			/// <summary>
			/// Resource language.
			/// </summary>
			public string Language {
				get { return this.language; }
				set { this.language = value; }
			}

			private byte[] data;
			/// <summary>
			/// Resource data.
			/// </summary>
			public byte[] Data {
				get { return this.data; }
				set { this.data = value; }
			}
		}
		#endregion resource info

		public override string ToString() {
			return ToString(0);
		}

		/// <summary>
		/// Describes the file type, and with increasing depth its anomalies and sections.
		/// </summary>
		public virtual string ToString(int depth) {
			// With no section list the whole description is empty, even if Type and anomalies are
			// known.
			if (Sections == null || Sections.Sections == null)
				return String.Empty;

			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("{0}", Type);
			// Depth 0 or 1 gives only the type. Depth 2 adds the anomalies, and depth 3 or more
			// adds the per-section entropy.
			if (depth > 1 && DetectedAnomalies != null) {
				foreach (string anomaly in DetectedAnomalies)
					sb.AppendFormat(" {0}", anomaly);
			}
			if (depth > 2) {
				sb.AppendFormat(" {0}:", Type);
				// Sections without entropy data are skipped, not printed with a blank value.
				foreach (Section section in Sections.Sections) {
					if (section.Entropy != null)
						sb.AppendFormat("['{0}' {1} bytes {2:00}% entropic), ", section.Name, section.SizeInBytes, section.Entropy.AverageValue * 100f);
				}
			}
			return sb.ToString();
		}
	}
}
