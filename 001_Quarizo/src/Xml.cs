using System;
using System.IO;
using System.Text;
using System.Xml;
using ElleRia.Utils;

namespace Quarizo
{
    /// <summary>
    /// The XmlSerializer helpers of ElleRia's XmlUtils under the name this library uses, with the
    /// string, byte and encoding forms its callers need.
    /// </summary>
    public class Xml : XmlUtils
    {
        /// <summary>
        /// Reads one object of the type from the reader; null extra types mean none.
        /// </summary>
        public static new object Deserialize(XmlReader reader, Type type, params Type[] extraTypes)
        {
            return XmlUtils.Deserialize(reader, type, extraTypes ?? Type.EmptyTypes);
        }

        /// <summary>
        /// Writes the object to the file in the encoding given (UTF-8 when null), indented or not.
        /// </summary>
        public static void Serialize(string path, object obj, Encoding encoding, bool indent)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = encoding ?? Encoding.UTF8;
            settings.Indent = indent;
            using (XmlWriter writer = XmlWriter.Create(path, settings))
            {
                XmlUtils.Serialize(writer, obj, obj.GetType(), Type.EmptyTypes);
            }
        }

        /// <summary>
        /// Returns the object as XML text.
        /// </summary>
        public static string SerializeToString(object obj, params Type[] extraTypes)
        {
            using (StringWriter sw = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(sw, new XmlWriterSettings { Indent = true }))
                {
                    XmlUtils.Serialize(writer, obj, obj.GetType(), extraTypes ?? Type.EmptyTypes);
                }

                return sw.ToString();
            }
        }

        /// <summary>
        /// Returns the object as UTF-8 XML bytes.
        /// </summary>
        public static byte[] SerializeToBytes(object obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                XmlUtils.Serialize(stream, obj, obj.GetType(), Type.EmptyTypes);
                return stream.ToArray();
            }
        }
    }
}
