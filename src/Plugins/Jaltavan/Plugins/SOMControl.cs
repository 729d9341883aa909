/*
 * Draws a self-organizing map's panel, which takes one of two forms. While training with the
 * U-matrix enabled, it paints a green-shaded map of how far each prototype's weights lie from its
 * neighbours'. Otherwise it draws a connection diagram of inputs and outputs. OnPaint picks
 * between the two, reading sizes, output mode, weights and the neighbour function from the parent
 * SOMGui passed to the constructor. ReDraw, also reached from SyncGui, forces a repaint. The
 * U-matrix path builds a value grid, takes its bounds, then fills each cell as a gradient
 * rectangle whose corner colours come from CornerMean and GetColor.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

using Matrix = Jaltavan.Maths.Matrix;

namespace Jaltavan.Plugins
{
    public class SOMControl : IControl
    {
        private ImageList medImg;
        private IContainer components;
        /// <summary>
        /// Parent SOM whose layout, mode and weights every drawing reads; set once by the
        /// constructor.
        /// </summary>
        private SOMGui dad;

        private WeightDrawMode currentDrawMode = WeightDrawMode.DrawReal;
        private enum WeightDrawMode { DrawGeneric, DrawReal }

        public SOMControl(SOMGui parentComponent)
        {
            InitializeComponent();
            dad = parentComponent;            
        }

        #region Internal draw functions

        #region Designer draw functions
        /// <summary>
        /// Draws the real input-to-output lines when rows times cols is under 50. For example, 4 by
        /// 10 gives 40 and is drawn as is, while 8 by 10 gives 80 and falls back to a 3 by 3
        /// sketch. The true counts are then written in the top-left and bottom-right corners.
        /// </summary>
        private void OnDesignPaint(PaintEventArgs pe)
        {

            Graphics g = pe.Graphics;
            int rows = dad.Inputs[0];
            int cols = dad.Outputs[0];

            if (rows * cols < 50)
            {

                DrawLines(g, rows, cols, false);
                currentDrawMode = WeightDrawMode.DrawReal;
            }
            else
            {
                currentDrawMode = WeightDrawMode.DrawGeneric;
                DrawLines(g, 3, 3, false);
            }

            Brush bPen = Brushes.Black;
            int fontSize = 10;
            string sInput = "" + rows;
            string sOutput = "" + cols;

            Font drawFont = new Font("Arial", fontSize);

            g.DrawString(sInput, drawFont, bPen, 0, 0);
            // The output label is right-aligned by its measured width and lifted 1.5 font sizes
            // from the bottom edge.
            g.DrawString(sOutput, drawFont, bPen, Width - g.MeasureString(sOutput, drawFont).Width, Height - fontSize * 1.5f);

        }
        #endregion

        #region Draw lines
        /// <summary>
        /// Spreads rows lines over the control height, each starting at the middle of its band; for
        /// example, Height 100 and 4 rows give bands of 25 and starts at 12, 37, 62 and 87.
        /// Cooperative mode joins every row to every output band, and any other mode draws one
        /// straight line per row. rows and cols must be nonzero for the integer divisions.
        /// </summary>
        protected void DrawLines(Graphics g, int rows, int cols, bool colorize)
        {
            g.Clear(Color.White);
            g.SmoothingMode = SmoothingMode.AntiAlias;

            Pen blue = new Pen(Brushes.SteelBlue, 1f);

            int rowDist = Height / rows;
            // Output bands also divide the height, since outputs sit on the right edge at the same
            // vertical scale.
            int colDist = Height / cols;

            for (int k = 0; k < rows; k++)
            {
                if (dad.OutputMode == SOMOutputMode.Cooperative)
                {
                    for (int i = 0; i < cols; i++)
                    {
                        blue.Color = Color.DeepSkyBlue;
                        g.DrawLine(blue, 0, k * rowDist + rowDist / 2, Width, i * colDist + colDist / 2);
                    }
                }
                else
                {
                    blue.Color = Color.DarkSeaGreen;
                    g.DrawLine(blue, 0, k * rowDist + rowDist / 2, Width, k * rowDist + rowDist / 2);
                }
            }
        }
        #endregion
        #endregion

        #region Overrides

        #region ReDraw methods
        /// <summary>
        /// Sync Gui is the only interface method that is called from
        /// a thread outside the gui thread. If you need to synchronize gui
        /// stuff then it should be done here, e.g. Form.Invoke (see SOMGuiSample 
        /// for an example of how syncro is used).
        /// </summary>
        public override void SyncGui()
        {
            ReDraw();
        }

        /// <summary>
        /// Refresh invalidates and repaints at once, so the panel shows the current state before
        /// ReDraw returns.
        /// </summary>
        public override void ReDraw()
        {
            base.ReDraw();
            Refresh();
        }
        #endregion

        #region Paint method
        /// <summary>
        /// The U-matrix is shown only in Train mode with ShowUmatrix set; every other case shows
        /// the design diagram.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            if (WorkMode == WorkModes.Train && dad.ShowUmatrix)
                OnTrainPaint(pe);
            else
                OnDesignPaint(pe);
        }
        #endregion

        #region Added Methods
        /// <summary>
        /// Returns the first image of the list loaded from the control's resources in
        /// InitializeComponent.
        /// </summary>
        public override System.Drawing.Image GetMediumIcon()
        {
            return medImg.Images[0];
        }
        #endregion

        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SOMControl));
            this.medImg = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // medImg
            // 
            this.medImg.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("medImg.ImageStream")));
            this.medImg.Images.SetKeyName(0, "somap32.jpg");
            // 
            // SOMControl
            // 
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        #endregion

        #region UMatrix utility
        /// <summary>
        /// Any exception thrown while building or drawing the U-matrix is caught and ignored, so
        /// the panel keeps whatever was painted before it.
        /// </summary>
        protected void OnTrainPaint(PaintEventArgs e)
        {
            try
            {

                // Calling the base class OnPaint
                base.OnPaint(e);

                // Get the umatrix and find min and max
                int width = dad.Width;
                int height = dad.Height;

                Matrix umatrix = new Matrix(width, height);
                umatrix.Fill(0.0);

                // Prototype columns are laid out row by row, so with width 4 prototype 6 lands at
                // x 2, y 1.
                for (int prot = 0; prot < dad.DataMatrix.Columns; prot++)
                {
                    int currX = prot % width;
                    int currY = prot / width;

                    // Each cell sums, over every prototype, the neighbour strength between the two
                    // times the distance between their weight columns. A prototype paired with
                    // itself adds zero, and distant weights among strong neighbours raise the
                    // value.
                    for (int prot2 = 0; prot2 < dad.DataMatrix.Columns; prot2++)
                    {
                        double strength = dad.NeighborFunction.GetNeighbourStrength(prot2, prot, dad);
                        Matrix a, b, diff, sum, abs;
                        a = dad.DataMatrix[false, prot];
                        b = dad.DataMatrix[false, prot2];
                        diff = a - b;
                        // The absolute differences are summed over the components, so differences
                        // of either sign add up.
                        sum = diff.Abs().Sum(true);
                        abs = sum.Abs();

                        umatrix[currX, currY] += strength * abs[0, 0];
                    }
                }

                double max = 0.0, min = 0.0;
                // min and max set the range that GetColor stretches onto 0 to 255 of green.
                umatrix.Bounds(out min, out max);

                // Calculate the size of the rectangles
                int rWidth = (int)((double)Width / dad.Width);
                int rHeight = (int)((double)Height / dad.Height);

                // Create a graphics object
                Graphics g = e.Graphics;

                // Draw rectangles
                for (int i = 0; i < width; i++)
                {
                    Pen blackPen = new Pen(Color.Black, 1f);

                    for (int j = 0; j < height; j++)
                    {
                        // draw the rectangle
                        GraphicsPath graphic_path = new GraphicsPath();
                        graphic_path.AddRectangle(new Rectangle(i * rWidth, j * rHeight, rWidth, rHeight));

                        // Setup the gradient light source and surround colours
                        PathGradientBrush pgb = new PathGradientBrush(graphic_path);
                        Color[] surrounds = new Color[4];

                        // calaculate means
                        double[] valueArray = new double[4];
                        // SurroundColors are matched to the path's points in order, so these four
                        // means colour the rectangle's four corners in turn while the centre takes
                        // the cell's own value.
                        valueArray[0] = CornerMean(ref umatrix, i, j, true, true);
                        valueArray[1] = CornerMean(ref umatrix, i, j, true, false);
                        valueArray[2] = CornerMean(ref umatrix, i, j, false, false);
                        valueArray[3] = CornerMean(ref umatrix, i, j, false, true);

                        // calculate colors
                        for (int colorItter = 0; colorItter < valueArray.Length; colorItter++)
                            surrounds[colorItter] = GetColor(valueArray[colorItter], min, max);

                        pgb.SurroundColors = surrounds;
                        pgb.CenterColor = GetColor(umatrix[i, j], min, max);

                        g.FillPath(pgb, graphic_path);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Maps val linearly from min..max onto the green channel. For example, min 2, max 6 and
        /// val 4 give a gain of 63.75 and Math.Round of 127.5, which is 128. Equal bounds are
        /// widened by 1 to avoid dividing by zero.
        /// </summary>
        private Color GetColor(double val, double min, double max)
        {
            if (max == min) max = min + 1.0;
            double gain = 255 / (max - min);
            int colParamHight = (int)Math.Round(gain * (val - min));

            return Color.FromArgb(0, colParamHight, 0);
        }

        /// <summary>
        /// Averages a cell with up to three neighbours on one corner's side, skipping those outside
        /// the matrix. At (0, 0) with top and left set, all three fall outside and the cell's own
        /// value is returned.
        /// </summary>
        private double CornerMean(ref Matrix umatrix, int row, int col, bool top, bool left)
        {
            // num starts at 1 for the cell itself and grows with each neighbour inside the bounds.
            int num = 1;
            double sum = umatrix[row, col];

            // Get the coordinates to all the points are going to check
            Point[] coords = new Point[3];
            if (top && left)
            {
                coords[0] = new Point(row - 1, col);
                coords[1] = new Point(row - 1, col - 1);
                coords[2] = new Point(row, col - 1);
            }

            if (top && !left)
            {
                coords[0] = new Point(row, col - 1);
                coords[1] = new Point(row + 1, col - 1);
                coords[2] = new Point(row + 1, col);
            }

            if (!top && !left)
            {
                coords[0] = new Point(row + 1, col);
                coords[1] = new Point(row + 1, col + 1);
                coords[2] = new Point(row, col + 1);
            }

            if (!top && left)
            {
                coords[0] = new Point(row, col + 1);
                coords[1] = new Point(row - 1, col + 1);
                coords[2] = new Point(row - 1, col);
            }

            foreach (Point p in coords)
            {
                if (p.X >= 0 && p.Y >= 0 && p.X < umatrix.Rows && p.Y < umatrix.Columns)
                {
                    sum += umatrix[p.X, p.Y];
                    num++;
                }
            }

            return sum / num;
        }
        #endregion
    }
}
