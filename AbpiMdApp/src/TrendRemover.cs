/*
 * Subtracts from a series the straight line fitted to it over the sample index by least squares.
 */
using System.Collections.Generic;
using System.Linq;

namespace AbpiMdApp
{
    public static class TrendRemover
    {
        /// <summary>
        /// The series less its least-squares straight line, so a linear drift becomes zero; same length.
        /// </summary>
        public static List<double> RemoveTrend(List<double> data)
        {
            int n = data.Count;
            // Zero or one sample gives no line to fit; each value becomes 0.0, which also avoids
            // dividing by a zero variance.
            if (n < 2)
            {
                return data.Select(v => 0.0).ToList();
            }
            double meanX = (n - 1) / 2.0;
            double meanY = data.Average();
            double covariance = 0;
            double variance = 0;
            for (int i = 0; i < n; i++)
            {
                covariance += (i - meanX) * (data[i] - meanY);
                variance += (i - meanX) * (i - meanX);
            }
            // Example: [1, 3, 5] gives meanX 1, meanY 3, covariance 4, variance 2, slope 2, and
            // residuals 0, 0, 0.
            double slope = covariance / variance;
            return data.Select((v, i) => v - (meanY + slope * (i - meanX))).ToList();
        }
    }
}
