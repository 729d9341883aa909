using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.Plugins;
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
    }
}
