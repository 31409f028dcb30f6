using System;
using System.Linq;
using System.ComponentModel;

namespace Quarizo.Model {
	/// <summary>
	/// Unpacks an audit result to give it to the next command
	/// document by document.
	/// </summary>
	[Description("Extracts each document from an Audit Result")]
	public class IterateAuditResultCommand : ScriptCommand {

		public IterateAuditResultCommand() {
			// Takes a whole audit result and emits single documents, so it links audit output to
			// the document-based analysis commands.
			this.Input = new InputSpecification("application/vnd.quarizo.auditresult+xml");
			this.Result = new ResultSpecification("application/vnd.quarizo.document+xml");
		}

		public override bool Equals(object obj) {
			IterateAuditResultCommand iarc = obj as IterateAuditResultCommand;
			if (iarc == null)
				return false;
			// Equality is decided entirely by the base ScriptCommand state once the types match.
			return base.Equals(obj);
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}
	}
}
