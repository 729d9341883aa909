using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Jaltavan.Learning;
using Jaltavan.Core;
using NPlot;
using Jaltavan.Maths;
using Jaltavan.GLib;

namespace Jaltavan.Plugins.Plots
{
    /// <summary>
    /// Gui class for the PlotGui metaclass.
    /// </summary>
    public class BKPlotGui : PlotGui<BackPlot>
    {
        /// <summary>
        /// Starts empty so the first non-empty buffer always differs in column count and builds the
        /// line plots.
        /// </summary>
        protected LinePlot[] plots = new LinePlot[0];

        /// <summary>
        /// Creates a new BKPlotGui and 
        /// sets the constant parts of the GUI labels.
        /// </summary>
        /// <param name="host">The plugin dealing with the data
        /// to plot.</param>
        public BKPlotGui(BackPlot host) : base(host)
        {
            plotSurface.YAxis1.Label = "Value";
            plotSurface.XAxis1.Label = "Sample";
        }

        /// <summary>
        /// Updates the plot from the buffer of the host.
        /// </summary>
        public override void ReDraw()
        {
            // Do nothing if the buffer is empty.
            Matrix buf = host.Buffer;
            // An empty buffer leaves the previous plot and its axes as they were.
            if (buf.Rows == 0)
            {
                return;
            }
            // Above the limit every delta-th row is kept, as the value/sample plot does, so at
            // most Limit rows are drawn; the default 0 draws them all.
            if (host.Limit > 0 && buf.Rows > host.Limit)
                buf = buf.GetRows(Integer.Array(0, buf.Rows / host.Limit, host.Limit * (buf.Rows / host.Limit)));

            // Detects if the data rank has changed. Then we rebuild the plot by
            // adding and removing plots.
            if (buf.Columns != plots.Length)
            {
                // Plots are rebuilt only when the column count changes; otherwise the existing
                // line plots just get new data.
                plotSurface.SuspendLayout();
                // Remove old plots.
                for (int i = 0; i < plots.Length; i++)
                {
                    plotSurface.Remove(plots[i], false);
                }

                plots = new LinePlot[buf.Columns];
                for (int i = 0; i < plots.Length; i++)
                {
                    plots[i] = new LinePlot();
                    // Each column gets a color by its index, so column 0 keeps the same color
                    // across rebuilds.
                    plots[i].Color = ColorChain.Nr(i);
                    plotSurface.Add(plots[i]);
                }
                plotSurface.ResumeLayout(false);
            }

            // Update the data for the plots.
            double min, max;
            buf.Bounds(out min, out max);

            for (int i = 0; i < plots.Length; i++)
            {
                plots[i].DataSource = buf.MultipleColumns(i, 1).data;
            }
            plotSurface.YAxis1.WorldMin = min;
            plotSurface.YAxis1.WorldMax = max;
            // The x axis runs over sample indexes, so its maximum is the row count.
            plotSurface.XAxis1.WorldMax = buf.Rows;
            // Tell the panel to repaint itself.
            plotSurface.Invalidate();
        }
    }
}
