using System;
using System.Collections.Generic;
using System.Linq;

namespace TALBEZA
{
    public class ExtremesResult
    {
        public List<Extreme> Extremes { get; set; } = new List<Extreme>();
        public List<Extreme> Minimums { get => Extremes.Where(e => e.Type == ExtremeType.Min).ToList(); }
        public List<Extreme> Maximums { get => Extremes.Where(e => e.Type == ExtremeType.Max).ToList(); }
    }

    public class Extreme
    {
        public int Index { get; set; }
        public double Value { get; set; }
        public ExtremeType Type { get; set; }
    }

	public enum ExtremeType { Min, Max }

	public static class Extensions
	{
        /// <summary>
        /// Output has the same length as the input, and its first element is always 0.
        /// </summary>
        public static IEnumerable<double> Diff(this IEnumerable<double> data)
		{
			if(data == null)
				throw new Exception("The enumerable cannot be null.");

			if (data.Count() < 2)
				throw new Exception("The count must be greater than 2 to diff.");

			List<double> list = data.ToList();

			return list.Select((e,i)=> i==0 ? 0.0d : e - list[i-1]);
		}

		public static IEnumerable<double> CheckGreaterThan(this IEnumerable<double> data, IEnumerable<double> filterArray)
		{
			var k = 0;

			return data.Where(e =>{

				// Each item is compared with the next unused threshold, which is used up only when
				// the item meets it; once none are left, every remaining item is dropped.
				if(k >= filterArray.Count())
					return false;

				var result = e >= filterArray.ToArray()[k];

				if(result)
					k++;

				return result;
			});
		}
		
        public static double SDev(this IEnumerable<double> Data)
		{
			if(Data == null)
				throw new Exception ("The enumerable cannot be null.");

			if(Data.Count() < 2)
				throw new Exception ("The count must be greater or equal than 2 to get sdev.");

			double AverageValue = Data.Average();
			return Math.Sqrt(Data.Select(e => (e - AverageValue) * (e - AverageValue)).Sum() / (Data.Count() - 1));
		}

		public static double Median<T>(this IEnumerable<T> source)
		{
			if(source == null)
				throw new Exception ("The enumerable cannot be null.");

			int count = source.Count();

			if(count < 2)
				throw new Exception("The count must be greater than 2 to get median.");

			source = source.OrderBy(n => n);

			var middleIndex = count / 2;

			if(count % 2 == 0)
				return (Convert.ToDouble(source.ElementAt(middleIndex-1)) + Convert.ToDouble(source.ElementAt(middleIndex))) / 2.0;
			else
				return Convert.ToDouble(source.ElementAt(middleIndex));
		}
	}

	public static class PWVMath
	{
		/// <summary>
		/// This function detects the local minimum and maximum values over an array
		/// </summary>
		/// <param name="data">The data for the local minimum detection.</param>
		/// <param name="length">The length of the array.</param>
		/// <param name="delta">The difference between data and min.</param>
		/// <returns>An ExtremesResult storing the index and value for each local extreme.</returns>
		public static ExtremesResult DetectExtremes(double[] data, int length, double delta = 0.0d)
		{
			ExtremesResult ExtremesResult = new ExtremesResult();

			double min = double.MaxValue; //highest value for min value
			double max = double.MinValue; //lowest value for max value
			int minpos = -1; int maxpos = -1; //current positions for min and max (-1 if none found)
			int minFound = 0;//number of local min found
			int maxFound = 0;
			bool lookingForMax = true;
			// Stops recording once 100 maximums or 100 minimums are found; the scan still runs to
			// the end but adds nothing more of that type.
			int MaxMaximumLength = 100;
			for (int i = 0; i < length; i++) //for all values in the array
			{
				//search for maximums
				if (data[i] > max) //an higher value was found
				{
					max = data[i];
					maxpos = i;
				}

				//search for minimums
				if (data[i] < min) //a lower value was found
				{
					min = data[i];
					minpos = i;
				}

				if (lookingForMax) //searching for a maximum point, after curve becomes ascending
				{
					// A peak counts only once the signal falls more than delta below it, so
					// ripples no larger than delta are ignored.
					if (data[i] < max - delta && maxFound < MaxMaximumLength) //value has dropped below highest point, next is min
					{
						ExtremesResult.Extremes.Add(new Extreme { Index = maxpos, Value = max, Type = ExtremeType.Max});
						maxFound++;

						// Restarts the minimum search from the current sample so that a trough is
						// looked for only after this peak.
						min = data[i];
						minpos = i;
						lookingForMax = false;//set searching for min flag
					}
				}

				else //searching for a minimum point, after curve becomes descending
				{
					if (data[i] > min + delta && minFound < MaxMaximumLength) //value has surpassed lowest value, next is max
					{
						minFound++;
						ExtremesResult.Extremes.Add(new Extreme { Index = minpos, Value = min, Type = ExtremeType.Min});

						max = data[i];
						maxpos = i;
						lookingForMax = true; //set searching for max flag
					}
				}
			}

			return ExtremesResult;
		}

