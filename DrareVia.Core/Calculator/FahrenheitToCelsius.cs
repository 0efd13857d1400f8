/*
 * Converts Temperature from Fahrenheit to Celsius with the shared helper, rounding to a whole
 * degree.
 */
using System;

namespace DrareVia.Core.Calculator
{
    public class FahrenheitToCelsius : E6BCalculator
    {
        public override E6BConfiguration Calculate(E6BConfiguration e6bc)
        {
            result.Temperature = Math.Round(FahrenheitToCelsius(e6bc.Temperature));
            return result;
        }
    }
}
