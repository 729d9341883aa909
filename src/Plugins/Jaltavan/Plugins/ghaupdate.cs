using System.Xml;
using Jaltavan.Core;
using Jaltavan.Learning;
using Jaltavan.Maths;

namespace Jaltavan.Plugins
{
	/// <summary>
	/// This update rule implements the Generalized Hebbian Algorithm
	/// </summary>
	public class GHAUpdate : HebbianUpdate
	{

		#region member variables

		/// <summary>
		/// Starts empty and is cleared again on Reset.
		/// </summary>
		private Matrix bufferedSum=new Matrix(0, 0);

		#endregion


		#region public methods

		/// <summary>
		/// Resets the bufferedSum matrix
		/// </summary>
		public override void Reset()
		{
			bufferedSum = new Matrix(0, 0);
			base.Reset ();
		}

		/// <summary>
		/// Does the update for a row in the matrix.
		/// </summary>
		public override object Update(bool update)
		{
			Matrix x = hebbian.ForwardInput.Data;
			Matrix y = hebbian.ForwardOutput.Data;

			Matrix result = new Matrix(hebbian.DataMatrix.Rows, hebbian.DataMatrix.Columns);
			Matrix xp = x;


			Matrix sub_sum;
			// For each weight, the reconstruction from output columns up to and including col is
			// subtracted, so output col learns only what earlier outputs leave unexplained.
			for(int row = 0; row < hebbian.DataMatrix.Rows; row++)
			{
				for(int col = 0; col < hebbian.DataMatrix.Columns; col++)
				{
					// sub_sum is rebuilt for each column; at col 0 it holds only that column's own
					// term and the term reduces to Oja's form.
					sub_sum = new Matrix(xp.Rows, 1);
					for(int count = 0; count <= col; count++)
						sub_sum = sub_sum + y[false, count] * hebbian.DataMatrix[row, count];
					// The 1 by 1 product of the y column and the residual column is scaled by step
					// over the row count, so as in the other rules the change is averaged over the
					// batch.
					result[row, col] = ((step / x.Rows) * Matrix.TransposeOf(y[false, col]) * (xp[false, row] - sub_sum))[0];
				}
			}

			// As in the base rule, false returns the change without applying it.
			if (update)
				hebbian.DataMatrix = hebbian.DataMatrix + result;

			return result;
		}

		/// <summary>
		/// The name of the update rule.
		/// </summary>
		public override string Name
		{
			get { return "GHA"; }
		}

		/// <summary>
		/// Serializes to XML.
		/// </summary>
		/// <returns></returns>
		public override XmlDocument ToXml()
		{
			XMLProducer producer = new XMLProducer(guid, typeof(GHAUpdate), true);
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
				base.FromXml(XMLProducer.ExtractBaseXML(xml));
			}
			catch
			{
				OnErrorDetected("XML parse error","Can't load base class XML. Sorry.",ErrorAlert.Significant,ErrorReportStyle.Minimal);
			}
		}

		#endregion
	}
}