		public static double[] ExtrapolateDiffsAtY(double[] data, double AtY)
		{
			// The scan runs on the reversed signal, so each wave's foot is found coming back from
			// its peak; the threshold is 1.8 standard deviations of the whole signal, and the last
			// reversed sample is never visited.
			var ResultR = DetectExtremes(data.Reverse().ToArray(), (data.Length-1), 1.8 *  DStd(data, data.Length));

			ResultR.Extremes.ForEach(e =>{

				// Maps a reversed index r back to forward order as Length - 1 - r; for a 10-sample
				// array, r = 0 becomes 9.
				e.Index = data.Length - 1 - e.Index;
			});

			// Restores forward order so that minimums and maximums read from earliest to latest.
			ResultR.Extremes.Reverse();

			var First = false;

			// When the first peak comes before the first foot, that peak has no preceding minimum
			// and is skipped, so minimum k pairs with maximum k+1.
			if(ResultR.Minimums.First().Index > ResultR.Maximums.First().Index)
				First = true;

			int count = Math.Min(ResultR.Minimums.Count(), First ? ResultR.Maximums.Count()-1 : ResultR.Maximums.Count());
			var results = new List<double>();

			for(int k = 0; k < count; k++)
			{
				var iMin = ResultR.Minimums.ElementAt(k).Index;

				var iRange = (First ? ResultR.Maximums.ElementAt(k+1).Index :ResultR.Maximums.ElementAt(k).Index) - ResultR.Minimums.ElementAt(k).Index; 

				// Takes the upstroke from the foot up to the following peak; Take ignores any part
				// that runs past the end of the data.
				var firstRange = data.Skip(ResultR.Minimums[k].Index).Take(iRange).ToList();

				// Diff puts 0 at position 0 and needs at least two samples, so an upstroke shorter
				// than two samples throws.
				var Diffs = firstRange.Diff().ToList();

				var maxDiff = Diffs.Max();

				var minIndex = Diffs.IndexOf(maxDiff) + iMin;

				var VMin = firstRange[Diffs.IndexOf(maxDiff)];

				// Intercept of the tangent at the steepest point, written as y = maxDiff * x + fa;
				// with slope 2 through (50, 10), fa = 10 - 100 = -90.
				var fa = VMin - maxDiff * minIndex;

				// Where the tangent reaches AtY; with AtY = 0 and the numbers above, X = 45. A
				// zero slope divides by zero.
				var X = (AtY - fa) / maxDiff;


				results.Add(X);

			}

			return results.ToArray();
		}

		public static double[] ExtrapolateDiffsAtLocalMin(double[] data)
		{
			var ResultR = DetectExtremes(data.Reverse().ToArray(), (data.Length-1), 1.8 *  DStd(data, data.Length));

			ResultR.Extremes.ForEach(e =>{

				e.Index = data.Length - 1 - e.Index;
			});

			ResultR.Extremes.Reverse();

			var First = false;

			if(ResultR.Minimums.First().Index > ResultR.Maximums.First().Index)
				First = true;

			int count = Math.Min(ResultR.Minimums.Count(), First ? ResultR.Maximums.Count()-1 : ResultR.Maximums.Count());
			var results = new List<double>();

			for(int k = 0; k < count; k++)
			{
				var iMin = ResultR.Minimums.ElementAt(k).Index;

				var iRange = (First ? ResultR.Maximums.ElementAt(k+1).Index :ResultR.Maximums.ElementAt(k).Index) - ResultR.Minimums.ElementAt(k).Index; 

				var firstRange = data.Skip(ResultR.Minimums[k].Index).Take(iRange).ToList();

				var Diffs = firstRange.Diff().ToList();

				var maxDiff = Diffs.Max();

				var minIndex = Diffs.IndexOf(maxDiff) + iMin;

				var VMin = firstRange[Diffs.IndexOf(maxDiff)];

				// Same tangent as the method above, but it is cut at the height of the wave's own
				// minimum rather than at a fixed level, giving an intersecting-tangent foot.
				var vi = data.ElementAt(ResultR.Minimums[k].Index);

				var fa = VMin - maxDiff * minIndex;

				var X = (vi - fa) / maxDiff;


				results.Add(X);

			}

			return results.ToArray();
		}

