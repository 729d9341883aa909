// A stand-in for NPlot written for this build: the legend of a plot and the names shared by
// plot surfaces, written from how the project's plots use them and drawn with GDI+.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace NPlot
{
    /// <summary>
    /// What every plot surface is.
    /// </summary>
    public interface IPlotSurface2D
    {
    }

    /// <summary>
    /// The names of the sides of a plot area.
    /// </summary>
    public static class PlotSurface2D
    {
        /// <summary>
        /// The sides an x axis can stand on.
        /// </summary>
        public enum XAxisPosition
        {
            Top,
            Bottom
        }

        /// <summary>
        /// The sides a y axis can stand on.
        /// </summary>
        public enum YAxisPosition
        {
            Left,
            Right
        }
    }

    /// <summary>
    /// A box that lists the labelled plots of a surface, each with a sample of how it is drawn.
    /// By default it stands right of the plot area, level with its top.
    /// </summary>
    public class Legend
    {
        /// <summary>
        /// Whether the legend stands inside the plot area along an edge, or outside next to it.
        /// </summary>
        public enum Placement
        {
            Inside,
            Outside
        }

        private const int SampleWidth = 20;
        private PlotSurface2D.XAxisPosition xAttach = PlotSurface2D.XAxisPosition.Top;
        private PlotSurface2D.YAxisPosition yAttach = PlotSurface2D.YAxisPosition.Right;
        private Placement verticalEdgePlacement = Placement.Inside;
        private Placement horizontalEdgePlacement = Placement.Outside;
        private int yOffset;

        /// <summary>
        /// Puts the legend at the corner of the plot area where the given sides meet.
        /// </summary>
        public void AttachTo(PlotSurface2D.XAxisPosition xa, PlotSurface2D.YAxisPosition ya)
        {
            xAttach = xa;
            yAttach = ya;
        }

        /// <summary>
        /// Inside or outside the top or bottom edge the legend is attached to.
        /// </summary>
        public Placement VerticalEdgePlacement
        {
            get { return verticalEdgePlacement; }
            set { verticalEdgePlacement = value; }
        }

        /// <summary>
        /// Inside or outside the left or right edge the legend is attached to.
        /// </summary>
        public Placement HorizontalEdgePlacement
        {
            get { return horizontalEdgePlacement; }
            set { horizontalEdgePlacement = value; }
        }

        /// <summary>
        /// Pixels the legend is moved down from where it would stand.
        /// </summary>
        public int YOffset
        {
            get { return yOffset; }
            set { yOffset = value; }
        }

        internal bool OnRight
        {
            get { return yAttach == PlotSurface2D.YAxisPosition.Right; }
        }

        /// <summary>
        /// The size of the legend box for the given plots.
        /// </summary>
        internal Size Measure(Graphics g, Font font, List<BaseSequencePlot> plots)
        {
            int width = 0;
            foreach (BaseSequencePlot p in plots)
                width = Math.Max(width, (int)Math.Ceiling(g.MeasureString(p.Label, font).Width));
            int row = (int)Math.Ceiling(font.GetHeight(g)) + 2;
            return new Size(SampleWidth + width + 12, row * plots.Count + 6);
        }

        /// <summary>
        /// Draws the legend at its place by the plot area.
        /// </summary>
        internal void Draw(Graphics g, Font font, Rectangle area, List<BaseSequencePlot> plots)
        {
            if (plots.Count == 0)
                return;
            Size size = Measure(g, font, plots);
            int x, y;
            bool inside = horizontalEdgePlacement == Placement.Inside;
            if (OnRight)
                x = inside ? area.Right - size.Width - 4 : area.Right + 6;
            else
                x = inside ? area.Left + 4 : area.Left - size.Width - 6;
            inside = verticalEdgePlacement == Placement.Inside;
            if (xAttach == PlotSurface2D.XAxisPosition.Top)
                y = inside ? area.Top + 4 : area.Top - size.Height - 4;
            else
                y = inside ? area.Bottom - size.Height - 4 : area.Bottom + 4;
            y += yOffset;
            Rectangle box = new Rectangle(x, y, size.Width, size.Height);
            g.FillRectangle(Brushes.White, box);
            g.DrawRectangle(Pens.Black, box);
            int row = (int)Math.Ceiling(font.GetHeight(g)) + 2;
            for (int i = 0; i < plots.Count; i++)
            {
                int top = y + 3 + i * row;
                plots[i].DrawLegendSample(g, new Rectangle(x + 4, top, SampleWidth, row));
                g.DrawString(plots[i].Label, font, Brushes.Black, x + 8 + SampleWidth, top + 1);
            }
        }
    }
}
