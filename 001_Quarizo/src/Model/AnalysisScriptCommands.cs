using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Quarizo.Model {
	/// <summary>
	///  For working with times...adds (or subtracts) the offset from that time.
	/// </summary>
	public class TimeSkewScriptCommand : AnalysisScriptCommand {
		private TimeSpan offset;

		/// <summary>
		/// Chains to the parameterless constructor first, so Input and Result are set before the
		/// offset is stored.
		/// </summary>
		public TimeSkewScriptCommand(TimeSpan offset)
			: this() {
			this.offset = offset;
		}

		public TimeSkewScriptCommand() {
			// Input and Result use the same document type, so this command can sit anywhere in a
			// chain of document commands.
			this.Input = new InputSpecification("application/vnd.quarizo.document+xml");
			this.Result = new ResultSpecification("application/vnd.quarizo.document+xml");
		}

		/// <summary>
		/// Time offset to be added to the time.
		/// </summary>
		[XmlElement("offset", Type = typeof(Duration))]
		public TimeSpan Offset {
			get { return offset; }
			set { offset = value; }
		}

		public override bool Equals(object obj) {
			TimeSkewScriptCommand tfmsc = obj as TimeSkewScriptCommand;
			if (tfmsc == null)
				return false;
			// Two commands are equal only when their offsets match and the base comparison also
			// holds.
			return Object.Equals(this.offset, tfmsc.offset)
				&& base.Equals(obj);
		}

		public override int GetHashCode() {
			// Equal commands have equal offsets, so hashing on the offset alone keeps Equals and
			// GetHashCode consistent.
			return Offset.GetHashCode();
		}
	}

	/// <summary>
	/// For Timeline analysis tool...
	/// </summary>
	public class TimelineScriptCommand : AnalysisScriptCommand {
		/// <summary>
		/// To filter out what maps to what to timeline...
		/// </summary>
		private List<TypeFieldMapping> typeFieldMap;
		[XmlElement("fieldMap")]
		public List<TypeFieldMapping> TypeFieldMap {
			get { return typeFieldMap; }
			set { typeFieldMap = value; }
		}

		/// <summary>
		/// The params array is cast to IEnumerable so the call goes to the list-copying overload
		/// and does not recurse into this constructor.
		/// </summary>
		public TimelineScriptCommand(params TypeFieldMapping[] mappings)
			: this(mappings as IEnumerable<TypeFieldMapping>) {

		}

		public TimelineScriptCommand(IEnumerable<TypeFieldMapping> fieldMappings)
			: this() {
			// Copies the mappings into a new list so later changes to the caller's sequence do not
			// alter the command. A null sequence throws here.
			this.typeFieldMap = new List<TypeFieldMapping>(fieldMappings);
		}

		public TimelineScriptCommand() {
			this.Input = new InputSpecification("application/vnd.quarizo.document+xml");
			this.Result = new ResultSpecification("application/vnd.quarizo.document+xml");
		}

		public override bool Equals(object obj) {
			TimelineScriptCommand tsc = obj as TimelineScriptCommand;
			if (tsc == null)
				return false;
			// The field maps are compared with CollectionUtils.CollectionsEqual, so two commands
			// with the same base state but different mappings are not equal.
			return base.Equals(tsc)
				&& CollectionUtils.CollectionsEqual(this.TypeFieldMap, tsc.TypeFieldMap);
		}

		public override int GetHashCode() {
			// Hashes only the base state; the mappings are left out, which still keeps equal
			// commands hashing the same.
			return base.GetHashCode();
		}

		public class TypeFieldMapping {
			/// <summary>
			/// For filtering by type. if blank matches everything!
			/// </summary>
			private string documentMimeType;
			[XmlElement("type")]
			public string DocumentMimeType {
				get { return documentMimeType; }
				set { documentMimeType = value; }
			}

			/// <summary>
			/// The item's field to timeline for the matching documents. if blank or not found, will look for the most likely...
			/// </summary>
			private string fieldToTimeline;
			[XmlElement("timeField")]
			public string FieldToTimeline {
				get { return fieldToTimeline; }
				set { fieldToTimeline = value; }
			}

			public TypeFieldMapping(string documentMimeType, string fieldToTimeline) {
				this.documentMimeType = documentMimeType;
				this.fieldToTimeline = fieldToTimeline;
			}

			/// <summary>
			/// XmlSerializer needs this parameterless constructor to rebuild mappings from XML.
			/// </summary>
			public TypeFieldMapping() {
			}
		}

	}
}
