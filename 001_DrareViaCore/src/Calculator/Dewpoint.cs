using System;

namespace DrareVia.Core.Calculator
{
    /// <summary>
    /// The coefficients are those of the NWS heat-index regression, applied here to Celsius
    /// temperature with relative humidity in percent.
    /// </summary>
    public class Dewpoint : E6BCalculator
    {
        public override E6BConfiguration Calculate(E6BConfiguration e6bc)
        {
            var temp = e6bc.Temperature;
            if (!e6bc.IsCelsius)
            {
                temp = FahrenheitToCelsius(temp);
            }

            result.Dewpoint = Math.Round(
                -42.379 + 2.04901523 * temp + 10.14333127 * e6bc.RelativeHumidity - 0.22475541 * temp * e6bc.RelativeHumidity
                - 0.00683783 * Math.Pow(temp, 2) - 0.05481717 * Math.Pow(e6bc.RelativeHumidity, 2) + 0.00122874 * Math.Pow(temp, 2) * e6bc.RelativeHumidity
                + 0.00085282 * temp * Math.Pow(e6bc.RelativeHumidity, 2) - 0.00000199 * Math.Pow(temp, 2) * Math.Pow(e6bc.RelativeHumidity, 2));

            return result;
        }
    }
}
