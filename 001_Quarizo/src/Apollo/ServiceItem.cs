/*
 * Serializable snapshot of one installed service. It records names and description, mode,
 * startedAs text, image path, arguments and service DLL, plus status, PID and type. For both the
 * path and the service DLL it also holds three hashes and signature and certificate details. Every
 * property reads and writes one backing field directly. The three nested enums fix the allowed
 * mode, status and type values, which XmlSerializer writes by member name. The XmlElement strings,
 * not the property names, set the element names, and those often differ in case and spelling.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Quarizo.Apollo
{
    /// <summary>
    /// Same registration metadata as DnsEntryItem, also naming itemList as its container.
    /// </summary>
    [XsdDataFormatAttribute("http://schemas.quarizo.com/2013/11/", "mir.w32services", ContainerName="itemList", Priority=0, MemberOf="ResultDataOnly")]
    public class ServiceItem : ItemBase {
        
        private string servNameField;
        
        private string servDescriptiveNameField;
        
        /// <summary>
        /// Non-nullable enum field: when it is never set it holds SERVICE_AUTO_START, the first
        /// member, with value 0.
        /// </summary>
        private ServiceMode servModeField;
        
        private string servStartedAsField;
        
        private string servPathField;
        
        private string servServiceDLLField;
        
        /// <summary>
        /// When never set, this holds SERVICE_CONTINUE_PENDING, the first ServiceStatus member.
        /// </summary>
        private ServiceStatus servStatusField;
        
        /// <summary>
        /// Plain long, so an unset PID reads as 0. It cannot express an unknown value, unlike the
        /// Nullable&lt;bool&gt; signature flags.
        /// </summary>
        private long servPIDField;
        
        /// <summary>
        /// When never set, this holds SERVICE_KERNEL_DRIVER, the first ServiceType member.
        /// </summary>
        private ServiceType servTypeField;
        
        private StringList descriptionField;
        
        private string argumentsField;
        
        private Md5HashSum pathMd5SumField;
        
        private Sha1HashSum pathSha1SumField;
        
        private Sha256HashSum pathSha256SumField;
        
        /// <summary>
        /// Nullable&lt;bool&gt;, so null (not determined) stays separate from false. The other
        /// Exists and Verified flags work the same way.
        /// </summary>
        private System.Nullable<bool> pathSignatureExistsField;
        
        private System.Nullable<bool> pathSignatureVerifiedField;
        
        private string pathSignatureDescriptionField;
        
        private string pathCertificateSubjectField;
        
        private string pathCertificateIssuerField;
        
        private Md5HashSum serviceDllMd5SumField;
        
        private Sha1HashSum serviceDllSha1SumField;
        
        private Sha256HashSum serviceDllSha256SumField;
        
        private string serviceDllCertificateSubjectField;
        
        private string serviceDllCertificateIssuerField;
        
        private System.Nullable<bool> serviceDllSignatureExistsField;
        
        private System.Nullable<bool> serviceDllSignatureVerifiedField;
        
        private string serviceDllSignatureDescriptionField;
        
        /// <summary>
        /// The property names are lower-case to mirror their elements, but XmlSerializer matches
        /// only the XmlElement strings. Renaming a property therefore leaves the XML unchanged,
        /// while editing the string breaks existing data.
        /// </summary>
        [DisplayAttribute(SingularNoun="Name")]
        [ReadOnly(true)]
        [XmlElement("name")]
        public string name {
            get {
                return this.servNameField;
            }
            set {
                this.servNameField = value;
            }
        }
        
        [DisplayAttribute(SingularNoun="Descriptive Name")]
        [ReadOnly(true)]
        [XmlElement("descriptiveName")]
        public string descriptiveName {
            get {
                return this.servDescriptiveNameField;
            }
            set {
                this.servDescriptiveNameField = value;
            }
        }
        
        /// <summary>
        /// Both display attributes set Hide = true. The XmlElement still writes the StringList, so
        /// this affects display only.
        /// </summary>
        [DisplayAttribute(SingularNoun="Description", Hide=true)]
        [DisplayAttribute(Hide=true)]
        [ReadOnly(true)]
        [XmlElement("description")]
        public StringList description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        [ReadOnly(true)]
        [XmlElement("mode")]
        [DisplayAttribute(SingularNoun="Mode")]
        public ServiceMode mode {
            get {
                return this.servModeField;
            }
            set {
                this.servModeField = value;
            }
        }
        
        [ReadOnly(true)]
        [XmlElement("startedAs")]
        [DisplayAttribute(SingularNoun="Started As")]
        public string startedAs {
            get {
                return this.servStartedAsField;
            }
            set {
                this.servStartedAsField = value;
            }
        }
        
        [ReadOnly(true)]
        [XmlElement("path")]
        [DisplayAttribute(SingularNoun="Path")]
        public string path {
            get {
                return this.servPathField;
            }
            set {
                this.servPathField = value;
            }
        }
        
        [ReadOnly(true)]
        [XmlElement("arguments")]
        [DisplayAttribute(SingularNoun="Arguments")]
        public string Arguments {
            get {
                return this.argumentsField;
            }
            set {
                this.argumentsField = value;
            }
        }
        
        /// <summary>
        /// IsNullable = true makes XmlSerializer write a null serviceDLL as an element marked
        /// xsi:nil="true". Without it, the element would be left out.
        /// </summary>
        [DisplayAttribute(SingularNoun="Service DLL")]
        [ReadOnly(true)]
        [XmlElement("serviceDLL", IsNullable=true)]
        public string serviceDLL {
            get {
                return this.servServiceDLLField;
            }
            set {
                this.servServiceDLLField = value;
            }
        }
        
        [ReadOnly(true)]
        [XmlElement("status")]
        [DisplayAttribute(SingularNoun="Status")]
        public ServiceStatus status {
            get {
                return this.servStatusField;
            }
            set {
                this.servStatusField = value;
            }
        }
        
        /// <summary>
        /// The element is named pid and the property PID. Matching is case-sensitive, so the XML
        /// must use the lower-case name.
        /// </summary>
        [ReadOnly(true)]
        [XmlElement("pid")]
        [DisplayAttribute(SingularNoun="PID")]
        public long PID {
            get {
                return this.servPIDField;
            }
            set {
                this.servPIDField = value;
            }
        }
        
        [ReadOnly(true)]
        [XmlElement("type")]
        [DisplayAttribute(SingularNoun="Type")]
        public ServiceType type {
            get {
                return this.servTypeField;
            }
            set {
                this.servTypeField = value;
            }
        }
        
        /// <summary>
        /// From here on, the properties carry no DisplayAttribute. The path hashes use
        /// all-lower-case element names such as pathmd5sum.
        /// </summary>
        [ReadOnly(true)]
        [XmlElement("pathmd5sum")]
        public Md5HashSum PathMd5Sum {
            get {
                return this.pathMd5SumField;
            }
            set {
                this.pathMd5SumField = value;
            }
        }
        
        [ReadOnly(true)]
        [XmlElement("pathsha1sum")]
        public Sha1HashSum PathSha1Sum {
            get {
                return this.pathSha1SumField;
            }
            set {
                this.pathSha1SumField = value;
            }
        }
        
        [ReadOnly(true)]
        [XmlElement("pathsha256sum")]
        public Sha256HashSum PathSha256Sum {
            get {
                return this.pathSha256SumField;
            }
            set {
                this.pathSha256SumField = value;
            }
        }
        
        /// <summary>
        /// Null means the signature check was not recorded, which differs from false.
        /// </summary>
        [ReadOnly(true)]
        [XmlElement("pathSignatureExists")]
        public System.Nullable<bool> PathSignatureExists {
            get {
                return this.pathSignatureExistsField;
            }
            set {
                this.pathSignatureExistsField = value;
            }
        }
        
        [ReadOnly(true)]
        [XmlElement("pathSignatureVerified")]
        public System.Nullable<bool> PathSignatureVerified {
            get {
                return this.pathSignatureVerifiedField;
            }
            set {
                this.pathSignatureVerifiedField = value;
            }
        }
        
        [ReadOnly(true)]
        [XmlElement("pathSignatureDescription")]
        public string PathSignatureDescription {
            get {
                return this.pathSignatureDescriptionField;
            }
            set {
                this.pathSignatureDescriptionField = value;
            }
        }
        
        [ReadOnly(true)]
        [XmlElement("pathCertificateSubject")]
        public string PathCertificateSubject {
            get {
                return this.pathCertificateSubjectField;
            }
            set {
                this.pathCertificateSubjectField = value;
            }
        }
        
        [ReadOnly(true)]
        [XmlElement("pathCertificateIssuer")]
        public string PathCertificateIssuer {
            get {
                return this.pathCertificateIssuerField;
            }
            set {
                this.pathCertificateIssuerField = value;
            }
        }
        
        /// <summary>
        /// The same hashes and certificate and signature details as for path, applied to the
        /// service DLL. The certificate members come before the signature flags here, and element
        /// order on write follows declaration order.
        /// </summary>
        [ReadOnly(true)]
        [XmlElement("serviceDLLmd5sum")]
        public Md5HashSum ServiceDllMd5Sum {
            get {
                return this.serviceDllMd5SumField;
            }
            set {
                this.serviceDllMd5SumField = value;
            }
        }
        
        [ReadOnly(true)]
        [XmlElement("serviceDLLsha1sum")]
        public Sha1HashSum ServiceDllSha1Sum {
            get {
                return this.serviceDllSha1SumField;
            }
            set {
                this.serviceDllSha1SumField = value;
            }
        }
        
        [ReadOnly(true)]
        [XmlElement("serviceDLLsha256sum")]
        public Sha256HashSum ServiceDllSha256Sum {
            get {
                return this.serviceDllSha256SumField;
            }
            set {
                this.serviceDllSha256SumField = value;
            }
        }
        
        [ReadOnly(true)]
        [XmlElement("serviceDLLCertificateSubject")]
        public string ServiceDllCertificateSubject {
            get {
                return this.serviceDllCertificateSubjectField;
            }
            set {
                this.serviceDllCertificateSubjectField = value;
            }
        }
        
        [ReadOnly(true)]
        [XmlElement("serviceDLLCertificateIssuer")]
        public string ServiceDllCertificateIssuer {
            get {
                return this.serviceDllCertificateIssuerField;
            }
            set {
                this.serviceDllCertificateIssuerField = value;
            }
        }
        
        [ReadOnly(true)]
        [XmlElement("serviceDLLSignatureExists")]
        public System.Nullable<bool> ServiceDllSignatureExists {
            get {
                return this.serviceDllSignatureExistsField;
            }
            set {
                this.serviceDllSignatureExistsField = value;
            }
        }
        
        [ReadOnly(true)]
        [XmlElement("serviceDLLSignatureVerified")]
        public System.Nullable<bool> ServiceDllSignatureVerified {
            get {
                return this.serviceDllSignatureVerifiedField;
            }
            set {
                this.serviceDllSignatureVerifiedField = value;
            }
        }
        
        [ReadOnly(true)]
        [XmlElement("serviceDLLSignatureDescription")]
        public string ServiceDllSignatureDescription {
            get {
                return this.serviceDllSignatureDescriptionField;
            }
            set {
                this.serviceDllSignatureDescriptionField = value;
            }
        }
        
        /// <summary>
        /// XmlSerializer reads and writes these members by name, so the XML must contain the exact
        /// text, for example SERVICE_DEMAND_START. Renaming a member changes the format. Reordering
        /// changes only the numeric values, where the first member is 0.
        /// </summary>
        public enum ServiceMode {
            
            SERVICE_AUTO_START,
            
            SERVICE_BOOT_START,
            
            SERVICE_DEMAND_START,
            
            SERVICE_DISABLED,
            
            SERVICE_SYSTEM_START,
        }
        
        /// <summary>
        /// Seven status values, written by name. Unknown text in the XML makes deserialization
        /// fail.
        /// </summary>
        public enum ServiceStatus {
            
            SERVICE_CONTINUE_PENDING,
            
            SERVICE_PAUSE_PENDING,
            
            SERVICE_PAUSED,
            
            SERVICE_RUNNING,
            
            SERVICE_START_PENDING,
            
            SERVICE_STOP_PENDING,
            
            SERVICE_STOPPED,
        }
        
        /// <summary>
        /// Four type values. Any other name in incoming XML cannot be mapped, and deserialization
        /// fails.
        /// </summary>
        public enum ServiceType {
            
            SERVICE_KERNEL_DRIVER,
            
            SERVICE_FILE_SYSTEM_DRIVER,
            
            SERVICE_WIN32_OWN_PROCESS,
            
            SERVICE_WIN32_SHARE_PROCESS,
        }
    }
}
