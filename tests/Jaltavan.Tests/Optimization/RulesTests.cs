using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jaltavan.Learning;
using Jaltavan.Plugins.Darwin;
using Jaltavan.Plugins.Optimization;
using Xunit;

namespace Jaltavan.Tests.Optimization
{
    public class RulesTests
    {
        static Chromosome Make(params double[] values)
        {
            Chromosome c = new Chromosome(new GeneDouble(-100, 100), values.Length);
            for (int i = 0; i < values.Length; i++)
                c[i].Value = values[i];
            return c;
        }

        static double[] Values(Chromosome c)
        {
            return GAOptimizer.Chromosome2Double(c);
        }

        /// <summary>
        /// Fitness is the first gene's value.
        /// </summary>
        class FirstGene : FitnessOperator
        {
            public double GetFitness(Chromosome c) { return (double)c[0].Value; }
            public FitnessObjective Objective { get { return FitnessObjective.Maximize; } set { } }
        }

        [Fact]
        public void CrossoversExchangeTheParentsGenes()
        {
            Chromosome father = Make(0, 1, 2, 3, 4, 5);
            Chromosome mother = Make(10, 11, 12, 13, 14, 15);
            for (int n = 0; n < 20; n++)
            {
                // Single point: the first child is the mother's head and the father's tail, the
                // second the other way round; the cut leaves each child a gene of both.
                Chromosome[] c = new CrossoverSinglePoint().Cross(father, mother);
                double[] a = Values(c[0]), b = Values(c[1]);
                int mid = Array.FindIndex(a, v => v < 10);
                Assert.InRange(mid, 1, 5);
                for (int i = 0; i < 6; i++)
                {
                    Assert.Equal(i < mid ? 10 + i : i, a[i]);
                    Assert.Equal(i < mid ? i : 10 + i, b[i]);
                }

                // Double point: the children swap a middle part.
                c = new CrossoverDoublePoint().Cross(father, mother);
                a = Values(c[0]);
                b = Values(c[1]);
                for (int i = 0; i < 6; i++)
                    Assert.Equal(10 + 2 * i, a[i] + b[i]);
                Assert.Contains(a, v => v >= 10);
                Assert.Contains(a, v => v < 10);
            }

            // Alternating: the even places are swapped.
            Chromosome[] alt = new CrossoverAlternating().Cross(father, mother);
            Assert.Equal(new double[] { 10, 1, 12, 3, 14, 5 }, Values(alt[0]));
            Assert.Equal(new double[] { 0, 11, 2, 13, 4, 15 }, Values(alt[1]));

            // Character genes cross alike and print as their characters.
            Chromosome word = new Chromosome(new GeneCharacter(), 4), other = new Chromosome(new GeneCharacter(), 4);
            for (int i = 0; i < 4; i++)
            {
                word[i].Value = (int)"gene"[i];
                other[i].Value = (int)"WORD"[i];
            }
            alt = new CrossoverAlternating().Cross(word, other);
            Assert.Equal("WeRe", string.Concat(Array.ConvertAll(alt[0].Genes, g => g.ToString())));

            // Without crossing the parents themselves come back.
            CrossoverSinglePoint never = new CrossoverSinglePoint();
            never.Probability = -1;
            Chromosome[] same = never.Cross(father, mother);
            Assert.Same(father, same[0]);
            Assert.Same(mother, same[1]);

            // In proportion to fitness: a father three times as fit gives about three genes in four.
            double[] three = new double[400], one = new double[400];
            for (int i = 0; i < 400; i++) { three[i] = 3; one[i] = 1; }
            Chromosome[] kids = new CrossoverFitnessProprotional(new FirstGene()).Cross(Make(three), Make(one));
            int fathers = Array.FindAll(Values(kids[0]), v => v == 3).Length + Array.FindAll(Values(kids[1]), v => v == 3).Length;
            Assert.InRange(fathers, 520, 680);
        }

