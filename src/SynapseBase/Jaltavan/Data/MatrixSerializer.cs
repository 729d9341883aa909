/*
 * Converts a Matrix to and from a small XML document with one Data element. The element's
 * attributes give the compression flag, element type, rows, columns and byte count, and its text
 * is the base64 of the matrix bytes, optionally compressed by Compressor. FromXml reads the same
 * attributes back, undoing base64 and compression, and builds an empty Matrix of the stated size
 * when the byte count is zero.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;

using Jaltavan.Maths;
using Jaltavan.Util;

namespace Jaltavan.Data
{
    /// <summary>
    /// Best practice approach for Matrix Serialization
    /// </summary>
    public class MatrixSerializer
    {
        public static XmlDocument ToXml(Matrix m)
        {
            return ToXml(m, false);
        }
        public static XmlDocument ToXml(Matrix m, bool compress)
        {
            byte[] byteArray = new byte[0];
            string data=null;
            // A matrix with no rows or columns writes no body and bytes="0".
            bool zeroness=m.Columns == 0 || m.Rows == 0;
            if (!zeroness)
            {
                byteArray=m.ToByteArray();
                // Compression runs before base64, so the bytes attribute records the compressed
                // length.
                if (compress)
                    byteArray = Compressor.Compress(byteArray);

                data = Convert.ToBase64String(byteArray, 0, byteArray.Length);
            }
            XmlDocument xmlProduct = new XmlDocument();
            XmlTextWriter xml = new XmlTextWriter(new MemoryStream(),Encoding.UTF8);
            xml.Formatting = Formatting.Indented;
            xml.Indentation = 4;
            xml.WriteStartDocument();
            xml.WriteStartElement("Data");
            xml.WriteAttributeString("compressed", XmlConvert.ToString(compress));
            xml.WriteAttributeString("type", "double[]");
            xml.WriteAttributeString("rows", XmlConvert.ToString(m.Rows));
            xml.WriteAttributeString("cols", XmlConvert.ToString(m.Columns));
            xml.WriteAttributeString("bytes", XmlConvert.ToString(byteArray.Length));
            // The base64 text is written in 20-character lines; 50 characters become lines of 20,
            // 20 and 10, and since Convert.FromBase64String skips whitespace the newlines are
            // harmless on reading.
            if (!zeroness)
                for (int i = 0; i < data.Length; i += 20)
                {
                    if ((i + 19) < data.Length)
                        xml.WriteRaw(data.Substring(i, 20) + "\n");
                    else
                        xml.WriteRaw(data.Substring(i, (data.Length - i)));
                }
            xml.WriteEndElement();
            xml.WriteEndDocument();
            xml.Flush();
            // Rewound so that Load reads from the start of what was written.
            xml.BaseStream.Position = 0;
            xmlProduct.Load(xml.BaseStream);
            return xmlProduct;
        }

        public static Matrix FromXml(XmlDocument xml)
        {
            bool compressed = false;
            XmlNode matrixNode = xml.SelectSingleNode("//Data");
            int length = XmlConvert.ToInt32(matrixNode.Attributes.GetNamedItem("bytes").Value);
            int rows = XmlConvert.ToInt32(matrixNode.Attributes.GetNamedItem("rows").Value);
            int cols = XmlConvert.ToInt32(matrixNode.Attributes.GetNamedItem("cols").Value);
            if (matrixNode.Attributes.GetNamedItem("compressed") != null)
            {
                try
                {
                    // An unreadable compressed value is treated as uncompressed.
                    compressed = XmlConvert.ToBoolean(matrixNode.Attributes["compressed"].Value);
                }
                catch
                {
                    compressed=false;
                }
            }
            // The bytes attribute only decides whether a body is expected; the number of values
            // comes from the decoded body itself.
            if (length > 0)
            {
                string data = matrixNode.InnerXml;
                try
                {
                    byte[] Decoded = Convert.FromBase64String(data);

                    if (compressed)
                    {
                        MemoryStream msCompressed = new MemoryStream(Decoded);
                        MemoryStream msOut = new MemoryStream();
                        Compressor.Decompress(msCompressed, msOut);
                        Decoded=msOut.ToArray();
                    }
                    
                    // Eight bytes per double, so 48 decoded bytes give six values.
                    double[] d = new double[Decoded.Length / 8];
                    Buffer.BlockCopy(Decoded, 0, d, 0, Decoded.Length);
                    Matrix b = new Matrix(rows, cols, d, false);
                    return b;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    // Any failure while decoding, decompressing or building the matrix is written
                    // to the console and default(Matrix) is returned.
                    return default(Matrix);
                }
            }
            else
            {
                return new Matrix(rows, cols);
            }
        }
    }
}
