/*
 * Computes the rational function t/(t² + 1)² and its derivative element by element over a Matrix,
 * with no exponential factor. It stores or restores itself through XML that wraps only the base
 * Atom data.
 */
using System;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Functions;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.Functions {

	public class RASP1 : Atom, Wavelet {

		public static double sqr (double d) { return d * d; }
		public static double qb (double d) { return d * d * d; }

		public Matrix Evaluate (Matrix x) {
			Matrix y = x.MClone ();
			for (int i = 0, n = y.data.Length; i < n; ++i) {
				double t = y.data[i];
				// Because t² + 1 is at least 1, the denominator never reaches zero. At t = 1 the
				// result is 1/4 = 0.25, and far from 0 the values fall off like 1/t³.
				y.data[i] = t / sqr (t * t + 1);
			}
			return y;
		}

		public double DefaultMin { get { return -5; } }
		public double DefaultMax { get { return 5; } }

		public System.Version RequiredVersion { get { return new System.Version (2, 3); } }

		public String Name { get { return "RASP1"; } }

		public Matrix Differ (Matrix x) {
			Matrix y = x.MClone();
			for (int i = 0, n = y.data.Length; i < n; ++i) {
				double d = y.data[i];
				// Squaring in place means the formula below sees x^2 only. At x = 0 the result is
				// 1.
				d *= d;
				// At x = 1 this gives (1 − 3)/2³ = −0.25.
				y.data[i] = (1 - 3 * d) / qb (d + 1);
			}
			return y;
		}

		public override XmlDocument ToXml () {
			XMLProducer propXml = new XMLProducer (guid, typeof (RASP1), true);
			propXml.EncloseBaseXML (base.ToXml());
			return propXml.Close();
		}

		public override void FromXml (XmlDocument xml) {
			base.FromXml (XMLProducer.ExtractBaseXML(xml));
		}

	}

}
