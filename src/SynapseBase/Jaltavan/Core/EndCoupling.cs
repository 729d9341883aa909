using System;
using System.Xml;

namespace Jaltavan.Core
{
    /// <summary>
    /// Useful for containerobjects which give out their outputsignal via GetOutSignal().
    /// The outputs are to be considered as the containerobjects output signals
    /// so that it can be included into a new container object of some sort.
    /// </summary>
	public class EndCoupling : Atom, SignalReciever, FeatureAdaptive
	{
		protected int[] inputs   = new int[] { 1 };
		/// <summary>
		/// Defaults to one port of width 1, matching inputs.
		/// </summary>
		protected Signal[] o     = new Signal[] { new Signal(1, 1) };

		public Signal[] GetOutSignal()
		{
			return o;
		}

		public void SetSignal(params Signal[] signal)
		{
			this.o = signal;
		}

		public int[] Inputs
		{
			get { return inputs; }
			set
			{
				// Any negative width rejects the whole array silently, keeping the old inputs and
				// signals.
				foreach (int v in value)
					if (v < 0)
						return;
				inputs = value;
				// New signals replace those given through SetSignal. For example, {4} builds one
				// Signal(1, 4).
				o = new Signal[value.Length];
				for (int j = 0; j < value.Length; ++j)
					o[j] = new Signal(1, value[j]);
			}
		}

		public FeatureDynamics FeatureDynamics
		{
			get { return FeatureDynamics.FluidIn; }
		}

		public override XmlDocument ToXml()
		{
			XMLProducer x = new XMLProducer(guid, typeof(EndCoupling), true);
			x.WriteStartElement("Inputs");
			for (int i = 0; i < inputs.Length; i++)
			{
				x.WriteStartElement("Features");
				x.WriteAttributeString("Port", System.Xml.XmlConvert.ToString(i));
				x.WriteString(System.Xml.XmlConvert.ToString(inputs[i]));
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
				XmlNodeList outputsNodes = XMLProducer.RootNode(xml).SelectNodes("Inputs/Features");
				outputs = new int[outputsNodes.Count];
				// Port is used as the index, so ports must run from 0 to count-1. A missing port
				// leaves 0. A port out of range throws and keeps the old inputs.
				foreach (XmlNode n in outputsNodes)
					outputs[System.Xml.XmlConvert.ToInt32(n.Attributes.GetNamedItem("Port").Value)]
						= System.Xml.XmlConvert.ToInt32(n.InnerText);
				Inputs = outputs;
			}
			catch
			{ System.Console.Error.WriteLine("Can't find input features in XML. using default: " + this.Inputs); }
		}
	}
}
