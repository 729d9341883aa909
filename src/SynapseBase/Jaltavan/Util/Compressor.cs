using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;

namespace Jaltavan.Util
{
    /// <summary>
    /// Compresses and decompresses data with GZip. Strings are compressed from UTF-8 and carried as
    /// Base64 text, so they can be written into XML.
    /// </summary>
    public static class Compressor
    {
        public static byte[] Compress(byte[] data)
        {
            MemoryStream ms = new MemoryStream();
            using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress))
            {
                gz.Write(data, 0, data.Length);
            }
            return ms.ToArray();
        }

        public static byte[] Decompress(byte[] data)
        {
            MemoryStream ms = new MemoryStream();
            Decompress(new MemoryStream(data), ms);
            return ms.ToArray();
        }

        /// <summary>
        /// Reads compressed data from input to its end and writes the data to output.
        /// </summary>
        public static void Decompress(Stream input, Stream output)
        {
            using (GZipStream gz = new GZipStream(input, CompressionMode.Decompress))
            {
                gz.CopyTo(output);
            }
        }

        public static string Compress(string text)
        {
            return Convert.ToBase64String(Compress(Encoding.UTF8.GetBytes(text)));
        }

        public static string Decompress(string text)
        {
            return Encoding.UTF8.GetString(Decompress(Convert.FromBase64String(text)));
        }

        /// <summary>
        /// Writes the document compressed to a file.
        /// </summary>
        public static void CompressToFile(XmlDocument doc, string path)
        {
            File.WriteAllBytes(path, Compress(Encoding.UTF8.GetBytes(doc.OuterXml)));
        }
    }
}
