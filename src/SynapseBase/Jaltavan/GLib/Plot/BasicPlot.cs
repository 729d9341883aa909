using System;
using System.Drawing;
using Jaltavan.Maths;

namespace Jaltavan.GLib.Plot
{
    /// <summary>
    /// A simple class that plots a datachannel. 
    /// </summary>
    public class BasicPlot : DataPlot
    {
        Matrix data;
        bool resample = true;
        
        public BasicPlot(Matrix data)
        {
            this.data = data;
        }

        /// <summary>
        /// Plots the data to the specified graphics instance. Uses default ColorSet
        /// and pen thickness = 2
        /// </summary>
        /// <param name="gr">The target Graphics</param>
        /// <param name="plotsize">Size of the resulting image.</param>
        public void Plot(Graphics gr, Size plotsize)
        {
            ColorSet cs = new ColorSet();
            Pen p = new Pen(cs[0], 2);
            Plot(gr, plotsize, new Point(0, 0), cs, p);
        }

        /// <summary>
        /// Plots the data to the specified graphics instance. Uses default ColorSet
        /// and pen thickness = 2
        /// </summary>
        /// <param name="gr">The target Graphics</param>
        /// <param name="plotsize">Size of the resulting image.</param>
        /// <param name="origin">Position of the plot area.</param>
        public void Plot(Graphics gr, Size plotsize, Point origin)
        {
            ColorSet cs = new ColorSet();
            Pen p = new Pen(cs[0], 2);
            Plot(gr, plotsize, origin, cs, p);
        }
        
        /// <summary>
        /// Plots the data to the specified graphics instance. Uses the first color in the supplied colorset
        /// with a pen size of 1
        /// </summary>
        /// <param name="gr">The target Graphics</param>
        /// <param name="plotsize">Size of the resulting image.</param>
        /// <param name="origin">Position of the plot area.</param>
        /// <param name="cs">The colors used to plot the datachannels.</param>
        public void Plot(Graphics gr, Size plotsize, Point origin, ColorSet cs) 
        {
            Pen p = new Pen(cs[0], 1);
            Plot(gr, plotsize, origin, cs, p);
        }

        /// <summary>
        /// Plots the data to the specified graphics instance. Uses default ColorSet
        /// </summary>
        /// <param name="gr">The target Graphics</param>
        /// <param name="plotsize">Size of the resulting image.</param>
        /// <param name="origin">Position of the plot area.</param>
        /// <param name="p">The pen that defines the  datachannels in terms of thickness and style.</param>
        public void Plot(Graphics gr, Size plotsize, Point origin, Pen p)
        {
            ColorSet cs = new ColorSet();
            Plot(gr, plotsize, origin, cs, p);
        }

        /// <summary>
        /// Plots "data" to the specified Graphics instance. 
        /// </summary>
        /// <param name="gr"> The drawing surface.</param>
        /// <param name="r">The rectangle that defines the area on wich the data is projected</param>
        /// <param name="data">The DataChannels you wish to project</param>
        void DataPlot.Plot(Graphics gr, Rectangle r, params Matrix[] data)
        {
            ColorSet cs = new ColorSet();
            // Only the first matrix is plotted; any others passed are ignored.
            this.data = data[0];
            Plot(gr, r,cs, new Pen(cs[0],1), false);
        }

        public void Plot(Graphics gr, Size plotsize, Point origin, bool padding)
        {
            ColorSet cs = new ColorSet();
            Plot(gr, plotsize, origin, cs, new Pen(cs[0], 1),padding);
        }

        public void Plot(Graphics gr, Size plotsize, Point origin, ColorSet cs, Pen pen)
        {
            this.Plot(gr, plotsize, origin, cs, pen, true);
        }

