/*
 * Holds a hash method name and its raw digest bytes for XML, with the name as a method attribute
 * and the bytes as a value element, and prints them as the name followed by lowercase hex.
 */
using System.Text;
using System.Xml.Serialization;
using System.Security;
using System.Security.Cryptography;

namespace Quarizo.Apollo
{
	public class HashInfo
	{
        public static readonly string Md5 = "md5";
        public static readonly string Sha1 = "sha1";

		private string hashProvider;
		[XmlAttribute("method")]
		[Display(SingularNoun = "Hash Provider")]
		public string HashProvider
		{
			get { return this.hashProvider; }
			set
			{ this.hashProvider = value; }
		}

		private byte[] hash;
		[XmlElement("value")]
		[Display(SingularNoun = "Hash")]
		public byte[] Hash
		{
			get { return this.hash; }
			set
			{ this.hash = value; }
		}

        public HashInfo() { }

		public HashInfo(string method, byte[] value)
		{
			HashProvider = method;
			Hash = value;
		}

		/// <summary>
		/// Each byte becomes two lowercase hex digits, so method "md5" with bytes 0x0A, 0xFF prints
		/// "md5: 0aff". A null Hash prints the name, a colon and a space.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			if (Hash != null)
			{
				foreach (byte b in Hash)
				{
					sb.AppendFormat("{0:x2}", b);
				}
			}
			return string.Format("{0}: {1}", HashProvider, sb.ToString());
		}
	}
}
