/*
 * Represents one reported issue with a level, summary, number, code and optional context,
 * serialized mostly as XML attributes.
 */
using System;
using System.Xml.Serialization;
using Quarizo;

namespace Quarizo.Model
{
	[XsdDataFormat("http://schemas.quarizo.com/2013/11/", "issue")]
	[Display(SingularNoun="issue", ImageKey="issue")]
	[Serializable]
	public class Issue : Quarizo.Displayable
	{
		private long number;

		public Issue()
		{
		}

		public Issue(IssueLevel level, string summary, long number)
		{
			Level = level;
			Summary = summary;
			Number = number;
		}

		/// <summary>
		/// Setting Number also fills Code with its decimal text while Code is still null, so new
		/// Issue(level, "x", 42) gets Code "42". Later changes to Number leave that Code untouched.
		/// </summary>
		[XmlAttribute("number")]
		public virtual long Number
		{
			get { return this.number; }
			set { number = value; 
				if (Code == null)
					Code = this.number.ToString();
			}
		}


		[XmlAttribute("level")]
		public virtual IssueLevel Level { get; set; }

		[XmlAttribute("summary")]
		public virtual string Summary { get; set; }

		[XmlAttribute("code")]
		public String Code {get; set;}

		[XmlAttribute("ref")]
		public String Reference {get; set;}


		[XmlElement("context")]
		public Object Context { get; set; }


		/// <summary>
		/// ContextSummary is an attribute named context, while Context is an element of the same
		/// name. ToString prefers the summary and falls back to the object.
		/// </summary>
		[XmlAttribute("context")]
		public String ContextSummary { get; set; }


		public override bool Equals(Object obj)
		{
			Issue issue = obj as Issue;
			if (issue == null)
			{
				return false;
			}
			return object.Equals(this.Number, issue.Number) &&
					object.Equals(this.Level, issue.Level) &&
					object.Equals(this.Summary, issue.Summary) &&
					object.Equals(this.Context, issue.Context) &&
					object.Equals(this.Code, issue.Code);
		}
	
		public override int GetHashCode()
		{
			if (Code != null) return Code.GetHashCode();
			if (Summary != null) Summary.GetHashCode();
			return 0;
		}

		public override string ToString()
		{
			return string.Format("{0}: ({1}) {2} [{3}]", 
								Level, 
								Code, 
								Summary, 
								ContextSummary ?? Context);
		}
	}
}
