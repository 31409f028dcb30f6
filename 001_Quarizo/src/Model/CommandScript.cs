/*
 * Models a chain of commands for XML serialization, where ScriptCommand carries an id plus input
 * and result specifications and Script is itself a command whose list may hold further scripts.
 * The XmlInclude attributes let the serializer read and write the listed subclasses through the
 * base type. The methods on Script walk this tree, renumber and link commands in order,
 * concatenate scripts and check that each command's input type matches the result type before it.
 */
using System;
using System.Xml.Serialization;
using Quarizo.Model;
using System.Collections.Generic;
using System.Collections;
using Quarizo;


namespace Quarizo.Model
{
	public class ResultSpecification
	{
		string mimeType;

		public ResultSpecification()
		{

		}
		public ResultSpecification(string type)
		{
			mimeType = type;
		}

		[XmlElement("type")]
		public string MimeType
		{
			get { return this.mimeType; }
			set { this.mimeType = value; }
		}

		/// <summary>
		/// Equality and hashing both depend only on mimeType, so two specifications with null types
		/// are equal and both hash to 0.
		/// </summary>
		public override int GetHashCode()
		{
			if (mimeType != null)
				return mimeType.GetHashCode();
			else
				return 0;
		}

		public override bool Equals(Object obj)
		{
			ResultSpecification resultSpecificationObj = obj as ResultSpecification;
			if (resultSpecificationObj == null)
			{
				return false;
			}

			return object.Equals(this.mimeType, resultSpecificationObj.mimeType);
		}
	}

	[XmlRootAttribute("command")]
	[Serializable]
	[XmlInclude(typeof(AnalysisScriptCommand))]
	[XmlInclude(typeof(DiffCommand))]
	[XmlInclude(typeof(HashAnalysisCommand))]
	[XmlInclude(typeof(IterateAuditResultCommand))]
	[XmlInclude(typeof(ExtractHashCommand))]
	[XmlInclude(typeof(TimelineScriptCommand))]
	[XmlInclude(typeof(IntersectCommand))]
	[XmlInclude(typeof(TIPCommand))]
	[XmlInclude(typeof(AuditHostScriptCommand))]
	[XmlInclude(typeof(TimeSkewScriptCommand))]
	[XmlInclude(typeof(ExecuteModuleCommand))]
	[XmlInclude(typeof(HashDocumentContentCommand))]
	public class ScriptCommand: IChainable
	{
		private string id;
		private InputSpecification input;
		private ResultSpecification result;

		[XmlAttribute("id")]
		public string Id
		{
			get { return this.id; }
			// Assigning null leaves the current id in place, so an id can be replaced but never
			// cleared.
			set { if (value != null) { this.id = value; } }
		}
		
		[XmlElement("input")]
		public InputSpecification Input
		{
			get { return this.input; }
			set { this.input = value; }
		}

		[XmlElement("result")]
		public ResultSpecification Result
		{
			get { return this.result; }
			set { this.result = value; }
		}

		/// <summary>
		/// Equality compares only input and result and ignores Id, so two commands with different
		/// generated ids still compare equal. GetHashCode XORs the same two parts to stay
		/// consistent with it.
		/// </summary>
		public override bool Equals(Object obj)
		{
			ScriptCommand command = obj as ScriptCommand;
			if (command == null)
			{
				return false;
			}

			return object.Equals(this.input, command.input) && object.Equals(this.result, command.result);
		}

		public override int GetHashCode()
		{
			return (input == null ? 0 : input.GetHashCode()) ^ (result == null ? 0 : result.GetHashCode());
		}


		public ScriptCommand()
		{
			id = string.Format("urn:uuid:{0}", Guid.NewGuid().ToString().Trim('{', '}'));
		}
	}

