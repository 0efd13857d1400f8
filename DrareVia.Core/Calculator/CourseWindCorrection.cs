/*
 * Works out course, ground speed and wind correction angle from heading, airspeed, wind direction
 * and wind speed. It computes in radians and stores rounded degrees and speed in the inherited
 * result.
 */
using System;

namespace DrareVia.Core.Calculator
{
    public class CourseWindCorrection : E6BCalculator
    {
        public override E6BConfiguration Calculate(E6BConfiguration e6bc)
        {
            var windDirection = ConvertToRadians(e6bc.WindDirection);
            var heading = ConvertToRadians(e6bc.Heading);

            // The wind correction angle comes from the wind's crosswind and headwind parts. With
            // the wind straight on the nose the sine is 0, so the angle is 0.
            var wca = Math.Atan2(
                e6bc.WindSpeed * Math.Sin(heading - windDirection),
                e6bc.Airspeed - e6bc.WindSpeed * Math.Cos(heading - windDirection));

            var course = heading + wca;
            var pi2 = 2 * Math.PI;

            // The course is wrapped into one turn, so a heading of 5 degrees with a -11 degree
            // correction gives 354.
            while (course > pi2)
            {
                course -= pi2;
            }
            while (course < 0)
            {
                course += pi2;
            }

            result.Course = Math.Round(
                (180 / Math.PI) * course);

            // Law of cosines on the wind triangle. With the wind on the nose, airspeed 100 and
            // wind 20 give sqrt(400 + 10000 - 4000) = 80.
            result.GroundSpeed = Math.Round(
                Math.Sqrt(Math.Pow(e6bc.WindSpeed, 2) +
                          Math.Pow(e6bc.Airspeed, 2) -
                          2 * e6bc.WindSpeed * e6bc.Airspeed * Math.Cos(heading - windDirection)));

            result.WindCorrection = Math.Round(
                (180 / Math.PI) * wca);

            return result;
        }
    }
}
