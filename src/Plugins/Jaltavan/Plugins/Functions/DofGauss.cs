/*
 * Evaluates x·e^(−x²/2) and its derivative element by element over a Matrix, and saves or restores
 * the object through XML that wraps the base Atom data in an envelope tagged with this type.
 * Evaluate and Differ are independent and keep no state.
 */
using System;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Functions;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.Functions {

	public class DofGauss : Atom, Wavelet {

		public Matrix Evaluate (Matrix x) {
			Matrix y = x.MClone();
			for (int i = 0, n = y.data.Length; i < n; ++i) {
				// Each element x becomes x·e^(−x²/2). For x = 1 that is e^(−0.5) ≈ 0.607, and at
				// the default edge x = 5 it is only about 1.9e-5.
				y.data[i] *= Math.Exp (-y.data[i] * y.data[i] / 2);
			}
			return y;
		}

		public double DefaultMin { get { return -5; } }
		public double DefaultMax { get { return 5; } }

		public System.Version RequiredVersion { get { return new System.Version (2, 3); } }

		public String Name { get { return "Derivative of a Gaussian"; } }

		public Matrix Differ (Matrix x) {
			Matrix y = x.MClone();
			for (int i = 0, n = y.data.Length; i < n; ++i) {
				// Only x squared is needed, so d is computed once. At x = 0 the result is 1.
				double d = y.data[i] * y.data[i];
				y.data[i] = (1 - d) * Math.Exp (d / -2);
			}
			return y;
		}

		public override XmlDocument ToXml () {
			XMLProducer propXml = new XMLProducer (guid, typeof (DofGauss), true);
			propXml.EncloseBaseXML (base.ToXml());
			return propXml.Close();
		}

		public override void FromXml (XmlDocument xml) {
			base.FromXml (XMLProducer.ExtractBaseXML(xml));
		}

	}

}
