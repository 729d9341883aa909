/*
 * Computes t·e^(−t²/2) and its derivative (1 − t²)·e^(−t²/2) element by element over a Matrix.
 * These are the same formulas DofGauss uses, and the object saves or restores itself through XML
 * that wraps only the base Atom data.
 */
using System;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Functions;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.Functions
{
	public class PolyWog1 : Atom, Wavelet
	{

		public static double sqr (double d) { return d * d; }
		public static double qb (double d) { return d * d * d; }

		public Matrix Evaluate (Matrix x) {
			Matrix y = x.MClone();
			for (int i = 0, n = y.data.Length; i < n; ++i) {
				double t = y.data[i];
				y.data[i] = t * Math.Exp (t * t / -2);
			}
			return y;
		}

		public double DefaultMin { get { return -5; } }
		public double DefaultMax { get { return 5; } }

		public System.Version RequiredVersion { get { return new System.Version (2, 3); } }

		public String Name { get { return "Polywog1"; } }

		public Matrix Differ (Matrix x) {
			Matrix y = x.MClone();
			for (int i = 0, n = y.data.Length; i < n; ++i) {
				double t = y.data[i];
				// t is squared in place, so the next line sees only t². At t = 2 it gives (1 −
				// 4)·e^(−2) ≈ −0.406.
				t *= t;
				y.data[i] = (1 - t) * Math.Exp (t / -2);
			}
			return y;
		}

		public override XmlDocument ToXml () {
			XMLProducer propXml = new XMLProducer (guid, typeof (PolyWog1), true);
			propXml.EncloseBaseXML (base.ToXml());
			return propXml.Close();
		}

		public override void FromXml (XmlDocument xml) {
			base.FromXml (XMLProducer.ExtractBaseXML(xml));
		}

	}

}
