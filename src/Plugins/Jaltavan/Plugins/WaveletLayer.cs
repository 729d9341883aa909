using System;
using System.Xml;
using Jaltavan.Maths;
using Jaltavan.Core;
using Jaltavan.Functions;
using Jaltavan.Learning;

namespace Jaltavan.Plugins {
	public class WaveletLayer : Atom, IPlugin, SignalCapacitor, FeatureAdaptive, Validatable {
		private const string name = "Wavelet Layer";
		private Wavelet mother;
		private bool explode;
		private double[][] m;
		private double[][] d;
		private int[] inputs = new int[1];
		private int[] outputs = new int[1];
		private Signal[] oSig;
	
		    /// <summary>
	    /// Evaluates 
		/// z = (x - m)./d
	    /// </summary>
		public static Matrix Z(Matrix x, Matrix m, Matrix d) {
			return (x - m).DivideBy(d);
		}
		/// <summary>
	    /// Evaluates 
		/// z = (x - m)./d
	    /// </summary>
		public static Matrix Z(Matrix x, double[] m, double[] d) {
			return WaveletLayer.Z(x, new Matrix(m), new Matrix(d));
		}
		
		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public WaveletLayer() {
			// If the library holds several wavelets, the last one found becomes the default
			// mother. If it holds none, mother stays null and Validate reports it.
			foreach(Function f in SysLib.FunctionLib) {
				if(f is Wavelet) {
					mother = (Wavelet)SysLib.FunctionLib.GetNewInstance(f);
				}
			}
			// Inputs is set first, which sizes m and d. Outputs only rebuilds them in explode
			// mode.
			this.Inputs = new int[]{4};
			this.Outputs = new int[]{3};
		}
		
		/// <summary>
		/// Gets the required version of the pulgin.
		/// </summary>
		public System.Version RequiredVersion {
			get {
				return new System.Version(3,2);
			}
		}
		
		/// <summary>
		/// Gets the name of the item.
		/// </summary>
		public string Name {get {return name;}}
		
		/// <summary>
		/// Sets the input signal and evaluates the output signal of the layer.
		/// </summary>
		public void SetSignal(params Signal[] signal) {
			Matrix outputWheights; 
			int i;
			Matrix data = signal[0].Data;
			if(explode) {
				if(outputs[0] == 1) {
					// With a single output, only row 0 of m and d is used, and the input columns
					// are multiplied into one column.
					data = mother.Evaluate(WaveletLayer.Z(data, m[0], d[0]));
					if(data.Columns > 1)
						data = data.Prod(false);
				} else {
					outputWheights = new Matrix(data.Rows, outputs[0]);
					if(data.Columns > 1) {
						for(i=0; i<outputWheights.Columns; ++i) {
							// Output column i is the product of the wavelet over all input
							// columns. This uses translation row i and scale row i, so m and d
							// need at least outputs[0] rows.
							outputWheights[0, -1, i, 1] = 	mother.Evaluate(WaveletLayer.Z(data, m[i], d[i])).Prod(false);
						}
					} else {
						for(i=0; i<outputWheights.Columns; ++i) {
							outputWheights[0, -1, i, 1] = 	mother.Evaluate(WaveletLayer.Z(data, m[i], d[i]));
						}
					}
					data = outputWheights;
				}
			} else {
				data = mother.Evaluate(WaveletLayer.Z(data, m[0], d[0]));
			}
			// The output keeps the input signal's other properties and replaces only its data.
			Signal os = signal[0].ShallowClone();
			os.Data = data;
			oSig = new Signal[]{os};
		}
		
		
		/// <summary>
		/// Inputs this instance
		/// </summary>
		public int[] Inputs {
			set {
				// The old value is read before the assignment, so the arrays are rebuilt and
				// re-randomized only when the input count actually changes. In explode mode
				// InitializeMD also reads outputs[0], so the output count must already be set.
				if(inputs[0] != (inputs[0] = value[0]))
					InitializeMD();
			}
			get {
				return inputs;
			}
		}
		
