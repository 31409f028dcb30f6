/*
 * A serializable list of CustomType entries. FromTypeStrings lazily wraps each string in a new
 * CustomType as enumeration reaches it, without loading any type.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using ElleRia.Utils;

namespace ElleRia.Utils
{
	[Serializable()]
	public class CustomTypeList : List<CustomType>
	{
		public CustomTypeList()
		{
		}

		public CustomTypeList(IEnumerable<CustomType> collection)
			: base(collection)
		{
		}

		public static IEnumerable<CustomType> FromTypeStrings (IEnumerable<string> types)
		{
			foreach (string type in types)
			{
				CustomType ct = new CustomType(type);
				yield return ct;
			}
		}
	}
}
