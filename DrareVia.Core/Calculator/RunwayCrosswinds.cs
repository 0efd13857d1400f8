/*
 * Splits the wind into a crosswind part and an along-runway part, each rounded to a whole unit.
 */
using System;

namespace DrareVia.Core.Calculator
{
    public class RunwayCrosswinds : E6BCalculator
    {
        public override E6BConfiguration Calculate(E6BConfiguration e6bc)
        {
            // 0.0174 scales the degree difference to radians, so a 90 degree gap puts nearly all
            // of the wind across the runway.
            double angle = Math.Abs(e6bc.WindDirection - e6bc.Heading) * 0.0174;
            double crosswind = Math.Abs(e6bc.WindSpeed * Math.Sin(angle));
            result.Crosswind = Math.Round(crosswind);
            // The along-runway (headwind) component.
            result.GroundSpeed = Math.Round(e6bc.WindSpeed * Math.Cos(angle));
            return result;
        }
    }
}
