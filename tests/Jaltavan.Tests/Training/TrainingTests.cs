using System.Collections.Generic;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Learning;
using Jaltavan.Maths;
using Jaltavan.Plugins;
using Jaltavan.Plugins.ControlSystems;
using Jaltavan.Plugins.ErrorM;
using Jaltavan.Plugins.ErrorMetrics;
using Jaltavan.Plugins.Functions;
using Jaltavan.Plugins.Learning;
using Jaltavan.Plugins.SVM;
using Xunit;

namespace Jaltavan.Tests.Training
{
    public class TrainingTests
    {
        private class Net : Molecule
        {
            public Net() : base(new Context()) { }
        }

        // Samples x on port 0 and the desired y = 2x on port 1.
        private class Data : Atom, Source, SignalEmitter
        {
            Signal[] all = { new Signal(new Matrix(4, 1, new double[] { 1, 2, 3, 4 }, true)),
                             new Signal(new Matrix(4, 1, new double[] { 2, 4, 6, 8 }, true)) };
            Signal[] now;
            public void SetActiveRange(SetType set, int index, int count)
            {
                now = new[] { new Signal(all[0].Data[index, count, 0, 1]), new Signal(all[1].Data[index, count, 0, 1]) };
            }
            public int StepToNextEpoch(SetType set) { return 4; }
            public int GetEpochLength(SetType set) { return 4; }
            public Signal[] GetSignal() { return now; }
            public int[] Outputs { get; set; } = { 1, 1 };
        }

        /// <summary>
        /// Adds a to the network with its propagator and backward rule, attached as the control
        /// systems attach them; the post-process tests build their networks with it too.
        /// </summary>
        internal static void Put(Molecule net, Atom a, Propagator prop, UpdateRule back)
        {
            net.Add(null, a, new NoUpdateRule());
            prop.AttachTo(a);
            net.SetPropagator(null, a, prop);
            back.AttachTo((Atom)prop);
            net.SetBackwardRule(null, a, back);
        }

        // A weight layer x -> xW with its propagator, after a forward input x and a backward error e.
        private static WeightLayerPropagator Layer(double[,] w, double[,] x, double[,] e)
        {
            WeightLayer layer = new WeightLayer(w.GetLength(0), w.GetLength(1));
            layer.DataMatrix = M(w);
            WeightLayerPropagator p = new WeightLayerPropagator();
            p.AttachTo(layer);
            Pass(p, x, e);
            return p;
        }

        private static void Pass(WeightLayerPropagator p, double[,] x, double[,] e)
        {
            p.BufferedSignal = new[] { new Signal(M(x)) };
            p.SetSignal(new Signal(M(e)));
        }

        private static Matrix M(double[,] v)
        {
            Matrix m = new Matrix(v.GetLength(0), v.GetLength(1));
            for (int r = 0; r < m.Rows; r++)
                for (int c = 0; c < m.Columns; c++)
                    m[r, c] = v[r, c];
            return m;
        }

        // Data -> weight layer (weight 0, trained by rule) -> delta terminator, under the control
        // system given, StaticXProp by default.
        private static XPropPanelHost Train(UpdateRule rule, out WeightLayer layer, out DeltaTerminator term, DeltaTerminator terminator = null, XPropPanelHost cs = null)
        {
            layer = new WeightLayer(1, 1);
            layer.DataMatrix = new Matrix(1, 1, 0.0);
            term = terminator ?? new DeltaTerminator();
            return Train(layer, new WeightLayerPropagator(), rule, term, cs);
        }

        // Data -> hidden with its propagator, trained by rule -> term, under cs.
        private static XPropPanelHost Train(Atom hidden, Propagator prop, UpdateRule rule, DeltaTerminator term, XPropPanelHost cs)
        {
            Net net = new Net();
            Data data = new Data();
            term.Metric = new L2Metric();
            Put(net, data, new BlockPropagator(), new NoUpdateRule());
            Put(net, hidden, prop, rule);
            Put(net, term, new DeltaTerminatorPropagator(), new NoUpdateRule());
            net.AddLink(null, new Link(data, 0, (SignalReciever)hidden, 0));
            net.AddLink(null, new Link(data, 1, term, 0));
            net.AddLink(null, new Link((SignalEmitter)hidden, 0, term, 1));

            cs = cs ?? new StaticXPropGUI();
            cs.Attach(net);
            Assert.True(cs.Validate());
            cs.Mode = ModusOperandi.Training;
            return cs;
        }

