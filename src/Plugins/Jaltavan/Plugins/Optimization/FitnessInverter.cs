using System;

namespace Jaltavan.Plugins.Optimization {
    public class FitnessInverter {
        /// <summary>
        /// Returns -ln f, so smaller fitness gives a larger value: f = 0.1 gives about 2.30, and f
        /// = 1 gives 0.
        /// </summary>
        public static double Invert(double fitness) {
            return (-1.0) * Math.Log(fitness);
        }

        /// <summary>
        /// The fitness that Invert turned into inverted.
        /// </summary>
        public static double Revert(double inverted) {
            return Math.Exp(-inverted);
        }
    }
}
