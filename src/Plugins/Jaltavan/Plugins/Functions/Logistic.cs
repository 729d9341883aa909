/*
 * Applies the generalised logistic entry by entry in Evaluate and its derivative in Differ.
 * Results are written into the data of m.MClone(), so the output keeps m's shape. All five
 * parameters are saved to and restored from XML by element name after the base Atom's content.
 */
using System;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Functions;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.Functions {
	/// <summary>
	/// Generalised logistic, y = Amplitude / (1 + Compression * exp(-Slope * x))^Convexion + Offset.
	/// Compression moves the step along x (by ln(Compression) / Slope) and Convexion bends it
	/// towards one of its two levels; with the defaults it is the plain sigmoid 1 / (1 + e^-x).
	/// </summary>
	public class Logistic : Atom, DifferentiableFunction {
		private double amplitude = 1;
		private double compression = 1;
		private double convexion = 1;
		private double slope = 1;
		private double offset;

		public double Amplitude { get { return amplitude; } set { amplitude = value; } }
		public double Compression { get { return compression; } set { compression = value; } }
		public double Convexion { get { return convexion; } set { convexion = value; } }
		public double Slope { get { return slope; } set { slope = value; } }
		public double Offset { get { return offset; } set { offset = value; } }

		public Matrix Evaluate(Matrix m) {
			Matrix y = m.MClone();
			for (int i = 0; i < y.data.Length; i++)
				y.data[i] = amplitude * Math.Pow(1 + compression * Math.Exp(-slope * y.data[i]), -convexion) + offset;
			return y;
		}

		public Matrix Differ(Matrix m) {
			Matrix y = m.MClone();
			for (int i = 0; i < y.data.Length; i++) {
				double e = compression * Math.Exp(-slope * y.data[i]);
				// The derivative A·c·s·e·(1 + e)^(-c - 1) is rewritten as A·c·s·(1 + e)^-c / (1 +
				// 1/e), since e / (1 + e) = 1 / (1 + 1/e). At the defaults and x = 0, e = 1 and
				// the result is 0.5 / 2 = 0.25.
				y.data[i] = amplitude * convexion * slope * Math.Pow(1 + e, -convexion) / (1 + 1 / e);
			}
			return y;
		}

		/// <summary>
		/// The plain sigmoid is about 0.0025 at -6 and 0.9975 at 6.
		/// </summary>
		public double DefaultMin { get { return -6; } }
		public double DefaultMax { get { return 6; } }

		public Version RequiredVersion { get { return new Version(3, 0); } }

		public string Name { get { return "Logistic"; } }

		public override XmlDocument ToXml() {
			XMLProducer xp = new XMLProducer(guid, typeof(Logistic), true);
			xp.EncloseBaseXML(base.ToXml());
			xp.WriteElementString("Amplitude", amplitude);
			xp.WriteElementString("Compression", compression);
			xp.WriteElementString("Convexion", convexion);
			xp.WriteElementString("Slope", slope);
			xp.WriteElementString("Offset", offset);
			return xp.Close();
		}

		public override void FromXml(XmlDocument xml) {
			base.FromXml(XMLProducer.ExtractBaseXML(xml));
			XmlNode n = XMLProducer.RootNode(xml);
			amplitude = XmlConvert.ToDouble(n["Amplitude"].InnerText);
			compression = XmlConvert.ToDouble(n["Compression"].InnerText);
			convexion = XmlConvert.ToDouble(n["Convexion"].InnerText);
			slope = XmlConvert.ToDouble(n["Slope"].InnerText);
			offset = XmlConvert.ToDouble(n["Offset"].InnerText);
		}
	}
}