        [Fact]
        public void StepUpdateTrainsALayerThroughStaticXPropAndTheDeltaTerminator()
        {
            WeightLayer layer;
            DeltaTerminator term;
            XPropPanelHost cs = Train(new StepUpdate { Step = 0.04 }, out layer, out term);
            cs.MaxEpochs = 1;
            cs.Run();
            double first = term.Fitness;
            cs.MaxEpochs = 60;
            cs.Run();

            // The run stops at its last epoch with the weight at the slope and the error near 0.
            Assert.Equal(60, cs.CurrentEpoch);
            Assert.InRange(layer.DataMatrix[0, 0], 1.99, 2.01);
            Assert.True(term.Fitness < first / 1000);
        }

        [Fact]
        public void TheTerminatorKeepsEverySampleOfAnEpochRunInBatches()
        {
            // Two batches of two samples under either control system: each batch lands at its
            // own rows of the epoch that Output vs Target plots, the targets in order, none empty.
            WeightLayer layer;
            DeltaTerminator term;
            XPropPanelHost cs = Train(new StepUpdate(), out layer, out term, new DeltaTermGUI());
            cs.BatchLength = 2;
            cs.MaxEpochs = 1;
            cs.Run();
            Assert.Equal(new double[] { 2, 4, 6, 8 }, ((DeltaTermGUI)term).TrainB[0].data);

            cs = Train(new StepUpdate(), out layer, out term, new DeltaTermGUI(), new DynamicXPropGUI());
            cs.BatchLength = 2;
            cs.MaxEpochs = 1;
            cs.Run();
            Assert.Equal(new double[] { 2, 4, 6, 8 }, ((DeltaTermGUI)term).TrainB[0].data);
        }

        [Fact]
        public void DynamicXPropTrainsANetworkWithoutMemoryAsStaticXPropInABatch()
        {
            // Dynamic XProp runs the batch back in time; each error must still meet its own
            // sample's input, and either moves the weight by Step times the batch's mean gradient:
            // x'e / 4 = -15 takes it from 0 to 0.15 (the mirror pairs gave 0.1, the sum 0.6).
            foreach (XPropPanelHost cs in new XPropPanelHost[] { new StaticXPropGUI(), new DynamicXPropGUI() })
            {
                WeightLayer layer;
                DeltaTerminator term;
                Train(new StepUpdate { Step = 0.01 }, out layer, out term, null, cs);
                cs.BatchLength = 4;
                cs.MaxEpochs = 1;
                cs.Run();
                Assert.Equal(0.15, layer.DataMatrix[0, 0], 10);
            }

            // So do a wavelet layer's translation and scale: their gradient from one pass of the
            // batch, over 4.
            Matrix x = new Matrix(4, 1, new double[] { 1, 2, 3, 4 }, true);
            WaveletLayer probe = Wavelet();
            probe.SetSignal(new Signal(x));
            WaveletLayerProp wp = new WaveletLayerProp();
            wp.AttachTo(probe);
            wp.BufferedSignal = new[] { new Signal(x) };
            wp.SetSignal(new Signal(probe.GetSignal()[0].Data - 2 * x));
            Matrix expected = probe.DataMatrix - (0.01 / 4) * wp.JacobianTErr;
            foreach (XPropPanelHost cs in new XPropPanelHost[] { new StaticXPropGUI(), new DynamicXPropGUI() })
            {
                WaveletLayer wl = Wavelet();
                Train(wl, new WaveletLayerProp(), new StepUpdate { Step = 0.01 }, new DeltaTerminator(), cs);
                cs.BatchLength = 4;
                cs.MaxEpochs = 1;
                cs.Run();
                Assert.Equal(expected[0, 0], wl.DataMatrix[0, 0], 10);
                Assert.Equal(expected[1, 0], wl.DataMatrix[1, 0], 10);
            }
        }

        // A wavelet layer of one input, translation 0.5 and scale 1.2.
        private static WaveletLayer Wavelet()
        {
            WaveletLayer wl = new WaveletLayer();
            wl.MotherWavelet = new SLOG2();
            wl.Inputs = new[] { 1 };
            wl.DataMatrix = new Matrix(2, 1, new double[] { 0.5, 1.2 }, true);
            return wl;
        }

