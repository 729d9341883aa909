using System;
using System.Xml;
using Jaltavan.Maths;

namespace Jaltavan.Core
{
	/// <summary>
	/// The interpolator class mixes its first input with a second, buffered input.
	/// </summary>
	public class Interpolator : NoInterpolator{

		/// <summary>
		/// Both entries always equal otp[0], because the two inputs are blended feature by feature.
		/// </summary>
		protected int[] inp;
		protected bool interpol = true;

		/// <summary>
		/// Constructor
		/// </summary>
		public Interpolator() : base() {
			// otp[0] is 1 here, as set by the base constructor.
			inp = new int[] { otp[0], otp[0] };
		}
		/// <summary>
		/// Constructor
		/// </summary>
		public Interpolator(InPortRef host) : base(host) {
			inp = new int[]{host.Channels, host.Channels};
		}

		public Interpolator(Matrix m, InPortRef host) : 
			this(host)
		{
			µ = m;
		}

		public bool Interpolate
		{
			get
			{
				return interpol;
			}
			set
			{
				interpol = value;
			}
		}

		#region SignalReciever Members

		/// <summary>
		/// Input holding the container items.
		/// </summary>
		public override int[] Inputs
		{
			get
			{
				return inp;
			}
			set
			{
				// For interpolation to be done in a deterministic way, we need
				// two inputs with same dimensions:
				if (value == null || value.Length != 2 || value[0] <= 0 || value[1] <= 0)
				{
					throw new ArgumentException("Value must be non-null int[] of length 2 and both ints must be positiv.");
				}
				// Only one requested width is taken. With a current width of 3, {5,7} gives 5 and
				// {3,7} gives 7, and both inputs are set to it.
				if (otp[0] != value[0]) // change output since that has changed
				{
					otp[0] =  inp[0] = inp[1] = value[0];
				}
				else if (otp[0] != value[1]) // change output since that has changed
				{
					otp[0] = inp[0] = inp[1] = value[1];
				}
				else
				{
					// Both values already match, so µ stays untouched.
					return;
				}
				sizeµ();
			}
		}

		#endregion

		#region NoInterpolator Members


		/// <summary>
		/// The interpolator holds a transfer to which the output of the nonlinearity is directed.
		/// </summary>
		/// <param name="signal">First signal to blend, second is the output of buffered input.</param>
		public override void SetSignal(params Signal[] signal)
		{
			// At least two signals are required.
			if (signal == null || signal[0] == null || signal[1] == null)
			{
				throw new System.ArgumentNullException("Signal or Signal[1:2]", "Signal and Signal[1:2] must not be null.");
			}
			sIn = signal;
			Signal t;
			// Interpolating gives s0·µ + s1·(1−µ). For example, µ = 0.5, s0 = 2 and s1 = 4 give 3.
			if(interpol) {
				outSig = new Signal[] { signal[0].SClone() };
				Matrix m = outSig[0].Data;
				m.Pointprod(µ);
			}
			else
			{
				// Without interpolation the first signal goes through unscaled and the scaled
				// second signal is added to it.
				outSig = new Signal[] { signal[0] };
			}
			t = signal[1].SClone();
			t.Data.Pointprod( 1.0 - µ);
			outSig[0] += t;
		}

		public override int[] Outputs
		{
			get
			{
				return otp;
			}
			set
			{
				if (value == null || value.Length != 1 || value[0] <= 0)
				{
					throw new ArgumentException("value must be non-null int[] of length one, containing a positiv number.");
				}
				inp[0] = inp[1] = otp[0] = value[0];
				sizeµ();
			}
		}
		#endregion

		#region Atom Members

		/// <summary>
		/// Converts the item into XML-representation
		/// </summary>
		public override XmlDocument ToXml()
		{
			XMLProducer xmlp = new XMLProducer(guid, typeof(Interpolator), true);
			// The base XML already holds Features and µ. Features is written again at this level
			// so FromXml can also set both inputs from it.
			xmlp.EncloseBaseXML(base.ToXml());

			// Store number of features
			xmlp.WriteElementString("Features", XmlConvert.ToString(otp[0]));
			// Is interpolation on or off?
			xmlp.WriteElementString("Interpolate", XmlConvert.ToString(interpol));

			return xmlp.Close();
		}

		public override void FromXml(XmlDocument xml)
		{
			// extract stored values
			base.FromXml(XMLProducer.ExtractBaseXML(xml));
			XmlNode node = XMLProducer.RootNode(xml);
			// Remeber the interpolation-mode
			try
			{
				interpol = XmlConvert.ToBoolean(node.SelectSingleNode("Interpolate").InnerText);
			}
			catch
			{
				Console.Error.WriteLine("Can't see wether Interpolate is on, Interpolate set to false.");
			}
			// Remesber the number of features
			try
			{
				// Keeps both inputs equal to the output width.
				otp[0] = inp[0] = inp[1] = XmlConvert.ToInt32(node.SelectSingleNode("Features").InnerText);
			}
			catch
			{
				Console.Error.WriteLine("Can't finde feature count.");
			}
		}

		#endregion
	}
}
