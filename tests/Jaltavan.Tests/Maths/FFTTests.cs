/*
 * Runs one cycle of a cosine through the in-place FFT on interleaved real and imaginary values,
 * checks that only bins 1 and n-1 hold energy, then checks that the inverse gives back a sample.
 */
using System;
using Jaltavan.Maths.Filters;
using Xunit;

namespace Jaltavan.Tests.Maths
{
    public class FFTTests
    {
        [Fact]
        public void CosineOfOneCycleLandsInBinsOneAndNMinusOne()
        {
            const int n = 8;
            double[] data = new double[2 * n]; // interleaved re, im
            for (int i = 0; i < n; i++)
                data[2 * i] = Math.Cos(2 * Math.PI * i / n);

            FFT.Transform(data);

            for (int k = 0; k < n; k++)
            {
                // cos(2πi/n) is half of two opposite complex exponentials, so an unscaled forward
                // transform puts n/2 = 4 in bins 1 and 7 and zero elsewhere.
                double expected = (k == 1 || k == n - 1) ? n / 2.0 : 0.0;
                Assert.Equal(expected, data[2 * k], 9);
                Assert.Equal(0.0, data[2 * k + 1], 9);
            }
            FFT.Inverse(data);
            // data[6] is the real part of sample 3; this matches cos(3π/4) only if Inverse undoes
            // the forward scaling, so the round trip returns the input.
            Assert.Equal(Math.Cos(2 * Math.PI * 3 / n), data[6], 9);
        }
    }
}
