using System.IO;
using CommonLibrary.FileSystem;
using DrareVia.Core.Contracts.Persistence;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Utils;

namespace DrareVia.Core
{
    /// <summary>
    /// The current group's content and user databases, in DataRootFolder under the names that
    /// GroupRepository gives a group's databases.
    /// </summary>
    public class DataManager
    {
        private readonly ApplicationData applicationData;
        private readonly IDSPersistence persistence;
        private readonly ISettingsRepository settingsRepository;

        /// <summary>
        /// The databases need no platform-specific treatment, so the platform is not kept.
        /// </summary>
        public DataManager(ApplicationData applicationData, IDSPersistence persistence, ISettingsRepository settingsRepository, TargetPlatform targetPlatform)
        {
            this.applicationData = applicationData;
            this.persistence = persistence;
            this.settingsRepository = settingsRepository;
        }

        public string MainDbName => Path.Combine(applicationData.DataRootFolder, "GridComCtd.ocx");

        public string UserDbName => Path.Combine(applicationData.DataRootFolder, "GridComCtu.ocx");

        public bool ExistsMainDb => DSFile.Exists(MainDbName);

        /// <summary>
        /// Installs the shipped databases where none are yet, points the default context at the
        /// content database and USER at the user database, and lets the settings be read again.
        /// </summary>
        public void Connect()
        {
            if (!ExistsMainDb)
            {
                DSFile.Copy(applicationData.GetFullPathInAssetsFolder("main.db"), MainDbName, false);
            }
            if (!DSFile.Exists(UserDbName))
            {
                DSFile.Copy(applicationData.GetFullPathInAssetsFolder("user.db"), UserDbName, false);
            }

            persistence.SetDB(MainDbName);
            persistence.SetDB(UserDbName, "USER");
            settingsRepository.ResetMemoization();
        }
    }
}
