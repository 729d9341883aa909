/*
 * Models a Gaussian membership function from a mean and a sigma, and saves or restores both values
 * as XML. The parameterless constructor records the type in TypeHolder.LoadedTypes. The
 * constructors, the properties and FromXml set the values that Evaluate reads. ToXml and FromXml
 * use the same property names, so FromXml can read back what ToXml writes.
 */
using System;
using System.Xml;
using Jaltavan.Fuzzy;
using Jaltavan.Core;


namespace Jaltavan.Fuzzy
{
    public class GaussMF : Atom, MembershipFunction, IPlugin, NamedItem
    {
        /// <summary>
        /// Adds the type to the shared LoadedTypes list, and the Contains check stops repeated
        /// construction from adding duplicates.
        /// </summary>
        public GaussMF()
        {
            if (!TypeHolder.LoadedTypes.Contains(typeof(GaussMF)))
            {
                TypeHolder.LoadedTypes.Add(typeof(GaussMF));
            }
        }
        
        /// <summary>
        /// The first argument becomes the mean and the second the sigma. This constructor does not
        /// touch LoadedTypes.
        /// </summary>
        public GaussMF(double x0, double x1)
        {
            this.sigma = x1;
            this.mean = x0;
        }

        /// <summary>
        /// Exposed through Cutoff, but Evaluate does not read it and ToXml does not write it.
        /// </summary>
        protected double cutoff;
        protected double mean = 0.17;
        protected double sigma = 0.5;
        
        /// <summary>
        /// Returns exp(-(x - mean)^2 / (2 * sigma^2)), which lies in (0, 1] and equals 1 when x
        /// equals mean. With a sigma of zero, the division gives infinity or NaN.
        /// </summary>
        public double Evaluate(double x)
        {
            double retval = Math.Exp(-Math.Pow(x - mean, 2) / (2 * Math.Pow(sigma, 2)));
            return retval;
        }


        public Version RequiredVersion
        {
            get { return new Version(3, 0); }
        }

        public string Name
        {
            get { return "Gauss"; }
        }

        public double Cutoff
        {
            get { return this.cutoff; }
            set { this.cutoff = value; }
        }

        public double Mean
        {
            get { return mean; }
            set { this.mean = value; }
        }

        public double Sigma
        {
            get { return sigma; }
            set { this.sigma = value; }
        }

        public override XmlDocument ToXml()
        {
           
            XMLProducer writer = new XMLProducer(guid, typeof(GaussMF), true);


            writer.WriteStartElement("property");
            writer.WriteAttributeString("name", "mean");
            writer.WriteAttributeString("type", typeof(double).Name);
            writer.WriteString(XmlConvert.ToString(mean));
            writer.WriteEndElement();

            writer.WriteStartElement("property");
            writer.WriteAttributeString("name", "sigma");
            writer.WriteAttributeString("type", typeof(double).Name);
            writer.WriteString(XmlConvert.ToString(sigma));
            writer.WriteEndElement();

            return writer.Close();
        }

        public override void FromXml(XmlDocument xml)
        {
           

            XmlNode node = XMLProducer.RootNode(xml);

            // Each value is found by its name attribute, which must match the name ToXml wrote. If
            // an element is missing, SelectSingleNode returns null and reading InnerText throws.
            mean = XmlConvert.ToDouble(node.SelectSingleNode("property[@name = \"mean\"]").InnerText);
            sigma = XmlConvert.ToDouble(node.SelectSingleNode("property[@name = \"sigma\"]").InnerText);

        }

    }
}
