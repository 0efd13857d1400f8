/*
 * Switches the application to another group and prepares data update tasks for a group. A group
 * change stores the group's abbreviation in user settings, clears memoized data and runs startup
 * again. When a group is not installed yet, or a replacement is requested, the update task does a
 * replace-data update, and the bundled user database is copied into place first if the group has
 * none.
 */
using CommonLibrary.FileSystem;
using DrareVia.Common.Desktop.Helpers;
using DrareVia.Core;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Models;
using DrareVia.Core.Network;
using DrareVia.Core.Network.Update;
using DrareVia.Win.Properties;

namespace DrareVia.Win.Helpers
{
    public class GroupHelper
    {
        private ApplicationHelper applicationHelper;
        private ApplicationData applicationData;
        private IGroupRepository groupRepository;

        public GroupHelper(ApplicationHelper applicationHelper, ApplicationData applicationData, IGroupRepository groupRepository)
        {
            this.applicationHelper = applicationHelper;
            this.applicationData = applicationData;
            this.groupRepository = groupRepository;
        }

        public void ChangeGroup(Group group)
        {
            // The settings are saved before memoization is reset and StartUp runs, so the new
            // group name is already persisted when startup runs.
            Settings.Default.GroupName = group.Abbreviation;
            Settings.Default.Save();

            applicationData.ResetMemoization();

            applicationHelper.StartUp();
        }

        public void ChangeGroup(int groupId)
        {
            var group = groupRepository.GetGroupById(groupId);

            ChangeGroup(group);
        }

        public UpdateTask GetUpdateTaskAndInstallUserDb(Group group, ITaskUI updateTaskUI, bool replaceUpdate)
        {
            var updateConfiguration = UpdateConfig.Default
                                        .WithGroup(group.Id)
                                        .WithUpdateTaskUI(updateTaskUI);

            // The non-short-circuit | means IsInstalled is called even when replaceUpdate is
            // already true.
            if (!groupRepository.IsInstalled(group) | replaceUpdate)
            {
                updateConfiguration = updateConfiguration.WithReplaceDataUpdateType();

                InstallUserDbIfNeeded(group.Id);
            }

            return new UpdateTask(updateConfiguration);
        }

        private void InstallUserDbIfNeeded(int groupId)
        {
            var group = groupRepository.GetGroupById(groupId);

            // Copy is called with overwrite set to false, and the existence check skips the copy
            // when the group's user database already exists, so existing user data is kept.
            if (group != null && !DSFile.Exists(groupRepository.GetUserDbName(group)))
            {
                DSFile.Copy(applicationData.GetFullPathInAssetsFolder("user.db"), groupRepository.GetUserDbName(group), false);
            }
        }
    }
}
