/*
 * Computes (t⁴ − 6t² + 3)·e^(−t²/2) and its derivative element by element over a Matrix, and
 * stores or restores itself through XML that wraps only the base Atom data.
 */
using System;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Functions;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.Functions {

	public class PolyWog3 : Atom, Wavelet {

		public static double sqr (double d) { return d * d; }
		public static double qb (double d) { return d * d * d; }

		public Matrix Evaluate (Matrix x) {
			Matrix y = x.MClone();
			for (int i = 0, n = y.data.Length; i < n; ++i) {
				double t = y.data[i];
				// Squaring in place lets both the polynomial and the exponent use t². At t = 1 the
				// result is (1 − 6 + 3)·e^(−0.5) ≈ −1.213.
				t *= t;
				y.data[i] = (t * t - 6 * t + 3) * Math.Exp (t / -2);
			}
			return y;
		}

		public double DefaultMin { get { return -5; } }
		public double DefaultMax { get { return 5; } }

		public System.Version RequiredVersion { get { return new System.Version (2, 3); } }

		public String Name { get { return "Polywog3"; } }

		public Matrix Differ (Matrix x) {
			Matrix y = x.MClone();
			for (int i = 0, n = y.data.Length; i < n; ++i) {
				double t = y.data[i];
				// Unlike Evaluate, t keeps its original value here because the derivative 10t³ −
				// t⁵ − 15t has odd powers, and a holds t². At t = 1 the result is −6·e^(−0.5) ≈
				// −3.639.
				double a = t * t;
				y.data[i] = (10 * a * t - a * a * t - 15 * t) * Math.Exp (a / -2);
			}
			return y;
		}

		public override XmlDocument ToXml () {
			XMLProducer propXml = new XMLProducer (guid, typeof (PolyWog3), true);
			propXml.EncloseBaseXML (base.ToXml());
			return propXml.Close();
		}

		public override void FromXml (XmlDocument xml) {
			base.FromXml (XMLProducer.ExtractBaseXML(xml));
		}

	}

}
