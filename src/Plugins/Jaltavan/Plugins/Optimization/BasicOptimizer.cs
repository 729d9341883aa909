/*
 * Base for optimizers over arrays of T: GetPopulation proposes the next population, SetResult
 * receives its fitness, and the best pair sits in plain fields that OptimaCore also seeds.
 */
using Jaltavan.Core;
using Jaltavan.Learning;

namespace Jaltavan.Plugins.Optimization {
    public abstract class BasicOptimizer<T> : Atom, Optimizer<T[], T[]> {
        protected T[] bestpop;
        protected double bestfit;

        #region Optimizer<T[],T[]> Members

        public abstract T[] GetPopulation(T[] currentPopulation);
        public abstract void SetResult(double fitness, T[] population);
        public double BestFitness { get => bestfit; set => bestfit = value; }
        public T[] BestPopulation { get => bestpop; set => bestpop = value; }

        #endregion
    }
}
