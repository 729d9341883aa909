/*
 * Evaluates Slope * x + Offset for every entry of the input. Differ returns a matrix of the
 * input's shape filled with Slope, since the derivative doesn't depend on x. Slope and Offset
 * round-trip through XML after the base Atom's content.
 */
using System;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Functions;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.Functions {
	/// <summary>
	/// Straight line, y = Slope * x + Offset. With the defaults it passes its input through.
	/// </summary>
	public class Linear : Atom, DifferentiableFunction {
		private double slope = 1;
		private double offset;

		public double Slope { get { return slope; } set { slope = value; } }
		public double Offset { get { return offset; } set { offset = value; } }

		public Matrix Evaluate(Matrix m) {
			Matrix y = m.MClone();
			for (int i = 0; i < y.data.Length; i++)
				y.data[i] = slope * y.data[i] + offset;
			return y;
		}

		public Matrix Differ(Matrix m) {
			return new Matrix(m.Rows, m.Columns, slope);
		}

		public double DefaultMin { get { return -1; } }
		public double DefaultMax { get { return 1; } }

		public Version RequiredVersion { get { return new Version(3, 0); } }

		public string Name { get { return "Linear"; } }

		public override XmlDocument ToXml() {
			XMLProducer xp = new XMLProducer(guid, typeof(Linear), true);
			xp.EncloseBaseXML(base.ToXml());
			xp.WriteElementString("Slope", slope);
			xp.WriteElementString("Offset", offset);
			return xp.Close();
		}

		public override void FromXml(XmlDocument xml) {
			base.FromXml(XMLProducer.ExtractBaseXML(xml));
			XmlNode n = XMLProducer.RootNode(xml);
			slope = XmlConvert.ToDouble(n["Slope"].InnerText);
			offset = XmlConvert.ToDouble(n["Offset"].InnerText);
		}
	}
}
