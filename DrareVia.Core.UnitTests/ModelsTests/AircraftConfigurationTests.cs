/*
 * Tests for AircraftConfiguration: assigning KNOTS after VX converts the VX text from knots to
 * mph, speed strings with suffixes, ranges or decimals come out as whole numbers, DetailedCompare
 * yields one entry per differing property, and ToJson output parses as JSON.
 */
using NUnit.Framework;
using DrareVia.Core.Extensions;
using DrareVia.Core.Models;
using DrareVia.Core.UnitTests.Utils;
using DrareVia.Core.Utils;
using System.Linq;

namespace DrareVia.Core.UnitTests.ModelsTests
{
    [TestFixture]
    public class AircraftConfigurationTests
    {
        [Test]
        public void AircraftConfiguration_ChangeSpeedUnits_ShouldRecalculateSpeedProperties()
        {
            // The initializer sets VX before KNOTS, so the unit change acts on a value already
            // stored; 120 knots times about 1.151 is about 138.1, which the expected text shows as
            // the whole number 138.
            var model = new AircraftConfiguration
            {
                VX = "120",
                KNOTS = Speed.Mph,
            };
            Assert.That(model.VX, Is.EqualTo("138"));
        }

        [Test]
        public void AircraftConfiguration_ChangeSpeedUnits_ShouldProccessNotNumericalValues()
        {
            // The trailing k is dropped and the number still converts to 138.
            var model1 = new AircraftConfiguration
            {
                VX = "120k",
                KNOTS = Speed.Mph,
            };
            Assert.That(model1.VX, Is.EqualTo("138"));

            // Each side of the range is converted on its own and the result is rejoined without
            // spaces, so 120 - 120 becomes 138-138.
            var model2 = new AircraftConfiguration
            {
                VX = "120 - 120",
                KNOTS = Speed.Mph,
            };
            Assert.That(model2.VX, Is.EqualTo("138-138"));

            // Decimal inputs give the same whole-number output as 120 does.
            var model3 = new AircraftConfiguration
            {
                VX = "120.0 - 120.0",
                KNOTS = Speed.Mph,
            };
            Assert.That(model3.VX, Is.EqualTo("138-138"));
        }

        [Test]
        public void AircraftConfiguration_NotChangingSpeedUnits_ShouldNotTouchSpeedProperties()
        {
            // With KNOTS set to Speed.Knots, the VX text is left exactly as assigned.
            var model = new AircraftConfiguration
            {
                VX = "120",
                KNOTS = Speed.Knots
            };
            Assert.That(model.VX, Is.EqualTo("120"));
        }

        [Test]
        public void AircraftConfiguration_Compare_DefaultConfigurationShouldBeEquals()
        {
            var config1 = new AircraftConfiguration();
            var config2 = new AircraftConfiguration();

            Assert.That(config1.DetailedCompare(config2).Count(), Is.EqualTo(0));
        }

        [Test]
        public void AircraftConfiguration_Compare_DifferentConfigurationShouldNotBeEquals()
        {
            var config1 = new AircraftConfiguration() { XWIND = "2" };
            var config2 = new AircraftConfiguration();

            // DetailedCompare yields one entry per differing property: XWIND alone gives 1, and
            // XWIND plus VX gives 2.
            Assert.That(config1.DetailedCompare(config2).Count(), Is.EqualTo(1));
            Assert.That(new AircraftConfiguration() { XWIND = "2", VX = "2" }.DetailedCompare(config2).Count(), Is.EqualTo(2));
        }

        [Test]
        public void AircraftConfiguration_ToJson_ShouldProduceValidJson()
        {
            var config = new AircraftConfiguration();

            Assert.That(Json.IsValid(config.ToJson()), Is.True);
        }
    }
}
