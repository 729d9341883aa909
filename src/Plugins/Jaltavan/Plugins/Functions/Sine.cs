/*
 * Evaluates a sine wave entry by entry, and Differ evaluates its cosine derivative. Both write
 * into the data of m.MClone(), so outputs keep m's shape. Only omega is stored: Frequency and
 * Period are computed from it on every read and converted into it on every write. Only
 * AngularVelocity goes into the XML, together with Amplitude, Phase and Offset.
 */
using System;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Functions;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.Functions {
	/// <summary>
	/// Sine wave, y = Amplitude * sin(AngularVelocity * x + Phase) + Offset. Frequency and Period
	/// are other views of the angular velocity: Frequency = AngularVelocity / 2pi and Period =
	/// 1 / Frequency, so setting any of the three sets the other two.
	/// </summary>
	public class Sine : Atom, DifferentiableFunction {
		private double amplitude = 1;
		/// <summary>
		/// Defaults to 1 radian per unit, which gives Frequency ≈ 0.159 and Period 2pi ≈ 6.283.
		/// </summary>
		private double omega = 1;
		private double phase;
		private double offset;

		public double Amplitude { get { return amplitude; } set { amplitude = value; } }
		public double AngularVelocity { get { return omega; } set { omega = value; } }
		public double Frequency { get { return omega / (2 * Math.PI); } set { omega = 2 * Math.PI * value; } }
		/// <summary>
		/// Setting Period to 4 sets omega to 2pi / 4 = pi/2, about 1.571.
		/// </summary>
		public double Period { get { return 2 * Math.PI / omega; } set { omega = 2 * Math.PI / value; } }
		public double Phase { get { return phase; } set { phase = value; } }
		public double Offset { get { return offset; } set { offset = value; } }

		public Matrix Evaluate(Matrix m) {
			Matrix y = m.MClone();
			for (int i = 0; i < y.data.Length; i++)
				y.data[i] = amplitude * Math.Sin(omega * y.data[i] + phase) + offset;
			return y;
		}

		public Matrix Differ(Matrix m) {
			Matrix y = m.MClone();
			for (int i = 0; i < y.data.Length; i++)
				y.data[i] = amplitude * omega * Math.Cos(omega * y.data[i] + phase);
			return y;
		}

		/// <summary>
		/// One whole period, starting at zero.
		/// </summary>
		public double DefaultMin { get { return 0; } }
		/// <summary>
		/// Follows omega, so changing Frequency or Period also changes the default range; Frequency
		/// 0.5 gives 0 to 2.
		/// </summary>
		public double DefaultMax { get { return Period; } }

		public Version RequiredVersion { get { return new Version(3, 0); } }

		public string Name { get { return "Sine"; } }

		public override XmlDocument ToXml() {
			XMLProducer xp = new XMLProducer(guid, typeof(Sine), true);
			xp.EncloseBaseXML(base.ToXml());
			xp.WriteElementString("Amplitude", amplitude);
			xp.WriteElementString("AngularVelocity", omega);
			xp.WriteElementString("Phase", phase);
			xp.WriteElementString("Offset", offset);
			return xp.Close();
		}

		public override void FromXml(XmlDocument xml) {
			base.FromXml(XMLProducer.ExtractBaseXML(xml));
			XmlNode n = XMLProducer.RootNode(xml);
			amplitude = XmlConvert.ToDouble(n["Amplitude"].InnerText);
			omega = XmlConvert.ToDouble(n["AngularVelocity"].InnerText);
			phase = XmlConvert.ToDouble(n["Phase"].InnerText);
			offset = XmlConvert.ToDouble(n["Offset"].InnerText);
		}
	}
}