        /// <summary>
        /// Plots the data to the specified graphics instance. 
        /// </summary>
        /// <param name="gr">The target Graphics</param>
        /// <param name="r">Position and size of the plot area.</param>
        /// <param name="cs">The colors used to plot the datachannels.</param>
        /// <param name="pen">The pen that defines the  datachannels in terms of thickness and style.</param>
        /// <param name="padding">Set to false if you do not want to pad around the edges to compensate for the pen's width</param>
        public void Plot(Graphics gr, Rectangle r, ColorSet cs, Pen pen, bool padding)
        {
            Plot(gr, r.Size, new Point(r.X, r.Y), cs, pen, padding);
        }
        

        public void Plot(Graphics gr, Size plotsize, Point origin, ColorSet cs, Pen pen, bool padding)
        {
            Matrix m = data;
            // One min and max over the whole matrix, so every column shares one vertical scale.
            double max = m.Max();
            double min = m.Min();

            if ( padding)
            {
                // Shrinks each side by the pen width so thick lines aren't clipped at the edges.
                // Example: width 2 on a 100x50 area gives 96x46 starting at (+2,+2).
                plotsize.Width -= 2*(int)pen.Width;
                plotsize.Height -= 2*(int)pen.Width;
                
                origin.X += (int)pen.Width;
                origin.Y += (int)pen.Width;
            }

            for ( int i=0;i<m.Columns;i++)
            {
                // Set inside the loop, but it applies to the whole surface and stays on after the
                // call.
                gr.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                double[] channel =m[false,new int[] { i}].Data;
                // Resampling caps the points at one per pixel column before drawing the curve.
                if ( resample )
                    channel = ReSampleData(channel,plotsize.Width);
                Point[] pts = ChannelToScreen(channel,max,min, plotsize,origin);

                // DrawCurve needs at least two points, so a single point is not drawn.
                if ( pts.Length > 1)
                    gr.DrawCurve(pen , pts);
            }
        }
        
        private Point[] ChannelToScreen (double[] data, double maxval, double minval, Size plotsize , Point origin)
        {
            double pixelsPerStep = (double)plotsize.Width / (double)data.Length;
            // If every value is equal, max minus min is zero, so the scale is zero and the line lies flat.
            double pixelsPerVal = (maxval == minval) ? 0 : (double)plotsize.Height / (double)(maxval - minval);

            PointCollection pts = new PointCollection();
            for ( int i=0;i<data.Length;i++)
            { 
                int x = (int)Math.Round(i*pixelsPerStep);
                // Screen y grows downward, so the value is flipped: min goes to the bottom and max
                // to the top.
                int y = (int)Math.Round(plotsize.Height - ((data[i]-minval)*pixelsPerVal));
        
                Point pt = new Point(x+origin.X,y+origin.Y);
                // Skips a point identical to the previous one, so dense data doesn't stack points
                // on one pixel.
                if ( pts.Count != 0 )
                    if ( pt.X == pts[pts.Count-1].X)
                        if ( pt.Y == pts[pts.Count-1].Y)
                            continue; // Almost 1-1 relationship between # of points and # of pixels in x dim, so no need adding multiple onto same spot ;)
                pts.Add( pt );
            }
            return pts.ToPointArray();
        }
    
        private double[] ReSampleData (double[] data,int len)
        {
           
            double[] newdata = new double[len];
            try
            {
                // Only downsamples; shorter data is returned as it is and not stretched.
                if ( data.Length > len)
                {
                    // Takes every rate-th sample. Example: 1000 samples into 250 pixels gives rate
                    // 4, so indexes 0, 4, 8 and so on.
                    double rate = (double)data.Length / (double)len;
                    double pos = 0;
                    for (int i = 0; i < len; i++)
                    {
                        newdata[i] = data[(int)pos];
                        pos += rate;
                    }
                    return newdata;
                }
                else 
                    return data;
            }
            catch (Exception e)
            {
                Console.WriteLine("Something fucked up\n" + e);
                return data;
            }
        }

        /// <summary>
        /// Gets or sets the data that will be plotted.
        /// </summary>
        public Matrix Data
        {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        /// If true, data is resampled so that there is at most one data-point per pixel. Default value is true, and false is how it previously acted.
        /// </summary>
        public bool ReSample
        {
            get { return resample; }
            set { resample = value; }
        }
    }
}
