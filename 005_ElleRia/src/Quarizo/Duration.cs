/*
 * Represents an XML Schema xs:duration as a wrapped TimeSpan and converts between the duration
 * text and that TimeSpan in both directions. Parse reads a string through xsDurationRegex into the
 * single innerTimeSpan field, and Format writes it back. ToString and WriteXml both emit the
 * seconds-only form, while ReadXml passes element text to Parse. Years and months have no fixed
 * length, so they are turned into days with nominal constants; the written text can therefore
 * differ from the text that was read while naming the same TimeSpan. Implicit conversions and
 * FromTimeSpan let it be used wherever a TimeSpan is, and equality and hashing follow the
 * TimeSpan.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.Globalization;
using System.Xml.Schema;
using System.Xml;

namespace Quarizo
{
	#region Duration
	/// <summary>
	/// An implementation similar to .Net's TimeSpan but which represents an xs:duration, as in the XSD type
	/// http://www.w3.org/TR/xmlschema-2/#duration
	/// </summary>
	[XmlSchemaProvider("ProvideSchema")]
	public class Duration : IXmlSerializable
	{
		// RejectIndeterminateUnits = true means that the implementation
		// will raise exceptions if units Years or Months are specified.
		// 
		// The default is false, which means that the implementation considers years
		// to be 365.25 days long, nominal, and months are 30.4375 days. 
		// This is so the Duration TimeSpan can be converted to XsDuration and back and stay the same.
		// 
		private static bool RejectIndeterminateUnits = false;

		public static Duration FromTimeSpan(TimeSpan ts)
		{
			return new Duration()
			{
				innerTimeSpan = ts
			};
		}

        const string XmlSchemaNamespaceUri = "http://www.w3.org/2001/XMLSchema";
        /// <summary>
        /// Named by the XmlSchemaProvider attribute, so XmlSerializer maps this type to the
        /// built-in xs:duration type instead of generating a schema; the schema set argument is not
        /// read.
        /// </summary>
        public static XmlQualifiedName ProvideSchema(XmlSchemaSet xss)
		{			
            return new XmlQualifiedName("duration", XmlSchemaNamespaceUri);
		}        

        private const double NominalDaysPerYear = 365.25;
        /// <summary>
        /// One twelfth of NominalDaysPerYear (365.25 / 12), so twelve months parse to the same span
        /// as one year.
        /// </summary>
        private const double NominalDaysPerMonth = 30.4375;

		public Duration()
		{
		}

		public Duration(string s)
		{
			this.Parse(s);
		}

		/// <summary>
		/// The only instance state; a new Duration is zero until Parse or an object initializer
		/// sets it.
		/// </summary>
		private TimeSpan innerTimeSpan = TimeSpan.Zero;
		
		public override string ToString()
		{			
			return Format(this);
		}

		public TimeSpan TimeSpan
		{
			get
			{
				return innerTimeSpan;
			}
		}

        private static string Format(Duration d)
        {
            return Format(d, false, true);
        }

        /// <summary>
        /// Moves any sign in front of the P and then builds the rest from the positive span. With
        /// onlySeconds the result is always PT followed by the total seconds with up to seven
        /// decimals, which is tick precision: 90 minutes gives PT5400S and minus 1.5 seconds gives
        /// -PT1.5S. Otherwise whole days come from TotalDays and the time part from the Hours,
        /// Minutes, Seconds and Milliseconds components, so ticks below a millisecond are dropped;
        /// one day, two hours and 30 seconds gives P1DT2H30S.
        /// </summary>
        private static string Format(Duration d, bool includeZeroValues, bool onlySeconds)
        {
            StringBuilder sb = new StringBuilder();
            TimeSpan ts = d.innerTimeSpan;
            if (ts < TimeSpan.Zero)
            {
                sb.Append("-");
                ts = -ts;
            }


            sb.Append("P");

            if (onlySeconds)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "T{0:0.#######}S", ts.TotalSeconds);
                return sb.ToString(); // short-circuit formatting.
            }

            if (includeZeroValues) { sb.Append("0Y0M"); }

            if (ts.Days > 0 || includeZeroValues)
            {
                sb.AppendFormat("{0:0}D", Math.Floor(ts.TotalDays));
            }

            double seconds = ts.Seconds + ((double)ts.Milliseconds / 1000.0);

            if (includeZeroValues ||
                ts.Hours > 0 ||
                ts.Minutes > 0 ||
                seconds > 0)
            {
                sb.Append("T");

                if (ts.Hours > 0 || includeZeroValues) { sb.AppendFormat("{0}H", ts.Hours); }
                if (ts.Minutes > 0 || includeZeroValues) { sb.AppendFormat("{0}M", ts.Minutes); }

                if (seconds > 0 || includeZeroValues)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0}S", seconds);
                }
            }

            // A zero span appends nothing after P, and a bare P is not a valid duration, so PT0S
            // is written.
            if( (sb.ToString()).EndsWith("P"))
            {
                sb.Append("T0S");
            }

            string s = sb.ToString();
            return s;
        }

		public static implicit operator System.TimeSpan(Duration d)
		{
			// A null Duration throws NullReferenceException here instead of converting to zero.
			return d.innerTimeSpan;
		}

		public static implicit operator Duration(System.TimeSpan ts)
		{
			return new Duration()
				{
					innerTimeSpan = ts
				};
		}

		/// <summary>
		/// parses a string xs:Duration (sometimes called iso8601 duration) value. 
		/// does not do an exhaustive validation of the input string - expects it to
		/// be well formed.
		/// </summary>		
		public void Parse(string s)
		{
			// Null, empty text, or the word NULL in any case and with surrounding blanks gives
			// zero instead of an exception.
			if (EmptyStringIsZero)
			{
				if (string.IsNullOrEmpty(s) || (0 == String.Compare(s.Trim(), "NULL", true)))
				{
					innerTimeSpan = TimeSpan.Zero;
					return;
				}
			}

			Match matcher = xsDurationRegex.Match(s);

			// did it match?
			if (!matcher.Success)
			{
				throw new InvalidOperationException(string.Format("Invalid ISO8601 xs:duration:\"{0}\"", s));
			}

			if (matcher.Groups["years"].Success || matcher.Groups["months"].Success)
			{
				if (RejectIndeterminateUnits)
				{
					throw new InvalidOperationException("To retain the ability to order values, ISO8601-compliant strings which specify Years or Months are disallowed.  Express the value using Days, Hours, Minutes, and Seconds only.");
				}
			}

			TimeSpan ts = TimeSpan.Zero;

			string years = matcher.Groups["years"].Value;
			if (!String.IsNullOrEmpty(years))
			{
				// For example, P1Y adds 365.25 days, which Format later writes as PT31557600S.
				ts += TimeSpan.FromDays(NominalDaysPerYear * Convert.ToDouble(years));
			}

			string months = matcher.Groups["months"].Value;
			if (!String.IsNullOrEmpty(months))
			{
				ts += TimeSpan.FromDays(NominalDaysPerMonth * Convert.ToDouble(months));
			}

			string days = matcher.Groups["days"].Value;
			if (!String.IsNullOrEmpty(days))
			{
				ts += TimeSpan.FromDays(Convert.ToUInt32(days));
			}

			// Hours, minutes and seconds are read only when the T group matched; the order in
			// which they are added does not change the sum.
			if (matcher.Groups["time"].Success)
			{
				string seconds = matcher.Groups["secs"].Value;

				if (!String.IsNullOrEmpty(seconds))
				{
					// Seconds are parsed with the invariant culture, so the decimal separator is
					// always a dot; for example, PT1.5S adds 1.5 seconds.
					ts += TimeSpan.FromSeconds(Convert.ToDouble(seconds, CultureInfo.InvariantCulture));
				}

				string minutes = matcher.Groups["mins"].Value;

				if (!String.IsNullOrEmpty(minutes))
				{
					ts += TimeSpan.FromMinutes(Convert.ToUInt32(minutes));
				}

				string hours = matcher.Groups["hours"].Value;

				if (!String.IsNullOrEmpty(hours))
				{
					ts += TimeSpan.FromHours(Convert.ToUInt32(hours));
				}
			}

			// handle negatives
			bool neg = matcher.Groups["neg"].Success;
			// The sign applies to the whole sum, so -P1DT1H gives minus 25 hours.
			if (neg)
			{
				ts = -ts;
			}

			innerTimeSpan = ts;
		}

		// this basic regex is compatible with the official Xml Schema Regex for xs:Duration:
		//        -?P(\d+Y)?(\d+M)?(\d+D)?(T(\d+H)?(\d+M)?(\d+(\.\d+)?S)?)?    
		public static Regex xsDurationRegex = new Regex(
		   @"(?<neg>-)?P((?<years>[0-9]+)Y)?((?<months>[0-9]+)M)?((?<days>[0-9]+)D)?" +
		   @"(?<time>T((?<hours>[0-9]+)H)?((?<mins>[0-9]+)M)?((?<secs>[0-9]+(\.[0-9]+)?)S)?)?");

		#region " IXmlSerializable implementation "

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			// ReadString returns the element's text content, and the Read that follows steps past
			// the end tag so the serializer continues at the next node.
			string s = reader.ReadString();
			this.Parse(s);
			reader.Read();
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteString(Format(this));
		}

		#endregion

		#region " Equals "

		public override bool Equals(object obj)
		{
			Duration otherDuration = obj as Duration;
			if (otherDuration == null)
			{
				return false;
			}
			// Two durations are equal when their spans are equal, so P1Y and PT31557600S compare
			// equal.
			return (otherDuration.innerTimeSpan == this.innerTimeSpan);
		}

		public override int GetHashCode()
		{
			return innerTimeSpan.GetHashCode();
		}

		private static bool EmptyStringIsZero = true;

		#endregion		
	}
	#endregion Duration

}
