/*
 * Converts WindSpeed from knots to mph with the shared helper, keeping two decimals.
 */
using System;

namespace DrareVia.Core.Calculator
{
    public class KnotsToMPH : E6BCalculator
    {
        public override E6BConfiguration Calculate(E6BConfiguration e6bc)
        {
            result.WindSpeed = Math.Round(KnotsToMPH(e6bc.WindSpeed), 2);
            return result;
        }
    }
}
