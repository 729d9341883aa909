/*
 * Adds a settings table and a painted preview to a wavelet layer. WaveletLayerG creates one Gui on
 * demand, and the Gui holds a Ctrl that fills it and draws the host's mother wavelet as a curve.
 * GetSettings builds its rows from the base layer's inputs, outputs, multi-dimensional flag and
 * the wavelets in the function library. Each editable row has a callback that writes back to the
 * base layer, and changing the mother wavelet also invalidates the gui so the curve is repainted.
 */
using System.Collections.Generic;
using Jaltavan.Core;

using Jaltavan.GLib.Gui;
using Jaltavan.Maths;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;
using Jaltavan.Functions;

namespace Jaltavan.Plugins
{
	public class WaveletLayerG : WaveletLayer, GuiPlug, SettingProvider
	{
		#region Gui

		private Gui gui = null;

		/// <summary>
		/// Creates the Gui on first access and returns that same instance afterwards.
		/// </summary>
		public IControl Control
		{
			get
			{
				if (gui != null)
					return gui;
				return gui = new Gui(this);
			}
		}

		public string[] Category
		{
			get { return new string[] { "Filter" }; }
		}

		public SettingTable GetSettings()
		{
			// The mother wavelet callback calls gui.Invalidate, so the gui must exist before the
			// table is handed out.
			if (gui == null)
				this.gui = new Gui(this);

			SettingTable table = new SettingTable();

			table["Layout", "Inputs"] = new SettingInt(
				base.Inputs[0], 
				"Features",
				delegate(int i) { base.Inputs = new int[] { i }; });

			table["Layout", "Outputs"] = new SettingInt(base.Outputs[0], "Features");

			table["Structure", "Multi Dim"] = new SettingBool(
				base.SimulateMultiDimentional,
				"Simulate Multidimentional wavelets by decoupling. This uses 'inputs' wavelets per node.",
				delegate(bool b) { base.SimulateMultiDimentional = b; });

			// The Nodes row appears only while simulating, and it edits the same Outputs[0] value
			// shown in the Outputs row.
			if( base.SimulateMultiDimentional )
			table["Structure", "Nodes"] = new SettingInt(
				base.Outputs[0],
				"Nodes",
				delegate(int i) { base.Outputs = new int[] { i }; });

			List<NamedItem> library = new List<NamedItem>();

			foreach (Function f in GSysLib.GFunctionLib)
				if (f is Wavelet)
					library.Add(f);

			table["Settings", "Mother Wavelet"] = new SettingNamedItem(
				base.MotherWavelet,
				library,
				"The mother wavelet from which to derive the doughter wavelets",
				delegate(NamedItem a)
				{
					// Comparing full type names means that reselecting the active wavelet type
					// keeps the current instance, while any other choice gets a fresh instance
					// from the library instead of the listed object.
					if (a.GetType().FullName != base.MotherWavelet.GetType().FullName)
						base.MotherWavelet = (Wavelet)GSysLib.GFunctionLib.GetNewInstance((GFunction)a);

					gui.Invalidate(true);
				});

			return table;
		}

		#endregion
	}

	class Gui : IControl
	{
		WaveletLayer host;

		public Gui(WaveletLayer host)
		{
			this.host = host;

			Ctrl c = new Ctrl(host);
			c.Label = "Wavelet Layer";
			c.ShortLabel = "Wavelet";

			Controls.Add(c);
			c.Dock = System.Windows.Forms.DockStyle.Fill;
		}

		public override System.Drawing.Image GetMediumIcon()
		{
			return Properties.Resources.wavelet32;
		}

		public override System.Drawing.Image GetLargeIcon()
		{
			return Properties.Resources.wavelet64;
		}
	}

	class Ctrl : StandardControl
	{
		WaveletLayer host;

		public Ctrl(WaveletLayer host)
		{
			this.host = host;
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe)
		{
			base.OnPaint(pe);

			Wavelet w = host.MotherWavelet;

			if (w == null)
				return;

			int width = base.LowerDrawArea.Width;
			int height = base.LowerDrawArea.Height - 3;

			// One sample per 3 pixels: a width of 300 gives 100 samples, and the next call passes
			// the index range 0 to 99 with DefaultMin and DefaultMax.
			Matrix steps = Matrix.Enumerate(width / 3);

			Matrix.Scale(steps, 0, width / 3 - 1, w.DefaultMin, w.DefaultMax);

			Matrix waveletShape = w.Evaluate(steps).Scale(height - 6, 3);

			System.Drawing.PointF[] waveletPoints = new System.Drawing.PointF[steps.Rows];

			// Samples are placed 3 pixels apart from the left of the draw area, and y is offset by
			// the area's top plus 3.
			for (int i = 0; i < waveletPoints.Length; i++)
				waveletPoints[i] = new System.Drawing.PointF(i * 3 + LowerDrawArea.X, (float)waveletShape.data[i] + LowerDrawArea.Y + 3);

			System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Brushes.SteelBlue, 2);

			pe.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			pe.Graphics.DrawCurve(pen, waveletPoints, 0.5f);
		}
	}
}
