#region Using

using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

#endregion

namespace Jaltavan.Maths.Filters
{
    /// <summary>
    /// Identifies a filter in a filterbank, also contains functions for serialization.
    /// </summary>
    public class DigitalFilter
    {
        private string name;
        private string family;
        private bool complex;

        private double[] filter;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DigitalFilter"/> class.
        /// </summary>
        public DigitalFilter()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DigitalFilter"/> class.
        /// </summary>
        /// <param name="family">The family.</param>
        /// <param name="name">The name.</param>
        /// <param name="filterdata">The filterdata.</param>
        public DigitalFilter(string family, string name, double[] filterdata)
        {
            this.filter = filterdata;
            this.name = name;
            this.family = family;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the family.
        /// </summary>
        /// <value>The family.</value>
        public string Family
        {
            get { return this.family; }
            set { this.family = value; }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// Gets or sets the filter data.
        /// </summary>
        /// <value>The filter data.</value>
        public double[] FilterData
        {
            get { return this.filter; }
            set { this.filter = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="DigitalFilter"/> is complex.
        /// </summary>
        /// <value><c>true</c> if complex; otherwise, <c>false</c>.</value>
        public bool Complex
        {
            get { return this.complex; }
            set { this.complex = value; }
        }

        #endregion

        #region Xml Serialization

        /// <summary>
        /// Converts to XML.
        /// </summary>
        /// <returns></returns>
        public XmlDocument ToXml()
        {
            // The filter is written through an XmlTextWriter into memory and then loaded back, so
            // the returned document holds a single DigitalFilter element.
            XmlDocument doc = new XmlDocument();
            XmlTextWriter writer = new XmlTextWriter(new MemoryStream(), Encoding.UTF8);
            writer.WriteStartDocument();
            writer.WriteStartElement("DigitalFilter");
            writer.WriteAttributeString("family", this.family);
            writer.WriteAttributeString("name", this.name);
            writer.WriteAttributeString("complex", XmlConvert.ToString(this.complex));
            // The coefficients go into the element's text in the "[ a b c ]" form that
            // DeSerDblArray reads back.
            writer.WriteString(DigitalFilter.SerDblArray(this.filter));
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Flush();
            // The stream must be rewound before loading, otherwise the document would read from
            // the end of the data.
            writer.BaseStream.Position = 0;
            doc.Load(writer.BaseStream);
            return doc;
        }

        /// <summary>
        /// Froms the XML.
        /// </summary>
        /// <param name="node">The node.</param>
        public void FromXml(XmlNode node)
        {
            try
            {
                // Any failure below, such as a missing name or family attribute, is swallowed,
                // leaving the fields already assigned and the rest unchanged.
                this.filter = DeSerDblArray(node.InnerText);
                this.name = node.Attributes["name"].InnerText;
                this.family = node.Attributes["family"].InnerText;
                // The complex attribute is optional and defaults to false when absent.
                if (node.Attributes["complex"] != null)
                {
                    this.complex = XmlConvert.ToBoolean(node.Attributes["complex"].InnerText);
                }
                else
                {
                    this.complex = false;
                }
            }
            catch { }
        }

        /// <summary>
        /// Sers the dbl array.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static string SerDblArray(double[] data)
        {
            string ret = "[ ";
            for (int i = 0; i < data.Length; i++)
            {
                // Each value is formatted with the invariant culture, so the decimal separator is
                // always a dot that the regular expression in DeSerDblArray reads as one number.
                ret = ret + data[i].ToString(CultureInfo.InvariantCulture) + " ";
            }
            ret = ret + "]";
            return ret;
        }

        /// <summary>
        /// Des the ser DBL array.
        /// </summary>
        /// <param name="dblstr">The DBLSTR.</param>
        /// <returns></returns>
        public static double[] DeSerDblArray(string dblstr)
        {
            // Extracts every number-like token, so the brackets and any whitespace or line breaks
            // between values are ignored.
            Regex dblreg = new Regex(@"[+-]?([0-9]*\.?[0-9]+|[0-9]+\.?[0-9]*)([eE][+-]?[0-9]+)?");
            System.Collections.Generic.List<double> ret = new System.Collections.Generic.List<double>();
            MatchCollection matches = dblreg.Matches(dblstr);
            foreach (Match match in matches)
            {
                // Double.Parse uses the invariant culture.
                ret.Add(Double.Parse(match.Value, CultureInfo.InvariantCulture));
            }
            return ret.ToArray();
        }

        #endregion
    }
}
