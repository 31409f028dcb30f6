/*
 * Defines two script commands, a diff and an intersection over documents, each configured by a
 * list of field names. Every constructor chain ends in the parameterless one, which sets both
 * input and result to the document MIME type. The field list is the only setting that differs
 * between instances.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Quarizo.Model {
	/// <summary>
	/// For getting the diff of a set of documents.
	/// </summary>
	public class DiffCommand : AnalysisScriptCommand {
		[XmlElement("field")]
		public FieldNameList Fields { get; set; }

		/// <summary>
		/// Passes the array on as a sequence so the field list is built in one overload.
		/// </summary>
		public DiffCommand(params string[] fields)
			: this(fields as IEnumerable<string>) {

		}

		public DiffCommand(IEnumerable<string> fields)
			: this() {
			this.Fields = new FieldNameList(fields);
		}

		/// <summary>
		/// Deserializers that use this constructor also get the input and result specifications.
		/// </summary>
		public DiffCommand() {
			this.Input = new InputSpecification("application/vnd.quarizo.document+xml");
			this.Result = new ResultSpecification("application/vnd.quarizo.document+xml");
		}

		public override bool Equals(object obj) {
			DiffCommand idc = obj as DiffCommand;
			if (idc == null)
				return false;
			// Both base state and field lists must match, as compared by CollectionUtils.
			return base.Equals(idc)
				&& CollectionUtils.CollectionsEqual(this.Fields, idc.Fields);
		}

		public override int GetHashCode() {
			// Fields are left out of the hash, so commands differing only in fields may collide.
			return base.GetHashCode();
		}
	}

	/// <summary>
	/// For getting the intersection of a set of documents based on fields to intersect on.
	/// </summary>
	public class IntersectCommand : AnalysisScriptCommand {
		[XmlElement("field")]
		public FieldNameList Fields { get; set; }

		public IntersectCommand(params string[] fields)
			: this(fields as IEnumerable<string>) {

		}

		public IntersectCommand(IEnumerable<string> fields)
			: this() {
			this.Fields = new FieldNameList(fields);
		}

		public IntersectCommand() {
			this.Input = new InputSpecification("application/vnd.quarizo.document+xml");
			this.Result = new ResultSpecification("application/vnd.quarizo.document+xml");
		}

		public override bool Equals(object obj) {
			IntersectCommand idc = obj as IntersectCommand;
			// A DiffCommand with the same fields never equals this, since the cast yields null.
			if (idc == null)
				return false;
			return base.Equals(idc)
				&& CollectionUtils.CollectionsEqual(this.Fields, idc.Fields);
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

	}
}
