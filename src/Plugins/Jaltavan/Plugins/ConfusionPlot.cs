/*
 * Draws a matrix of fractions, such as a confusion matrix, as a labelled grid of percentage cells,
 * with feature names along the left and top. Callers hand over the matrix, the names and an MSE
 * value through write-only properties, and OnPaint reads them on each repaint. When the control is
 * small or the matrix has more columns than a configured limit, only the MSE is shown. Otherwise
 * the grid is drawn into a cached offscreen bitmap, which is then copied to the screen. Cells get
 * text when "100.0%" fits their width, and a grey shade when it does not.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Jaltavan.Maths;
using Jaltavan.Core;

namespace Jaltavan.Plugins
{
    public class ConfusionPlot : UserControl
    {
        /// <summary>
        /// Row and column labels, one per matrix column; Ok requires the count to match.
        /// </summary>
        private string[] features;
        /// <summary>
        /// Read in OnPaint before Ok is checked, so the small-size path also needs it set.
        /// </summary>
        private Matrix data;
        private double mse;

        public ConfusionPlot()
        {
            InitializeComponent();

            this.DoubleBuffered = true;
        }

        /// <summary>
        /// The setters only store the value, so the caller must invalidate the control to see the
        /// change.
        /// </summary>
        public Matrix Data
        {
            set { data = value; }
        }

        public string[] Names
        {
            set { features = value; }
        }

        public double Mse
        {
            set { mse = value; }
        }

        /// <summary>
        /// True only for a square matrix of at least two columns with exactly one name per column.
        /// </summary>
        private bool Ok
        {
            get { return features != null && data.Columns > 1 && features.Length == data.Columns && data.IsSquare; }
        }

        //make a value that is smaller than 0.995
        private readonly static double nq0995 = BitConverter.Int64BitsToDouble(BitConverter.DoubleToInt64Bits(0.995) - 4);

        protected override void OnPaint(PaintEventArgs e)
        {
            // Fallback text view: a control under 70 in size, or too many features for readable
            // cells, shows only the MSE in exponential notation, centred.
            if((Vector)Size < new Vector(70) || data.Columns > ConfigManager.GetParam("DeltaTerminator_MaxIndividualFeaturesConfusion", 100))
            {
                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;
                OnPaintBackground(e);
                e.Graphics.DrawString("MSE " + Environment.NewLine + mse.ToString("e"), Font, Brushes.Black, (PointF)(new Vector(Size)/2f), sf);
                return;
            }

            // The bitmap is reused across paints and rebuilt only when the control size changes.
            bool remakeOffscreen = offscreen == null || offscreen.Size != Size;
            if (remakeOffscreen)
            {
                if(offscreen != null)
                    offscreen.Dispose();
                offscreen = new Bitmap(Size.Width, Size.Height);
            }

            Graphics g = Graphics.FromImage(offscreen);
            // Clipping to the invalidated rectangle limits offscreen drawing to the area being
            // repainted.
            g.Clip = new Region(e.ClipRectangle);

            //HIGH QUALITY
            e.Graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            base.OnPaintBackground(new PaintEventArgs(g, e.ClipRectangle));

            if (!Ok)
                return;

            //Find the size of the biggest Name.
            float minX = -1f; float minY = -1f;
            // minX is the widest name and minY the tallest; -1 marks "no value yet", so the first
            // name sets both.
            foreach (string name in features)
            {
                SizeF nsize = g.MeasureString(name, Font);
                minX = Math.Max(nsize.Width, minX >= 0 ? minX : nsize.Width);
                minY = Math.Max(nsize.Height, minY >= 0 ? minY : nsize.Height);
            }

            SizeF sizeMax100 = g.MeasureString("000%", Font);
            const float margin = 8;
            // Labels are dropped on an axis when the names plus margins plus one "000%" cell per
            // feature don't fit. The height test also uses minX, because the top labels are drawn
            // vertically and their text width runs downward.
            bool clippedWidth = Width < minX + 3 * margin + features.Length * sizeMax100.Width;
            bool clippedHeight = Height < minX + 3 * margin + features.Length * Math.Max(minY, sizeMax100.Height);

            // Without labels the plot keeps a margin on each side; with them it also gives up the
            // label width plus one more margin.
            float plotWidth = Width - (clippedWidth ? 2 * margin : 3 * margin + minX);
            float plotHeight = Height - (clippedHeight ? 2 * margin : 3 * margin + minX);
            float cellWidth = plotWidth / features.Length;
            float cellHeight = plotHeight / features.Length;

            StringFormat sfLeft = (StringFormat)StringFormat.GenericDefault.Clone(); 
            sfLeft.Alignment = StringAlignment.Far;
            sfLeft.LineAlignment = StringAlignment.Center;
            StringFormat sfTop = (StringFormat)sfLeft.Clone();
            sfTop.FormatFlags |= StringFormatFlags.DirectionVertical;
            StringFormat sfCenter = (StringFormat)sfLeft.Clone();
            sfCenter.Alignment = StringAlignment.Center;

            float plotX = clippedWidth ? margin : 2 * margin + minX;
            float plotY = clippedHeight ? margin : 2 * margin + minX;

            //Write out the feature names
            if (!clippedWidth)
            {
                for (int i = 0; i < features.Length; i++)
                {
                    // Right-aligned so each name ends one margin left of the grid, centred on its
                    // row.
                    g.DrawString(features[i], Font, Brushes.Black, plotX - margin, plotY + (i + 0.5f) * cellHeight, sfLeft);
                }
            }
            if (!clippedHeight)
            {
                for (int i = 0; i < features.Length; i++)
                {
                    // Drawn vertically, ending one margin above the grid and centred on its
                    // column.
                    g.DrawString(features[i], Font, Brushes.Black, plotX + (i + 0.5f) * cellWidth, plotY - margin, sfTop);
                }
            }

            g.DrawRectangle(Pens.Black, plotX, plotY, plotWidth, plotHeight);
            // Draws the n-1 inner lines in each direction that split the outer rectangle into n by
            // n cells.
            for (int i = 1; i < features.Length; i++)
            {
                g.DrawLine(Pens.Black, plotX, plotY + i * cellHeight, plotX + plotWidth, plotY + i * cellHeight); //forgot name of horizontal
                g.DrawLine(Pens.Black, plotX + i * cellWidth, plotY, plotX + i * cellWidth, plotY + plotHeight);  //forgot name of vertical
            }
            
            //Determine how to write the percentages
            const string maxpercentstr = "100.0%";
            SizeF sizeMax = g.MeasureString(maxpercentstr, Font);
            // One choice made for the whole grid: every cell gets text, or every cell gets a
            // shade.
            bool writefullpercent = !(sizeMax.Width > cellWidth);
            

            
            for (int r = 0; r < data.Rows; r++)
            {
                for (int c = 0; c < data.Columns; c++)
                {
                    double percent = data[r, c] * 100;
                    // "#.##" writes no digit before the point, so 0.5 would show as ".5%" and the
                    // added "0" makes it "0.5%". Exact zero shows "0%", and NaN leaves the cell
                    // blank.
                    string s = percent == 0 ? "0%" : double.IsNaN(percent) ? "" : (percent < nq0995 ? "0" : "") + percent.ToString("#.##") + "%";

                    if (writefullpercent)
                    {
                        g.DrawString(s, Font, Brushes.Black, plotX + (c + 0.5f) * cellWidth, plotY + (r + 0.5f) * cellHeight, sfCenter);
                    }
                    else
                    {
                        const double maxpercent = 100.0 / 255;
                        // Clamped to 0..255 below because Color.FromArgb throws outside that
                        // range. For example, 50% gives 255 - 127 = 128 and 100% gives black.
                        int brightness = 255 - (int)(percent / maxpercent);
                        brightness = brightness < 0 ? 0 : brightness;
                        brightness = brightness > 255 ? 255 : brightness;
                        Color color = Color.FromArgb(brightness, brightness, brightness);
                        // The cells are filled after the grid lines, so they cover those lines.
                        g.FillRectangle(new SolidBrush(color), plotX + c * cellWidth, plotY + r * cellHeight, cellWidth, cellHeight);
                    }
                }
            }


            // The finished bitmap is copied to the screen at the control origin, unscaled.
            e.Graphics.DrawImageUnscaled(offscreen, Point.Empty);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ConfusionPlot
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ConfusionPlot";
            this.Size = new System.Drawing.Size(202, 204);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Offscreen buffer kept between paints, sized to the control.
        /// </summary>
        private Bitmap offscreen;
        private IContainer components;
    }
}
