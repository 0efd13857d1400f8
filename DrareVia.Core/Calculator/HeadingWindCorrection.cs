/*
 * Solves the wind triangle for heading, ground speed and wind correction angle from course, true
 * airspeed and wind, with all angles in degrees. Angles are converted to radians, the heading is
 * kept within one turn, and each result is rounded to a whole unit.
 */
using System;

namespace DrareVia.Core.Calculator
{
    public class HeadingWindCorrection : E6BCalculator
    {
        private const double DegreesToRadians = Math.PI / 180d;
        private const double RadiansToDegrees = 180d / Math.PI;
        private const double FullCircle = 2d * Math.PI;

        public override E6BConfiguration Calculate(E6BConfiguration e6bc)
        {
            double course = DegreesToRadians * e6bc.Course;
            double windDirection = DegreesToRadians * e6bc.WindDirection;
            // Sine of the drift angle. Example: course 0 with wind from 90 at 20 and airspeed 100
            // gives 0.2, which leads to heading 12, ground speed 98 and correction 12.
            double sineRatio = e6bc.WindSpeed / e6bc.Airspeed * Math.Sin(windDirection - course);
            if (Math.Abs(sineRatio) > 1d)
            {
                e6bc.Heading = 0d;
            }

            double heading = course + Math.Asin(sineRatio);
            if (heading < 0d)
            {
                heading += FullCircle;
            }
            if (heading > FullCircle)
            {
                heading -= FullCircle;
            }

            result.Heading = Math.Round(RadiansToDegrees * heading);
            result.GroundSpeed = Math.Round(e6bc.Airspeed * Math.Sqrt(1d - Math.Pow(sineRatio, 2d)) - e6bc.WindSpeed * Math.Cos(windDirection - course));

            double correction = Math.Atan2(e6bc.WindSpeed * Math.Sin(heading - windDirection), e6bc.Airspeed - e6bc.WindSpeed * Math.Cos(heading - windDirection));
            result.WindCorrection = Math.Round(RadiansToDegrees * -correction);
            return result;
        }
    }
}
