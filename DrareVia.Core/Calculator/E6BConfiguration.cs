/*
 * Mutable bag of public fields that the E6B calculators use both as inputs and as outputs. Each
 * Calculate override reads what it needs from its argument and returns a configuration with its
 * own outputs set. The constructor calls Reset, so a new instance starts with IsMillibars true and
 * the other flags false.
 */
namespace DrareVia.Core.Calculator
{
    public class E6BConfiguration
    {
        public double GroundSpeed;
        public double Airspeed;
        public double IndicatedAirspeed;
        public double Course;
        public double Heading;
        public double WindSpeed;
        public double WindDirection;
        /// <summary>
        /// Written by HeadingWindCorrection in whole degrees; in its worked example it equals
        /// heading minus course.
        /// </summary>
        public double WindCorrection;
        public double LatitudeDegree;
        public double LatitudeMinute;
        public double LatitudeSecond;
        public double LongitudeDegree;
        public double LongitudeMinute;
        public double LongitudeSecond;
        public double MagneticVariation;
        public double PressureAltitude;
        public double Temperature;
        public double DewpointTemperature;
        public double DensityAltitude;
        public double WindChill;
        public double RelativeHumidity;
        public double Dewpoint;
        public double HeatIndex;
        public double Pressure;
        public double Crosswind;
        public double MSLAltitude;
        /// <summary>
        /// Unit flags that calculators check before using a value: WindChill turns Celsius into
        /// Fahrenheit when IsCelsius is set and knots into mph when IsKnots is set, and
        /// RelativeHumidity checks IsDewpointCelsius separately for the dewpoint.
        /// </summary>
        public bool IsCelsius;
        public bool IsDewpointCelsius;
        public bool IsKnots;
        public bool IsMillibars;

        public E6BConfiguration()
        {
            Reset();
        }

        /// <summary>
        /// Puts the fields back to their starting values so an instance can be reused. IsMillibars
        /// is the one flag set true, so by default PressureCoversion treats Pressure as millibars.
        /// </summary>
        public void Reset()
        {
            GroundSpeed = 0d;
            Airspeed = 0d;
            IndicatedAirspeed = 0d;
            Course = 0d;
            Heading = 0d;
            WindSpeed = 0d;
            WindDirection = 0d;
            LatitudeDegree = 0d;
            LatitudeMinute = 0d;
            LatitudeSecond = 0d;
            LongitudeDegree = 0d;
            LongitudeMinute = 0d;
            LongitudeSecond = 0d;
            MagneticVariation = 0d;
            PressureAltitude = 0d;
            Temperature = 0d;
            DewpointTemperature = 0d;
            DensityAltitude = 0d;
            WindChill = 0d;
            RelativeHumidity = 0d;
            Dewpoint = 0d;
            HeatIndex = 0d;
            Pressure = 0d;
            Crosswind = 0d;
            MSLAltitude = 0d;
            IsCelsius = false;
            IsDewpointCelsius = false;
            IsKnots = false;
            IsMillibars = true;
        }
    }
}
