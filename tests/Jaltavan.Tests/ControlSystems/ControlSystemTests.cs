using System;
using System.Collections.Generic;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Learning;
using Jaltavan.Maths;
using Jaltavan.Plugins.ControlSystems;
using Jaltavan.Plugins.ControlSystems.Parser;
using Xunit;

namespace Jaltavan.Tests.ControlSystems
{
    public class ControlSystemTests
    {
        private class Net : Molecule
        {
            public Net() : base(new Context()) { }
        }

        // Samples x on port 0 and the desired y on port 1; the least squares slope is 64/30.
        private class Data : Atom, Source, SignalEmitter
        {
            Signal[] all = { new Signal(new Matrix(4, 1, new double[] { 1, 2, 3, 4 }, true)),
                             new Signal(new Matrix(4, 1, new double[] { 2, 4, 6, 9 }, true)) };
            Signal[] now;
            public List<KeyValuePair<SetType, int>> Ranges = new List<KeyValuePair<SetType, int>>();
            public void SetActiveRange(SetType set, int index, int count)
            {
                Ranges.Add(new KeyValuePair<SetType, int>(set, index));
                now = new[] { new Signal(all[0].Data[index, count, 0, 1]), new Signal(all[1].Data[index, count, 0, 1]) };
            }
            public int StepToNextEpoch(SetType set) { return 4; }
            public int GetEpochLength(SetType set) { return 4; }
            public Signal[] GetSignal() { return now; }
            public int[] Outputs { get; set; } = { 1, 1 };
        }

        // Forward: y = W x on a one-port chain link.
        private class Gain : Atom, SignalReciever, SignalEmitter
        {
            public double W;
            Signal[] outp;
            public void SetSignal(params Signal[] s) { outp = new[] { new Signal(s[0].Data * W) }; }
            public Signal[] GetSignal() { return outp; }
            public int[] Inputs { get; set; } = { 1 };
            public int[] Outputs { get; set; } = { 1 };
        }

        // Takes desired and actual; its error goes back on both ports.
        private class Term : Atom, Terminator, SignalReciever
        {
            public Signal[] ErrorDifferential { get; private set; }
            public void SetSignal(params Signal[] s) { ErrorDifferential = new[] { s[0] - s[1], s[1] - s[0] }; }
            public int[] Inputs { get; set; } = { 1, 1 };
        }

        // A backward propagator doing what Run says; keeps its inputs and the buffered forward inputs.
        private class Back : Atom, Propagator, RequiresBufferedSignal
        {
            public Func<Signal[], Signal[]> Run;
            public Signal[] In, Buffered, Out;
            public void SetSignal(params Signal[] s) { Out = Run(In = s); }
            public Signal[] GetSignal() { return Out; }
            public Signal[] BufferedSignal { set { Buffered = value; } }
            public int[] Inputs { get; set; }
            public int[] Outputs { get; set; }
            public string Name { get { return "Back"; } }
            public Atom BaseAtom { get { return null; } }
            public bool IsCompatible(Atom a, ControlSystem cs) { return true; }
            public void AttachTo(Atom a) { }
            public void Detach() { }
        }

        // Gradient descent on the gain: dW = -rate * sum(error * x).
        private class Descent : Atom, UpdateRule
        {
            public Gain Gain; public Back Prop;
            public bool LearningOn { get; set; } = true;
            public object Update(bool update)
            {
                Matrix e = Prop.In[0].Data, x = Prop.Buffered[0].Data;
                double d = 0;
                for (int i = 0; i < e.Rows; i++) d -= 0.02 * e[i, 0] * x[i, 0];
                if (update) Gain.W += d;
                return d;
            }
            public void Update(object[] updates) { foreach (object d in updates) Gain.W += (double)d; }
            public string Name { get { return "Descent"; } }
            public bool IsCompatible(Atom a, ControlSystem cs) { return true; }
            public void AttachTo(Atom a) { }
            public void Detach() { }
        }

        private static void Put(Net net, Atom a, Back prop, UpdateRule back)
        {
            net.Add(null, a, new NoUpdateRule());
            net.SetPropagator(null, a, prop);
            net.SetBackwardRule(null, a, back ?? new NoUpdateRule());
        }

