/******************************************************************/
/*                                                                */
/*  GFFMemCtrl                                                    */
/*                                                                */
/*  Module that handles all User-Interfaces for Gamma Memory      */
/*                                                                */
/******************************************************************/

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;

using Jaltavan.GLib.Gui;
using Jaltavan.Core;

namespace Jaltavan.Plugins
{
	// Underlying control class - standard to all plugin ctrls.
	public class GFFMemCtrl : IControl
	{
		private GFFMem target;                                  // Handle to underlying memory plugin
		private System.Windows.Forms.ImageList medImg;
        private StandardControl sc;
        private int outs;
        private int cnt;
        private System.ComponentModel.IContainer components;
        
        // Constructor initialises pictures and the display control
        public GFFMemCtrl(GFFMem mem)
		{
			InitializeComponent();

			// Initialise Target and display control
			target = mem;
            sc = new StandardControl();
            sc.ShowText=true;
            sc.Label = "Gamma Memory";
            sc.ShortLabel = "Gamma";
            Controls.Add(sc);
            sc.Dock = DockStyle.Fill;
            
            //Add a handler to redraw the bitmap.
            sc.Paint += new PaintEventHandler(this.sc_Paint);
	    }
		
		// SyncGui gets called when the Target changes some value
		public override void SyncGui()				// When target changes
		{
            //Syncs memory to the control
            if (outs != target.Outputs[0])
            {
                // Each change of the first output is redrawn twice: outs is only updated on every
                // second call, so the next sync still sees a difference and redraws again before
                // the value is stored.
                ReDraw();
                cnt++;
                if (cnt%2 == 0)
                {
                    outs= target.Outputs[0];
                    cnt = 0;
                }
            }
		}


		// ReDraw gets called when the output changes
        public override void ReDraw()
		{
			// Update the controls
            this.Refresh();
		}

		public override System.Drawing.Image GetMediumIcon ()
		{
			return medImg.Images[0];
		}

		//This is the event handler for the sc control, meaning that
		//this paints the image onto the control represented by the 'sc'
		//object
        private void sc_Paint(object sender, PaintEventArgs e)
        {
            //The graphics object that we're to draw to.
            System.Drawing.Graphics graphics = e.Graphics;
    
            //Show the text (the title of the tab)
            sc.ShowText = true;
            // The short label shows the tap count, for example "Gam-5" for 5 taps.
            sc.ShortLabel= "Gam-" + target.Taps;
            
            //Lower draw area is at the bottom of the tab.  Upper draw area
            //is the entire size, so we don't want to use that.
            Rectangle drawArea = sc.LowerDrawArea; 
            // Moves the top down 2 pixels and keeps the bottom edge where it was.
            drawArea.Y = drawArea.Y + 2;
            drawArea.Height = drawArea.Height - 2;
            
            //The pen to draw the lines with
            Pen pen = new Pen(System.Drawing.Color.Black, 1);

            //The path object
            System.Drawing.Drawing2D.GraphicsPath gp = new GraphicsPath();
           
            //Smoothing mode to make nice long lines
            graphics.SmoothingMode = SmoothingMode.HighQuality;
            
            //Distance from the edge of a picture area, in percentages
            //of the drawn area.  So a long line has DistX of around 0.1 width or height.
            int DistX = (int) (0.1*drawArea.Width);
            // With a height of 50 this gives an inset of 5.
            int DistY = (int) (0.1*drawArea.Height);
            
            //Draw the top line and add it onto the gp object
            graphics.DrawLine(pen, DistX, (DistY + drawArea.Y), 
                drawArea.Width-DistX, (DistY + drawArea.Y));
            gp.AddLine(DistX, DistY, drawArea.Width-DistX, DistY);

            //Draw a short vertical line to the bottom of the drawing area.
            int NrOfLines = target.Taps;
            // The vertical line sits at one third of the width, not at the centre.
            int Middle = (drawArea.Width / 3);
            
            //If its one then something's wrong (and -> we don't want
            //to draw a vertical line)
            if (NrOfLines == 1)
            {
                //Skip drawing the line
                return;
            }

            //Distance from the short vertical line to the bottom tab.
            if (drawArea.Height / NrOfLines < 3)
            {
                // Too many taps for the height (less than 3 pixels each) draws 4 branches instead.
                // For example, height 40 with 20 taps gives 2, so 4 are used.
                NrOfLines = 4;
            }

            //The lengths of the lines, the upper vertical line is the
            //normal length (namely DistY+(drawArea.Height/NrOfLines))
            int UpperPortion = (drawArea.Height / 2 / NrOfLines);
            // The upper steps are half the lower steps, so the diagonals fan out. For example,
            // height 80 and 4 lines give upper 10 and lower 20, and the vertical line ends 40
            // below its start.
            int LowerPortion = (drawArea.Height / NrOfLines);
            
            //Draw the upper long vertical line
            graphics.DrawLine(pen, Middle, (DistY + drawArea.Y), 
                    Middle, (NrOfLines * UpperPortion) + DistY + drawArea.Y);
            gp.AddLine(Middle, DistY, Middle, (NrOfLines * UpperPortion)+DistY);
            
            //Draw the slanted, diagonial lines.
            for (int i=1; i<NrOfLines ; ++i)
            {
                
                graphics.DrawLine(pen, Middle, (i*UpperPortion) + DistY + drawArea.Y,
                    drawArea.Width-DistX, (i*LowerPortion) + DistY + drawArea.Y);
                gp.AddLine(Middle, (i*UpperPortion)+DistY,drawArea.Width-DistX, 
                    (i*LowerPortion)+DistY);
            }
        }

        
		protected override void Dispose( bool disposing )
		{
			if (disposing && components != null)
				components.Dispose();

			base.Dispose (disposing);
		}

		#region Windows Form Designer generated code
		///<summary>Windows.Form generated code to initialise images.</summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GFFMemCtrl));
            this.medImg = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // medImg
            // 
            this.medImg.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("medImg.ImageStream")));
            this.medImg.Images.SetKeyName(0, "gffmem32.jpg");
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion
	}
}