	[XmlRootAttribute("commands")]
	[Serializable]
	public class ScriptCommandList : List<ScriptCommand>
	{
		public ScriptCommandList() { }
		public ScriptCommandList(IEnumerable<ScriptCommand> collection) : base(collection) { }
		public override bool Equals(Object obj)
		{
			ScriptCommandList commandList = obj as ScriptCommandList;
			if (commandList == null)
			{
				return false;
			}
			return CollectionUtils.CollectionsEqual(this, commandList);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	[Serializable]
	[XsdDataFormat("http://schemas.quarizo.com/2013/11/", "script", VendorScopedSubType = "script")]
	[Display(SingularNoun="script", ImageKey="script")]
	[XmlRootAttribute("script")]
	public class Script : ScriptCommand
	{
		string sourceHref = null;
		string runAt = null;
		ChainingType chaining;
		ScriptCommandList commandList;

		[XmlAttribute("src")]
		public string SourceHref
		{
			get { return this.sourceHref; }
			set { this.sourceHref = value; }
		}

		[XmlAttribute("runat")]
		public string RunAt
		{
			get { return this.runAt; }
			set { this.runAt = value; }
		}

		public virtual void Apply<T>(Action<T> apply) where T:class
		{
			Apply<T>(this, apply);
		}

		/// <summary>
		/// Applies to the script itself if it is a T, then walks the commands. A non-script command
		/// of type T is passed to apply directly, while a nested Script is handled only by the
		/// recursive call, which applies to it at its own top. This keeps a nested script that is a
		/// T from being applied twice.
		/// </summary>
		public static void Apply<T>(Script script, Action<T> apply) where T : class
		{
			{
				var impl = script as T;
				if (impl != null)
				{
					apply(impl);
				}
			}
			foreach (var command in script.CommandList)
			{
				var impl = command as T;
				if (impl != null && !(command is Script))
				{
					apply(impl);
				}				
				var s = command as Script;
				if (s != null)
				{
					Apply<T>(s, apply); 
				}
			}
		}

		/// <summary>
		/// Rewrites ids to list positions and links each command to the one before it. For three
		/// commands the ids become urn:0, urn:1 and urn:2, and commands 1 and 2 get Input.Source
		/// urn:0 and urn:1; the first command's source is left as it was.
		/// </summary>
		public void Explicitize()
		{
			for (int i = 0; i < CommandList.Count; ++i)
			{
				ScriptCommand command = CommandList[i];
				command.Id = string.Format("urn:{0}", i);
				if (i > 0)
				{
					command.Input.Source = string.Format("urn:{0}", i - 1);
				}
			}
		}


		public enum ChainingType
		{
			[XmlEnum("implicit")]
			Implicit,
			[XmlEnum("explicit")]
			Explicit,
			[XmlEnum("none")]
			None
		}

		[XmlAttribute("chaining")]
		public ChainingType Chaining
		{
			get { return this.chaining; }
			set { this.chaining = value; }
		}

		[XmlArray("commands"), XmlArrayItem("command")]
		public ScriptCommandList CommandList
		{
			get { return this.commandList; }
			set { this.commandList = value; }
		}

		public Script() 
		{
			CommandList = new ScriptCommandList();
		}

		public Script(params ScriptCommand[] commands) 
		{
			CommandList = new ScriptCommandList(commands);
		}

		public override bool Equals(Object obj)
		{
			Script script = obj as Script;
			if (script == null)
			{
				return false;
			}

			bool isEquals = CollectionUtils.CollectionsEqual(this.commandList, script.commandList) &&
						 object.Equals(this.chaining, script.chaining);
			return isEquals;
		}
		public override int GetHashCode()
		{
			return this.chaining.GetHashCode();
		}

		/// <summary>
		/// When overrideChaining is set, the argument's Chaining is overwritten with this script's
		/// value before the check, so the merge proceeds only if this script is None; without the
		/// flag both must be None. The other script's command objects are appended by reference.
		/// </summary>
		public void Merge(Script script, bool overrideChaining)
		{
			if (overrideChaining)
			{
				script.Chaining = Chaining;
			}

			if (Chaining != ChainingType.None || Chaining != script.Chaining)
				throw new System.ApplicationException("Can only merge scripts with Chaining==None");

			if (CommandList == null)
				CommandList = new ScriptCommandList();

			CommandList.AddRange(script.CommandList);
		}

		/// <summary>
		/// Each command's input mime type must equal the previous command's result mime type, and
		/// the first command is not checked. For example, a result of type A followed by an input
		/// of type B throws ApplicationException.
		/// </summary>
		public void Validate()
		{
			String prevResultMimeType = null;
			foreach (ScriptCommand cmd in CommandList)
			{
				if (prevResultMimeType != null && cmd.Input.MimeType != prevResultMimeType)
				{
					throw new System.ApplicationException(string.Format("{0} input type of \"{1}\" does not match previous command's implicit result type of \"{2}\".", cmd, cmd.Input, prevResultMimeType));
				}
				prevResultMimeType = cmd.Result.MimeType;
			}
		}
	}
}
