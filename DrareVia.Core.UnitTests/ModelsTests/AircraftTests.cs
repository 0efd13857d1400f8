/*
 * Checks that an Aircraft with only Id and Name set serializes through ToJson to text that the
 * Json test helper accepts as valid JSON.
 */
using NUnit.Framework;
using DrareVia.Core.Models;
using DrareVia.Core.UnitTests.Utils;

namespace DrareVia.Core.UnitTests.ModelsTests
{
    [TestFixture]
    public class AircraftTests
    {
        [Test]
        public void Aircraft_ToJson_ShouldProduceValidJson()
        {
            var aircraft = new Aircraft()
            {
                Id = 1,
                Name = "Test"
            };

            Assert.That(Json.IsValid(aircraft.ToJson()), Is.True);
        }
    }
}
