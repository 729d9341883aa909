/*
 * Exposes particle swarm optimization as a plugin. SwarmBP wraps a SwarmOptimizer in an
 * OptimaCore. SwarmSettings binds the optimizer's passes, particles, epochs and acceleration
 * constants to editable settings. SwarmOptimizer hands particle positions out and takes their
 * scores back, so the core must alternate calls: GetPopulation returns the position at index
 * currpart, and SetResult stores the scored genome at that same index and advances it. Scores are
 * kept in a dictionary keyed by a numeric hash of the genome, and the swarm reads them back
 * through its GetFitness callback.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Jaltavan.Core;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;
using Jaltavan.Maths;
using Jaltavan.Maths.Functions;

namespace Jaltavan.Plugins.Optimization
{
    public class SwarmBP : SupervisedBatchOptimizer<double>, IPlugin
    {

        public override string Description
        {
            get
            {
                return "Particle Swarm Optimization";
            }
        }

        public override void InitOptimizer()
        {
            Core = new OptimaCore<double>(new SwarmOptimizer());
            // Sets the exemplar count to one per particle per pass. With the defaults of 20 passes
            // and 10 particles this is 200, and the Passes and Particles settings recompute it the
            // same way when either changes.
            Core.Exemplars = SOptimizer.Passes * SOptimizer.Particles;
        }

        /// <summary>
        /// Drops the swarm, so the next GetPopulation call builds a fresh one.
        /// </summary>
        public override void Reset()
        {
            ((Atom)(Core.Optimizer as SwarmOptimizer)).Reset();
        }

        public SwarmOptimizer SOptimizer
        {
            get
            {
                return Core.Optimizer as SwarmOptimizer;
            }
        }

        public override string Name
        {
            get { return "Swarm Optimization"; }
        }

        public override Image GetSmallIcon()
        {
            return Resources.pso16;
        }

        public override Image GetMediumIcon()
        {
            return Resources.pso32;
        }

        public override Image GetLargeIcon()
        {
            return Resources.pso64;
        }


        public Version RequiredVersion
        {
            get
            {
                return new Version(2, 3);
            }
        }

        public override SettingTable GetSettings()
        {
            // A new SwarmSettings is built on each call, and its delegates write straight to the
            // live optimizer and core.
            SwarmSettings settings = new SwarmSettings(this);
            return settings.GetSettings();
        }
    }

    public class SwarmSettings : SettingProvider
    {
        SwarmBP target;
        SettingTable settings;
        public SwarmSettings(SwarmBP target)
        {
            this.target = target;
        }

        public SettingTable GetSettings()
        {
            settings = new SettingTable();
            // Each count setter recomputes Core.Exemplars from the new value times the other
            // count, so the product stays in step with what is shown here.
            settings["Core", "Passes"] = new SettingInt(target.SOptimizer.Passes, "Number of particle movement passes to perform",
                delegate(int a) { target.SOptimizer.Passes = a; target.Core.Exemplars = a * target.SOptimizer.Particles; });
            settings["Core", "Particles"] = new SettingInt(target.SOptimizer.Particles, "Number of particles in swarm",
                    delegate(int a) { target.SOptimizer.Particles = a; target.Core.Exemplars = target.SOptimizer.Passes * a; });
            settings["Core", "Epochs"] = new SettingInt(target.Core.EpochsPerExemplar, "Number of epochs per pass.",
                    delegate(int a) { target.Core.EpochsPerExemplar = a; });

            // New G and L values reach the swarm only when GetPopulation next copies them into s.G
            // and s.L.
            settings["Swarm", "G Const"] = new SettingDouble(target.SOptimizer.Gc, "Global acceleration.",
                    delegate(double a) { target.SOptimizer.Gc = a; });
            settings["Swarm", "L Const"] = new SettingDouble(target.SOptimizer.Lc, "Local acceleration.",
                    delegate(double a) { target.SOptimizer.Lc = a; });

            return settings;
        }
    }

    /// <summary>
    /// A particle swarm class, turns a network into a form capable of being trained using the simple
    /// particle swarm algorithm.
    /// </summary>
    public class SwarmOptimizer : BasicOptimizer<double>
    {
        private double lc = 0.9;
        private double gc = 0.9;
        private int particles = 10;
        private int passes = 20;
        private Swarm s;
        /// <summary>
        /// Index of the particle whose position is out for scoring; GetPopulation reads it and
        /// SetResult advances it.
        /// </summary>
        private int currpart = 0;
        /// <summary>
        /// Particle count captured when the swarm was built, so a later change to Particles takes
        /// effect only after Reset.
        /// </summary>
        private int swarmSize = 0;
        /// <summary>
        /// Maps a genome's HashDoubleArray value to its inverted fitness. Reset replaces the table,
        /// and a later score for an equal hash overwrites the earlier one.
        /// </summary>
        private Dictionary<double, double> fitnessTable = new Dictionary<double, double>();
        public Swarm Swarm
        {
            get
            {
                return s;
            }
            set
            {
                s = value;
            }
        }
        public double Lc
        {
            get { return lc; }
            set { lc = value; }
        }
        public double Gc
        {
            get { return gc; }
            set { gc = value; }
        }
        public int Passes
        {
            get { return passes; }
            set { passes = value; }
        }
        public int Particles
        {
            get { return particles; }
            set { particles = value; }
        }


        public override double[] GetPopulation(double[] currentPopulation)
        {
            // The swarm is built lazily because the genome length is known only from the first
            // population passed in.
            if (s == null)
            {
                s = new Swarm(particles, currentPopulation.Length, new Swarm.GetFitness(GetFitness));
                swarmSize = particles;
            }

            s.G = gc;
            s.L = lc;

            // Each of the first `swarmSize` calls hands out one particle's position; once all have
            // been scored, the swarm moves one step and the index starts over at zero.
            if (currpart < swarmSize)
            {
                Matrix m = s.Particles[currpart].Position;
                return m.Data;
            }

            // Reached once SetResult has pushed currpart up to swarmSize. The swarm steps, and the
            // new position of particle 0 is returned.
            s.StepPopulation();
            currpart = 0;
            return s.Particles[currpart].Position.Data;
        }

        public override void SetResult(double fitness, double[] population)
        {
            // The swarm optimizer has an inverted fitness function
            fitness = FitnessInverter.Invert(fitness);
            if (fitness > bestfit)
            {
                bestpop = population;
                bestfit = fitness;
            }
            // Stores the scored genome as the current particle's position, then moves currpart on.
            // It must follow the GetPopulation call that handed out this index, or the score lands
            // on the wrong particle.
            s.Particles[currpart++].Position = new Matrix(1, population.Length, population, false);
            AddFitness(population, fitness);
        }

        public override void Reset()
        {
            s = null;
            currpart = 0;
            fitnessTable = new Dictionary<double, double>();
        }

        public double GetFitness(double[] pop)
        {
            // The Dictionary indexer throws KeyNotFoundException for a genome whose hash was never
            // recorded through AddFitness.
            return fitnessTable[HashDoubleArray(pop)];
        }

        public void AddFitness(double[] genome, double fitness)
        {
            fitnessTable[HashDoubleArray(genome)] = fitness;
        }

        private double HashDoubleArray(double[] array)
        {
            // For each adjacent pair (a, b) it adds a/b + b/a and subtracts (a-b)(a+b), then adds
            // the first element and subtracts the last. For [1, 2]: 0.5 + 2 gives 2.5, minus
            // (-1)(3) gives 5.5, plus 1 gives 6.5, and minus 2 gives 4.5. A single element gives
            // 0, and an empty array throws at array[0].
            double val = 0;
            for (int i = 0; i < array.Length - 1; i++)
            {
                val += (array[i] / array[i + 1]) + (array[i + 1] / array[i]);
                val -= (array[i] - array[i + 1]) * (array[i] + array[i + 1]);
            }
            val += array[0];
            val -= array[array.Length - 1];
            return val;
        }
    }
}
