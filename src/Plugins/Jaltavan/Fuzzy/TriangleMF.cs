/*
 * Models a triangular membership function from a left foot, a peak and a right foot, and saves or
 * restores the three points as XML. The parameterless constructor records the type in
 * TypeHolder.LoadedTypes. The constructors, InRange, the three properties and FromXml set the
 * points that Evaluate reads. ToXml writes them under the names left, center and right, and
 * FromXml looks up those same names.
 */
using System;
using System.Xml;
using Jaltavan.Fuzzy;
using Jaltavan.Core;

namespace Jaltavan.Fuzzy
{
    public class TriangleMF : Atom, MembershipFunction, IPlugin, NamedItem
    {
        public TriangleMF()
        {
            if (!TypeHolder.LoadedTypes.Contains(typeof(TriangleMF)))
            {
                TypeHolder.LoadedTypes.Add(typeof(TriangleMF));
            }
           
        }
        /// <summary>
        /// The arguments map in order to the left foot, the peak and the right foot.
        /// </summary>
        public TriangleMF(double x0, double x1, double x2)
        {
            this.x1 = x1;
            this.x2 = x2;
            this.x0 = x0;
        }

        protected double cutoff;
        protected double x0 = 0.1;
        protected double x1 = 0.5;
        protected double x2 = 0.9;

        /// <summary>
        /// Puts the peak at index/total and each foot 0.4 away from it. For index 1 and total 4 the
        /// points become -0.15, 0.25 and 0.65. A total of zero gives infinity, or NaN when index is
        /// also zero.
        /// </summary>
        public void InRange(int index, int total)
        {
            this.x1 = ((double)index) / ((double)total);
            this.x0 = x1 - 0.4;
            this.x2 = x1 + 0.4;
        }

        public double Evaluate(double x)
        {
            
            // if out of range
            if (x < x0 || x > x2)
            {
                return 0.0;
            }
            // Between first and middle
            if (x0 < x && x < x1)
            {
                // With points 0.1, 0.5 and 0.9, x = 0.3 gives 0.2 / 0.4 = 0.5. When left equals
                // center this branch cannot run, so the divisor is never zero.
                return (x - x0) / (x1 - x0);
            }
            // Between middle and last
            if (x1 < x && x < x2)
            {
                return (x2 - x) / (x2 - x1);
            }
           
            
            // Reached at the exact peak, at either foot, or for NaN. The feet and NaN fall through
            // and return 0.
            if (x == x1)
            {
                return 1.0;
            }


            return 0.0;
        }


        public Version RequiredVersion
        {
            get { return new Version(3, 0); }
        }

        public string Name
        {
            get { return "Triangle"; }
        }

        public double Cutoff
        {
            get { return this.cutoff; }
            set { this.cutoff = value; }
        }

        public double Left
        {
            get { return x0; }
            set { x0 = value; }
        }

        public double Center
        {
            get { return x1;}
            set { x1 = value;}
        }

        public double Right
        {
            get { return x2; }
            set { x2 = value; }
        }


        public override XmlDocument ToXml()
        {


            XMLProducer writer = new XMLProducer(guid, typeof(TriangleMF), true);


            writer.WriteStartElement("property");
            writer.WriteAttributeString("name", "left");
            writer.WriteAttributeString("type", typeof(double).Name);
            writer.WriteString(XmlConvert.ToString(x0));
            writer.WriteEndElement();

            writer.WriteStartElement("property");
            writer.WriteAttributeString("name", "center");
            writer.WriteAttributeString("type", typeof(double).Name);
            writer.WriteString(XmlConvert.ToString(x1));
            writer.WriteEndElement();

            writer.WriteStartElement("property");
            writer.WriteAttributeString("name", "right");
            writer.WriteAttributeString("type", typeof(double).Name);
            writer.WriteString(XmlConvert.ToString(x2));
            writer.WriteEndElement();
            

            return writer.Close();
        }

        public override void FromXml(XmlDocument xml)
        {
            XmlNode node = XMLProducer.RootNode(xml);


            // If a property element is missing, SelectSingleNode returns null and reading
            // InnerText throws.
            x0 = XmlConvert.ToDouble(node.SelectSingleNode("property[@name = \"left\"]").InnerText);
            x1 = XmlConvert.ToDouble(node.SelectSingleNode("property[@name = \"center\"]").InnerText);
            x2 = XmlConvert.ToDouble(node.SelectSingleNode("property[@name = \"right\"]").InnerText);
            
        }
    }
}
