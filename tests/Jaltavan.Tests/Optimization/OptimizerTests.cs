using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jaltavan.Core;
using Jaltavan.Learning;
using Jaltavan.Maths;
using Jaltavan.Plugins;
using Jaltavan.Plugins.ControlSystems;
using Jaltavan.Plugins.FunctionSource;
using Jaltavan.Plugins.Darwin;
using Jaltavan.Plugins.Optimization;
using static Jaltavan.Tests.PostProcess.ProbeTests;
using Xunit;

namespace Jaltavan.Tests.Optimization
{
    public class OptimizerTests
    {
        static readonly double[] Minimum = { 0.6, -0.8, 0.3 };

        /// <summary>
        /// A positive error with its minimum 0.001 at (0.6, -0.8, 0.3).
        /// </summary>
        static double Error(double[] x)
        {
            double e = 0.001;
            for (int i = 0; i < x.Length; i++)
                e += (x[i] - Minimum[i]) * (x[i] - Minimum[i]);
            return e;
        }

        /// <summary>
        /// Steps an optimizer as the optimization core does: the settings (each in -2 to 2) are read
        /// through the translators (the first exemplar seeds the best with them), the optimizer's
        /// proposal is written back, the error is measured and reported with the values read
        /// again. Returns every proposal; values gets the best settings found.
        /// </summary>
        static List<double[]> Optimize(BasicOptimizer<double> opt, int exemplars, out double[] values)
        {
            OptSetting<double>[] settings = new OptSetting<double>[3];
            DoubleOptimTranslator[] trans = new DoubleOptimTranslator[3];
            for (int i = 0; i < 3; i++)
            {
                settings[i] = new OptSetting<double>("x" + i, 2, new double[] { -2, 2 }, false, true, null);
                trans[i] = new DoubleOptimTranslator();
            }
            List<double[]> proposals = new List<double[]>();
            values = new double[3];
            for (int n = 0; n < exemplars; n++)
            {
                double[] pop = new double[3];
                for (int i = 0; i < 3; i++)
                    pop[i] = (double)trans[i].FromSetting(settings[i]);
                if (n == 0)
                {
                    opt.BestPopulation = pop;
                    opt.BestFitness = double.MinValue;
                }
                double[] next = opt.GetPopulation(pop);
                proposals.Add((double[])next.Clone());
                for (int i = 0; i < 3; i++)
                    trans[i].ToSetting(next[i]);
                for (int i = 0; i < 3; i++)
                {
                    values[i] = settings[i].Value;
                    pop[i] = (double)trans[i].FromSetting(settings[i]);
                }
                opt.SetResult(Error(values), pop);
            }
            for (int i = 0; i < 3; i++)
            {
                trans[i].FromSetting(settings[i]);
                trans[i].ToSetting(opt.BestPopulation[i]);
                values[i] = settings[i].Value;
            }
            return proposals;
        }

        /// <summary>
        /// The median error of the 20 proposals from the given one on.
        /// </summary>
        static double MedianError(List<double[]> proposals, int from)
        {
            List<double> errors = new List<double>();
            for (int n = from; n < from + 20; n++)
                errors.Add(Error(Array.ConvertAll(proposals[n], v => -2 * v)));
            errors.Sort();
            return errors[10];
        }

