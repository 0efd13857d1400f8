/*
 * Runs the group list screen: installing, updating, selecting and unlocking test groups. On load
 * it refreshes unlock data from the server under a progress dialog and sends the group list. It
 * then either asks about an app update or installs the groups preset through UpdateGroupIds. Every
 * install or update request ends in InstallOrUpdateGroups, which walks the ids on a background
 * thread and starts an update task per group, with this view as its ITaskUI. The tasks report back
 * through SetStatus, and GroupView_Cancel stops the batch through the shared updateTask field.
 */
using CommonLibrary.Extensions;
using CommonLibrary.Thread;
using DSWebAppFramework.Common;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Models;
using DrareVia.Core.Network;
using DrareVia.Core.Network.Update;
using DrareVia.Core.Ralrevia;
using DrareVia.Core.Unlock;
using DrareVia.Core.Utils;
using DrareVia.Win.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using TinyIoC;
using static DrareVia.Core.Ralrevia.RalreviaHelper;

namespace DrareVia.Common.Desktop.Views
{
    public class GroupView : DSView, ITaskUI
    {
        private IUnlockService unlockService;
        private IGroupRepository groupRepository;
        private ISettingsRepository settingsRepository;
        private GroupHelper groupHelper;
        private UpdateTask updateTask;
        /// <summary>
        /// Invoked by GroupView_Close before the view closes, so the opener can refresh.
        /// </summary>
        public Action ViewUpdater;

        /// <summary>
        /// Ids to install or update right after load, set by the opener through UpdateGroupIds;
        /// null or empty means nothing runs automatically.
        /// </summary>
        private int[] updateGroupIds;
        /// <summary>
        /// Chooses the wording of the final message in SetStatus; defaults to Update.
        /// </summary>
        private UpdateType updateType = UpdateType.Update;
        public int[] UpdateGroupIds { set => updateGroupIds = value; }
        public UpdateType UpdateType { set => updateType = value; }

        /// <summary>
        /// True only while the group being processed is the last id of the batch, so a single
        /// completion message is shown per batch.
        /// </summary>
        private bool showUpdateCompleteMessage;

        /// <summary>
        /// The group whose task is running; SetStatus marks it up to date on completion.
        /// </summary>
        private Group currentGroup;
        /// <summary>
        /// Toggled by GroupView_UpdateMethodChanged and passed to each new update task; starts
        /// false.
        /// </summary>
        private bool replaceUpdate;

        public GroupView(IDSWindowController wc) : base(wc)
        {
            unlockService = TinyIoCContainer.Current.Resolve<IUnlockService>();
            groupRepository = TinyIoCContainer.Current.Resolve<IGroupRepository>();
            settingsRepository = TinyIoCContainer.Current.Resolve<ISettingsRepository>();
            groupHelper = TinyIoCContainer.Current.Resolve<GroupHelper>();
        }

        /// <summary>
        /// The server refresh is awaited before the list is sent, so isAtLeastOneGroupUnlocked
        /// reflects the refreshed data.
        /// </summary>
        public async void GroupView_Loaded()
        {
            ShowProgressDialog("Please wait...");

            await unlockService.UpdateConfettiFromServerAsync();

            HideProgressDialog();

            DSCallConfig.SetMethod("groupView_Initialize")
                        .AddParam("groups", groupRepository.GetList().ToJson())
                        .AddParam("isAtLeastOneGroupUnlocked", unlockService.IsAtLeastOneGroupUnlocked)
                        .Run(this);

            var isAppUpdateAvailable = RRWindow.Instance.IsUpdateAvailable();

            // An available app update takes precedence: preset group installs run only after the
            // user declines it.
            if (isAppUpdateAvailable)
            {
                ConfirmAppUpdate();   
            }
            else
            {
                InstallGroupsIfNeeded();
            }
        }

