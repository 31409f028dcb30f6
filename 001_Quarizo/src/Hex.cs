using System;
using System.Text;

namespace Quarizo
{
    /// <summary>
    /// Writes bytes as two-digit lower case hex, with a separator between bytes.
    /// </summary>
    public class Hex
    {
        private static readonly Hex defaultHex = new Hex(" ");
        private readonly string separator;

        /// <summary>
        /// Bytes separated by a space, e.g. "0a ff 10".
        /// </summary>
        public static Hex Default
        {
            get { return defaultHex; }
        }

        /// <summary>
        /// Creates a writer with the separator; null or empty writes the bytes together.
        /// </summary>
        public Hex(string separator)
        {
            this.separator = separator ?? string.Empty;
        }

        /// <summary>
        /// The hex of up to length bytes from offset; a length past the end stops at the end.
        /// </summary>
        public string GetHex(byte[] bytes, int offset, int length)
        {
            if (bytes == null)
            {
                return null;
            }

            int end = (int)Math.Min((long)offset + Math.Max(length, 0), bytes.Length);
            StringBuilder sb = new StringBuilder();
            for (int i = Math.Max(offset, 0); i < end; i++)
            {
                if (sb.Length > 0)
                {
                    sb.Append(separator);
                }

                sb.Append(bytes[i].ToString("x2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// The bytes of hex text: pairs of digits, separators and a "0x" start ignored.
        /// </summary>
        public static byte[] Parse(string text)
        {
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(2);
            }

            StringBuilder digits = new StringBuilder();
            foreach (char c in text)
            {
                if (Uri.IsHexDigit(c))
                {
                    digits.Append(c);
                }
                else if (!char.IsWhiteSpace(c) && c != '-' && c != ':')
                {
                    throw new FormatException(string.Format("'{0}' is not hex", text));
                }
            }

            if (digits.Length % 2 != 0)
            {
                throw new FormatException(string.Format("'{0}' has an odd number of hex digits", text));
            }

            byte[] bytes = new byte[digits.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(digits.ToString(i * 2, 2), 16);
            }

            return bytes;
        }
    }
}
