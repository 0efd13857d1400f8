using System;

namespace DrareVia.Core.Calculator
{
    /// <summary>
    /// The Magnus formula, with the same constants as RelativeHumidity, solved for the dewpoint:
    /// temperature in Celsius, relative humidity in percent, dewpoint in Celsius.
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

            var gamma = Math.Log(e6bc.RelativeHumidity / 100d) + 17.27 * temp / (temp + 237.3);
            result.Dewpoint = Math.Round(237.3 * gamma / (17.27 - gamma));

            return result;
        }
    }
}
