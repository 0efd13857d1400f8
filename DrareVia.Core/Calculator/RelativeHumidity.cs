/*
 * Computes relative humidity as a percentage from temperature and dewpoint. Each value is
 * converted to Celsius according to its own unit flag first.
 */
using System;

namespace DrareVia.Core.Calculator
{
    public class RelativeHumidity : E6BCalculator
    {
        public override E6BConfiguration Calculate(E6BConfiguration e6bc)
        {
            double temperature = e6bc.Temperature;
            if (!e6bc.IsCelsius)
            {
                temperature = FahrenheitToCelsius(temperature);
            }

            double dewpoint = e6bc.DewpointTemperature;
            if (!e6bc.IsDewpointCelsius)
            {
                dewpoint = FahrenheitToCelsius(dewpoint);
            }

            // Equal temperature and dewpoint make the exponent zero, which gives 100; a lower
            // dewpoint gives less.
            result.RelativeHumidity = Math.Round(Math.Exp(17.27 * (dewpoint / (dewpoint + 237.3) - temperature / (temperature + 237.3))) * 100d);
            return result;
        }
    }
}
