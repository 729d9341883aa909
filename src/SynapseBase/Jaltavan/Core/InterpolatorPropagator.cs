using System.Xml;
using Jaltavan.Maths;
using Jaltavan.Learning;

namespace Jaltavan.Core
{
	public class InterpolatorPropagator : NoInterpolatorPropagator {
	
		public InterpolatorPropagator() : base(){
		}

		/// <summary>
		/// name is only set by this constructor.
		/// </summary>
		public InterpolatorPropagator(Interpolator target) : base(target) {
			name = "Interpolator Propagator";
		}

		#region Methods


		/// <summary>
		/// Sets the signal
		/// </summary>
		/// <param name="signal">The signal must be at least one signal, the only signal being the incoming signal.</param>
		public override void SetSignal(params Signal[] signal)
		{
			sIn = signal;
			// Slot 0 carries the error for the direct input, and slot 1 the error for the buffered
			// input.
			outSig = new Signal[2];
			// Calculate feedback pass
			outSig[1] = signal[0].SClone();
			Matrix m = outSig[1].Data;
			m.Pointprod( 1.0 - target.DataMatrix);
			// Direct signal forward if interpolation is on
			if(((Interpolator)target).Interpolate)
			{
				outSig[0] = signal[0].SClone();
				outSig[0].Data.Pointprod(target.DataMatrix);
				// The derivative of s0·µ + s1·(1−µ) with respect to µ is s0 − s1. This needs two
				// buffered signals.
				finp = buffy[0] - buffy[1];
			}
			else // otherwise shift signal forward unchanged
			{
				outSig[0] = signal[0];
				// Without interpolation the output is s0 + s1·(1−µ), so the derivative is −s1.
				finp = -buffy[1];
			}
		}
		#endregion

		#region PropagatorI Members
		public override bool IsCompatible(Atom atom, Learning.ControlSystem cs)
		{
			return cs is Learning.BufferedSignalProvider && atom is Interpolator;
		}
		#endregion

		#region Atom Members
		public override XmlDocument ToXml()
		{
			XMLProducer xmlp = new XMLProducer(guid, typeof(InterpolatorPropagator), true);
			return xmlp.Close();
		}
		#endregion
	}
}
