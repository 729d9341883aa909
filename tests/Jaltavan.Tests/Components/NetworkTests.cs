/*
 * Wires a sine source, a weight layer, a tanh function layer and a sink into one Molecule and runs
 * it under StaticXProp for a single forward epoch. Each sample the sink buffers is then checked
 * against the closed form. Net exists only to give Molecule a fresh Context. Put registers each
 * atom with no-op update and backward rules, sets its propagator and attaches that propagator to
 * the atom. Links join port 0 to port 0 along the chain, and the control system must validate the
 * net before it runs.
 */
using Jaltavan.Core;
using Jaltavan.Learning;
using Jaltavan.Maths;
using Jaltavan.Plugins;
using Jaltavan.Plugins.ControlSystems;
using Jaltavan.Plugins.Functions;
using Jaltavan.Plugins.FunctionSource;
using Xunit;

namespace Jaltavan.Tests.Components
{
    public class NetworkTests
    {
        private class Net : Molecule
        {
            public Net() : base(new Context()) { }
        }

        private static void Put(Net net, Atom a, Propagator p)
        {
            net.Add(null, a, new NoUpdateRule());
            net.SetPropagator(null, a, p);
            net.SetBackwardRule(null, a, new NoUpdateRule());
            p.AttachTo(a);
        }

        [Fact]
        public void SineSourceRunsThroughWeightAndTanhLayersIntoTheSink()
        {
            FunctionSource source = new FunctionSource();
            source.Function = new Sine();
            source.Samples = 8;
            WeightLayer wl = new WeightLayer(1, 1);
            wl.DataMatrix = new Matrix(1, 1, 0.5);
            FunctionLayer fl = new FunctionLayer();
            fl.Function = new Tanh();
            fl.DataMatrix = new Matrix(1, 1, 0.1);
            Jaltavan.Plugins.Sink.Sink sink = new Jaltavan.Plugins.Sink.Sink();

            Net net = new Net();
            Put(net, source, new BlockPropagator());
            Put(net, wl, new WeightLayerPropagator());
            Put(net, fl, new FunctionLayerPropagator());
            Put(net, sink, new BlockPropagator());
            net.AddLink(null, new Link(source, 0, wl, 0));
            net.AddLink(null, new Link(wl, 0, fl, 0));
            net.AddLink(null, new Link(fl, 0, sink, 0));

            StaticXProp cs = new StaticXProp();
            cs.Attach(net);
            // Validate must pass before Run.
            Assert.True(cs.Validate());
            // Run forward only: there is no terminator to send an error back.
            cs.Mode = ModusOperandi.Training;
            cs.DisableBackPass = true;
            cs.MaxEpochs = 1;
            cs.Run();

            // The sine over one period in 8 steps, scaled by 0.5, biased by 0.1 and squashed.
            Matrix got = sink.GetBuffer()[0];
            Assert.Equal(8, got.Rows);
            for (int i = 0; i < 8; i++)
                Assert.Equal(System.Math.Tanh(0.5 * System.Math.Sin(i * 2 * System.Math.PI / 8) + 0.1), got.data[i], 12);
        }
    }
}
