/*
 * Estimates magnetic variation at a position with a cubic polynomial in latitude and longitude.
 * Each coordinate is first built from its degree, minute and second fields, and the result is
 * rounded to one decimal.
 */
using System;

namespace DrareVia.Core.Calculator
{
    public class MagneticVariationAlaska : E6BCalculator
    {
        public override E6BConfiguration Calculate(E6BConfiguration e6bc)
        {
            double latitude = CoordinatesFromDegrees(e6bc.LatitudeDegree, e6bc.LatitudeMinute, e6bc.LatitudeSecond);
            double longitude = CoordinatesFromDegrees(e6bc.LongitudeDegree, e6bc.LongitudeMinute, e6bc.LongitudeSecond);

            // Terms run up to total degree three; at zero coordinates only the constant remains,
            // which gives 618.9.
            result.MagneticVariation = Math.Round(618.854
                + 2.76049 * latitude
                + 0.556206 * Math.Pow(latitude, 2d)
                - 0.00251582 * Math.Pow(latitude, 3d)
                - 12.7974 * longitude
                + 0.408161 * latitude * longitude
                + 0.000434097 * Math.Pow(latitude, 2d) * longitude
                - 0.00602173 * Math.Pow(longitude, 2d)
                - 0.00144712 * latitude * Math.Pow(longitude, 2d)
                + 0.000222521 * Math.Pow(longitude, 3d), 1);
            return result;
        }
    }
}
