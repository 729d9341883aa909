/*
 * Draws a picture of an RBF layer: lines from each input to each output, a bell curve over them,
 * and the input and output counts in red. In Run mode, when the layer has fewer than 50 weights,
 * each row of the owning layer's input signal is passed to GetBestUnit. Each unit's share of those
 * wins sets the alpha of the lines into that unit. The owner is cast to WeightLayer to read its
 * sizes, so it must also be one. ReDraw and SyncGui both end in Refresh, which repaints through
 * OnPaint.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using Jaltavan.Maths;
using Jaltavan.Core;
using static Jaltavan.Core.SysLib;
using Jaltavan.Learning;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;
using Jaltavan.GLib.Plot;
using Matrix = Jaltavan.Maths.Matrix;

namespace Jaltavan.Plugins
{
	public partial class RBFLayerControl : IControl
	{
        // --------------------------------------------------------
        //                        FIELDS
        //
        // --------------------------------------------------------
        RBFLayerGUI dad;
        
        
        // --------------------------------------------------------
        //                     CONSTRUCTOR
        //
        // --------------------------------------------------------
        #region Constructor
        public RBFLayerControl(RBFLayerGUI parentComponent)
        {
            // Required for Windows.Forms Class Composition Designer support
            InitializeComponent();
            // Kept so painting can read the layer's sizes, its input signal and its winning units.
            dad = parentComponent;
        }
        #endregion

        
        // --------------------------------------------------------
        //                          ON PAINT
        //
        // --------------------------------------------------------
        #region OnPaint
        public override void ReDraw() {
            base.ReDraw();
            this.Refresh();
        }

        protected override void OnPaint (PaintEventArgs pe)  {
            this.OnDesignPaint(pe);
        }

        private void OnDesignPaint(PaintEventArgs pe) {
            Graphics g = pe.Graphics;
            
            // Only the first entry of Inputs and Outputs is used, and the cast throws if the owner
            // is not a WeightLayer.
            int inputs = ((WeightLayer) dad).Inputs[0];
            int outputs = ((WeightLayer) dad).Outputs[0];

            // Holds one win fraction per output unit; it stays all zero unless the Run-mode count
            // below fills it.
            double[] wCount = new double[outputs];

            // The bound is on inputs times outputs, so 4 inputs by 10 outputs (40) is counted, but
            // 5 by 10 (50) is not.
            if (this.WorkMode == WorkModes.Run && inputs * outputs < 50) {
                // Get data from dad element
                Signal trainSignal = dad.Input;
                if (trainSignal != null) {
                    Matrix dataSet = trainSignal.Data;

                    // If the row width differs from the layer's input count, no rows are scanned,
                    // and every fraction stays zero.
                    if (dataSet.Columns == inputs) {
                        for (int i = 0; i < trainSignal.Data.Rows; i++) {
                            Matrix realx = trainSignal.Data[true, i]; // one row (example) at a time
                            // The returned unit index selects the counter to raise, so each row
                            // adds exactly one win.
                            int winner = dad.GetBestUnit (realx);
                            wCount[winner] ++;
                        }
                        for (int w = 0; w < wCount.Length; w ++) {
                            // This turns counts into fractions of all rows, which sum to 1 when
                            // there is at least one row; for example, 3 wins out of 12 rows gives
                            // 0.25.
                            wCount[w] /= trainSignal.Data.Rows;
                        }
                    }
                }
            }

            // Each count must be under a quarter of the height, giving each line slot at least
            // about four pixels. Larger layers are drawn as a placeholder 3-by-3 grid with no win
            // colours.
            if (inputs < this.Height/4 && outputs < this.Height/4) {
                // Win colours are passed only under the same Run-mode and 50-weight test that
                // filled wCount.
                if (this.WorkMode != WorkModes.Run || inputs * outputs >= 50)
                    DrawLines(g, inputs, outputs, null);
                else
                    DrawLines(g, inputs, outputs, wCount);
            } else {
                DrawLines (g, 3, 3, null);
            }
            
            // This follows DrawLines, which clears the surface, so the curve lies on top of the
            // lines.
            DrawGauss(g);

            Brush textColor = Brushes.Red;
            int fontSize = 10;
            string strInputs = "" + inputs;
            string strOutputs = "" + outputs;
            
            Font textFont = new Font ("Arial", fontSize);
            
            g.DrawString (strInputs, textFont, textColor, 0, 0);
            // The output count is right-aligned at the bottom edge by subtracting its measured
            // width from Width.
            g.DrawString (strOutputs, textFont, textColor, Width-g.MeasureString(strOutputs, textFont).Width, Height-(1.5f*fontSize));
        }


        /// <summary>
        /// Samples exp(-x²/2.5) scaled by 1/sqrt(2π) over [-3, 3) with a step of 6/Width, about one
        /// sample per pixel column; a Width of 120 gives a step of 0.05 and 120 points. The samples
        /// are wrapped in a matrix, transposed and plotted by BasicPlot over the control's full
        /// size, with resampling off.
        /// </summary>
        private void DrawGauss(Graphics g) {
            Pen gPen = new Pen(Brushes.RoyalBlue, 1);

            List<double> gX  = new List<double>();
            List<double> gY  = new List<double>();
            for (double x=-3;x<3;x+=1/(this.Width/6.0)) {
                gX.Add(x);
                gY.Add((1.0/Math.Sqrt(2.0*Math.PI))*Math.Exp(-(x*x)/(2.5)));
            }
            
            Matrix yScaled = new Matrix(gY.ToArray());
            
            BasicPlot plot = new BasicPlot (yScaled.Transpose());
            plot.ReSample = false;
            gPen.Color = Color.RoyalBlue;
            plot.Plot (g, this.Size, new Point (0,0), gPen);
        }
        
        /// <summary>
        /// Clears to white, then joins each of rows points on the left edge to each of cols points
        /// on the right edge. Each point is centred in a slot of Height/rows or Height/cols pixels.
        /// With winners, a line into output j is LightSkyBlue with alpha 255 times winners[j], so a
        /// unit winning half the rows gets alpha 127; without them, lines are light gray.
        /// </summary>
        protected void DrawLines(Graphics g, int rows, int cols, double[] winners) {
            g.Clear(Color.White);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Pen pen = new Pen(Brushes.SteelBlue, 1);
            int width = this.Height / rows;
            int height = this.Height / cols;

            for (int i = 0; i < rows; i++) {
                for (int j = 0; j < cols; j++) {
                    pen.Color = Color.LightGray;
                    if (winners != null) {
                        Color wCol = Color.FromArgb((int) (255*winners[j]), Color.LightSkyBlue);
                        pen.Color = wCol;
                    }
                    g.DrawLine(pen, 0, i*width+width/2, this.Width, j*height+height/2);
                }
            }
        }
        #endregion

        // --------------------------------------------------------
        //                         DISPOSE
        //
        // --------------------------------------------------------
        #region Dispose
        protected override void Dispose( bool disposing )
        {
            base.Dispose( disposing );
        }
        #endregion
        
        /// <summary>
        /// Repaints so the picture follows the layer's current sizes and signal.
        /// </summary>
        public override void SyncGui()
        {
            this.ReDraw();
        }
    }
}
