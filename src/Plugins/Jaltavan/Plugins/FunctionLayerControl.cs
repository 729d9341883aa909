/*
 * Draws a function layer as a column of rounded markers, one per channel, each holding a small
 * plot of that channel's rendered function, and redraws whenever the source raises
 * AtomPropertyChanged. OnPaint asks the source to render at a width derived from the control size,
 * then reads the resulting matrix one channel at a time. In data mode with an output signal
 * present, one marker instead shows the rendered data together with the signal's maximum, mean and
 * minimum as flat lines. Painting and redrawing swallow every exception, so a failure leaves
 * whatever was drawn before it.
 */
namespace Jaltavan.Plugins
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
    using System.Drawing.Drawing2D;
	using System.ComponentModel;
	using Microsoft.Win32;

	using Jaltavan.Core;
    using Jaltavan.Maths;
    using Jaltavan.GLib.Plot;
    using Matrix = Jaltavan.Maths.Matrix;
    
    /// <summary>
	/// A default GUI for a function layer.
    /// </summary>
    public class FunctionLayerControl : IControl
    {
        /// <summary>
        /// Holds the channel count of the last paint; OnPaint sets it before dividing the render
        /// width by it.
        /// </summary>
        int cols = -5;

        public FunctionLayerControl(FunctionLayerGui src)
        {
            target = src;
            // Invalidate(false) on each property change queues a repaint of this control without
            // its child controls.
            src.AtomPropertyChanged +=new EventHandler(AtomListener);
            InitializeComponent();
        }

        public void AtomListener(object sender, EventArgs e)
        {
            this.Invalidate(false);
        }

        public override void SyncGui()
        {
           ReDraw();
        }

        public override void ReDraw()
        {
            try
            {
                base.ReDraw();
                this.Refresh();
            }catch{}
        }

        /// <summary>
        /// Paint the control.
        /// </summary>
        protected override void OnPaint( PaintEventArgs pe )
        {
            try
            {
                int num = target.Channels;
                // More channels than the buffer holds collapses the view to a single marker; data
                // mode also shows only one.
                if(num>target.buffer) num = 1;
                if(WorkMode==WorkModes.Data) num = 1;
                Graphics g = pe.Graphics;
                g.Clear(Color.WhiteSmoke);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                Pen pen = new Pen(Brushes.SteelBlue, 1);

                // Each channel gets a horizontal band of smi pixels, with markers centred at x =
                // sma; for example Height 300 and three channels give bands centred at y 50, 150
                // and 250, radius 33 and a 66-pixel plot square.
                int smi = (this.Height/num);
			    int sma = (this.Width/2);
                
                cols = num;
                // The render width is shared between channels: Width 204 with two channels
                // requests (204-4)/2 = 100.
                target.RenderFunction((Width-4)/cols);
                Matrix input = target.matrix;
                ColorSet col = new ColorSet(new Color[]{Color.DarkGreen});

                for(int n = 0; n<num; n++)
                {
                    Matrix data = input[0,input.Rows-1, n, 1];
                    plot = new BasicPlot(data);
                    plot.ReSample = false;
                    pen.Color = System.Drawing.Color.SteelBlue;
                    pen.Width = 1;
                    g.DrawClosedCurve(pen, Circle(sma,n*smi+smi/2,smi/3));
                    pen.Color = System.Drawing.Color.DarkGreen;
                    pen.Width = 1;
                    // The per-channel curve is skipped in data mode with an output signal, where
                    // the overlay below is drawn instead.
                    if(WorkMode==WorkModes.Function || target.OSig==null) 
                        plot.Plot(g,Funplot(sma,n*smi+smi/2,smi/3),col,pen,false);
                }

                if( WorkMode==WorkModes.Data && target.OSig!=null)
                {
                    Matrix img = target.OSig.Data;
                    Matrix mean = Stats.Mean(Stats.Mean(img));
                    double max, min;

                    Matrix pnk = target.OSig.Data;
                    pnk.Bounds(out min,out max);
                    Matrix cc = new Matrix(1,3);
                    cc[0,0] = max;
                    cc[0,1] = mean[0,0];
                    cc[0,2] = min;

                    // Repeating the max, mean, min row gives three constant columns as long as the
                    // input, which plot as flat reference lines next to the input columns.
                    cc = Matrix.Tile(cc,input.Rows,1);

                    Plotter plts = new Plotter(new ColorSet(new Color[]{Color.SteelBlue,Color.Red,Color.Green,Color.Blue}));
                    plts.Plot(g,Funplot(sma,smi/2,smi/3),PlotMode.Poly,null,
                        Matrix.Concat(true, new Matrix[]{input,cc}));
                }

                // When channels were collapsed, the real count is printed at the left edge, 1.5
                // font sizes above the bottom.
                if(target.Channels>num)
                {
                    Brush drk = Brushes.SlateBlue;
                    int fnt = 10;
                    g.DrawString(""+target.Channels,new Font("Arial",fnt),drk,0,
                        Height-(int)(1.5*fnt));
                }
                
            }catch{}
        }

        private System.Drawing.Point[] Circle(int x, int y, int rad)
        {
            // DrawClosedCurve passes a spline through these right, bottom, left and top points,
            // giving a rounded outline of radius rad.
            System.Drawing.Point[] p = new System.Drawing.Point[4];
            p[0] = new Point(x+rad,y);
            p[1] = new Point(x,y+rad);
            p[2] = new Point(x-rad,y);
            p[3] = new Point(x,y-rad);
            return p;
        }

         private Rectangle Funplot(int x, int y, int rad)
        {
            // Square of side 2*rad centred on (x, y), the same area the marker outline surrounds.
            return new Rectangle(x-rad,y-rad, 2*rad, 2*rad);
        }

		/// <summary>
		/// Return a medium icon that represents this atom.
		/// </summary>
		public override System.Drawing.Image GetMediumIcon()
		{
			// The list is filled from the embedded resource stream in InitializeComponent, which
			// the constructor calls.
			return medImg.Images[0];
		}

        #region GUI elements

        private System.Windows.Forms.ImageList medImg;
        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FunctionLayerControl));
            this.medImg = new System.Windows.Forms.ImageList(this.components);
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // medImg
            // 
            this.medImg.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("medImg.ImageStream")));
            this.medImg.Images.SetKeyName(0, "funlay32.jpg");
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // FunctionLayerControl
            // 
            this.Name = "FunctionLayerControl";
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                // components owns medImg, so disposing it also releases the icon list.
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

		#endregion
		#region Private Variables
		int ins;
        BasicPlot plot;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;

        FunctionLayerGui target;
		#endregion
	}
}
