/*
 * Checks that a Chapter with only Id and Name set serializes through ToJson to text that the Json
 * test helper accepts as valid JSON.
 */
using NUnit.Framework;
using DrareVia.Core.Models;
using DrareVia.Core.UnitTests.Utils;

namespace DrareVia.Core.UnitTests.ModelsTests
{
    [TestFixture]
    public class ChapterTests
    {
        [Test]
        public void Chapter_ToJson_ShouldProduceValidJson()
        {
            var chapter = new Chapter()
            {
                Id = 1,
                Name = "Test",
            };

            Assert.That(Json.IsValid(chapter.ToJson()), Is.True);
        }
    }
}
