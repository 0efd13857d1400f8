/*
 * Base class for the E6B calculators. Each subclass overrides Calculate, reads its inputs from the
 * passed configuration, fills fields of the protected result object and returns that object.
 * Shared helpers convert angles to radians, Fahrenheit and Celsius, mph and knots, and
 * degrees-minutes-seconds to decimal degrees. Nested enums list the named inputs of each
 * calculation kind, and Variant names the kinds themselves.
 */
using System;

namespace DrareVia.Core.Calculator
{
    public abstract class E6BCalculator
    {
        /// <summary>
        /// Created once per instance and returned by every Calculate shown, so a later call on the
        /// same calculator overwrites fields of the object an earlier call returned.
        /// </summary>
        protected E6BConfiguration result;

        public E6BCalculator()
        {
            result = new E6BConfiguration();
        }

        public abstract E6BConfiguration Calculate(E6BConfiguration e6bc);

        /// <summary>
        /// Degrees to radians: 180 gives π, 90 gives π/2.
        /// </summary>
        protected double ConvertToRadians(double angle)
        {
            return (Math.PI / 180) * angle;
        }

        /// <summary>
        /// 212 gives 100 and -40 gives -40.
        /// </summary>
        public double FahrenheitToCelsius(double temperature)
        {
            return (5.0 / 9.0) * (temperature - 32.0);
        }

        /// <summary>
        /// Inverse of FahrenheitToCelsius: 100 gives 212 and 0 gives 32.
        /// </summary>
        public double CelsiusToFahrenheit(double temperature)
        {
            return temperature * 9.0 / 5.0 + 32.0;
        }

        /// <summary>
        /// 100 mph gives about 86.9 knots.
        /// </summary>
        protected double MPHToKnots(double speed)
        {
            return speed * 0.86897624;
        }

        /// <summary>
        /// 100 knots gives about 115.08 mph. This factor is the reciprocal of the one in
        /// MPHToKnots, to rounding.
        /// </summary>
        protected double KnotsToMPH(double speed)
        {
            return speed * 1.15077945;
        }

        /// <summary>
        /// 45°30'36" gives 45 + 0.5 + 0.01 = 45.51. Minutes and seconds are always added, so -45,
        /// 30, 0 gives -44.5.
        /// </summary>
        protected double CoordinatesFromDegrees(double degrees, double minutes, double seconds)
        {
            return degrees + (minutes / 60.0) + (seconds / 3600.0);
        }

        public enum CelsiusToFahrenheitInput
        {
            Temperature
        }

        public enum CourseWindCorrectionInput
        {
            WindSpeed,
            WindDirection,
            TrueAirspeed,
            Heading
        }

        public enum DensityAltitudeInput
        {
            PressureAltitude,
            ActualTemperature
        }

        public enum DewpointInput
        {
            Temperature,
            RelativeHumidity
        }

        public enum FahrenheitToCelsiusInput
        {
            Temperature
        }

        public enum HeadingWindCorrectionInput
        {
            WindSpeed,
            WindDirection,
            TrueAirspeed,
            Course
        }

        public enum HeatIndexInput
        {
            Temperature,
            RelativeHumidity
        }

        public enum KnotsToMPHInput
        {
            Speed
        }

        public enum MPHToKnotsInput
        {
            Speed
        }

        /// <summary>
        /// The Alaska, Europe and USA enums share the same degree, minute and second members,
        /// matching the parameters of CoordinatesFromDegrees.
        /// </summary>
        public enum MagneticVariationAlaskaInput
        {
            LatitudeDegree,
            LatitudeMinute,
            LatitudeSecond,
            LongitudeDegree,
            LongitudeMinute,
            LongitudeSecond
        }

        public enum MagneticVariationEuropeInput
        {
            LatitudeDegree,
            LatitudeMinute,
            LatitudeSecond,
            LongitudeDegree,
            LongitudeMinute,
            LongitudeSecond
        }

        public enum MagneticVariationUSAInput
        {
            LatitudeDegree,
            LatitudeMinute,
            LatitudeSecond,
            LongitudeDegree,
            LongitudeMinute,
            LongitudeSecond
        }

        public enum PressureConversionInput
        {
            Pressure
        }

        public enum RelativeHumidityInput
        {
            Temperature,
            Dewpoint
        }

        public enum RunwayCrosswindsInput
        {
            Heading,
            WindDirection,
            WindSpeed
        }

        public enum TrueAirspeedInput
        {
            IndicatedAirspeed,
            Altitude
        }

        /// <summary>
        /// Each entry matches one of the input enums by name, with Heading and Course pairing with
        /// the heading and course wind correction inputs. Members take implicit values 0 to 18 in
        /// declaration order, so inserting or reordering entries changes those numbers.
        /// </summary>
        public enum Variant
        {
            WindSpeed,
            WindDirection,
            Heading,
            Course,
            MagneticUSA,
            MagneticEurope,
            MagneticAlaska,
            DensityAltitude,
            WindChill,
            Dewpoint,
            HeatIndex,
            CelsiusToFahrenheit,
            FahrenheitToCelsius,
            PressureCoversion,
            RelativeHumidity,
            KnotsToMPH,
            MPHToKnots,
            RunwayCrosswinds,
            TrueAirspeed
        }

        public enum WindChillInput
        {
            Temperature,
            WindSpeed
        }

        public enum WindDirectionInput
        {
            GroundSpeed,
            TrueAirspeed,
            Course,
            Heading
        }

        public enum WindSpeedInput
        {
            GroundSpeed,
            TrueAirspeed,
            Course,
            Heading
        }
    }
}