        [Fact]
        public void GeneticOptimizerFindsTheMinimumOfAKnownError()
        {
            // The operators draw from static generators that other tests have drawn from before:
            // from fresh streams the last generation misses the factor 2 below in about 1 run of
            // 400 (a mutation of a chromosome that fills many slots changes them all). Fixed seeds
            // make this the same known case in every run.
            Type[] drawers = { typeof(GeneDouble), typeof(Chromosome), typeof(MutatorUniform), typeof(SelectorTournament), typeof(CrossoverDoublePoint) };
            for (int i = 0; i < drawers.Length; i++)
                drawers[i].GetField("rg", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new Random(i + 1));

            Genetica genetica = new Genetica();
            genetica.InitOptimizer();
            GAOptimizer ga = genetica.GOptimizer;
            ga.PopSize = 20;
            ga.GenSize = 40;
            Assert.Equal(800, genetica.Core.Exemplars);

            double[] best;
            List<double[]> proposals = Optimize(ga, 800, out best);

            // Mutated and crossed genes stay in the translators' range.
            Assert.All(proposals, p => Assert.All(p, v => Assert.InRange(v, -1.0, 1.0)));
            // The last generation is far better than the first.
            Assert.True(MedianError(proposals, 0) > 2 * MedianError(proposals, 780));
            // The best kept is the best seen, on the inverted scale, and lies near the minimum.
            Assert.Equal(FitnessInverter.Invert(Error(best)), ga.BestFitness, 6);
            Assert.True(Error(best) < 0.5, "best error " + Error(best));
        }

        [Fact]
        public void GeneticOptimizerKeepsABestWhenEveryErrorIsAboveOne()
        {
            Genetica genetica = new Genetica();
            genetica.InitOptimizer();
            GAOptimizer ga = genetica.GOptimizer;
            // Seeded as the core seeds it at exemplar zero.
            ga.BestPopulation = new double[3];
            ga.BestFitness = double.MinValue;

            double[] first = ga.GetPopulation(new double[3]);
            ga.SetResult(2, first);
            ga.SetResult(3, ga.GetPopulation(new double[3]));

            Assert.Same(first, ga.BestPopulation);
            Assert.Equal(FitnessInverter.Invert(2), ga.BestFitness);
        }

        [Fact]
        public void SwarmFindsTheMinimumOfAKnownError()
        {
            SwarmBP swarm = new SwarmBP();
            swarm.InitOptimizer();
            Assert.Equal(200, swarm.Core.Exemplars);

            double[] best;
            Optimize(swarm.SOptimizer, 200, out best);

            Assert.Equal(FitnessInverter.Invert(Error(best)), swarm.SOptimizer.BestFitness, 6);
            Assert.True(Error(best) < 5, "best error " + Error(best));

            // The passes set in the swarm's settings make the run's length.
            Jaltavan.Settings.Setting<int> passes = (Jaltavan.Settings.Setting<int>)swarm.GetSettings().Find(s => s.Name == "Passes");
            passes.Value = 3;
            passes.OnValueChanged();
            Assert.Equal(30, swarm.Core.Exemplars);
        }

        /// <summary>
        /// Higher is better: the negative distance to the minimum.
        /// </summary>
        class Closeness : FitnessOperator
        {
            public double GetFitness(Chromosome c)
            {
                double[] x = new double[c.Length];
                for (int i = 0; i < x.Length; i++)
                    x[i] = (double)c[i].Value;
                return -Error(x);
            }

            public FitnessObjective Objective
            {
                get { return FitnessObjective.Maximize; }
                set { }
            }
        }

        [Fact]
        public void DarwinEvolvesUntilItsTerminatorStops()
        {
            Closeness fit = new Closeness();
            TerminatorEpoch term = new TerminatorEpoch(30);
            Darwin darwin = new Darwin(new GeneDouble(-5, 5), 3, 20, new CrossoverSinglePoint(),
                new MutatorUniform(0.2), new SelectorTournament(fit), fit, term);

            darwin.Evolve();

            Assert.True(term.Terminated);
            Assert.Equal(30, term.CurrentEpoch);
            // A random population averages an error of about 30.
            Assert.True(darwin.GetBestPopulation().GetFitness(fit) > -15);
        }

        /// <summary>
        /// Gives the errors in turn.
        /// </summary>
        class Errors : FitnessProvider
        {
            public Queue<double> Next = new Queue<double>(new[] { double.NaN, 0.1, double.NaN });
            public double Fitness { get { return Next.Dequeue(); } }
        }

