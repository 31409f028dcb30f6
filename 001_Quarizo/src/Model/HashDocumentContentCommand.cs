using System;
using Quarizo.Apollo;
using System.Xml.Serialization;

namespace Quarizo.Model {
	/// <summary>
	/// Produces HashItems for the given document!
	/// </summary>
	public class HashDocumentContentCommand : AnalysisScriptCommand {

		public HashDocumentContentCommand() {
			this.Input = new InputSpecification("application/vnd.quarizo.document+xml");
			// The result type comes from DataFormat for HashItem, so the output follows whatever
			// type name is registered for HashItem.
			this.Result = new ResultSpecification(DataFormat.GetMimeType(typeof(HashItem)));
		}

		public override bool Equals(object obj) {
			HashDocumentContentCommand edcc = obj as HashDocumentContentCommand;
			if (edcc == null)
				return false;
			// The type check comes first so a base-class instance or a different command type
			// never compares equal.
			return base.Equals(obj);
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}
	}

	/// <summary>
	/// Pulls all the FileItem hashes out of the resulting audit result.
	/// </summary>
	public class ExtractHashCommand : AnalysisScriptCommand {

		public ExtractHashCommand() {
			// Accepts only FileItem data, not generic documents, so an earlier step has to supply
			// file items.
			this.Input = new InputSpecification(DataFormat.GetMimeType(typeof(FileItem)));
			// Produces the same HashItem type that HashAnalysisCommand takes as input, so the two
			// can be chained.
			this.Result = new ResultSpecification(DataFormat.GetMimeType(typeof(HashItem)));
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		public override bool Equals(object obj) {
			ExtractHashCommand ehc = obj as ExtractHashCommand;
			if (ehc == null)
				return false;
			return base.Equals(obj);
		}
	}

	/// <summary>
	///  Does the 4 basic ops against a set of documents/HISet.md5sum values and returns a HISet
	/// </summary>
	public class HashAnalysisCommand : AnalysisScriptCommand {

		/// <summary>
		/// Indicates the type of set operations.
		/// </summary>
		public enum SetOperation {
			/// <summary>
			/// performs a set Union operation on the given documents.
			/// </summary>
			[XmlEnum("union")]
			Union,
			/// <summary>
			/// performs a set Complement operation on the given documents.
			/// </summary>
			[XmlEnum("complement")]
			Complement,
			/// <summary>
			/// performs a set Intersection operation on the given documents.
			/// </summary>
			[XmlEnum("intersection")]
			Intersection,
			/// <summary>
			/// performs some sort of Identity on the documents..with dups, uniquenesss and no repeitions.
			/// </summary>
			[XmlEnum("identity")]
			Identity,
		}

		private SetOperation operation;
		/// <summary>
		/// Written as one of the lowercase XmlEnum names, for example "union"; any other text fails
		/// deserialization.
		/// </summary>
		[XmlElement("operation")]
		public SetOperation Operation {
			get { return operation; }
			set { operation = value; }
		}

		public HashAnalysisCommand() {
			// Input and output are both HashItem, so set operations can be chained one after
			// another.
			this.Input = new InputSpecification(DataFormat.GetMimeType(typeof(HashItem)));
			this.Result = new ResultSpecification(DataFormat.GetMimeType(typeof(HashItem)));
		}

		public override bool Equals(object obj) {
			HashAnalysisCommand hasc = obj as HashAnalysisCommand;
			if (hasc == null)
				return false;
			// The same base state with a different operation is not equal. The hash leaves out the
			// operation, which still keeps equal commands hashing the same.
			return base.Equals(obj) && Object.Equals(this.Operation, hasc.Operation);
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

	}
}
