/*
 * Gathers everything an update run needs: services, database paths, group identity, update types,
 * UI and a cancellation source. Default builds a fresh instance from the services that
 * ServiceLocator returns. The With methods then adjust it fluently, each one changing and
 * returning the same object. UpdateTask and its states read these values while the run is going.
 */
using System;
using System.Threading;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Contracts.Persistence;
using CommonLibrary.Network;
using TinyIoC;
using System.IO;

namespace DrareVia.Core.Network.Update
{
    public class UpdateConfig
    {
        public UpdateTask.DataUpdateType DataUpdateType { get; private set; }
        public UpdateTask.AudioUpdateType AudioUpdateType { get; private set; }
        public ITaskUI UpdateTaskUI { get; private set; }
        public string MainDbName { get; private set; }
        public string UserDbName { get; private set; }
        public string UpdateDbName { get; private set; }
        public int GroupId { get; private set; }
        public string GroupCode { get; private set; }
        public CancellationTokenSource TokenSource { get; private set; }
        public ApplicationData ApplicationData { get; private set; }
        public ISettingsRepository SettingsRepository { get; private set; }
        public IUserSettingsRepository UserSettingsRepository { get; private set; }
        public Reachability Reachability { get; private set; }
        public DataManager DataManager { get; private set; }
        public IDSPersistence Persistence { get; private set; }

        /// <summary>
        /// Defaults to Patch, takes the database paths from DataManager, puts the update file at
        /// update.db in the temporary folder, and uses the settings' VersionName as the group code.
        /// </summary>
        private UpdateConfig(ApplicationData applicationData, DataManager dataManager, ISettingsRepository settingsRepository, IUserSettingsRepository userSettingsRepository, Reachability reachability, IDSPersistence persistence)
        {
            DataUpdateType = UpdateTask.DataUpdateType.Patch;
            AudioUpdateType = UpdateTask.AudioUpdateType.Normal;
            ApplicationData = applicationData;
            SettingsRepository = settingsRepository;
            UserSettingsRepository = userSettingsRepository;
            Reachability = reachability;
            DataManager = dataManager;
            Persistence = persistence;
            MainDbName = dataManager.MainDbName;
            UserDbName = dataManager.UserDbName;
            UpdateDbName = Path.Combine(applicationData.TemporaryRootFolder, "update.db");
            GroupId = settingsRepository.GroupId;
            GroupCode = settingsRepository.VersionName;
            // Each config owns its own source, so cancelling one run's token never affects another
            // config.
            TokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Must be assigned before Default is read, or Default throws InvalidOperationException.
        /// </summary>
        public static Func<(ApplicationData, DataManager, ISettingsRepository, IUserSettingsRepository, Reachability, IDSPersistence)> ServiceLocator { get; set; }

        public static UpdateConfig Default
        {
            get
            {
                if (ServiceLocator == null)
                    throw new InvalidOperationException("UpdateConfig.ServiceLocator must be set before calling Default.");
                // Each read of Default calls the locator again and returns a new object, so With
                // changes never carry over into the next Default.
                var (appData, dataManager, settings, userSettings, reachability, persistence) = ServiceLocator();
                return new UpdateConfig(appData, dataManager, settings, userSettings, reachability, persistence);
            }
        }

        public UpdateConfig WithDataUpdateType(UpdateTask.DataUpdateType dataUpdateType)
        {
            DataUpdateType = dataUpdateType;
            return this;
        }

        public UpdateConfig WithReplaceDataUpdateType()
        {
            return WithDataUpdateType(UpdateTask.DataUpdateType.Replace);
        }

        public UpdateConfig WithAudioUpdateType(UpdateTask.AudioUpdateType audioUpdateType)
        {
            AudioUpdateType = audioUpdateType;
            return this;
        }

        /// <summary>
        /// The UI may stay null; ReplaceMethod checks for that, but the states call SetStatus on it
        /// without a check.
        /// </summary>
        public UpdateConfig WithUpdateTaskUI(ITaskUI updateTaskUI)
        {
            UpdateTaskUI = updateTaskUI;
            return this;
        }

        /// <summary>
        /// Resolves IGroupRepository from the current TinyIoC container at call time. GroupId
        /// always changes, but the database paths and group code change only when the group is
        /// found; otherwise the values set in the constructor stay.
        /// </summary>
        public UpdateConfig WithGroup(int groupId)
        {
            IGroupRepository groupRepository = TinyIoCContainer.Current.Resolve<IGroupRepository>();

            GroupId = groupId;
            var group = groupRepository.GetGroupById(groupId);
            if (group != null)
            {
                MainDbName = groupRepository.GetMainDbName(group);
                UserDbName = groupRepository.GetUserDbName(group);
                UpdateDbName = groupRepository.GetUpdateDbName(group);
                GroupCode = group.Abbreviation;
            }

            return this;
        }
    }
}