        private void ConfirmAppUpdate()
        {
			// The version placeholder is removed from the text, so the dialog shows the message
			// without a version. Buttons are passed as No then Yes, and the callback treats
			// variant 1 as acceptance.
			ShowConfirmationDialog("DrareVia", TextConstants.NEW_VERSION_AVAILABLE_MESSAGE.Replace("(<%VERSION%>)", ""),
                                   CheckForAppUpdateConfirmationCallback, "No", "Yes");
        }

        public void CheckForAppUpdateConfirmationCallback(int variant)
        {
            // Accepting starts the app update on the main thread and skips group installation; any
            // other answer goes on to the preset installs.
            if (variant == 1)
            {
                var win = RRWindow.Instance;
                win.InvokeOnMainThread(() =>
                {
                    win.StartUpdate();
                });
                return;
            }

            InstallGroupsIfNeeded();
        }

        private void InstallGroupsIfNeeded()
        {
            // The null-conditional keeps a null array from throwing, since a null Length never
            // compares greater than 0.
            if (updateGroupIds?.Length > 0)
			{
				InstallOrUpdateGroups(updateGroupIds);
			}
        }

        public void UpdateGroupsList()
        {
            DSCallConfig.SetMethod("groupView_UpdateGroupsList")
                        .AddParam("groups", groupRepository.GetList().ToJson())
                        .AddParam("isAtLeastOneGroupUnlocked", unlockService.IsAtLeastOneGroupUnlocked)
                        .Run(this);
        }

        public void GroupView_SelectGroup(int groupId)
        {
            // Unknown or not-yet-installed groups are ignored. The switch runs on a background
            // thread between progress dialog calls and then closes the view, which also invokes
            // ViewUpdater.
            var selectedGroup = groupRepository.GetGroupById(groupId);
            if (selectedGroup == null || groupRepository.IsInstalled(selectedGroup) == false)
            {
                return;
            }

            DSThread.RunInBackground(() =>
            {
                ShowProgressDialog("Please wait...");
                groupHelper.ChangeGroup(selectedGroup);
                HideProgressDialog();

                GroupView_Close();
            });
        }

        public void GroupView_CheckForUpdateOrInstallGroup(int groupId)
        {
            InstallOrUpdateGroups(new int[] { groupId });
        }

        /// <summary>
        /// Takes a comma-separated id list: "3,5" becomes [3, 5]. Each piece goes through
        /// Convert.ToInt32, so an empty or non-numeric piece, such as the one after the comma in
        /// "3,", throws FormatException.
        /// </summary>
        public void GroupView_MultipleUpdateOrInstallGroup(string groups)
        {
            if(string.IsNullOrEmpty(groups) == false)
            {
                var ids = groups.Split(',').Select(x => Convert.ToInt32(x)).ToArray();
                InstallOrUpdateGroups(ids);
            }
        }

        /// <summary>
        /// Runs the whole batch on one background thread. Resetting updateTask first keeps a cancel
        /// from an earlier batch from stopping this one. A cancel is checked at the top of each
        /// iteration, so it stops only the groups not yet started. For ids [4, 7, 9], the first
        /// status reads "... group 1 of 3".
        /// </summary>
        private void InstallOrUpdateGroups(IEnumerable<int> groupsIds)
        {
            DSThread.RunInBackground(() =>
            {
                updateTask = null;
                var currentGroupIndex = 1;
                foreach (var groupId in groupsIds)
                {
                    if(updateTask != null && updateTask.IsCancelled)
                    {
                        break;
                    }

                    currentGroup = groupRepository.GetGroupById(groupId);

                    UpdateGroupStatus(currentGroup, currentGroupIndex, groupsIds.Count());

                    // An id with no matching group gets no task and no status message, but still
                    // uses up its index number.
                    if (currentGroup != null)
                    {
                        updateTask = groupHelper.GetUpdateTaskAndInstallUserDb(currentGroup, this, replaceUpdate);
                        // Compares against the last id, so if that id also occurs earlier in the
                        // list, the earlier group sets the flag too.
                        showUpdateCompleteMessage = groupId == groupsIds.Last();
                        updateTask.Start();
                    }
                    // The status names the group just done with its own index; the index then
                    // moves on to the next group.
                    UpdateGroupStatus(currentGroup, currentGroupIndex++, groupsIds.Count());
                }
            });
        }

