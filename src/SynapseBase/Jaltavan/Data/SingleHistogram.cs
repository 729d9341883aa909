using System;

namespace Jaltavan.Data
{
    /// <summary>
    /// Histogram of one feature: the range from the smallest to the largest value is cut into bins
    /// of equal width. NaN values are not counted.
    /// </summary>
    public class SingleHistogram
    {
        private double[] boundaries;
        private int[] counts;

        public SingleHistogram(int bins, double[] data)
        {
            double min = double.PositiveInfinity, max = double.NegativeInfinity;
            foreach (double d in data)
            {
                if (double.IsNaN(d))
                    continue;
                if (d < min) min = d;
                if (d > max) max = d;
            }
            if (min > max)
                min = max = 0;
            boundaries = new double[bins + 1];
            for (int i = 0; i <= bins; i++)
                boundaries[i] = min + (max - min) * i / bins;
            counts = new int[bins];
            foreach (double d in data)
                if (!double.IsNaN(d))
                    counts[FindBin(d)]++;
        }

        public int NumBins
        {
            get { return counts.Length; }
        }

        /// <summary>
        /// The NumBins + 1 edges of the bins, from the smallest value to the largest.
        /// </summary>
        public double[] BinBoundaries
        {
            get { return boundaries; }
        }

        public int[] Counts
        {
            get { return counts; }
        }

        /// <summary>
        /// The bin a value falls in. Values outside the range go to the first or last bin, and the
        /// largest value goes to the last bin.
        /// </summary>
        public int FindBin(double value)
        {
            double width = boundaries[counts.Length] - boundaries[0];
            if (width <= 0)
                return 0;
            int bin = (int)((value - boundaries[0]) / width * counts.Length);
            return System.Math.Max(0, System.Math.Min(counts.Length - 1, bin));
        }

        public int Count(int bin)
        {
            return counts[bin];
        }

        public int NumNonZeroBins()
        {
            int n = 0;
            foreach (int c in counts)
                if (c > 0)
                    n++;
            return n;
        }

        /// <summary>
        /// Sum of count times bin width over all bins.
        /// </summary>
        public double GetHistogramArea()
        {
            double area = 0;
            for (int i = 0; i < counts.Length; i++)
                area += counts[i] * (boundaries[i + 1] - boundaries[i]);
            return area;
        }
    }
}
