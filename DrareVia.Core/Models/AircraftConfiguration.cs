/*
 * Holds an aircraft's speed and specification values as text, plus a KNOTS unit whose change
 * rewrites the speed values. Setting KNOTS to a new value runs RecalculateSpeedProperties. That
 * method reads each listed speed property by reflection, strips it to digits, points and dashes,
 * and converts each number or dash-separated range with the unit's factor. It then writes the
 * whole-number text back. ToJson writes every property under its own name, with KNOTS as an
 * integer. FromJson deserializes with Newtonsoft.Json and gives null for blank or "null" input.
 */
using CommonLibrary;
using Newtonsoft.Json;
using DrareVia.Core.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace DrareVia.Core.Models
{
    public class AircraftConfiguration : IJsonSerializable
    {
        /// <summary>
        /// Backing field for KNOTS; it starts at the enum's zero value.
        /// </summary>
        private Speed knots;

        /// <summary>
        /// Names of the string properties that hold speeds. Each is resolved by reflection, so a
        /// name with no matching property makes SetPropertyValue throw.
        /// </summary>
        private readonly IEnumerable<string> speedProperties = new[] { "VX", "VY", "VS0", "VS1", "VNO", "VNE", "VA", "VGLIDE", "VFE", "VLE", "VLO", "VMC", "VYSE", "VXSE", "VSSE" };

        public Speed KNOTS
        {
            get => knots;
            // Converts only on an actual change, so assigning the current unit again leaves the
            // speeds untouched.
            set
            {
                if (knots != value)
                {
                    knots = value;
                    RecalculateSpeedProperties();
                }
            }
        }

        public bool ME { get; set; }

        public bool FLAPS { get; set; }

        public bool RG { get; set; }

        public string VX { get; set; }

        public string VY { get; set; }

        public string VS0 { get; set; }

        public string VS1 { get; set; }

        public string VNO { get; set; }

        public string VNE { get; set; }

        public string VA { get; set; }

        public string VGLIDE { get; set; }

        public string VFE { get; set; }

        public string VLE { get; set; }

        public string VLO { get; set; }

        public string VMC { get; set; }

        public string VYSE { get; set; }

        public string VXSE { get; set; }

        public string VSSE { get; set; }

        public string OILCAP { get; set; }

        public string OILMIN { get; set; }

        public string MGW { get; set; }

        public string ENDURANCE { get; set; }

        public string VOLT { get; set; }

        public string VAT { get; set; }

        public string FUELCAPS { get; set; }

        public string FUELCAPX { get; set; }

        public string USEFUELS { get; set; }

        public string USEFUELX { get; set; }

        public string SVCEIL { get; set; }

        public string USELOAD { get; set; }

        public string MAXBAGS { get; set; }

        public string WINGLOAD { get; set; }

        public string PWRLOAD { get; set; }

        public string RUNUPRPM { get; set; }

        public string MAGDROP { get; set; }

        public string MAGDIFF { get; set; }

        public string MAXOILT { get; set; }

        public string MINOILP { get; set; }

        public string MAXOILP { get; set; }

        public string XWIND { get; set; }

        public string ENGINE { get; set; }

        public string PROPELLER { get; set; }

        public string WINGSPAN { get; set; }

        public string LENGTH { get; set; }

        public string HEIGHT { get; set; }

        public string CLIMBSPEED { get; set; }

        public string ENRCLIMBSPEED { get; set; }

        public string OILPRESS { get; set; }

        public string GPH { get; set; }

        public string HP { get; set; }

        public string GetPropertyValue(string propertyName)
        {
            // Returns null for an unknown property name or a null value.
            return GetType().GetProperty(propertyName)?.GetValue(this)?.ToString();
        }

        /// <summary>
        /// Each call converts every listed speed again with the current KNOTS factor. Two calls in
        /// a row apply the factor twice.
        /// </summary>
        public void RecalculateSpeedProperties()
        {
            foreach (string speedProperty in speedProperties)
            {
                string propertyValue = ConvertProperty(GetPropertyValue(speedProperty));
                SetPropertyValue(speedProperty, propertyValue);
            }
        }

        /// <summary>
        /// "55 - 70 kt" is cleaned to "55-70" and, with Knots, each end is scaled: 47.79 and 60.83
        /// round to "48-61". Null or input with nothing numeric left gives an empty string.
        /// </summary>
        private string ConvertProperty(string value)
        {
            value = ValidateNumericProperty(value?.Trim() ?? string.Empty);

            if (value == string.Empty)
            {
                return string.Empty;
            }

            if (!value.Contains("-"))
            {
                return ConvertSpeed(value);
            }

            var validatedValue = string.Empty;
            // A dash at either end leaves no empty piece to convert.
            foreach (var v in value.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries))
            {
                validatedValue += ConvertSpeed(v.Trim()) + "-";
            }

            // Removes the dash appended after the last piece. A value made only of dashes has no
            // pieces and ends up empty.
            return validatedValue.Trim('-');
        }

        private string ConvertSpeed(string value)
        {
            double multiplier = 0;
            switch(KNOTS)
            {
                case Speed.Knots:
                    // With Knots, 60 becomes 52; with Mph, 100 becomes 115. A KNOTS value matching
                    // neither case leaves the multiplier at 0, and every speed becomes "0".
                    multiplier = 0.868976242;
                    break;
                case Speed.Mph:
                    multiplier = 1.150779447891971;
                    break;
            }

            // The point is the decimal separator whatever the machine's culture.
            return Convert.ToInt32(Convert.ToDouble(value, CultureInfo.InvariantCulture) * multiplier).ToString();
        }

        private void SetPropertyValue(string propertyName, string propertyValue)
        {
            // The property must exist and accept a string.
            GetType().GetProperty(propertyName).SetValue(this, propertyValue);
        }

        /// <summary>
        /// Commas turn into points first, so "62,5" survives as "62.5". Then everything but digits,
        /// points and dashes is removed.
        /// </summary>
        private string ValidateNumericProperty(string value)
        {
            value = value.Replace(",", ".");
            Regex regex = new Regex(@"[^\d.-]", RegexOptions.Compiled);
            return regex.Replace(value, "");
        }

        /// <summary>
        /// KNOTS is written before the speed fields. When Newtonsoft.Json reads this output, the
        /// unit is assigned first and the stored speeds afterwards, so they load without being
        /// converted again.
        /// </summary>
        public string ToJson()
        {
            JsonBuilder jb = new JsonBuilder();
            jb.WriteObject(builder =>
            {
                builder
                    .WriteProperty("KNOTS", (int)KNOTS)
                    .WriteProperty("ME", ME)
                    .WriteProperty("FLAPS", FLAPS)
                    .WriteProperty("RG", RG)
                    .WriteProperty("VX", VX)
                    .WriteProperty("VY", VY)
                    .WriteProperty("VS0", VS0)
                    .WriteProperty("VS1", VS1)
                    .WriteProperty("VNO", VNO)
                    .WriteProperty("VNE", VNE)
                    .WriteProperty("VA", VA)
                    .WriteProperty("VGLIDE", VGLIDE)
                    .WriteProperty("VFE", VFE)
                    .WriteProperty("VLE", VLE)
                    .WriteProperty("VLO", VLO)
                    .WriteProperty("VMC", VMC)
                    .WriteProperty("VYSE", VYSE)
                    .WriteProperty("VXSE", VXSE)
                    .WriteProperty("VSSE", VSSE)
                    .WriteProperty("OILCAP", OILCAP)
                    .WriteProperty("OILMIN", OILMIN)
                    .WriteProperty("MGW", MGW)
                    .WriteProperty("ENDURANCE", ENDURANCE)
                    .WriteProperty("VOLT", VOLT)
                    .WriteProperty("VAT", VAT)
                    .WriteProperty("FUELCAPS", FUELCAPS)
                    .WriteProperty("FUELCAPX", FUELCAPX)
                    .WriteProperty("USEFUELS", USEFUELS)
                    .WriteProperty("USEFUELX", USEFUELX)
                    .WriteProperty("SVCEIL", SVCEIL)
                    .WriteProperty("USELOAD", USELOAD)
                    .WriteProperty("MAXBAGS", MAXBAGS)
                    .WriteProperty("WINGLOAD", WINGLOAD)
                    .WriteProperty("PWRLOAD", PWRLOAD)
                    .WriteProperty("RUNUPRPM", RUNUPRPM)
                    .WriteProperty("MAGDROP", MAGDROP)
                    .WriteProperty("MAGDIFF", MAGDIFF)
                    .WriteProperty("MAXOILT", MAXOILT)
                    .WriteProperty("MINOILP", MINOILP)
                    .WriteProperty("MAXOILP", MAXOILP)
                    .WriteProperty("XWIND", XWIND)
                    .WriteProperty("ENGINE", ENGINE)
                    .WriteProperty("PROPELLER", PROPELLER)
                    .WriteProperty("WINGSPAN", WINGSPAN)
                    .WriteProperty("LENGTH", LENGTH)
                    .WriteProperty("HEIGHT", HEIGHT)
                    .WriteProperty("CLIMBSPEED", CLIMBSPEED)
                    .WriteProperty("ENRCLIMBSPEED", ENRCLIMBSPEED)
                    .WriteProperty("OILPRESS", OILPRESS)
                    .WriteProperty("GPH", GPH)
                    .WriteProperty("HP", HP);
            });

            return jb.ToString();
        }

        /// <summary>
        /// Blank input and the literal "null" return null without calling the deserializer.
        /// </summary>
        public static AircraftConfiguration FromJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json) || json == "null")
            {
                return null;
            }
            return JsonConvert.DeserializeObject<AircraftConfiguration>(json);
        }
    }
}
