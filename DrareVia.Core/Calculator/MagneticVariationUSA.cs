/*
 * Estimates magnetic variation at a position with a cubic polynomial in latitude and longitude.
 * Each coordinate is first built from its degree, minute and second fields, and the result is
 * rounded to one decimal.
 */
using System;

namespace DrareVia.Core.Calculator
{
    public class MagneticVariationUSA : E6BCalculator
    {
        public override E6BConfiguration Calculate(E6BConfiguration e6bc)
        {
            double latitude = CoordinatesFromDegrees(e6bc.LatitudeDegree, e6bc.LatitudeMinute, e6bc.LatitudeSecond);
            double longitude = CoordinatesFromDegrees(e6bc.LongitudeDegree, e6bc.LongitudeMinute, e6bc.LongitudeSecond);

            // Terms run up to total degree three; at zero coordinates only the constant remains,
            // which gives -65.7.
            result.MagneticVariation = Math.Round(-65.6811
                + 0.99 * latitude
                + 0.0128899 * Math.Pow(latitude, 2d)
                - 9.05928e-05 * Math.Pow(latitude, 3d)
                + 2.87622 * longitude
                - 0.0116268 * latitude * longitude
                - 6.03925e-06 * Math.Pow(latitude, 2d) * longitude
                - 0.0389806 * Math.Pow(longitude, 2d)
                - 4.03488e-05 * latitude * Math.Pow(longitude, 2d)
                + 0.000168556 * Math.Pow(longitude, 3d), 1);
            return result;
        }
    }
}
