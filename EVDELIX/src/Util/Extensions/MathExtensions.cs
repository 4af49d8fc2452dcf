using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace EVDELIX.Util.Extensions
{
    internal static class MathExtensions
    {
        /// <summary>
        /// An empty sequence returns 0 here, but the range overload with start == end computes 0/0
        /// and returns NaN.
        /// </summary>
        public static double Mean(this IEnumerable<double> values)
        {
            if (values.Count() == 0)
                return 0;
            return Mean(values, 0, values.Count());
        }

        /// <summary>
        /// The range is half-open [start, end). ElementAt re-walks non-list sequences, so the cost
        /// can grow quadratically.
        /// </summary>
        public static double Mean(this IEnumerable<double> values, int start, int end)
        {
            double ret = 0;
            for (int i = start; i < end; i++)
            {
                ret += values.ElementAt(i);
            }

            return ret / (end - start);
        }

        /// <summary>
        /// An empty sequence gives NaN here: the mean is 0, n is 0 and 0/0 is NaN.
        /// </summary>
        public static double Variance(this IEnumerable<double> values)
        {
            return Variance(values, Mean(values), 0, values.Count());
        }

        public static double Variance(this IEnumerable<double> values, double mean)
        {
            return Variance(values, mean, 0, values.Count());
        }

        public static double Variance(this IEnumerable<double> values, double mean, int start, int end)
        {
            double ret = 0;
            for (int i = start; i < end; i++)
            {
                ret += Math.Pow(values.ElementAt(i) - mean, 2);
            }

            // The divisor is the count of the range, wherever it starts. Example: values 2 and 4
            // with mean 3 give a sum of 2 and a variance of 1, at range 0..2 as at range 1..3.
            int n = end - start;

            return ret / n;
        }

        public static double StandardDeviation(this IEnumerable<double> values)
        {
            // The range overload uses the Variance rules, so it divides by the range's count.
            if (values.Count() == 0)
                return 0;
            return StandardDeviation(values, 0, values.Count());
        }

        public static double StandardDeviation(this IEnumerable<double> values, int start, int end)
        {
            double mean = values.Mean(start, end);
            double variance = values.Variance(mean, start, end);
            return Math.Sqrt(variance);
        }
    }
}
