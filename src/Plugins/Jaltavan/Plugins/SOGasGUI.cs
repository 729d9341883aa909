/*
 * Lets the SOGas component be configured and shown in the GUI. SOGasGUI builds an SOGasSettings
 * object and an SOGasControl, and at construction it sets the inherited metric from a configured
 * name, defaulting to the L1 metric. SOGasControl draws a line diagram from its parent's
 * Inputs[0], Outputs[0] and OutputMode, reading them again on every paint. SyncGui calls ReDraw,
 * which calls Refresh, and Refresh raises OnPaint, which does the drawing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using Jaltavan.Core;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;
using Jaltavan.Learning;

namespace Jaltavan.Plugins
{
    public class SOGasControl : IControl
    {
        /// <summary>
        /// Parent component whose layout and output mode are read on each paint.
        /// </summary>
        SOGasGUI dad;

        /// <summary>
        /// Image list loaded from the control's resources; GetMediumIcon returns its first image.
        /// </summary>
        ImageList medImg;
        private IContainer components;

        public SOGasControl(SOGasGUI parentComponent)
        {
            InitializeComponent();
            dad = parentComponent;
        }

        #region IControl Members

        public override Image GetMediumIcon()
        {
            return medImg.Images[0];
        }
        #endregion

        #region Windows Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SOGasControl));
            this.medImg = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // medImg
            // 
            this.medImg.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("medImg.ImageStream")));
            this.medImg.Images.SetKeyName(0, "gas32.jpg");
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

        #region IControl Members


        public override void SyncGui()
        {
            ReDraw();
        }

        #region IControl Members


        public override void ReDraw()
        {
            base.ReDraw();
            this.Refresh();
        }

        #endregion
        #endregion

        protected override void OnPaint(PaintEventArgs pe)
        {
            OnDesignPaint(pe);
        }

        void OnDesignPaint(PaintEventArgs pe)
        {
            Graphics g = pe.Graphics;

            // Input count is drawn as rows on the left edge and output count as columns on the
            // right edge.
            int rows = dad.Inputs[0];
            int cols = dad.Outputs[0];

            // if there are less than 50 components, draw full matrix,
            // otherwise draw only a corner of the matrix
            if (rows * cols < 50)
                DrawLines(g, rows, cols, false);
            else
                DrawLines(g, 3, 3, false);

            // The labels show the real sizes even when only a 3x3 corner is drawn, for example 10
            // and 10 for a 100-line layout.
            Font font;
            Brush brush = Brushes.Black;
            int fontSize = 10;

            // dimension labels
            String yDim = "" + rows;
            String xDim = "" + cols;

            font = new Font("Arial", fontSize);
            g.DrawString(yDim, font, brush, 0, 0);
            // The output count is right-aligned using its measured width and placed 1.5 × fontSize
            // (15 px) above the bottom edge.
            g.DrawString(xDim, font, brush, Width - g.MeasureString(xDim, font).Width, Height - (int)(fontSize * 1.5));
        }

        protected void DrawLines(Graphics g, int rows, int cols, bool colorize)
        {
            // Clears to white first, so each paint fully replaces the previous diagram.
            g.Clear(Color.White);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            Pen pen = new Pen(Brushes.SteelBlue, 1);

            // Integer steps place each line at the middle of its band: with Height 120 and 4 rows,
            // hStep is 30 and lines start at y = 15, 45, 75, 105.
            int hStep = Height / rows;
            // Output spacing is also taken from Height, so with Height 120 and 5 columns the
            // right-hand endpoints sit at 12, 36, 60, 84, 108.
            int wStep = Height / cols;

            for (int x = 0; x < rows; x++)
            {
                // In Matrix_SOM mode each input row is joined to every output, giving rows × cols
                // lines; otherwise each row is one horizontal line.
                if (dad.OutputMode == SOMOutputMode.Matrix_SOM)
                {
                    for (int y = 0; y < cols; ++y)
                    {
                        pen.Color = Color.DarkGreen;
                        g.DrawLine(pen, 0, x * hStep + hStep / 2, Width, y * wStep + wStep / 2);
                    }
                }
                else
                {
                    pen.Color = Color.DarkSeaGreen;
                    g.DrawLine(pen, 0, x * hStep + hStep / 2, Width, x * hStep + hStep / 2);
                }
            }
        }
    }

    public class SOGasGUI : SOGas, GuiPlug, SettingProvider
    {
        SOGasSettings settings = null;
        SOGasControl control = null;

        public SOGasGUI()
            : base()
        {
            settings = new SOGasSettings(this);
            control = new SOGasControl(this);

            // The metric class name is read from configuration, and the L1Metric name is used when
            // no value is set.
            String metricName = ConfigManager.GetParam("SoGasLayer_ErrorMetric",
                "Jaltavan.Plugins.ErrorMetrics.L1Metric");
            // The name is resolved through the error metric library into the inherited metric
            // field.
            metric = SysLib.ErrorMetricLib.GetInstance(metricName);
        }

        public override Type GetBaseType()
        {
            // Reports SOGas rather than this GUI subclass as the component's base type.
            return typeof(SOGas);
        }

        #region GuiPlug Members

        public IControl Control
        {
            get { return control; }
        }

        #endregion

        #region DescribedItem Members

        public String[] Category
        {
            get
            {
                String[] result = new String[1];
                result[0] = "Unsupervised";
                return result;
            }
        }

        public String Description
        {
            get
            {
                return "The Competitive Layer component is an unsupervised\nclustering algorithm for use with competitive-type\nlearning.";
            }
        }

        #endregion

        #region SettingProvider Members

        /// <summary>
        /// Delegates to SOGasSettings, which builds a new table on each call.
        /// </summary>
        public SettingTable GetSettings()
        {
            return settings.GetSettings();
        }

        #endregion
    }
}
