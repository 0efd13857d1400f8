/*
 * Computes density altitude from pressure altitude and temperature, first converting Fahrenheit to
 * Celsius when IsCelsius is false.
 */
using System;

namespace DrareVia.Core.Calculator
{
    public class DensityAltitude : E6BCalculator
    {
        public override E6BConfiguration Calculate(E6BConfiguration e6bc)
        {
            var temperature = e6bc.Temperature;
            if (!e6bc.IsCelsius)
            {
                temperature = FahrenheitToCelsius(temperature);
            }

            var tempK = 273.15 + temperature;
            // Standard temperature starts at 15 °C and falls by 0.0019812 degrees per unit of
            // pressure altitude. When the actual temperature equals it, the ratio is 1 and the
            // result equals the pressure altitude.
            var tempKISA = 273.15 + (15 - 0.0019812 * e6bc.PressureAltitude);

            result.DensityAltitude = Math.Round(
                e6bc.PressureAltitude + (tempKISA / 0.0019812) * (1 - Math.Pow(tempKISA / tempK, 0.234969)));

            return result;
        }
    }
}
