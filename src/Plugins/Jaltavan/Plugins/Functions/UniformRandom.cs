using System;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Functions;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.Functions {
	/// <summary>
	/// Uniform noise: each value is drawn afresh from [-Amplitude, Amplitude] whatever the input.
	/// It has no derivative, so it is not offered to learning.
	/// </summary>
	public class UniformRandom : Atom, Function {
		private double amplitude = 1;

		public double Amplitude { get { return amplitude; } set { amplitude = value; } }

		public Matrix Evaluate(Matrix m) {
			Matrix y = new Matrix(m.Rows, m.Columns);
			y.NoiseLevel = amplitude;
			return y.Randomize();
		}

		public double DefaultMin { get { return -1; } }
		public double DefaultMax { get { return 1; } }

		public Version RequiredVersion { get { return new Version(3, 0); } }

		public string Name { get { return "Uniform Random"; } }

		public override XmlDocument ToXml() {
			XMLProducer xp = new XMLProducer(guid, typeof(UniformRandom), true);
			xp.EncloseBaseXML(base.ToXml());
			xp.WriteElementString("Amplitude", amplitude);
			return xp.Close();
		}

		public override void FromXml(XmlDocument xml) {
			base.FromXml(XMLProducer.ExtractBaseXML(xml));
			amplitude = XmlConvert.ToDouble(XMLProducer.RootNode(xml)["Amplitude"].InnerText);
		}
	}
}
