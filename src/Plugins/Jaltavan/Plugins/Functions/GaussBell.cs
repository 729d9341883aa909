/*
 * Maps each entry through a Gaussian of Amplitude, Mean and Variance in Evaluate, and through its
 * derivative in Differ. Each writes into the data of m.MClone(), so the output keeps m's shape.
 * DefaultMin and DefaultMax follow the current Mean and Variance, and the three parameters
 * round-trip through XML after the base Atom's content.
 */
using System;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Functions;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.Functions {
	/// <summary>
	/// Gaussian bell, y = Amplitude * exp(-(x - Mean)^2 / (2 * Variance)). The peak, Amplitude,
	/// sits at the mean.
	/// </summary>
	public class GaussBell : Atom, DifferentiableFunction {
		private double amplitude = 1;
		private double mean;
		private double variance = 1;

		public double Amplitude { get { return amplitude; } set { amplitude = value; } }
		public double Mean { get { return mean; } set { mean = value; } }
		public double Variance { get { return variance; } set { variance = value; } }

		public Matrix Evaluate(Matrix m) {
			Matrix y = m.MClone();
			for (int i = 0; i < y.data.Length; i++) {
				double d = y.data[i] - mean;
				y.data[i] = amplitude * Math.Exp(-d * d / (2 * variance));
			}
			return y;
		}

		public Matrix Differ(Matrix m) {
			Matrix y = m.MClone();
			for (int i = 0; i < y.data.Length; i++) {
				double d = y.data[i] - mean;
				// The derivative is -d / Variance times the bell. At the defaults and x = 1 the
				// bell is e^-0.5 ≈ 0.607 and the derivative -0.607; at the mean it is 0.
				y.data[i] = -amplitude * d / variance * Math.Exp(-d * d / (2 * variance));
			}
			return y;
		}

		/// <summary>
		/// Three standard deviations either side of the mean.
		/// </summary>
		public double DefaultMin { get { return mean - 3 * Math.Sqrt(variance); } }
		/// <summary>
		/// With Mean 1 and Variance 4 the range is 1 ± 6, so -5 to 7.
		/// </summary>
		public double DefaultMax { get { return mean + 3 * Math.Sqrt(variance); } }

		public Version RequiredVersion { get { return new Version(3, 0); } }

		public string Name { get { return "Gauss Bell"; } }

		public override XmlDocument ToXml() {
			XMLProducer xp = new XMLProducer(guid, typeof(GaussBell), true);
			xp.EncloseBaseXML(base.ToXml());
			xp.WriteElementString("Amplitude", amplitude);
			xp.WriteElementString("Mean", mean);
			xp.WriteElementString("Variance", variance);
			return xp.Close();
		}

		public override void FromXml(XmlDocument xml) {
			base.FromXml(XMLProducer.ExtractBaseXML(xml));
			XmlNode n = XMLProducer.RootNode(xml);
			amplitude = XmlConvert.ToDouble(n["Amplitude"].InnerText);
			mean = XmlConvert.ToDouble(n["Mean"].InnerText);
			variance = XmlConvert.ToDouble(n["Variance"].InnerText);
		}
	}
}
