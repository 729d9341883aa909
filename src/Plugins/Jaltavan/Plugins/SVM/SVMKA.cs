using System;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Learning;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.SVM
{
	/// <summary>
	/// Summary description for SVMKA.
	/// </summary>
	public class SVMKA : Atom, SignalEmitter, SignalReciever, IPlugin, NamedItem, FeatureAdaptive, RequireEpochInfo
	{
        #region Properties

        /// <summary>
        /// Limits the support vectors to use.
        /// </summary>
        public bool LimitSV
        {
            get { return this.limitSV; }
            set { this.limitSV = value; }
        }

		private int supportVectorLimit=-1;
        /// <summary>
        /// The limit on support vectors to use when limitSV is set to true. This limit is applied to the start vectors.
        /// </summary>
        public int SupportVectorLimit
        {
            get { return this.supportVectorLimit; }
            set { this.supportVectorLimit = value; }
        }

		private float cutoff=0.1f;
        /// <summary>
        /// A cutoff for output
        /// </summary>
        public float Cutoff
        {
            get { return this.cutoff; }
            set { this.cutoff = value; }
        }

        #endregion

        #region Parameters

        /// <summary>
        /// The library for the computational kernel.
        /// </summary>
        public static BasicLibrary<SVMKernel> KernelLibrary;
        float[] alphas;
		bool limitSV=false; 
		float pTresh;
		private SVMKernel kernel;
		bool initialized=false;
		internal SVMSet theSet;
		Signal outSignal;
		SetType currentSetType;

		/// <summary>
		/// Inputs and outputs of the network.
		/// </summary>
		protected int inFeatures=2, refFeatures=2;

		#endregion

		#region Constructors & inits

		/// <summary>
		/// Constructor for the SVM Support Vector Machine.
		/// </summary>
		public SVMKA()
		{
			// The shared static library is rebuilt by every constructor; KMOD is the default
			// kernel.
			KernelLibrary = new BasicLibrary<SVMKernel>(TypeHolder.GetTypes(typeof(SVMKernel)), typeof(KMODKernel).FullName);
            kernel = KernelLibrary.GetDefault();

            foreach (SVMKernel cKernel in KernelLibrary)
            {
                // Registers each kernel type once, without duplicates, so saved kernels can be
                // restored by type.
                if (!TypeHolder.LoadedTypes.Contains(cKernel.GetType()))
                {
                    TypeHolder.LoadedTypes.Add(cKernel.GetType());
                }
            }
		}

        /// <summary>
        /// This is the classification plane for the machine.
        /// </summary>
        public float PTresh
        {
            get { return this.pTresh; }
            set { this.pTresh = value; }
        }

        /// <summary>
        /// The chosen kernel for the machine.
        /// </summary>
        public SVMKernel Kernel
        {
            get { return this.kernel; }
            set { this.kernel = value; }
        }

        /// <summary>
        /// The biases assigned to the training samples.
        /// </summary>
        public float[] Alphas
        {
            get { return alphas; }
            set { alphas = value; }
        }

	
		/// <summary>
		/// Initializes the SVM.
		/// </summary>
		/// <param name="data">The data to initialize.</param>
		/// <param name="reference">The reference/desired values to initialize.</param>
		public void Init(Signal data, Signal reference)
		{
			// svlim is the number of leading rows turned into samples and alphas; with limitSV off
			// it is every row. A limit of zero, negative or above the row count is rewritten to
			// the row count, so the property value changes here.
			int svlim = data.Rows;
			if(limitSV)
			{
				if(supportVectorLimit <= 0 || supportVectorLimit>data.Rows)
					supportVectorLimit = data.Rows;
				svlim = supportVectorLimit;
			}

			// A single reference column is expanded to two columns by ProcessDesired on a clone,
			// so the caller's signal keeps its one column. Only column 0 is read below in either
			// case.
			if(reference.Columns == 1)
				reference = ProcessDesired(reference.SClone());

			theSet = new SVMSet(data.Columns);
			alphas = new float[svlim];

			for(int i=0; i<svlim; i++)
			{
				float[] vals = new float[data.Columns];
				for(int j=0; j<data.Columns; j++)
				{
					vals[j] = (float)data.Data[i, j];
				}
				// Sign convention: a positive first reference column gives class -1, otherwise +1.
				// With ProcessDesired, an input of -0.5 becomes (1, -1) and so class -1; an input
				// of 0 becomes (-1, 1) and class +1.
				int theClass = (reference.Data[i, 0] > 0? -1 : 1);
				
				SVMSample s = new SVMSample(vals, theClass);
				theSet.addInstance(s);
				// Every sample starts with weight 1, so before any update all rows count equally
				// in classify.
				alphas[i] = 1f;
			}
			pTresh = 0f;

			// Only a training set marks the machine initialized; on any other set type SetSignal
			// calls Init again on every signal and rebuilds the sample set from that data.
			if(currentSetType == SetType.Training)
				initialized = true;

			pTresh = 0f;
		}

		private Signal ProcessDesired(Signal reference)
		{
			// Two-column encoding: a negative value gives (1, -1), zero or positive gives (-1, 1).
			// This matches the pair Classify writes for classes -1 and +1.
			Matrix outd = new Matrix(reference.Rows, 2);
			for(int i=0; i<reference.Rows; i++)
			{
				outd[i,0]= (reference.Data[i,0] < 0?1:-1);
				outd[i,1]= (reference.Data[i,0] < 0?-1:1);
			}
			// The matrix is swapped on the passed signal, which Init always hands in as a clone.
			reference.Data = outd;
			return reference;
		}

		/// <summary>
		/// Resets the SVM.
		/// </summary>
		public override void Reset()
		{
			// Only the flag is cleared; samples and alphas stay until the next SetSignal rebuilds
			// them through Init.
			initialized = false;
		}

        /// <summary>
        /// Performes classification on the provided vector.
        /// </summary>
		/// <param name="input">The data to compute classification.</param>
        public virtual Matrix Classify(Matrix input)
        {
			// Each input row yields one two-column row: class -1 writes (1, -1), class +1 writes
			// (-1, 1). A decision value of exactly 0 counts as +1.
			Matrix v = new Matrix(input.Rows, 2);

            for (int j = 0; j < input.Rows; j++)
			{
				float iclassfield;
                
				iclassfield = 0f;

				float[] data = new float[input.Columns];
				for(int i=0; i<input.Columns; i++)
					data[i] = (float)input[j, i];
						
				// The class field of the query is not read by classify, so 1 is only a placeholder
				// label.
				SVMSample query = new SVMSample(data, 1);
				
				iclassfield = classify(query);
				int iclass = iclassfield < 0?-1:1;

				v[j, 0] = (iclass == -1?1:-1);
				v[j, 1] = (iclass == -1?-1:1);
			}
			return v;
        }

		/// <summary>
		/// Decision value is the sum of alpha_i * y_i * K(x, x_i) over stored samples, minus
		/// pTresh. Alphas must hold at least theSet.Samples entries or indexing fails.
		/// </summary>
		private float classify(SVMSample inst)
		{
			float iclassfield=0;
			
			for(int i=0; i<theSet.Samples; i++)
			{
				// Zero alphas are skipped so only support vectors pay the kernel cost.
				if(alphas[i] != 0f)
				{
					SVMSample cInst = theSet[i];
					iclassfield +=alphas[i] * cInst.ClassField * kernel.Evalute(inst, cInst);
				}
			}

			return iclassfield-pTresh;
		}
        
		/// <summary>
		/// Gets the actual class of a system based on the provided signal.
		/// </summary>
		/// <param name="d">The desired Signal.</param>
		/// <returns>Detected class.</returns>
        public double GetClass(Matrix d)
        {
			if (d.Columns == 1)
			{
				// For two columns the class is -1 when the first value is above the second,
				// matching the Classify encoding of (1, -1) or (-1, 1).
				return (d[0] < 0?-1:1); 
			}
			else if(d.Columns == 2)
			{
				return (d[0] > d[1]?-1:1); 
			}
			else
				throw new ArgumentException("Desired signal must have 1 or 2 features");
        }

		#endregion

        #region Model implementation
        /// <summary>
        /// Gets an array of signals representing out[ut].
        /// </summary>
        /// <returns>Signals representing output.</returns>
        public Signal[] GetSignal()
        {
            Signal[] outs = new Signal[1];
            outs[0] = outSignal;
            return outs;
        }

        /// <summary>
        /// The output feature setup for this network.
        /// This specifies the number of features out at position i and is
        /// used for all output channels.
        /// </summary>
        public virtual int[] Outputs
        {
            set { }

            get
            {
                int[] features = new int[1];
                features[0] = 2; // two features are always returned for each column.
                return features;
            }
        }

        /// <summary>
        /// Sets the size of the input features in the network. If the inputs are
        /// known this is the only thing that needs to be implemented.
        /// </summary>
        public int[] Inputs // IT'S IMPORTANT THIS IS CORRECT
        {
            get
            {
                int[] inVals = new int[2];
                inVals[0] = inFeatures;
                inVals[1] = refFeatures;

                return inVals;
            }
            set
            {
                if (inFeatures != value[0] )
                {
					inFeatures = value[0];
					// A width change throws away the stored samples and forces Init on the next
					// signal so the sample width matches the inputs.
					theSet = new SVMSet(inFeatures);
                    initialized = false;
                }
				// An out-of-range reference width is reported and ignored; refFeatures keeps its
				// previous value.
				if(value[1] > 2 || value[1]<1)
				{
					OnErrorDetected("Features", "Reference features must be 1 or 2 in length", ErrorAlert.Critical, ErrorReportStyle.AsError);
					return;
				}

				if ( refFeatures != value[1] )
				{
					refFeatures = value[1];
					initialized = false;
				}
            }
        }

        /// <summary>
        /// Sets the input values for the SVM to calculate. The SVM is initialized
        /// with the data and reference signals if it is not yet initialized.
        /// </summary>
        /// <param name="signal">The values to set the SVM to.</param>
        public void SetSignal(params Signal[] signal)
        {
            // The clone receives the class output, so the incoming signal is left unchanged.
            Signal data = signal[0].SClone();

			// Init runs on the first signal after a reset or a width change, so the sample set
			// comes from that first batch; signal[1] must be the reference.
			if(!initialized)
				Init(signal[0], signal[1]);

			data.Data = Classify(data.Data);
			
			outSignal = data;
		}

		#endregion

		#region Implements Requireable
		/// <summary>
		/// Every Plugin have a required version.
		/// </summary>
		public Version RequiredVersion
		{
			get
			{
				return new Version(3,3);
			}
		}
		#endregion

		#region Implements IPlugin
		/// <summary>
		/// Plugins have names.
		/// </summary>
		public string Name
		{
			get
			{
				return "SVM-KA";
			}
		}
		#endregion
        
		#region XML Serialization

		/// <summary>
		/// Converts the netowrk to it's corresponding XML representation.
		/// </summary>
		/// <returns>Z1 network in XML format.</returns>
		public override XmlDocument ToXml()
		{

			XMLProducer xprod = new XMLProducer(this.guid, typeof(SVMKA), true);
			xprod.EnclosePlugin(kernel, "Kernel");
	    	
			xprod.WriteElementString("Initialized", XmlConvert.ToString(initialized));
			xprod.WriteElementString("Inputs", XmlConvert.ToString(Inputs[0]));
			xprod.WriteElementString("Outputs", XmlConvert.ToString(Inputs[1]));
            
			// An uninitialized machine writes only kernel, flags and sizes; FromXml stops at the
			// same point.
			if(!initialized)
				return xprod.Close();

			// Construct Alpha-node
			xprod.WriteStartElement("Alphas");

			XmlNode alphaN;
			// Alphas are widened to double because the matrix serializer works on double arrays.
			double[] dAlphas = new double[alphas.Length];
			Array.Copy(alphas, dAlphas, alphas.Length);
	        
			if( (alphaN = Jaltavan.Data.MatrixSerializer.ToXml(new Matrix(dAlphas.Length, 1, dAlphas, false), true).SelectSingleNode("/*")) != null)
				xprod.WriteRaw(alphaN.OuterXml);
	        
			xprod.WriteEndElement();
	        
			xprod.EnclosePlugin(theSet, "SVMSet");
            
			xprod.WriteElementString("PlaneTreshold", XmlConvert.ToString(PTresh));
			xprod.WriteElementString("Cutoff", XmlConvert.ToString(cutoff));
			xprod.WriteElementString("LimitSupportVectors", XmlConvert.ToString(limitSV));
			xprod.WriteElementString("SupportVectorLimit", XmlConvert.ToString(supportVectorLimit));

			xprod.EncloseBaseXML(base.ToXml());
			return xprod.Close();
		}

		/// <summary>
		/// Reads all available member values from the xml node.
		/// </summary>
		/// <param name="xml"></param>
        public override void FromXml(XmlDocument xml)
        {
			XmlNode root = XMLProducer.RootNode(xml);

			try
			{
				// A missing or unreadable kernel falls back to KMOD so the machine can still
				// classify.
				kernel = XMLProducer.GetLoadedPlugin<SVMKernel>(root.SelectSingleNode("Kernel"), new ReportErrorEventHandler(OnErrorDetected));
				if(kernel == null)
					throw new Exception();
			}
			catch
			{
				OnErrorDetected("XML Error.", "Could not load kernel. Setting standard KMOD", ErrorAlert.Notice, ErrorReportStyle.WriteToReport);
				kernel = new KMODKernel();
			}

			try
			{
				inFeatures = XmlConvert.ToInt32(root.SelectSingleNode("Inputs").InnerText);
				refFeatures = XmlConvert.ToInt32(root.SelectSingleNode("Outputs").InnerText);
			}
			catch {}

			// No try here: a missing Initialized element throws out of FromXml.
			initialized = XmlConvert.ToBoolean(root.SelectSingleNode("Initialized").InnerText);

			if(!initialized)
				return;

			// Load Alphas
			try
			{
				XmlNode aNode = root.SelectSingleNode("Alphas");
				XmlDocument aDoc = new XmlDocument(); aDoc.LoadXml(aNode.OuterXml);
				double[] dAlphas = Jaltavan.Data.MatrixSerializer.FromXml(aDoc).Data;

				Alphas = new float[dAlphas.Length];
				for(int i=0; i<dAlphas.Length; i++)
					alphas[i] = (float)dAlphas[i];
			}
			catch
			{
				OnErrorDetected("XML Error.", "Could not load Alphas", ErrorAlert.Notice, ErrorReportStyle.WriteToReport);
			}
			try
			{
				// A failed set load is silently ignored, leaving an empty set that may not match
				// the loaded alphas.
				theSet = new SVMSet(); 
				XmlNode sNode = root.SelectSingleNode("SVMSet");

				XmlDocument sXmlDoc = new XmlDocument(); sXmlDoc.InnerXml = sNode.OuterXml;
				theSet.FromXml(sXmlDoc);
			}
			catch{}
			
			try
			{
				cutoff = XmlConvert.ToSingle(root.SelectSingleNode("Cutoff").InnerText);
			}
			catch
			{
				OnErrorDetected("XML Error.", "Cutoff parameter missing in the XML. Asuming 0.1.", ErrorAlert.Notice, ErrorReportStyle.WriteToReport);
				cutoff = 0.1f;
			}
			
			try
			{
				limitSV = XmlConvert.ToBoolean(root.SelectSingleNode("LimitSupportVectors").InnerText);
			}
			catch
			{
				OnErrorDetected("XML Error.", "LimitSupportVectors parameter missing in the XML. Asuming false.", ErrorAlert.Notice, ErrorReportStyle.WriteToReport);
				limitSV = false;
			}
			
			try
			{
				supportVectorLimit = XmlConvert.ToInt32(root.SelectSingleNode("SupportVectorLimit").InnerText);
			}
			catch
			{
				OnErrorDetected("XML Error.", "SupportVectorLimit parameter missing in the XML. Asuming -1.", ErrorAlert.Notice, ErrorReportStyle.WriteToReport);
				supportVectorLimit = -1;
			}

            // Load treshold
			try
			{
				pTresh = XmlConvert.ToSingle(root.SelectSingleNode("PlaneTreshold").InnerText);
			}
			catch
			{
				OnErrorDetected("XML Error.", "Plane parameter missing in the XML. Asuming 0.", ErrorAlert.Notice, ErrorReportStyle.WriteToReport);
				pTresh = 0.0f;
			}
        }

		#endregion

		#region Implements FeatureAdaptive & RequireEpochInfo
		/// <summary>
		/// Gets the requested Feature Dynamics.
		/// </summary>
		public FeatureDynamics FeatureDynamics { get { return FeatureDynamics.Fixed | FeatureDynamics.Adaptive | FeatureDynamics.Dynamic | FeatureDynamics.Eventdriven | FeatureDynamics.NoInternalMemory; } }
		/// <summary>
		/// Sets the type of the current set.
		/// </summary>
		public SetType SetType { set { 
								   currentSetType = value;
							   } }
		/// <summary>
		/// Does not matter
		/// </summary>
		public int EpochLength { set { } }
		/// <summary>
		/// Does not matter
		/// </summary>
		public int WindowLength { set { } }
		/// <summary>
		/// Does not matter
		/// </summary>
		public int SampleNumber { set { } }
		/// <summary>
		/// Does not matter
		/// </summary>
		public void EpochTerminated() {}
		/// <summary>
		/// Does not matter
		/// </summary>
		public void WindowTerminated() {}

		#endregion
	}
}
