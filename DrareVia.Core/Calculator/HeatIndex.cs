/*
 * Computes a heat index from temperature and relative humidity with a fixed polynomial fit that
 * works in Fahrenheit. A Celsius input is converted first.
 */
using System;

namespace DrareVia.Core.Calculator
{
    public class HeatIndex : E6BCalculator
    {
        public override E6BConfiguration Calculate(E6BConfiguration e6bc)
        {
            double temperature = e6bc.Temperature;
            if (e6bc.IsCelsius)
            {
                temperature = CelsiusToFahrenheit(temperature);
            }

            double humidity = e6bc.RelativeHumidity;
            // Humidity enters as a percentage. For example, 90 °F at 50 gives about 94.6, which
            // rounds to 95.
            result.HeatIndex = Math.Round(-42.379
                + 2.04901523 * temperature
                + 10.14333127 * humidity
                - 0.22475541 * temperature * humidity
                - 0.00683783 * Math.Pow(temperature, 2d)
                - 0.05481717 * Math.Pow(humidity, 2d)
                + 0.00122874 * Math.Pow(temperature, 2d) * humidity
                + 0.00085282 * temperature * Math.Pow(humidity, 2d)
                - 1.99e-06 * Math.Pow(temperature, 2d) * Math.Pow(humidity, 2d));
            return result;
        }
    }
}
