// A stand-in for NPlot written for this build: the things drawn in a plot area (line, point and
// histogram plots, a filled region between two lines, straight lines, a grid) and their markers
// and brushes, written from how the project's plots use them and drawn with GDI+.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace NPlot
{
    /// <summary>
    /// Something a plot surface draws in its plot area.
    /// </summary>
    public interface IDrawable
    {
        /// <summary>
        /// Draws into the plot area, placing world values with the two axes.
        /// </summary>
        void Draw(Graphics g, Rectangle area, Axis xAxis, Axis yAxis);
    }

    /// <summary>
    /// Gives the brush that fills a rectangle.
    /// </summary>
    public interface IRectangleBrush
    {
        /// <summary>
        /// The brush for the given rectangle.
        /// </summary>
        Brush Get(Rectangle rectangle);
    }

    /// <summary>
    /// Brushes for filled rectangles.
    /// </summary>
    public class RectangleBrushes
    {
        /// <summary>
        /// Fills with one colour.
        /// </summary>
        public class Solid : IRectangleBrush
        {
            private readonly Brush brush;

            public Solid(Color color)
            {
                brush = new SolidBrush(color);
            }

            public Brush Get(Rectangle rectangle)
            {
                return brush;
            }
        }
    }

    /// <summary>
    /// The shape, size and colour drawn at each point of a <see cref="PointPlot"/>.
    /// </summary>
    public class Marker
    {
        /// <summary>
        /// The shapes a marker can have.
        /// </summary>
        public enum MarkerType
        {
            Circle,
            FilledCircle,
            FilledTriangle
        }

        private readonly MarkerType type;
        private readonly int size;
        private readonly Pen pen;
        private readonly Brush brush;

        /// <summary>
        /// A marker of the given shape, size in pixels and colour.
        /// </summary>
        public Marker(MarkerType type, int size, Color color)
        {
            this.type = type;
            this.size = Math.Max(1, size);
            pen = new Pen(color);
            brush = new SolidBrush(color);
        }

        internal int Size
        {
            get { return size; }
        }

        /// <summary>
        /// Draws the marker centred on a pixel position.
        /// </summary>
        internal void Draw(Graphics g, float x, float y)
        {
            float h = size / 2f;
            switch (type)
            {
                case MarkerType.Circle:
                    g.DrawEllipse(pen, x - h, y - h, size, size);
                    break;
                case MarkerType.FilledCircle:
                    g.FillEllipse(brush, x - h, y - h, size, size);
                    break;
                case MarkerType.FilledTriangle:
                    g.FillPolygon(brush, new PointF[] { new PointF(x, y - h), new PointF(x + h, y + h), new PointF(x - h, y + h) });
                    break;
            }
        }
    }

    /// <summary>
    /// A plot of a sequence of values: ordinate values, with abscissa values or, without them,
    /// the position of each value in the sequence.
    /// </summary>
    public abstract class BaseSequencePlot : IDrawable
    {
        private object ordinateData;
        private object abscissaData;
        private string label = "";

        /// <summary>
        /// The values to plot; the same as <see cref="OrdinateData"/>.
        /// </summary>
        public object DataSource
        {
            get { return ordinateData; }
            set { ordinateData = value; }
        }

        /// <summary>
        /// The y values: an array or other sequence of numbers.
        /// </summary>
        public object OrdinateData
        {
            get { return ordinateData; }
            set { ordinateData = value; }
        }

        /// <summary>
        /// The x values: an array or other sequence of numbers, or null for 0, 1, 2, ...
        /// </summary>
        public object AbscissaData
        {
            get { return abscissaData; }
            set { abscissaData = value; }
        }

        /// <summary>
        /// The name shown in the legend.
        /// </summary>
        public string Label
        {
            get { return label; }
            set { label = value ?? ""; }
        }

        /// <summary>
        /// The points to plot; as many as the shorter of the two sequences.
        /// </summary>
        internal void GetPoints(out double[] x, out double[] y)
        {
            y = ToDoubles(ordinateData) ?? new double[0];
            x = ToDoubles(abscissaData);
            if (x == null)
            {
                x = new double[y.Length];
                for (int i = 0; i < x.Length; i++)
                    x[i] = i;
            }
            int n = Math.Min(x.Length, y.Length);
            if (x.Length != n)
                Array.Resize(ref x, n);
            if (y.Length != n)
                Array.Resize(ref y, n);
        }

        /// <summary>
        /// The numbers of a data object, or null when it holds none.
        /// </summary>
        private static double[] ToDoubles(object data)
        {
            double[] d = data as double[];
            if (d != null || data == null || data is string)
                return d;
            IEnumerable e = data as IEnumerable;
            if (e == null)
                return null;
            List<double> list = new List<double>();
            foreach (object o in e)
                list.Add(Convert.ToDouble(o, CultureInfo.InvariantCulture));
            return list.ToArray();
        }

        /// <summary>
        /// Adds the x and y values the axes must take in to show the whole plot.
        /// </summary>
        internal virtual void Extents(List<double> xs, List<double> ys)
        {
            double[] x, y;
            GetPoints(out x, out y);
            xs.AddRange(x);
            ys.AddRange(y);
        }

        public abstract void Draw(Graphics g, Rectangle area, Axis xAxis, Axis yAxis);

        /// <summary>
        /// Draws what stands for this plot in a legend.
        /// </summary>
        internal abstract void DrawLegendSample(Graphics g, Rectangle r);

        /// <summary>
        /// The pixel positions of the points; NaN where a value cannot be shown.
        /// </summary>
        internal void GetPixels(Rectangle area, Axis xAxis, Axis yAxis, out double[] px, out double[] py)
        {
            double[] x, y;
            GetPoints(out x, out y);
            px = new double[x.Length];
            py = new double[y.Length];
            for (int i = 0; i < x.Length; i++)
            {
                px[i] = xAxis.ToPixel(x[i], area.Left, area.Right);
                py[i] = yAxis.ToPixel(y[i], area.Bottom, area.Top);
            }
        }

        internal static bool Finite(double v)
        {
            return !double.IsNaN(v) && !double.IsInfinity(v);
        }

        /// <summary>
        /// Cuts the segment from (x0, y0) to (x1, y1) to the rectangle (Liang-Barsky); false when
        /// none of it lies inside.
        /// </summary>
        internal static bool ClipSegment(ref double x0, ref double y0, ref double x1, ref double y1, RectangleF r)
        {
            double t0 = 0, t1 = 1, dx = x1 - x0, dy = y1 - y0;
            double[] p = { -dx, dx, -dy, dy };
            double[] q = { x0 - r.Left, r.Right - x0, y0 - r.Top, r.Bottom - y0 };
            for (int i = 0; i < 4; i++)
            {
                if (p[i] == 0)
                {
                    if (q[i] < 0)
                        return false;
                    continue;
                }
                double t = q[i] / p[i];
                if (p[i] < 0)
                    t0 = Math.Max(t0, t);
                else
                    t1 = Math.Min(t1, t);
                if (t0 > t1)
                    return false;
            }
            double ox = x0, oy = y0;
            x0 = ox + t0 * dx;
            y0 = oy + t0 * dy;
            x1 = ox + t1 * dx;
            y1 = oy + t1 * dy;
            return true;
        }
    }

    /// <summary>
    /// Joins the points with a line.
    /// </summary>
    public class LinePlot : BaseSequencePlot
    {
        private Pen pen = new Pen(Color.Black);

        public LinePlot()
        {
        }

        /// <summary>
        /// A line through the given y values at the given x values.
        /// </summary>
        public LinePlot(object dataSource, object abscissaData)
        {
            DataSource = dataSource;
            AbscissaData = abscissaData;
        }

        /// <summary>
        /// The pen the line is drawn with.
        /// </summary>
        public Pen Pen
        {
            get { return pen; }
            set { pen = value; }
        }

        /// <summary>
        /// The colour of the line.
        /// </summary>
        public Color Color
        {
            get { return pen.Color; }
            set { pen.Color = value; }
        }

        /// <summary>
        /// Draws the line in runs of shown points; a value that cannot be shown breaks it.
        /// </summary>
        public override void Draw(Graphics g, Rectangle area, Axis xAxis, Axis yAxis)
        {
            double[] px, py;
            GetPixels(area, xAxis, yAxis, out px, out py);
            RectangleF clip = RectangleF.Inflate(area, 1, 1);
            List<PointF> run = new List<PointF>();
            for (int i = 1; i < px.Length; i++)
            {
                double x0 = px[i - 1], y0 = py[i - 1], x1 = px[i], y1 = py[i];
                if (Finite(x0) && Finite(y0) && Finite(x1) && Finite(y1) && ClipSegment(ref x0, ref y0, ref x1, ref y1, clip))
                {
                    PointF a = new PointF((float)x0, (float)y0);
                    if (run.Count > 0 && run[run.Count - 1] != a)
                        Flush(g, run);
                    if (run.Count == 0)
                        run.Add(a);
                    run.Add(new PointF((float)x1, (float)y1));
                }
                else
                {
                    Flush(g, run);
                }
            }
            Flush(g, run);
        }

        private void Flush(Graphics g, List<PointF> run)
        {
            if (run.Count > 1)
                g.DrawLines(pen, run.ToArray());
            run.Clear();
        }

        /// <summary>
        /// The points of the line in pixels, for a region drawn between two lines.
        /// </summary>
        internal List<PointF> Outline(Rectangle area, Axis xAxis, Axis yAxis)
        {
            double[] px, py;
            GetPixels(area, xAxis, yAxis, out px, out py);
            RectangleF far = RectangleF.Inflate(area, 1000, 1000);
            List<PointF> points = new List<PointF>();
            for (int i = 0; i < px.Length; i++)
            {
                if (Finite(px[i]) && Finite(py[i]))
                {
                    points.Add(new PointF((float)Math.Max(far.Left, Math.Min(far.Right, px[i])), (float)Math.Max(far.Top, Math.Min(far.Bottom, py[i]))));
                }
            }
            return points;
        }

        internal override void DrawLegendSample(Graphics g, Rectangle r)
        {
            int y = r.Top + r.Height / 2;
            g.DrawLine(pen, r.Left, y, r.Right, y);
        }
    }

    /// <summary>
    /// Draws a marker at each point.
    /// </summary>
    public class PointPlot : BaseSequencePlot
    {
        private Marker marker = new Marker(Marker.MarkerType.Circle, 5, Color.Black);

        public PointPlot()
        {
        }

        /// <summary>
        /// A plot that draws the given marker at each point.
        /// </summary>
        public PointPlot(Marker marker)
        {
            Marker = marker;
        }

        /// <summary>
        /// The marker drawn at each point.
        /// </summary>
        public Marker Marker
        {
            get { return marker; }
            set { marker = value ?? new Marker(Marker.MarkerType.Circle, 5, Color.Black); }
        }

        public override void Draw(Graphics g, Rectangle area, Axis xAxis, Axis yAxis)
        {
            double[] px, py;
            GetPixels(area, xAxis, yAxis, out px, out py);
            RectangleF inside = RectangleF.Inflate(area, 0.5f, 0.5f);
            for (int i = 0; i < px.Length; i++)
            {
                if (px[i] >= inside.Left && px[i] <= inside.Right && py[i] >= inside.Top && py[i] <= inside.Bottom)
                    marker.Draw(g, (float)px[i], (float)py[i]);
            }
        }

        internal override void DrawLegendSample(Graphics g, Rectangle r)
        {
            marker.Draw(g, r.Left + r.Width / 2f, r.Top + r.Height / 2f);
        }
    }

    /// <summary>
    /// Draws a bar for each point, from zero to the y value. A bar is as wide as the step to
    /// the next x value (the last one as the step before it); it starts at its x value, or is
    /// centred on it when <see cref="Center"/> is set.
    /// </summary>
    public class HistogramPlot : BaseSequencePlot
    {
        private bool center = true;
        private bool filled;
        private IRectangleBrush rectangleBrush = new RectangleBrushes.Solid(Color.Black);

        /// <summary>
        /// Whether each bar is centred on its x value rather than starting at it.
        /// </summary>
        public bool Center
        {
            get { return center; }
            set { center = value; }
        }

        /// <summary>
        /// Whether the bars are filled with <see cref="RectangleBrush"/>; else only outlined.
        /// </summary>
        public bool Filled
        {
            get { return filled; }
            set { filled = value; }
        }

        /// <summary>
        /// What the bars are filled with.
        /// </summary>
        public IRectangleBrush RectangleBrush
        {
            get { return rectangleBrush; }
            set { rectangleBrush = value; }
        }

        /// <summary>
        /// The left and right x of each bar.
        /// </summary>
        private void Bars(double[] x, out double[] left, out double[] right)
        {
            left = new double[x.Length];
            right = new double[x.Length];
            for (int i = 0; i < x.Length; i++)
            {
                double w = i + 1 < x.Length ? x[i + 1] - x[i] : i > 0 ? x[i] - x[i - 1] : 1;
                left[i] = center ? x[i] - w / 2 : x[i];
                right[i] = left[i] + w;
            }
        }

        internal override void Extents(List<double> xs, List<double> ys)
        {
            double[] x, y, left, right;
            GetPoints(out x, out y);
            Bars(x, out left, out right);
            xs.AddRange(left);
            xs.AddRange(right);
            ys.AddRange(y);
            if (y.Length > 0)
                ys.Add(0);
        }

        public override void Draw(Graphics g, Rectangle area, Axis xAxis, Axis yAxis)
        {
            double[] x, y, left, right;
            GetPoints(out x, out y);
            Bars(x, out left, out right);
            double zero = yAxis.ToPixel(0, area.Bottom, area.Top);
            if (!Finite(zero))
                zero = area.Bottom;
            for (int i = 0; i < x.Length; i++)
            {
                double l = xAxis.ToPixel(left[i], area.Left, area.Right);
                double r = xAxis.ToPixel(right[i], area.Left, area.Right);
                double t = yAxis.ToPixel(y[i], area.Bottom, area.Top);
                if (!Finite(l) || !Finite(r) || !Finite(t))
                    continue;
                double x0 = Math.Max(area.Left, Math.Min(l, r)), x1 = Math.Min(area.Right, Math.Max(l, r));
                double y0 = Math.Max(area.Top, Math.Min(t, zero)), y1 = Math.Min(area.Bottom, Math.Max(t, zero));
                if (x1 <= x0 || y1 <= y0)
                    continue;
                Rectangle bar = Rectangle.FromLTRB((int)Math.Round(x0), (int)Math.Round(y0), (int)Math.Round(x1), (int)Math.Round(y1));
                if (filled)
                    g.FillRectangle(rectangleBrush.Get(bar), bar);
                else
                    g.DrawRectangle(Pens.Black, bar);
            }
        }

        internal override void DrawLegendSample(Graphics g, Rectangle r)
        {
            Rectangle box = new Rectangle(r.Left + r.Width / 4, r.Top + 1, r.Width / 2, r.Height - 2);
            if (filled)
                g.FillRectangle(rectangleBrush.Get(box), box);
            else
                g.DrawRectangle(Pens.Black, box);
        }
    }

    /// <summary>
    /// Fills the region between two lines.
    /// </summary>
    public class FilledRegion : IDrawable
    {
        private readonly LinePlot first;
        private readonly LinePlot second;
        private IRectangleBrush rectangleBrush = new RectangleBrushes.Solid(Color.LightGray);

        /// <summary>
        /// The region between two lines.
        /// </summary>
        public FilledRegion(LinePlot first, LinePlot second)
        {
            this.first = first;
            this.second = second;
        }

        /// <summary>
        /// What the region is filled with.
        /// </summary>
        public IRectangleBrush RectangleBrush
        {
            get { return rectangleBrush; }
            set { rectangleBrush = value; }
        }

        public void Draw(Graphics g, Rectangle area, Axis xAxis, Axis yAxis)
        {
            List<PointF> points = first.Outline(area, xAxis, yAxis);
            List<PointF> back = second.Outline(area, xAxis, yAxis);
            back.Reverse();
            points.AddRange(back);
            if (points.Count < 3)
                return;
            Region clip = g.Clip;
            g.SetClip(area);
            g.FillPolygon(rectangleBrush.Get(area), points.ToArray());
            g.Clip = clip;
        }
    }

    /// <summary>
    /// A line across the plot area at one y value.
    /// </summary>
    public class HorizontalLine : IDrawable
    {
        private readonly double ordinateValue;
        private readonly Pen pen;

        public HorizontalLine(double ordinateValue)
        {
            this.ordinateValue = ordinateValue;
            pen = new Pen(Color.Black);
        }

        public void Draw(Graphics g, Rectangle area, Axis xAxis, Axis yAxis)
        {
            double y = yAxis.ToPixel(ordinateValue, area.Bottom, area.Top);
            if (y >= area.Top && y <= area.Bottom)
                g.DrawLine(pen, area.Left, (float)y, area.Right, (float)y);
        }
    }

    /// <summary>
    /// A line across the plot area at one x value.
    /// </summary>
    public class VerticalLine : IDrawable
    {
        private readonly double abscissaValue;
        private readonly Pen pen;

        public VerticalLine(double abscissaValue, Color color)
        {
            this.abscissaValue = abscissaValue;
            pen = new Pen(color);
        }

        public void Draw(Graphics g, Rectangle area, Axis xAxis, Axis yAxis)
        {
            double x = xAxis.ToPixel(abscissaValue, area.Left, area.Right);
            if (x >= area.Left && x <= area.Right)
                g.DrawLine(pen, (float)x, area.Top, (float)x, area.Bottom);
        }
    }

    /// <summary>
    /// Lines across the plot area at the ticks of the axes.
    /// </summary>
    public class Grid : IDrawable
    {
        /// <summary>
        /// Coarse: lines at the major ticks; fine: also at the steps between them.
        /// </summary>
        public enum GridType
        {
            Coarse,
            Fine
        }

        private GridType horizontalGridType = GridType.Coarse;
        private GridType verticalGridType = GridType.Coarse;
        private readonly Pen majorGridPen = new Pen(Color.LightGray);
        private readonly Pen minorGridPen = new Pen(Color.FromArgb(236, 236, 236));

        /// <summary>
        /// The lines along the x axis (at the y ticks).
        /// </summary>
        public GridType HorizontalGridType
        {
            get { return horizontalGridType; }
            set { horizontalGridType = value; }
        }

        /// <summary>
        /// The lines along the y axis (at the x ticks).
        /// </summary>
        public GridType VerticalGridType
        {
            get { return verticalGridType; }
            set { verticalGridType = value; }
        }

        /// <summary>
        /// The pen of the lines at the major ticks.
        /// </summary>
        public Pen MajorGridPen
        {
            get { return majorGridPen; }
        }

        public void Draw(Graphics g, Rectangle area, Axis xAxis, Axis yAxis)
        {
            List<double> major = new List<double>(), minor = new List<double>();
            xAxis.MakeTicks(TickCount(area.Width, true), major, new List<string>(), minor);
            if (verticalGridType == GridType.Fine)
                Lines(g, minorGridPen, minor, xAxis, area, true);
            Lines(g, majorGridPen, major, xAxis, area, true);
            major.Clear();
            minor.Clear();
            yAxis.MakeTicks(TickCount(area.Height, false), major, new List<string>(), minor);
            if (horizontalGridType == GridType.Fine)
                Lines(g, minorGridPen, minor, yAxis, area, false);
            Lines(g, majorGridPen, major, yAxis, area, false);
        }

        private static void Lines(Graphics g, Pen pen, List<double> at, Axis axis, Rectangle area, bool vertical)
        {
            foreach (double v in at)
            {
                if (vertical)
                {
                    double x = axis.ToPixel(v, area.Left, area.Right);
                    if (x >= area.Left && x <= area.Right)
                        g.DrawLine(pen, (float)x, area.Top, (float)x, area.Bottom);
                }
                else
                {
                    double y = axis.ToPixel(v, area.Bottom, area.Top);
                    if (y >= area.Top && y <= area.Bottom)
                        g.DrawLine(pen, area.Left, (float)y, area.Right, (float)y);
                }
            }
        }

        /// <summary>
        /// About how many major ticks fit along an axis of the given length in pixels.
        /// </summary>
        internal static int TickCount(int length, bool horizontal)
        {
            return Math.Max(2, length / (horizontal ? 60 : 40));
        }
    }
}
