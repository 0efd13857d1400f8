/*
 * Second step of the update state machine: it builds the data update URL and downloads the file to
 * the config's update database path, reporting progress in megabytes. It then moves UpdateTask to
 * the database update state. Download errors become the failure message, and other steps called
 * here are out of order and fail the task.
 */
using CommonLibrary.Extensions;
using CommonLibrary.Network;
using System;

namespace DrareVia.Core.Network.Update
{
    public class DownloadUpdateState : IUpdateState
    {
        private UpdateTask updateTask;
        private ITaskUI updateTaskUI;

        public DownloadUpdateState(UpdateTask updateTask)
        {
            this.updateTask = updateTask;
            updateTaskUI = updateTask.UpdateTaskUI;
        }

        public void CheckReachability()
        {
            updateTask.SetStepFailed("Update failed");
        }

        public void DownloadUpdate()
        {
            updateTaskUI.SetStatus(TaskStatus.Working, "Downloading updates ...");
            // The URL is rebuilt from the config on every call, so it reflects the data update
            // type set at that moment.
            var dataUpdateUrl = new DataUpdateUrl(updateTask.Config);
            var url = dataUpdateUrl.GetUrlString();
            // The token comes from the config's shared source, which UpdateTask.Cancel cancels.
            var cancellationToken = updateTask.Config.TokenSource.Token;
            try
            {
                NetworkHelper.DownloadFile(url, updateTask.Config.UpdateDbName, cancellationToken, (fileLength, currentLength) =>
                {
                    var progress = (int)((currentLength / fileLength) * 100);
                    var status = $"Downloading file...   {currentLength.BytesToMegabytes().ToString("F")} / {fileLength.BytesToMegabytes().ToString("F")} Mb";
                    updateTaskUI.SetStatus(TaskStatus.Working, status, progress);
                });
                // Skipped if Cancel ran during the download, so the cancelled state is kept.
                if (!updateTask.IsCancelled)
                {
                    updateTask.CurrentState = updateTask.UpdateDatabaseState;
                }
            }
            catch (Exception e)
            {
                updateTask.SetStepFailed(e.Message);
            }
        }

        public void UpdateDatabase()
        {
            updateTask.SetStepFailed("Update failed");
        }

        public void RemoveUpdateDatabase()
        {
            updateTask.SetStepFailed("Update failed");
        }

        public void AudioUpdate()
        {
            updateTask.SetStepFailed("Update failed");
        }
    }
}