		/// <summary>
		/// Finds the median of the time the signal takes to travel from the upper limb to the lower limbs by calculating the crossings of each waveform.
		/// </summary>
		/// <param name="Arm">Upper limb data.</param>
		/// <param name="LeftLeg">Left Lower limb data.</param>
		/// <param name="RightLeg">Right Lower limb data.</param>
		/// <returns>The MedianResults.</returns>
		public static MedianResults GetMinMedianDelays(double[] Arm, double[] LeftLeg, double[] RightLeg)
		{
			var RawArmCrossing = ExtrapolateDiffsAtLocalMin(Arm);
			var LeftLegCrossing = ExtrapolateDiffsAtLocalMin(LeftLeg);
			var RightLegCrossing = ExtrapolateDiffsAtLocalMin(RightLeg);

			/* Final operation */

			int LeftArrSize = Math.Min(RawArmCrossing.Count(), LeftLegCrossing.Count());
			var Left = new List<double>();

			for (int i = 0; i < LeftArrSize; i++)
			{
				try
				{
					// Pairs each arm foot with the first left-leg foot that comes later; when none
					// exists First throws and the catch ends the loop.
					var closestNum = LeftLegCrossing.First(e => e > RawArmCrossing[i]);
					var closestIndex = LeftLegCrossing.ToList().IndexOf(closestNum);

					Left.Add(closestNum - RawArmCrossing[i]);

					// Stops once the last leg foot is used, because any later arm foot would have
					// nothing after it to pair with.
					if (closestIndex == LeftLegCrossing.Count() - 1)
						break;
				}
				catch
				{
					break;
				}
			}

			int RightArrSize = Math.Min(RawArmCrossing.Count(), RightLegCrossing.Count());
			var Right = new List<double>();

			for (int i = 0; i < RightArrSize; i++)
			{
				try
				{
					Right.Add(RightLegCrossing.First(e => e > RawArmCrossing[i]) - RawArmCrossing[i]);

					if (RightLegCrossing.ToList().FindIndex(e => e > RawArmCrossing[i]) == RightLegCrossing.Count() - 1)
						break;
				}
				catch
				{
					break;
				}

			}

			// Each median is halved before the limbs are compared and returned; Median throws when
			// fewer than two delays were paired.
			var LeftMedian = Left.Median() / 2;
			var RightMedian = Right.Median() / 2;

			// Rejects the measurement when the halved left and right delays differ by 5 or more
			// units.
			if (Math.Abs(LeftMedian - RightMedian) >= 5)
				throw new FENLENEX.Exceptions.LeftRightLegDifferenceTooGreatException();

			return new MedianResults(LeftMedian, RightMedian);
		}

		/// <summary>
		/// Gets the delay between arrival of the signal to both legs.
		/// </summary>
		/// <param name="Arm">Upper limb data.</param>
		/// <param name="LeftLeg">Left Lower limb data.</param>
		/// <param name="RightLeg">Right Lower limb data.</param>
		/// <returns>The average delay.</returns>
		public static double GetAverageDelay(double[] Arm, double[] LeftLeg, double[] RightLeg)
		{
			var ArmCrossing = ExtrapolateDiffsAtY(Arm, 0);
			var LeftLegCrossing = ExtrapolateDiffsAtY(LeftLeg, 0);
			var RightLegCrossing = ExtrapolateDiffsAtY(RightLeg, 0);

			/* Final operation */

			int LeftArrSize = Math.Min(ArmCrossing.Count(), LeftLegCrossing.Count());
			var Left = new List<double>();

			for (int i = 0; i < LeftArrSize; i++)
			{
				try
				{
					// Same pairing as in GetMinMedianDelays, but the feet here are found where the
					// tangent crosses zero.
					var closestNum = LeftLegCrossing.First(e => e > ArmCrossing[i]);
					var closestIndex = LeftLegCrossing.ToList().IndexOf(closestNum);

					Left.Add(closestNum - ArmCrossing[i]);

					if (closestIndex == LeftLegCrossing.Count() - 1)
						break;
				}
				catch
				{
					break;
				}
			}

            int RightArrSize = Math.Min(ArmCrossing.Count(), RightLegCrossing.Count());
			var Right = new List<double>();

			for (int i = 0; i < RightArrSize; i++)
			{
				try
				{
					Right.Add(RightLegCrossing.First(e => e > ArmCrossing[i]) - ArmCrossing[i]);

					if (RightLegCrossing.ToList().FindIndex(e => e > ArmCrossing[i]) == RightLegCrossing.Count() - 1)
						break;
				}
				catch
				{
					break;
				}

			}

			// Average throws if either side paired no delays.
			return Math.Min(Left.Average(), Right.Average());
		}

