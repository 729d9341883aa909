/*
 * Plots each column of one buffered signal against the matching column of another. Which signal
 * gives the X side depends on the host's SwapXY setting. ReDraw reads the host's buffer, thins it
 * to the host's limit and rebuilds the NPlot objects only when the line type, marker settings or
 * column count change. It then sets the series data, labels, padded axis ranges and legend, and
 * invalidates the surface. ReDraw stores the X and Y matrices and their column names in fields,
 * and the clipboard listener exports those fields.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using NPlot;
using Jaltavan.Core;
using Jaltavan.Maths;
using Jaltavan.GLib;

namespace Jaltavan.Plugins.Plots
{
    public class XYGui : PlotGui<XYplot>
    {
        /// <summary>
        /// With Line only LinePlots are kept, and with Scatter only PointPlots. With ScatterLine
        /// the first mX.Columns entries are LinePlots and the next mX.Columns are PointPlots, so
        /// series i sits at i and mX.Columns + i.
        /// </summary>
        protected List<BaseSequencePlot> plots = new List<BaseSequencePlot>();
        private string xLab = "port 1", yLab = "port 2";
        /// <summary>
        /// These cached host options are compared with the host on each redraw to decide whether
        /// the plot objects must be rebuilt.
        /// </summary>
        private LineType lnTp;
        private NPlot.Marker.MarkerType mtp;
        private int msz;
        private bool hasLegend;
        private Legend legend;

        public XYGui(XYplot host)
            : base(host)
        {
            plotSurface.YAxis1.Label = yLab;
            plotSurface.XAxis1.Label = xLab;

            plotSurface.CopyDataToClipboardEvent += CopyDataToClipboardListener;

            legend = new Legend();
            legend.AttachTo(PlotSurface2D.XAxisPosition.Top,
                PlotSurface2D.YAxisPosition.Left);
            legend.VerticalEdgePlacement = NPlot.Legend.Placement.Inside;
            legend.HorizontalEdgePlacement = NPlot.Legend.Placement.Inside;
            legend.YOffset = 8;
        }

        private string[] namesX;
        private Matrix mX;
        private Matrix mY;
        private string[] namesY;

        /// <summary>
        /// Update routine. 
        /// </summary>
        public override void ReDraw()
        {
            // swp picks which buffer entry is drawn on X, and the other entry goes on Y.
            bool swp = host.SwapXY;


            NamedSignal[] flips = host.Buffer;
            namesX = flips[swp ? 1 : 0].ColumnDescriptors;
            mX = ((Signal)(host.Buffer[swp ? 1 : 0])).Data;
            mY = ((Signal)(host.Buffer[swp ? 0 : 1])).Data;
            namesY = flips[swp ? 0 : 1].ColumnDescriptors;

            // Check if the data is inconsistent or empty. In that case we refrain from damaging
            // the GUI.
            if (mX.Rows != mY.Rows || mY.Rows == 0 || mY.Columns < mX.Columns)
            {
                // The fields above are already replaced before this return, but the plots keep
                // their previous data. Y needs at least as many columns as X because column i of X
                // is paired with column i of Y.
                return;
            }


            // Limit the number of datapoints to maximumFeedbackRows by taking every delta:th row.
            int maximumFeedbackRows = host.Limit;
            if (mX.Rows > maximumFeedbackRows)
            {
                // For example, 1050 rows with a limit of 100 give delta 10 and limit 1000, so rows
                // are taken in steps of 10 up to index 1000.
                int delta = mX.Rows / maximumFeedbackRows;
                int limit = maximumFeedbackRows * delta > mX.Rows ? mX.Rows : maximumFeedbackRows * delta;
                
                int[] indexes = Integer.Array(0, delta, limit);
                
                mX = mX.GetRows(indexes);
                mY = mY.GetRows(indexes);
            }

            // The parenthesised assignment stores the new value after the old one has been read,
            // so the comparison sees the change. Marker type and size are only refreshed for the
            // scatter types.
            bool optionsChange = lnTp != (lnTp = host.LineType);
            bool correctType = lnTp == LineType.Scatter || lnTp == LineType.ScatterLine;
            if (correctType)
            {
                optionsChange |= mtp != (mtp = host.MarkerType);
                optionsChange |= msz != (msz = host.MarkerSize);
            }

            if (!optionsChange)
            {
                // ScatterLine holds two plot objects per column, so the count is halved before it
                // is compared with the column count.
                optionsChange |= mX.Columns != (lnTp == LineType.ScatterLine ?
                    plots.Count / 2 : plots.Count);
            }
            
            // Restructure plot object
            if (optionsChange)
            {
                plotSurface.SuspendLayout();
                for (int i = 0; i < plots.Count; i++)
                {
                    plotSurface.Remove(plots[i], false);
                }
                plots.Clear();
                if (lnTp == LineType.Line || lnTp == LineType.ScatterLine)
                {
                    for (int i = 0; i < mX.Columns; i++)
                    {
                        LinePlot lp = new LinePlot();
                        lp.Color = ColorChain.Nr(i);
                        plots.Add(lp);
                        plotSurface.Add(lp, PlotSurface2D.XAxisPosition.Bottom, PlotSurface2D.YAxisPosition.Left);
                    }
                }
                // ScatterLine passes both branches and adds a line and a marker series for each
                // column.
                if (correctType)
                {
                    for (int i = 0; i < mX.Columns; i++)
                    {
                        PointPlot pp = new PointPlot();
                        pp.Marker = new Marker(host.MarkerType, host.MarkerSize, ColorChain.Nr(i));
                        plots.Add(pp);
                        plotSurface.Add(pp, PlotSurface2D.XAxisPosition.Bottom, PlotSurface2D.YAxisPosition.Left);
                    }
                }
                plotSurface.ResumeLayout(false);
            }

            // Set new data on plot objects
            bool keys = namesX != null && namesX.Length == mX.Columns;
            bool keysY = namesY != null && namesY.Length == mY.Columns;

            for (int i = 0; i < mX.Columns; i++)
            {
                string label = (keysY ? namesY[i] : "Feature " + i) + " v.s. " +
                    (keys ? namesX[i] : "Feature " + i);

                double[] x = mX.MultipleColumns(i, 1).data;
                double[] y = mY.MultipleColumns(i, 1).data;

                plots[i].AbscissaData = x;
                plots[i].OrdinateData = y;
                plots[i].Label = label;

                // The PointPlot half of a ScatterLine layout gets the same arrays as its LinePlot
                // partner.
                if (lnTp == LineType.ScatterLine)
                {
                    plots[mX.Columns + i].AbscissaData = x;
                    plots[mX.Columns + i].OrdinateData = y;
                    plots[mX.Columns + i].Label = label;
                }
            }

            // Set the scales
            plotSurface.YAxis1.Label = swp ? xLab : yLab;
            plotSurface.XAxis1.Label = swp ? yLab : xLab;

            double mnX, mxX;
            mX.Bounds(out mnX, out mxX);

            double mnY, mxY;
            mY.Bounds(out mnY, out mxY);

            // The axis is padded by 5% of the data span on each side; X bounds 2 and 12 give an
            // axis from 1.5 to 12.5.
            double winLimit = mxX - mnX;

            // A zero span steps the raw bit pattern by one, which gives the next representable
            // doubles around the value. A value of 0 gives ± the smallest subnormal. A positive
            // value is decreased by one bit step, and a negative one gains magnitude, so the min
            // lands just below mnX in both cases.
            plotSurface.XAxis1.WorldMin = winLimit != 0 ? mnX - 0.05 * winLimit :
                mnX == 0 ? -BitConverter.Int64BitsToDouble(BitConverter.DoubleToInt64Bits(mnX) + 1) :
                BitConverter.Int64BitsToDouble(BitConverter.DoubleToInt64Bits(mnX) + (mnX > 0 ? -1 : 1));
            // Here mnX equals mxX, so stepping mnX one representable double upward gives the max.
            plotSurface.XAxis1.WorldMax = winLimit != 0 ? mxX + 0.05 * winLimit :
                BitConverter.Int64BitsToDouble(BitConverter.DoubleToInt64Bits(mnX) + (mnX < 0 ? -1 : 1));

            winLimit = plotSurface.XAxis1.WorldMax - plotSurface.XAxis1.WorldMin;
            // A span that overflows, or NaN bounds, fall back to a symmetric range of about
            // ±709.78, which is the natural log of double.MaxValue.
            if (Double.IsInfinity(winLimit) || Double.IsNaN(winLimit))
            {
                winLimit = Math.Log(double.MaxValue);
                plotSurface.XAxis1.WorldMin = -winLimit;
                plotSurface.XAxis1.WorldMax = winLimit;
                Console.Error.WriteLine("Plot bounds out of line in Delta Terminator YvsT (T).");
            }

            winLimit = mxY - mnY;
            plotSurface.YAxis1.WorldMin = winLimit != 0 ? mnY - 0.05 * winLimit :
                mnY == 0 ? -BitConverter.Int64BitsToDouble(BitConverter.DoubleToInt64Bits(mnY) + 1) :
                BitConverter.Int64BitsToDouble(BitConverter.DoubleToInt64Bits(mnY) + (mnY > 0 ? -1 : 1));
            plotSurface.YAxis1.WorldMax = winLimit != 0 ? mxY + 0.05 * winLimit :
                BitConverter.Int64BitsToDouble(BitConverter.DoubleToInt64Bits(mnY) + (mnY < 0 ? -1 : 1));

            winLimit = plotSurface.YAxis1.WorldMax - plotSurface.YAxis1.WorldMin;
            if (Double.IsInfinity(winLimit) || Double.IsNaN(winLimit))
            {
                winLimit = Math.Log(double.MaxValue);
                plotSurface.YAxis1.WorldMin = -winLimit;
                plotSurface.YAxis1.WorldMax = winLimit;
                Console.Error.WriteLine("Plot bounds out of line in Delta Terminator YvsT (Y).");
            }

            // The legend is attached or removed only when the setting differs from what was last
            // applied.
            if (hasLegend != (hasLegend = Legend))
            {
                if (hasLegend)
                {
                    plotSurface.Legend = legend;
                    plotSurface.LegendZOrder = 1;
                }
                else
                {
                    plotSurface.Legend = null;
                }
            }

            plotSurface.Invalidate();
        }

        private void CopyDataToClipboardListener()
        {
            if (mX.data != null)
            {
                if (namesX == null && namesY == null)
                {
                    // When neither side has names, both point to one shared array of generated
                    // names sized to the X columns.
                    namesX = namesY = new string[mX.Columns];
                    for (int i = 0; i < namesX.Length; i++)
                    {
                        namesX[i] = "Feature" + i;
                    }
                }
                else if (namesX == null)
                {
                    // A side without names borrows the other side's names.
                    namesX = namesY;
                }
                else if (namesY == null)
                {
                    namesY = namesX;
                }

                // The header row lists the X names prefixed with "X_" and then the Y names
                // prefixed with "Y_". The data are mX and mY combined by the Matrix & operator.
                string[] strings = new string[namesX.Length + namesY.Length];
                
                for (int i = 0, l = namesX.Length; i < l; i++)
                {
                    strings[i] = "X_" + namesX[i];
                }

                int offset = namesX.Length;
                for (int i = 0, l = namesY.Length; i < l; i++)
                {
                    strings[offset + i] = "Y_" + namesY[i];
                }

                Clipboard.SetText(Extras.SimpleCsv.ToCSVString(strings, mX & mY));
            }
        }

        public override System.Drawing.Image GetSmallIcon()
        {
            return  Properties.Resources.scatter16;
        }

        public override System.Drawing.Image GetMediumIcon()
        {
            return Properties.Resources.scatter32;
        }

        public override System.Drawing.Image GetLargeIcon()
        {
            return Properties.Resources.scatter64;
        }
    }
}
