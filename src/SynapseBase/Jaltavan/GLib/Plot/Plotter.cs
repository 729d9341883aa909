using System;
using System.Drawing;
using Jaltavan.Maths;
using GraphicsContainer = System.Drawing.Drawing2D.GraphicsContainer;

namespace Jaltavan.GLib.Plot
{
    /// <summary>
    /// A structure thaat simplifies the task of plotting datachannels to a 
    /// graphics instance. Supports scatter plots bar plots and simple line plots.
    /// 
    /// Pixel offset seems to work in a slightly different way under .net, so there is
    /// some padding added.
    /// </summary>
    public struct Plotter
    {
        ColorSet cst;
        public Pen Pen;
        float dotSize;
        float padingFactor;
        bool xaxis, yaxis;

        /// <summary>
        /// Constructs a plotter with a given colorset.
        /// </summary>
        /// <param name="cs">The colorset the plotter should use.</param>
        public Plotter(ColorSet cs)
        {
            padingFactor = 1f/12f;
            xaxis=yaxis=false;
            cst = cs;
            dotSize = 1.4f;
            
            // A width-0 pen always draws one pixel wide, whatever the container scaling.
            Pen = new Pen(cst[0], 0);
        }

        /// <summary>
        /// The colorset the plotter will use when drawing datachannels. Indicies
        /// from the set will correspond to the matching index in the list of datachannels.
        /// </summary>
        public ColorSet ColorSet
        {
            get { return cst; }
            set { cst = value; }
        }

        /// <summary>
        /// Gets or sets the dotsize used by scatterplots.
        /// </summary>
        public float DotSize
        {
            get { return dotSize; }
            set { dotSize = value; }
        }

        /// <summary>
        /// An aestethic parameter.
        /// </summary>
        public float PadingFactor
        {
            get { return padingFactor; }
            set { padingFactor = value; }
        }

        /// <summary>
        /// Enable this to have it draw the x-axis through x=0. (if it exists, pending scale)
        /// </summary>
        public bool XAxis
        {
            get { return xaxis; }
            set { xaxis = value; }
        }

        /// <summary>
        /// The oppisite of XAxis.
        /// </summary>
        public bool YAxis
        {
            get { return yaxis; }
            set { yaxis = value; }
        }

