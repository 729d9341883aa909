/*
 * Builds a function from four shifted logistic curves 1/(1 + e^(c − t)), with shifts c = 1, 3, −3,
 * −1 and signs +, −, −, +, and differentiates it element by element over a Matrix. Its XML methods
 * wrap only the base Atom data in a type-tagged envelope.
 */
using System;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Functions;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.Functions {

	public class SLOG1 : Atom, Wavelet {

		public static double sqr (double d) { return d * d; }
		public static double qb (double d) { return d * d * d; }

		public Matrix Evaluate (Matrix x) {
			Matrix y = x.MClone();
			for (int i = 0, n = y.data.Length; i < n; ++i) {
				double t = y.data[i];
				// Since 1/(1 + e^(−u)) + 1/(1 + e^(u)) = 1, the terms cancel in pairs at t = 0 and
				// the result is 0.
				y.data[i] = 1 / (1 + Math.Exp (1 - t)) - 1 / (1 + Math.Exp (3 - t))
					- 1 / (1 + Math.Exp (-3 - t)) + 1 / (1 + Math.Exp (-1 - t));
			}
			return y;
		}

		public double DefaultMin { get { return -9; } }
		public double DefaultMax { get { return 9; } }

		public System.Version RequiredVersion { get { return new System.Version (2, 3); } }

		public String Name { get { return "(SLOG1) Superposed Logistic functions"; } }

		public Matrix Differ (Matrix x) {
			Matrix y = x.MClone();
			for (int i = 0, n = y.data.Length; i < n; ++i) {
				double t = y.data[i];
				// Each term's derivative is a/(1 + a)² with a = e^(c − t). val collects these with
				// Evaluate's signs reversed, and the negation at the end restores them.
				double a = Math.Exp (3 - t);
				double val = a / sqr (1 + a);
				a = Math.Exp (-3 - t);
				val += a / sqr (1 + a);
				a = Math.Exp (1 - t);
				val -= a / sqr (1 + a);
				a = Math.Exp (-1 - t);
				val -= a / sqr (1 + a);
				y.data[i] = -val;
			}
			return y;
		}

		public override XmlDocument ToXml () {
			XMLProducer propXml = new XMLProducer (guid, typeof (SLOG1), true);
			propXml.EncloseBaseXML (base.ToXml());
			return propXml.Close();
		}

		public override void FromXml (XmlDocument xml) {
			base.FromXml (XMLProducer.ExtractBaseXML(xml));
		}

	}

}
