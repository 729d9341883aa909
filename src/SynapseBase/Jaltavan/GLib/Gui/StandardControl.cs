/*
 * Paints a framed control body with a vertical grey gradient and, optionally, its label drawn as
 * scaled outline text with a one-pixel shadow. Each paint recomputes the body rectangle from the
 * current size, leaving a vertBuf fraction of the height empty above and below, and stores it in
 * FullDrawArea and LowerDrawArea. When text is shown, LowerDrawArea is then moved down and
 * shortened by the drawn text height, so code reading it after a paint gets the space below the
 * label.
 */
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

namespace Jaltavan.GLib.Gui
{
	/// <summary>
	/// Summary description for StandardControl.
	/// </summary>
	public class StandardControl : UserControl
	{
		private string label;
		private string shortLabel;

		private Size sizeCap;
		private Rectangle fullDrawArea;
		private Rectangle lowerDrawArea;
		// proportion of area to be used for borders
		// 1.0 means full area, 0 means no border
		private double borderP = 0.02;
		/// <summary>
		/// Fraction of the control height left empty above and below the body.
		/// </summary>
		private double vertBuf = 0.08;
		private int lwidth = 1;
		private bool showText = true;
		private System.ComponentModel.IContainer components;

		public StandardControl()
		{	
			InitializeComponent();
			shortLabel		= "Component";
			label			= "Long Component Name";
		}

		public string Label
		{
			set{label = value;}
			get{return label;}
		}

		public string ShortLabel
		{
			set{shortLabel = value;}
			get{return shortLabel;}
		}

		public bool ShowText
		{
			set{showText = value;}
			get{return showText;}
		}

		public Size SizeCap 
		{
			set{sizeCap = value;}
			get{return sizeCap;}
		}

		public Rectangle FullDrawArea 
		{
			set{fullDrawArea = value;}
			get{return fullDrawArea;}
		}

		/// <summary>
		/// OnPaint overwrites this and FullDrawArea on every paint, so values set here only last
		/// until the next paint.
		/// </summary>
		public Rectangle LowerDrawArea 
		{
			set{lowerDrawArea = value;}
			get{return lowerDrawArea;}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics pntg = e.Graphics;
			
			Rectangle drawArea = new Rectangle();
			drawArea.Width	= Width - lwidth;	// width is adjusted so that edges get painted
			// Example: Height 100 gives 100 - (int)(16 + 2) = 82, and the next line sets Y to 1 +
			// 8 = 9.
			drawArea.Height	= Height - (int) (2*vertBuf*Height + 2*lwidth); // as above
			drawArea.X		= 0;
			drawArea.Y		= lwidth + (int) (vertBuf*Height);
			
			fullDrawArea = drawArea;
			lowerDrawArea = fullDrawArea;

			// A zero-width or zero-height area skips all drawing, and base.OnPaint is then not
			// called.
			if (drawArea.Width == 0 || drawArea.Height == 0) return;

			LinearGradientBrush bgbrush = new LinearGradientBrush(drawArea,
				Color.White, Color.White,90,false);

			ColorBlend bgblnd = new ColorBlend();
			bgblnd.Colors = new Color [] {
											 Color.FromArgb(230,230,230),
											 Color.FromArgb(230,230,230),
											 Color.FromArgb(253,253,253),
											 Color.FromArgb(213,213,213),
											 Color.FromArgb(171,171,171),
											 Color.FromArgb(171,171,171)};
			// Each position pairs with the colour at the same index, so the body is pale near the
			// top and darkens toward the bottom.
			bgblnd.Positions = new float [] {0f,.05f,0.2f,0.8f,0.95f,1f};

			bgbrush.InterpolationColors = bgblnd;
			pntg.FillRectangle(bgbrush,drawArea);

			Pen pn = new Pen(Color.DarkGray,1);
			pntg.DrawRectangle(pn,drawArea);
			


			if (showText) {

				GraphicsPath gp = new GraphicsPath();
				GraphicsPath gpshadow = new GraphicsPath();

				gp.AddString(label,Font.FontFamily,(int)(Font.Style) ,80, new Point(0,0),new StringFormat());
				gpshadow.AddString(label,Font.FontFamily,(int)(Font.Style) ,80, new Point(0,0),new StringFormat());
				RectangleF bounds = gp.GetBounds();

				// The short label is used only when the long label, set at size 80, is more than
				// four times wider than the body.
				if (bounds.Width / drawArea.Width > 4) {
					gp = new GraphicsPath();
					gp.AddString(shortLabel,Font.FontFamily,(int)(Font.Style) ,80, new Point(0,0),new StringFormat());
					gpshadow = new GraphicsPath();
					gpshadow.AddString(shortLabel,Font.FontFamily,(int)(Font.Style) ,80, new Point(0,0),new StringFormat());
					bounds = gp.GetBounds();
				}

				pntg.SmoothingMode = SmoothingMode.HighQuality;

				float ratio1 = drawArea.Width/bounds.Width;
				float ratio2 = drawArea.Height/bounds.Height;

				// Scales by 80% of the tighter fit; for a 199x82 body and 400x100 text bounds,
				// ratio1 is about 0.50 and ratio2 is 0.82, so ratio is about 0.40.
				float ratio = (ratio1 < ratio2) ? 0.8f*ratio1 : 0.8f*ratio2;

				Matrix tranMat = new Matrix(ratio,0,0,ratio,drawArea.X,drawArea.Y);
				gp.Transform(tranMat);

				Matrix tranMatShadow = new Matrix(ratio,0,0,ratio,drawArea.X+1,drawArea.Y+1);
				gpshadow.Transform(tranMatShadow);

				// The shadow is filled first so the black text, offset one pixel up and left of
				// it, paints on top.
				pntg.FillPath(new SolidBrush(Color.DarkGray),gpshadow);
				pntg.FillPath(new SolidBrush(Color.Black),gp);

				// adjust lowerDrawArea to be used for e.g. IOList controls
				RectangleF bottombound = gp.GetBounds();
				// bottombound comes from the transformed path, so this is the on-screen text
				// height.
				lowerDrawArea.Y = lowerDrawArea.Y + (int) bottombound.Height;
				lowerDrawArea.Height = lowerDrawArea.Height - (int) bottombound.Height;
				
			}
			
			base.OnPaint(e);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
				if (components != null) 
					components.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			//
			// StandardControl
			//
			components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		}
		#endregion
	}
}
