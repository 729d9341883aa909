/*
 * Helpers for the gamma delay line: Propagate shifts an input through the taps using the weights
 * µ, BackProp mixes errors along the taps, and Grad sums tap differences times errors.
 */
using Jaltavan.Maths;

namespace Jaltavan.Plugins {
	public struct Gamma {
		public static void Propagate(Matrix[] line, Matrix µ, Matrix a) {
			int k = line.Length-1;
            while (k>0) {
                line[k].Pointprod(1d-µ).Plus(µ.MClone().Pointprod(line[--k]));
            }
            line[0] = a;
		}

		public static void BackProp(Matrix[] line, Matrix[] error, Matrix µ) {
			int i = 0;
			while (i < line.Length-1) {
		        line[i].Plus(µ.MClone().Pointprod(error[++i]));
		        line[i].Plus((1d-µ).Pointprod(error[i]));
			}
		}

		public static Matrix Grad(Matrix[] error, Matrix[] data, Matrix dµ) {
			int i = 0;
			while (i < error.Length-1)
		        dµ.Plus((data[i] - data[++i]).Pointprod(error[i]));
		    return dµ;
		}

	}
}
