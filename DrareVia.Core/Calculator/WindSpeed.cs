/*
 * Finds wind speed as the length of the air vector minus the ground vector, using the half-angle
 * form of the law of cosines, and rounds it. Equal speeds on equal heading and course give zero.
 */
using System;

namespace DrareVia.Core.Calculator
{
    public class WindSpeed : E6BCalculator
    {
        public override E6BConfiguration Calculate(E6BConfiguration e6bc)
        {
            double course = ConvertToRadians(e6bc.Course);
            double heading = ConvertToRadians(e6bc.Heading);
            double airspeed = e6bc.Airspeed;
            double groundSpeed = e6bc.GroundSpeed;

            result.WindSpeed = Math.Round(Math.Sqrt(Math.Pow(airspeed - groundSpeed, 2d) + 4d * airspeed * groundSpeed * Math.Pow(Math.Sin((heading - course) / 2d), 2d)));
            return result;
        }
    }
}
