using System;
using Quarizo;
using Quarizo.Apollo;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Quarizo.Apollo {
	/// <summary>
	/// Stores information related to Windows Prefetch file.
	/// </summary>
	[XsdDataFormat("http://schemas.quarizo.com/2013/11/",
		"mir.w32prefetch",
		ContainerName = "itemList",
		Priority = 0,
		MemberOf = "ResultDataOnly")]
	public class PrefetchItem : ItemBase {

		/// <summary>
		/// Every value is nullable, so a field the parser could not read is left out of the XML
		/// instead of being written as zero or a default date.
		/// </summary>
		private string fullPath;
		private DateTime? created;
		private long? sizeInBytes;
		private string prefetchHash;
		/// <summary>
		/// This may differ from SizeInBytes; comparing the two shows whether the file's own header
		/// disagrees with its real length.
		/// </summary>
		private long? reportedSizeInBytes;
		private string applicationFileName;
		/// <summary>
		/// Per the property summary this is UTC; convert to local time only when displaying it.
		/// </summary>
		private DateTime? lastRun;
		private long? timesExecuted;
		private string applicationFullPath;
		/// <summary>
		/// VolumeList and AccessedFileList are hidden from the default and grid displays but are
		/// still serialized.
		/// </summary>
		private List<VolumeItem> volumeList;

		/// <summary>
		/// The name of the Prefetch file.	
		/// </summary>
		[XmlElement("FullPath")]
		[ReadOnly(true)]
		[Display(SingularNoun = "Full Path")]
		public String FullPath {
			get { return fullPath; }
			set { fullPath = value; }
		}

		/// <summary>
		/// The time the Prefetch file was created.
		/// </summary>
		[XmlElement("Created")]
		[ReadOnly(true)]
		[Display(SingularNoun = "Created")]
		public DateTime? Created {
			get { return created; }
			set { created = value; }
		}

		/// <summary>
		/// The size of the Prefetch file in bytes.
		/// </summary>
		[XmlElement("SizeInBytes")]
		[ReadOnly(true)]
		[Display(SingularNoun = "Size In Bytes")]
		public long? SizeInBytes {
			get { return sizeInBytes; }
			set { sizeInBytes = value; }
		}

		/// <summary>
		/// The hashed value of this file.
		/// </summary>
		[ReadOnly(true)]
		[XmlElement("PrefetchHash")]
		[Display(SingularNoun = "Prefetch Hash")]
		public String PrefetchHash {
			get { return prefetchHash; }
			set { prefetchHash = value; }
		}

		/// <summary>
		/// The size of the Prefetch file in bytes, as reported by the prefetch file itself.
		/// </summary>
		[XmlElement("ReportedSizeInBytes")]
		[ReadOnly(true)]
		[Display(SingularNoun = "Reported Size In Bytes")]
		public long? ReportedSizeInBytes {
			get { return reportedSizeInBytes; }
			set { reportedSizeInBytes = value; }
		}

		/// <summary>
		/// The name of the application file that ran.
		/// </summary>
		[XmlElement("ApplicationFileName")]
		[ReadOnly(true)]
		[Display(SingularNoun = "Application File Name")]
		public String ApplicationFileName {
			get { return applicationFileName; }
			set { applicationFileName = value; }
		}

		/// <summary>
		/// The date, in UTC, of the last execution of the application.
		/// </summary>
		[XmlElement("LastRun")]
		[ReadOnly(true)]
		[Display(SingularNoun = "Last Run")]
		public DateTime? LastRun {
			get { return lastRun; }
			set { lastRun = value; }
		}

		/// <summary>
		/// The number of times the application has been run.
		/// </summary>
		[XmlElement("TimesExecuted")]
		[ReadOnly(true)]
		[Display(SingularNoun = "Times Executed")]
		public long? TimesExecuted {
			get { return timesExecuted; }
			set { timesExecuted = value; }
		}

		/// <summary>
		/// The full path to the executable that ran.
		/// </summary>
		[XmlElement("ApplicationFullPath")]
		[ReadOnly(true)]
		[Display(SingularNoun = "Application Full Path")]
		public String ApplicationFullPath {
			get { return applicationFullPath; }
			set { applicationFullPath = value; }
		}

		/// <summary>
		/// The list of files that got accessed within the first 10 seconds of running.
		/// </summary>
		[XmlArray("AccessedFileList"), XmlArrayItem("AccessedFile")]
		[ReadOnly(true)]
		[Display("grid", Hide = true)]
		[Display(SingularNoun = "Accessed Files", Hide = true)]
		public StringList AccessedFileList { get; set; }

		/// <summary>
		/// The list of volume information structures associated with this prefetch file.
		/// </summary>
		[XmlArray("VolumeList")]
		[ReadOnly(true)]
		[Display("grid", Hide = true)]
		[Display(SingularNoun = "Volume List", Hide = true)]
		public List<VolumeItem> VolumeList {
			get { return volumeList; }
			set { volumeList = value; }
		}
	}

}