        /// <summary>
        /// Does nothing for a missing group or once the running task is cancelled. The verb depends
        /// on whether the group is installed at the moment of the call, giving text such as
        /// "Installing &lt;name&gt; group 2 of 3".
        /// </summary>
        private void UpdateGroupStatus(Group group, int groupNumber, int countGroups)
        {
            if (group == null || (updateTask != null && updateTask.IsCancelled))
            {
                return;
            }

            var groupMessage = groupRepository.IsInstalled(group) ? "Updating" : "Installing";
            var message = $"{groupMessage} {group.Name} group {groupNumber} of {countGroups}";
            DSCallConfig.SetMethod("groupView_UpdateGroupStatus")
                        .AddParam("message", message)
                        .AddParam("currentGroup", groupNumber)
                        .AddParam("countGroup", countGroups)
                        .Run(this);
        }

        public void GroupView_UnlockGroup(int groupId)
        {
            // Opens the unlock screen modally with UpdateGroupsList as its callback, so the list
            // and unlock flag are resent when it calls back.
            var view = new UnlockView(RRWindow.ViewManager);
            view.ViewUpdater = UpdateGroupsList;
            view.ShowModal(1024, 768);
        }

        #region Quick Update View

        /// <summary>
        /// Each quick-update action comes as a pair: the first lists the affected groups in a
        /// No/Yes dialog, and its confirmation handler runs the batch on variant 1. The
        /// confirmation handler queries the ids again instead of reusing the ones shown.
        /// </summary>
        public void GroupView_UpdateCurrent()
        {
            var message = GetMessageForQuickUpdate(new int[] { settingsRepository.GroupId });
            ShowQuickUpdateMessage(message, GroupView_UpdateCurrentConfirmation);
        }

        public void GroupView_UpdateCurrentConfirmation(int variant)
        {
            if (variant == 1)
            {
                InstallOrUpdateGroups(new int[] { settingsRepository.GroupId });
            }
        }

        public void GroupView_UpdateActivated()
        {
            var message = GetMessageForQuickUpdate(groupRepository.GetActivatedIds());
            ShowQuickUpdateMessage(message, GroupView_UpdateActivatedConfirmation);
        }

        public void GroupView_UpdateActivatedConfirmation(int variant)
        {
            if (variant == 1)
            {
                InstallOrUpdateGroups(groupRepository.GetActivatedIds());
            }
        }

        public void GroupView_UpdateInstalled()
        {
            var message = GetMessageForQuickUpdate(groupRepository.GetInstalledIds());
            ShowQuickUpdateMessage(message, GroupView_UpdateInstalledConfirmation);
        }

        public void GroupView_UpdateInstalledConfirmation(int variant)
        {
            if (variant == 1)
            {
                InstallOrUpdateGroups(groupRepository.GetInstalledIds());
            }
        }

        public void GroupView_UpdateActivatedInstalled()
        {
            var message = GetMessageForQuickUpdate(groupRepository.GetActivatedAndInstalledIds());
            ShowQuickUpdateMessage(message, GroupView_UpdateActivatedInstalledConfirmation);
        }

        public void GroupView_UpdateActivatedInstalledConfirmation(int variant)
        {
            if (variant == 1)
            {
                InstallOrUpdateGroups(groupRepository.GetActivatedAndInstalledIds());
            }
        }

        public void GroupView_UpdateAll()
        {
            var message = GetMessageForQuickUpdate(groupRepository.GetAllIds());
            ShowQuickUpdateMessage(message, GroupView_UpdateAllConfirmation);
        }

