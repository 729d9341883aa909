using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.GLib.Gui;

namespace Jaltavan.Plugins.Fuzzy
{
	/// <summary>
	/// The fuzzy logic component on the canvas: shows three overlapping membership triangles.
	/// The editors open from the component's settings.
	/// </summary>
	public class FuComControl : IControl
	{
		FuComGUI target;

		public FuComControl(FuComGUI target)
		{
			this.target = target;

			StandardControl sc = new StandardControl();
			sc.ShowText = false;
			this.Controls.Add(sc);
			sc.Dock = DockStyle.Fill;
			sc.Paint += new PaintEventHandler(sc_Paint);
		}

		private void sc_Paint(object sender, PaintEventArgs pe)
		{
			Graphics g = pe.Graphics;
			g.SmoothingMode = SmoothingMode.HighQuality;
			Pen pen = new Pen(Color.Black, 2f);

			// Feet and peaks on quarters of the width, as the component's default sets lie on
			// its 0..1 range.
			int w = Width / 4;
			int top = Height / 4;
			int bottom = Height * 3 / 4;
			for (int i = 0; i < 3; i++)
			{
				g.DrawLines(pen, new Point[] {
					new Point(i * w, bottom), new Point((i + 1) * w, top), new Point((i + 2) * w, bottom) });
			}
			pen.Dispose();
		}
	}
}
