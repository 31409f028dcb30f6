/*
 * Describes one browser download or cache entry as a set of public auto-properties with no logic.
 * Values are set by whatever code builds the item and are read back unchanged. Each property has a
 * DisplayAttribute label and ReadOnlyAttribute(true), so UI tools treat it as read-only even
 * though the setter is public. The class-level XsdDataFormat attribute names the
 * mir.filedownloadhistory format and the itemList container. Dates and BytesDownloaded are
 * nullable, while MaxBytes and CacheHitCount are plain Int32 values.
 */
using System;
using System.Xml.Serialization;

namespace Quarizo.Apollo
{
    /// <summary>
    /// Download History generally collected via Browser Analysis modules
    /// </summary>
    [XsdDataFormat("http://schemas.quarizo.com/2013/11/", "mir.filedownloadhistory", ContainerName= "itemList", Priority = 0, MemberOf = "ResultDataOnly")]
    public class FileDownloadHistoryItem : ItemBase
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

        [DisplayAttribute(SingularNoun = "Download Type")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String DownloadType { get; set; }

        [DisplayAttribute(SingularNoun = "Filename")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String FileName { get; set; }

        [DisplayAttribute(SingularNoun = "Source URL")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String SourceURL { get; set; }

        [DisplayAttribute(SingularNoun = "Target Directory")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String TargetDirectory { get; set; }

        [DisplayAttribute(SingularNoun = "Temporary Path")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String TemporaryPath { get; set; }

        [DisplayAttribute(SingularNoun = "Referrer")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String Referrer { get; set; }

        /// <summary>
        /// Carries two DisplayAttribute instances, which compiles only if that attribute allows
        /// multiple use. One takes the "grid" argument, and both set Hide = true, so the header is
        /// flagged hidden in each.
        /// </summary>
        [DisplayAttribute("grid", Hide = true)]
        [DisplayAttribute(SingularNoun = "Full HTTP Header", Hide = true)]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String FullHttpHeader { get; set; }

        [DisplayAttribute(SingularNoun = "Mime Type")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String MimeType { get; set; }

        /// <summary>
        /// StartDate and EndDate are independent nullable values; nothing here checks that EndDate
        /// follows StartDate, so an unfinished download can leave EndDate null.
        /// </summary>
        [DisplayAttribute(SingularNoun = "Download Started")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public Nullable<DateTime> StartDate { get; set; }

        [DisplayAttribute(SingularNoun = "Download Finished")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public Nullable<DateTime> EndDate { get; set; }

        [DisplayAttribute(SingularNoun = "Last Modified")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public Nullable<DateTime> LastModifiedDate { get; set; }

        [DisplayAttribute(SingularNoun = "Last Accessed")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public Nullable<DateTime> LastAccessedDate { get; set; }

        [DisplayAttribute(SingularNoun = "State")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String State { get; set; }

        /// <summary>
        /// BytesDownloaded can be left null, whereas MaxBytes below is a non-nullable Int32 that
        /// reads 0 until assigned. A progress ratio such as BytesDownloaded / MaxBytes therefore
        /// has to handle both null and a zero divisor. Both properties hold at most 2,147,483,647.
        /// </summary>
        [DisplayAttribute(SingularNoun = "Bytes Downloaded")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public Nullable<Int32> BytesDownloaded { get; set; }

        [DisplayAttribute(SingularNoun = "File Size in Bytes")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public Int32 MaxBytes { get; set; }

        [DisplayAttribute(SingularNoun = "Can Auto-Resume")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public Nullable<Boolean> AutoResume { get; set; }

        [DisplayAttribute(SingularNoun = "Cache Flags")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public String CacheFlags { get; set; }

        /// <summary>
        /// Non-nullable, so an item built without a hit count reports 0 rather than null.
        /// </summary>
        [DisplayAttribute(SingularNoun = "Cache Hits")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public Int32 CacheHitCount { get; set; }

        /// <summary>
        /// Both cache dates are nullable and stored as given, with no change to DateTime.Kind.
        /// </summary>
        [DisplayAttribute(SingularNoun = "Last Checked")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public Nullable<DateTime> LastCheckedDate { get; set; }

        [DisplayAttribute(SingularNoun = "Last Synched Cache")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        public Nullable<DateTime> LastCacheSynchDate { get; set; }



    }
}
