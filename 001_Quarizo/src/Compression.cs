using System.IO;
using System.IO.Compression;

namespace Quarizo
{
    /// <summary>
    /// Opens result files that may be gzip compressed.
    /// </summary>
    public static class Compression
    {
        /// <summary>
        /// Opens the file for reading; a gzip file (it starts with 1f 8b) is decompressed as it is
        /// read.
        /// </summary>
        public static Stream OpenRead(string path)
        {
            FileStream file = File.OpenRead(path);
            int b1 = file.ReadByte();
            int b2 = file.ReadByte();
            file.Seek(0, SeekOrigin.Begin);
            if (b1 == 0x1f && b2 == 0x8b)
            {
                return new GZipStream(file, CompressionMode.Decompress);
            }

            return file;
        }
    }
}
