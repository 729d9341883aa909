/*
 * Backpropagates an incoming error through an attached FunctionLayer whose function is
 * differentiable. The forward input must be supplied through BufferedSignal or InputBuffer before
 * SetSignal. SetSignal takes the derivative at that input and multiplies the error by it. It
 * stores the product as output, the batch-mean gradient, and the derivative as fPrim. Jacobian,
 * JacobianTJacobian and JacobianTErr are built lazily from these and cached until the next
 * SetSignal.
 */
using System;
using System.Collections.Generic;
using Jaltavan;
using Jaltavan.Learning;
using Jaltavan.Maths;
using Jaltavan.Core;
using static Jaltavan.Core.SysLib;
using Jaltavan.Functions;
using System.Xml;
using Jaltavan.Data;

namespace Jaltavan.Plugins
{
	public class FunctionLayerPropagator : Atom, IPlugin, Propagator, NamedItem, SignalReciever, SignalEmitter, Compatiblesque, CompatibleTwo<Atom, ControlSystem>, Attachable<Atom>, RequiresForwardInputBuffer, GradientProvider, FilteredInputBufferProvider, SignalCapacitor, JacobianProvider, JacobianTJacobianProvider, JacobianTErrProvider, WheightArrayProvider, ErrorSensitivityProvider, BatchSizeProvider, RequiresBufferedSignal
	{
		private FunctionLayer flayer;

		Signal input;
		Signal output;
		Signal filterBuffer = new Signal( new Matrix( 1, 1, 1 ) );
		Signal gradient;
		Signal inputBuffer;

		// needed for second order optmization algorithms
		Matrix fPrim;
		Matrix jac;
		Matrix jTj;
		Matrix jTe;

		public FunctionLayerPropagator()
		{
		}

		#region Compatiblesque Members

		public bool IsCompatible(Atom atom, ControlSystem cs)
		{
		// Only differentiable functions qualify, because CalcDiff casts the layer's function to
		// DifferentiableFunction.
		if( atom is FunctionLayer && (((FunctionLayer)atom).Function is DifferentiableFunction) ) return true;
			return false;
		}

		#endregion

		#region Attachable Members

		public void AttachTo( Atom atom )
		{
			flayer = (FunctionLayer)atom;
		}

		public void Detach()
		{
		}

		public Atom BaseAtom
		{
			get { return flayer; }
		}

		#endregion

		#region NamedItem Members

		public string Name
		{
			get
			{
				return "FunctionLayer";
			}
		}

		#endregion

		
		#region SignalReciever Members

		public int[] Inputs
		{
			get
			{
				// Direction is reversed for backpropagation: this object's inputs are the layer's
				// outputs, and its outputs are the layer's inputs.
				return flayer.Outputs;
			}
			set
			{
			}
		}

		public void SetSignal(params Signal[] signal)
		{
			// Clearing the cached data marks all three derived matrices as stale for the new
			// batch.
			jac.data = null; jTj.data = null; jTe.data = null; 
			input = signal[0];
			Signal ds = CalcDiff( inputBuffer );
			Matrix inp = input.Data.MClone();
			fPrim = ds.Data;
			output = new Signal( inp.Pointprod( fPrim ) );
			// Column sums divided by the row count give the per-channel mean of error times
			// derivative; for example, rows [1, 2] and [3, 4] give [2, 3].
			gradient = new Signal( Matrix.Sum( true, output.Data ) / output.Rows );
		}

		#endregion

		protected Signal CalcDiff(Signal inSignal)
		{
			inSignal = inSignal.ShallowClone();
			Matrix dataBuffer = inSignal.Data;
			if (flayer.Biased)
			{
				// The bias is added exactly as in FunctionLayer.Calculate, so the derivative is
				// taken at the same point the forward pass evaluated.
				dataBuffer = dataBuffer + Matrix.Tile(flayer.DataMatrix, dataBuffer.Rows, 1);
			}
			dataBuffer = (flayer.Function as DifferentiableFunction).Differ(dataBuffer);
			inSignal.Data = dataBuffer;
			return inSignal;
		}


		#region SignalCapacitor Members

