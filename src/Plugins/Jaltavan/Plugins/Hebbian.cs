/*
 * Multiplies each incoming signal by a weight matrix and keeps the last input and resulting
 * output. SetSignal stores both, and GetSignal and ForwardInput/ForwardOutput hand them out. ToXml
 * writes base data, weight sizes, noise level and the serialized DataMatrix, and FromXml reads
 * that same layout back.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Maths;
using Jaltavan.Learning;


namespace Jaltavan.Plugins
{
	public class Hebbian : WeightLayer, Jaltavan.Learning.HebbianType, Jaltavan.Core.SignalCapacitor
	{
		#region Protected member variable.
		/// <summary>
		/// Copy of the latest input, null until SetSignal runs.
		/// </summary>
		protected Signal input;
		#endregion
		#region Constructors.
		public Hebbian()
		{
			DataMatrix.Randomize();
		}
		#endregion
		#region Public methods.
		public override void Reset()
		{
			base.Reset();
			// Trained weights are discarded and replaced with random values.
			weights.Randomize();
		}
		public override Signal[] GetSignal()
		{

			Signal[] result= new Signal[1];
			result[0]=output;
			return result;
		}
		public override void SetSignal(params Signal[] signal)
		{
			// Only the first signal is used; cloning it keeps later changes by the caller out of
			// the stored input and output.
			input  = signal[0].SClone();
			output = new Signal(signal[0].Data.MClone() * weights);
		}
		#endregion
		#region Public properties.
		public override string Name
		{
			get { return "Hebbian Layer"; }
		}
		#endregion

		#region XML-related methods
		#region Public XML-related methods
		public override XmlDocument ToXml()
		{
			XMLProducer child = new XMLProducer(this.guid, typeof (Hebbian), true);

			// Base data comes first so FromXml can extract it with ExtractBaseXML.
			child.EncloseBaseXML(base.ToXml());

			child.WriteStartElement("weights");
			child.WriteAttributeString("inputs",System.Xml.XmlConvert.ToString(weights.Rows));
			child.WriteAttributeString("outputs", XmlConvert.ToString(weights.Columns));
			child.WriteAttributeString("noiselevel", XmlConvert.ToString(weights.NoiseLevel));
			child.WriteEndElement();

			child.WriteStartElement("SavedWeights");

			// Only the matrix's root element is embedded; without one, SavedWeights stays empty.
			XmlNode subnode = MatrixSerializer.ToXml(this.DataMatrix).SelectSingleNode("/*");
            if (subnode!=null) {
				child.WriteRaw(subnode.OuterXml);			
			}
			child.WriteEndElement();
			return child.Close();
		}

		public override void FromXml(System.Xml.XmlDocument xml)
		{
			XmlDocument baseXML = null;
			try
			{
				baseXML = XMLProducer.ExtractBaseXML(xml);
				base.FromXml(baseXML);
			}
			catch
			{
				OnErrorDetected("XML read error", "Can't load base class XML. Sorry.", ErrorAlert.AsException, ErrorReportStyle.AsMessageBox);
			}
			//--FIRST, parse out the weights.

			int outs = 1;

			// If the sizes cannot be read, outs stays 1.
			try
			{

				XmlNode root = XMLProducer.RootNode(xml);
				
				try
				{
					XmlNode wdoc = root.SelectSingleNode("weights");

					outs = XmlConvert.ToInt32(wdoc.Attributes.GetNamedItem("outputs").Value);
					double noise = XmlConvert.ToDouble(wdoc.Attributes.GetNamedItem("noiselevel").Value);

					// Sizes map as ToXml wrote them: inputs 4 and outputs 2 give a 4 by 2 matrix.
					weights = new Matrix(XmlConvert.ToInt32(wdoc.Attributes.GetNamedItem("inputs").Value), outs);
					weights.NoiseLevel = noise;
				}
				catch
				{
					OnErrorDetected("XML read error", "Can't load weight sizes.", ErrorAlert.AsException, ErrorReportStyle.AsMessageBox);
				}

				try
				{
					XmlNode subnode = root.SelectSingleNode("SavedWeights");

					XmlDocument doc = new XmlDocument();
					doc.LoadXml(subnode.OuterXml);

					DataMatrix = MatrixSerializer.FromXml(doc);
				}
				catch (Exception)
				{
					// Randomizing happens before the error is reported.
					DataMatrix.Randomize();
					OnErrorDetected("XML read error", "Can't load weights, so radomized instead", ErrorAlert.AsException, ErrorReportStyle.AsMessageBox);
				}
			}
			catch
			{
				OnErrorDetected("XML read error", "Can't get root node.", ErrorAlert.AsException, ErrorReportStyle.AsMessageBox);
			}

			// The output becomes one row by outs columns, so it has the loaded width before any
			// input.
			this.output = new Signal(1, outs);
		}
		#endregion
		#endregion
		#region Public properties----Signal capacitor
		/// <summary>
		/// Both properties return stored references, not copies.
		/// </summary>
		public Signal ForwardInput	{	get { return input;}	}

		public Signal ForwardOutput	{	get { return output;}	}
		#endregion
	}
}
