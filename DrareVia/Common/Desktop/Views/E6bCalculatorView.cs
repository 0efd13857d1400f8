/*
 * Serves the page of the E6B calculator. On loading it sends a default E6BConfiguration as JSON.
 * On each calculate request it reads the inputs into that same type, picks the calculator class
 * for the requested variant, runs it, and sends the result back as JSON together with the variant.
 * Nothing is kept between calls, since each calculation builds its own configuration and
 * calculator.
 */
using System;
using DSWebAppFramework.Common;
using DrareVia.Core.Calculator;
using Newtonsoft.Json;

namespace DrareVia.Common.Desktop.Views
{
    /// <summary>
    /// The E6B flight calculator: the page sends a calculation's variant and its inputs, and gets the
    /// calculated configuration back.
    /// </summary>
    public class E6bCalculatorView : DSView
    {
        public E6bCalculatorView(IDSWindowController wc) : base(wc)
        {
        }

        /// <summary>
        /// The defaults sent here are the same ones Calculate keeps for fields the page leaves out,
        /// since both start from a new E6BConfiguration.
        /// </summary>
        public void E6bCalculatorView_Loaded()
        {
            DSCallConfig.SetMethod("e6bCalculatorView_Initialize")
                .AddParam("configuration", JsonConvert.SerializeObject(new E6BConfiguration()))
                .Run(this);
        }

        /// <summary>
        /// variant is an E6BCalculator.Variant; the JSON names E6BConfiguration's fields, and those
        /// it leaves out keep their defaults.
        /// </summary>
        public void E6bCalculatorView_Calculate(int variant, string configurationJson)
        {
            // A JSON text of null deserializes to null, and then a default configuration is used.
            // Malformed JSON throws from Newtonsoft, and no result is sent.
            var configuration = JsonConvert.DeserializeObject<E6BConfiguration>(configurationJson) ?? new E6BConfiguration();
            var result = CreateCalculator((E6BCalculator.Variant)variant).Calculate(configuration);

            DSCallConfig.SetMethod("e6bCalculatorView_ShowResult")
                .AddParam("variant", variant)
                .AddParam("result", JsonConvert.SerializeObject(result))
                .Run(this);
        }

        private static E6BCalculator CreateCalculator(E6BCalculator.Variant variant)
        {
            // Each variant maps to one calculator class. Casting an int to the enum does not check
            // it, so a number outside these cases throws ArgumentOutOfRangeException out of
            // Calculate and no result call is made.
            switch (variant)
            {
                case E6BCalculator.Variant.WindSpeed: return new WindSpeed();
                case E6BCalculator.Variant.WindDirection: return new WindDirection();
                case E6BCalculator.Variant.Heading: return new HeadingWindCorrection();
                case E6BCalculator.Variant.Course: return new CourseWindCorrection();
                case E6BCalculator.Variant.MagneticUSA: return new MagneticVariationUSA();
                case E6BCalculator.Variant.MagneticEurope: return new MagneticVariationEurope();
                case E6BCalculator.Variant.MagneticAlaska: return new MagneticVariationAlaska();
                case E6BCalculator.Variant.DensityAltitude: return new DensityAltitude();
                case E6BCalculator.Variant.WindChill: return new WindChill();
                case E6BCalculator.Variant.Dewpoint: return new Dewpoint();
                case E6BCalculator.Variant.HeatIndex: return new HeatIndex();
                case E6BCalculator.Variant.CelsiusToFahrenheit: return new CelsiusToFahrenheit();
                case E6BCalculator.Variant.FahrenheitToCelsius: return new FahrenheitToCelsius();
                case E6BCalculator.Variant.PressureCoversion: return new PressureCoversion();
                case E6BCalculator.Variant.RelativeHumidity: return new RelativeHumidity();
                case E6BCalculator.Variant.KnotsToMPH: return new KnotsToMPH();
                case E6BCalculator.Variant.MPHToKnots: return new MPHToKnots();
                case E6BCalculator.Variant.RunwayCrosswinds: return new RunwayCrosswinds();
                case E6BCalculator.Variant.TrueAirspeed: return new TrueAirspeed();
                default: throw new ArgumentOutOfRangeException(nameof(variant));
            }
        }

        public void E6bCalculatorView_Close()
        {
            Close();
        }
    }
}
