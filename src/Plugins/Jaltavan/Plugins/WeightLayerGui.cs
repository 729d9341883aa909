/*
 * Draws the weight layer as a fan of straight lines, one for each input–output pair, from evenly
 * spaced points on the left edge to evenly spaced points on the right edge, and opens a fix-weight
 * form when such a line is clicked. SyncGui reads the layer's dimensions and forces a repaint.
 * OnPaint picks between real lines and a fixed placeholder and records the choice in
 * currentDrawMode, which the click handler checks before hit-testing. ClickToFixWeight rebuilds
 * the same line geometry as DrawLines, so the two must change together.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Jaltavan.Maths;
using Jaltavan.Core;

namespace Jaltavan.Plugins {
    /// <summary>
    /// WeightLayerGui is the graphical user interface
    /// screen of Weight Layer
    /// </summary>
    public class WeightLayerGui: Jaltavan.Core.IControl {

        private System.Windows.Forms.ImageList medImg;
		private System.ComponentModel.IContainer components;
        private enum WeightDrawMode{
            DrawGeneric,
            DrawReal
        }
		
		// Reference to the parent weight layer
		private WeightLayerGUI dad;
		
        // inputs and outputs to this component
        private int ins,outs;

        /// <summary>
        /// Set on each paint; only DrawReal lets a click open a fix-weight form, since placeholder
        /// lines don't match real weights.
        /// </summary>
        private WeightDrawMode currentDrawMode = WeightDrawMode.DrawReal;

		// Constructor
		public WeightLayerGui( WeightLayerGUI parentComponent ) {
			// Required for Windows Form Designer support
			InitializeComponent();
            dad = parentComponent;
		}		
		public override System.Drawing.Image GetMediumIcon() {
			// The image comes from the resource stream loaded in InitializeComponent.
			return medImg.Images[0];
		}
		public override void SyncGui() {
			// Only the first input and output dimension is cached here; painting reads the matrix
			// directly.
			ins = dad.Inputs[0];
			outs = dad.Outputs[0];
            ReDraw();
		}
		
        public override void ReDraw(){
            base.ReDraw();
            // Refresh invalidates and repaints at once, so OnPaint runs before this returns.
            this.Refresh();
        }

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WeightLayerGui));
            this.medImg =
                new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            this.medImg.ImageStream =
                ((System.Windows.Forms.ImageListStreamer)
                (resources.GetObject("medImg.ImageStream")));
        this.medImg.Images.SetKeyName(0, "wl32.jpg");
            this.Click += new System.EventHandler(WeightLayerGui_Click);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
		}
		
		// Clean up any resources being used.
		protected override void Dispose( bool disposing ) {
			base.Dispose( disposing );
		}

        // draws the gui using whatever is appropriate for the text
        protected override void	OnPaint(System.Windows.Forms.PaintEventArgs pe) {
            // Any exception while painting is swallowed, leaving whatever was already drawn, for
            // example lines without the count labels.
            try {

            Graphics g = pe.Graphics;

            g.Clear(Color.White);
            // Both counts are compared with a quarter of the control's height, so with Height 100
            // a 24 by 10 matrix is drawn line by line while a 25 by 10 one falls back to the
            // placeholder.
            int r = dad.DataMatrix.Rows;
            int c = dad.DataMatrix.Columns;
            
            if (WorkMode==WorkModes.NeuroRunning){
                // do running mode gui
                if ((r < (this.Height/4)) && (c < (this.Height/4))) {
                    // Running mode draws every line in one flat colour, because paintweights is
                    // false.
                    DrawLines(g, r,c,false,false);
                    currentDrawMode = WeightDrawMode.DrawReal;
                }
                else {
                    currentDrawMode = WeightDrawMode.DrawGeneric;
                    // Placeholder of 25 lines, independent of the matrix size.
                    DrawLines(g, 5, 5,false,false);
                }						
                 
                Brush br1 = Brushes.Black;
                int fontsize = 10;
                // Row count goes top-left; column count goes bottom-right, aligned by its measured
                // width and lifted 1.5 font sizes above the bottom edge.
                string s1 = ""+ r;
                string s2 = ""+ c;
                Font f1 = new Font("Arial",fontsize);
                g.DrawString(s1, f1, br1,0,0);
                g.DrawString(s2, f1, br1,this.Width-g.MeasureString(s2,f1).Width,this.Height-(int)(fontsize*1.5));
            }else if(WorkMode == WorkModes.NeuroTraining){
                // do training version
                if ((r < (this.Height/4)) && (c < (this.Height/4))) {
                    // Training mode shades each real line by its weight.
                    DrawLines(g, r,c,false,true);
                    currentDrawMode = WeightDrawMode.DrawReal;
                }
                else {
                    currentDrawMode = WeightDrawMode.DrawGeneric;
                    DrawLines(g, 5, 5, false,false);
                }						
                
                Brush br1 = Brushes.DarkMagenta;
                int fontsize = 10;
                string s1 = ""+ r;
                string s2 = ""+ c;
                Font f1 = new Font("Arial",fontsize);
                g.DrawString(s1, f1, br1,0,0);
                g.DrawString(s2, f1, br1,this.Width-g.MeasureString(s2,f1).Width,this.Height-(int)(fontsize*1.5));
            }

            } catch { ;}

        }

		protected void	DrawLines(Graphics g,
                                  int rows, 
                                  int cols,
                                  bool colorize,
                                  bool paintweights)
        {			
			// antialiased rendering
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
	
			Pen p = new Pen(Brushes.SteelBlue,1);

			// Both spacings divide the height, so with Height 100 and 4 rows the rows sit 25
			// pixels apart and row 1 starts at y = 25 + 12 = 37. Zero rows or columns throw here,
			// and OnPaint swallows that.
			int dr = this.Height/rows;
			int dc = this.Height/cols;
            double min = 0;
            double max = 0;

			for (int i = 0; i<rows; i++) {
				for (int j = 0; j<cols; j++) {
                    if (colorize){
                        int color = 55;
                        Color c = Color.FromArgb(color,color,color);
                        p.Color= c;
                            
                    } else {
                        if (!paintweights){
                            p.Color = Color.LightSeaGreen;
                        } else {
                            // The bounds are recomputed for every line; max becomes the larger of
                            // the reported max and |min|, so bounds of -3 and 2 give 3.
                            Matrix m = dad.DataMatrix;
                            m.Bounds(out min, out max);
                            max = max > Math.Abs(min) ? max : Math.Abs(min);
                            // Magnitude relative to that maximum is scaled to 0–255 and clamped to
                            // 1–255: with max 3 and a weight of -1.5, color is 127.
                            int color = (int)(255*Math.Abs(dad.DataMatrix[i,j])/max);
                            if (color > 255){
                                color = 255;
                            }
                            if (color < 1){
                                color = 1;
                            }
                            // Positive weights draw blue; zero and negative ones draw red.
                            if (dad.DataMatrix[i,j]> 0){
                                p.Color = Color.DarkBlue;
                            } else {
                                p.Color = Color.DarkRed;
                            }
                                        
                            // Alpha is 255 minus color, so the -1.5 weight above gets alpha 128 in
                            // dark red, and a weight equal to max gets alpha 0.
                            p.Color = Color.FromArgb(255-color, p.Color.R, p.Color.G, p.Color.B);
                        }

                        

                    }
					// Row i on the left joins column j on the right; ClickToFixWeight uses the
					// same coordinates.
					g.DrawLine ( p, 0, i*dr + dr/2, this.Width, j*dc + dc/2 );
				}
			}
		}

        // if we click on gui then create fix weight form
        private void WeightLayerGui_Click(object sender, System.EventArgs e) {
            if (currentDrawMode == WeightDrawMode.DrawReal){
                // MousePosition is in screen coordinates, so it is converted to the control's
                // client space before hit-testing.
                ClickToFixWeight(this.PointToClient(Control.MousePosition));
            }
        }

        // create a fix weight form for the weight layer
        // and fill it with appropriate values.
        private void ClickToFixWeight(Point pt){
            
            Vector m = new Vector(pt);

            // Hit-testing uses the layer's first input and output dimensions, while DrawLines uses
            // the matrix rows and columns, so these must agree for a click to match what is drawn.
            int inputs = dad.Inputs[0];
            int outputs = dad.Outputs[0];
            int dy = this.Height/inputs;
            int dx = this.Height/outputs;

            for (int i = 0; i < inputs; i++){
                for (int j = 0; j < outputs; j++){
                    Vector v = new Vector(0,i*dy + dy/2);
                    Vector w = new Vector(this.Width,j*dx + dx/2);

                    // calculate antipolarity and see if result is smaller than threshold.
                    // if so, within one pixel of line, so create fixweight
                    if (~(((m-v) * !(w-v) * !(w-v)) - (m-v)) < 1 ){
                        // The form gets the input index, the output index and the layer.
                        FixWtFrm fm = new FixWtFrm(i,j,dad);
                        fm.Show();
                    }
                }
            }
        }
	}
}