		private void InitializeMD() {
			Matrix mm, md;
			if(!explode) {
				mm = new Matrix(1, inputs[0]);
				md = new Matrix(1, inputs[0]);
			} else {
				mm = new Matrix(outputs[0], inputs[0]);
				md = new Matrix(outputs[0], inputs[0]);
			}
			this.m = mm.ToJaggedArray();
			this.d = md.ToJaggedArray();
			this.ResetInputs();
		}
		
		
		
		/// <summary>
	/// Gets the the signal data. 
	/// </summary>
		public Signal[] GetSignal() {
			return oSig;	
		}
		
		/// <summary>
		/// Outputs this instance
		/// </summary>
		public int[] Outputs {
			set {
				if(explode) {
					// Rebuilds m and d as outputs x inputs only on a real change. Setting the same
					// count again keeps the trained values.
					if(outputs[0] != (outputs[0] = value[0])) {
						Matrix mm = new Matrix(outputs[0], inputs[0]);
						Matrix md = new Matrix(outputs[0], inputs[0]);
						m = mm.ToJaggedArray();
						d = md.ToJaggedArray();
						this.ResetOutputs();
					}
				} else {
					// Outside explode mode the layer maps each input to one output, so the output
					// count is the input count.
					this.Inputs = value;
				}
			} 
			get {
				if(!explode)
					return inputs;
				else
					return outputs;
			}
		}
		
		/// <summary>
		/// Simulates the multi dimentional.
		/// </summary>
		public bool SimulateMultiDimentional {
			get {
				return explode;
			}
			set {
				// Same pattern as Inputs: m and d are rebuilt only when the mode really flips. The
				// new shape depends on the new mode: 1 x inputs when off, outputs x inputs when
				// on.
				if(explode != (explode = value)) {
					InitializeMD();
				}
			}
		}
		
		/// <summary>
		/// Gets/sets mother wavelet of the layer. .
		/// </summary>
		public Wavelet MotherWavelet {
			get {
				return mother;
			}
			set {
				mother = value;
			}
		}
		
		
		/// <summary>
		/// Translatations this instance.
		/// </summary>
		public double[][] Translatation {
			get {
				return m;
			}
			set {
				m = value;
			}
		}
		
		/// <summary>
		/// Scales the translatation of this instance.
		/// </summary>
		public double[][] Scale {
			get {
				return d;
			}
			set {
				d = value;
			}
		}
		
		
		/// <summary>
		/// Gets/sets a matrix containing the translation and scale data of the layer.
		/// </summary>
		public Matrix DataMatrix {
			get {
				// The layout is all translation rows first, then all scale rows. For example, with
				// 3 rows of 4 inputs the result is 6 x 4, and scale row 0 starts at flat offset
				// 3*4 = 12. JacobianTErr uses the same layout, so the two line up element for
				// element.
				Matrix md = new Matrix(2*d.Length, d[0].Length);
				for (int i = 0; i < d.Length; i++){
					m[i].CopyTo(md.data, i*d[0].Length);
				}
				for (int i = 0; i < d.Length; i++){
					d[i].CopyTo(md.data, (i+d.Length)*d[0].Length);
				}
				
				return md;
			}
			set {
				for (int i = 0; i < m.Length; i++){
					// Expects a matrix in the layout the getter produces, with at least
					// 2*rows*columns elements.
					Array.Copy(value.data, i*m[i].Length, m[i], 0, m[i].Length);
				}
				for (int i = 0; i < d.Length; i++){
					Array.Copy(value.data, (i+d.Length)*d[i].Length, d[i], 0, d[i].Length);
				}
			}
		}
		
		
		/// <summary>
	/// Gets feature dynamics of the plugin.
	/// </summary>
		public FeatureDynamics FeatureDynamics {
			get {
				return  FeatureDynamics.Input | 
						FeatureDynamics.Output | 
						FeatureDynamics.Plugin;
			}
		}
		
