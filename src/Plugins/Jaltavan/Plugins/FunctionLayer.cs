/*
 * Applies the held function elementwise to the first incoming signal, optionally after adding a 1
 * × chn bias row. The bias is exposed as DataMatrix so trainers can adjust it. Changing the
 * channel count through Inputs or Outputs replaces the bias with fresh random values. The layer
 * saves its function, channel count, bias flag, bias values and dynamics flags to XML and reloads
 * them. Locking protects it from Reset and narrows the advertised dynamics.
 */
using System;
using Jaltavan.Maths;
using Jaltavan.Core;
using static Jaltavan.Core.SysLib;
using Jaltavan.Functions;
using System.Xml;
using Jaltavan.Data;

namespace Jaltavan.Plugins
{
	/// <summary>
	/// The general nonlinear function. Maps all inputs using a user defined function.
	/// </summary>
	public class FunctionLayer : FunctionBase, SignalReciever, IPlugin, NamedItem, SignalCapacitor, HasPortDependences, FeatureAdaptive
	{
		protected Matrix bias;
		protected bool biased = true;      // skipping the bias when unused avoids unnecessary math operations.
		protected bool locked;

		protected FeatureDynamics featDyn =
			FeatureDynamics.DeltaValues | FeatureDynamics.BIAS;


		public FunctionLayer()
		{
			InitBias();
		}

		#region SignalReciever Members

		/// <summary>
		/// Only the first signal is used; the result replaces outSignal, which GetSignal hands
		/// back.
		/// </summary>
		public void SetSignal(params Signal[] signal)
		{
			outSignal = Calculate(signal[0]);
		}

		public int[] Inputs
		{
			get
			{
				int[] ret = new int[1];
				ret[0] = chn;
				return ret;
			}
			set
			{
				if (value[0] > 0)
				{
					chn = value[0];
					// The bias width must match chn, so a resize discards the old bias and
					// randomizes a new one.
					InitBias();
				}
				else
				{
					OnErrorDetected(IDTag, "Inputs must be greater than 0", ErrorAlert.Error, ErrorReportStyle.Text);
				}
			}
		}

		#endregion

		#region SignalCapacitor Members

		public override int[] Outputs
		{
			get
			{
				int[] ret = new int[1];
				ret[0] = chn;
				return ret;
			}
			set
			{
				// Input and output widths are the same channel count, so setting Outputs goes
				// through Inputs and also resets the bias.
				Inputs = value;
			}
		}

		#endregion

		#region IPlugin Members

		public System.Version RequiredVersion
		{
			get { return new Version( "3.0" ); }
		}

		#endregion

		#region NamedItem Members

		public string Name
		{
			get { return "Function Layer"; }
		}

		#endregion

		public override XmlDocument ToXml()
		{
			XMLProducer xp = new XMLProducer(guid, typeof(FunctionLayer), true);

			xp.EnclosePlugin(f, "Function");

			xp.WriteStartElement("Channels");
			xp.WriteString(XmlConvert.ToString(chn));
			xp.WriteEndElement();

			xp.WriteStartElement("Biased");
			xp.WriteString(XmlConvert.ToString(biased));
			xp.WriteEndElement();

			xp.WriteStartElement("SavedWeights");
			// The bias matrix is serialized separately, and its root element is embedded as raw
			// XML inside SavedWeights.
			XmlNode node = MatrixSerializer.ToXml(DataMatrix).SelectSingleNode("/*");
			if (node != null)
			{
				xp.WriteRaw(node.OuterXml);
			}
			xp.WriteEndElement();

			xp.WriteElementString("Dynamics", ((int)featDyn).ToString());

			xp.EncloseBaseXML(base.ToXml());
			return xp.Close();
		}

