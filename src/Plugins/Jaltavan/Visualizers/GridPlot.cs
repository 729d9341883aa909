/*
 * Renders a two-dimensional picture of a self-organising map into an offscreen bitmap and shows it
 * when the control paints. Each weight column is a map node. Edges are drawn from each node to its
 * hexagonal grid neighbours, then the nodes themselves, then the data rows, then any extra points
 * held in `gas`, so later layers sit on top. Every coordinate passes through `qs`, which maps the
 * range -1..1 onto the control with a 10-pixel margin. The five-argument overload stores `gas`
 * before the drawing pass reads it.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Jaltavan.Maths;
using Jaltavan.Plugins.HexKo;
namespace Jaltavan.Visualizers
{
        /// <summary>
        /// Summary description for GridPlot.
        /// </summary>
        public class GridPlot : System.Windows.Forms.UserControl
        {
                /// <summary>
                /// Required designer variable.
                /// </summary>
                private System.ComponentModel.IContainer components;
                /// <summary>
                /// Offscreen bitmap rebuilt on each plot and copied to the screen by OnPaint. It
                /// stays null until the first plot, so painting before that shows only the
                /// background.
                /// </summary>
                private Image img;
                /// <summary>
                /// Extra point set drawn as outlined markers. Only the five-argument overload
                /// assigns it, and the drawing pass reads it.
                /// </summary>
                private Matrix gas;

                public GridPlot()
                {
                        // This call is required by the Windows.Forms Designer.
                        InitializeComponent();
                }
                /// <summary>
                /// Expects `weights` as 2 x N, with row 0 as x and row 1 as y, nodes laid out row
                /// by row in a `w` by `h` grid, and `data` as M x 2 with the same coordinate
                /// ranges.
                /// </summary>
                public void PlotWeights(Matrix weights, Matrix data, int w, int h)
                {
                        // The old bitmap is released before a new one is made at the current
                        // control size, so a resize shows up on the next plot.
                        if(img != null) img.Dispose();
                        img = new System.Drawing.Bitmap(this.Width,this.Height);
                        Graphics g = Graphics.FromImage(img);
                        // Edges go first so that the node dots drawn in the next loop cover the
                        // line ends.
                        for(int i = 0; i < weights.Columns; i++)
                        {
                                double x = qs(weights[0,i],10,this.Width-10,-1,1);
                                double y = qs(weights[1,i],10,this.Height-10,-1,1);
                                // Column i is grid cell (i%w, i/w); with w=5 and i=7 that is
                                // (2,1). The returned values are used directly as column indices
                                // into `weights`.
                                int[] neigh = HexKo.GetHexNeighbours(i%w,i/w,w,h);
                                for(int j  =0; j < neigh.Length; j++)
                                {
                                        double x1 = qs(weights[0,neigh[j]],10,this.Width-10,-1,1);
                                        double y1 = qs(weights[1,neigh[j]],10,this.Height-10,-1,1);
                                        g.DrawLine(Pens.Blue,(int)x,(int)y,(int)x1,(int)y1);
                                }
                        }
                        for(int i = 0; i < weights.Columns; i++)
                        {
                                double x = qs(weights[0,i],10,this.Width-10,-1,1);
                                double y = qs(weights[1,i],10,this.Height-10,-1,1);
                                g.FillEllipse(Brushes.Red,(int)(x-2),(int)(y-2),4,4);
                        }

                        // Data points are 2-pixel dots, smaller than the 4-pixel node dots, so the
                        // two sets stay apart.
                        for(int i=0;i < data.Rows; i++)
                        {
                                double x = qs(data[i,0],10,this.Width-10,-1,1);
                                double y = qs(data[i,1],10,this.Height-10,-1,1);
                                g.FillEllipse(Brushes.LightGreen,(int)(x-1),(int)(y-1),2,2);
                        }
                        // The `gas` markers are drawn last, so they lie over the nodes and the
                        // data.
                        if(gas.Columns > 0)
                        {
                                for(int i = 0; i < gas.Columns; i++)
                                {
                                        double x = qs(gas[0,i],10,this.Width-10,-1,1);
                                        double y = qs(gas[1,i],10,this.Height-10,-1,1);
                                        g.FillEllipse(Brushes.WhiteSmoke,(int)(x-4),(int)(y-4),8,8);
                                        g.DrawEllipse(Pens.Black,(int)(x-5),(int)(y-5),10,10);
                                }
                        }
                        g.Dispose();
                        // Refresh raises OnPaint, which copies the new bitmap onto the control.
                        this.Refresh();
                }
                /// <summary>
                /// Linear map from [wmin,wmax] to [tmin,tmax]. With Width 220 the x range is
                /// 10..210, so m=-1 gives 10, m=0 gives (1)*(200/2)+10=110, and m=1 gives 210.
                /// </summary>
                private double qs(double m,double tmin,double tmax,double wmin,double wmax)
                {
                        // Equal source bounds would divide by zero, so half the target span is
                        // returned instead.
                        if(wmax == wmin) return (tmax-tmin)/2;
                        return (m-wmin)*((tmax-tmin)/(wmax-wmin))+tmin;
                }
                protected override void OnPaint(PaintEventArgs e)
                {
                        base.OnPaint (e);
                        if(img != null) e.Graphics.DrawImage(img,new Point(0,0));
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
                                        components.Dispose();
                                }
                        }
                        base.Dispose( disposing );
                }

                #region Component Designer generated code
                /// <summary>
                /// Required method for Designer support - do not modify
                /// the contents of this method with the code editor.
                /// </summary>
                private void InitializeComponent()
                {
                        this.components = new System.ComponentModel.Container();
                        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                }
                #endregion

                /// <summary>
                /// Stores `gas` first, so the shared drawing pass sees the new point set.
                /// </summary>
                internal void PlotWeights(Jaltavan.Maths.Matrix weights, Jaltavan.Maths.Matrix matrix, Jaltavan.Maths.Matrix gas, int w, int h)
                {
                        this.gas = gas;
                        PlotWeights(weights,matrix,w,h);
                }
        }
}
