using System;
using System.Diagnostics;
using System.Xml;
using System.Collections; // ArrayList, SortedList

using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Data;

namespace Jaltavan.Plugins
{
	/// <summary> The data matrix of a perceptron layer, consisting of a generalized weight per input / output pair. </summary>
	public class WeightLayer:Atom, IPlugin,SignalReciever,SignalCapacitor,
		HasPortDependences, FeatureAdaptive
	{
		protected Matrix weights;
		/// <summary>
		/// The key is the input index in the upper 32 bits plus the output index, and the value is
		/// the pinned weight.
		/// </summary>
		protected SortedList fixedWeights; // we dont know how many there are, so use the close binary tree structure

		protected Signal output; // signal storage

		protected double damageNoise = 0.25;
	  protected double damageProb = 0.05;
	  
	  protected bool brainDamage = false;

		protected bool locked = false;
		
		protected static Random rand = new Random();

    /// <summary> Standard constructor : 3 in - 2 out </summary>
    public WeightLayer():this(3,2)
    {}

		protected FeatureDynamics featDyn = FeatureDynamics.Static;
		
		/// <summary> Parameter constructor : in - out </summary>
		/// <param name="inSize"> size of the input to layer </param>
		/// <param name="outSize"> size of the output from the layer </param>
		public WeightLayer(int inSize, int outSize)
		{
			InitMatrix(inSize,outSize);
		}

		protected virtual void InitMatrix(int inSize, int outSize)
		{
			weights = new Matrix(inSize,outSize);
			// The noise level is set before Randomize, scaled by fan-in: 9 inputs gives 1/3.
			NoiseLevel = 1/Math.Sqrt(inSize);
			weights.Randomize();
			output = new Signal(1,outSize);
		}

		/// <summary> Xml-constructor. Sets up a h-layer from a XmlDocument object </summary>
		/// <remarks> A bit complicated, since so many parameters need to be set up simultaneously - and cannot be done in seperate orders if all necessary constraints are to be met. </remarks>
		public WeightLayer(XmlDocument xml)
		{
			FromXml(xml);
		}
	
		public double NoiseLevel
		{
			get {return weights.NoiseLevel;}
			set {weights.NoiseLevel = value;}
		}
		
		public bool Locked
		{
			get {return locked;}
			set {locked = value;}
		}

	 	public bool BrainDamage
	 	{
	 		get {return brainDamage;}
	 		set {brainDamage = value;}
	 	}
	 	
	 	public double DamageNoise
	 	{
	 		get {return damageNoise;}
	 		set {damageNoise = value;}
	 	}
	 	
	 	public double DamageProbability
	 	{
	 		get {return damageProb;}
	 		set {damageProb = value;}
	 	}
	 	
		public void FixWeight(int inIndex,int outIndex,double fixValue)
		{
			if (fixedWeights==null) 
				fixedWeights = new SortedList(4);
			
			// The cast to long comes before the shift, so the input index is not shifted as a
			// 32-bit int. A negative outIndex would borrow from the upper half.
			object fixKey = (((long) inIndex) << 32) + outIndex;

			// .Remove() is used here instead of .ContainsKey() to avoid
			// exception handling. It is not known to be significantly(?) faster
			// (for smaller structures(I assume), its even slower), but if fewwe exceptions
			// the better right?
			fixedWeights.Remove(fixKey);
			
			// Remove first, because SortedList.Add throws on a key that is already there. A
			// repeated fix replaces the value.
			fixedWeights.Add(fixKey,fixValue);
			// The pinned value is written into the matrix at once, not only on the next signal.
			UpdateFixedWeights();
		}
		
		public bool IsFixed(int inIndex,int outIndex)
		{
			return fixedWeights != null && fixedWeights.ContainsKey((((long) inIndex) << 32) + outIndex);
		}
		
		public void ReleaseWeight(int inIndex,int outIndex)
		{
			if (fixedWeights!=null)
			{
				long longBlock = (long) inIndex;
				object fixKey = (longBlock << 32) + outIndex;

				// same comment as in FixWeight() applies
				fixedWeights.Remove( fixKey );
			}
		}
		
		/// <summary>
		/// This only forgets the pins. Weights already written keep their pinned values until they
		/// are changed.
		/// </summary>
		public void ReleaseAllWeights()
		{
			if (fixedWeights!=null)
				fixedWeights.Clear();
		}

		private void UpdateFixedWeights()
		{
			if (fixedWeights!=null)
			{
				foreach (DictionaryEntry d in fixedWeights)
				{	
					long key		= (long) d.Key;
					double elem  = (double) d.Value;
					// The lower 32 bits are recovered by the int cast, and the input index by the
					// shift.
					weights[(int) (key >> 32), (int) key] = elem;
				}
			}
    }
    
    public override void Reset()
    {
			// A locked layer keeps both its base state and its weights.
			if (!locked)
			{
				base.Reset();	
		    weights.Randomize();
		  }
    }

		/// <value> returns the required version of the core library. always null. </value>
		public Version RequiredVersion
		{
			get {return null;}
		}

		/// <value> returns the name of this class </value>
		public virtual string Name 
		{
			get {return "Weight Layer";}
		}

		/// <value> sets the passed signals, one for each input port </value>
		/// <remarks> the signalsToPorts mapping must be already done </remarks>
		public virtual void SetSignal(params Signal[] signal)
		{
			// This runs on every forward pass, so changes made to pinned cells in between are
			// overwritten before use.
			UpdateFixedWeights(); // make sure the fixed weights had their fixed values

			if (brainDamage)
			{
				// The damage goes into a clone. The stored weights stay untouched, and each call
				// draws new damage.
				Matrix dmgweights = weights.MClone();
				
				for (int i=0;i<dmgweights.Data.Length;i++)
				{
					// Each weight, with probability damageProb, grows by damageNoise times itself.
					// With the defaults that is a 5% chance of a weight becoming 1.25 times its
					// value.
					dmgweights.data[i]=rand.NextDouble()<=damageProb?
						dmgweights.data[i]+dmgweights.data[i]*damageNoise:
						dmgweights.data[i];
				}
				
				// The damaged path returns early, so the undamaged product below is skipped.
				output = new Signal(signal[0].Data * dmgweights);
				return;
			}
			
			output = new Signal(signal[0].Data * weights);
		}

		/// <value> access to the input signal-dimensions-function of the propagator. Always take the number of columns in the data matrix into account. </value>
		/// <remarks> experimenting, trying to form metrics to dimensionalities </remarks>
		public virtual int[] Inputs 
		{
			get { 
				int[] d = new int[1];
				d[0] = weights.Rows;
				return d;}
			set
			{
				// Resizing rebuilds the matrix through InitMatrix, which throws away all trained
				// weights and makes new random ones.
				if (value[0]>0)
					InitMatrix(value[0],weights.Columns);
				else
					OnErrorDetected(IDTag,"Inputs must be greater than 0",ErrorAlert.severe,ErrorReportStyle.warning);
			}
		}

		/// <value> access (read/write) to the data matrix itself </value>
		/// <remarks> specific Codeless plugin-utility </remarks>
	  public Matrix DataMatrix
	  {
			get {return weights;}
			set {weights = value;}
		}

		/// <value> returns the output from this atom as an array of signals, one from eache output port. The array dimension will equals that of the atom.OutputShape </value>
		/// <remarks> the signalsToPorts mapping must be already done </remarks>
		public virtual Signal[] GetSignal()
		{
			Signal[] r = new Signal[1];
			r[0] = output;
			return r;
		}

		/// <value> access (read/write) to the attached propagator output-signal-dimensions function. Always take the number of columns in the data matrix into account. </value>
		/// <remarks> this should be reworked as soon as possible. experimental </remarks>
		public virtual int[] Outputs
		{
			get { 
				int[] d = new int[1];
				d[0] = weights.Columns;
				return d;}
			set
			{
				if (value[0]>0)
					InitMatrix(weights.Rows,value[0]);
				else
					OnErrorDetected(IDTag,"Outputs must be greater than 0",ErrorAlert.severe,ErrorReportStyle.warning);
			}
		}

		/// <summary> Saves this filter to Xml, using the IModel object </summary>
		public override XmlDocument ToXml()
		{
			XMLProducer x = 
				new XMLProducer(guid,typeof(WeightLayer),true);
			x.EncloseBaseXML(base.ToXml());

			x.WriteStartElement("Weights");
			x.WriteAttributeString("inputs",XmlConvert.ToString(weights.Rows));
			x.WriteAttributeString("outputs",XmlConvert.ToString(weights.Columns));
			x.WriteAttributeString("noiselevel",XmlConvert.ToString(weights.NoiseLevel));
			x.WriteAttributeString("locked",XmlConvert.ToString(locked));

			// add the fixed wheights
			if (fixedWeights != null)
			{
				foreach (DictionaryEntry d in fixedWeights)
				{
					long key		= (long) d.Key;
					double elem = (double) d.Value;

					x.WriteStartElement("fixed");
					x.WriteAttributeString( "input", XmlConvert.ToString((int) (key >> 32)));
					x.WriteAttributeString( "output", XmlConvert.ToString((int) key));
					x.WriteString( XmlConvert.ToString(elem));
					x.WriteEndElement();
				}
			}
			x.WriteEndElement();

	 		// add the data matrix
			x.WriteStartElement("SavedWeights");
	 		// Only the root element of the serialized matrix is embedded, so no XML declaration
	 		// ends up inside this document.
	 		XmlNode tmp = MatrixSerializer.ToXml(DataMatrix)
	 			.SelectSingleNode("/*");
			if (tmp!=null)
				x.WriteRaw(tmp.OuterXml);
		
			x.WriteEndElement();
			
			x.WriteElementString("Dynamics",((int) featDyn).ToString());

			return x.Close(); // close the XML-producer, giving it back as a XmlDocument object
		}

		/// <summary> Sets up an wheight layer from an Xml object </summary>
		public override void FromXml(XmlDocument xml)
		{
			base.FromXml(XMLProducer.ExtractBaseXML(xml));
			XmlNode root = XMLProducer.RootNode(xml);
				
			XmlNode wheights = root.SelectSingleNode("Weights");
			int outputs = XmlConvert.ToInt32(wheights.Attributes.
				GetNamedItem("outputs").Value);
				
			double noiselevel = 0.5;
      // The output size and matrix shape come from the attributes; the saved matrix below can
      // replace the matrix.
      output = new Signal(1,outputs);
      weights = new Matrix(XmlConvert.ToInt32(wheights.Attributes.
				GetNamedItem("inputs").Value),outputs);

      try
			{
	      // see if there are any saved weights
				XmlNode xn = root.SelectSingleNode("SavedWeights");
				XmlDocument xdoc = new XmlDocument();
				xdoc.LoadXml(xn.OuterXml);
				// Any failure here, including a missing SavedWeights node, falls back to random
				// weights of the declared shape.
				this.DataMatrix = MatrixSerializer.FromXml(xdoc);
			} 
			catch (Exception)  //If this fails (may happen on old XML!) 
			{	
				DataMatrix.Randomize();
				Console.WriteLine("Old XML format. Please resave.");	
			}

			try {noiselevel = XmlConvert.ToDouble(wheights.Attributes
					.GetNamedItem("noiselevel").Value);}
			catch
			{Console.WriteLine("Older version without saved noise level loaded");}
			// A file from before "locked" was saved loads unlocked.
			XmlNode lockedAttribute = wheights.Attributes.GetNamedItem("locked");
			locked = lockedAttribute != null && XmlConvert.ToBoolean(lockedAttribute.Value);
			
			// The noise level is set on the loaded matrix, so it must come after DataMatrix is
			// assigned. A missing attribute leaves 0.5.
			weights.NoiseLevel = noiselevel;
		
			// parse the fixed weights		
			XmlNodeList fixwls = wheights.SelectNodes("fixed");
			foreach(XmlNode fix in fixwls)
			{
				// Pins are applied after the matrix is loaded, so pinned values win over the saved
				// ones.
				FixWeight(
					XmlConvert.ToInt32(fix.Attributes.GetNamedItem("input").Value),
					XmlConvert.ToInt32(fix.Attributes.GetNamedItem("output").Value),
					XmlConvert.ToDouble(fix.InnerText));
			}
			
			int d;
			try{
			// A missing or unparsable Dynamics element leaves featDyn at its current value.
			if (root["Dynamics"]!=null && Maths.Integer.TryParse(root["Dynamics"].InnerText,out d))
				featDyn = (FeatureDynamics) d;
			}
			catch{}
		}
		
	 	PortDependences HasPortDependences.PortDependences
	 	{
	 		get {return PortDependences.None;}
	 	}
		
		/// <summary> Converts this filter to string. Kind of obsolete. </summary>
		public override string ToString() 
		{
			return base.ToString()+" inSize = "+this.weights.Rows+", outSize = "+this.weights.Columns;
		}
		
		public FeatureDynamics FeatureDynamics
		{
			// Locking makes the layer report itself as Dynamic, whatever dynamics value is stored.
			get {return locked?FeatureDynamics.Dynamic:featDyn;}
		}
		
		[Conditional("DEBUG")]
		public void Test()
		{
		}	
	}
}
