using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.GLib;

namespace Jaltavan.Plugins.SOMaster
{
	/// <summary>
	/// One map of the SOM view: its title, the hex map of the nodes and below it the palette with
	/// the values its ends stand for. A selection made on the map is passed on to the host;
	/// clicking a colour of the palette selects (left) or unselects (right) the nodes of that
	/// colour.
	/// </summary>
	public class Maplet : UserControl
	{
		/// <summary>
		/// How a click on the map selects: the hex alone, or every hex of its colour.
		/// </summary>
		public enum MapletSelectionMode
		{
			NoneOrMany,
			Cluster
		}

		// The title and the palette take these heights; the draw area has the rest.
		private const int titleHeight = 17;
		private const int paletteHeight = 40;

		private Label title;
		private DrawArea area;
		private Panel palette;
		private ColorMap colorMap;
		private double min;
		private double max;

		/// <summary>
		/// Raised with the (row, column) points of the selection made on this map.
		/// </summary>
		public event SomeEventHandler<Maplet, Point[]> SelectionBroadcasted;

		/// <summary>
		/// Raised with the position the draw area reports.
		/// </summary>
		public event SingleEventHandler<Point> PositionChanged;

		public Maplet(int width, int height)
		{
			title = new Label();
			title.Dock = DockStyle.Top;
			title.Height = titleHeight;
			title.TextAlign = ContentAlignment.MiddleCenter;

			palette = new Panel();
			palette.Dock = DockStyle.Bottom;
			palette.Height = paletteHeight;
			palette.Paint += new PaintEventHandler(palette_Paint);
			palette.MouseClick += new MouseEventHandler(palette_MouseClick);

			area = new DrawArea();
			area.MapWidth = width;
			area.MapHeight = height;
			area.ManualSelection += new SingleEventHandler<Point[]>(area_ManualSelection);
			area.PositionChanged += new SingleEventHandler<Point>(area_PositionChanged);

			BackColor = Color.White;
			Controls.Add(area);
			Controls.Add(palette);
			Controls.Add(title);
		}

		public string Title
		{
			get { return title.Text; }
			set { title.Text = value; }
		}

		public MapletSelectionMode SelectionMode
		{
			get { return area.SelectionMode; }
			set { area.SelectionMode = value; }
		}

		/// <summary>
		/// The size the hex map has within the maplet's present size.
		/// </summary>
		public Size DrawAreaSize
		{
			get { return new Size(ClientSize.Width, ClientSize.Height - titleHeight - paletteHeight); }
		}

		/// <summary>
		/// Sets the colours of the palette and the values of its first and last colour.
		/// </summary>
		public void SetPalette(ColorMap cm, double min, double max)
		{
			colorMap = cm;
			this.min = min;
			this.max = max;
			palette.Invalidate();
		}

		/// <summary>
		/// Shows the colour of each node, colors[column, row], and its hits, histogram entry
		/// column + row * width, on a width x height map.
		/// </summary>
		public void PlotData(Color[,] colors, Jaltavan.Maths.Matrix histogram, int width, int height)
		{
			area.SetData(colors, histogram, width, height);
		}

		/// <summary>
		/// Shows a selection made elsewhere, (row, column) points, without passing it on.
		/// </summary>
		public void ExternalSelect(Point[] p)
		{
			area.ExternalSelect(p);
		}

		private void area_ManualSelection(Point[] p)
		{
			if (SelectionBroadcasted != null)
				SelectionBroadcasted(this, p);
		}

		private void area_PositionChanged(Point p)
		{
			if (PositionChanged != null)
				PositionChanged(p);
		}

		private Rectangle PaletteBar
		{
			get { return new Rectangle(5, 3, palette.Width - 10, 16); }
		}

		private void palette_Paint(object sender, PaintEventArgs e)
		{
			if (colorMap == null || colorMap.Count == 0)
				return;
			Rectangle bar = PaletteBar;
			for (int i = 0; i < colorMap.Count; i++)
			{
				int x0 = bar.Left + i * bar.Width / colorMap.Count;
				int x1 = bar.Left + (i + 1) * bar.Width / colorMap.Count;
				using (Brush b = new SolidBrush(colorMap[i]))
					e.Graphics.FillRectangle(b, x0, bar.Top, x1 - x0, bar.Height);
			}
			e.Graphics.DrawRectangle(Pens.Gray, bar);
			string low = min.ToString("G4");
			string high = max.ToString("G4");
			SizeF hs = e.Graphics.MeasureString(high, Font);
			e.Graphics.DrawString(low, Font, Brushes.Black, bar.Left, bar.Bottom + 2);
			e.Graphics.DrawString(high, Font, Brushes.Black, bar.Right - hs.Width, bar.Bottom + 2);
		}

		private void palette_MouseClick(object sender, MouseEventArgs e)
		{
			Rectangle bar = PaletteBar;
			if (colorMap == null || colorMap.Count == 0 || !bar.Contains(e.Location))
				return;
			int i = (e.X - bar.Left) * colorMap.Count / bar.Width;
			List<Color> c = new List<Color>();
			c.Add(colorMap[Math.Min(i, colorMap.Count - 1)]);
			area.SelectByColor(c, e.Button == MouseButtons.Right);
		}
	}
}
