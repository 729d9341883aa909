using System;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Learning;
using Jaltavan.Data;

namespace Jaltavan.Plugins
{
	/// <summary> Implements the propagator model for a WeightLayer </summary>
	public class WeightLayerPropagator: Atom, Propagator, IPlugin,
		CompatibleTwo<Atom, ControlSystem>, GradientProvider,
		RequiresForwardInputBuffer, FilteredInputBufferProvider,
		JacobianProvider, JacobianTJacobianProvider, JacobianTErrProvider, 
		WheightArrayProvider, ErrorSensitivityProvider, BatchSizeProvider,
		RequiresBufferedSignal
	{
		/// <summary>
		/// Set only by AttachTo; every member that reads the layer needs an attach first, or it
		/// dereferences null.
		/// </summary>
		WeightLayer wlayer; // attached weightlayer
		Signal input, output; // signal storage
		Signal gradient; // the gradient signal (for now, it is just a reference to the input signal)
		Signal inputBuffer;
		Matrix jacobian = new Matrix();
		Matrix jJacobian = new Matrix();
		Matrix jTe = new Matrix();

		/// <summary> Constructor, no particular semantics </summary>
		public WeightLayerPropagator() {}

		/// <summary> Tests for compatibility. Compatible both with itself and all AtomSemantics that we know nothing about. </summary>
		/// <param name="atom"> the atom to test </param>
		public bool IsCompatible(Atom atom, ControlSystem cs) 
		{      
		  // Accepted only when the layer's first output size equals its matrix column count,
		  // because SetSignal multiplies by the transposed matrix.
		  if (atom is WeightLayer)
		  	if ((atom as WeightLayer).Outputs[0]==(atom as WeightLayer).DataMatrix.Columns)
					return true;
			return false;
		}

		/// <summary> Attaches to an atom </summary>
		/// <param name="atom"> the atom to attach to </param>
		public void AttachTo(Atom atom)
		{
			wlayer = (WeightLayer) atom;
		}

		/// <summary> Detaches from the attached atom (ie FORGETS about it!). </summary>
		public void Detach() {}

		/// <value> gives the attached atom </value>
		/// <remarks> the baseatom always persists (ie is readable even after a detach-operation) has been issued </remarks>
		public Atom BaseAtom
		{
			get {return wlayer;}
		}

		/// <value> returns the name of this class </value>
		public string Name 
		{
			get {return "WeightLayer";}
		}

		/// <value> works EXACTLY as the OutputShape property of the attached atom </value>
		public int[] Inputs 
		{
			// Swapped on purpose: the propagator's inputs are the layer's outputs, because the
			// signal flows the other way. The setter ignores the value.
			get {return wlayer.Outputs;}
			set {}
		}

		/// <value> sets the passed signals, one for each input port. </value>
		/// <remarks> the signalsToPorts mapping must be already done. the array length is the the numbers of input ports on the attached atom. </remarks>
		public void SetSignal(params Signal[] signal)
		{
			// invalidating matrices
			jacobian.data = null;
			// Cleared on every new signal so that the Jacobian getters recompute from the new
			// input instead of returning values from the last batch.
			jJacobian.data = null;
			jTe.data = null;

			// input passthrough
		  this.gradient = this.input = signal[0];

			// The propagator runs the layer backwards: the input (row count by output size) times
			// the transposed weights gives row count by input size.
			Matrix transposedMatrix = wlayer.DataMatrix;
			output = new Signal(input.Data*Matrix.TransposeOf(transposedMatrix));
		}

		/// <value> returns the output from this atom as an array of signals, one from eache output port. The array dimension will equals that of the atom.OutputShape </value>
		/// <remarks> the signalsToPorts mapping must be already done </remarks>
		public Signal[] GetSignal()
		{
			Signal[] r = new Signal[1];
			r[0] = output;
			return r;
		}

		/// <value> get the input-signal dimensions, as an array of ints. The array dimension will be the number of input ports </value>
		public int[] Outputs 
		{
			// The propagator's outputs are the layer's inputs; the setter ignores the value.
			get {return wlayer.Inputs;}
			set {}
		}

		/// <value> required version of adaptation system. Always returns 2.0. </value>
		public System.Version RequiredVersion
		{
			get {return new System.Version("2.0");}
		}

		/// <value> get and sets the current forward input buffer for this atom </value>
	  public Signal InputBuffer	{
			get {return inputBuffer;}
			set {inputBuffer = value;}
		}
		/// <value> Gets the gradient </value>
		/// <remarks>experimental, to be work as backpropagation </remarks>
		public Signal Gradient
		{
			get {return gradient;}
		}

		/// <value> returns the input buffer for this atom </value>
		public Signal FilteredInputBuffer
		{
			get {return inputBuffer;}
		}
		
		/// <value> Gets and sets the data matrix for this propagator </value>
		public Matrix DataMatrix
		{
			get {return wlayer.DataMatrix;}
			set {wlayer.DataMatrix = value;}
		}

		/// <value> Sets the input buffer for this layer </value>
		public Signal[] BufferedSignal {
			// Only the first signal is kept, as a shallow clone, so the Jacobian getters read the
			// forward input held here.
			set {inputBuffer = value[0].ShallowClone();}
		}
		/// <summary> Saves this filter to xml </summary>
		public override XmlDocument ToXml()
		{
			XMLProducer x = 
				new XMLProducer(this.guid,typeof(WeightLayerPropagator),true);
			return x.Close(); // close the XML-producer, giving it back as a XmlDocument object
		}

		/// <value> experimental access to jacobian </value>
		public Matrix Jacobian
		{
			get
			{
				if (jacobian.data!=null) return jacobian;

				// The stride is the layer's output count. Each element of the buffer is repeated
				// along the diagonal of a stride by stride block, so a 2x3 buffer with stride 4
				// gives an 8x12 matrix.
				int stride = Inputs[0];
	      // With stride 1 the buffer matrix itself is cached and returned, with no copy.
	      if (stride==1) return jacobian = inputBuffer.Data;

				Matrix m = inputBuffer.Data;
				jacobian = new Matrix(stride*m.Rows,stride*m.Columns);

				for (int i=0; i<m.Rows; i++)
					for (int j=0; j<m.Columns; j++)
					  for (int k=0; k<stride; k++)
					  	jacobian[stride*i+k,stride*j+k] = m[i,j];

				return jacobian;
			}
		}

		/// <value> experimental access to JacobianTJacobian </value>
		public Matrix JacobianTJacobian
		{
			get
			{
				if (jJacobian.data!=null) return jJacobian;

				// This is computed before the stride check, because the expansion works on the
				// product and not on the raw buffer.
				Matrix m = Matrix.TransposeOf(inputBuffer.Data)*inputBuffer.Data;

	      int stride = Inputs[0];
	      if (stride==1) return jJacobian = m;

				// The same block-diagonal expansion as Jacobian: a 3x3 product with stride 2
				// becomes a 6x6 matrix.
				jJacobian = new Matrix(stride*m.Rows,stride*m.Columns);

				for (int i=0; i<m.Rows; i++)
					for (int j=0; j<m.Columns; j++)
					  for (int k=0; k<stride; k++)
					  	jJacobian[stride*i+k,stride*j+k] = m[i,j];

				return jJacobian;
			}
		}

		/// <value> experimental access to JacobianTErr </value>
		public Matrix JacobianTErr
		{
			get
			{
	  		if (jTe.data!=null) return jTe;
				// The buffer transposed times the backward input; the result is cached until the
				// next SetSignal.
				return jTe = Matrix.TransposeOf(inputBuffer.Data)*input.Data;
			}
		}

		/// <value> experimental access to ErrorSensitivity (input signal) </value>
		public Matrix ErrorSensitivity
		{
			get {return input.Data;}
		}

		/// <value> experimental wheight accessor </value>
		public Matrix WheightArray
		{
			get
			{				
				return wlayer.DataMatrix;
			}
			set
			{
				wlayer.DataMatrix = value;
			}
		}

		public Dim WheightDimensions
		{
			get {return new Dim(wlayer.DataMatrix);}
		}

		/// <value> experimental batch size accessor </value>
		public int BatchSize
		{ 
			// The batch size is the row count of the last backward signal, so SetSignal must have
			// run first.
			get {return input.Rows;}
		}
	}
}
