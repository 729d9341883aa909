using System;
using Jaltavan.Data;
using Jaltavan.Util;

namespace Jaltavan.Maths
{
    public static class Maths
    {
        #region Matrix operators

        /// <summary>
        /// Scales a copy of a matrix between source and target intervals.
        /// </summary>
        public static Matrix Scale(Matrix m, double[] sourceMin, double[] sourceMax, double[] targetMin, double[] targetMax)
        {
            Matrix mm = m.MClone();
            for (int c = 0; c < m.Columns; c++)
            {
                // All four arrays need at least m.Columns entries. Only the clone is modified,
                // never m.
                double sourceWidth = sourceMax[c] - sourceMin[c];
                double targetWidth = targetMax[c] - targetMin[c];
                Matrix col = mm[false, c];
                // Linear map of [sourceMin, sourceMax] onto [targetMin, targetMax]. For example,
                // source 0..10 and target -1..1 map 5 to (5-0)*(2/10)-1 = 0. A zero-width source
                // column is filled with (targetMin+targetMax)/2.
                mm[false, c] = sourceMax[c] != sourceMin[c]
                    ? (col - sourceMin[c]) * (targetWidth / sourceWidth) + targetMin[c]
                    : col.Fill((targetMin[c] + targetMax[c]) / 2);
            }
            return mm;
        }

        #endregion

        #region New functions

        public static double Tanh(double d)
        {
            // Computes (e^2d - 1)/(e^2d + 1). For example, d=0 gives 0/2 = 0.
            double e = Math.Exp(2 * d);
            return (e - 1) / (e + 1);
        }

        /// <summary>
        /// (e^x + e^-x)/2
        /// </summary>
        public static double Cosh(double d)
        {
            return (Math.Exp(d)+Math.Exp(-d))/2;
        }

        public static double Sech(double d)
        {
            // Reciprocal of Cosh.
            return 2 / (Math.Exp(d)+Math.Exp(-d));
        }

        #endregion
    }
}
