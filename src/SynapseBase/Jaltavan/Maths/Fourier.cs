namespace Jaltavan.Maths
{
    public partial class Fourier
    {
        /// <summary>
        /// The discrete Fourier transform of x, straight from its definition: X[k] is the sum of
        /// x[n] times the kernel at k*n. The inverse is divided by the length, so IDFT(DFT(x)) is x.
        /// </summary>
        private static Complex[] CalcDft(bool forward, Complex[] x)
        {
            int n = x.Length;
            Complex[] kern = DFTKernel(forward, n);
            Complex[] res = new Complex[n];
            for (int k = 0; k < n; k++)
            {
                Complex sum = new Complex(0, 0);
                for (int j = 0; j < n; j++)
                    sum = sum + x[j] * kern[(int)((long)k * j % n)];
                res[k] = forward ? sum : sum / n;
            }
            return res;
        }
    }
}