        /// <summary>
        /// A network under StaticXProp, built with the libraries the designer fills from the
        /// plug-ins at its start, put back after.
        /// </summary>
        static Structure Network(Action<Structure> build)
        {
            Structure s = null;
            WithPlugins(delegate
            {
                s = new Structure(new Context());
                // The rules are chosen for this control system, whatever the library's default.
                s.ControlSystem = new StaticXPropGUI();
                build(s);
            });
            return s;
        }

        /// <summary>
        /// A weight layer passing a sine on to the terminator, trained by the given rule.
        /// </summary>
        static Structure Sine(GUpdateRule rule, out GPlugBox term)
        {
            GPlugBox t = null;
            Structure s = Network(delegate(Structure n)
            {
                GPlugBox x = Box(n, new FunctionSourceGui()), y = Box(n, new FunctionSourceGui());
                WeightLayerGUI weights = new WeightLayerGUI();
                weights.DataMatrix = new Matrix(1, 1, 0.2);
                GPlugBox layer = Box(n, weights);
                t = Box(n, new DeltaTermGUI());
                layer.BackUpdate = rule;
                n.Add(new GLink(x, 0, layer, 0));
                n.Add(new GLink(y, 0, t, 0));
                n.Add(new GLink(layer, 0, t, 1));
            });
            term = t;
            return s;
        }

        [Fact]
        public void GeneticCoreGivesAFailedExemplarTheBestsError()
        {
            // The sine's layer with its step and momentum optimized.
            StepUpdateGUI rule = new StepUpdateGUI();
            GPlugBox term;
            Structure s = Sine(rule, out term);

            BasicLibrary<Translator> translators = GSysLib.TranslatiorLib;
            GSysLib.TranslatiorLib = new BasicLibrary<Translator>(new[] { typeof(DoubleOptimTranslator) });
            Genetica genetica = new Genetica();
            genetica.InitOptimizer();
            OptimaCore<double> core = genetica.Core;
            // A round of one generation of two: exemplars 0 to 2.
            genetica.GOptimizer.PopSize = 2;
            genetica.GOptimizer.GenSize = 1;
            core.EpochsPerExemplar = 1;
            List<double> reported = new List<double>();
            core.exemplarDone += delegate(int n, double f) { reported.Add(f); };
            Errors errors = new Errors();
            double step = 0;
            for (int n = 0; n < 3; n++)
            {
                core.StepExemplar(s, errors);
                if (n == 1)
                    step = rule.Step;
            }
            GSysLib.TranslatiorLib = translators;

            // A failed exemplar counts as the worst at first, later as the best so far; the
            // round's end loads the best.
            Assert.Equal(3, reported.Count);
            Assert.Equal(double.PositiveInfinity, reported[0]);
            Assert.Equal(0.1, reported[2], 10);
            Assert.Equal(FitnessInverter.Invert(0.1), genetica.GOptimizer.BestFitness, 10);
            Assert.Equal(step, rule.Step, 10);
        }

        /// <summary>
        /// Marks the settings of one component, or none.
        /// </summary>
        class Marked : PimpFilter
        {
            public Optimizable Component;
            public bool Inculde(OptimizationSetting setting) { return setting.Origin == Component; }
            public int PimpFilterCount { get { return Component == null ? 0 : 1; } }
        }

        /// <summary>
        /// A control system with a table of its own.
        /// </summary>
        class OptimizedControl : StaticXPropGUI, Optimizable
        {
            public OptimizationTable OptTable { get; set; } = new StepUpdateOptim(new StepUpdateGUI());
        }

        /// <summary>
        /// The error is the hidden layer's size, each one noted.
        /// </summary>
        class SizeError : FitnessProvider
        {
            public FunctionLayerGui Layer;
            public List<int> Sizes = new List<int>();
            public double Fitness { get { Sizes.Add(Layer.Inputs[0]); return Layer.Inputs[0]; } }
        }