		public override void FromXml(XmlDocument xml)
		{
			XmlNode parentnode = XMLProducer.RootNode(xml);
			f = XMLProducer.GetLoadedPlugin<Function>(parentnode.SelectSingleNode("Function"), new ReportErrorEventHandler(this.OnErrorDetected));
			try
			{
				// If either Channels or Biased is missing or unparsable, the shared catch logs one
				// warning and sets biased to true, and chn keeps its previous value.
				chn = Int32.Parse(parentnode.SelectSingleNode("Channels").InnerText);
				biased = Boolean.Parse(parentnode.SelectSingleNode("Biased").InnerText);
			}
			catch
			{
				OnErrorDetected("XML Error.", "Biased missing in the XML. Asuming true.", ErrorAlert.Warning, ErrorReportStyle.Both);
				biased = true;
			}
			// A random bias of the right width is created first, so the layer stays usable when
			// SavedWeights cannot be read.
			InitBias();
			try
			{
				XmlNode node = parentnode.SelectSingleNode("SavedWeights");
				XmlDocument xml1 = new XmlDocument();
				xml1.LoadXml(node.OuterXml);
				DataMatrix = MatrixSerializer.FromXml(xml1);

				// An empty saved matrix is treated as absent and is replaced with random values
				// again.
				if (DataMatrix.Columns == 0 || DataMatrix.Rows == 0)
				{
					InitBias();
				}
			}
			catch
			{
				OnErrorDetected("XML Error.", "SavedWeights not found in the XML.", ErrorAlert.Warning, ErrorReportStyle.Both);
			}

			setFeatureAdapt(parentnode);
		}

		private void setFeatureAdapt(XmlNode parentnode)
		{
			try
			{
				if (parentnode["Dynamics"] != null)
				{
				   int dyns;

				   // A missing or non-numeric Dynamics element leaves featDyn unchanged.
				   if (Integer.TryParse(parentnode["Dynamics"].InnerText, out dyns))
				   {
					  featDyn = (FeatureDynamics)dyns;
				   }
				}
			}
			catch
			{
				// dynamics not found, that's okay, let it be.
			}
		}

		#region FeatureAdaptive Members

		public bool Biased
		{
			get
			{
				return biased;
			}
			set
			{
				biased = value;
				if (!value)
				{
					// Zeroing the bias keeps DataMatrix consistent with an unbiased layer; setting
					// the flag back to true does not restore the old values.
					bias.Fill(0);
				}
			}
		}

		public bool Locked
		{
			get
			{
				return locked;
			}
			set
			{
				locked = value;
			}
		}
 
		protected void InitBias()
		{
			bias = new Matrix(1, chn);
			bias.Randomize();
		}

		public override void Reset()
		{
			// A locked layer ignores Reset entirely and keeps its bias and last output.
			if (!locked)
			{
				base.Reset();
				InitBias();
				outSignal = null;
			}
		}

		#endregion

		protected Signal Calculate(Signal inp)
		{
			Signal ret = inp.ShallowClone();
			// The 1 × chn bias is tiled once per input row, so a 5-row batch gets a 5 × chn bias
			// added before f is applied.
			ret.Data = biased ? f.Evaluate(inp.Data + Matrix.Tile(bias, inp.Rows, 1)) : f.Evaluate(inp.Data);
			return ret;
		}

		#region WheightArrayProvider Members

		public Matrix DataMatrix
		{
			get
			{
				return bias;
			}
			set
			{
				bias = value;
			}
		}

		#endregion

		#region FeatureAdaptive Members

		public FeatureDynamics FeatureDynamics
		{
			get
			{
				FeatureDynamics fd;
				if (!locked)
				{
					fd = featDyn;
				}
				else
				{
					// While locked, only Values is reported, which hides DeltaValues and BIAS from
					// adapting algorithms.
					fd = FeatureDynamics.Values;
				}
				return fd;
			}
		}

		#endregion

		#region HasPortDependences Members

		public PortDependences PortDependences
		{
			get
			{
				return PortDependences.Value | PortDependences.Gradient | PortDependences.Filter;
			}
		}

		#endregion
	}
}