        [Fact]
        public void StaticXPropTrainsAFeedForwardNetworkForwardAndBackward()
        {
            Net net = new Net();
            Data data = new Data();
            Gain gain = new Gain();
            Term term = new Term();
            Back dataBack = new Back { Inputs = new[] { 1, 1 }, Outputs = new int[0], Run = s => new Signal[0] };
            Back gainBack = new Back { Inputs = new[] { 1 }, Outputs = new[] { 1 }, Run = s => new[] { new Signal(s[0].Data * gain.W) } };
            Back termBack = new Back { Inputs = new int[0], Outputs = new[] { 1, 1 }, Run = s => term.ErrorDifferential };
            Put(net, data, dataBack, null);
            Put(net, gain, gainBack, new Descent { Gain = gain, Prop = gainBack });
            Put(net, term, termBack, null);
            net.AddLink(null, new Link(data, 0, gain, 0));
            net.AddLink(null, new Link(data, 1, term, 0));
            net.AddLink(null, new Link(gain, 0, term, 1));

            StaticXProp cs = new StaticXProp();
            List<string> reports = new List<string>();
            cs.ErrorDetected += (s, e) => reports.Add(e.ToString());
            cs.Attach(net);
            Assert.True(cs.Validate());
            cs.Mode = ModusOperandi.Training;
            cs.MaxEpochs = 40;
            cs.Run();

            // The error reached the gain through the terminator's twin, and the batch updates drove
            // W from 0 to the slope of the data.
            Assert.Equal(40, cs.CurrentEpoch);
            Assert.Equal(4, cs.SamplesInEpoch);
            Assert.InRange(gain.W, 2.13, 2.14);
            Assert.NotEmpty(reports);

            // Batch 1 of 4: a run ends with its last epoch whole, Testing mode reads the testing
            // set, and bootstrap batch starts reach the last sample.
            data.Ranges.Clear();
            cs.BatchLength = 1;
            cs.MaxEpochs = 2;
            cs.Run();
            Assert.Equal(new[] { 42, -1, 8 }, new[] { cs.CurrentEpoch, cs.CurrentSample, data.Ranges.Count });
            data.Ranges.Clear();
            cs.Mode = ModusOperandi.Testing;
            cs.StepEpoch();
            Assert.All(data.Ranges, r => Assert.Equal(SetType.Testing, r.Key));
            data.Ranges.Clear();
            cs.Mode = ModusOperandi.Training;
            cs.BootStrap = true;
            for (int i = 0; i < 20; i++) cs.StepEpoch();
            Assert.Contains(data.Ranges, r => r.Value == 3);
        }
    
        // data -> gain -> term, data -> term; with a cycle gain -> loop -> gain, and an atom no link reaches.
        private static Net Build(bool cycle, int gainWidth, out Data data, out Gain gain, out Term term, out Gain loop, out Gain alone)
        {
            Net net = new Net();
            Term t = term = new Term();
            Put(net, data = new Data(), new Back { Inputs = new[] { 1, 1 }, Outputs = new int[0], Run = s => new Signal[0] }, null);
            Put(net, gain = new Gain { Inputs = new[] { gainWidth } }, new Back { Inputs = new[] { 1 }, Outputs = new[] { 1 }, Run = s => s }, null);
            Put(net, loop = new Gain(), new Back { Inputs = new[] { 1 }, Outputs = new[] { 1 }, Run = s => s }, null);
            Put(net, alone = new Gain(), new Back { Inputs = new[] { 1 }, Outputs = new[] { 1 }, Run = s => s }, null);
            Put(net, term, new Back { Inputs = new int[0], Outputs = new[] { 1, 1 }, Run = s => t.ErrorDifferential }, null);
            net.AddLink(null, new Link(data, 0, gain, 0));
            net.AddLink(null, new Link(data, 1, term, 0));
            net.AddLink(null, new Link(gain, 0, term, 1));
            if (cycle)
            {
                net.AddLink(null, new Link(gain, 0, loop, 0));
                net.AddLink(null, new Link(loop, 0, gain, 0));
            }
            return net;
        }

