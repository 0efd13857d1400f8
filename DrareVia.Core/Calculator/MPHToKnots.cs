/*
 * Converts WindSpeed from mph to knots with the shared helper, keeping two decimals.
 */
using System;

namespace DrareVia.Core.Calculator
{
    public class MPHToKnots : E6BCalculator
    {
        public override E6BConfiguration Calculate(E6BConfiguration e6bc)
        {
            result.WindSpeed = Math.Round(MPHToKnots(e6bc.WindSpeed), 2);
            return result;
        }
    }
}
