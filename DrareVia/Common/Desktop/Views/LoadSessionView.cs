/*
 * Shows the saved sessions in a page and carries out the load, delete, copy and rename actions
 * that the page asks for through its public handlers. Each handler calls ISessionService and shows
 * any failure message in a dialog. It then sends a fresh list back to the page by calling a named
 * script function through DSCallConfig. The local list is sent when the view loads. The cloud list
 * is sent only on refresh, or when the affected session is judged a cloud session. Deleting takes
 * two steps: DeleteSession stores the target in fields, and the confirmation callback reads them.
 */
using CommonLibrary.Exceptions;
using CommonLibrary.Extensions;
using DSWebAppFramework.Common;
using DrareVia.Core.Contracts.Services;
using DrareVia.Core.ViewModels;
using DrareVia.Core.Ralrevia;

using System;
using System.Threading.Tasks;

namespace DrareVia.Common.Desktop.Views
{
    public class LoadSessionView : DSView
    {
        /// <summary>
        /// Resolved once in the constructor and shared by every handler.
        /// </summary>
        private ISessionService sessionService;

        public LoadSessionView(IDSWindowController wc) : base(wc)
        {
            sessionService = TinyIoC.TinyIoCContainer.Current.Resolve<ISessionService>();
        }

        public void LoadSessionView_Loaded()
        {
            UpdateSessionList();
        }

        /// <summary>
        /// With false, it awaits the local list and calls loadSessionView_Initialize with the list
        /// and the help text. With true, it calls loadSessionView_UpdateCloudSessionList only when
        /// the cloud fetch succeeds, and a failed fetch shows nothing. Because it is async void,
        /// callers cannot await it, so their next lines run once it reaches its first await.
        /// </summary>
        private async void UpdateSessionList(bool isCloudSession = false)
        {
            if (isCloudSession)
            {
                (await sessionService.GetCloudListAsync()).OnSuccess(sessions =>
                {
                    DSCallConfig.SetMethod("loadSessionView_UpdateCloudSessionList")
                        .AddParam("cloudSessions", sessions.ToJson())
                        .Run(this);
                });
            }
            else
            {
                DSCallConfig.SetMethod("loadSessionView_Initialize")
                    .AddParam("localSessions", (await sessionService.GetLocalListAsync()).ToJson())
                    .AddParam("SYNC_SESSIONS_HELP_TEXT", RalreviaHelper.TextConstants.SYNC_SESSIONS_HELP_TEXT)
                    .Run(this);
            }
        }

        /// <summary>
        /// The page passes these as plain ints, so the numbers must match what it sends.
        /// </summary>
        private enum Operation
        {
            Load = 0,
            Delete = 1,
            CopyToLocal = 2,
            CopyToCloud = 3,
        }

        public async void LoadSessionView_SelectSession(long sessionId, int groupId, int operation)
        {
            // An int with no matching member, such as 7, hits no case and nothing happens.
            switch ((Operation)operation)
            {
                case Operation.Load:
                    await LoadSession(sessionId, groupId);
                    break;
                case Operation.Delete:
                    // Not awaited because it only opens the confirmation dialog; the actual delete
                    // runs in LoadSessionView_DeleteSessionConfirmation.
                    DeleteSession(sessionId, groupId);
                    break;
                case Operation.CopyToLocal:
                    await CopySessionToLocalAsync(sessionId, groupId);
                    break;
                case Operation.CopyToCloud:
                    await CopySessionToCloudAsync(sessionId, groupId);
                    break;
            }
        }

        /// <summary>
        /// On success, the loaded session becomes current before ShowStudyQuestionView closes this
        /// view. On failure, the message is shown and this view stays open. The progress dialog is
        /// hidden in both cases.
        /// </summary>
        private async Task LoadSession(long sessionId, int groupId)
        {
            ShowProgressDialog("Please wait...");

            (await sessionService.LoadAsync(sessionId))
                .OnSuccess(session =>
                {
                    sessionService.SetCurrent(session);
                    ShowStudyQuestionView();
                })
                .OnFailure(message => ShowMessage("DrareVia", message, "Close"));

            HideProgressDialog();     
        }

