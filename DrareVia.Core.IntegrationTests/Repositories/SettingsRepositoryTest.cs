/*
 * Checks that the settings repository held in the shared TinyIoC container reports the expected
 * group id, version id and version name.
 */
using NUnit.Framework;
using DrareVia.Core.Contracts.Repositories;
using TinyIoC;

namespace DrareVia.Core.IntegrationTests.Repositories
{
    [TestFixture]
    public class SettingsRepositoryTest
    {
        private ISettingsRepository settingsRepository;

        [SetUp]
        public void SetUp()
        {
            // Returns the instance StartUp registered in its one-time setup, so every test here
            // works on that same shared object.
            settingsRepository = TinyIoCContainer.Current.Resolve<ISettingsRepository>();
        }

        [Test]
        public void SettingsRepository_ReadsSettingsCorrect()
        {
            Assert.That(settingsRepository.GroupId, Is.EqualTo(1));
            Assert.That(settingsRepository.VersionId, Is.EqualTo(1));
            Assert.That(settingsRepository.VersionName, Is.EqualTo("OPR"));
        }
    }
}
