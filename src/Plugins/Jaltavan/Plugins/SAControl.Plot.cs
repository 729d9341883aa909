using System;
using System.Drawing;
using Jaltavan.Core;
using NPlot;

namespace Jaltavan.Plugins
{
	public partial class SAControl
	{
        /// <summary>
        /// Draws the last analysis for the selected output feature: one bar per input feature of
        /// the source, as high as the change that dithering that input made to the output.
        /// Nothing is drawn before an analysis has succeeded.
        /// </summary>
        protected void DoThePlotting()
        {
            int output;
            if (!runrunrun || sa.result == null || !nameNumber.TryGetValue(outputSelector.Text, out output))
                return;

            // The input names are the column names of the source's signal, when it has them.
            string[] inputs = null;
            Signal[] signal = source == null ? null : (((Box)source).Component as SignalEmitter).GetSignal();
            if (signal != null && signal.Length > 0 && signal[0] is NamedSignal)
                inputs = ((NamedSignal)signal[0]).ColumnDescriptors;

            double[] x = new double[sa.result.Count];
            double[] y = new double[sa.result.Count];
            LabelAxis names = new LabelAxis(null);
            for (int i = 0; i < y.Length; i++)
            {
                x[i] = i;
                y[i] = sa.result[i][0, output];
                names.AddLabel(inputs != null && i < inputs.Length ? inputs[i] : "Feature" + i, i);
            }

            HistogramPlot bars = new HistogramPlot();
            bars.Filled = true;
            bars.RectangleBrush = new RectangleBrushes.Solid(Color.SteelBlue);
            bars.AbscissaData = x;
            bars.OrdinateData = y;

            plotSurface.Clear();
            plotSurface.Add(bars);
            names.WorldMin = -0.5;
            names.WorldMax = y.Length - 0.5;
            names.Label = "Input feature";
            plotSurface.XAxis1 = names;
            plotSurface.YAxis1.WorldMin = 0;
            plotSurface.YAxis1.Label = "Sensitivity of " + outputSelector.Text;
            plotSurface.Refresh();
        }
	}
}