        [Fact]
        public void SelectionKeepsTheFitAndMutationKeepsTheGenesBounds()
        {
            FirstGene fit = new FirstGene();
            Population p = new Population(Make(0), 6);
            for (int i = 0; i < 6; i++)
                p[i] = Make(i);

            // Rank scaling: the best gets 1, equal values share a rank, unknown values get 0.
            FitnessScalerRank rank = new FitnessScalerRank(fit, p);
            Assert.Equal(1, rank.Scale(5));
            Assert.Equal(1 / Math.Sqrt(3), rank.Scale(3), 10);
            Assert.Equal(0, rank.Scale(7));

            // ArgMax with half the population keeps only the upper half.
            Population next = new SelectorArgMax(fit, 0.5).Select(p);
            Assert.Equal(6, next.Size);
            Assert.All(next.Chromosomes, c => Assert.True(fit.GetFitness(c) >= 3));
            // The slots cycle through the upper half in rank order, each kept twice.
            Assert.Equal(new double[] { 5, 4, 3, 5, 4, 3 }, Array.ConvertAll(next.Chromosomes, c => fit.GetFitness(c)));

            // Uniform mutation changes one gene, drawn within the bounds of the genes.
            Chromosome m = new Chromosome(new GeneDouble(2, 3), 4);
            for (int i = 0; i < 4; i++)
                m[i].Value = 0.0;
            new MutatorUniform(1).Mutate(m);
            double[] v = Values(m);
            Assert.Equal(3, Array.FindAll(v, x => x == 0).Length);
            Assert.All(Array.FindAll(v, x => x != 0), x => Assert.InRange(x, 2, 3));

            // A bit swap exchanges two neighbours.
            Chromosome s = Make(0, 1, 2, 3);
            new MutatorBitSwap(1).Mutate(s);
            v = Values(s);
            int moved = 0;
            for (int i = 0; i < 4; i++)
                if (v[i] != i)
                {
                    moved++;
                    Assert.Equal(1, Math.Abs(v[i] - i));
                }
            Assert.Equal(2, moved);
        }

        [Fact]
        public void TranslatorsMapSettingsIntoTheOptimizersRange()
        {
            DoubleOptimTranslator dt = new DoubleOptimTranslator();
            OptSetting<double> d = new OptSetting<double>("rate", 2.5, new double[] { 0, 10 }, false, null);
            // The minimum maps to 1, the maximum to -1; back again, values beyond are clamped.
            Assert.Equal(0.5, (double)dt.FromSetting(d), 10);
            dt.ToSetting(-0.2);
            Assert.Equal(6, d.Value, 10);
            dt.ToSetting(-3.0);
            Assert.Equal(10, d.Value);
            dt.ToSetting(3.0);
            Assert.Equal(0, d.Value);

            IntegerOptimTranslator it = new IntegerOptimTranslator();
            OptSetting<int> n = new OptSetting<int>("size", 2, new int[] { 1, 2, 3, 4, 5 }, true, null);
            Assert.Equal(0.5, (double)it.FromSetting(n), 10);
            it.ToSetting(-0.1);
            Assert.Equal(3, n.Value);

            Assert.True(dt.IsCompatible(d, typeof(double)));
            Assert.False(dt.IsCompatible(n, typeof(double)));
            Assert.False(dt.IsCompatible(d, typeof(int)));
            Assert.True(it.IsCompatible(n, typeof(double)));

            // Smaller errors are better once inverted.
            Assert.Equal(0, FitnessInverter.Invert(1));
            Assert.True(FitnessInverter.Invert(0.1) > FitnessInverter.Invert(0.2));
        }

        class Selected : PimpFilter
        {
            public int Count;
            public bool Inculde(OptimizationSetting setting) { return true; }
            public int PimpFilterCount { get { return Count; } }
        }

        [Fact]
        public void ErrorPaths()
        {
            // The core does not start without a selected setting.
            OptimaCore<double> core = new OptimaCore<double>(new SwarmOptimizer());
            Selected sel = new Selected();
            core.PimpFilter = sel;
            Assert.False(core.Validate());
            sel.Count = 1;
            Assert.True(core.Validate());

            // The GA's selection can only rank genomes that were scored.
            FitnessManager man = new FitnessManager();
            man.AddFitness(new double[] { 0.5, -0.25 }, 2);
            Assert.Equal(2, man.GetFitness(Make(0.5, -0.25)));
            Assert.Throws<KeyNotFoundException>(() => man.GetFitness(Make(0.5, 0.25)));

            // A GA over one setting breeds generations though a single gene has no cut point.
            Genetica genetica = new Genetica();
            genetica.InitOptimizer();
            GAOptimizer ga = genetica.GOptimizer;
            ga.PopSize = 4;
            Task run = Task.Run(() =>
            {
                for (int n = 0; n < 12; n++)
                {
                    double[] p = ga.GetPopulation(new[] { 0.0 });
                    ga.SetResult(0.5 + p[0] * p[0], p);
                }
            });
            Assert.True(run.Wait(10000));

            // A gene copies only a gene of its own kind.
            Assert.Throws<InvalidCastException>(() => new GeneDouble().Clone(new GeneInteger()));
        }
    }
}
