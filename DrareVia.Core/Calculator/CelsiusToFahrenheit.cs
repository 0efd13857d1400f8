/*
 * Converts the input temperature from Celsius to Fahrenheit, rounds it and returns it in the
 * inherited result object.
 */
using System;

namespace DrareVia.Core.Calculator
{
    public class CelsiusToFahrenheit : E6BCalculator
    {
        public override E6BConfiguration Calculate(E6BConfiguration e6bc)
        {
            result.Temperature = Math.Round(
                CelsiusToFahrenheit(e6bc.Temperature));

            return result;
        }
    }
}
