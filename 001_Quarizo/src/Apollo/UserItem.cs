using System;
using System.Xml.Serialization;
using Quarizo.Model;

namespace Quarizo.Apollo
{
    /// <summary>
    /// Used to populate mir.w32useraccounts nodes.
    /// </summary>
    [XsdDataFormat("http://schemas.vendor.example/2013/11/", "mir.w32useraccounts", ContainerName = "itemList", Priority = 0, MemberOf = "ResultDataOnly")]
    public class UserItem : ItemBase
    {
        /// <summary>
        /// The SID Type.
        /// </summary>
        public enum SIDTypes
        {
            /// <summary>
            /// User
            /// </summary>
            SidTypeUser = 0, 
            /// <summary>
            /// Group
            /// </summary>
            SidTypeGroup = 1, 
            /// <summary>
            /// Domain
            /// </summary>
            SidTypeDomain = 2, 
            /// <summary>
            /// Alias
            /// </summary>
            SidTypeAlias = 3, 
            /// <summary>
            /// WellKnownGroup
            /// </summary>
            SidTypeWellKnownGroup = 4, 
            /// <summary>
            /// DeletedAccount
            /// </summary>
            SidTypeDeletedAccount = 5, 
            /// <summary>
            /// Invalid
            /// </summary>
            SidTypeInvalid = 6, 
            /// <summary>
            /// Unknown
            /// </summary>
            SidTypeUnknown = 7,
        }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        [Display(SingularNoun = "Username")]
        [XmlElement("Username")]
        public string UserName { get; set; }
        
        /// <summary>
        /// Gets or sets the name of the full.
        /// </summary>
        /// <value>The name of the full.</value>
        [Display(SingularNoun = "Full Name")]
        [XmlElement("fullname")]
        public string FullName { get; set; }
        
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [Display(SingularNoun = "Description")]
        [XmlElement("description")]
        public string Description { get; set; }
        
        /// <summary>
        /// Gets or sets the group names.
        /// </summary>
        /// <value>The group names.</value>
        [Display(SingularNoun = "Group Names", Hide = true)]
        [Display(Context = "grid", Hide = true)]
        [XmlArray("grouplist")]
        [XmlArrayItem("groupname")]
        public ItemBase.StringList GroupNames { get; set; }
        
        /// <summary>
        /// Gets the SID.
        /// </summary>
        /// <value>The SID.</value>
        [Display(SingularNoun = "Security ID (SID)")]
        [XmlElement("SecurityID")]
        public string SID { get; set; }
        
        /// <summary>
        /// Gets the type of the SID.
        /// </summary>
        /// <value>The type of the SID.</value>
        [Display(SingularNoun = "SID Type")]
        [XmlElement("SecurityType")]
        public Nullable<SIDTypes> SIDType { get; set; }
        
        /// <summary>
        /// Gets or sets the last login date/time.
        /// </summary>
        /// <value>The last login.</value>
        [Display(SingularNoun = "Last Login")]
        [XmlElement("LastLogin")]
        public Nullable<DateTime> LastLogin { get; set; }
        
        /// <summary>
        /// Gets or sets the disabled flag.
        /// </summary>
        /// <value>The disabled.</value>
        [Display(SingularNoun = "Disabled")]
        [XmlElement("disabled")]
        public Nullable<bool> Disabled { get; set; }
        
        /// <summary>
        /// Gets or sets the lockedout flag.
        /// </summary>
        /// <value>The lockedout.</value>
        [Display(SingularNoun = "Locked Out")]
        [XmlElement("lockedout")]
        public Nullable<bool> LockedOut { get; set; }
        
        /// <summary>
        /// Gets or sets the required password flag.
        /// </summary>
        /// <value>The required password.</value>
        [Display(SingularNoun = "Password Required")]
        [XmlElement("passwordrequired")]
        public Nullable<bool> PasswordRequired { get; set; }
        
        /// <summary>
        /// Gets or sets the user password age.
        /// </summary>
        /// <value>The user password age.</value>
        [Display(SingularNoun = "Password Age")]
        [XmlElement("userpasswordage", Type=typeof(Quarizo.Duration))]
        public TimeSpan UserPasswordAge { get; set; }
        
        /// <summary>
        /// Gets or sets the home directory.
        /// </summary>
        /// <value>The home directory.</value>
        [Display(SingularNoun = "Home Directory")]
        [XmlElement("homedirectory")]
        public string HomeDirectory { get; set; }
        
        /// <summary>
        /// Gets or sets the script path.
        /// </summary>
        /// <value>The script path.</value>
        [Display(SingularNoun = "Script Path")]
        [XmlElement("scriptpath")]
        public string ScriptPath { get; set; }
    }
}
