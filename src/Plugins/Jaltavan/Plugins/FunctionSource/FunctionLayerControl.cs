/*
 * Draws the matrix from a FunctionSourceGui as a single plot inside a square centered in the
 * control, and prints the channel count at the bottom left. The constructor subscribes to the
 * source's property-change event, which only invalidates the control, while ReDraw forces an
 * immediate repaint. Each OnPaint asks the source to render, reads its matrix and plots it, with
 * colors chosen by the work mode.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.GLib;
using Jaltavan.GLib.Plot;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.FunctionSource
{
	/// <summary>
	/// Control that plots the function produced by a function source.
	/// </summary>
	public class FunctionLayerControl : IControl {
		private System.Windows.Forms.ImageList medImg;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public FunctionLayerControl(FunctionSourceGui src){
			this.target = src;
			// Subscribed before InitializeComponent, so any property change on the source reaches
			// AtomListener, which invalidates this control but not its children.
			src.AtomPropertyChanged+=new EventHandler(AtomListener);
			InitializeComponent();		   					
		}
		
		//This is called when target Atom is updated.
		public void AtomListener(object sender, EventArgs e)
		{			
			this.Invalidate(false);
		}

		public override void SyncGui(){
			ReDraw();
		}
		
		/// <summary>
		/// Starts at -5 and is set to 1 after the first paint. With a width of 104, the first
		/// RenderFunction call gets -20 and later calls get 100.
		/// </summary>
		private int cols=-5; 

        private Jaltavan.GLib.Plot.BasicPlot plot;

        private int ins;

		public override void ReDraw()
		{
			base.ReDraw();

			this.Refresh();
		}

        protected override void OnPaint(PaintEventArgs pe)
        {
            int rows = 1;

            Graphics g = pe.Graphics;

            g.Clear(Color.WhiteSmoke);

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            Pen axisPen = new Pen(Brushes.SteelBlue, 1);

            int rowHeight = this.Height ;
			int xmid = this.Width/2;

            target.RenderFunction((this.Width-4)/cols);
			cols = rows;

		    Matrix mat = target.matrix ;
					
            ColorSet funcColor;
            // The function is red outside Edit mode and dark blue in Edit mode, and axisPen
            // follows the same rule.
            if (WorkMode != Jaltavan.Core.WorkModes.Edit)
                funcColor = new ColorSet(new Color[] { Color.Red });
            else
                funcColor = new ColorSet(new Color[] { Color.DarkBlue });

			double[][] d = mat.ToJaggedArray();
			int l = d.Length;

			for (int i = 0; i < rows; i++)
			{
				axisPen.Color = WorkMode == Jaltavan.Core.WorkModes.Edit ? Color.DarkBlue: Color.Red;
				axisPen.Width = 1;

				plot = new Jaltavan.GLib.Plot.BasicPlot(mat);

				plot.ReSample = false;
                // With rows fixed at 1, the plot square is centered at (Width/2, Height/2) with a
                // half-side of Height/3.
                plot.Plot(g, Funplot(xmid,i * rowHeight + rowHeight / 2, rowHeight/3), funcColor ,axisPen, false);
			}
            Brush BrushTxt = Brushes.SlateBlue;
            
            int TQh = 10;
            g.DrawString("" + target.Channels, new Font("Arial", TQh), BrushTxt, (float)0, this.Height - (int)(1.5*TQh));
			
		}
		
        private Point[] Circle(int x,int y,int rad)
        {
			
            Point[] o= {new Point(x+rad ,y),new Point(x,y+rad),new Point(x-rad,y),new Point(x,y-rad)} ; 
					 
            return o;
        }		
		
        private Rectangle Funplot(int x,int y, int rad)
        {			
		
			// For x=50, y=40 and rad=20, this yields a 40 by 40 square whose corner is at (30,
			// 20).
			return	new Rectangle(x-rad,y-rad,2*rad,2*rad);
		}

		public override Image GetMediumIcon(){
			// Relies on InitializeComponent having loaded the image stream from resources.
			return medImg.Images[0];
		}
		FunctionSourceGui target;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FunctionLayerControl));
			this.medImg = new System.Windows.Forms.ImageList(this.components);
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			this.SuspendLayout();
			// 
			// medImg
			// 
			this.medImg.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("medImg.ImageStream")));
			this.medImg.Images.SetKeyName(0, "funsource32.jpg");
			// 
			// FunctionLayerControl
			// 
			this.Name = "FunctionLayerControl";
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();
			this.ResumeLayout(false);

		}
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					// Disposing the container also disposes medImg, which was created with it.
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
	}
}