        [Fact]
        public void ParserBlocksCyclesAndControlSystemRejectsBadNetworks()
        {
            Data data; Gain gain, loop, alone; Term term;
            List<TopCap> lost;

            // A cycle closes through a memory added on its feedback link and runs as one block of
            // one sample at a time; the atom no link reaches is lost.
            Net net = Build(true, 1, out data, out gain, out term, out loop, out alone);
            ExecutionChain<TopCap> chain = MoleculeParser<TopCap, TopChop>.Parse(net, true, net, out lost);
            Assert.Equal(3, chain.Count);
            Assert.Same(data, chain[0].Kernel);
            TopChop block = Assert.IsType<TopChop>(chain[1].Kernel);
            Assert.Equal(1, block.ChunkSize);
            Assert.Contains(block.Core, c => c.Kernel == gain);
            Assert.Contains(block.Core, c => c.Kernel == loop);
            Assert.Same(term, chain[2].Kernel);
            Assert.NotNull(net.GetLink(loop, 0, gain, 0).Z);
            Assert.Same(alone, Assert.Single(lost).Kernel);
            Assert.Equal(3, MoleculeParser<TopCap, TopChop>.BuildBackPass(chain, net, net).Count);

            // Without leave to add memories the cycle is rejected.
            net = Build(true, 1, out data, out gain, out term, out loop, out alone);
            Assert.Throws<ArgumentNullException>(() => MoleculeParser<TopCap, TopChop>.Parse(net, false, net, out lost));

            // A link between ports of different widths makes the system invalid; the control
            // system says so and will not run.
            net = Build(false, 2, out data, out gain, out term, out loop, out alone);
            StaticXProp cs = new StaticXProp();
            List<ReportErrorEventArgs> reports = new List<ReportErrorEventArgs>();
            cs.ErrorDetected += (s, e) => reports.Add(e);
            cs.Attach(net);
            Assert.False(cs.Validate());
            Assert.Contains(reports, e => e.ErrorType == "Feature mismatched" && e.AlertLevel == ErrorAlert.Error);
            Assert.Throws<ControlSystemRuntimeException>(() => cs.Run());

            // Asked to report loose emitters, it names the gain whose output nothing takes.
            net = Build(false, 1, out data, out gain, out term, out loop, out alone);
            net.AddLink(null, new Link(data, 0, loop, 0));
            cs = new StaticXProp();
            typeof(XProp<TopCap, TopChop>).GetField("verificationRestrictions", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(cs, Restrictions.ReportLooseEmitter);
            reports.Clear();
            cs.ErrorDetected += (s, e) => reports.Add(e);
            cs.Attach(net);
            Assert.False(cs.Validate());
            Assert.Contains(reports, e => e.ErrorType == "Loose Emitter" && e.Description == loop.IDTag + " has got unconnected output ports.");
        }
    
        [Fact]
        public void DynamicXPropTrainsBackInTimeWithAndWithoutAMemory()
        {
            foreach (bool cycle in new[] { false, true })
            {
                Data data; Gain gain, loop, alone; Term term;
                Net net = Build(cycle, 1, out data, out gain, out term, out loop, out alone);
                net.Remove(null, alone);
                if (cycle) ((Back)net.GetPropagator(loop)).Run = s => new[] { new Signal(s[0].Data * loop.W) };
                else net.Remove(null, loop);
                Back gainBack = (Back)net.GetPropagator(gain);
                gainBack.Run = s => new[] { new Signal(s[0].Data * gain.W) };
                net.SetBackwardRule(null, gain, new Descent { Gain = gain, Prop = gainBack });

                // The backward pass runs the batch back in time; the forward inputs the rule reads
                // must be paired with the errors of the same samples, in one batch (no cycle) or
                // row by row in the loop's block (the loop's gain is 0, so the slope is the same).
                DynamicXPropGUI cs = new DynamicXPropGUI();
                cs.Attach(net);
                Assert.True(cs.Validate());
                cs.Mode = ModusOperandi.Training;
                cs.MaxEpochs = 40;
                cs.Run();
                Assert.InRange(gain.W, 2.13, 2.14);
                if (cycle) Assert.NotNull(net.GetLink(loop, 0, gain, 0).Z);
                Assert.IsType<Gui>(cs.Gui);
            }
        }
    }
}
