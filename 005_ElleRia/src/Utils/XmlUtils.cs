/*
 * Deserializes and serializes objects with XmlSerializer, from and to files, streams, byte arrays,
 * and XML readers or writers. Every route ends in FindXmlHelper, which keeps one XmlHelper per
 * distinct set of root and extra types in a static dictionary. An XmlSerializer is therefore built
 * once per type set and reused on later calls. The file and byte-array overloads open a stream and
 * pass it to the stream overloads, and the generic overloads only cast the object result to T.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ElleRia.Utils
{
    public class XmlUtils
    {
        /// <summary>
        /// Keyed by HashTypeSet's string; entries are added but never removed while the process
        /// runs.
        /// </summary>
        private static Dictionary<string, XmlHelper> XmlHelpers =
            new Dictionary<string, XmlHelper>();

        public static T Deserialize<T>(XmlReader xr, params Type[] extraTypes)
        {
            return (T)XmlUtils.Deserialize(xr, typeof(T), extraTypes);
        }

        public static T Deserialize<T>(Stream input, params Type[] extraTypes)
        {
            return (T)XmlUtils.Deserialize(input, typeof(T), extraTypes);
        }

        public static T Deserialize<T>(string path, params Type[] extraTypes)
        {
            return (T)XmlUtils.Deserialize(path, typeof(T), extraTypes);
        }

        public static T Deserialize<T>(byte[] bytes, params Type[] extraTypes)
        {
            return (T)XmlUtils.Deserialize(bytes, typeof(T), extraTypes);
        }

        public static object Deserialize(string path, Type type, params Type[] extraTypes)
        {
            // A null path raises ArgumentException before any file access; a missing file fails
            // inside File.OpenRead.
            if (path == null)
            {
                throw new ArgumentException("path cannot be null", "path");
            }

            using (Stream input = File.OpenRead(path))
            {
                return Deserialize(input, type, extraTypes);
            }
        }

        public static object Deserialize(Stream input, Type type, params Type[] extraTypes)
        {
            using (XmlHelper helper = FindXmlHelper(type, extraTypes))
            {
                return helper.Deserialize(input);
            }
        }

        public static object Deserialize(XmlReader reader, Type type, params Type[] extraTypes)
        {
            using (XmlHelper helper = FindXmlHelper(type, extraTypes))
            {
                return helper.Deserialize(reader);
            }
        }

        public static object Deserialize(byte[] data, Type type, params Type[] extraTypes)
        {
            // The stream is closed once the object has been read from it.
            using (MemoryStream stream = new MemoryStream(data))
            {
                return Deserialize(stream, type, extraTypes);
            }
        }

        public static void Serialize(string path, object obj)
        {
            if (path == null)
            {
                throw new ArgumentException("path cannot be null", "path");
            }

            if (obj == null)
            {
                throw new ArgumentNullException("obj cannot be null", "obj");
            }

            // Uses the object's runtime type and no extra types, so the cache key is just that
            // type's full name.
            XmlUtils.Serialize(path, obj, obj.GetType(), new Type[0]);
        }

        public static void Serialize(string path, object obj, Type type, params Type[] extraTypes)
        {
            // Path.GetDirectoryName gives an empty string for a bare file name, which is allowed
            // and means the current directory; any other missing parent directory throws.
            string parentDir = Path.GetDirectoryName(path);

            if (!Directory.Exists(parentDir) && parentDir != string.Empty)
            {
                throw new DirectoryNotFoundException(parentDir);
            }

            // File.OpenWrite does not truncate, so deleting first keeps a shorter new document
            // from being followed by leftover bytes of the old file.
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            using (Stream dest = File.OpenWrite(path))
            {
                XmlUtils.Serialize(dest, obj, type, extraTypes);
            }
        }

        public static void Serialize(XmlWriter writer, object obj, Type type, params Type[] extraTypes)
        {
            using (XmlHelper helper = FindXmlHelper(type, extraTypes))
            {
                helper.Serialize(writer, obj);
            }
        }

        public static void Serialize(Stream stream, object obj, Type type, params Type[] extraTypes)
        {
            using (XmlHelper helper = FindXmlHelper(type, extraTypes))
            {
                helper.Serialize(stream, obj);
            }
        }

        private static XmlHelper FindXmlHelper(Type type, params Type[] extraTypes)
        {
            // Example: type X.B with extra type X.A gives the key "X.A&X.B", the same as with the
            // order reversed, so the order callers pass types in does not matter.
            string typeName = XmlUtils.HashTypeSet(type, extraTypes);

            if (!XmlHelpers.ContainsKey(typeName))
            {
                // The serializer is built only on the first request for a key; later requests
                // return the stored helper.
                XmlHelpers[typeName] = new XmlHelper(type, extraTypes);
            }

            return XmlHelpers[typeName];
        }

        /// <summary>Converts the set of types given to a sorted, ampersand delimited string.</summary>
        /// <param name="type">Type.</param>
        /// <param name="extraTypes">Extra types.</param>
        private static string HashTypeSet(Type type, params Type[] extraTypes)
        {
            // Duplicates are kept, so passing a type twice gives a different key and a separate
            // helper.
            List<Type> types = new List<Type>(extraTypes);
            types.Add(type);

            List<string> strings = types.ConvertAll((Converter<Type, string>)((Type t) => t.FullName));
            strings.Sort();

            return string.Join("&", strings.ToArray());
        }

        /// <summary>
        /// Wraps one XmlSerializer built for a root type plus extra types; the extra types let the
        /// serializer handle types beyond the root's declared members that appear in the data.
        /// </summary>
        private class XmlHelper : DisposableBase
        {
            public Type Type { get; set; }

            public Type[] ExtraTypes { get; set; }

            public XmlSerializer XmlSerializer { get; set; }

            public XmlHelper(Type type, params Type[] extraTypes)
            {
                this.Type = type;

                // Null extra types become an empty array before the serializer is built.
                if (extraTypes == null)
                {
                    extraTypes = new Type[0];
                }

                this.ExtraTypes = extraTypes;
                this.CreateXmlSerializer();
            }

            protected virtual void CreateXmlSerializer()
            {
                if (this.XmlSerializer != null)
                {
                    this.XmlSerializer = null;
                }

                // Built once per helper and reused by every Deserialize and Serialize call on it.
                this.XmlSerializer = new XmlSerializer(this.Type, this.ExtraTypes);
            }

            public object Deserialize(XmlReader reader)
            {
                return this.XmlSerializer.Deserialize(reader);
            }

            public object Deserialize(Stream input)
            {
                return this.XmlSerializer.Deserialize(input);
            }

            public void Serialize(XmlWriter writer, object obj)
            {
                this.XmlSerializer.Serialize(writer, obj, new XmlSerializerNamespaces());
            }

            public void Serialize(Stream stream, object obj)
            {
                this.XmlSerializer.Serialize(stream, obj, new XmlSerializerNamespaces());
            }
        }
    }
}
