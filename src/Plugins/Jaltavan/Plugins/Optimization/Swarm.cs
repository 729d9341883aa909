/*
 * Runs particle swarm optimization one step at a time, treating higher fitness as better.
 * StepPopulation scores every particle with the caller's delegate, picks this step's best, keeps a
 * cloned all-time best, and then moves every particle.
 */
using System;
using System.Collections.Generic;

namespace Jaltavan.Plugins.Optimization
{
    public class Swarm
    {
        private Particle globalBest;
        private Particle best;
        public Particle LocalBest { get { return best; } set { best = value; } }
        public Particle GlobalBest { get { return globalBest; } set { globalBest = value; } }
        public delegate double GetFitness(double[] population);
        private GetFitness fitop;
        private List<Particle> swarm = new List<Particle>();
        public List<Particle> Particles { get { return swarm; } set { swarm = value; } }
        private double c1;
        private double c2 = 0.1;
        public Swarm(int particles, int dimensions, GetFitness fitop)
        {
            this.fitop = fitop;

            for (int i = 0; i < particles; i++)
            {
                swarm.Add(new Particle(dimensions));
            }
        }
        public void StepPopulation()
        {
            foreach (Particle p in swarm)
            {
                // The delegate receives one particle's position values.
                p.Fitness = fitop(p.Position.Data);
            }

            // Sorting is ascending by CompareTo, so reversing puts the highest fitness at index 0;
            // an empty swarm makes that index throw.
            swarm.Sort();
            swarm.Reverse();

            // update local best particle
            best = swarm[0];
            if (globalBest == null)
                globalBest = best.GClone();
            // The strict comparison keeps the older global best on ties; the clone keeps its
            // fitness fixed while best is moved and rescored.
            if (best.Fitness > globalBest.Fitness)
            {
                globalBest = best.GClone();
            }

            // best is swarm[0] and is updated first, so the remaining particles are pulled toward
            // its already-moved position.
            foreach (Particle p in swarm)
            {
                p.Update(best, globalBest);
            }
        }

        public double L
        {
            get { return c1; }
            // Setting a weight pushes it to every particle currently in the list.
            set { c1 = value; foreach (Particle p in swarm) p.L = c1; }
        }
        public double G
        {
            get { return c2; }
            set { c2 = value; foreach (Particle p in swarm) p.G = c2; }
        }
    }
}
