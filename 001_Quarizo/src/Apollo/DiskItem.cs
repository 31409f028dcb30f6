/*
 * Describes one disk as a serializable item: a name, an optional size and a list of nested
 * PartitionInfo records, each with its own number, offset, length, type code and identity. The
 * XsdDataFormat and Display attributes tie the class to a schema element and to display labels.
 * XmlSerializer writes the partitions as a PartitionList element that wraps one Partition element
 * per record.
 */
using System;
using System.Xml.Serialization;
using Quarizo.Model;
using System.Collections.Generic;
using System.ComponentModel;

namespace Quarizo.Apollo
{
	[XsdDataFormat("http://schemas.quarizo.com/2013/11/", "mir.w32disks",
		ContainerName = "itemList", MemberOf = "ResultDataOnly")]
	[Display(SingularNoun = "Disk")]
	public class DiskItem: ItemBase
	{
		/// <summary>
		/// All three fields start null, so a disk read without a size or partition element keeps
		/// null rather than zero or an empty list. Code that reads PartitionList must check for
		/// null before iterating.
		/// </summary>
		private string diskName = null;
		private ulong? diskSize = null;
		private List<PartitionInfo> partitionList = null;

		[Display(SingularNoun="Disk Name")]
		[ReadOnly(true)]
		public string DiskName
		{
			get { return this.diskName; }
			set { this.diskName = value; }
		}

		[Display(SingularNoun="Disk Size")]
		[ReadOnly(true)]
		public ulong? DiskSize
		{
			get { return this.diskSize; }
			set { this.diskSize = value; }
		}

		[Display(SingularNoun = "PartitionList", Hide = true)]
		[XmlArray("PartitionList"), XmlArrayItem("Partition")]
		[ReadOnly(true)]
		public List<PartitionInfo> PartitionList
		{
			get { return this.partitionList; }
			set { this.partitionList = value; }
		}

		/// <summary>
		/// XmlSerializer writes these members by name, so renaming one changes the XML it reads and
		/// writes. The numeric values matter only to code that casts a raw code into this type.
		/// </summary>
		public enum PartitionType
		{
			PARTITION_ENTRY_UNUSED = 0x00,
			PARTITION_FAT_12 = 0x01,
			PARTITION_XENIX_1 = 0x02,
			PARTITION_XENIX_2 = 0x03,
			PARTITION_FAT_16 = 0x04,
			PARTITION_EXTENDED = 0x05,
			PARTITION_HUGE = 0x06,
			PARTITION_IFS = 0x07,
			PARTITION_OS2BOOTMGR = 0x0A,
			PARTITION_FAT32 = 0x0B,
			PARTITION_FAT32_XINT13 = 0x0C,
			PARTITION_XINT13 = 0x0E,
			PARTITION_XINT13_EXTENDED = 0x0F,
			PARTITION_PREP = 0x41,
			PARTITION_LDM = 0x42,
			PARTITION_UNIX = 0x63,
			VALID_NTFT = 0xC0,
			PARTITION_NTFT = 0x80,
			UNKNOWN = 0x81
		}

		public class PartitionInfo: IItem
		{
			private int partitionNumber;
			private ulong? partitionOffset;
			private ulong? partitionLength;
			private PartitionType partitionType;

			[Display(SingularNoun = "Partition Number")]
			[ReadOnly(true)]
			public int PartitionNumber
			{
				get { return this.partitionNumber; }
				set { this.partitionNumber = value; }
			}

			[Display(SingularNoun = "Partition Offset")]
			[ReadOnly(true)]
			public ulong? PartitionOffset
			{
				get { return this.partitionOffset; }
				set { this.partitionOffset = value; }
			}

			[Display(SingularNoun = "Partition Length")]
			[ReadOnly(true)]
			public ulong? PartitionLength
			{
				get { return this.partitionLength; }
				set { this.partitionLength = value; }
			}

			[Display(SingularNoun = "Partition Type")]
			[ReadOnly(true)]
			public PartitionType PartitionType
			{
				get { return this.partitionType; }
				set { this.partitionType = value; }
			}

			/// <summary>
			/// Each PartitionInfo gets a fresh GUID string when it is constructed; a uid attribute
			/// in the XML replaces it during deserialization.
			/// </summary>
			private string itemId = Guid.NewGuid().ToString();

			[SearchTerm(Keyword = "uid")]
			[Browsable(false)]
			[Display(SingularNoun = "ItemId", Hide = true)]
			[Display(Context = "grid", Hide = true)]
			[XmlAttribute("uid")]
			[ReadOnly(true)]
			public virtual string ItemId
			{
				get { return this.itemId; }
				set { this.itemId = value; }
			}

			/// <summary>
			/// Left at default(DateTime) unless a created attribute or a caller sets it.
			/// </summary>
			DateTime itemCreated;
			[Display(SingularNoun = "Item Generated", Hide = true)]
			[Display(Context = "grid", Hide = true)]
			[SearchTerm(Keyword = "created")]
			[XmlAttribute("created")]
			[ReadOnly(true)]
			public virtual DateTime ItemGenerated
			{
				get { return this.itemCreated; }
				set { this.itemCreated = value; }
			}

			/// <summary>
			/// Renders the number, the type name and, when a length is known, the size formatted by
			/// Describe.AutoFormatSizeInBytes in brackets. With a null length sizeStr stays null,
			/// which string.Format prints as empty, giving for example "2: PARTITION_FAT32".
			/// </summary>
			public override string ToString()
			{
				string sizeStr = null;
				if (PartitionLength != null) {
					sizeStr = string.Format(" [{0}]", Quarizo.Describe.AutoFormatSizeInBytes(
							   PartitionLength.Value));
				}
				return string.Format("{0}: {1}{2}", this.PartitionNumber, this.PartitionType, sizeStr);
			}
		}
	}
}
