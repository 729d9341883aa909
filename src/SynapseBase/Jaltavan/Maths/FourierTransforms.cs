/*
 * Forward and inverse discrete Fourier transforms both go through CalcDft with a direction flag;
 * DFTKernel builds n complex values from theta*k/n, with theta -2π forward and +2π inverse.
 */
using System;

namespace Jaltavan.Maths
{
    public partial class Fourier
    {
        private static Complex[] DFTKernel(bool forward, int n)
        {
            double theta = (forward ? -2 : 2) * Math.PI;
            Complex[] kern = new Complex[n];
            for (int k = 0; k < n; k++)
                kern[k] = new Complex(theta * k / n);
            return kern;
        }

        public static Complex[] DFT(Complex[] x)
        {
            return CalcDft(true, x);
        }

        public static Complex[] IDFT(Complex[] x)
        {
            return CalcDft(false, x);
        }
    }
}
