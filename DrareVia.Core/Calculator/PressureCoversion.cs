/*
 * Converts Pressure in one direction or the other depending on IsMillibars, keeping two decimals.
 * The two factors are near reciprocals; for example, 1013.25 becomes 29.92.
 */
using System;

namespace DrareVia.Core.Calculator
{
    public class PressureCoversion : E6BCalculator
    {
        public override E6BConfiguration Calculate(E6BConfiguration e6bc)
        {
            if (e6bc.IsMillibars)
            {
                result.Pressure = Math.Round(e6bc.Pressure * 0.02953, 2);
            }
            else
            {
                result.Pressure = Math.Round(e6bc.Pressure * 33.8639, 2);
            }
            return result;
        }
    }
}
