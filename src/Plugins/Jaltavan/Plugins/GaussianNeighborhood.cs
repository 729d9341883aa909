using System;
using System.Xml;

using Jaltavan.Core;
using Jaltavan.Data;

namespace Jaltavan.Plugins
{
    /// <summary>
    /// A Gaussian neighbourhood on the grid of a SOM: a unit at map distance d from the winner
    /// moves with strength exp(-2 (d / NeighborhoodSize)²), and not at all beyond
    /// NeighborhoodSize.
    /// </summary>
    public class GaussianNeighborhood : Atom, NeighborhoodFunction, IPlugin
    {
        private double size = 2;

        public string Name
        {
            get { return "Gaussian"; }
        }

        public double NeighborhoodSize
        {
            get { return size; }
            set { size = value; }
        }

        public double GetNeighbourStrength(int unit, int winner, Atom map)
        {
            int width = ((SOM)map).Width;
            double dx = unit % width - winner % width, dy = unit / width - winner / width;
            double d = Math.Sqrt(dx * dx + dy * dy);
            if (d == 0) return 1;
            if (d > size) return 0;
            return Math.Exp(-2 * (d / size) * (d / size));
        }

        public override XmlDocument ToXml()
        {
            XMLProducer xml = new XMLProducer(guid, typeof(GaussianNeighborhood), true);
            xml.WriteElementString("Size", XmlConvert.ToString(size));
            return xml.Close();
        }

        public override void FromXml(XmlDocument xml)
        {
            try { size = XmlConvert.ToDouble(XMLProducer.RootNode(xml).SelectSingleNode("Size").InnerText); }
            catch { Console.Error.WriteLine("Can't find Size in XML. using default: " + size); }
        }
    }
}
