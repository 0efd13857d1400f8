using System;

namespace DrareVia.Core.Calculator
{
    public class TrueAirspeed : E6BCalculator
    {
        public override E6BConfiguration Calculate(E6BConfiguration e6bc)
        {
            // Adds 2 percent per 1000 ft. For example, 100 at 5000 ft gives 110.
            result.Airspeed = Math.Round(e6bc.IndicatedAirspeed * (1d + e6bc.MSLAltitude / 1000d * 0.02), 2);
            return result;
        }
    }
}
