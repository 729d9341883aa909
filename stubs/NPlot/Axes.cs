// A stand-in for NPlot written for this build: the axes of a plot (world range, label, ticks),
// written from how the project's plots use them.
using System;
using System.Collections.Generic;

namespace NPlot
{
    /// <summary>
    /// One axis of a plot: the range of world values shown along a side of the plot area, its
    /// label and its ticks. Values are placed linearly in the axis' own scale (the value itself,
    /// or its logarithm on a <see cref="LogAxis"/>).
    /// </summary>
    public abstract class Axis
    {
        private double worldMin = double.NaN;
        private double worldMax = double.NaN;
        private string label = "";
        private float ticksAngle = (float)(-Math.PI / 2);

        /// <summary>
        /// The world value at the start of the axis.
        /// </summary>
        public double WorldMin
        {
            get { return worldMin; }
            set { worldMin = value; }
        }

        /// <summary>
        /// The world value at the end of the axis.
        /// </summary>
        public double WorldMax
        {
            get { return worldMax; }
            set { worldMax = value; }
        }

        /// <summary>
        /// The text written along the axis.
        /// </summary>
        public string Label
        {
            get { return label; }
            set { label = value ?? ""; }
        }

        /// <summary>
        /// Angle of the tick marks against the axis line, in radians. The default, -π/2, draws
        /// them out of the plot area; π/2 draws them into it.
        /// </summary>
        public float TicksAngle
        {
            get { return ticksAngle; }
            set { ticksAngle = value; }
        }

        /// <summary>
        /// A copy of this axis.
        /// </summary>
        internal abstract Axis Clone();

        /// <summary>
        /// Copies the settings every axis has from another one.
        /// </summary>
        internal void CopyFrom(Axis a)
        {
            worldMin = a.worldMin;
            worldMax = a.worldMax;
            label = a.label;
            ticksAngle = a.ticksAngle;
        }

        /// <summary>
        /// The value in the axis' own scale; NaN for values the axis cannot show.
        /// </summary>
        internal virtual double Scale(double w)
        {
            return w;
        }

        /// <summary>
        /// The world value of a value in the axis' own scale.
        /// </summary>
        internal virtual double Unscale(double s)
        {
            return s;
        }

        /// <summary>
        /// Whether a data value can widen this axis.
        /// </summary>
        internal bool Accepts(double w)
        {
            double s = Scale(w);
            return !double.IsNaN(s) && !double.IsInfinity(s);
        }

        /// <summary>
        /// Widens the range so that it takes in the given value. An axis without a range takes
        /// the value as both ends.
        /// </summary>
        internal void Include(double w)
        {
            if (!Accepts(w))
                return;
            if (double.IsNaN(worldMin) || w < worldMin)
                worldMin = w;
            if (double.IsNaN(worldMax) || w > worldMax)
                worldMax = w;
        }

        /// <summary>
        /// The range to draw, in the axis' own scale. A missing or unusable end is made up from
        /// the other, and an empty range is widened so that it has a length.
        /// </summary>
        internal void Span(out double lo, out double hi)
        {
            lo = Scale(worldMin);
            hi = Scale(worldMax);
            bool loOk = !double.IsNaN(lo) && !double.IsInfinity(lo);
            bool hiOk = !double.IsNaN(hi) && !double.IsInfinity(hi);
            if (!loOk && !hiOk)
            {
                lo = 0;
                hi = 1;
            }
            else if (!loOk)
                lo = hi - 1;
            else if (!hiOk)
                hi = lo + 1;
            if (hi < lo)
            {
                double t = lo;
                lo = hi;
                hi = t;
            }
            double size = Math.Max(1.0, Math.Max(Math.Abs(lo), Math.Abs(hi)));
            if (hi - lo <= size * 1e-12)
            {
                double c = (lo + hi) / 2;
                double d = Math.Max(Math.Abs(c) * 0.05, 0.5);
                lo = c - d;
                hi = c + d;
            }
        }

        /// <summary>
        /// Sets the range from ends given in the axis' own scale.
        /// </summary>
        internal void SetSpan(double lo, double hi)
        {
            worldMin = Unscale(lo);
            worldMax = Unscale(hi);
        }

        /// <summary>
        /// The pixel position of a world value, where p0 is the pixel of the start of the axis
        /// and p1 that of its end. NaN for values the axis cannot show.
        /// </summary>
        internal double ToPixel(double w, double p0, double p1)
        {
            double lo, hi;
            Span(out lo, out hi);
            return p0 + (Scale(w) - lo) / (hi - lo) * (p1 - p0);
        }

        /// <summary>
        /// The world value at a pixel position, where p0 is the pixel of the start of the axis
        /// and p1 that of its end.
        /// </summary>
        internal double ToWorld(double p, double p0, double p1)
        {
            double lo, hi;
            Span(out lo, out hi);
            return Unscale(lo + (p - p0) / (p1 - p0) * (hi - lo));
        }

        /// <summary>
        /// Fills the ticks to draw: major tick values with their texts, and the finer steps
        /// between them for a fine grid. At most about maxCount major ticks are made.
        /// </summary>
        internal virtual void MakeTicks(int maxCount, List<double> major, List<string> texts, List<double> minor)
        {
            double lo, hi;
            Span(out lo, out hi);
            LinearTicks(lo, hi, maxCount, major, texts, minor);
        }

