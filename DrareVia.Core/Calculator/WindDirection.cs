/*
 * Finds the direction the wind blows from, in whole degrees. It is the angle of the air vector
 * minus the ground vector, measured from the course with Atan2 and kept within one turn.
 */
using System;

namespace DrareVia.Core.Calculator
{
    public class WindDirection : E6BCalculator
    {
        private const double RadiansToDegrees = 180d / Math.PI;
        private const double FullCircle = 2d * Math.PI;

        public override E6BConfiguration Calculate(E6BConfiguration e6bc)
        {
            double course = ConvertToRadians(e6bc.Course);
            double heading = ConvertToRadians(e6bc.Heading);
            double airspeed = e6bc.Airspeed;
            double groundSpeed = e6bc.GroundSpeed;

            // Example: course 0, heading 11.54, airspeed 100 and ground speed 97.98 give Atan2(20,
            // 0), which is 90.
            result.WindDirection = course + Math.Atan2(airspeed * Math.Sin(heading - course), airspeed * Math.Cos(heading - course) - groundSpeed);
            if (result.WindDirection < 0d)
            {
                result.WindDirection = result.WindDirection + FullCircle;
            }
            if (result.WindDirection > FullCircle)
            {
                result.WindDirection = result.WindDirection - FullCircle;
            }

            result.WindDirection = Math.Round(RadiansToDegrees * result.WindDirection);
            return result;
        }
    }
}
