using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.Maths;
using System.Drawing;

namespace Jaltavan.GLib.Plot
{
	/// <summary>
	/// Basic map visualization - not finished...
	/// </summary>
	public class BasicMap : DataPlot
	{
		private Matrix data;
		private bool resample = true;

		/// <summary>
		/// Contruct a <c>BasicMap</c> with data matrix data
		/// </summary>
		public BasicMap(Matrix data)
		{
			// The matrix passed in is what Data returns until Data is set again.
			this.data = data;
		}

		/// <summary>
		/// An explicit interface member, so Plot can be called only through a DataPlot reference.
		/// </summary>
		void  DataPlot.Plot(Graphics gr, Rectangle r, params Matrix[] data)
		{
		}

		/// <summary>
		/// Accesses the underlying data
		/// </summary>
		public Matrix Data
		{
			get
			{
				return data;
			}
			set
			{
				data = value;
			}
		}

		/// <summary>
		/// Get or set whether to resample data to fit the graph area.
		/// </summary>
		public bool ReSample
		{
			get
			{
				return this.resample;
			}
			set
			{
				this.resample = value;
			}
		}
	}
}