        /// <summary>
        /// Plots the datachannels to the specified rectangle on the graphic's surface. 
        /// Each matrix will be plotted as a channel where x comes from X and y comes from Y.
        /// If a matrix in X has more than one row and it's corresponding matrix in Y has the same number of columns,
        /// they will be viewed as parallell arrays, and the points x[i] y[i] will be drawn in the order specified
        ///  by the matrix.
        /// </summary>
        /// <param name="g">The grapchics object to plot the data on.</param>
        /// <param name="dest">Describes where to plot the data and the scale to use.</param>
        /// <param name="mode">The PlotMode to use when drawing the channels.</param>
        /// <param name="map">A mapping from datachannels to colors in the colorset.</param>
        /// <param name="datax">The x-coordinates of the datachannels.</param>
        /// <param name="datay">The y-coordinates of the datachannels.</param>
        public void Plot2d(Graphics g, RectangleF dest, PlotMode mode, int[] map , Matrix[] datax, Matrix[] datay)
        {
            if (datax == null || datay == null)
                return;

            int minCols = int.MaxValue;
            int channels=0;
            for ( int i=0;i<datax.Length;i++ )
                channels+=datax[i].Rows;

            if ( channels == 0)
                return;

            double maxX=double.MinValue;
            double minX = double.MaxValue;
            double tmax,tmin;
            for (int i = 0; i < datax.Length; i++)
            {
                datax[i].Bounds(out tmin, out tmax);
                if ( tmin < minX)
                    minX = tmin;
                if ( tmax > maxX)
                    maxX = tmax;

                // The smallest column count over x and y limits the number of series, so extra
                // columns are ignored.
                if (datax[i].Columns < minCols)
                    minCols = datax[i].Columns;
            }


            double maxY = double.MinValue;
            double minY = double.MaxValue;
            // Loops over datax.Length, so datay needs at least as many matrices as datax.
            for (int i = 0; i < datax.Length; i++)
            {
                datay[i].Bounds(out tmin, out tmax);
                if ( tmin < minY)
                    minY = tmin;
                if ( tmax > maxY)
                    maxY = tmax;
                if (datay[i].Columns < minCols)
                    minCols = datay[i].Columns;
            }

            float xscale = (float)(maxX - minX) / dest.Width;
            float yscale = (float)(maxY - minY) / dest.Height;

            if ( xaxis )
                DrawXAxis (g,dest,(float)minX,(float)maxX,0);
            if ( yaxis )
                DrawYAxis (g,dest,(float)minY,(float)maxY,0);

            PointF[][] Points = new PointF[minCols][];
            for ( int i=0;i<Points.Length;i++)
                Points[i] = new PointF[channels];

            // We do the transform manually to avoid having to do it in the strokepath.
            System.Drawing.RectangleF newrect = new RectangleF((float)minX,(float)-maxY, (float)(maxX-minX), (float)(maxY > minY ? maxY - minY : 1));
            

            
            GraphicsContainer cont = g.BeginContainer(dest,newrect, GraphicsUnit.Pixel);
            
            for (int i = 0; i < Points.Length; i++)
            {
                for (int k = 0, j = 0; k < datax.Length; k++)
                    for (int r = 0; r < datax[k].Rows; r++, j++)
                        Points[i][j] = new PointF((float)datax[k][r, i], (float)-datay[k][r, i]);
            }
     
            // Converts the dot size from pixels to data units so that dots look round in spite of
            // the stretched axes.
            float scatterx = (float)dotSize * xscale;
            float scattery = (float)dotSize * yscale;

            switch ((byte)mode)
            {
                case ((byte)PlotMode.Lines):
                    {
                        for (int i = 0; i < Points.Length; i++)
                        {
                            Pen.Color = cst[i];
                            if (Points[i].Length > 1)
                                g.DrawLines(Pen, Points[i]);
                            else
                                Scatter(g, Points[i], scatterx, scattery);
                        }
                        break;
                    }
                case ((byte)PlotMode.LinesAndScatter):
                    {
                        for (int i = 0; i < Points.Length; i++)
                        {
                            Pen.Color = cst[i];

                            if (Points[i].Length > 1)
                                g.DrawLines(Pen, Points[i]);
                            Scatter(g, Points[i], scatterx, scattery);
                        }
                        break;
                    }
                case ((byte)PlotMode.Scatter):
                    {
                        for (int i = 0; i < Points.Length; i++)
                        {
                            Pen.Color = cst[i];
                            Scatter(g, Points[i], scatterx, scattery);
                        }
                        break;
                    }
                case ((byte)PlotMode.Lines_Spline):
                    {
                        for (int i = 0; i < minCols; i++)
                        {
                            Pen.Color = cst[i];

                            if (Points[i].Length > 1)
                                g.DrawCurve(Pen, Points[i]);
                            else
                                Scatter(g, Points[i], scatterx, scattery);
                        }
                        break;
                    }

            }
            g.EndContainer(cont);
        }
        /// <summary>
        /// Plots the datachannels to the specified rectangle on the graphic's surface. 
        /// All matrices must have the same columns, and all of the channels must be 
        /// stored in one matrix. If you pass more than one matrix they will be interpreted 
        /// as a channel each. To do double plots, use the other overload.
        /// </summary>
        /// <param name="g">The grapchics object to plot the data on.</param>
        /// <param name="dest">Describes where to plot the data and the scale to use.</param>
        /// <param name="mode">The PlotMode to use when drawing the channels.</param>
        /// <param name="map">A mapping from datachannels to colors in the colorset.</param>
        /// <param name="data">The data to be plotted.</param>
        public void Plot(Graphics g, RectangleF dest, PlotMode mode, int[] map , params Matrix[] data )
        {
            if (data == null)
                throw new ArgumentNullException ( "data", "data can not be null.");

            System.Drawing.Drawing2D.Matrix transform = new System.Drawing.Drawing2D.Matrix();

            int channels=0;
            for ( int i=0;i<data.Length;i++ )
                channels+=data[i].Rows;

            if ( channels == 0)
                return;


            #region Barplot
            if ( mode == PlotMode.Bars)
            {
                // Bars are only drawn for a single channel; any other bar input returns without
                // drawing.
                if (mode == PlotMode.Bars && channels==1)
                // matrix mode means one channel per row
                {
                     if (data[0].Columns == 1)
                     {
                        float extra = 0f;
                        if (xaxis)
                            extra=DrawXAxis (g,dest,-1,1,0);
                        // The view spans -1 to 1, so one value draws as a bar left or right of
                        // zero.
                        RectangleF newrect = new System.Drawing.RectangleF(-1, 0, 2, 1+extra);
                        GraphicsContainer container = g.BeginContainer(dest,newrect, GraphicsUnit.Pixel);
                    

                        float val;
                        if ( (val = (float)data[0].data[0]) < 0)
                        {
                            // A negative value starts at val and has width -val, because a
                            // rectangle width must be positive.
                            g.FillRectangle ( new SolidBrush(cst[0]) , val, 0, -val, 1-padingFactor);
                        }
                        else
                        {
                            // Positive and negative single bars use colours 1 and 0 of the set.
                            g.FillRectangle ( new SolidBrush(cst[1]) , 0, 0, val, 1-padingFactor);
                        }
                        g.EndContainer(container);
                        return;
                     }
                    float min = (float)data[0].Min();
                    float max = (float)data[0].Max();
                    
                    // Zero is always inside the range, so bars grow out of a visible baseline.
                    min = (min < 0)? min : 0;
                    max = (max > 0)? max : 0;

                    float extra2 = 0f;
                    if (xaxis)
                            extra2=DrawXAxis (g,dest,min,max,0);

                    
                    // Each column takes a unit high band. Height 1 minus padingFactor leaves a
                    // gap, e.g. 11/12 with the default.
                    RectangleF newrect2 = new System.Drawing.RectangleF(min, 0, max-min, data[0].Columns+extra2);
                    GraphicsContainer container2 = g.BeginContainer(dest,newrect2, GraphicsUnit.Pixel);
                    
                    for (int i=0;i<data[0].Columns;i++)
                    {
                     
                        float val;
                        if ( (val = (float)data[0].data[i]) < 0)
                        {
                            g.FillRectangle ( new SolidBrush(cst[i]) , val, (float)i, -val, 1-padingFactor);
                        }
                        else
                        {
                             g.FillRectangle ( new SolidBrush(cst[i]) , 0, (float)i, val, 1-padingFactor);
                        }
                     }
                    g.EndContainer(container2);
                    return;
                }
            }
            #endregion
            else
            {
            #region Line plot

            // What we will do now is that we render until we have plotted enough lines to fill the space. 
                 
            // What sizes do we work with then? 
            // Each point can never be smaller than 1x1 pixels (though all can be at the same pixel)
            // How many can we plot ? thats the width of the plot (!). Then again. Its generally not a good  idea to have data
            // with a higher resolution than that... 
            // there for we are interested in rendering a maximum of Width Points, each with a distance of 
            // datalength/Width between each other, from point 0 at the start all the way to the end.


            int minCols = int.MaxValue;
            double max = double.MinValue;
            double min = double.MaxValue;
            double tmax,tmin;

            for ( int i=0;i<data.Length;i++ )
            {   
                data[i].Bounds(out tmin,out tmax);
                if ( tmin < min)
                    min = tmin;
                if ( tmax > max)
                    max = tmax;

                if ( data[i].Columns < minCols)
                    minCols = data[i].Columns;
            }

            if (xaxis)
                DrawXAxis (g,dest,0,1,0);
            
            if (yaxis)
                DrawYAxis (g,dest,(float)min,(float)max,0);

            // Integer divided by float gives data rows per pixel. Example: 2000 rows on a 500
            // pixel area gives 4.
            float scale = channels / dest.Width;

            PointF[][] Points = new PointF[minCols][];
            for ( int i=0;i<Points.Length;i++)
                Points[i] = new PointF[Math.Min((int)dest.Width, channels)];

            // We do the transform manually to avoid having to do it in the strokepath.
            RectangleF newrect = new System.Drawing.RectangleF(0,(float)-max, (float)channels, (float)(max > min ? max - min : 1));
            

            
            GraphicsContainer cont = g.BeginContainer(dest,newrect, GraphicsUnit.Pixel);
            

            float i_asFloat=0;
            // Walks through the matrices one after another. total is the count of rows in the ones
            // already passed, so i_asFloat minus total is the row inside the current matrix.
            for ( int i=0,j=0,total=0;j<Points[0].Length;total+= data[i++].Rows)
            {
                while ( j < Points[0].Length && (int)i_asFloat-total < data[i].Rows)
                {
                    try
                    {
                        for (int x = 0; x < minCols; x++)
                        {
                            Points[x][j] = new PointF(i_asFloat, (float)-data[i][(int)i_asFloat - total,x ]);    
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                    j++;
                    // Steps by scale when it is above 1, so the data is sampled evenly. Otherwise
                    // every row is used.
                    i_asFloat += scale>1 ? scale : 1;

                }
            }
            
            float scatterx = (float)dotSize * scale;
            float scattery = (float)dotSize * (float)(max - min) / dest.Height;

            switch ((byte)mode)
            {
                case ((byte)PlotMode.Lines):
                {
                    for (int i = 0; i < Points.Length; i++)
                    {
                        try
                        {
                            Pen.Color = cst[i];
                            if (Points[i].Length > 1) 
                            {
                                bool good = true;
                                for (int j = 0; j < Points[i].Length; j++)
                                {
                                    // GDI+ can fail on NaN coordinates, so a series containing any
                                    // NaN is skipped.
                                    if ( float.IsNaN(Points[i][j].X) || float.IsNaN(Points[i][j].Y))
                                        good =false;
                                }
                                if (good)
                                    g.DrawLines(Pen, Points[i]);
                            }
                            else
                                Scatter(g, Points[i], scatterx, scattery);
                        }
                        catch { } // sometimes it comes out with some fucked up setup
                    }
                    break;
                }
                case ((byte)PlotMode.LinesAndScatter):
                {
                    for (int i = 0; i < Points.Length; i++)
                    {
                        Pen.Color = cst[i];

                        if (Points[i].Length > 1)
                            g.DrawLines(Pen, Points[i]);
                        Scatter(g, Points[i], scatterx, scattery);
                    }
                    break;
                }
                case ((byte)PlotMode.Scatter):
                {
                    for (int i = 0; i < Points.Length; i++)
                    {                        
                        Pen.Color = cst[i];
                        Scatter(g, Points[i], scatterx, scattery);
                    }
                    break;
                }
                case ((byte)PlotMode.Lines_Spline):
                {
                    for (int i = 0; i < minCols; i++)
                    {
                        Pen.Color = cst[i];
                        
                        if (Points[i].Length > 1)
                            g.DrawCurve(Pen, Points[i]);
                        else
                            Scatter(g, Points[i], scatterx, scattery);
                    }
                    break;
                }

            }
            g.EndContainer(cont);
            #endregion
            }
        }
        
 

        private void Scatter (Graphics g, PointF[] pts, float sizeX, float sizeY)
        {
            for ( int i=0;i<pts.Length;i++)
                g.FillEllipse(Pen.Brush, pts[i].X-sizeX, pts[i].Y-sizeY, 3*sizeX, 3*sizeY);
        }
        
        private void AddLable (Graphics g, RectangleF r, string str, PointF pos, float angle)
        {
        }

        private RectangleF DrawAxis (Graphics g, RectangleF r, float minX, float maxX, float minY, float maxY)
        {
            return r;
        }
    
        private float DrawXAxis ( Graphics g, RectangleF r, float minX, float maxX, float y)
        {
            return 0;
        }

        private float DrawYAxis (Graphics g, RectangleF r, float minY, float maxY, float x)
        {
            string s = "maxY: "+maxY;
            Font f = new Font("System",7);
            SolidBrush b = new SolidBrush(Color.Red);
            g.DrawString  ( s ,f, b, r.Left , r.Top);

            s = "minY: "+minY;
            SizeF size = g.MeasureString(s,f);
            g.DrawString  ( s ,f, b, r.Left , r.Bottom-size.Height);
            // The brush and the font are made on each call; only the font is disposed.
            f.Dispose();

            return 0;
        }
    }
}
