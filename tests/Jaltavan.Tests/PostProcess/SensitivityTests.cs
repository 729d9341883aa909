using Jaltavan.Core;
using Jaltavan.Data;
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
        // A work area (the library of control systems put back) where x goes through an identity
        // layer to the terminator, which takes its desired values from y; run by Static XProp.
        static Structure Net(Context ctx, Atom x, Atom y, out DeltaTermGUI term)
        {
            BasicLibrary<GControlSystem> systems = GSysLib.GControlSystemLib;
            GSysLib.GControlSystemLib = new BasicLibrary<GControlSystem>(new[] { typeof(StaticXPropGUI) });
            Structure s = new Structure(ctx);
            GSysLib.GControlSystemLib = systems;
            Molecule net = (Molecule)s;
            WeightLayer layer = new WeightLayer(2, 2);
            layer.DataMatrix = new Matrix(2, 2, new double[] { 1, 0, 0, 1 }, true);
            term = new DeltaTermGUI { Metric = new L2Metric() };
            term.Inputs = new[] { 2, 2 };
            Training.TrainingTests.Put(net, x, new BlockPropagator(), new NoUpdateRule());
            Training.TrainingTests.Put(net, y, new BlockPropagator(), new NoUpdateRule());
            Training.TrainingTests.Put(net, layer, new WeightLayerPropagator(), new NoUpdateRule());
            Training.TrainingTests.Put(net, term, new DeltaTerminatorPropagator(), new NoUpdateRule());
            net.AddLink(null, new Link((SignalEmitter)x, 0, layer, 0));
            net.AddLink(null, new Link((SignalEmitter)y, 0, term, 0));
            net.AddLink(null, new Link(layer, 0, term, 1));
            s.ControlSystem = new StaticXPropGUI();
            return s;
        }

        /// <summary>
        /// Two inputs passed on to two outputs: dithering an input moves its own output; the
        /// analysis leaves the network and its terminator as they were.
        /// </summary>
        [Fact]
        public void SensitivityShowsWhichInputMovesTheOutput()
        {
            FunctionSource x = new FunctionSource(), y = new FunctionSource();
            x.Function = new Sine();
            y.Function = new Sine();
            x.Samples = y.Samples = 8;
            x.Outputs = y.Outputs = new[] { 2 };
            DeltaTermGUI term;
            Structure s = Net(new Context(), x, y, out term);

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
            Assert.False(s.ControlSystem.NoUpdate);

            // A terminator that buffers nothing is refused, as is a source with more inputs than
            // the plot may take.
            Assert.False(sa.PerformAnalysis(x, null, 0.1));
            x.Outputs = new[] { 201 };
            Assert.False(sa.PerformAnalysis(x, term, 0.1));
        }

        /// <summary>
        /// Data sources on a unit with training and validation rows only, as the CSV file and the
        /// wizards give them: the analysis runs, and the control system steps on afterwards.
        /// </summary>
        [Fact]
        public void SensitivityRunsOnADataUnitWithoutATestSet()
        {
            Context ctx = new Context();
            DataUnit unit = ProbeTests.Unit();
            ctx.DataUnits.Add(unit);
            DataSource x = new DataSource(), y = new DataSource();
            x.Add(unit);
            y.Add(unit);
            x.Apply();
            y.Apply();
            DeltaTermGUI term;
            Structure s = Net(ctx, x, y, out term);

            SensibleAnalyzer sa = new SensibleAnalyzer();
            sa.AttachTo(s);
            Assert.True(sa.PerformAnalysis(x, term, 0.1));
            Assert.True(sa.result[0][0, 0] > 0.01);
            Assert.Equal(0, sa.result[0][0, 1], 12);
            // The system is not left on the test set: its next epoch runs on the training rows.
            s.ControlSystem.StepEpoch();
            Assert.Equal(8, s.ControlSystem.SamplesInEpoch);
        }
    }
}
