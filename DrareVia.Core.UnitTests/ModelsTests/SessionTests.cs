/*
 * Checks that a Session serializes to valid JSON when its Aircraft, Test and Group references hold
 * default instances, so the nested objects are written out rather than left null.
 */
using NUnit.Framework;
using DrareVia.Core.Models;
using DrareVia.Core.UnitTests.Utils;

namespace DrareVia.Core.UnitTests.ModelsTests
{
    [TestFixture]
    public class SessionTests
    {
        [Test]
        public void Session_ToJson_ShouldProduceValidJson()
        {
            var session = new Session()
            {
                Id = 1,
                Aircraft = new Aircraft(),
                Test = new Test(),
                Group = new Group()
            };

            Assert.That(Json.IsValid(session.ToJson()), Is.True);
        }
    }
}
