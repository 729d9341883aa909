using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Plugins;
using Jaltavan.Plugins.HistoVisualizer;
using Jaltavan.Synapse.PostProcess;
using Xunit;

namespace Jaltavan.Tests.PostProcess
{
    public class ErrorAnalyzerTests
    {
        /// <summary>
        /// The error analyzer is among the post-processors the designer loads from the plug-ins;
        /// picked in the post-process bar, its panel offers the network's terminator as the error
        /// source and reads the terminator's training and validation buffers.
        /// </summary>
        [Fact]
        public void ErrorAnalysisIsOfferedAndListsTheTerminator()
        {
            ProbeTests.WithPlugins(delegate
            {
                Assert.Contains(GSysLib.PostProcessLib.ToArray(), p => p is ErrorAnalyzer);
                GPlugBox[] b = ProbeTests.Trained();
                PostProcessCanvas canvas = new PostProcessCanvas();
                canvas.ReceiveType(typeof(ErrorAnalyzer), b[0].Structure);
                EAControl panel = (EAControl)canvas.Controls[0];
                ToolStripComboBox source = (ToolStripComboBox)typeof(EAControl).GetField("terminatorCombo", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel);
                Assert.Equal(new object[] { b[3].Component.IDTag }, source.Items.Cast<object>());
                Assert.Equal(b[3].Component.IDTag, source.Text);

                Signal[] training, validation;
                Assert.True(panel.ERA.ReadData(panel.ERA.ActiveContainer, out training, out validation));
                Assert.Equal(2, training.Length);
                Assert.Equal(2, validation.Length);
            });
        }

        /// <summary>
        /// Set = Validation in the shown analyzer's histogram draws the validation set's errors
        /// at the canvas's next sync, and a Refresh keeps that choice.
        /// </summary>
        [Fact]
        public void TheChosenSetsErrorsAreShownAndKeptThroughARefresh()
        {
            Context global = GSysLib.Context;
            try
            {
                ProbeTests.WithPlugins(delegate
                {
                    Structure s = ProbeTests.Trained()[0].Structure;
                    GSysLib.Context = s.Context;
                    PostProcessCanvas canvas = new PostProcessCanvas();
                    canvas.ReceiveType(typeof(ErrorAnalyzer), s);
                    EAControl panel = (EAControl)canvas.Controls[0];
                    using (Form form = new Form())
                    {
                        form.Controls.Add(canvas);
                        form.Show();
                        BindingFlags f = BindingFlags.NonPublic | BindingFlags.Instance;
                        typeof(EAControl).GetMethod("refreshButton_Click", f).Invoke(panel, new object[] { null, null });
                        object plot = typeof(EAControl).GetField("edPlot", f).GetValue(panel);
                        Histogram errors = (Histogram)plot.GetType().GetField("eh", f).GetValue(plot);
                        ToolStripComboBox set = (ToolStripComboBox)typeof(Histogram).GetField("setTool", f).GetValue(errors);
                        set.SelectedItem = SetType.Validation;
                        canvas.SyncGui();
                        // The first feature of the two validation rows, not of the eight training rows.
                        Assert.Equal(2, ((SingleHistogram)typeof(Histogram).GetField("histogramCache", f).GetValue(errors)).Counts.Sum());
                        typeof(EAControl).GetMethod("refreshButton_Click", f).Invoke(panel, new object[] { null, null });
                        Assert.Equal(SetType.Validation, set.SelectedItem);
                    }
                });
            }
            finally
            {
                GSysLib.Context = global;
            }
        }
    }
}
