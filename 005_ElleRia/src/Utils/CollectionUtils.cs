/*
 * Static helpers that convert, split, join, compare, count and shuffle untyped collections, with
 * no state shared between calls. Join turns items into text through ToStringCollection, so null
 * items become a chosen placeholder. GetNameValueCollection uses Split to break text into entries
 * and then cuts each entry at its first name/value delimiter. The equality checks walk two
 * enumerators in lockstep.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Collections.Specialized;

namespace ElleRia.Utils
{
	public class CollectionUtils
	{
		public const string NullString ="<null>";
		
		public static void Swap(IList list, int posA, int posB)
		{
			object tmp = list[posA];
			list[posA] = list[posB];
			list[posB] = tmp;
		}
					
		/// <summary>
		/// Null items become empty strings in this overload.
		/// </summary>
		public static String Join (IEnumerable collection, string delim)
		{
			return Join(collection, delim, String.Empty);
		}

		public static String Join (IEnumerable collection, string delim, string nullvalue)
		{
			if (collection == null)
			{
				return null;
			}
			
			StringCollection coll = CollectionUtils.ToStringCollection(collection, nullvalue);
			StringBuilder sb = new StringBuilder();
			
			// The delimiter goes only between items: ["a", null, "c"] with "," and a null value of
			// "-" gives "a,-,c"; an empty collection gives "".
			for (int i = 0; i < coll.Count; i++)
			{
				sb.Append(coll[i]);
				
				if (i != coll.Count - 1)
				{
					sb.Append(delim);
				}
			}
			
			return sb.ToString();
		}

		/// <summary>
		/// Each escapedDelim is first replaced by a run of five filler characters so it is not
		/// split on, and each piece later gets the plain delim back: "a\,b,c" with "," and "\,"
		/// yields "a,b" and "c".
		/// </summary>
		public static StringCollection Split (string value, string delim, string escapedDelim)
		{
			string escapedDelimTemp = null;
			
			if (escapedDelim != null)
			{
				escapedDelimTemp = new string('\u00FF', 5);
				value = value.Replace(escapedDelim, escapedDelimTemp);
			}
			
			StringCollection col = new StringCollection();
			int start = 0;
			int pos = value.IndexOf(delim, start);

			// With no delimiter, the whole value is the only item, so "" yields one empty string.
			if (pos < 0)
			{
				col.Add(value);
			}

			// Empty pieces are kept: "a,,b" gives "a", "", "b", and "a," gives "a" and "" because
			// the tail after the last delimiter is always added.
			while (!(pos < 0))
			{
				col.Add(value.Substring(start, pos - start));

				start = pos + delim.Length;
				pos = value.IndexOf(delim, start);

				string tail = value.Substring(start);
				
				if (pos < 0)
				{
					col.Add(tail);
				}
			}

			if (escapedDelimTemp != null)
			{
				for (int i = 0; i < col.Count; i++)
				{
					col[i] = col[i].Replace(escapedDelimTemp, delim);
				}
			}

			return col;
		}
		
		public static StringCollection Split (string value, string delim)
		{
			return CollectionUtils.Split(value, delim, null);
		}

		public static NameValueCollection GetNameValueCollection (string value, int start, int length, string entryDelim, string nameValueDelim)
		{
			StringCollection col = CollectionUtils.Split(value.Substring(start, length), entryDelim);
			return CollectionUtils.GetNameValueCollection(col, nameValueDelim);
		}

		public static NameValueCollection GetNameValueCollection (StringCollection collection, string nameValueDelim)
		{
			NameValueCollection nvc = new NameValueCollection();
			int eqpos;
			string name, val;
			foreach (string str in collection)
			{
				// Only the first delimiter splits, so "a=b=c" gives a → "b=c". Entries without it
				// are skipped, and a repeated name keeps its last value.
				eqpos = str.IndexOf(nameValueDelim);

				if (eqpos <= -1)
				{
					continue;
				}

				name = str.Substring(0, eqpos);
				val = str.Substring(eqpos + nameValueDelim.Length);
				nvc[name] = val;
			}
			
			return nvc;
		}
		
		public static StringCollection ToStringCollection (IEnumerable collection)
		{
			return CollectionUtils.ToStringCollection(collection, String.Empty);
		}

		/// <summary>
		/// Null items become nullValue, and all other items go through Convert.ToString.
		/// </summary>
		public static StringCollection ToStringCollection (IEnumerable collection, string nullValue)
		{
			StringCollection col = new StringCollection();
			
			foreach (object o in collection)
			{
				string s = null;
				
				if (o == null)
				{
					s = nullValue;
				}
				else
				{
					s = Convert.ToString(o);
				}
				
				col.Add(s);
			}
			
			return col;
		}
		
		public static string[] ToStringArray<T> (IList<T> list)
		{
			string[] arr = new string[list.Count];
			for (int i = 0; i < arr.Length; i++)
			{
				arr[i] = Convert.ToString(list[i]);
			}
			return arr;
		}

		public static string[] ToStringArray (StringCollection sc)
		{
			string[] arr = new string[sc.Count];
			sc.CopyTo(arr, 0);
			return arr;
		}
		
		public static void Shuffle (IList list)
		{
			Shuffle(list, 1);
		}

		/// <summary>
		/// Fisher–Yates shuffle: walking from the last index down, each position is swapped with a
		/// random index at or below it. Each pass repeats this with the same Random.
		/// </summary>
		public static void Shuffle (IList list, int passes)
		{
			Random r = new Random();

			for (int pass = 0; pass < passes; pass++)
			{
				int pos = list.Count;

				// The pre-decrement stops before index 0, so lists with 0 or 1 items are left
				// unchanged.
				while (--pos > 0)
				{
					int pos2 = r.Next(pos + 1);
					CollectionUtils.Swap(list, pos, pos2);
				}
			}
		}
		
		/// <summary>
		/// Two nulls count as equal and one null does not; otherwise the collections must have the
		/// same count and equal items in the same order.
		/// </summary>
		public static bool CollectionsEqual (ICollection colA, ICollection colB)
		{
			if (colA == null && colB == null)
			{
				return true;
			}
			
			if (colA == null)
			{
				return false;
			}
			
			if (colB == null)
			{
				return false;
			}
			
			// Different counts are rejected here before any items are enumerated.
			if (colA.Count != colB.Count)
			{
				return false;
			}
			
			return CollectionUtils.EnumerationsEqual(colA, colB);
		}
		
		public static bool EnumerationsEqual(IEnumerable ea, IEnumerable eb)
		{
			if (ea == null && eb == null)
			{
				return true;
			}
			
			if (ea == null)
			{
				return false;
			}
			
			if (eb == null)
			{
				return false;
			}
			
			return EnumerationsEqual(ea.GetEnumerator(), eb.GetEnumerator());
		}
		
		public static bool EnumerationsEqual(IEnumerator ea, IEnumerator eb)
		{
			if (ea == null && eb == null)
			{
				return true;
			}
			
			if (ea == null)
			{
				return false;
			}
			
			if (eb == null)
			{
				return false;
			}
			
			// Both sides advance together; if one runs out before the other the sequences differ.
			bool movedA, movedB;
			// & rather than && calls both MoveNext every round, so movedB is always assigned
			// before the final comparison.
			while ((movedA = ea.MoveNext()) & (movedB = eb.MoveNext()))
			{
				// A null on the A side matches only a null on B. Otherwise A's item's Equals
				// decides.
				if (ea.Current == null)
				{
					if (eb.Current != null)
					{
						return false;
					}
					
					continue;
				}
				
				if (!(ea.Current.Equals(eb.Current)))
				{
					return false;
				}
			}
			
			// The loop stops when either side ends, so the sequences are equal only if both ended
			// in the same round.
			return movedA == movedB;
		}

		/// <summary>
		/// For each key in dict.Keys order, the formatted key and then the formatted value are
		/// appended with no separator.
		/// </summary>
		public static void WriteDictionary (StringBuilder sb, IDictionary dict, Converter<object,string> formatKey, Converter<object,string> formatValue)
		{
			foreach (object key in dict.Keys)
			{
				string formattedKey = formatKey(key);
				object val = dict[key];
				string formattedVal = formatValue(val);
				sb.Append(formattedKey);
				sb.Append(formattedVal);
			}
		}
		
		/// <summary>
		/// The format strings take the key or value as {0}: "{0}=" and "{0};" turn {a:1} into
		/// "a=1;".
		/// </summary>
		public static void WriteDictionary (StringBuilder sb, IDictionary dict, string keyFormat, string valueFormat)
		{
			WriteDictionary(
				sb,
				dict,
				delegate (object key) { return string.Format(keyFormat, key); },
				delegate (object val) { return string.Format(valueFormat, val); }
				);
		}

		public static void Append (IList target, IEnumerable values)
		{
			foreach (object o in values)
			{
				target.Add(o);
			}
		}

		/// <summary>
		/// Maps each argument's position to its value: ("x", "y") gives {0: "x", 1: "y"}.
		/// </summary>
		public static IDictionary<int, object> NumberArray (params object[] values)
		{
			Dictionary<int, object> dict = new Dictionary<int, object>();
			
			int i = 0;
			foreach (object o in values)
			{
				dict[i++] = o;
			}
			
			return dict;
		}
		
		public static int CountOccurrences(object obj, IEnumerable col)
		{
			int cnt = 0;
			foreach (object o in col)
			{
				// obj's Equals is called on every item, so obj must not be null.
				if (obj.Equals(o))
				{
					cnt++;
				}
			}
			
			return cnt;
		}
	}
}
