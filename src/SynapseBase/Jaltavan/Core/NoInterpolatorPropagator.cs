using System.Xml;
using Jaltavan.Maths;
using Jaltavan.Learning;

namespace Jaltavan.Core
{
	/// <summary>
	/// Propagates signals backward through a NoInterpolator.
	/// </summary>
	/// <remarks>Requires a control system that provides buffered signals.</remarks>
	public class NoInterpolatorPropagator : BasicPropagator,
		FeatureSymetric, SignalReciever, 
		SignalEmitter, RequiresBufferedSignal, GradientProvider, FilteredInputBufferProvider,
		FeatureAdaptive, SignalCapacitor
	{
		protected Signal[] sIn;
		protected Signal[] outSig;
		protected Signal[] buffy;
		protected Signal finp;

		protected NoInterpolator target;

		Matrix jacTe;

		/// <summary>
		/// Constructor
		/// </summary>
		public NoInterpolatorPropagator() 
			: base()
		{
		}

		public NoInterpolatorPropagator(NoInterpolator target) :
			base()
		{
			this.target = target;
		}

		#region SignalReciever Members

		/// <summary>
		/// Sets the signal
		/// </summary>
		/// <param name="signal">The signal must be at least one signal, the only signal being the incoming signal.</param>
		public override void SetSignal(params Signal[] signal)
		{
			// The attached target and the buffered signal must both be set before this call.
			sIn = signal;
			jacTe = new Matrix();
			outSig = new Signal[] { signal[0].SClone() };
			// The error is scaled by (1 − µ), the same factor the forward pass applied.
			outSig[0].Data.Pointprod(1.0 - target.DataMatrix);
			// Specify the feedback input
			finp = -buffy[0];

		}

		#endregion

		#region SignalEmitter Members

		public override Signal[] GetSignal()
		{
			return outSig;
		}

		// Ouput sizing is determined by destiniation.
		// Inputsizing is determined by sources.

		#endregion

		#region PropagatorI Members
		public override bool IsCompatible(Atom atom, Learning.ControlSystem cs)
		{
			// A buffered-signal control system is required because SetSignal and JacobianTErr read
			// buffy.
			return cs is Learning.BufferedSignalProvider && atom is NoInterpolator;
		}

		public override void AttachTo(Atom atom)
		{
			// Throws InvalidCastException for any atom that is not a NoInterpolator.
			target = (NoInterpolator)atom;
		}

		public override void Detach()
		{
			// intentionally left blank
		}

		public override Atom BaseAtom
		{
			get { return target; }
		}

		#endregion

		#region Jaltavan.Learning.RequiresBufferedSignal Members

		public Signal[] BufferedSignal
		{
			set
			{
				this.buffy = value;
			}
		}

		#endregion

		#region Jaltavan.Core.FeatureAdaptive Members

		public FeatureDynamics FeatureDynamics
		{
			get
			{
				return FeatureDynamics.Fluid;
			}
		}

		#endregion

		#region GradientProvider Members

		public Signal Gradient
		{
			get
			{
				return sIn[0];
			}
		}

		#endregion

		#region FeedforwardFilter Members

		public Signal FilteredInputBuffer
		{
			get
			{
				return finp;
			}
		}

		#endregion

		#region NameableWheightArrayProvider Members

		public Matrix DataMatrix
		{
			get
			{
				// Reads and writes go through to the target's µ, converted with Diagonal and
				// DiagAsRow. The propagator holds no weights of its own.
				return target.DataMatrix.Diagonal();
			}
			set
			{
				target.DataMatrix = value.DiagAsRow();
			}
		}

		#endregion
		#region Atom Members
		public override XmlDocument ToXml()
		{
			XMLProducer xmlp = new XMLProducer(guid, typeof(NoInterpolatorPropagator), true);
			return xmlp.Close();
		}
		#endregion
		#region MatrixUpdater Members

		public Matrix JacobianTErr
		{
			get {
				// Computed on the first read after each SetSignal and kept until the next
				// SetSignal call.
				if (jacTe.data != null)
				{
					return jacTe;
				} else {
					// Negated buffered input multiplied pointwise with sIn[0].Data.Sum(true).
					return jacTe = (-buffy[0].Data).Pointprod(sIn[0].Data.Sum(true));
				}
			}
		}

		#endregion

		#region Learning.ErrorSensitivityProvider Members

		public Matrix ErrorSensitivity
		{
			get { return sIn[0].Data; }
		}

		#endregion

		#region Learning.WheightArrayProvider Members

		public Matrix WheightArray
		{
			get
			{
				return target.WheightArray;
			}
			set
			{
				target.WheightArray = value;
			}
		}
		#endregion 
		#region WheightArrayProvider Members

		public Dim WheightDimensions
		{
			get { return target.WheightDimensions; }
		}

		#endregion

		#region Learning.MatrixUpdater Members


		public int BatchSize
		{
			// One batch item per row of the incoming error.
			get { return sIn[0].Rows; }
		}

		#endregion
	}
}
