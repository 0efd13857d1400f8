/*
 * Computes wind chill in Fahrenheit from temperature and wind speed in mph, converting Celsius and
 * knots inputs first and rounding to whole degrees.
 */
using System;

namespace DrareVia.Core.Calculator
{
    public class WindChill : E6BCalculator
    {
        public override E6BConfiguration Calculate(E6BConfiguration e6bc)
        {
            double temperature = e6bc.Temperature;
            if (e6bc.IsCelsius)
            {
                temperature = CelsiusToFahrenheit(temperature);
            }

            double windSpeed = e6bc.WindSpeed;
            if (e6bc.IsKnots)
            {
                windSpeed = KnotsToMPH(windSpeed);
            }

            // At 4 mph the leading factor is almost 1, so 30 stays 30.
            result.WindChill = Math.Round(0.0817 * (3.71 * Math.Pow(windSpeed, 0.5) + 5.81 - 0.25 * windSpeed) * (temperature - 91.4) + 91.4);
            return result;
        }
    }
}
