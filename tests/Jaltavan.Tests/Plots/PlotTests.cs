using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Maths;
using Jaltavan.Plugins;
using Jaltavan.Plugins.HistoVisualizer;
using Jaltavan.Plugins.SOMaster;
using Xunit;

namespace Jaltavan.Tests.Plots
{
    public class PlotTests
    {
        [Fact]
        public void HistogramBinsTheFirstFeatureOfTheTrainingSet()
        {
            MatrixInputFormat format = new MatrixInputFormat();
            // Column 0 holds 0 once, 1 twice, 2 three times and 3 four times; column 1 is other.
            format.SetSignal(new Matrix(10, 2, new double[] { 0, 9, 1, 9, 1, 9, 2, 9, 2, 9, 2, 9, 3, 9, 3, 9, 3, 9, 3, 9 }, true));
            DataUnit unit = new DataUnit(format);
            unit.ReCalc(true);

            Histogram h = new Histogram();
            h.Bins = 4;
            h.AttachTo(unit);
            h.SyncGui();

            SingleHistogram bins = (SingleHistogram)typeof(Histogram)
                .GetField("histogramCache", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(h);
            Assert.Equal(new[] { 1, 2, 3, 4 }, bins.Counts);
            Assert.Equal(new[] { 0, 0.75, 1.5, 2.25, 3 }, bins.BinBoundaries);

            // A set the unit gets after the view is attached (a validation share raised) is
            // selected and kept as any other: the first bar of the validation set is kept.
            unit.InputBuffer = new Signal[] { unit.InputBuffer[0], new Signal(new Matrix(3, 2, new double[] { 5, 9, 7, 9, 5, 9 }, true)), null };
            unit.ReCalc(false);
            BindingFlags f = BindingFlags.NonPublic | BindingFlags.Instance;
            ((System.Windows.Forms.ToolStripComboBox)typeof(Histogram).GetField("setTool", f).GetValue(h)).SelectedItem = SetType.Validation;
            h.SyncGui();
            typeof(Histogram).GetMethod("dataSelectListener", f).Invoke(h, new object[] { null, new NPlotExtensions.WorldSpacialBoxSelection(5, 5.5, 0, 0) });
            typeof(Histogram).GetMethod("keepFilter_Click", f).Invoke(h, new object[] { null, System.EventArgs.Empty });
            Assert.Equal(new double[] { 5, 9, 5, 9 }, unit[SetType.Validation].Data.data);

            // A bin count of 0 typed in the box is refused and the box shows the count again.
            System.Windows.Forms.ToolStripTextBox binBox = (System.Windows.Forms.ToolStripTextBox)typeof(Histogram).GetField("binBox", f).GetValue(h);
            binBox.Text = "0";
            typeof(Histogram).GetMethod("TrySetBins", f).Invoke(h, null);
            Assert.Equal(4, h.Bins);
            Assert.Equal("4", binBox.Text);
        }

        [Fact]
        public void ValueSamplePlotSpansItsBufferWithAFiveInHundredMargin()
        {
            Jaltavan.Plugins.Plots.VsPlot plot = new Jaltavan.Plugins.Plots.VsPlot();
            plot.BufferMode = BufferingReceiver.BufferStyle.EagerEpoch;
            plot.SetType = SetType.Training;
            plot.EpochLength = 3;
            double[] values = { 1, 3, 2 };
            for (int i = 0; i < values.Length; i++)
            {
                plot.SampleNumber = i;
                plot.SetSignal(new Signal(new Matrix(1, 1, new double[] { values[i] }, true)));
            }
            plot.EpochTerminated();

            Jaltavan.Plugins.Plots.VSPGui gui = (Jaltavan.Plugins.Plots.VSPGui)plot.Control;
            gui.ReDraw();
            NPlot.Windows.PlotSurface2D surface = (NPlot.Windows.PlotSurface2D)typeof(Jaltavan.Plugins.Plots.PlotGui<Jaltavan.Plugins.Plots.VsPlot>)
                .GetField("plotSurface", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gui);
            Assert.Equal(0.9, surface.YAxis1.WorldMin, 12);
            Assert.Equal(3.1, surface.YAxis1.WorldMax, 12);
            Assert.Equal(2, surface.XAxis1.WorldMax);

            // A back plot over its limit draws every delta-th row: 10 rows at limit 4 give 4.
            Jaltavan.Plugins.Plots.BackPlot back = new Jaltavan.Plugins.Plots.BackPlot();
            back.BufferRetreiver = () => new[] { new Matrix(10, 1) };
            back.Dirty = true;
            back.Limit = 4;
            back.Control.ReDraw();
            surface = (NPlot.Windows.PlotSurface2D)typeof(Jaltavan.Plugins.Plots.PlotGui<Jaltavan.Plugins.Plots.BackPlot>)
                .GetField("plotSurface", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(back.Control);
            Assert.Equal(4, surface.XAxis1.WorldMax);

            // A lazy buffer made longer after an epoch was handed out still gives that epoch.
            Jaltavan.Plugins.Plots.VsPlot lazy = new Jaltavan.Plugins.Plots.VsPlot();
            lazy.BufferMode = BufferingReceiver.BufferStyle.LazyEpoch;
            lazy.TrackSamples = false;
            lazy.SetType = SetType.Training;
            lazy.EpochLength = 1;
            lazy.SampleNumber = 0;
            lazy.SetSignal(new Signal(new Matrix(1, 1, new double[] { 4 }, true)));
            lazy.EpochTerminated();
            lazy.BufferLength = 2;
            Assert.Equal(new double[] { 4 }, lazy.GetBuffer()[0].data);
        }

        [Fact]
        public void DeltaTerminatorConfusionMatrixCountsTheSamplesOfTheEpoch()
        {
            // The terminator buffers the set's last epoch: class a with output a, class b with
            // output b. Rows are the target's class, columns the output's.
            DeltaTermGUI term = new DeltaTermGUI { Metric = new Jaltavan.Plugins.ErrorMetrics.L2Metric() };
            term.Inputs = new[] { 2, 2 };
            term.SetType = SetType.Training;
            term.EpochLength = 2;
            term.SetSignal(new NamedSignal(new Matrix(2, 2, new double[] { 1, 0, 0, 1 }, true), new[] { "a", "b" }),
                new Signal(new Matrix(2, 2, new double[] { 0.9, 0.1, 0.2, 0.8 }, true)));
            term.EpochTerminated();
            term.Disply = DeltaTermGUI.DiplayType.Confusion_Matrix;
            DeltaControl control = (DeltaControl)term.Control;
            control.ReDraw();

            object plot = typeof(DeltaControl).GetField("confusPlot", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
            Matrix m = (Matrix)typeof(ConfusionPlot).GetField("data", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plot);
            Assert.Equal(new[] { 1.0, 0, 0, 1 }, m.data);

            // Too narrow for "100.0%", the cells are shaded: 100 percent black, 0 white.
            ConfusionPlot small = new ConfusionPlot { Data = m, Names = new[] { "a", "b" }, Size = new Size(80, 80) };
            using (Bitmap shot = new Bitmap(80, 80))
            {
                using (Graphics g = Graphics.FromImage(shot))
                    typeof(ConfusionPlot).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(small, new object[] { new System.Windows.Forms.PaintEventArgs(g, new Rectangle(0, 0, 80, 80)) });
                Assert.Equal(0, shot.GetPixel(24, 24).R);
                Assert.Equal(255, shot.GetPixel(56, 24).R);
            }

            // Output vs target plots each sample: the data's first feature on the target axis,
            // the output's on the other.
            term.Disply = DeltaTermGUI.DiplayType.Output_vs_Target;
            control.ReDraw();
            NPlot.Windows.PlotSurface2D surface = (NPlot.Windows.PlotSurface2D)typeof(DeltaControl)
                .GetField("surface", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
            NPlot.PointPlot point = (NPlot.PointPlot)((List<NPlot.IDrawable>)typeof(NPlot.Windows.PlotSurface2D)
                .GetField("drawables", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(surface))[1];
            Assert.Equal(new[] { 1.0, 0 }, point.AbscissaData);
            Assert.Equal(new[] { 0.9, 0.2 }, point.OrdinateData);
        }

        [Fact]
        public void ErrorVsEpochShowsTheSameErrorAtEachRedraw()
        {
            // Two samples of one feature with errors 1 and 3: L2 gives 0.5 and 4.5, so 2.5 a
            // sample, however often the plot is drawn again (a resize, a mode switch).
            DeltaTermGUI term = new DeltaTermGUI { Metric = new Jaltavan.Plugins.ErrorMetrics.L2Metric() };
            term.SetType = SetType.Training;
            term.EpochLength = 2;
            term.SetSignal(new Signal(new Matrix(2, 1, 0.0)), new Signal(new Matrix(2, 1, new double[] { 1, 3 }, true)));
            term.EpochTerminated();
            DeltaControl control = (DeltaControl)term.Control;
            control.ReDraw();
            BindingFlags f = BindingFlags.NonPublic | BindingFlags.Instance;
            NPlot.Windows.PlotSurface2D surface = (NPlot.Windows.PlotSurface2D)typeof(DeltaControl).GetField("surface", f).GetValue(control);
            for (int i = 0; i < 2; i++)
            {
                typeof(DeltaControl).GetMethod("DoDraw", f).Invoke(control, null);
                NPlot.LinePlot line = (NPlot.LinePlot)((List<NPlot.IDrawable>)typeof(NPlot.Windows.PlotSurface2D).GetField("drawables", f).GetValue(surface))[1];
                Assert.Equal(new[] { 2.5 }, (double[])line.DataSource);
            }
        }

        [Fact]
        public void NeuralGasClusteringPutsAUnitOnEachGroupOfMapNodes()
        {
            // Four nodes in two groups that differ only in the second feature; each gas unit
            // ends on one group.
            Matrix gas;
            Jaltavan.Plugins.HexKo.Clustering.FindClustersGas(new Matrix(2, 4, new double[] { 0, 0, 0, 0, -5, -5, 5, 5 }, true),
                2, out gas, new Jaltavan.Plugins.HexKo.SomSettings { GTMax = 2000 });
            Assert.Equal(5, System.Math.Abs(gas[1, 0]), 1);
            Assert.Equal(0, gas[1, 0] + gas[1, 1], 1);
        }

        [Fact]
        public void SomViewTurnsTheClusterPaletteRoundByItsOwnReverseSetting()
        {
            // The cluster map's Reverse is saved as SOMVIEW_CINVERT; a new view reads it back and
            // draws the clusters with the palette turned round.
            ConfigManager.SetParam("SOMVIEW_CINVERT", true);
            Jaltavan.Visualizers.SOMaster view = new Jaltavan.Visualizers.SOMaster();
            ConfigManager.Remove("SOMVIEW_CINVERT");
            BindingFlags f = BindingFlags.NonPublic | BindingFlags.Instance;
            System.Type t = view.GetType();
            t.GetField("w", f).SetValue(view, 2);
            t.GetField("h", f).SetValue(view, 1);
            t.GetField("clusters", f).SetValue(view, new Matrix(1, 2, new double[] { 0, 1 }, true));
            t.GetField("gas", f).SetValue(view, new Matrix(1, 2));
            t.GetMethod("InitDisplay", f).Invoke(view, new object[] { new Matrix(1, 1) });
            t.GetMethod("DrawClusters", f).Invoke(view, new object[] { new Matrix(1, 2), new Matrix(1, 2), new Matrix(1, 2, 1.0) });
            Jaltavan.GLib.ColorMap shown = (Jaltavan.GLib.ColorMap)typeof(Maplet).GetField("colorMap", f).GetValue(t.GetField("clusterPlot", f).GetValue(view));
            Jaltavan.GLib.ColorMap set = ((Jaltavan.Visualizers.SomSettingsGui)t.GetField("somSettings", f).GetValue(view)).ClusterColormap;
            Assert.Equal(set.Colors[set.Count - 1], shown.Colors[0]);

            // Manual clustering takes the last valid count, though the box now holds text.
            System.Windows.Forms.ToolStripTextBox box = (System.Windows.Forms.ToolStripTextBox)t.GetField("clustersBox", f).GetValue(view);
            box.Text = "2";
            box.Text = "two";
            t.GetField("weights", f).SetValue(view, new Matrix(2, 4, new double[] { 0, 0, 0, 0, -5, -5, 5, 5 }, true));
            t.GetMethod("FindClusters", f).Invoke(view, new object[] { true });
            Assert.Equal(2, ((Matrix)t.GetField("gas", f).GetValue(view)).Columns);
        }

        [Fact]
        public void SomMapSelectsTheNodesOfAColourAndBroadcastsTheirRowsAndColumns()
        {
            // A 3 x 2 map, colours[column, row]: red on the left column of each row and on the
            // right of the second.
            Color[,] colours = {
                { Color.Red, Color.Red },
                { Color.Blue, Color.Blue },
                { Color.Blue, Color.Red } };
            Maplet m = new Maplet(3, 2);
            m.Size = new Size(200, 200);
            m.PlotData(colours, new Matrix(1, 6, 1.0), 3, 2);
            List<Point> sent = new List<Point>();
            m.SelectionBroadcasted += delegate(Maplet sender, Point[] p) { sent.AddRange(p); };

            DrawArea area = (DrawArea)m.Controls[0];
            area.SelectByColor(new List<Color> { Color.Red }, false);
            Assert.Equal(new[] { new Point(0, 0), new Point(1, 0), new Point(1, 2) }, sent.ToArray());

            // Unselecting the colour leaves none; a selection from another map is not sent on.
            sent.Clear();
            area.SelectByColor(new List<Color> { Color.Red }, true);
            Assert.Empty(sent);
            m.ExternalSelect(new[] { new Point(0, 1) });
            Assert.Empty(sent);
        }

        [Fact]
        public void ErrorAnalyzerBringsScaledAndNormalizedOutputsBackToTheUnitsOfTheData()
        {
            ErrorAnalyzer ea = new ErrorAnalyzer();
            Normalizer scaled = new Normalizer();
            scaled.IsScaling = true;
            scaled.TargetMin = -1;
            scaled.TargetMax = 1;
            // Column 0 came from 0..10; column 1 was constant 4.
            scaled.SourceMin = new double[] { 0, 4 };
            scaled.SourceMax = new double[] { 10, 4 };
            Signal s = ea.DeNormalize(scaled, new Signal(new Matrix(2, 2, new double[] { 0, 0.3, 1, -1 }, true)));
            Assert.Equal(new double[] { 5, 4, 10, 4 }, s.Data.data);

            // Normalized: value * stdv^exponent + mean, per column.
            Normalizer normal = new Normalizer();
            normal.IsNormalizing = true;
            normal.Mean = new Matrix(new double[] { 3, 0 });
            normal.Stdv = new Matrix(new double[] { 2, 3 });
            normal.Exponent = 2;
            s = ea.DeNormalize(normal, new Signal(new Matrix(1, 2, new double[] { 0.5, 1 }, true)));
            Assert.Equal(new double[] { 5, 9 }, s.Data.data);
        }

        [Fact]
        public void FunctionLayerPreviewInDataModeDrawsTheOutputsMaximumAcrossTheSamples()
        {
            FunctionLayerGui layer = new FunctionLayerGui();
            layer.Function = new Jaltavan.Plugins.Functions.Tanh();
            layer.DataMatrix = new Matrix(1, 1);
            layer.SetSignal(new Signal(new Matrix(3, 1, new double[] { -1, 0, 1 }, true)));
            IControl control = layer.Control;
            control.WorkMode = WorkModes.Data;
            control.Size = new Size(120, 120);
            Bitmap b = new Bitmap(120, 120);
            // libgdiplus ignores the plotter's mapping of values onto its box, so points land at
            // (sample, -value); the shift brings them into view. The first paint has 116 samples.
            using (Graphics g = Graphics.FromImage(b))
            {
                g.TranslateTransform(0, 60);
                typeof(System.Windows.Forms.Control).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(control, new object[] { new System.Windows.Forms.PaintEventArgs(g, new Rectangle(0, 0, 120, 120)) });
            }
            int redColumns = 0;
            for (int x = 0; x < b.Width; x++)
                for (int y = 0; y < b.Height; y++)
                {
                    Color c = b.GetPixel(x, y);
                    if (c.R > 200 && c.G < 80 && c.B < 80)
                    {
                        redColumns++;
                        break;
                    }
                }
            Assert.True(redColumns > 40, "red columns: " + redColumns);
        }
    }
}