		public Signal[] GetSignal()
		{
			Signal[] ret = new Signal[1];
			ret[0] = output;
			return ret;
		}

		public int[] Outputs
		{
			get
			{
				return flayer.Inputs;
			}
			set
			{
			}
		}
		#endregion

		#region RequiresForwardInputBuffer Members

		public System.Version RequiredVersion
		{
			get { return new Version( "3.0" ); }
		}		
		
		public Signal InputBuffer
		{
			get
			{
				return inputBuffer;
			}
			set
			{
				inputBuffer = value;
			}
		}

		#endregion

		#region GradientProvider Members

		public Signal Gradient
		{
			get { return gradient; }
		}

		#endregion
		#region FilteredInputBufferProvider Members

		public Signal FilteredInputBuffer
		{
			get { return filterBuffer; }
		}

		#endregion

		#region WheightArrayProvider Members

		public Matrix DataMatrix
		{
			get
			{
				return flayer.DataMatrix;
			}
			set
			{
				flayer.DataMatrix = value;
			}
		}

		#endregion

		#region RequiresBufferedSignal Members

		public Signal[] BufferedSignal
		{
			set
			{
				// Only the first buffered signal is kept; it is the forward input that CalcDiff
				// differentiates at.
				inputBuffer = value[0].ShallowClone();
			}
		}
		#endregion

		public override XmlDocument ToXml()
		{
			XMLProducer xp = new XMLProducer(guid, typeof(FunctionLayerPropagator), true);
			// Only identity and type are written; all working state comes from the attached layer
			// and later signals.
			return xp.Close();
		}

		#region JacobianProvider Members

		public Matrix Jacobian
		{
			get
			{
				if (jac.data != null)
				{
					return jac;
				}
				else if (fPrim.Columns == 1)
				{
					// With a single channel, the derivative column already is the Jacobian, with
					// one entry per sample.
					return jac = fPrim;
				}
				else
				{
					// For c channels, each sample contributes a c × c diagonal block, and the
					// blocks are stacked vertically. For example, a 2 × 3 fPrim gives a 6 × 3
					// Jacobian, with blocks of 9 values copied at offsets 0 and 9.
					jac = new Matrix(fPrim.Rows * fPrim.Columns, fPrim.Columns);
					int len = fPrim.Columns * fPrim.Columns;
					for (int i = 0; i < fPrim.Rows; i++)
					{
						fPrim.MultipleRows(i, 1).Diagonal().data.CopyTo(jac.data, i * len);
					}
					return jac;
				}
			}
		}

		#endregion

		#region JacobianTJacobianProvider Members

		public Matrix JacobianTJacobian
		{
			get
			{
				if (jTj.data != null)
				{
					return jTj;
				}
				else
				{
					// Because every block is diagonal, JᵀJ reduces to a diagonal of per-channel
					// sums of squared derivatives, so the full Jacobian is never built.
					return jTj = fPrim.MClone().Pointprod(fPrim).Sum(true).Diagonal();
				}
			}
		}

		#endregion

		#region JacobianTErrProvider Members

		public Matrix JacobianTErr
		{
			get
			{
				if (jTe.Data != null)
				{
					return jTe;
				}
				// output already holds error times derivative, so its per-channel column sums
				// equal Jᵀe for the diagonal-block Jacobian.
				return jTe = Matrix.Sum(true, output.Data);
			}
		}

		#endregion

		#region WheightArrayProvider Members

		public Matrix WheightArray
		{
			get
			{
				return flayer.DataMatrix;
			}
			set
			{
				flayer.DataMatrix = value;
			}
		}

		#endregion

		#region WheightArrayProvider Members

		public Dim WheightDimensions
		{
			get
			{
				return new Dim(flayer.DataMatrix);
			}
		}

		#endregion

		#region ErrorSensitivityProvider Members

		public Matrix ErrorSensitivity
		{
			get
			{
				// Returns the raw incoming error, before it is scaled by the derivative.
				return input.Data;
			}
		}

		#endregion

		#region BatchSizeProvider Members

		public int BatchSize
		{
			get
			{
				return input.Rows;
			}
		}

		#endregion
	}
}
