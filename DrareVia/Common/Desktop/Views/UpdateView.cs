/*
 * Runs content updates and shows their progress. A patch update starts at once, while a full
 * replace first needs confirmation. Either way an UpdateTask is built from UpdateConfig.Default
 * with this view as its ITaskUI and started on a background thread. The task reports through
 * SetStatus, which forwards status to the page until cancellation and, on completion, offers an OK
 * dialog that closes the view.
 */
using CommonLibrary.Thread;
using DSWebAppFramework.Common;
using DrareVia.Core.Network;
using DrareVia.Core.Network.Update;
using DrareVia.Core.Ralrevia;

namespace DrareVia.Common.Desktop.Views
{
    /// <summary>
    /// This Class is the JavaScript to C# Interface for the UpdateView
    /// </summary>
    public class UpdateView : DSView, ITaskUI
    {
        /// <summary>
        /// The most recently started task; Cancel and SetStatus act on it, and starting another
        /// update replaces it.
        /// </summary>
        private UpdateTask updateTask;

        public UpdateView(IDSWindowController wc) : base(wc) { }
        public void UpdateView_Close() => Close();

        public void UpdateView_UpdateByPatch()
        {
            UpdateConfig config = UpdateConfig.Default
                .WithUpdateTaskUI(this);

            updateTask = new UpdateTask(config);

            DSThread.RunInBackground(() => updateTask.Start());
        }

        public void UpdateView_UpdateByReplace() =>
            ShowConfirmationDialog(
                "DrareVia",
                RalreviaHelper.TextConstants.REDOWNLOAD_ALL,
                UpdateView_UpdateByReplaceCallback,
                new string[] { "Yes, re-download all of the test content.", "Cancel" });

        public void UpdateView_UpdateByReplaceCallback(int variant)
        {
            // Only button 0, the re-download choice, starts the replace update; Cancel (1) does
            // nothing.
            if (variant == 0)
            {
                UpdateConfig config = UpdateConfig.Default
                    .WithReplaceDataUpdateType()
                    .WithUpdateTaskUI(this);

            updateTask = new UpdateTask(config);

            DSThread.RunInBackground(() => updateTask.Start());
            }
        }

        public void UpdateView_Cancel()
        {
            updateTask?.Cancel();
            UpdateView_Close();
        }

        public void SetStatus(TaskStatus status, string text, float progressValue)
        {
            // Once cancelled, later reports are dropped, so the closing view gets no more progress
            // or completion dialog.
            if (updateTask.IsCancelled) return;

            DSCallConfig.SetMethod("updateView_SetProgress")
                .AddParam("status", (int)status)
                .AddParam("updateText", text)
                .AddParam("progressValue", progressValue)
                .Run(this);

            if (status == TaskStatus.Completed)
            {
                ShowConfirmationDialog(
                    "Update complete!",
                    text,
                    UpdateView_UpdateCompletedCallback,
                    new string[] { "OK" });
            }
        }

        public void UpdateView_UpdateCompletedCallback(int variant) => UpdateView_Close();
    }
}
