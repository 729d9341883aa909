using System;
using System.Xml;

namespace Jaltavan.Core
{
    /// <summary>
    /// Useful for containerobjects which get their inputsignal via SetInSignal.
    /// The inputs are to be considered as the containerobjects input signals
    /// so that it can be included into a new container object of some sort.
    /// </summary>
	public class FrontCoupling : Atom, SignalEmitter, FeatureAdaptive
	{
		protected int[] outputs = new int[] { 1 };
		/// <summary>
		/// Defaults to one port of width 1, matching outputs.
		/// </summary>
		protected Signal[] i = new Signal[] { new Signal(1, 1) };

		public void SetInSignal(params Signal[] signal)
		{
			this.i = signal;
		}

		public Signal[] GetSignal()
		{
			return i;
		}

		public int[] Outputs
		{
			get { return outputs; }
			set
			{
				// Any negative width rejects the whole array silently, keeping the old outputs and
				// signals.
				foreach (int v in value)
					if (v < 0)
						return;
				outputs = value;
				// New signals replace those given through SetInSignal. For example, {3, 2} builds
				// Signal(1, 3) and Signal(1, 2).
				i = new Signal[value.Length];
				for(int j=0; j<value.Length; ++j)
				i[j] = new Signal(1, value[j]);
			}
		}

		public FeatureDynamics FeatureDynamics
		{
			get { return FeatureDynamics.FluidOut; }
		}

		public override XmlDocument ToXml()
		{
			XMLProducer x = new XMLProducer(guid, typeof(FrontCoupling), true);
			x.WriteStartElement("Outputs");
			for (int i = 0; i < Outputs.Length; i++)
			{
				x.WriteStartElement("Features");
				x.WriteAttributeString("Port", System.Xml.XmlConvert.ToString(i));
				x.WriteString(System.Xml.XmlConvert.ToString(Outputs[i]));
				x.WriteEndElement();
			}
			x.WriteEndElement();
			return x.Close();
		}

		public override void FromXml(XmlDocument xml)
		{
			try
			{
				int[] outputs;
				XmlNodeList outputsNodes = XMLProducer.RootNode(xml).SelectNodes("Outputs/Features");
				outputs = new int[outputsNodes.Count];
				// Port is used as the index, so ports must run from 0 to count-1. A missing port
				// leaves 0. A port out of range throws and keeps the old outputs.
				foreach (XmlNode n in outputsNodes)
					outputs[System.Xml.XmlConvert.ToInt32(n.Attributes.GetNamedItem("Port").Value)]
						= System.Xml.XmlConvert.ToInt32(n.InnerText);
				this.Outputs = outputs;
			}
			catch
			{ System.Console.Error.WriteLine("Can't find output features in XML. using default: " + this.Outputs); }
		}
	}
}