		/// <summary>
	/// Validates the signal capacitor.
	/// </summary>
		public bool Validate() {
			if(this.mother == null) {
				OnErrorDetected("Validation","Mother wavelet  not set.", ErrorAlert.SevereWarning, ErrorReportStyle.Log);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Resets the atom.
		/// </summary>
		public override void Reset() {
			base.Reset();
			this.ResetInputs();
			this.ResetOutputs();
		}

		private void ResetInputs() {
			// Scales start near c = 1.2 plus noise of level 0.1.
			double c = 1.2;
			for (int i = 0; i < d.Length; i++){
				Matrix dm = new Matrix( d[i]);
				dm.NoiseLevel = 0.1;
				dm.Randomize();
				dm.Plus(new Matrix(dm.Rows, dm.Columns, c));
			}
			for (int i = 0; i < m.Length; i++){
				Matrix mm = new Matrix(m[i]);
				// Translation rows are spread symmetrically around zero in steps of c/3 = 0.4. For
				// example, with 3 rows the offsets are -0.4, 0 and 0.4.
				mm.Randomize().Plus((i+0.5-m.Length/2.0)*c/3);
			}
		}
		private void ResetOutputs() {
			ResetInputs();
		}
		
		/// <summary>
		/// Converts to XML.
		/// </summary>
		public override XmlDocument ToXml() {
			XMLProducer xmlhandle = new XMLProducer(this.guid, typeof(WaveletLayer), true);
			xmlhandle.EncloseBaseXML(base.ToXml());
			xmlhandle.WriteElementString("Explode", this.explode.ToString());
			xmlhandle.WriteElementString("Inputs", this.Inputs[0].ToString());
			xmlhandle.WriteElementString("Outputs", this.Outputs[0].ToString());
			xmlhandle.WriteElementMatrix("Translation", new Matrix(this.Translatation));
			xmlhandle.WriteElementMatrix("Scale", new Matrix(this.Scale));
			xmlhandle.EnclosePlugin(MotherWavelet, "Mother");
			return xmlhandle.Close();
		} 
		
		/// <summary>
		/// Froms the XML.
		/// </summary>
		public override void FromXml(XmlDocument xml) {
			string state = "loading base";
			try {
				base.FromXml(XMLProducer.ExtractBaseXML(xml));
			} catch {	
				this.OnErrorDetected("XML Error", "Error occured while " +state+"from XML.", ErrorAlert.Warning,  ErrorReportStyle.Verbose);
			}
			try {
				XmlNode xn = XMLProducer.RootNode(xml);
				try {
					state = "multi dim";
					// The fields are assigned directly rather than through the properties, so the
					// change checks do not call InitializeMD and re-randomize over the loaded
					// translation and scale.
					this.explode = bool.Parse(xn["Explode"].InnerText);
					state = "Inputs";
					this.inputs = new int[]{int.Parse(xn["Inputs"].InnerText)};
					state = "Outputs";
					this.outputs = new int[]{int.Parse(xn["Outputs"].InnerText)};
					state = "Translation";
					// The loaded matrices replace m and d as they stand. Their shapes are not
					// checked against the loaded input and output counts.
					this.Translatation = XMLProducer.ParseMatrix(xn["Translation"]).ToJaggedArray();
					state = "Scale";
					this.Scale = XMLProducer.ParseMatrix(xn["Scale"]).ToJaggedArray();
					state = "Mother wavelet";
					MotherWavelet = XMLProducer.GetLoadedPlugin<Wavelet>(xn["Mother"]);
					
				} catch {
					// Only a failure while loading the mother wavelet is severe. The other fields
					// keep whatever values they had before the failing step.
					this.OnErrorDetected("XML Error", "Error occured while parsing " +state+"from XML.", state=="Mother wavelet"?ErrorAlert.SevereWarning:ErrorAlert.Warning,  ErrorReportStyle.Verbose);
				}
			} catch {
				this.OnErrorDetected("XML Error", "Can't find XML", ErrorAlert.SevereWarning,  ErrorReportStyle.Verbose);
			}
		}
	} // Class
	
	public class WaveletLayerProp : Atom, IPlugin, Propagator, CompatibleTwo<Atom, ControlSystem>, RequiresBufferedSignal, GradientProvider, FilteredInputBufferProvider, JacobianTErrProvider, WheightArrayProvider, BatchSizeProvider, ErrorSensitivityProvider {
		private Signal sIn;
		private Signal sOut;
		private Signal[] buffer;
		private WaveletLayer host;
		private static string name = "Wavelet Layer Propagator";
		private Matrix[] dm;
		private Matrix[] dd;
		
		/// <summary>
	/// Gets the required version of the pulgin.
	/// </summary>
		public System.Version RequiredVersion {
			get {
				return new System.Version(3,2);
			}
		}
		
		/// <summary>
		/// Gets the name of the item.
		/// </summary>
		public string Name {get {return name;}}
		
		/// <summary>
		/// Gets the atom this propagator is attached to.
		/// </summary>
		public Atom BaseAtom {
			get {
				return host;
			}
		}
		
		/// <summary>
		/// Sets the error signal and computes the propagated signal and the gradients
		/// of translation and scale.
		/// </summary>
		public void SetSignal(params Signal[] signal) {
			sIn = signal[0];
			double[][] m = host.Translatation; 
			double[][] d = host.Scale;
			dm = new Matrix[m.Length];
			dd = new Matrix[d.Length];
			Matrix data 	= sIn.Data;
			// The mother wavelet must implement DifferentiableFunction, or this cast throws.
			DifferentiableFunction mw = (DifferentiableFunction)host.MotherWavelet;
			bool explode = host.SimulateMultiDimentional;
			// BufferedSignal must be set to the host's inputs from the forward pass before this is
			// called. Otherwise buffer is null.
			Matrix inputData = buffer[0].Data;
			if(explode) {
				Matrix sum = new Matrix();
				for(int i=0; i<data.Columns; ++i) {
					Matrix z = WaveletLayer.Z(inputData, m[i], d[i]);
					Matrix diff = mw.Differ(z);
					if(diff.Columns > 1) {
						Matrix eval = ((Function)mw).Evaluate(z);
						for(int j=0; j<diff.Columns; ++j) {
							// Product rule for the multi-dimensional wavelet. The derivative in
							// column j is multiplied by the wavelet values of every other column
							// k.
							Matrix Ej = diff[0, -1, j, 1];
							for(int k=0; k<diff.Columns; ++k) {
								if(k!=j) {
									Ej.Pointprod(eval[0, -1, k, 1]);
								}
							}
							diff[0, -1, j, 1] = Ej;
						}
					}
					// With a single error column that column is reused for every row i. Otherwise
					// row i takes its own error column i.
					Matrix diffData = diff.Pointprod(data.Columns == 1?data : data[0, -1, i, 1]);
					// dz/dm = -1/d, so this is the translation gradient for row i.
					Matrix grad1 = - diffData.DivideBy(new Matrix(d[i])) ;
					if(sum.data == null) {
						sum = diffData.MClone();
					} else {
						sum.Plus(diffData);
					}
					// dz/dd = -z/d and diffData already holds the 1/d, so this is the scale gradient.
					Matrix grad2 = -diffData.Pointprod(z);
					// Gradients are summed over the batch rows, leaving one row per translation or
					// scale row. A batch of one row is used as it is.
					dm[i] = grad1.Rows==1?grad1:grad1.Sum(true);
					dd[i] = grad2.Rows==1?grad2:grad2.Sum(true);
				}
				sOut = new Signal(sum);
			} else {
				Matrix z = WaveletLayer.Z(inputData, m[0], d[0]);
				Matrix diff = data.Pointprod(mw.Differ(z));
				// The signal passed back is the error times the wavelet derivative, divided by d
				// (dz/dx = 1/d).
				sOut = new Signal(diff.DivideBy(new Matrix(d[0])));
				Matrix grad1 = -diff;
				Matrix grad2 = -diff.MClone().Pointprod(z);
				dm[0] = grad1.Rows==1?grad1:grad1.Sum(true);
				dd[0] = grad2.Rows==1?grad2:grad2.Sum(true);
			}
		}
		
		
		/// <summary>
		/// Inputs this instance
		/// </summary>
		public int[] Inputs {
			// The propagator runs backwards, so its inputs are the host's outputs and its outputs
			// are the host's inputs.
			get { return host.Outputs; }
			set {}
		}
		
		/// <summary>
	/// Gets the the signal data. 
	/// </summary>
		public Signal[] GetSignal() { return new Signal[] {sOut}; }
		
		/// <summary>
		/// Outputs this instance
		/// </summary>
		public int[] Outputs {
			set {}
			get {
				return host.Inputs;
			}
		}
		
		/// <summary>
      /// Determines whether this instance is compatible with the specified control system.
    	/// </summary>
		public bool IsCompatible(Atom cand1, ControlSystem cand2) {
			// Only the atom type is checked. The control system is ignored.
			return cand1 is WaveletLayer;
		}
		
		/// <summary>
		/// Attach this propagator to specific host.
		/// </summary>
		/// <param name="host">The host.</param>
		public void AttachTo(Atom host) {
			this.host = (WaveletLayer) host;
		}
		
		/// <summary>
		/// Detaches this instance.
		/// </summary>
		public void Detach() {
			this.host = null;
		}
		
		/// <summary>
		/// Sets the buffered signal, i.e. the inputs of the host layer.
		/// </summary>
		public Signal[] BufferedSignal {
			set {
				buffer = value;
			}
		}
		
		/// <summary>
	/// Return m's gradient in respect to the preceeding signalCapacitor.
	/// </summary>
		public Signal Gradient {
			get {
				return sIn;
			}
		}
		
		/// <summary>
	/// Gets the filtered input buffer; not supported by this propagator.
	/// </summary>
		public Signal FilteredInputBuffer {
			// Always throws, because this propagator keeps no filtered input buffer.
			get { throw new Exception("The method or operation is not implemented."); }
		}

		/// <summary>
		/// Gets or sets the data matrix.
		/// </summary>
		public Matrix DataMatrix {
			get {
				return host.DataMatrix;
			}
			set {
				host.DataMatrix = value;
			}
		}
		
		
		/// <summary>
	/// Gets the derivative of the error function multiplied with the transpose 
    ///  of the jacobian matrix. JT*err
	/// </summary>
		public Matrix JacobianTErr {
			get {
				// The sizes come from the last SetSignal call, so this is only valid after a
				// backward pass.
				Matrix Ans= new Matrix(2*dm.Length, dm[0].Columns);
				for(int i = 0; i < dm.Length; ++i) {
					dm[i].CopyTo(Ans.data, i*dm[0].Columns);
				}
				for(int i = 0; i < dd.Length; ++i) {
					dd[i].CopyTo(Ans.data, (i+dd.Length)*dd[0].Columns);
				}
				return Ans;
			}		
		}
		
		
		
		/// <summary>
	/// Gets or sets the weight array of the underlying atom.
	/// </summary>
		public Matrix WheightArray {
			set {host.DataMatrix=value;}
			get {return host.DataMatrix;}
		}
		
		/// <summary>
	/// Gets the dimensions of the wheight vector.
	/// </summary>
		public Dim WheightDimensions { get {return new Dim( 2*dm.Length, dm[0].Columns);} }

		/// <summary>
		/// Gets batch size.
		/// </summary>
		public int BatchSize { 
			get {return sIn.Rows;}
		}
		
		
		/// <summary>
		/// Gets the error sensitivity matrix.
		/// </summary>
		public Matrix ErrorSensitivity { get { return sIn.Data; } }
		
		
		/// <summary>
		/// Converts to XML.
		/// </summary>
		public override XmlDocument ToXml() {
			XMLProducer xmlhandle = new XMLProducer(this.guid, typeof(WaveletLayerProp), true);
			xmlhandle.EncloseBaseXML(base.ToXml());
			return xmlhandle.Close();
		}
		
		/// <summary>
		/// Froms the XML.
		/// </summary>
		public override void FromXml(System.Xml.XmlDocument xml) {
			try {
				base.FromXml(XMLProducer.ExtractBaseXML(xml));
			} catch {
				Console.WriteLine("Can't load base class XML. Sorry.");
			}
		}
	}

}
