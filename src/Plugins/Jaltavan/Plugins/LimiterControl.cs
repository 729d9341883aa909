/*
 * Draws a limiter symbol for a LimiterGui and supplies its medium icon. The constructor keeps the
 * target, runs designer setup, then fills the control with a StandardControl that shows no text
 * and whose Paint event goes to sc_Paint. Each paint reads the target's LimitType: HardMax gives a
 * straight path with a rectangular notch, and any other type gives a smooth curve through six
 * points. The icon is the first image in an ImageList loaded from resources.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using Jaltavan.GLib;
using Jaltavan.GLib.Gui;
using Jaltavan.Core;
using Jaltavan.Plugins;

namespace Jaltavan.Plugins
{
	public class LimiterControl : IControl
	{
		private ImageList medImg;
		private System.ComponentModel.IContainer components;

		LimiterGui target;

		public LimiterControl(LimiterGui target)
		{

			this.target = target;
	
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			StandardControl sc = new StandardControl();
			sc.ShowText = false;
			this.Controls.Add(sc);
			// Filling makes the child's area match this control's Width and Height, which sc_Paint
			// uses for its coordinates.
			sc.Dock = DockStyle.Fill;
			sc.Paint += new PaintEventHandler(sc_Paint);
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
				if (components != null) 
				{
					components.Dispose();
				}
			base.Dispose( disposing );
		}
	
		private void sc_Paint(object sender, PaintEventArgs pe)
		{
			Graphics g = pe.Graphics;
			GraphicsPath p = new GraphicsPath();

			Pen pen = new Pen(Color.Black, 2f);
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;			

			if (target.LimitType == LimitTypes.HardMax)
			{
				// For Width 100 and Height 200, ladderWidth is 25, thirdwidth is 75 and
				// ladderHeight is 20, so the path runs (25,0), (25,80), (75,80), (75,120),
				// (25,120), (25,200).
				int thirdwidth = base.Width * 3 / 4;
				int ladderWidth = Width / 4;
				int Height2 = Height;

				int ladderHeight = Height2 / 10;

				Point a = new Point(ladderWidth,0);
				Point b = new Point(ladderWidth, Height2 / 2 - ladderHeight);
				Point c = new Point(thirdwidth, Height2 / 2 - ladderHeight);
				Point d = new Point(thirdwidth, Height2 / 2 + ladderHeight);
				Point e = new Point(ladderWidth, Height2 / 2 + ladderHeight);
				Point f = new Point(ladderWidth, Height2);

				p.AddLines(new Point[] {a, b, c, d, e, f});
				g.DrawPath(pen, p);
			}

			else
			{
				int thirdwidth = Width * 3 / 4;
				int ladderWidth = Width / 4;
				int Height2 = Height;

				int ladderHeight = Height2 / 10;

				Point a = new Point(ladderWidth, 0);//top
				// Putting b and e three pixels right and three ladder heights from the middle lets
				// the curve bend smoothly into the bulge; with the same sizes, b is (28,40) and e
				// is (28,160).
				Point b = new Point(ladderWidth + 3, Height2 / 2 - 3 * ladderHeight);
				Point c = new Point(thirdwidth, Height2 / 2 - ladderHeight);//middle
				Point d = new Point(thirdwidth, Height2 / 2 + ladderHeight);
				Point e = new Point(ladderWidth + 3, Height2 / 2 + 3 * ladderHeight);
				Point f = new Point(ladderWidth, Height2);//bottom

				g.DrawCurve(pen, new Point[] {a, b, c, d, e, f});
			}
		}

		public override Image GetMediumIcon()
		{
			return medImg.Images[0];
		}


		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LimiterControl));
			this.medImg = new System.Windows.Forms.ImageList(this.components);
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			this.SuspendLayout();
			// 
			// medImg
			// 
			this.medImg.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("medImg.ImageStream")));
			this.medImg.Images.SetKeyName(0, "lim32.jpg");
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