        /// <summary>
        /// Ticks at round steps (1, 2 or 5 times a power of ten) between lo and hi.
        /// </summary>
        internal static void LinearTicks(double lo, double hi, int maxCount, List<double> major, List<string> texts, List<double> minor)
        {
            double raw = (hi - lo) / Math.Max(1, maxCount);
            double mag = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double f = raw / mag;
            double step = (f <= 1 ? 1 : f <= 2 ? 2 : f <= 5 ? 5 : 10) * mag;
            if (!(step > 0) || double.IsInfinity(step))
                return;
            double first = Math.Ceiling(lo / step) * step;
            for (int i = 0; i < 1000; i++)
            {
                double v = first + i * step;
                if (v > hi + step * 1e-9)
                    break;
                if (Math.Abs(v) < step * 1e-9)
                    v = 0;
                major.Add(v);
                texts.Add(v.ToString("G6"));
            }
            double fine = step / 5;
            double firstFine = Math.Ceiling(lo / fine) * fine;
            for (int i = 0; i < 5000; i++)
            {
                double v = firstFine + i * fine;
                if (v > hi)
                    break;
                minor.Add(v);
            }
        }
    }

    /// <summary>
    /// An axis that places values linearly.
    /// </summary>
    public class LinearAxis : Axis
    {
        /// <summary>
        /// An axis from 0 to 1.
        /// </summary>
        public LinearAxis()
            : this(0, 1)
        {
        }

        /// <summary>
        /// An axis from worldMin to worldMax.
        /// </summary>
        public LinearAxis(double worldMin, double worldMax)
        {
            WorldMin = worldMin;
            WorldMax = worldMax;
        }

        internal override Axis Clone()
        {
            LinearAxis a = new LinearAxis();
            a.CopyFrom(this);
            return a;
        }
    }

    /// <summary>
    /// An axis that places values by their logarithm; it shows positive values only.
    /// </summary>
    public class LogAxis : Axis
    {
        /// <summary>
        /// An axis without a range; it takes the range of the data added to its surface.
        /// </summary>
        public LogAxis()
        {
        }

        internal override Axis Clone()
        {
            LogAxis a = new LogAxis();
            a.CopyFrom(this);
            return a;
        }

        internal override double Scale(double w)
        {
            return w > 0 ? Math.Log10(w) : double.NaN;
        }

        internal override double Unscale(double s)
        {
            return Math.Pow(10, s);
        }

        /// <summary>
        /// Ticks at powers of ten, or at round steps when the range spans less than a decade.
        /// </summary>
        internal override void MakeTicks(int maxCount, List<double> major, List<string> texts, List<double> minor)
        {
            double lo, hi;
            Span(out lo, out hi);
            if (hi - lo < 1)
            {
                List<double> m = new List<double>();
                List<double> n = new List<double>();
                List<string> t = new List<string>();
                LinearTicks(Unscale(lo), Unscale(hi), maxCount, m, t, n);
                major.AddRange(m);
                texts.AddRange(t);
                minor.AddRange(n);
                return;
            }
            int step = Math.Max(1, (int)Math.Ceiling((hi - lo) / Math.Max(1, maxCount)));
            for (double e = Math.Ceiling(lo); e <= hi && major.Count < 1000; e += step)
            {
                double v = Math.Pow(10, e);
                major.Add(v);
                texts.Add(v.ToString("G6"));
            }
            for (double e = Math.Floor(lo); step == 1 && e <= hi; e++)
            {
                for (int k = 1; k < 10; k++)
                {
                    double v = k * Math.Pow(10, e);
                    double s = Math.Log10(v);
                    if (s >= lo && s <= hi)
                        minor.Add(v);
                }
            }
        }
    }

    /// <summary>
    /// A linear axis whose ticks are texts placed at given values.
    /// </summary>
    public class LabelAxis : Axis
    {
        private readonly List<double> values = new List<double>();
        private readonly List<string> labels = new List<string>();

        /// <summary>
        /// An axis with the range, label and tick angle of the given one (if any) and no texts.
        /// </summary>
        public LabelAxis(Axis a)
        {
            if (a != null)
                CopyFrom(a);
        }

        /// <summary>
        /// Adds a text to show at a world value.
        /// </summary>
        public void AddLabel(string name, double val)
        {
            values.Add(val);
            labels.Add(name);
            Include(val);
        }

        internal override Axis Clone()
        {
            LabelAxis a = new LabelAxis(this);
            a.values.AddRange(values);
            a.labels.AddRange(labels);
            return a;
        }

        /// <summary>
        /// The texts inside the range; when there are more than maxCount, every k-th one.
        /// </summary>
        internal override void MakeTicks(int maxCount, List<double> major, List<string> texts, List<double> minor)
        {
            double lo, hi;
            Span(out lo, out hi);
            List<int> inside = new List<int>();
            for (int i = 0; i < values.Count; i++)
            {
                if (values[i] >= lo && values[i] <= hi)
                    inside.Add(i);
            }
            int every = Math.Max(1, (int)Math.Ceiling(inside.Count / (double)Math.Max(1, maxCount)));
            for (int i = 0; i < inside.Count; i += every)
            {
                major.Add(values[inside[i]]);
                texts.Add(labels[inside[i]]);
            }
        }
    }
}
