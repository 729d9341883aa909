using Jaltavan.Core;
using Jaltavan.Learning;
using Jaltavan.Maths;
using Jaltavan.Plugins;
using Jaltavan.Plugins.ControlSystems;
using Jaltavan.Plugins.ErrorMetrics;
using Jaltavan.Plugins.FunctionSource;
using Jaltavan.Plugins.Functions;
using Xunit;

namespace Jaltavan.Tests.PostProcess
{
    public class SensitivityTests
    {
        /// <summary>
        /// Two inputs passed on to two outputs: dithering an input moves its own output; the
        /// analysis leaves the network and its terminator as they were.
        /// </summary>
        [Fact]
        public void SensitivityShowsWhichInputMovesTheOutput()
        {
            // A work area starts with the default control system; the library is put back.
            BasicLibrary<GControlSystem> systems = GSysLib.GControlSystemLib;
            GSysLib.GControlSystemLib = new BasicLibrary<GControlSystem>(new[] { typeof(StaticXPropGUI) });
            Structure s = new Structure(new Context());
            GSysLib.GControlSystemLib = systems;
            Molecule net = (Molecule)s;
            FunctionSource x = new FunctionSource(), y = new FunctionSource();
            x.Function = new Sine();
            y.Function = new Sine();
            x.Samples = y.Samples = 8;
            x.Outputs = y.Outputs = new[] { 2 };
            WeightLayer layer = new WeightLayer(2, 2);
            layer.DataMatrix = new Matrix(2, 2, new double[] { 1, 0, 0, 1 }, true);
            DeltaTermGUI term = new DeltaTermGUI { Metric = new L2Metric() };
            term.Inputs = new[] { 2, 2 };
            Training.TrainingTests.Put(net, x, new BlockPropagator(), new NoUpdateRule());
            Training.TrainingTests.Put(net, y, new BlockPropagator(), new NoUpdateRule());
            Training.TrainingTests.Put(net, layer, new WeightLayerPropagator(), new NoUpdateRule());
            Training.TrainingTests.Put(net, term, new DeltaTerminatorPropagator(), new NoUpdateRule());
            net.AddLink(null, new Link(x, 0, layer, 0));
            net.AddLink(null, new Link(y, 0, term, 0));
            net.AddLink(null, new Link(layer, 0, term, 1));
            StaticXPropGUI cs = new StaticXPropGUI();
            s.ControlSystem = cs;

            SensibleAnalyzer sa = new SensibleAnalyzer();
            sa.AttachTo(s);
            Assert.True(sa.PerformAnalysis(x, term, 0.1));
            Assert.Equal(2, sa.result.Count);
            // The first input moves the first output and never the second; the second input
            // moves the second output.
            Assert.True(sa.result[0][0, 0] > 0.01);
            Assert.Equal(0, sa.result[0][0, 1], 12);
            Assert.True(sa.result[1][0, 1] > 0.01);
            Assert.False(term.InputBufferingEnabled);
            Assert.False(cs.NoUpdate);

            // A terminator that buffers nothing is refused, as is a source with more inputs than
            // the plot may take.
            Assert.False(sa.PerformAnalysis(x, null, 0.1));
            x.Outputs = new[] { 201 };
            Assert.False(sa.PerformAnalysis(x, term, 0.1));
        }
    }
}
