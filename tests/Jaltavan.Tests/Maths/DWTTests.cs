using System;
using Jaltavan.Maths.Filters;
using Xunit;

namespace Jaltavan.Tests.Maths
{
    public class DWTTests
    {
        [Fact]
        public void BuiltInHaarSplitsAConstantIntoApproximationOnly()
        {
            // db1 of the built-in filter bank (wavedefs) is the Haar filter: a constant signal
            // gives approximation coefficients of value * sqrt(2) and no detail.
            DigitalFilter haar = DWTSys.WaveletManager.Get("db", "db1");
            DWTSys.WDecomp dec = DWTSys.WaveDec(new double[] { 3, 3, 3, 3, 3, 3, 3, 3 }, 0, haar);

            Assert.Equal(new[] { 4, 4, 8 }, dec.l);
            for (int i = 0; i < dec.l[0]; i++)
                Assert.Equal(3 * Math.Sqrt(2), dec.c[i], 9);
            for (int i = dec.l[0]; i < dec.c.Length; i++)
                Assert.Equal(0.0, dec.c[i], 9);
        }
    }
}
