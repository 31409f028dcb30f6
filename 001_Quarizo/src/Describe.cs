using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Schema;

namespace Quarizo
{
    /// <summary>
    /// Short human readable descriptions of objects, sizes, progress and XML errors.
    /// </summary>
    public static class Describe
    {
        private static readonly ElleRia.Converters.FormattedByteSizeConverter SizeConverter = new ElleRia.Converters.FormattedByteSizeConverter { ShowInBytes = false };
        private static readonly Regex LinePosition = new Regex(@"\((\d+),\s*(\d+)\)");

        /// <summary>
        /// The singular noun of the object's type (a Type may be given): the default [Display]
        /// of the class, else the type name.
        /// </summary>
        public static string SingularNoun(object obj)
        {
            if (obj == null)
            {
                return null;
            }

            Type t = obj as Type ?? obj.GetType();
            foreach (DisplayAttribute da in t.GetCustomAttributes(typeof(DisplayAttribute), true))
            {
                if (da.Context == null && !string.IsNullOrEmpty(da.SingularNoun))
                {
                    return da.SingularNoun;
                }
            }

            return t.Name;
        }

        /// <summary>
        /// The size in the largest unit it reaches, e.g. "512 bytes", "1.5 KB", "2 GB" (ElleRia's byte size converter).
        /// </summary>
        public static string AutoFormatSizeInBytes(ulong bytes)
        {
            return (string)SizeConverter.Convert(bytes, typeof(string), null, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The whole percent part is of total; 0 when total is not positive.
        /// </summary>
        public static int IntPercent(int part, int total)
        {
            if (total <= 0)
            {
                return 0;
            }

            return (int)(100L * part / total);
        }

        /// <summary>
        /// Describes an XmlSerializer failure: its message, the inner cause, and the line of the
        /// document it names ("There is an error in XML document (line, column)").
        /// </summary>
        public static string XmlSerializerInvalidOperationException(InvalidOperationException e, string xml)
        {
            string text = e.Message;
            if (e.InnerException != null)
            {
                text = string.Format("{0} {1}", text, e.InnerException.Message);
            }

            Match m = LinePosition.Match(e.Message);
            if (m.Success)
            {
                string line = SourceLine(xml, int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture));
                if (line != null)
                {
                    text = string.Format("{0}{1}\t{2}", text, Environment.NewLine, line.Trim());
                }
            }

            return text;
        }

        /// <summary>
        /// Describes a schema validation error with its line and position, and the source line
        /// when the document text is given; null when the exception is not a schema error.
        /// </summary>
        public static string XmlSchemaException(Exception e, string xml)
        {
            XmlSchemaException xse = e as XmlSchemaException;
            if (xse == null)
            {
                return null;
            }

            string text = string.Format("{0} (line {1}, position {2})", xse.Message, xse.LineNumber, xse.LinePosition);
            string line = SourceLine(xml, xse.LineNumber);
            if (line != null)
            {
                text = string.Format("{0}{1}\t{2}", text, Environment.NewLine, line.Trim());
            }

            return text;
        }

        /// <summary>
        /// The line (counted from 1) of the text, or null.
        /// </summary>
        private static string SourceLine(string text, int lineNumber)
        {
            if (text == null || lineNumber < 1)
            {
                return null;
            }

            string[] lines = text.Split('\n');
            return lineNumber <= lines.Length ? lines[lineNumber - 1].TrimEnd('\r') : null;
        }
    }
}
