/*
 * Holds the payload of one record as a flat set of optional values. There is a member for each
 * field that any supported layout may carry: host names, addresses as text, serial and counts,
 * time intervals, dates, binary keys, digests and signatures, and string lists. Reference members
 * default to null and value members are Nullable, so one instance can leave every unused member
 * unset. DnsEntryItem keeps one instance in its RecordData property. Each getter returns the
 * stored field itself, so callers receive the same arrays and lists the object keeps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using Quarizo;

namespace Quarizo.Apollo
{
    public class RecordData : ItemBase
    {
        /// <summary>
        /// Each property below reads and writes exactly one of these fields, with no conversion or
        /// validation. No relationship between fields is enforced.
        /// </summary>
        private string hostField;

        private string iPv4AddressField;

        private string primaryServerNameField;

        private string administratorNameField;

        /// <summary>
        /// long, unlike the short-typed counts further down, so a serial such as 3000000000 fits.
        /// That value would overflow both short and int.
        /// </summary>
        private System.Nullable<long> serialNumberField;

        /// <summary>
        /// This and the other TimeSpan? fields are serialized through the Duration type named on
        /// their XmlElement attributes. Null means unset, which is distinct from zero.
        /// </summary>
        private System.Nullable<System.TimeSpan> refreshField;

        private System.Nullable<System.TimeSpan> retryField;

        private System.Nullable<System.TimeSpan> expireField;

        private System.Nullable<System.TimeSpan> defaultTimeToLiveField;

        private string mailboxNameField;

        private string mailboxErrorsNameField;

        private string mxHostField;

        private System.Nullable<short> preferenceField;

        /// <summary>
        /// Backs the Strings property. XmlSerializer writes one String element per entry, with no
        /// wrapper element around them.
        /// </summary>
        private List<string> stringField;

        /// <summary>
        /// Raw bytes. XmlSerializer writes byte[] as base64 text, and the TypeConverter attached to
        /// the property does not change that.
        /// </summary>
        private byte[] blobField;

        /// <summary>
        /// byte? holds 0 to 255. An incoming value such as 300 cannot be stored, and
        /// deserialization fails.
        /// </summary>
        private System.Nullable<byte> bitmaskField;

        private string iPv6AddressField;

        private string algorithmField;

        private string protocolField;

        /// <summary>
        /// short? holds -32768 to 32767, as does every short-typed field in the class. A value such
        /// as 40000 does not fit.
        /// </summary>
        private System.Nullable<short> keyFlagsField;

        private string signerField;

        private string typeCoveredField;

        /// <summary>
        /// Another byte? field, limited to 0 to 255 like bitmaskField.
        /// </summary>
        private System.Nullable<byte> labelCountField;

        private System.Nullable<System.TimeSpan> originalTimeToLiveField;

        /// <summary>
        /// DateTime? fields are serialized by XmlSerializer in xs:dateTime text form.
        /// </summary>
        private System.Nullable<System.DateTime> expirationDateField;

        private System.Nullable<System.DateTime> dateSignedField;

        private System.Nullable<short> keyTagField;

        private string addressTypeField;

        private byte[] aTMAddressField;

        private string nextHostField;

        /// <summary>
        /// Backs the Types property. It is written as repeated Type elements, in the same layout as
        /// stringField.
        /// </summary>
        private List<string> typeField;

        private string targetHostField;

        private System.Nullable<short> priorityField;

        private System.Nullable<short> weightField;

        private System.Nullable<short> portField;

        private System.Nullable<short> orderField;

        private string servicesField;

        private string regularExpressionField;

        private string replacementField;

        private string digestTypeField;

        private System.Nullable<short> digestLengthField;

        private byte[] digestField;

        private System.Nullable<short> keyLengthField;

        private byte[] publicKeyField;

        private string keyNameField;

        private byte[] keyField;

        private System.Nullable<System.DateTime> creationDateField;

        private string errorField;

        private string modeField;

        private System.Nullable<short> signatureLengthField;

        private byte[] signatureField;

        private System.Nullable<short> fudgeTimeField;

        private System.Nullable<short> originalXidField;

        private string mappingFlagField;

        /// <summary>
        /// Backs WinsServerIPv4Addresses. Entries stay as strings and are never parsed as
        /// addresses.
        /// </summary>
        private List<string> winsServerIPv4AddressField;

        private System.Nullable<System.TimeSpan> lookupTimeoutField;

        private System.Nullable<System.TimeSpan> cacheTimeoutField;

        /// <summary>
        /// Every property in this class carries ReadOnly(true) for display only. Each one keeps a
        /// public setter, because XmlSerializer populates only public read/write properties during
        /// deserialization.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Host")]
        [XmlElement("Host")]
        public string Host
        {
            get
            {
                return this.hostField;
            }
            set
            {
                this.hostField = value;
            }
        }

        /// <summary>
        /// Held as text, not as an IPAddress, so any string round-trips unchanged. No format check
        /// happens here.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "IPv4 Address")]
        [XmlElement("IPv4Address")]
        public string IPv4Address
        {
            get
            {
                return this.iPv4AddressField;
            }
            set
            {
                this.iPv4AddressField = value;
            }
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Primary Server Name")]
        [XmlElement("PrimaryServerName")]
        public string PrimaryServerName
        {
            get
            {
                return this.primaryServerNameField;
            }
            set
            {
                this.primaryServerNameField = value;
            }
        }

        /// <summary>
        /// Plain text like the other name fields. Whatever string is assigned is serialized as
        /// given.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Administrator Name")]
        [XmlElement("AdministratorName")]
        public string AdministratorName
        {
            get
            {
                return this.administratorNameField;
            }
            set
            {
                this.administratorNameField = value;
            }
        }

        /// <summary>
        /// long-valued, so a value of 3000000000 is stored without overflow. The short-typed
        /// members cannot hold it.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Serial Number")]
        [XmlElement("SerialNumber")]
        public System.Nullable<long> SerialNumber
        {
            get
            {
                return this.serialNumberField;
            }
            set
            {
                this.serialNumberField = value;
            }
        }

        /// <summary>
        /// Refresh, Retry, Expire and DefaultTimeToLive all share the Duration element type, so all
        /// four use the same XML text form. A null value means the interval is absent.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Refresh")]
        [XmlElement("Refresh", Type = typeof(Duration))]
        public System.Nullable<System.TimeSpan> Refresh
        {
            get
            {
                return this.refreshField;
            }
            set
            {
                this.refreshField = value;
            }
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Retry")]
        [XmlElement("Retry", Type = typeof(Duration))]
        public System.Nullable<System.TimeSpan> Retry
        {
            get
            {
                return this.retryField;
            }
            set
            {
                this.retryField = value;
            }
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Expire")]
        [XmlElement("Expire", Type = typeof(Duration))]
        public System.Nullable<System.TimeSpan> Expire
        {
            get
            {
                return this.expireField;
            }
            set
            {
                this.expireField = value;
            }
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Default Time to Live")]
        [XmlElement("DefaultTimeToLive", Type = typeof(Duration))]
        public System.Nullable<System.TimeSpan> DefaultTimeToLive
        {
            get
            {
                return this.defaultTimeToLiveField;
            }
            set
            {
                this.defaultTimeToLiveField = value;
            }
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Mailbox Name")]
        [XmlElement("MailboxName")]
        public string MailboxName
        {
            get
            {
                return this.mailboxNameField;
            }
            set
            {
                this.mailboxNameField = value;
            }
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Mailbox Errors Name")]
        [XmlElement("MailboxErrorsName")]
        public string MailboxErrorsName
        {
            get
            {
                return this.mailboxErrorsNameField;
            }
            set
            {
                this.mailboxErrorsNameField = value;
            }
        }

        /// <summary>
        /// Text host name, with no lookup or validation performed when it is set.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "MX Host")]
        [XmlElement("MxHost")]
        public string MxHost
        {
            get
            {
                return this.mxHostField;
            }
            set
            {
                this.mxHostField = value;
            }
        }

        /// <summary>
        /// Limited to -32768 to 32767 by short. If the incoming XML holds 40000, the whole object
        /// fails to deserialize.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Preference")]
        [XmlElement("Preference")]
        public System.Nullable<short> Preference
        {
            get
            {
                return this.preferenceField;
            }
            set
            {
                this.preferenceField = value;
            }
        }

        /// <summary>
        /// The property name is plural, while each serialized element is named String. A list of
        /// three entries becomes three sibling String elements. The getter returns the live list,
        /// so adding to it changes this object.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "String")]
        [XmlElement("String")]
        public List<string> Strings
        {
            get
            {
                return this.stringField;
            }
            set
            {
                this.stringField = value;
            }
        }

        /// <summary>
        /// The editor is named by type-name strings, so it is resolved only when a designer asks
        /// for it and needs no compile-time reference. The converter affects component-model
        /// display only, and the XML stays base64.
        /// </summary>
        [ReadOnly(true)]
        [Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
        [DisplayAttribute(SingularNoun = "Blob")]
        [XmlElement("Blob")]
        [TypeConverterAttribute(typeof(HexConverter))]
        public byte[] Blob
        {
            get
            {
                return this.blobField;
            }
            set
            {
                this.blobField = value;
            }
        }

        /// <summary>
        /// byte? limits Bitmask to 0 to 255.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Bitmask")]
        [XmlElement("Bitmask")]
        public System.Nullable<byte> Bitmask
        {
            get
            {
                return this.bitmaskField;
            }
            set
            {
                this.bitmaskField = value;
            }
        }

        /// <summary>
        /// Kept as text, like IPv4Address, so no address parsing or normalization happens.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "IPv6 Address")]
        [XmlElement("IPv6Address")]
        public string IPv6Address
        {
            get
            {
                return this.iPv6AddressField;
            }
            set
            {
                this.iPv6AddressField = value;
            }
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Algorithm")]
        [XmlElement("Algorithm")]
        public string Algorithm
        {
            get
            {
                return this.algorithmField;
            }
            set
            {
                this.algorithmField = value;
            }
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Protocol")]
        [XmlElement("Protocol")]
        public string Protocol
        {
            get
            {
                return this.protocolField;
            }
            set
            {
                this.protocolField = value;
            }
        }

        /// <summary>
        /// short?, so only -32768 to 32767 fits. An unsigned value such as 65535 cannot be
        /// represented here.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Key Flags")]
        [XmlElement("KeyFlags")]
        public System.Nullable<short> KeyFlags
        {
            get
            {
                return this.keyFlagsField;
            }
            set
            {
                this.keyFlagsField = value;
            }
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Signer")]
        [XmlElement("Signer")]
        public string Signer
        {
            get
            {
                return this.signerField;
            }
            set
            {
                this.signerField = value;
            }
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Type Covered")]
        [XmlElement("TypeCovered")]
        public string TypeCovered
        {
            get
            {
                return this.typeCoveredField;
            }
            set
            {
                this.typeCoveredField = value;
            }
        }

        /// <summary>
        /// byte?, so LabelCount ranges over 0 to 255.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Label Count")]
        [XmlElement("LabelCount")]
        public System.Nullable<byte> LabelCount
        {
            get
            {
                return this.labelCountField;
            }
            set
            {
                this.labelCountField = value;
            }
        }

        /// <summary>
        /// Another Duration-typed interval, serialized in the same way as Refresh.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Original Time To Live")]
        [XmlElement("OriginalTimeToLive", Type = typeof(Duration))]
        public System.Nullable<System.TimeSpan> OriginalTimeToLive
        {
            get
            {
                return this.originalTimeToLiveField;
            }
            set
            {
                this.originalTimeToLiveField = value;
            }
        }

        /// <summary>
        /// XmlSerializer writes DateTime values as xs:dateTime. The Kind of the stored value
        /// decides whether a Z, an offset or no zone suffix is written.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Expiration Date")]
        [XmlElement("ExpirationDate")]
        public System.Nullable<System.DateTime> ExpirationDate
        {
            get
            {
                return this.expirationDateField;
            }
            set
            {
                this.expirationDateField = value;
            }
        }

        /// <summary>
        /// Stored independently of ExpirationDate. No ordering between the two dates is checked.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Date Signed")]
        [XmlElement("DateSigned")]
        public System.Nullable<System.DateTime> DateSigned
        {
            get
            {
                return this.dateSignedField;
            }
            set
            {
                this.dateSignedField = value;
            }
        }

        /// <summary>
        /// short? like KeyFlags, with the same -32768 to 32767 range.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Key Tag")]
        [XmlElement("KeyTag")]
        public System.Nullable<short> KeyTag
        {
            get
            {
                return this.keyTagField;
            }
            set
            {
                this.keyTagField = value;
            }
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Address Type")]
        [XmlElement("AddressType")]
        public string AddressType
        {
            get
            {
                return this.addressTypeField;
            }
            set
            {
                this.addressTypeField = value;
            }
        }

        /// <summary>
        /// Binary like Blob: the same designer editor and converter, and base64 text in the XML.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "ATM Address")]
        [Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
        [XmlElement("ATMAddress")]
        [TypeConverterAttribute(typeof(HexConverter))]
        public byte[] ATMAddress
        {
            get
            {
                return this.aTMAddressField;
            }
            set
            {
                this.aTMAddressField = value;
            }
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Next Host")]
        [XmlElement("NextHost")]
        public string NextHost
        {
            get
            {
                return this.nextHostField;
            }
            set
            {
                this.nextHostField = value;
            }
        }

        /// <summary>
        /// Plural property, singular Type elements: each string in the list becomes its own Type
        /// element. The getter returns the live list.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Type")]
        [XmlElement("Type")]
        public List<string> Types
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Target Host")]
        [XmlElement("TargetHost")]
        public string TargetHost
        {
            get
            {
                return this.targetHostField;
            }
            set
            {
                this.targetHostField = value;
            }
        }

        /// <summary>
        /// Priority, Weight, Port and Order are all short?. A value such as 50000 does not fit,
        /// because short stops at 32767.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Priority")]
        [XmlElement("Priority")]
        public System.Nullable<short> Priority
        {
            get
            {
                return this.priorityField;
            }
            set
            {
                this.priorityField = value;
            }
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Weight")]
        [XmlElement("Weight")]
        public System.Nullable<short> Weight
        {
            get
            {
                return this.weightField;
            }
            set
            {
                this.weightField = value;
            }
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Port")]
        [XmlElement("Port")]
        public System.Nullable<short> Port
        {
            get
            {
                return this.portField;
            }
            set
            {
                this.portField = value;
            }
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Order")]
        [XmlElement("Order")]
        public System.Nullable<short> Order
        {
            get
            {
                return this.orderField;
            }
            set
            {
                this.orderField = value;
            }
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Services")]
        [XmlElement("Services")]
        public string Services
        {
            get
            {
                return this.servicesField;
            }
            set
            {
                this.servicesField = value;
            }
        }

        /// <summary>
        /// Stored as plain text. No Regex is built or checked here.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Regular Expression")]
        [XmlElement("RegularExpression")]
        public string RegularExpression
        {
            get
            {
                return this.regularExpressionField;
            }
            set
            {
                this.regularExpressionField = value;
            }
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Replacement")]
        [XmlElement("Replacement")]
        public string Replacement
        {
            get
            {
                return this.replacementField;
            }
            set
            {
                this.replacementField = value;
            }
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Digest Type")]
        [XmlElement("DigestType")]
        public string DigestType
        {
            get
            {
                return this.digestTypeField;
            }
            set
            {
                this.digestTypeField = value;
            }
        }

        /// <summary>
        /// Set independently of Digest. A DigestLength of 20 alongside a 16-byte Digest is
        /// accepted, so code that needs the true byte count can read Digest.Length.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Digest Length")]
        [XmlElement("DigestLength")]
        public System.Nullable<short> DigestLength
        {
            get
            {
                return this.digestLengthField;
            }
            set
            {
                this.digestLengthField = value;
            }
        }

        /// <summary>
        /// Digest bytes, serialized as base64 and shown through the same editor and converter as
        /// the other byte[] members.
        /// </summary>
        [ReadOnly(true)]
        [Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
        [DisplayAttribute(SingularNoun = "Digest")]
        [XmlElement("Digest")]
        [TypeConverterAttribute(typeof(HexConverter))]
        public byte[] Digest
        {
            get
            {
                return this.digestField;
            }
            set
            {
                this.digestField = value;
            }
        }

        /// <summary>
        /// Independent of PublicKey, as DigestLength is of Digest. Neither value is checked against
        /// the other.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Key Length")]
        [XmlElement("KeyLength")]
        public System.Nullable<short> KeyLength
        {
            get
            {
                return this.keyLengthField;
            }
            set
            {
                this.keyLengthField = value;
            }
        }

        [ReadOnly(true)]
        [Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
        [DisplayAttribute(SingularNoun = "Public Key")]
        [XmlElement("PublicKey")]
        [TypeConverterAttribute(typeof(HexConverter))]
        public byte[] PublicKey
        {
            get
            {
                return this.publicKeyField;
            }
            set
            {
                this.publicKeyField = value;
            }
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Key Name")]
        [XmlElement("KeyName")]
        public string KeyName
        {
            get
            {
                return this.keyNameField;
            }
            set
            {
                this.keyNameField = value;
            }
        }

        /// <summary>
        /// Binary key material, handled like the other byte[] members. The getter returns the
        /// stored array, not a copy.
        /// </summary>
        [ReadOnly(true)]
        [Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
        [DisplayAttribute(SingularNoun = "Key")]
        [XmlElement("Key")]
        [TypeConverterAttribute(typeof(HexConverter))]
        public byte[] Key
        {
            get
            {
                return this.keyField;
            }
            set
            {
                this.keyField = value;
            }
        }

        /// <summary>
        /// DateTime? serialized as xs:dateTime, like ExpirationDate and DateSigned.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Creation Date")]
        [XmlElement("CreationDate")]
        public System.Nullable<System.DateTime> CreationDate
        {
            get
            {
                return this.creationDateField;
            }
            set
            {
                this.creationDateField = value;
            }
        }

        /// <summary>
        /// Free text. The class places no meaning on it and does not check it.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Error")]
        [XmlElement("Error")]
        public string Error
        {
            get
            {
                return this.errorField;
            }
            set
            {
                this.errorField = value;
            }
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Mode")]
        [XmlElement("Mode")]
        public string Mode
        {
            get
            {
                return this.modeField;
            }
            set
            {
                this.modeField = value;
            }
        }

        /// <summary>
        /// Not tied to Signature.Length. Both values are stored exactly as assigned.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Signature Length")]
        [XmlElement("SignatureLength")]
        public System.Nullable<short> SignatureLength
        {
            get
            {
                return this.signatureLengthField;
            }
            set
            {
                this.signatureLengthField = value;
            }
        }

        [ReadOnly(true)]
        [Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
        [DisplayAttribute(SingularNoun = "Signature")]
        [XmlElement("Signature")]
        [TypeConverterAttribute(typeof(HexConverter))]
        public byte[] Signature
        {
            get
            {
                return this.signatureField;
            }
            set
            {
                this.signatureField = value;
            }
        }

        /// <summary>
        /// short?, range -32768 to 32767.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Fudge Time")]
        [XmlElement("FudgeTime")]
        public System.Nullable<short> FudgeTime
        {
            get
            {
                return this.fudgeTimeField;
            }
            set
            {
                this.fudgeTimeField = value;
            }
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Original Xid")]
        [XmlElement("OriginalXid")]
        public System.Nullable<short> OriginalXid
        {
            get
            {
                return this.originalXidField;
            }
            set
            {
                this.originalXidField = value;
            }
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Mapping Flag")]
        [XmlElement("MappingFlag")]
        public string MappingFlag
        {
            get
            {
                return this.mappingFlagField;
            }
            set
            {
                this.mappingFlagField = value;
            }
        }

        /// <summary>
        /// The XML element name is singular while the property is plural. Each address string
        /// becomes its own WinsServerIPv4Address element.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "WinsServerIPv4Address")]
        [XmlElement("WinsServerIPv4Address")]
        public List<string> WinsServerIPv4Addresses
        {
            get
            {
                return this.winsServerIPv4AddressField;
            }
            set
            {
                this.winsServerIPv4AddressField = value;
            }
        }

        /// <summary>
        /// LookupTimeout and CacheTimeout are the last two Duration-typed intervals. As with the
        /// others, null means not present.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Lookup Timeout")]
        [XmlElement("LookupTimeout", Type = typeof(Duration))]
        public System.Nullable<System.TimeSpan> LookupTimeout
        {
            get
            {
                return this.lookupTimeoutField;
            }
            set
            {
                this.lookupTimeoutField = value;
            }
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Cache Timeout")]
        [XmlElement("CacheTimeout", Type = typeof(Duration))]
        public System.Nullable<System.TimeSpan> CacheTimeout
        {
            get
            {
                return this.cacheTimeoutField;
            }
            set
            {
                this.cacheTimeoutField = value;
            }
        }
    }
}