        /// <summary>
        /// These hold the pending delete between DeleteSession and its confirmation; a second
        /// delete request before confirming overwrites them.
        /// </summary>
        long deleteId;
        int deleteGroupId;

        private void DeleteSession(long sessionId, int groupId)
        {
            deleteId = sessionId;
            deleteGroupId = groupId;
            ShowConfirmationDialog("DrareVia", RalreviaHelper.TextConstants.DELETE_SESSION_CONFIRMATION, LoadSessionView_DeleteSessionConfirmation, new string[] { "No", "Yes" });
        }

        public async void LoadSessionView_DeleteSessionConfirmation(int variant)
        {
            // Variant is the index of the pressed button in { "No", "Yes" }, so only 1 deletes.
            if (variant == 1)
            {
                ShowProgressDialog("Please wait...");

                // Decided before DeleteAsync runs; the answer chooses which list is redrawn
                // afterward.
                bool isCloudSession = sessionService.IsCloudSession(deleteId);

                (await sessionService.DeleteAsync(deleteId)).OnFailure(message => ShowMessage("DrareVia", message, "Close"));

                UpdateSessionList(isCloudSession);

                HideProgressDialog();
            }
        }

        private async Task CopySessionToLocalAsync(long sessionId, int groupId)
        {
            ShowProgressDialog("Please wait...");

            Result<long> result = (await sessionService.CopyToLocalAsync(sessionId)).OnFailure(message => ShowMessage("DrareVia", message, "Close"));
            // After a successful copy, the new id from result.Value chooses the list; after a
            // failure, the original id does. For example, if copying cloud session 42 returns a
            // local id, IsCloudSession on that id is false and the local list is redrawn.
            UpdateSessionList(sessionService.IsCloudSession(result.IsSuccess ? result.Value : sessionId));

            HideProgressDialog();
        }

        private async Task CopySessionToCloudAsync(long sessionId, int groupId)
        {
            ShowProgressDialog("Please wait...");

            Result<long> result = (await sessionService.CopyToCloudAsync(sessionId)).OnFailure(message => ShowMessage("DrareVia", message, "Close"));
            // Uses the same rule as the copy to local: the new id on success, otherwise the
            // original one.
            UpdateSessionList(sessionService.IsCloudSession(result.IsSuccess ? result.Value : sessionId));

            HideProgressDialog();
        }

        private void ShowStudyQuestionView()
        {
            // This view closes first, then the study view opens full screen.
            Close();
            new StudyQuestionView(RRWindow.ViewManager).ShowFullscreen();
        }

        /// <summary>
        /// Unlike UpdateSessionList(true), a failed cloud fetch here shows its message.
        /// </summary>
        public async void LoadSessionView_RefreshSessionList()
        {
            ShowProgressDialog("Please wait...");

            (await sessionService.GetCloudListAsync()).OnSuccess(sessions =>
            {
                DSCallConfig.SetMethod("loadSessionView_UpdateCloudSessionList")
                    .AddParam("cloudSessions", sessions.ToJson())
                    .Run(this);
            })
            .OnFailure(message => ShowMessage("DrareVia", message, "Close"));

            HideProgressDialog();
        }

        public async void LoadSessionView_UpdateSessionName(long sessionId, int groupId, string newName)
        {
            ShowProgressDialog("Please wait...");

            (await sessionService.RenameAsync(sessionId, newName)).OnFailure(message => ShowMessage("DrareVia", message, "Close"));
            // The list is refreshed even if the rename failed, chosen by whether the renamed id is
            // a cloud session.
            UpdateSessionList(sessionService.IsCloudSession(sessionId));

            HideProgressDialog();
        }

        public void LoadSessionView_Close()
        {
            Close();
        }
    }
}
