/*
 * Option enums that GAOptimizer turns into concrete crossover, mutation and selection operators.
 */
namespace Jaltavan.Plugins.Optimization
{
    public enum CrossoverMode { SinglePoint, DoublePoint, Random, Alternating }

    public enum MutatorMode { Uniform, Swap }

    public enum SelectorMode { Roulette, Random, Tournament, ArgMax }
}
