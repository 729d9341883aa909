/*
 * Computes (t³ − 3t)·e^(−t²/2) and its derivative element by element over a Matrix. Its XML
 * methods wrap only the base Atom data in an envelope tagged with this type.
 */
using System;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Functions;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.Functions {

	public class PolyWog2 : Atom, Wavelet {

		public static double sqr (double d) { return d * d; }
		public static double qb (double d) { return d * d * d; }

		public Matrix Evaluate (Matrix x) {
			Matrix y = x.MClone();
			for (int i = 0, n = y.data.Length; i < n; ++i) {
				double t = y.data[i];
				// For t = 1 the polynomial is 1 − 3 = −2, which gives −2·e^(−0.5) ≈ −1.213.
				y.data[i] = (qb (t) - 3 * t) * Math.Exp (t * t / -2);
			}
			return y;
		}

		public double DefaultMin { get { return -5; } }
		public double DefaultMax { get { return 5; } }

		public System.Version RequiredVersion { get { return new System.Version (2, 3); } }

		public String Name { get { return "Polywog2"; } }

		public Matrix Differ (Matrix x) {
			Matrix y = x.MClone();
			for (int i = 0, n = y.data.Length; i < n; ++i) {
				double t = y.data[i];
				// After squaring, t holds x², so 6t − t² − 3 is the product-rule result 3x² − 3 −
				// x(x³ − 3x) written in terms of x². At x = 1 this is 2·e^(−0.5) ≈ 1.213.
				t *= t;
				// At x = 0 this gives -3.
				y.data[i] = (6 * t - t * t - 3) * Math.Exp (t / -2);
			}
			return y;
		}

		public override XmlDocument ToXml () {
			XMLProducer propXml = new XMLProducer (guid, typeof (PolyWog2), true);
			propXml.EncloseBaseXML (base.ToXml());
			return propXml.Close();
		}

		public override void FromXml (XmlDocument xml) {
			base.FromXml (XMLProducer.ExtractBaseXML(xml));
		}

	}

}
