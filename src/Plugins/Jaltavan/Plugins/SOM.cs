using System;
using System.Xml;

using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Learning;

namespace Jaltavan.Plugins
{
    /// <summary>
    /// A self organizing map (Kohonen): a competitive layer whose units lie on a Width by Height
    /// grid, unit n at cell (n % Width, n / Width). The neighbourhood function tells how strongly
    /// each unit moves with the winner.
    /// </summary>
    public class SOM : SOGas
    {
        private int width = 5;
        private int height = 5;
        private NeighborhoodFunction neighborFunction = SysLib.NFLib.GetDefault();

        public SOM()
            : base()
        {
            Neurons = width * height;
        }

        public override string Name
        {
            get { return "SoMap"; }
        }

        /// <summary>
        /// Units along the map; a new width rebuilds the weights.
        /// </summary>
        public int Width
        {
            get { return width; }
            set { width = value; Neurons = width * height; }
        }

        /// <summary>
        /// Units across the map; a new height rebuilds the weights.
        /// </summary>
        public int Height
        {
            get { return height; }
            set { height = value; Neurons = width * height; }
        }

        public NeighborhoodFunction NeighborFunction
        {
            get { return neighborFunction; }
            set { neighborFunction = value; }
        }

        public override XmlDocument ToXml()
        {
            XMLProducer xml = new XMLProducer(guid, typeof(SOM), true);
            xml.EncloseBaseXML(base.ToXml());
            xml.WriteElementString("Width", XmlConvert.ToString(width));
            xml.WriteElementString("Height", XmlConvert.ToString(height));
            xml.EnclosePlugin(neighborFunction, "NeighborFunction");
            return xml.Close();
        }

        public override void FromXml(XmlDocument xml)
        {
            try
            {
                base.FromXml(XMLProducer.ExtractBaseXML(xml));
            }
            catch
            {
                this.OnErrorDetected("XML read error", "Can't load base class XML. Sorry.", ErrorAlert.PopUp, ErrorReportStyle.AsError);
            }
            try
            {
                XmlNode root = XMLProducer.RootNode(xml);
                // The sizes are set on the fields, so the loaded weights are kept.
                width = XmlConvert.ToInt32(root.SelectSingleNode("Width").InnerText);
                height = XmlConvert.ToInt32(root.SelectSingleNode("Height").InnerText);
                neighborFunction = XMLProducer.GetLoadedPlugin<NeighborhoodFunction>(root.SelectSingleNode("NeighborFunction"));
            }
            catch
            {
                this.OnErrorDetected("XML read error", "Can't read the map layout.", ErrorAlert.PopUp, ErrorReportStyle.AsError);
            }
        }
    }
}
