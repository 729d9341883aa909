#region Using

using System;

#endregion

namespace Jaltavan.Maths.Filters
{
    /// <summary>
    /// Fast Fourier Transform
    /// </summary>
    public class FFT
    {
        #region Mode Enumartor

        /// <summary>
        /// FFT Mode.
        /// </summary>
        public enum Mode
        {
            /// <summary>
            /// Discrete Fast Fourier Transform
            /// </summary>
            FFT = 0x00,

            /// <summary>
            /// Inverse Discrete Fast Fourier Transform
            /// </summary>
            IFFT = 0x01
        }

        #endregion

        /// <summary>
        /// Numbers the flops.
        /// </summary>
        /// <param name="N">The N.</param>
        /// <returns></returns>
        public static double NumFlops(int N)
        {
            double Nd = (double)N;
            double Nlog2 = FFT.Log2(N);
            // Estimated floating-point operation count for an FFT of N points; N must be a power
            // of two or Log2 throws.
            double flops_fft = (5.0 * Nd - 2) * Nlog2 + 2 * (Nd + 1);
            return flops_fft;
        }

        /// <summary>
        /// Fast Fourier Transform
        /// </summary>
        /// <param name="data">array storing the complex input/output frequency data</param>
        public static void Transform(double[] data)
        {
            TransformInternal(data, Mode.FFT);
        }

        /// <summary>
        /// Inverse Fast Fourier Transform
        /// </summary>
        /// <param name="data">array storing the complex input/output frequency data</param>
        public static void Inverse(double[] data)
        {
            // The unscaled inverse is multiplied by 1/n, where n is the number of complex values
            // (half the array length), so Transform followed by Inverse returns the input.
            TransformInternal(data, Mode.IFFT);
            int mm = data.Length;
            int nn = mm / 2;
            double scale = 1.0 / nn;
            for (int i = 0; i < mm; i++)
                data[i] *= scale;
        }

        /// <summary>
        /// An example function showing use of the Dft.transform, and testing fourier transform to check that
        /// the operation has an inverse.
        /// </summary>
        /// <param name="data">array storing the input data</param>
        /// <returns>Returns the rms error in the fft-ifft cycle.</returns>
        public static double Test(double[] data)
        {
            int dim = data.Length;
            double[] orig = new double[dim];

            //save a copy of the original
            Array.Copy(data, 0, orig, 0, dim);

            // Transform and Inverse work in place, which is why the original was copied first;
            // data must hold interleaved complex values with a power-of-two count.
            Transform(data);
            Inverse(data);

            double err = 0.0;
            for (int i = 0; i < dim; i++)
            {
                double mag = data[i] - orig[i];
                err += mag * mag;
            }
            return Math.Sqrt(err / (double)dim);
        }

        /// <summary>
        /// Test function to create complex random data.
        /// </summary>
        public static double[] MakeRandom(int n)
        {
            // Twice n because each complex value takes a real and an imaginary slot.
            int dim = 2 * n;
            double[] data = new double[dim];
            Random rand = new Random();
            for (int i = 0; i < dim; i++)
            {
                data[i] = rand.NextDouble();
            }
            return data;
        }

        /// <summary>
        /// Calculates the log2 of a given number. 1->0, 2->1, 4->2, 8->3
        /// </summary>
        /// <param name="n">Number to log2that is n power of 2.</param>
        /// <returns>Log2 of number n.</returns>
        protected internal static int Log2(int n)
        {
            int log2 = 0;
            int i = 1;
            // Counts doublings until reaching n, e.g. 8 gives 3; n <= 1 gives 0.
            while (i < n)
            {
                i *= 2;
                log2++;
            }
            // Any n that is not an exact power of two ends up above its power and is rejected
            // here.
            if (n != (1 << log2)) //bitshifting
                throw new ApplicationException("FFT: Data length is not a power of 2!: " + n);
            return log2;
        }

        /// <summary>
        /// This function does the actual work for the fourier and inverse transform.
        /// </summary>
        /// <param name="data">input/ouput array of interleaved complex values</param>
        /// <param name="m">the mode can be FFT or IFFT</param>
        protected internal static void TransformInternal(double[] data, Mode m)
        {
            // Sign of the exponent: negative for the forward transform, positive for the inverse.
            int m_nInv = (m == Mode.FFT) ? (-1) : 1;

            if (data.Length == 0)
            {
                return; //empty data
            }

            // The array interleaves real and imaginary parts, so n is the count of complex values.
            int n = data.Length / 2;

            if (n == 1)
            {
                return; //a single complex value, no work needed
            }

            int levels = Log2(n);

            //scramble indices of data
            BitReverse(data);

            int level = 0;
            int half = 1;
            while (level < levels)
            {
                double wr = 1.0;
                double wi = 0.0;
                // The twiddle angle for a stage whose butterflies span 2*half points is ±pi/half.
                double theta = 2.0 * m_nInv * Math.PI / (2.0 * half);
                double wpi = Math.Sin(theta);
                double wtemp = Math.Sin(theta / 2.0);
                // wpr = 1 - cos(theta) via 2 sin^2(theta/2), which keeps precision for small
                // angles in the recurrence below.
                double wpr = 2.0 * wtemp * wtemp;

                //butterflies with unit weight
                for (int i = 0; i < n; i += 2 * half)
                {
                    int i1 = 2 * i;
                    int i2 = 2 * (i + half);
                    double tempr = data[i2];
                    double tempi = data[i2 + 1];
                    data[i2] = data[i1] - tempr;
                    data[i2 + 1] = data[i1 + 1] - tempi;
                    data[i1] += tempr;
                    data[i1 + 1] += tempi;
                }

                //butterflies with rotated weights
                for (int k = 1; k < half; k++)
                {
                    // Advances the twiddle factor by one rotation of theta using the recurrence
                    // instead of calling Sin/Cos per k.
                    double nwr = wr - wpi * wi - wpr * wr;
                    double nwi = wi + wpi * wr - wpr * wi;
                    wr = nwr;
                    wi = nwi;
                    for (int i = 0; i < n; i += 2 * half)
                    {
                        int j = 2 * (i + k);
                        int i2 = 2 * (i + k + half);

                        // Element-by-element (complex) product/multiplication
                        double tempr = wr * data[i2] - wi * data[i2 + 1];
                        double tempi = wr * data[i2 + 1] + wi * data[i2];
                        data[i2] = data[j] - tempr;
                        data[i2 + 1] = data[j + 1] - tempi;
                        data[j] += tempr;
                        data[j + 1] += tempi;
                    }
                }
                level++;
                half *= 2;
            }
        }

        /// <summary>
        /// Bits the reverse.
        /// </summary>
        /// <param name="data">The data.</param>
        protected internal static void BitReverse(double[] data)
        {
            // Works on complex pairs; ic and jc are the array offsets of the real parts of pairs i
            // and j.
            int n = data.Length / 2;
            int last = n - 1;
            int j = 0;

            double tmp1, tmp2;
            for (int i = 0; i < last; i++)
            {
                int ic = i << 1;
                int jc = j << 1;
                int m = n >> 1;
                // Swapping only when i < j makes each pair exchange exactly once.
                if (i < j)
                {
                    tmp1 = data[ic];
                    tmp2 = data[ic + 1];
                    data[ic] = data[jc];
                    data[ic + 1] = data[jc + 1];
                    data[jc] = tmp1;
                    data[jc + 1] = tmp2;
                }
                // Increments j in mirrored bit order: clear leading set bits from the top, then
                // set the next one.
                while (m <= j)
                {
                    j -= m;
                    m = m >> 1;
                }
                j += m;
            }
        }
    }
}
