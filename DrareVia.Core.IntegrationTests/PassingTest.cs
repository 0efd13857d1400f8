/*
 * A placeholder NUnit test that reports success unconditionally through Assert.Pass.
 */
using NUnit.Framework;

namespace DrareVia.Core.IntegrationTests
{
    [TestFixture]
    public class PassingTest
    {
        [Test]
        public void IntegrationTest_ShouldPass()
        {
            Assert.Pass();
        }
    }
}
