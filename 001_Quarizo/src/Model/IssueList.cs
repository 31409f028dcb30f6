using System;
using System.Linq;
using System.Xml.Serialization;
using Quarizo;

namespace Quarizo.Model
{
	/// <summary>
	/// The top level XML wrapper for issues. Contains optional references to the XML schema files that can be used to validate
	/// issues.
	/// </summary>
	[XmlRootAttribute("IssueList")]
	[XsdDataFormat("http://schemas.quarizo.com/2013/11/", "issues")]
	public class IssueList : XmlList<Issue>
	{
		[XmlAttribute("itemSchemaLocation")]
		public String ItemSchemaLocation { get; set; }

		[XmlAttribute("generator")]
		public String Generator { get; set; }

		[XmlAttribute("generatorVersion")]
		public String GeneratorVersion { get; set; }

		[XmlAttribute("href")]
		public String Address { get; set; }

		/// <summary>
		/// One issue per line, each rendered by Issue.ToString.
		/// </summary>
		public static string GetDescription(IssueList il)
		{
			return CollectionUtils.Join(il, Environment.NewLine);
		}
	}
}
