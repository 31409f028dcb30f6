/*
 * Represents one saved form-field or login entry from a browser as public auto-properties with no
 * logic. Each property is labelled through DisplayAttribute and marked ReadOnlyAttribute(true) for
 * display, while remaining settable in code. The one class holds plain field/value pairs
 * (FormFieldName, FormFieldValue) and also login data: username and password field names, host,
 * realm, submit URL and encryption details. FormType is a free string, and nothing here decides
 * which group of properties gets filled. The XsdDataFormat attribute names the mir.formhistory
 * format and the itemList container.
 */
using System;
using System.Xml.Serialization;

namespace Quarizo.Apollo
{
    /// <summary>
    /// Form History generally collected via Browser Analysis modules
    /// </summary>
    [XsdDataFormat("http://schemas.quarizo.com/2013/11/", "mir.formhistory", ContainerName = "itemList", Priority = 0, MemberOf = "ResultDataOnly")]
    public class FormHistoryItem : ItemBase
    {
        [DisplayAttribute(SingularNoun = "Profile")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String Profile { get; set; }

        [DisplayAttribute(SingularNoun = "Browser Name")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String BrowserName { get; set; }

        [DisplayAttribute(SingularNoun = "Browser Version")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String BrowserVersion { get; set; }

        [DisplayAttribute(SingularNoun = "Username")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String Username { get; set; }

        [DisplayAttribute(SingularNoun = "Type")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String FormType { get; set; }

        [DisplayAttribute(SingularNoun = "Field Name")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String FormFieldName { get; set; }

        [DisplayAttribute(SingularNoun = "Field Value")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String FormFieldValue { get; set; }

        [DisplayAttribute(SingularNoun = "Username Field Name")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String UsernameFieldName { get; set; }

        [DisplayAttribute(SingularNoun = "Password Field Name")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String PasswordFieldName { get; set; }

        [DisplayAttribute(SingularNoun = "Hostname")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String HostName { get; set; }

        [DisplayAttribute(SingularNoun = "HTTP Realm")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String HttpRealm { get; set; }

        [DisplayAttribute(SingularNoun = "Submit URL")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String FormSubmitURL { get; set; }

        /// <summary>
        /// The label says the value may be encrypted, but the class only stores the string as
        /// given; EncryptionType and Guid are kept alongside as separate strings and are not
        /// applied here.
        /// </summary>
        [DisplayAttribute(SingularNoun = "Username Field Value (Possibly Encrypted)")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String UsernameFieldValue { get; set; }

        /// <summary>
        /// Held as an opaque string; no decoding or decryption happens in this class.
        /// </summary>
        [DisplayAttribute(SingularNoun = "Password Field Value (Encrypted)")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String EncryptedPassword { get; set; }

        [DisplayAttribute(SingularNoun = "Encryption Type")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String EncryptionType { get; set; }

        /// <summary>
        /// The three dates are nullable and independent; no ordering among FirstUsedDate,
        /// LastUsedDate and CreationDate is enforced.
        /// </summary>
        [DisplayAttribute(SingularNoun = "First Used")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public Nullable<DateTime> FirstUsedDate { get; set; }

        [DisplayAttribute(SingularNoun = "Last Used")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public Nullable<DateTime> LastUsedDate { get; set; }

        [DisplayAttribute(SingularNoun = "Created")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public Nullable<DateTime> CreationDate { get; set; }

        /// <summary>
        /// Non-nullable Int32, so an entry with no recorded count reads 0 rather than null.
        /// </summary>
        [DisplayAttribute(SingularNoun = "Number of Times Used")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public Int32 TimesUsed { get; set; }

        /// <summary>
        /// This property named Guid is a String, not System.Guid. Inside this class the bare name
        /// Guid refers to the property, so any code here that needs the System.Guid type must
        /// qualify it.
        /// </summary>
        [DisplayAttribute(SingularNoun="Encryption Application GUID")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String Guid { get; set; }





    }
}
