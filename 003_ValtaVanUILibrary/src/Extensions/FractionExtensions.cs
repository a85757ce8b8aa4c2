/*
 * Formats a double as a whole number plus a common fraction. It matches the part after the decimal
 * point, rounded to three places, against a fraction table, and falls back to plain number text
 * when nothing matches.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using System;
namespace ValtaVan.UILibrary.Extensions
{
    internal static class FractionExtensions
    {
        public static string ToFraction(this double num)
        {
            var rounded = Math.Round(num, 3);

            // Clean keeps the text from the decimal point on, so 2.5 gives 0.5. A value whose
            // invariant text has no point, such as 3, gets 0.
            double decimalNumber = rounded.ToString(CultureInfo.InvariantCulture).Contains('.') ? Clean(rounded) : 0;
            var wholeNumber = Math.Truncate(rounded);

            var fraction = Fractions.FirstOrDefault(p => Math.Round(p.Value, 3) == decimalNumber);

            // With no match, FirstOrDefault yields a default pair whose Key is null. So 2.5 finds
            // 1/2 and returns "2 1/2", while 1.23 finds nothing and returns num's own text.
            if (fraction.Key != null)
            {
                if (wholeNumber != 0)
                    return $"{wholeNumber} {fraction.Key}";
                else
                    return fraction.Key;
            }
            else
                return decimalNumber != 0 ? num.ToString() : wholeNumber.ToString();
        }

        private static double Clean(double num)
        {
            string str = num.ToString(CultureInfo.InvariantCulture);
            string decimals = str.Substring(str.IndexOf('.'));
            return double.Parse(decimals, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Table values are compared after rounding to three places, so an input of 0.7142857
        /// rounds to 0.714 and matches 5/7.
        /// </summary>
        public static IReadOnlyDictionary<string, double> Fractions = new Dictionary<string, double>
        {
            { "1/10", 0.1 },
            { "3/10", 0.3 },
            { "7/10", 0.7 },
            { "9/10", 0.9},
            { "1/9", 0.11111},
            { "2/9", 0.22222},
            { "4/9", 0.44444},
            { "5/9", 0.55555},
            { "7/9", 0.77778},
            { "8/9", 0.88889},
            { "1/8", 0.125},
            { "3/8", 0.375 },
            { "5/8", 0.625 },
            { "7/8", 0.875},
            { "1/7", 0.14286},
            { "2/7", 0.28571},
            { "3/7", 0.42857},
            { "4/7", 0.57143},
            { "5/7", 0.71428},
            { "6/7", 0.85714},
            { "1/6", 0.16667 },
            { "5/6", 0.83333 },
            { "1/5", 0.2 },
            { "2/5", 0.4 },
            { "3/5", 0.6 },
            { "4/5", 0.8 },
            { "1/4", 0.25 },
            { "3/4", 0.75 },
            { "1/3", 0.33333 },
            { "2/3", 0.66667 },
            { "1/2", 0.50 },
        };
    }
}
