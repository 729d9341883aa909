/*
 * Maps each input entry through Amplitude * exp(Slope * x + Bias) + Offset, and Differ maps it
 * through the derivative. Both write into the data of m.MClone(), so the result keeps m's shape.
 * The four parameters round-trip through XML by element name after the base Atom's content.
 */
using System;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Functions;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.Functions {
	/// <summary>
	/// Exponential, y = Amplitude * exp(Slope * x + Bias) + Offset. With the defaults it is e^x.
	/// </summary>
	public class Exponential : Atom, DifferentiableFunction {
		private double amplitude = 1;
		private double bias;
		private double offset;
		private double slope = 1;

		public double Amplitude { get { return amplitude; } set { amplitude = value; } }
		public double Bias { get { return bias; } set { bias = value; } }
		public double Offset { get { return offset; } set { offset = value; } }
		public double Slope { get { return slope; } set { slope = value; } }

		public Matrix Evaluate(Matrix m) {
			Matrix y = m.MClone();
			for (int i = 0; i < y.data.Length; i++)
				y.data[i] = amplitude * Math.Exp(slope * y.data[i] + bias) + offset;
			return y;
		}

		public Matrix Differ(Matrix m) {
			Matrix y = m.MClone();
			for (int i = 0; i < y.data.Length; i++)
				y.data[i] = amplitude * slope * Math.Exp(slope * y.data[i] + bias);
			return y;
		}

		public double DefaultMin { get { return -2; } }
		public double DefaultMax { get { return 2; } }

		public Version RequiredVersion { get { return new Version(3, 0); } }

		public string Name { get { return "Exponential"; } }

		public override XmlDocument ToXml() {
			XMLProducer xp = new XMLProducer(guid, typeof(Exponential), true);
			xp.EncloseBaseXML(base.ToXml());
			xp.WriteElementString("Amplitude", amplitude);
			xp.WriteElementString("Bias", bias);
			xp.WriteElementString("Offset", offset);
			xp.WriteElementString("Slope", slope);
			return xp.Close();
		}

		/// <summary>
		/// Reads elements under the names ToXml writes, so renaming one without the other breaks
		/// loading.
		/// </summary>
		public override void FromXml(XmlDocument xml) {
			base.FromXml(XMLProducer.ExtractBaseXML(xml));
			XmlNode n = XMLProducer.RootNode(xml);
			amplitude = XmlConvert.ToDouble(n["Amplitude"].InnerText);
			bias = XmlConvert.ToDouble(n["Bias"].InnerText);
			offset = XmlConvert.ToDouble(n["Offset"].InnerText);
			slope = XmlConvert.ToDouble(n["Slope"].InnerText);
		}
	}
}