        public void GroupView_UpdateAllConfirmation(int variant)
        {
            if (variant == 1)
            {
                InstallOrUpdateGroups(groupRepository.GetAllIds());
            }
        }

        private void ShowQuickUpdateMessage(string message, Action<int> callback)
        {
            ShowConfirmationDialog("DrareVia", message, callback, "No", "Yes");
        }

        /// <summary>
        /// Builds HTML: the confirmation text, two line breaks, then each group name in its own
        /// div.
        /// </summary>
        private string GetMessageForQuickUpdate(IEnumerable<int> ids)
        {
            var groups = groupRepository.GetList(ids);
            return TextConstants.UPDATE_CONFIRMATION_MESSAGE + " <br/><br/>  " + String.Join("", groups.Select(x => "<div>" + x.Name + "</div>"));
        }
        #endregion

        public void GroupView_ShowUserInfo()
        {
            ShowMessage("DrareVia", unlockService.User.GetFormatterInfo(), "Close");
        }

        /// <summary>
        /// Only flags the running task. InstallOrUpdateGroups then stops before the next group, and
        /// SetStatus and UpdateGroupStatus stop sending messages.
        /// </summary>
        public void GroupView_Cancel()
        {
            updateTask?.Cancel();
        }

        /// <summary>
        /// Flips rather than sets the flag, so it stays in step with the control only if it is
        /// called once per change.
        /// </summary>
        public void GroupView_UpdateMethodChanged()
        {
            replaceUpdate = !replaceUpdate;
        }
        /// <summary>
        /// Every close path, including the one after a group switch, notifies the opener through
        /// ViewUpdater.
        /// </summary>
        public void GroupView_Close()
        {
            ViewUpdater?.Invoke();

            base.Close();
        }

        /// <summary>
        /// Called by the update task through ITaskUI, since this view is passed to
        /// GetUpdateTaskAndInstallUserDb. It reads updateTask, so it expects a task created by
        /// InstallOrUpdateGroups, and after a cancel every report is dropped. progressValue
        /// defaults to -1 when the caller gives none.
        /// </summary>
        public void SetStatus(TaskStatus status, string text, float progressValue = -1)
        {
            if(updateTask.IsCancelled)
            {
                return;
            }

            DSCallConfig.SetMethod("groupView_SetProgress")
                        .AddParam("status", (int)status)
                        .AddParam("updateText", text)
                        .AddParam("progressValue", progressValue)
                        .Run(this);

            // On completion the current group is marked up to date and the list is resent; only
            // the batch's last group goes on to a message.
            if(status == TaskStatus.Completed)
            {
                if(currentGroup != null)
                {
                    currentGroup.IsUpToDate = true;
                }

                UpdateGroupsList();

                if (showUpdateCompleteMessage)
                {
                    string title = string.Empty;
                    string message = string.Empty;
                    // Install always reports success. Update picks between "Up to date!" and
                    // "Update complete!" by the task's IsUpToDate. Any other UpdateType leaves the
                    // title and message empty.
                    switch (updateType)
                    {
                        case UpdateType.Install:
                            title = "Install complete!";
                            message = TextConstants.TEST_GROUP_SUCCESFULLY_INSTALLED;
                            break;
                        case UpdateType.Update:
                            if (updateTask.IsUpToDate)
                            {
                                title = "Up to date!";
                                message = TextConstants.DATA_IS_UPTODATE;
                            }
                            else
                            {
                                title = "Update complete!";
                                message = TextConstants.UPDATE_SUCCESSFULL;
                            }
                            break;
                    }

                    ShowMessage(title, message, "OK");
                }
            }
        }
        /// <summary>
        /// Public refresh hook that resends the group list.
        /// </summary>
        public void ViewUpdated()
        {
            UpdateGroupsList();
        }
    }
}
