/*
 * Builds synthetic pulse waves with known delays and checks the PWVMath helpers against values
 * that can be worked out by hand. Covered are delay medians and the rejection of unequal legs,
 * foot detection, the FenleNex and baPWV formulas, clamping and solving of arterial age, extreme
 * detection, and the Diff and Median extensions.
 */
using System;
using System.Linq;
using FENLENEX;
using TALBEZA;
using Xunit;

namespace AbpiMdApp.Tests
{
    public class PWVMathTests
    {
        /// <summary>
        /// A pulse every 50 samples: a straight upstroke of 10 samples from the foot (0) to the peak (100),
        /// then a straight fall back to the next foot. Feet are at the samples where (i - delay) % 50 == 0.
        /// </summary>
        internal static double[] Wave(int length, int delay)
        {
            return Enumerable.Range(0, length).Select(i =>
            {
                // The double modulo keeps s in 0..49 before the first delay; for i = 0 and delay
                // 25, (-25 % 50 + 50) % 50 = 25.
                int s = ((i - delay) % 50 + 50) % 50;
                // The wave rises by 10 per sample up to 100 at s = 10, then falls by 2.5 per
                // sample over 40 samples, reaching 0 again at s = 50.
                return s <= 10 ? 10.0 * s : 100.0 - (s - 10) * 2.5;
            }).ToArray();
        }

        [Fact]
        public void MinMedianDelaysAreTheLegDelaysHalved()
        {
            var result = PWVMath.GetMinMedianDelays(Wave(420, 25), Wave(420, 37), Wave(420, 39));

            // Left legs lag 12 samples and right legs 14: halved, 6 and 7.
            Assert.Equal(6.0, result.MinMeanMedian, 6);
            Assert.Equal(2.0 / 13.0, result.MinMedianOver1, 6);
        }

        [Fact]
        public void LegsTooFarApartAreRejected()
        {
            // The leg delays here differ by 10 and 22 samples from the arm, a gap of 12 samples,
            // which must throw.
            Assert.Throws<Exceptions.LeftRightLegDifferenceTooGreatException>(
                () => PWVMath.GetMinMedianDelays(Wave(420, 25), Wave(420, 35), Wave(420, 47)));
        }

        [Fact]
        public void FootIsFoundAtItsOwnSample()
        {
            // Feet at 13, 63, 113, ...; the tangent of the straight upstroke meets the foot level there.
            var feet = PWVMath.ExtrapolateDiffsAtLocalMin(Wave(300, 13));

            Assert.NotEmpty(feet);
            Assert.All(feet, x => Assert.Equal(0.0, (x - 13) % 50, 6));
            Assert.All(PWVMath.ExtrapolateDiffsAtY(Wave(300, 13), 0), x => Assert.Equal(0.0, (x - 13) % 50, 6));
        }

        [Fact]
        public void FormulasGiveTheValuesWorkedOutByHand()
        {
            // The 0.2 below is 1 over the mean of 4 and 6, the same relation that gives 2/13 from
            // 6 and 7 above; MinMedianOverH is 170 × 0.2 = 34.
            var medians = new PWVMath.MedianResults(4, 6);

            // 13.2083 - 147.8128 * 0.2 + 1.3335 * 0.2 * 170 - 0.0779 * 170
            Assert.Equal(15.74174, PWVMath.GetFenleNex(medians, 170), 5);
            Assert.Equal(34.0, medians.MinMedianOverH, 6);
            // (0.593 * 170 + 14.37) / 10
            Assert.Equal(11.518, PWVMath.GetbaPWV(10, 170), 6);
        }

        [Fact]
        public void ArterialAgeIsClampedOrSolved()
        {
            // A null input gives NaN, values below the fitted range clamp to 19.99, and values
            // above it clamp to 100.01.
            Assert.True(double.IsNaN(PWVMath.GetArterialAge(null)));
            Assert.Equal(19.99, PWVMath.GetArterialAge(5.0));
            Assert.Equal(100.01, PWVMath.GetArterialAge(17.0));
            // 0.00119643 * 50^2 - 0.01678571 * 50 + 5.73258929
            Assert.Equal(50.0, PWVMath.GetArterialAge(7.88437879), 4);
        }

        [Fact]
        public void DetectExtremesFindsPeaksAndTroughs()
        {
            var result = PWVMath.DetectExtremes(new double[] { 0, 5, 0, 5, 0, 2 }, 6, 1.0);

            // The closing 2 at the end of the series is not counted as a maximum; only the two
            // inner peaks are.
            Assert.Equal(new[] { 1, 3 }, result.Maximums.Select(e => e.Index));
            Assert.Equal(new[] { 2, 4 }, result.Minimums.Select(e => e.Index));
            Assert.All(result.Maximums, e => Assert.Equal(5.0, e.Value));
        }

        [Fact]
        public void DiffAndMedianRefuseTooLittleData()
        {
            // Assert.Throws needs the exact type, so a null or one-element array must throw a
            // plain Exception, not a subclass.
            Assert.Throws<Exception>(() => ((double[])null).Diff());
            Assert.Throws<Exception>(() => new[] { 1.0 }.Diff());
            Assert.Throws<Exception>(() => ((double[])null).Median());
            Assert.Throws<Exception>(() => new[] { 1.0 }.Median());
            // Diff keeps the length and gives 0 for the first element; Median of an even count
            // averages the middle two of 1, 2, 3, 4, giving 2.5.
            Assert.Equal(new[] { 0.0, 2.0, -1.0 }, new[] { 1.0, 3.0, 2.0 }.Diff());
            Assert.Equal(2.5, new[] { 4.0, 1.0, 3.0, 2.0 }.Median());
        }
    }
}
