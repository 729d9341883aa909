/*
 * Builds a function from shifted logistic curves 1/(1 + e^(c − t)) weighted +3 at c = −1, −3 at c
 * = 1, −1 at c = −3 and +1 at c = 3, and differentiates it element by element over a Matrix. Its
 * XML methods wrap only the base Atom data.
 */
using System;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Functions;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.Functions {

	public class SLOG2 : Atom, Wavelet {

		public static double sqr (double d) { return d * d; }
		public static double qb (double d) { return d * d * d; }

		public Matrix Evaluate (Matrix x) {
			Matrix y = x.MClone();
			for (int i = 0, n = y.data.Length; i < n; ++i) {
				double t = y.data[i];
				// At t = 0 the result is 3·(0.731 − 0.269) − (0.953 − 0.047) ≈ 0.481. Far out on
				// either side the weights sum to zero, so the values fall toward 0.
				y.data[i] = 3 / (1 + Math.Exp (-1 - t)) - 3 / (1 + Math.Exp (1 - t))
					- 1 / (1 + Math.Exp (-3 - t)) + 1 / (1 + Math.Exp (3 - t));
			}
			return y;
		}

		public double DefaultMin { get { return -9; } }
		public double DefaultMax { get { return 9; } }

		public System.Version RequiredVersion { get { return new System.Version (2, 3); } }

		public String Name { get { return "(SLOG2) Superposed Logistic functions"; } }

		public Matrix Differ (Matrix x) {
			Matrix y = x.MClone();
			for (int i = 0, n = y.data.Length; i < n; ++i) {
				double t = y.data[i];
				// The weights are accumulated with Evaluate's signs reversed and then negated.
				// Because a/(1 + a)² has the same value for shifts c and −c, the terms cancel at t
				// = 0 and the derivative there is 0.
				double a = Math.Exp (-3 - t);
				double val = a / sqr (1 + a);
				a = Math.Exp (3 - t);
				val -= a / sqr (1 + a);
				a = Math.Exp (1 - t);
				val += 3 * a / sqr (1 + a);
				a = Math.Exp (-1 - t);
				val -= 3 * a / sqr (1 + a);
				y.data[i] = -val;
			}
			return y;
		}

		public override XmlDocument ToXml () {
			XMLProducer propXml = new XMLProducer (guid, typeof (SLOG2), true);
			propXml.EncloseBaseXML (base.ToXml());
			return propXml.Close();
		}

		public override void FromXml (XmlDocument xml) {
			base.FromXml (XMLProducer.ExtractBaseXML(xml));
		}

	}

}
