/*
 * Checks that a Test model with only Id and Name set produces, through ToJson, text that the Json
 * helper from the test utilities accepts as valid JSON.
 */
using NUnit.Framework;
using DrareVia.Core.Models;
using DrareVia.Core.UnitTests.Utils;

namespace DrareVia.Core.UnitTests.ModelsTests
{
    [TestFixture]
    public class TestTests
    {
        [Test]
        public void Aircraft_ToJson_ShouldProduceValidJson()
        {
            var aircraft = new Test()
            {
                Id = 1,
                Name = "Test"
            };

            Assert.That(Json.IsValid(aircraft.ToJson()), Is.True);
        }
    }
}
