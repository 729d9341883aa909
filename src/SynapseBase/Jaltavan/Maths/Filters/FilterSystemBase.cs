#region Using

using System;

#endregion

namespace Jaltavan.Maths.Filters
{
    /// <summary>
	/// Base class with some general filter tools classes extend from.
	/// </summary>
    public class FilterSystemBase
    {
        /// <summary>
        /// Convolutes the specified data with filter.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="filter">The filter.</param>
        /// <returns></returns>
        public static double[] Convolute(double[] data, double[] filter)
        {
            // The linear convolution result has data.Length + filter.Length - 1 samples, so both
            // inputs are zero-padded to at least that length to keep the circular FFT product from
            // wrapping around.
            int pad = data.Length + filter.Length - 1;
            // With inscomplex set, Pad interleaves each sample with a zero imaginary part, which
            // is the layout FFT.Transform expects.
            double[] d = Pad(data, pad, true);
            double[] f = Pad(filter, pad, true);

            FFT.Transform(d);

            FFT.Transform(f);

            // Pointwise product of the two spectra is the spectrum of their convolution; both
            // arrays have the same length because they were padded with the same minimum.
            double[] c = ComplexMult(d, f);

            FFT.Inverse(c);

            // Passing false keeps the even indices, which here are the real parts of the
            // interleaved complex result, dropping the imaginary parts.
            double[] ret = DyadDown(c, false);
            // The padded result is longer than needed; only the first pad samples hold the linear
            // convolution.
            double[] output = new double[pad];
            Array.Copy(ret, output, pad);
            return output;
        }

        /// <summary>
        /// Discrete the fourier transfrom.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="complex">if set to <c>true</c> [complex].</param>
        /// <returns></returns>
        public static double[] DFT(double[] data, bool complex)
        {
            double[] res = Pad(data, data.Length, complex);
            FFT.Transform(res);
            return res;
        }

        /// <summary>
        /// Dyads the down downsamples the length with 2 or one more, if uneven.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="even">When even, the even indexed numbers in the src is remembered. And vice versa.</param>
        /// <returns></returns>
        public static double[] DyadDown(double[] data, bool even)
        {
            // The flag is inverted first, so inside the loop "even" true selects odd source
            // indices and false selects even ones.
            even = !even;
            // For odd input lengths the output gets one extra slot only when even indices are
            // kept, e.g. length 5 keeps indices 0,2,4 and needs 3 slots.
            int uneven = (data.Length % 2) == 0 ? 0 : (even) ? 1 : 0;
            double[] res = new double[data.Length / 2 + uneven];
            for (int i = 0; i < data.Length + uneven; i++)
            {
                if (!even)
                    if (i % 2 != 0)
                        res[i / 2] = data[i];
                if (even)
                    if (i % 2 == 0)
                        res[i / 2] = data[i];
            }
            return res;
        }

        /// <summary>
        /// Dyads the up.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="even">When even, the produced signal will have zeros at the even positions, and the signal at the uneven. And vice versa</param>
        /// <returns></returns>
        public static double[] DyadUp(double[] data, bool even)
        {
            // Output length is 2n-1 when even, 2n+1 otherwise; e.g. 3 samples give 5 or 7.
            int uneven = ((even) ? -1 : 1);
            double[] res = new double[2 * data.Length + uneven];
            // When not even, writing starts at index 1, so position 0 stays zero and the data
            // lands on odd positions.
            for (int i = (even) ? 0 : 1, j = 0; j < res.Length - i; j++)
            {
                res[j + i] = ((j % 2 == 0) ? data[j / 2] : 0.0);
            }
            return res;
        }

        /// <summary>
        /// Computes the cumulative sum.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static int[] CumSum(int[] data)
        {
            // A copy is made so the caller's array is not modified.
            int[] res = new int[data.Length];
            Array.Copy(data, res, data.Length);
            for (int i = 1; i < res.Length; i++)
            {
                res[i] += res[i - 1];
            }
            return res;
        }

        /// <summary>
        /// Upsamples, then convolves, then keeps the middle part.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="samples">The samples.</param>
        /// <returns></returns>
        public static double[] UpsConv(double[] data, double[] filter, int samples)
        {
            double[] res = data;

            res = Convolute(DyadUp(res, true), filter);
            res = Wkeep(res, samples);
            return res;
        }

        /// <summary>
        /// Keeps the middle part of input array.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="len">The len.</param>
        /// <returns></returns>
        public static double[] Wkeep(double[] data, int len)
        {
            double[] res = new double[len];
            // Centre of the input, used to cut len samples symmetrically around it.
            int start_index = data.Length / 2 - 1;
            // For odd len the window shifts one sample left; e.g. data length 10, len 4 gives
            // start 4 and offset 2, so indices 2..5 are kept.
            int offset = (start_index - len / 2 + 1) - (len % 2);
            Array.Copy(data, offset, res, 0, len);
            return res;
        }

        /// <summary>
        /// Pads the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static double[] Pad(double[] data)
        {
            return Pad(data, data.Length, false);
        }

        /// <summary>
        /// Pads the specified data. The padding is always a power of two.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="minPad">The min pad.</param>
        /// <param name="inscomplex">if set to <c>true</c> [inscomplex] - Inserts zeros to imaginary</param>
        /// <returns></returns>
        public static double[] Pad(double[] data, int minPad, bool inscomplex)
        {
            int powof2 = 1;
            for (int i = 1; i < 40; i++)
            {
                // Both comparisons are strict, so an exact power of two matches no range and falls
                // through.
                if (minPad > Math.Pow(2, i) && minPad < Math.Pow(2, i + 1))
                {
                    powof2 = i + 1;
                    break;
                }
            }

            if (powof2 == 1)
            {
                // Exact powers of two and values up to 2 reach here; the exponent is their
                // logarithm, e.g. 8 gives 3 and a length of 8.
                powof2 = (int)Math.Round(Math.Log(minPad, 2));
            }

            if (!inscomplex)
            {
                double[] padres = new double[(int)Math.Pow(2, powof2)];
                Array.Copy(data, padres, data.Length);
                return padres;
            }
            else
            {
                // Twice the padded length because each sample is followed by a zero imaginary
                // part.
                double[] paddyA = new double[2 * (int)Math.Pow(2, powof2)];
                for (int i = 0; i < data.Length; i++)
                {
                    paddyA[2 * i] = data[i];
                }
                return paddyA;
            }
        }

        /// <summary>
        /// Complexes the mult.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns></returns>
        public static double[] ComplexMult(double[] x, double[] y)
        {
            double[] ret = new double[x.Length];
            // Both inputs are interleaved real/imaginary pairs; y must be at least as long as x,
            // and x must have even length.
            for (int i = 0; i < x.Length; i = i + 2)
            {
                double x_real = x[i];
                double x_img = x[i + 1];
                double y_real = y[i];
                double y_img = y[i + 1];

                ret[i] = x_real * y_real - x_img * y_img;
                ret[i + 1] = x_real * y_img + y_real * x_img;
            }
            return ret;
        }
    }
}
