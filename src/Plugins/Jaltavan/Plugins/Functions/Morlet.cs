/*
 * Computes cos(t)·e^(−t²/2) and its derivative element by element over a Matrix, and round-trips
 * through XML that wraps only the base Atom data with a type tag.
 */
using System;
using System.Xml;
using Jaltavan.Functions;
using Jaltavan.Core;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.Functions {

	public class Morlet : Atom, Wavelet {

		public System.Version RequiredVersion { get { return new System.Version (3, 2); } }

		public String Name { get { return "Morlet"; } }

		public Matrix Differ (Matrix m) {
			Matrix dm = m.MClone();
			for (int i = 0, n = dm.data.Length; i < n; ++i) {
				double t = dm.data[i];
				double v = Math.Exp (t * t / -2);
				// Product rule with v as the shared Gaussian factor: cos contributes −sin(t)·v,
				// and the Gaussian's derivative contributes −t·cos(t)·v. At t = 0 both terms are
				// 0.
				dm.data[i] = -Math.Sin (t) * v - t * Math.Cos (t) * v;
			}
			return dm;
		}

		public Matrix Evaluate (Matrix m) {
			Matrix dm = m.MClone();
			for (int i = 0, n = dm.data.Length; i < n; ++i) {
				double t = dm.data[i];
				dm.data[i] = Math.Cos (t) * Math.Exp (t * t / -2);
			}
			return dm;
		}

		public double DefaultMin { get { return -4; } }
		public double DefaultMax { get { return 4; } }

		public override XmlDocument ToXml () {
			XMLProducer propXml = new XMLProducer (guid, typeof (Morlet), true);
			propXml.EncloseBaseXML (base.ToXml());
			return propXml.Close();
		}

		public override void FromXml (XmlDocument xml) {
			base.FromXml (XMLProducer.ExtractBaseXML(xml));
		}

	}

}