        [Fact]
        public void GeneticCoreOptimizesAHiddenLayersSize()
        {
            // Two weight layers around a hidden layer of four; only its channels are marked.
            FunctionLayerGui hidden = null;
            GPlugBox first = null, second = null;
            Structure s = Network(delegate(Structure n)
            {
                hidden = new FunctionLayerGui();
                GPlugBox x = Box(n, new FunctionSourceGui()), y = Box(n, new FunctionSourceGui());
                GPlugBox h = Box(n, hidden), term = Box(n, new DeltaTermGUI());
                first = Box(n, new WeightLayerGUI());
                second = Box(n, new WeightLayerGUI());
                // It holds its size as the wizard's hidden layers do; the weight layers follow.
                hidden.FeatDyn = FeatureDynamics.Adaptive;
                hidden.Inputs = new[] { 4 };
                n.Add(new GLink(x, 0, first, 0));
                n.Add(new GLink(first, 0, h, 0));
                n.Add(new GLink(h, 0, second, 0));
                n.Add(new GLink(y, 0, term, 0));
                n.Add(new GLink(second, 0, term, 1));
            });

            BasicLibrary<Translator> translators = GSysLib.TranslatiorLib;
            GSysLib.TranslatiorLib = new BasicLibrary<Translator>(new[] { typeof(IntegerOptimTranslator) });
            Genetica genetica = new Genetica();
            genetica.AttachTo(s);
            OptimaCore<double> core = genetica.Core;
            core.PimpFilter = new Marked { Component = hidden };
            // A round of two generations of four: exemplars 0 to 8.
            genetica.GOptimizer.PopSize = 4;
            genetica.GOptimizer.GenSize = 2;
            core.EpochsPerExemplar = 1;
            int reported = 0;
            core.exemplarDone += delegate(int n, double f) { reported++; };
            SizeError error = new SizeError { Layer = hidden };
            for (int n = 0; n < 9; n++)
                core.StepExemplar(s, error);
            GSysLib.TranslatiorLib = translators;

            // Every exemplar ran with its size; the round's end applies the best, and the weight
            // layers follow it.
            Assert.Equal(9, reported);
            Assert.True(error.Sizes.Distinct().Count() > 1);
            int best = error.Sizes.Min();
            Assert.Equal(best, hidden.Inputs[0]);
            Assert.Equal(best, ((SignalEmitter)first.Component).Outputs[0]);
            Assert.Equal(best, ((SignalReciever)second.Component).Inputs[0]);

            // An optimizable control system's table is listed once, whatever the number of boxes.
            OptimizedControl control = new OptimizedControl();
            s.ControlSystem = control;
            Assert.Single(Optimia.GetTables(s), t => t == control.OptTable);
        }

        class Unwritten : LogSerializer
        {
            public override void WriteLog(ReportErrorEventArgs log) { }
        }

        [Fact]
        public void ARunWithNothingMarkedSaysWhy()
        {
            GPlugBox term;
            Structure s = Sine(new StepUpdateGUI(), out term);
            // The work area's errors go from its context to the error handler, which lists them.
            List<string> errors = new List<string>();
            ErrorHandler handler = new ErrorHandler(new Unwritten());
            s.Context.ErrorDetected += handler.HandleReceivedError;
            handler.ErrorListChanged += delegate(object sender, ErrorListChangedEventArgs e) { errors.Add(e.ErrorList[0].Description); };
            Genetica genetica = new Genetica();
            genetica.AttachTo(s);
            genetica.Core.PimpFilter = new Marked();

            Assert.False(genetica.Validate());
            Assert.Contains("At least one parameter needs to be selected for optimization", errors);
            // Without the terminator (its box stands in the container the structure wraps it in) no
            // fitness is to be had.
            s.Remove(term.ParentGroup);
            Assert.False(genetica.Validate());
            Assert.Contains("There are no suitable fitness providing components on the Work Area", errors);
        }
    }
}
