/*
 * Carries one persistence entry as a flat record: the registry location and value that register
 * it, the file it points to with timestamps, signature and hashes, and service details. The
 * service path and the service DLL each get their own signature and hash fields. Each flat field
 * is pinned to an XML element name, and the full RegistryItem, FileItem and ServiceItem can travel
 * alongside as nested elements hidden from the grid. Nullable dates and flags keep absent elements
 * as null rather than defaults.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Quarizo.Model;

namespace Quarizo.Apollo
{
	[XsdDataFormat("http://schemas.quarizo.com/2013/11/", "mir.w32scripting-persistence",
	ContainerName = "itemList", MemberOf = "ResultDataOnly")]
	public class PersistenceItem : ItemBase
	{
		/// <summary>
		/// The XmlElement names fix the wire format apart from the property names. A property can
		/// be renamed freely, but changing an element string stops existing documents from filling
		/// that property.
		/// </summary>
		[Display(SingularNoun = "Registered Path")]
		[XmlElement("RegPath")]
		[ReadOnly(true)]
		public string RegPath { get; set; }

		[Display(SingularNoun = "Registered Text")]
		[XmlElement("RegText")]
		[ReadOnly(true)]
		public string RegText { get; set; }

		/// <summary>
		/// RegValue carries two Display attributes: the general one labels it, and the grid-context
		/// one hides it from grid views only.
		/// </summary>
		[Display(SingularNoun = "Registry Value")]
		[XmlElement("RegValue")]
		[ReadOnly(true)]
		[Display(Context = "grid", Hide = true)]
		public string RegValue { get; set; }

		[Display(SingularNoun = "Registry Context")]
		[XmlElement("RegContext")]
		[ReadOnly(true)]
		public string RegContext { get; set; }

		[Display(SingularNoun = "Registered Owner")]
		[XmlElement("RegOwner")]
		[ReadOnly(true)]
		public string RegOwner { get; set; }

		[Display(SingularNoun = "Registered Modified")]
		[XmlElement("RegModified")]
		[ReadOnly(true)]
		public DateTime? RegModified { get; set; }

		[Display(SingularNoun = "File Path")]
		[XmlElement("FilePath")]
		[ReadOnly(true)]
		public string FilePath { get; set; }

		[Display(SingularNoun = "Link File Path")]
		[XmlElement("LinkFilePath")]
		[ReadOnly(true)]
		public string LinkFilePath { get; set; }

		[Display(SingularNoun = "Persistence Type")]
		[XmlElement("PersistenceType")]
		[ReadOnly(true)]
		public string PersistenceType { get; set; }

		[Display(SingularNoun = "File Owner")]
		[XmlElement("FileOwner")]
		[ReadOnly(true)]
		public string FileOwner { get; set; }

		/// <summary>
		/// The four file timestamps are nullable, so an absent element leaves null rather than
		/// DateTime.MinValue.
		/// </summary>
		[Display(SingularNoun = "File Created")]
		[XmlElement("FileCreated")]
		[ReadOnly(true)]
		public DateTime? FileCreated { get; set; }

		[Display(SingularNoun = "File Modified")]
		[XmlElement("FileModified")]
		[ReadOnly(true)]
		public DateTime? FileModified { get; set; }

		[Display(SingularNoun = "File Accessed")]
		[XmlElement("FileAccessed")]
		[ReadOnly(true)]
		public DateTime? FileAccessed { get; set; }

		[Display(SingularNoun = "File Changed")]
		[XmlElement("FileChanged")]
		[ReadOnly(true)]
		public DateTime? FileChanged { get; set; }

		/// <summary>
		/// These flags are tri-state: they stay null when the element is absent, which is distinct
		/// from an explicit false.
		/// </summary>
		[Display(SingularNoun = "Signature Exists")]
		[XmlElement("SignatureExists")]
		[ReadOnly(true)]
		public bool? SignatureExists { get; set; }

		[Display(SingularNoun = "Signature Verified")]
		[XmlElement("SignatureVerified")]
		[ReadOnly(true)]
		public bool? SignatureVerified { get; set; }

		[Display(SingularNoun = "Signature Description")]
		[XmlElement("SignatureDescription")]
		[ReadOnly(true)]
		public string SignatureDescription { get; set; }

		[Display(SingularNoun = "Certificate Subject")]
		[XmlElement("CertificateSubject")]
		[ReadOnly(true)]
		public string CertificateSubject { get; set; }

		[Display(SingularNoun = "Certificate Issuer")]
		[XmlElement("CertificateIssuer")]
		[ReadOnly(true)]
		public string CertificateIssuer { get; set; }

		/// <summary>
		/// The hash element names are lower case (md5sum, sha1sum, sha256sum) and must match the
		/// incoming XML exactly, since XmlSerializer matches element names case-sensitively.
		/// </summary>
		[Display(SingularNoun = "Md5sum")]
		[XmlElement("md5sum")]
		[ReadOnly(true)]
		public Md5HashSum Md5Sum { get; set; }

		[Display(SingularNoun = "Sha1sum")]
		[XmlElement("sha1sum")]
		[ReadOnly(true)]
		public Sha1HashSum Sha1Sum { get; set; }

		[Display(SingularNoun = "Sha256sum")]
		[XmlElement("sha256sum")]
		[ReadOnly(true)]
		public Sha256HashSum Sha256Sum { get; set; }

		[Display(SingularNoun = "Service Name")]
		[XmlElement("ServiceName")]
		[ReadOnly(true)]
		public string ServiceName { get; set; }

		[Display(SingularNoun = "Service Path")]
		[XmlElement("ServicePath")]
		[ReadOnly(true)]
		public string ServicePath { get; set; }

		/// <summary>
		/// Maps to the element serviceDLL, which starts lower case, unlike ServicePath above.
		/// </summary>
		[Display(SingularNoun = "Service DLL")]
		[XmlElement("serviceDLL")]
		[ReadOnly(true)]
		public string ServiceDLL { get; set; }

		[Display(SingularNoun = "Descriptive Name")]
		[XmlElement("descriptiveName")]
		[ReadOnly(true)]
		public string DescriptiveName { get; set; }

		[Display(SingularNoun = "Arguments")]
		[XmlElement("arguments")]
		[ReadOnly(true)]
		public string Arguments { get; set; }

		/// <summary>
		/// Mode and Status reuse the enums nested in ServiceItem, wrapped as nullable so an entry
		/// without service data leaves them null.
		/// </summary>
		[Display(SingularNoun = "Mode")]
		[XmlElement("mode")]
		[ReadOnly(true)]
		public ServiceItem.ServiceMode? Mode { get; set; }

		[Display(SingularNoun = "Started As")]
		[XmlElement("startedAs")]
		[ReadOnly(true)]
		public string StartedAs { get; set; }

		[Display(SingularNoun = "Status")]
		[XmlElement("status")]
		[ReadOnly(true)]
		public ServiceItem.ServiceStatus? Status { get; set; }

		/// <summary>
		/// This group repeats the signature and hash fields for the file named by the service path,
		/// and the group after it does the same for the service DLL. Element names are a lower-case
		/// prefix plus the base name, such as pathmd5sum.
		/// </summary>
		[Display(SingularNoun = "Path Signature Exists")]
		[XmlElement("pathSignatureExists")]
		public bool? PathSignatureExists { get; set; }

		[Display(SingularNoun = "Path Signature Verified")]
		[XmlElement("pathSignatureVerified")]
		public bool? PathSignatureVerified { get; set; }

		[Display(SingularNoun = "Path Signature Description")]
		[XmlElement("pathSignatureDescription")]
		public string PathSignatureDescription { get; set; }

		[Display(SingularNoun = "Path Certificate Subject")]
		[XmlElement("pathCertificateSubject")]
		public string PathCertificateSubject { get; set; }

		[Display(SingularNoun = "Path Certificate Issuer")]
		[XmlElement("pathCertificateIssuer")]
		public string PathCertificateIssuer { get; set; }

		[Display(SingularNoun = "Path Md5sum")]
		[XmlElement("pathmd5sum")]
		public Md5HashSum PathMd5sum { get; set; }

		[Display(SingularNoun = "Path Sha1sum")]
		[XmlElement("pathsha1sum")]
		public Sha1HashSum PathSha1sum { get; set; }

		[Display(SingularNoun = "Path Sha256sum")]
		[XmlElement("pathsha256sum")]
		public Sha256HashSum PathSha256sum { get; set; }

		[Display(SingularNoun = "ServiceDLL Signature Exists")]
		[XmlElement("serviceDLLSignatureExists")]
		public bool? ServiceDLLSignatureExists { get; set; }

		[Display(SingularNoun = "ServiceDLL Signature Verified")]
		[XmlElement("serviceDLLSignatureVerified")]
		public bool? ServiceDLLSignatureVerified { get; set; }

		[Display(SingularNoun = "ServiceDLL Signature Description")]
		[XmlElement("serviceDLLSignatureDescription")]
		public string ServiceDLLSignatureDescription { get; set; }

		[Display(SingularNoun = "ServiceDLL Certificate Subject")]
		[XmlElement("serviceDLLCertificateSubject")]
		public string ServiceDLLCertificateSubject { get; set; }

		[Display(SingularNoun = "ServiceDLL Certificate Issuer")]
		[XmlElement("serviceDLLCertificateIssuer")]
		public string ServiceDLLCertificateIssuer { get; set; }

		[Display(SingularNoun = "ServiceDLL Md5sum")]
		[XmlElement("serviceDLLmd5sum")]
		public Md5HashSum ServiceDLLMd5sum { get; set; }

		[Display(SingularNoun = "ServiceDLL Sha1sum")]
		[XmlElement("serviceDLLsha1sum")]
		public Sha1HashSum ServiceDLLSha1sum { get; set; }

		[Display(SingularNoun = "ServiceDLL Sha256sum")]
		[XmlElement("serviceDLLsha256sum")]
		public Sha256HashSum ServiceDLLSha256sum { get; set; }

		/// <summary>
		/// The nested source items are serialized as RegistryItem, FileItem and ServiceItem
		/// elements and are hidden in grid context. They hold their own data beside the flat
		/// fields, and setting one does not update the other.
		/// </summary>
		[Display(Context="grid", Hide=true)]
		[XmlElement("RegistryItem")]
		[ReadOnly(true)]
		public RegistryItem Registry { get; set; }

		[Display(Context="grid", Hide=true)]
		[XmlElement("FileItem")]
		[ReadOnly(true)]
		public FileItem File { get; set; }

		[Display(Context="grid", Hide=true)]
		[XmlElement("ServiceItem")]
		[ReadOnly(true)]
		public ServiceItem Service { get; set; }
	}
}
