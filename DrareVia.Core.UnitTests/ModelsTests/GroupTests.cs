/*
 * Checks that a Group with Id, Name and Abbreviation set serializes through ToJson to text that
 * the Json test helper accepts as valid JSON.
 */
using NUnit.Framework;
using DrareVia.Core.Models;
using DrareVia.Core.UnitTests.Utils;

namespace DrareVia.Core.UnitTests.ModelsTests
{
    [TestFixture]
    public class GroupTests
    {
        [Test]
        public void Group_ToJson_ShouldProduceValidJson()
        {
            var group = new Group()
            {
                Id = 1,
                Name = "Test",
                Abbreviation = "A"
            };

            Assert.That(Json.IsValid(group.ToJson()), Is.True);
        }
    }
}
