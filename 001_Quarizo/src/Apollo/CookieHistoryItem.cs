/*
 * Holds one browser cookie record as a plain property bag. Every property declared here is a
 * public auto-property with no logic, so whatever a collector assigns is read back unchanged. Each
 * property pairs a DisplayAttribute label with System.ComponentModel.ReadOnlyAttribute(true). That
 * marks it read-only for property-grid style tools, while the public setter still lets code fill
 * it. The class-level XsdDataFormat attribute ties the type to the mir.cookiehistory format name
 * and the itemList container.
 */
using System;
using System.Xml.Serialization;

namespace Quarizo.Apollo
{
    /// <summary>
    /// Cookie History generally collected via Browser Analysis modules
    /// </summary>
    [XsdDataFormat("http://schemas.quarizo.com/2013/11/", "mir.cookiehistory", ContainerName= "itemList", Priority = 0, MemberOf = "ResultDataOnly")]
    public class CookieHistoryItem : ItemBase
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

        [DisplayAttribute(SingularNoun = "HostName")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String HostName { get; set; }

        [DisplayAttribute(SingularNoun = "Path")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String CookiePath { get; set; }

        [DisplayAttribute(SingularNoun = "Name")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String CookieName { get; set; }

        [DisplayAttribute(SingularNoun = "Value")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String CookieValue { get; set; }

        [DisplayAttribute(SingularNoun = "Value")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String FileName { get; set; }

        [DisplayAttribute(SingularNoun = "Value")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String FilePath { get; set; }

        /// <summary>
        /// Nullable, so a record can leave the flag unset (null) instead of being forced to false;
        /// the same holds for IsHttpOnly below.
        /// </summary>
        [DisplayAttribute(SingularNoun = "Secured")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public Nullable<Boolean> IsSecure { get; set; }

        [DisplayAttribute(SingularNoun = "HTTP only")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public Nullable<Boolean> IsHttpOnly { get; set; }

        /// <summary>
        /// The four date properties are nullable DateTime values stored exactly as assigned, with
        /// no time zone conversion, so DateTime.Kind is whatever the assigning code supplied.
        /// </summary>
        [DisplayAttribute(SingularNoun = "Creation Date")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public Nullable<DateTime> CreationDate { get; set; }

        [DisplayAttribute(SingularNoun = "Expiration Date")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public Nullable<DateTime> ExpirationDate { get; set; }

        [DisplayAttribute(SingularNoun = "Last Accessed")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public Nullable<DateTime> LastAccessedDate { get; set; }

        [DisplayAttribute(SingularNoun = "Last Modified")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public Nullable<DateTime> LastModifiedDate { get; set; }

        /// <summary>
        /// Kept as a raw string and not parsed, alongside the separate IsSecure and IsHttpOnly
        /// booleans; nothing in this class keeps the string and the booleans consistent.
        /// </summary>
        [DisplayAttribute(SingularNoun = "Flags")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String CookieFlags { get; set; }



    }
}
