using System.Xml.Serialization;
using Quarizo.Model;

namespace Quarizo.Apollo
{
	/// <summary>
	/// Generic item that should be used for the information contained in a file stream.
	/// This is a basic container for name, type and hash value.  
	/// </summary>
	public class StreamItem : HashItem
	{
		/// <summary>
		/// Null means the size was not collected, which is distinct from a zero-length stream.
		/// </summary>
		long? sizeInBytes = null;
		[Display(SingularNoun = "Size (in Bytes)")]
		public long? SizeInBytes
		{
			set { this.sizeInBytes = value; }
			get { return this.sizeInBytes; }
		}

		string name = null;
		[Display(SingularNoun = "Name")]
		public string Name
		{
			set { this.name = value; }
			get { return this.name; }
		}
	}
}
