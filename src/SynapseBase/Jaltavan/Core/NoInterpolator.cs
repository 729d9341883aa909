/*
 * Scales one input stream by the complement of a per-feature blend row µ and hands the result out
 * through GetSignal. Inputs and Outputs here both return the single array otp, and their setters
 * pass through sizeµ so that µ's column count follows otp[0]. ToXml and FromXml carry the feature
 * count and µ between sessions.
 */
using System;
using System.Xml;
using Jaltavan.Maths;

namespace Jaltavan.Core
{
	/// <summary>
	/// Blends out the input stream to the output.
	/// </summary>
	public class NoInterpolator : Atom, 
		FeatureSymetric, SignalReciever, 
		SignalEmitter, Learning.WheightArrayProvider,
		FeatureAdaptive, SignalCapacitor, 
		HasPortDependences, Hidden
	{
		/// <summary>
		/// In this class Inputs and Outputs both return this array as it stands, so both sides
		/// share one size; element 0 is the feature count.
		/// </summary>
		protected int[] otp;
		protected Signal[] sIn;
		protected Signal[] outSig;
		/// <summary>
		/// Blend factors; DataMatrix and WheightArray hand out and replace this same object without
		/// resizing.
		/// </summary>
		protected Matrix µ;
		/// <summary>
		/// Fill value for a new µ; Reset writes its own 0.5 literal instead.
		/// </summary>
		protected double defaultµ = 0.5d;
		private InPortRef host;

		/// <summary>
		/// Constructor.
		/// </summary>
		public NoInterpolator() : base()
		{
			otp = new int[] { 1 };
			sizeµ();
		}

		public NoInterpolator(InPortRef host)
			: base()
		{
			this.host = host;
			otp = new int[] { host.Channels };
			sizeµ();
		}

		public NoInterpolator(Matrix m, InPortRef host)
			: this(host)
		{
			µ = m;
		}

		/// <summary>
		/// Rebuilds µ only when its column count differs from otp[0], so repeating the current size
		/// keeps learned factors; going from 4 to 6 features gives a fresh 1×6 row of 0.5 and drops
		/// the old values.
		/// </summary>
		protected void sizeµ()
		{
			if (µ.Columns != otp[0])
			{
				µ = new Matrix(1, otp[0], defaultµ);
			}
		}

		/// <summary>
		/// Resets the blend factors to 0.5.
		/// </summary>
		public override void Reset()
		{
			µ.Fill(0.5d);
		}

		/// <summary>
		/// Sets the signal to work with.
		/// </summary>
		/// <param name="signal">Signal[0] is the input to blend</param>
		/// <remarks>The signal cannot be null, and also furthermore not the first
		/// items in the signal array.
		/// The remaining array-items are ignored.</remarks>
		public virtual void SetSignal(params Signal[] signal)
		{
			if (signal == null || signal[0] == null)
			{
				throw new System.ArgumentNullException("Signal or Signal[0]", "Signal and Signal[0] must not be null.");
			}
			sIn = signal;
			// Only signal[0] feeds the output, scaled by 1 - µ via Pointprod; with the default µ
			// of 0.5 each factor is 0.5. GetSignal returns outSig until the next call.
			outSig = new Signal[] { signal[0].SClone() };
			outSig[0].Data.Pointprod( 1.0 - µ);
		}

		#region SignalReciever Members

		public virtual int[] Inputs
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
				otp[0] = value[0];
				sizeµ();
			}
		}

		#endregion

		#region SignalEmitter Members

		public Signal[] GetSignal()
		{
			return outSig;
		}

		public virtual int[] Outputs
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
				otp[0] = value[0];
				sizeµ();
			}
		}

		#endregion

		#region WheightArrayProvider Members

		public Matrix DataMatrix
		{
			get
			{
				return µ;
			}
			set
			{
				µ = value;
			}
		}

		#endregion

		#region FeatureAdaptive Members
		public FeatureDynamics FeatureDynamics
		{
			get
			{
				return FeatureDynamics.Fluid;
			}
		}
		#endregion

		#region HasPortDependences Members

		public PortDependences PortDependences
		{
			get
			{
				return PortDependences.AllPortsLinked;
			}
		}
		#endregion
		#region Atom Members

		/// <summary>
		/// Converts the item into XML-representation
		/// </summary>
		public override XmlDocument ToXml()
		{
			XMLProducer xmlp = new XMLProducer(guid, typeof(NoInterpolator), true);

			// Save the features
			xmlp.WriteElementString("Features", XmlConvert.ToString(otp[0]));

			// Save the µ
			xmlp.WriteStartElement("SavedWeights");
			xmlp.WriteRaw(Data.MatrixSerializer.ToXml(µ).LastChild.OuterXml);
			xmlp.WriteEndElement();

			return xmlp.Close();
		}

		public override void FromXml(XmlDocument xml)
		{
			XmlNode node = XMLProducer.RootNode(xml);

			// Each part is read in its own try, so a missing or bad element only logs to the error
			// stream and leaves the current value in place.
			try
			{
				// Remeber the features
				otp[0] = XmlConvert.ToInt32(node.SelectSingleNode("Features").InnerText);
			}
			catch
			{
				Console.Error.WriteLine("Can't finde feature count.");
			}
			// Remember the last learned weights
			try
			{
				// The saved matrix is reparsed as its own document for MatrixSerializer; sizeµ is
				// not called after either read.
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(node.SelectSingleNode("SavedWeights").InnerXml);
				µ = Data.MatrixSerializer.FromXml(doc);
			}
			catch
			{
				Console.Error.WriteLine("Can't restore saved weights. Sorry.");
			}

		}

		#endregion

		#region Learning.WheightArrayProvider Members


		public InPortRef HostPortRef
		{
			get
			{
				return host;
			}
			set
			{
				host = value;
			}
		}

		#endregion

		#region Learning.WheightArrayProvider Members


		public Matrix WheightArray
		{
			get
			{
				return µ;
			}
			set
			{
				µ = value;
			}
		}
		#endregion

		#region WheightArrayProvider Members

		public Dim WheightDimensions
		{
			get { return new Dim(µ); }
		}

		#endregion

	}

}
