/*
 * Estimates magnetic variation with a quadratic fit in latitude and longitude, each built from its
 * degree, minute and second fields, rounded to one decimal.
 */
using System;

namespace DrareVia.Core.Calculator
{
    public class MagneticVariationEurope : E6BCalculator
    {
        public override E6BConfiguration Calculate(E6BConfiguration e6bc)
        {
            double latitude = CoordinatesFromDegrees(e6bc.LatitudeDegree, e6bc.LatitudeMinute, e6bc.LatitudeSecond);
            double longitude = CoordinatesFromDegrees(e6bc.LongitudeDegree, e6bc.LongitudeMinute, e6bc.LongitudeSecond);

            // Latitude appears only multiplied by longitude, so zero longitude yields 10.5 at any
            // latitude.
            result.MagneticVariation = Math.Round(10.4768771667158
                - 0.507385322418858 * longitude
                + 0.00753170031703826 * Math.Pow(longitude, 2d)
                - 0.0154348808069955 * latitude * longitude, 1);
            return result;
        }
    }
}
