#region Using

using System;
using System.Collections.Generic;
using System.Xml;

#endregion

namespace Jaltavan.Maths.Filters
{
    /// <summary>
    /// Discrete wavelet transform - discrete version of the continous wavelet transform
    /// </summary>
    public class DWTSys : FilterSystemBase
    {
        /// <summary>
        /// Signal extensions mode
        /// </summary>
        public enum ExtensionMode
        {
            HalfpointSymmetric,
            Zeropad
        }

        /// <summary>
        /// Reconstruction mode
        /// </summary>
        public enum ReconstructionMode
        {
            Approximation,
            Detail
        }

        #region Variables
        /// <summary>
        /// All are preloaded into Wavelet Manger
        /// </summary>
        public static WaveMan WaveletManager;
        #endregion
       
        #region Constructors

        static DWTSys()
        {
            WaveletManager = new WaveMan();
            XmlDocument doc = new XmlDocument();
            // The built-in filter bank is parsed once, on first use of DWTSys; malformed entries
            // are skipped by WaveMan.Load.
            doc.LoadXml(Properties.Resources.wavedefs);
            DWTSys.WaveletManager.Load(doc);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Produces a wavelets decompositon
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="level">The level.</param>
        /// <param name="filter">The filter.</param>
        /// <returns></returns>
        public static WDecomp WaveDec(double[] data, int level, DigitalFilter filter)
        {
            return WaveDec(data, level, CreateWavFilters(filter));
        }

        /// <summary>
        /// Produces a wavelets decompositon
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="level">The level.</param>
        /// <param name="filters">The filters.</param>
        /// <returns></returns>
        public static WDecomp WaveDec(double[] data, int level, WavFilters filters)
        {
            double[] cA = data;
            List<double[]> CAs = new List<double[]>();
            WCoeffs ws = null;
            // Runs level + 1 single-step transforms, so a level of 0 still produces one
            // decomposition step.
            for (int i = 0; i < level + 1; i++)
            {
                ws = DWTSys.Dwt(cA, filters);
                CAs.Add(ws.cD);
                cA = ws.cA;
            }
            // After reversing, CAs holds the final approximation first, then details from the
            // coarsest to the finest.
            CAs.Add(ws.cA);
            CAs.Reverse();

            // The lengths array holds one entry per coefficient block plus the original signal
            // length last; WRCoef and its helpers depend on this layout.
            int[] ls = new int[CAs.Count + 1];
            for (int i = 0; i < ls.Length - 1; i++)
            {
                ls[i] = CAs[i].Length;
            }

            ls[ls.Length - 1] = data.Length;

            int len = 0;
            for (int i = 0; i < ls.Length - 1; i++)
            {
                len += ls[i];
            }
            // c concatenates all blocks in the same order as l, so block offsets are the
            // cumulative sums of l.
            double[] outs = new double[len];
            int ind = 0;
            for (int i = 0; i < ls.Length - 1; i++)
            {
                Array.Copy(CAs[i], 0, outs, ind, ls[i]);
                ind += ls[i];
            }
            return new WDecomp() { c = outs, l = ls };
        }

        /// <summary>
        /// Reconstructs wavelet coefficients
        /// </summary>
        /// <param name="m">Mode of reconstruction, approximation/detail</param>
        /// <param name="dec">The wavelet decomposition</param>
        /// <param name="d">The digital filter</param>
        /// <param name="level">The level of reconstruction</param>
        /// <returns></returns>
        public static double[] WRCoef(ReconstructionMode m, WDecomp dec, DigitalFilter d, int level)
        {
            return WRCoef(m, dec.c, dec.l, CreateWavFilters(d), level);
        }

        /// <summary>
        /// Reconstructs wavelet coefficients
        /// </summary>
        /// <param name="m">Mode of reconstruction, approximation/detail</param>
        /// <param name="dec">The wavelet decomposition</param>
        /// <param name="f">The filter</param>
        /// <param name="level">The level of reconstruction</param>
        /// <returns></returns>
        public static double[] WRCoef(ReconstructionMode m, WDecomp dec, WavFilters f, int level)
        {
            return WRCoef(m, dec.c, dec.l, f, level);
        }

        /// <summary>
        /// Reconstructs wavelet coefficients
        /// </summary>
        /// <param name="m">Mode of reconstruction, approximation/detail</param>
        /// <param name="C">The c array of dwt decomposition</param>
        /// <param name="l">The l array of dwt decomposition</param>
        /// <param name="f">The filter</param>
        /// <param name="level">The level of reconstruction</param>
        /// <returns></returns>
        public static double[] WRCoef(ReconstructionMode m, double[] C, int[] l, WavFilters f, int level)
        {
            // Approximation allows level 0, which returns the approximation at full length without
            // upsampling; detail requires at least level 1.
            int minlevel = (m == ReconstructionMode.Approximation) ? 0 : 1;
            int ll = l.Length;
            // s is the number of detail blocks in the decomposition, the deepest level that can be
            // reconstructed.
            int s = ll - 2;
            int n = level;
            if (n < minlevel || n > s)
            {
                throw new Exception("Olla");
            }
            else
            {
                double[] rc = null;
                double[] RF = null;
                switch (m)
                {
                    case ReconstructionMode.Approximation:
                        rc = DWTSys.AppCoef(C, l, f.LowR, f.HighR, n);
                        if (n == 0)
                        {
                            return rc;
                        }
                        RF = f.LowR;
                        break;
                    case ReconstructionMode.Detail:
                        rc = DWTSys.DetCoef(C, l, n);
                        RF = f.HighR;
                        break;
                }
                // l[first] is the length of the next finer block, which the first upsample step is
                // cut to.
                int first = ll - n;
                rc = FilterSystemBase.UpsConv(rc, RF, l[first]);
                // Each further level is upsampled through the low-pass reconstruction filter,
                // finishing at l[ll - 1], the original length, once i reaches n.
                for (int i = 2; i <= n; i++)
                {
                    rc = FilterSystemBase.UpsConv(rc, f.LowR, l[first + i - 1]);
                }
                return rc;
            }
        }

        /// <summary>
        /// Computes the detail coefficients.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <param name="l">The l.</param>
        /// <param name="n">The n.</param>
        /// <returns></returns>
        private static double[] DetCoef(double[] c, int[] l, int n)
        {
            // The cumulative sums give where each block ends in c; a keeps the offsets of the
            // detail blocks, reversed so index 0 is the finest level.
            int[] sl = FilterSystemBase.CumSum(l);
            // The last two sums, which would run past the coefficient blocks into the
            // signal-length entry, are left out.
            int[] a = new int[sl.Length - 2];
            Array.Copy(sl, 0, a, 0, sl.Length - 2);
            Array.Reverse(a);

            int[] d = new int[l.Length - 2];
            Array.Copy(l, 1, d, 0, l.Length - 2);
            Array.Reverse(d);

            int[] e = new int[d.Length];
            for (int i = 0; i < d.Length; i++)
            {
                e[i] = d[i] + a[i];
            }
            // Level n's detail block runs from a[n-1] for d[n-1] samples.
            double[] detail = new double[e[n - 1] - a[n - 1]];
            Array.Copy(c, a[n - 1], detail, 0, e[n - 1] - a[n - 1]);
            return detail;
        }

        /// <summary>
        /// Computes the approximation coefficients.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <param name="l">The l.</param>
        /// <param name="LowR">The low R.</param>
        /// <param name="HighR">The high R.</param>
        /// <param name="n">The n.</param>
        /// <returns></returns>
        private static double[] AppCoef(double[] c, int[] l, double[] LowR, double[] HighR, int n)
        {
            int ll = l.Length;
            int s = ll - 2;
            if (n < 0 || n > s)
            {
                throw new Exception("Olla again");
            }
            else
            {
                double[] a = new double[l[0]];
                Array.Copy(c, a, l[0]);
                int first = ll + 1;
                // Works from the coarsest level toward level n, adding one detail block per step.
                for (int i = s; i >= n + 1; i--)
                {
                    double[] d;
                    d = DetCoef(c, l, i);
                    // Each step is cut to the length of the next finer block in l.
                    a = IDwt(a, d, LowR, HighR, l[first - i - 1]);
                }
                return a;
            }
        }

        /// <summary>
        /// Inverses discrete wavelet transform.
        /// </summary>
        /// <param name="a">The approximation vector.</param>
        /// <param name="d">The detail vector.</param>
        /// <param name="LowR">The low R.</param>
        /// <param name="HighR">The high R.</param>
        /// <param name="n">Maximum length of reconstruction.</param>
        /// <returns></returns>
        public static double[] IDwt(double[] a, double[] d, double[] LowR, double[] HighR, int n)
        {
            double[] c1 = FilterSystemBase.UpsConv(a, LowR, n);
            double[] d1 = FilterSystemBase.UpsConv(d, HighR, n);
            // Both upsampled results are cut to the same length n, so adding them element by
            // element covers the whole array.
            for (int i = 0; i < c1.Length; i++)
            {
                c1[i] += d1[i];
            }
            return c1;
        }

        /// <summary>
        /// Discrete wavelet transform.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="filter">The filter.</param>
        /// <returns></returns>
        public static WCoeffs Dwt(double[] data, WavFilters filter)
        {
            WCoeffs coeffs = new WCoeffs();
            coeffs.cA = DWTSys.Dwt(data, filter.LowD);
            coeffs.cD = DWTSys.Dwt(data, filter.HighD);
            return coeffs;
        }

        /// <summary>
        /// Convolutes the signal, then dyad downs with a rest component uneven.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="filter">The filter.</param>
        /// <returns></returns>
        private static double[] Dwt(double[] data, double[] filter)
        {
            int m = filter.Length - 1;
            int len_original = data.Length;
            // The signal is mirrored by 2m samples, where m = filter length - 1, so the
            // convolution has no zero-padded edge effects.
            data = DWTSys.Extend(data, 2 * m);
            double[] res = FilterSystemBase.Convolute(data, filter);

            double[] ret = new double[len_original + m];

            // Drops the first m samples of the full convolution and keeps len_original + m before
            // downsampling, e.g. 8 samples with a 4-tap filter keep 11 and downsample to 5.
            Array.Copy(res, m, ret, 0, len_original + m);

            return FilterSystemBase.DyadDown(ret, true);
        }

        /// <summary>
        /// Creates the wav filters.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns></returns>
        public static WavFilters CreateWavFilters(DigitalFilter filter)
        {
            return CreateWavFilters(filter.FilterData);
        }

        /// <summary>
        /// Creates the wav filters.
        /// </summary>
        /// <param name="scF">The sc F.</param>
        /// <returns></returns>
        public static WavFilters CreateWavFilters(double[] scF)
        {
            WavFilters wv = new WavFilters();

            double sqrt2 = Math.Sqrt(2.0);
            int len = scF.Length;
            wv.LowR = new double[len];
            double avg = 0.0;
            for (int i = 0; i < len; i++)
            {
                avg += scF[i];
            }
            for (int i = 0; i < len; i++)
            {
                // Scales the taps to sum to sqrt(2); a scaling filter that sums to zero gives a
                // division by zero.
                wv.LowR[i] = sqrt2 * scF[i] / avg;
            }

            wv.HighR = new double[len];
            // The high-pass reconstruction filter is the reversed low-pass with every odd index
            // negated.
            Array.Copy(wv.LowR, wv.HighR, len);
            Array.Reverse(wv.HighR);
            for (int i = 0; i < len; i++)
            {
                if (i % 2 != 0)
                {
                    wv.HighR[i] *= -1;
                }
            }
            // The decomposition filters are the time-reversed reconstruction filters.
            wv.LowD = new double[len];
            Array.Copy(wv.LowR, wv.LowD, len);
            Array.Reverse(wv.LowD);
            wv.HighD = new double[len];
            Array.Copy(wv.HighR, wv.HighD, len);
            Array.Reverse(wv.HighD);
            return wv;
        }

        /// <summary>
        /// Extends data with padding of zeros or data itself (mirrowed). Always half samples more at the start, than at the end.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="len">The len.</param>
        /// <returns></returns>
        public static double[] Extend(double[] data, int len)
        {
            return Extend(data, len, ExtensionMode.HalfpointSymmetric);
        }

        /// <summary>
        /// Extends the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="len">The len.</param>
        /// <param name="mode">The mode - halfpoint symmetric - mirrowed at halfpoints, zeropad - pads with zeropad.</param>
        /// <returns></returns>
        public static double[] Extend(double[] data, int len, ExtensionMode mode)
        {
            switch (mode)
            {
                case ExtensionMode.HalfpointSymmetric:
                    return HalfPointExtend(data, len);
                case ExtensionMode.Zeropad:
                    return ZeroPad(data, len);
                default:
                    return HalfPointExtend(data, len);
            }
        }

        /// <summary>
        /// Zeroes the pad.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="len">The len.</param>
        /// <returns></returns>
        private static double[] ZeroPad(double[] data, int len)
        {
            int lf = len / 2;
            // An odd len puts the extra sample at the end, e.g. 5 gives 2 before and 3 after.
            int lb = len / 2 + (len % 2);

            double[] result = new double[lf + data.Length + lb];
            Array.Copy(data, 0, result, lf, data.Length);

            return result;
        }

        /// <summary>
        /// Half points the extend.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="len">The len.</param>
        /// <returns></returns>
        private static double[] HalfPointExtend(double[] data, int len)
        {
            int lf = len / 2;
            int lb = len / 2 + (len % 2);

            double[] res1 = new double[lf];
            double[] res2 = new double[lb];

            // Mirroring copies whole samples from each end, so len/2 and len - len/2 may not
            // exceed the data length or Array.Copy throws.
            Array.Copy(data, res1, lf);
            Array.Reverse(res1);

            Array.Copy(data, data.Length - lb, res2, 0, lb);
            Array.Reverse(res2);

            double[] result = new double[lf + data.Length + lb];
            Array.Copy(res1, 0, result, 0, lf);
            Array.Copy(data, 0, result, lf, data.Length);
            Array.Copy(res2, 0, result, lf + data.Length, lb);

            return result;
        }
        #endregion

        #region Internal Objects

        /// <summary>
        /// Approximation and detail coefficients of one decomposition step.
        /// </summary>
        public class WCoeffs
        {
            public double[] cA;
            public double[] cD;
        }

        /// <summary>
        /// Wavelet decomposition: coefficients and their lengths.
        /// </summary>
        public struct WDecomp
        {
            public double[] c;
            public int[] l;
        }

        /// <summary>
        /// Decomposition and reconstruction filters.
        /// </summary>
        public struct WavFilters
        {
            public double[] LowD;
            public double[] HighD;
            public double[] LowR;
            public double[] HighR;
        }

        #endregion
    }
}
