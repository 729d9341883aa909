using System.Xml;
using Jaltavan.Core;
using Jaltavan.Learning;
using Jaltavan.Maths;

namespace Jaltavan.Plugins
{
	/// <summary>
	/// This update rule implements the Oja update rule.
	/// </summary>
	public class OjaUpdate : HebbianUpdate
	{
		/// <summary>
		/// Does the update for a row in the matrix.
		/// </summary>
		public override object Update(bool update)
		{

			Matrix x = hebbian.ForwardInput.Data;
			Matrix y = hebbian.ForwardOutput.Data;
			
			// Oja's term subtracts y times the transposed weights from x, which keeps weight
			// growth bounded; the product comes out transposed relative to DataMatrix.
			Matrix result = (step/x.Rows)*
				Matrix.TransposeOf(y)*(x-y*Matrix.TransposeOf(hebbian.DataMatrix));

			// Transposing back gives the shape of DataMatrix so the addition below lines up.
			result = result.Transpose();
			
			if (update) hebbian.DataMatrix = hebbian.DataMatrix + result;

			return result;
		}

		/// <summary>
		/// The name of the update rule.
		/// </summary>
		public override string Name
		{
			get { return "Oja's Rule"; }
		}

		/// <summary>
		/// Serializes to XML.
		/// </summary>
		/// <returns></returns>
		public override XmlDocument ToXml()
		{
			// Only the base settings are written, because this rule adds no fields of its own.
			XMLProducer producer = new XMLProducer(guid, typeof(OjaUpdate), true);
			producer.EncloseBaseXML(base.ToXml());
			return producer.Close();
		}
		
		/// <summary>
		/// Loads from an XML document.
		/// </summary>
		public override void FromXml(XmlDocument xml)
		{
			try
			{
				// All settings live in the base class, so a failure here leaves step and learnon
				// at their current values.
				base.FromXml(XMLProducer.ExtractBaseXML(xml));
			}
			catch
			{
				OnErrorDetected("XML parse error","Can't load base class XML. Sorry.",ErrorAlert.Significant,ErrorReportStyle.Minimal);
			}

		}
	}
}