        [Fact]
        public void AfterResetARunFromTheSameWeightsMatchesTheFirstRun()
        {
            // Momentum, QuickProp and LM build on their last step; Reset must forget it. After three
            // epochs QuickProp still holds a last step (its fourth, on the minimum, is 0); LM keeps
            // its damping with a correction of 1.
            foreach (UpdateRule rule in new UpdateRule[] { new StepUpdate { Step = 0.01, UseMomentum = true, Momentum = 0.5 }, new QuickProp { Step = 0.01 }, new LMUpdate { Correction = 1 } })
            {
                WeightLayer layer;
                DeltaTerminator term;
                XPropPanelHost cs = Train(rule, out layer, out term);
                cs.MaxEpochs = 3;
                cs.Run();
                double weight = layer.DataMatrix[0, 0], fitness = term.Fitness;
                cs.Reset();
                layer.DataMatrix = new Matrix(1, 1, 0.0);
                cs.Run();
                Assert.Equal(weight, layer.DataMatrix[0, 0], 12);
                Assert.Equal(fitness, term.Fitness, 12);
            }
        }

        [Fact]
        public void WhyASystemIsNotValidShowsInTheValidationList()
        {
            // A work area's structure under StaticXProp, its reports wired to the error handler
            // and the validation list as the solution wires them; the library is put back.
            BasicLibrary<GControlSystem> systems = GSysLib.GControlSystemLib;
            GSysLib.GControlSystemLib = new BasicLibrary<GControlSystem>(new[] { typeof(StaticXPropGUI) });
            Structure s = new Structure(new Context());
            GSysLib.GControlSystemLib = systems;

            // The target is one feature wide, the output two: the terminator's ports can not agree.
            Data data = new Data { Outputs = new[] { 1, 2 } };
            DeltaTerminator term = new DeltaTerminator { Metric = new L2Metric() };
            Molecule net = (Molecule)s;
            Put(net, data, new BlockPropagator(), new NoUpdateRule());
            Put(net, term, new DeltaTerminatorPropagator(), new NoUpdateRule());
            net.AddLink(null, new Link(data, 0, term, 0));
            net.AddLink(null, new Link(data, 1, term, 1));
            bool valid;
            Assert.Contains(Listed(s, out valid), e => e.ErrorType == "Feature mismatched");
            Assert.False(valid);
        }

