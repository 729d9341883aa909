/*
 * Implements a differentiable constant: Evaluate returns a matrix with m's rows and columns
 * holding Amplitude, and Differ returns one of the same shape holding 0. Only the shape of the
 * input is used. ToXml and FromXml save and restore Amplitude alongside the base Atom's XML.
 */
using System;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Functions;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.Functions {
	/// <summary>
	/// Constant function, y = Amplitude whatever the input; its derivative is zero.
	/// </summary>
	public class Constant : Atom, DifferentiableFunction {
		private double amplitude = 1;

		public double Amplitude { get { return amplitude; } set { amplitude = value; } }

		public Matrix Evaluate(Matrix m) {
			return new Matrix(m.Rows, m.Columns, amplitude);
		}

		public Matrix Differ(Matrix m) {
			return new Matrix(m.Rows, m.Columns, 0.0);
		}

		public double DefaultMin { get { return -1; } }
		public double DefaultMax { get { return 1; } }

		public Version RequiredVersion { get { return new Version(3, 0); } }

		public string Name { get { return "Constant"; } }

		public override XmlDocument ToXml() {
			XMLProducer xp = new XMLProducer(guid, typeof(Constant), true);
			xp.EncloseBaseXML(base.ToXml());
			xp.WriteElementString("Amplitude", amplitude);
			return xp.Close();
		}

		public override void FromXml(XmlDocument xml) {
			base.FromXml(XMLProducer.ExtractBaseXML(xml));
			// If the Amplitude element is missing, the indexer returns null and reading InnerText
			// throws.
			amplitude = XmlConvert.ToDouble(XMLProducer.RootNode(xml)["Amplitude"].InnerText);
		}
	}
}
