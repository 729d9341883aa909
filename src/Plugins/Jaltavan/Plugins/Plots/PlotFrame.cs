using System;
using System.Windows.Forms;

using Jaltavan.Core;

namespace Jaltavan.Plugins.Plots
{
    /// <summary>
    /// Frames a plot control under a tool strip with a button that asks for the plot to be
    /// printed and a button that shows or hides the legend.
    /// </summary>
    public class PlotFrame : UserControl
    {
        private Control plot;
        private ToolStrip bar;
        private ToolStripButton print;
        private ToolStripButton legend;

        /// <summary>
        /// Raised with the plot control when the print button is pressed.
        /// </summary>
        public event SingleEventHandler<Control> PrintRequested;

        /// <summary>
        /// Raised with the new value when the legend is shown or hidden.
        /// </summary>
        public event SingleEventHandler<bool> LegendChanged;

        public PlotFrame(Control plot)
        {
            this.plot = plot;
            bar = new ToolStrip();
            bar.GripStyle = ToolStripGripStyle.Hidden;
            print = new ToolStripButton("Print");
            print.Click += new EventHandler(print_Click);
            legend = new ToolStripButton("Legend");
            legend.CheckOnClick = true;
            legend.CheckedChanged += new EventHandler(legend_CheckedChanged);
            bar.Items.Add(print);
            bar.Items.Add(legend);
            plot.Dock = DockStyle.Fill;
            Controls.Add(plot);
            Controls.Add(bar);
        }

        /// <summary>
        /// Whether the legend is shown.
        /// </summary>
        public bool Legend
        {
            get { return legend.Checked; }
            set { legend.Checked = value; }
        }

        private void print_Click(object sender, EventArgs e)
        {
            if (PrintRequested != null)
                PrintRequested(plot);
        }

        private void legend_CheckedChanged(object sender, EventArgs e)
        {
            if (LegendChanged != null)
                LegendChanged(legend.Checked);
        }
    }
}