        /// <summary>
        /// What the validation list shows once s validates, its context's reports wired to the
        /// error handler and the list as the solution wires them; the fuzzy tests use it too.
        /// </summary>
        internal static List<ReportErrorEventArgs> Listed(Structure s, out bool valid)
        {
            Nexus nexus = new Nexus(null) { ErrorHandler = new ErrorHandler(new Core.LinkTests.Log()) };
            Jaltavan.Synapse.ValidationList list = new Jaltavan.Synapse.ValidationList(nexus);
            s.Context.ErrorDetected += nexus.ErrorHandler.HandleReceivedError;
            valid = s.Validate();
            list.SyncGui();
            return (List<ReportErrorEventArgs>)typeof(Jaltavan.Synapse.ValidationList)
                .GetField("valItems", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(list);
        }

        [Fact]
        public void TheCanvasKeyboardTracksAKeyTypedWithControl()
        {
            // Mono's key value carries the modifiers; the canvases' keyboard takes the key's code.
            Jaltavan.Extras.KeyBoard keys = new Jaltavan.Extras.KeyBoard();
            System.Windows.Forms.Keys ctrlA = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.A;
            keys.KeyDownEventListener(null, new System.Windows.Forms.KeyEventArgs(ctrlA));
            Assert.True(keys[ctrlA]);
            keys.KeyUpEventListener(null, new System.Windows.Forms.KeyEventArgs(ctrlA));
            Assert.False(keys[System.Windows.Forms.Keys.A]);
        }

        [Fact]
        public void WithoutATerminatorTheBackwardPassIsNotTriggered()
        {
            Net net = new Net();
            Data data = new Data();
            FunctionLayer f = new FunctionLayer { Function = new Tanh() };
            Put(net, data, new BlockPropagator(), new NoUpdateRule());
            Put(net, f, new FunctionLayerPropagator(), new StepUpdate { Step = 0.1 });
            net.AddLink(null, new Link(data, 0, f, 0));
            double bias = f.DataMatrix[0, 0];

            StaticXProp cs = new StaticXProp();
            cs.Attach(net);
            cs.Mode = ModusOperandi.Training;
            cs.MaxEpochs = 2;
            cs.Run();
            Assert.Equal(2, cs.CurrentEpoch);
            Assert.Equal(bias, f.DataMatrix[0, 0]);
        }

        [Fact]
        public void TheDeltaTerminatorTakesSignalsWithoutColumnNames()
        {
            // As a Function Source sends them: one column, no names. L2 per row: (1² + 3²)/2/2.
            DeltaTermGUI term = new DeltaTermGUI { Metric = new L2Metric() };
            term.SetSignal(new Signal(new Matrix(2, 1, 0.0)), new Signal(new Matrix(2, 1, new double[] { 1, 3 }, true)));
            Assert.Equal(2.5, term.Fitness, 10);
        }

        [Fact]
        public void GradientRulesMoveTheWeightsAsTheirFormulasSay()
        {
            // Gradient x'e = [0.5; 1]: a step of 0.1 moves W = [1; 1] to [0.95; 0.9]; the next
            // move, the mean of two, with momentum 0.5 adds half the last one.
            WeightLayerPropagator p = Layer(new double[,] { { 1 }, { 1 } }, new double[,] { { 1, 2 } }, new double[,] { { 0.5 } });
            StepUpdate step = new StepUpdate { Step = 0.1, UseMomentum = true, Momentum = 0.5 };
            Assert.True(step.IsCompatible(p, null));
            step.AttachTo(p);
            step.Update(true);
            Assert.Equal(0.95, p.WheightArray[0, 0], 10);
            Assert.Equal(0.9, p.WheightArray[1, 0], 10);
            step.Update(new object[] { step.Update(false), step.Update(false) });
            Assert.Equal(0.95 - 0.05 - 0.025, p.WheightArray[0, 0], 10);

            // QuickProp on E = (w - 3)²/2: a gradient step first, then the secant step, grown by
            // at most Limit times the last step, plus the gradient term; then on to the minimum.
            p = Layer(new double[,] { { 0 } }, new double[,] { { 1 } }, new double[,] { { -3 } });
            QuickProp qp = new QuickProp { Step = 0.1, Limit = 1.75 };
            qp.AttachTo(p);
            qp.Update(true);
            Assert.Equal(0.3, p.WheightArray[0, 0], 10);
            Pass(p, new double[,] { { 1 } }, new double[,] { { p.WheightArray[0, 0] - 3 } });
            qp.Update(true);
            Assert.Equal(0.3 + 1.75 * 0.3 + 0.27, p.WheightArray[0, 0], 10);
            for (int i = 0; i < 10; i++)
            {
                Pass(p, new double[,] { { 1 } }, new double[,] { { p.WheightArray[0, 0] - 3 } });
                qp.Update(true);
            }
            Assert.Equal(3, p.WheightArray[0, 0], 6);

            // A NoInterpolator's gradient over µ, -x * e, is the one of the latest batch.
            NoInterpolatorPropagator np = new NoInterpolatorPropagator(new NoInterpolator());
            np.BufferedSignal = new[] { new Signal(M(new double[,] { { 2 } })) };
            np.SetSignal(new Signal(M(new double[,] { { 3 } })));
            Assert.Equal(-6, np.JacobianTErr[0, 0], 10);
            np.BufferedSignal = new[] { new Signal(M(new double[,] { { 1 } })) };
            np.SetSignal(new Signal(M(new double[,] { { 5 } })));
            Assert.Equal(-5, np.JacobianTErr[0, 0], 10);
        }

        [Fact]
        public void QuickPropWithItsDefaultsKeepsEachUpdateUnderTheLimit()
        {
            // A batch of the whole epoch has a steep gradient: no step is larger than Limit, so
            // the weight settles at the slope instead of running away.
            WeightLayer layer;
            DeltaTerminator term;
            XPropPanelHost cs = Train(new QuickProp(), out layer, out term);
            cs.BatchLength = 4;
            double last = 0;
            for (int epochs = 1; epochs <= 20; epochs++)
            {
                cs.MaxEpochs = epochs;
                cs.Run();
                Assert.InRange(layer.DataMatrix[0, 0] - last, -1.75, 1.75);
                last = layer.DataMatrix[0, 0];
            }
            Assert.InRange(layer.DataMatrix[0, 0], 1.99, 2.01);
        }

        [Fact]
        public void LevenbergMarquardtSolvesLeastSquaresAndDampsByTheErrorChange()
        {
            // y = xW on x = [1 0; 1 1; 1 2] with targets 1, 3, 5: from W = 0 one step with a tiny
            // lambda lands on the least squares W = [1; 2].
            double[,] x = { { 1, 0 }, { 1, 1 }, { 1, 2 } };
            WeightLayerPropagator p = Layer(new double[,] { { 0 }, { 0 } }, x, new double[,] { { -1 }, { -3 }, { -5 } });
            LMUpdate lm = new LMUpdate { Lambda = 1e-9, Correction = 10 };
            Assert.True(lm.IsCompatible(p, null) && LMUpdate.CanAccelerate(p));
            lm.AttachTo(p);
            lm.Fitness = 5;
            lm.Update(true);
            Assert.Equal(1, p.WheightArray[0, 0], 6);
            Assert.Equal(2, p.WheightArray[1, 0], 6);

            // An error that did not fall takes the step back and damps harder; one that fell eases
            // the damping.
            lm.Fitness = 6;
            lm.Update(true);
            Assert.Equal(0, p.WheightArray[1, 0], 10);
            Assert.Equal(1e-8, lm.Lambda, 15);
            lm.Update(true);
            lm.Fitness = 0;
            Pass(p, x, new double[,] { { 0 }, { 0 }, { 0 } });
            lm.Update(true);
            Assert.Equal(1e-9, lm.Lambda, 15);
        }

        [Fact]
        public void CompetitiveRulesMoveUnitsTowardsTheSamples()
        {
            // A 3 by 1 map; the sample is nearest unit 0. With a neighbourhood of 1, unit 0 moves
            // half way, unit 1 by e^-2 of that, unit 2 not at all.
            SOM som = new SOM { Metric = new L2Metric(), NeighborFunction = new GaussianNeighborhood { NeighborhoodSize = 1 } };
            som.Inputs = new[] { 1 };
            som.Width = 3;
            som.Height = 1;
            som.DataMatrix = new Matrix(1, 3, new double[] { 1, 2, 3 }, true);
            som.InputBuffer = new Signal(new Matrix(1, 1, 0.0));
            KohonenUpdateRule kohonen = new KohonenUpdateRule { Step = 0.5 };
            Assert.True(kohonen.IsCompatible(som, null));
            kohonen.AttachTo(som);
            kohonen.Update(true);
            Assert.Equal(0.5, som.DataMatrix[0, 0], 10);
            Assert.Equal(2 - 0.5 * System.Math.Exp(-2) * 2, som.DataMatrix[0, 1], 10);
            Assert.Equal(3, som.DataMatrix[0, 2], 10);

            // The kernel adatron separates two classes on a line.
            SVMKA svm = new SVMKA { Kernel = new PolyKernel() };
            svm.Inputs = new[] { 1, 1 };
            Signal xs = new Signal(new Matrix(4, 1, new double[] { -2, -1, 1, 2 }, true));
            svm.SetSignal(xs, new Signal(new Matrix(4, 1, new double[] { -1, -1, 1, 1 }, true)));
            KAUpdateRule ka = new KAUpdateRule();
            ka.AttachTo(svm);
            for (int i = 0; i < 20; i++) ka.Update(true);
            Matrix c = svm.Classify(xs.Data);
            Assert.Equal(new double[] { 1, -1, 1, -1, -1, 1, -1, 1 }, c.data);

            // The sigmoid kernel is kappa tanh of the dot product: plus or minus kappa for large samples.
            SigmoidKernel sigmoid = new SigmoidKernel();
            Assert.Equal(1f, sigmoid.Evalute(new SVMSample(new float[] { 30 }, 1), new SVMSample(new float[] { 30 }, 1)));
            Assert.Equal(-1f, sigmoid.Evalute(new SVMSample(new float[] { 30 }, 1), new SVMSample(new float[] { -30 }, -1)));
        }

        [Fact]
        public void ErrorMetricsAgreeOnTheGradientsSignAndTheTerminatorAveragesThem()
        {
            Signal desired = new Signal(new Matrix(1, 2, new double[] { 3, 3 }, true));
            Signal actual = new Signal(new Matrix(1, 2, new double[] { 5, 1 }, true));
            foreach (ErrorMetric m in new ErrorMetric[] { new L2Metric(), new L1Metric(), new LinearMetric() })
            {
                Signal[] d = m.GetDeltaError(desired, actual);
                Assert.True(d[1].Data[0, 0] > 0 && d[1].Data[0, 1] < 0, m.Name);
                Assert.True(d[0].Data[0, 0] < 0 && d[0].Data[0, 1] > 0, m.Name);
            }
            // The linear (absolute) error is |a - d| either way round.
            Assert.Equal(new double[] { 2, 2 }, new LinearMetric().GetError(desired, actual).Data.data);

            // The L2 error per element is (a - d)²/2, and the fitness is its mean over the window.
            DeltaTerminator term = new DeltaTerminator();
            term.Metric = new L2Metric();
            term.SetSignal(desired, actual);
            Assert.Equal(2, term.Fitness, 10);
            Assert.Equal(new double[] { 2, -2 }, term.ErrorDifferential[1].Data.data);
            Assert.Throws<System.ArgumentException>(() => term.SetSignal(desired));
        }
    }
}
