/*
 * Applies a scaled, shifted tanh to every entry in Evaluate and its derivative in Differ. Each
 * writes into the data of m.MClone(), so outputs keep m's shape. Amplitude, Bias, Slope and Offset
 * round-trip through XML by element name after the base Atom's content.
 */
using System;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Functions;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.Functions {
	/// <summary>
	/// Hyperbolic tangent, y = Amplitude * tanh(Slope * x + Bias) + Offset. With the defaults it
	/// is the plain tanh, running from -1 to 1.
	/// </summary>
	public class Tanh : Atom, DifferentiableFunction {
		private double amplitude = 1;
		private double bias;
		private double slope = 1;
		private double offset;

		public double Amplitude { get { return amplitude; } set { amplitude = value; } }
		public double Bias { get { return bias; } set { bias = value; } }
		public double Slope { get { return slope; } set { slope = value; } }
		public double Offset { get { return offset; } set { offset = value; } }

		public Matrix Evaluate(Matrix m) {
			Matrix y = m.MClone();
			for (int i = 0; i < y.data.Length; i++)
				y.data[i] = amplitude * Math.Tanh(slope * y.data[i] + bias) + offset;
			return y;
		}

		public Matrix Differ(Matrix m) {
			Matrix y = m.MClone();
			for (int i = 0; i < y.data.Length; i++) {
				// Uses tanh' = 1 - tanh^2, so tanh is computed once per entry. At the defaults and
				// x = 0, t is 0 and the derivative is 1; the derivative tends to 0 as |x| grows.
				double t = Math.Tanh(slope * y.data[i] + bias);
				y.data[i] = amplitude * slope * (1 - t * t);
			}
			return y;
		}

		/// <summary>
		/// The plain tanh is within about 0.005 of ±1 at ±3.
		/// </summary>
		public double DefaultMin { get { return -3; } }
		public double DefaultMax { get { return 3; } }

		public Version RequiredVersion { get { return new Version(3, 0); } }

		public string Name { get { return "Tanh"; } }

		public override XmlDocument ToXml() {
			XMLProducer xp = new XMLProducer(guid, typeof(Tanh), true);
			xp.EncloseBaseXML(base.ToXml());
			xp.WriteElementString("Amplitude", amplitude);
			xp.WriteElementString("Bias", bias);
			xp.WriteElementString("Slope", slope);
			xp.WriteElementString("Offset", offset);
			return xp.Close();
		}

		public override void FromXml(XmlDocument xml) {
			base.FromXml(XMLProducer.ExtractBaseXML(xml));
			XmlNode n = XMLProducer.RootNode(xml);
			amplitude = XmlConvert.ToDouble(n["Amplitude"].InnerText);
			bias = XmlConvert.ToDouble(n["Bias"].InnerText);
			slope = XmlConvert.ToDouble(n["Slope"].InnerText);
			offset = XmlConvert.ToDouble(n["Offset"].InnerText);
		}
	}
}