		public static double DStd(double[] data, int length)
		{
			//get average of data
			double AverageValue = DMean(data, length);

			double variance = 0;

			for(int i = 0; i < length; i++)
			{
				variance += Math.Pow(data[i] - AverageValue, 2);
			}

			// Sample standard deviation with n - 1; a length of 1 divides by zero.
			variance /= (length - 1);

			return Math.Pow(variance, 0.5);
		}

		public static double DMean(double[] data, int length)
		{
			double Sum = 0;

			for(int i = 0; i < length; i++)
			{
				Sum += data[i];
			}

			return Sum / length;
		}

		public static double GetFenleNex_old(double Delay, double Age, double Height, double PWVDistance)
		{
			double a = 2.49216777025;
			double b = 0.430067447742;
			double d = 0.0128438862424;
			double e = 0.0297063263798;
			double f = 0.00756355166691;

			double g = b * Delay;
			double h = d * Age;
			double i = e * Height;
			double j = f * PWVDistance;

			return a - g + h + i + j;
		}

        public class MedianResults
        {
            public MedianResults(double LeftMedianDelay, double RightMedianDelay)
            {
                this.LeftMedianDelay = LeftMedianDelay;
                this.RightMedianDelay = RightMedianDelay;
            }

            private double LeftMedianDelay { get; set; }
            private double RightMedianDelay { get; set; }
            public double PatientHeight { get; set; }

            public double MinMeanMedian => Math.Min(LeftMedianDelay, RightMedianDelay);
            /// <summary>
            /// Reciprocal of the mean of the two delays: 2 / (L + R); for L = 4 and R = 6 this
            /// gives 0.2.
            /// </summary>
            public double MinMedianOver1 => 2.0 / (LeftMedianDelay + RightMedianDelay);
            public double MinMedianOverH => MinMedianOver1 * PatientHeight;
        }

        public static double GetFenleNex(MedianResults medianResults, double Height)
		{
			// Sets PatientHeight on the given object, so MinMedianOverH changes for anyone else
			// holding this instance.
			medianResults.PatientHeight = Height;

			double a = 13.2083;

			double b = -147.8128;
			double i = 1.3335;
			double f = -0.0779;

			double h = b * medianResults.MinMedianOver1;
			double miho = i * medianResults.MinMedianOverH;
			double fh = f * Height;

			return a + h + miho + fh;
		}

		/// <summary>
		/// Gets the arterial age using the carotid-femoral velocity.
		/// </summary>
		/// <returns>The arterial age.</returns>
		/// <param name="cfPWV">Carotid femoral velocity</param>
		public static double GetArterialAge(double? cfPWV)
		{
			if (cfPWV == null)
				return Double.NaN;

			double a = 0.00119643;
			double b = -0.01678571;
			double c = 5.73258929;

			// Outside 5.87 to 16 the result is clamped to 19.99 or 100.01 instead of solving the
			// quadratic.
			if (cfPWV < 5.87)
				return 19.99;

			if (cfPWV > 16)
				return 100.01;

			// Positive root of a*age^2 + b*age + c = cfPWV.
			return ((-b + Math.Sqrt(b * b - 4 * a * (c - cfPWV.Value))) / (2 * a));
		}

		public static double GetbaPWV(double Delay, double Height)
		{
			// Path length grows linearly with height; dividing it by the delay gives the velocity.
			return (0.593 * Height + 14.37) / Delay;
		}
	}
}
