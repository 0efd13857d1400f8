/*
 * First step of the update state machine: it reports a connecting status and asks the configured
 * Reachability whether the server root URL can be reached. On success it hands UpdateTask over to
 * the download state, and a probe exception becomes the failure message. Any other step called
 * while this state is current is out of order and marks the task failed.
 */
using System;
using DrareVia.Core.Network;

namespace DrareVia.Core.Network.Update
{
    public class CheckReachabilityState : IUpdateState
    {
        private UpdateTask updateTask;
        private ITaskUI updateTaskUI;

        public CheckReachabilityState(UpdateTask updateTask)
        {
            this.updateTask = updateTask;
            updateTaskUI = updateTask.UpdateTaskUI;
        }

        public void CheckReachability()
        {
            try
            {
                updateTaskUI.SetStatus(TaskStatus.Working, "Connecting ...");

                if (updateTask.Config.Reachability.IsHostReachable(Constants.FaaTestRootUrl))
                {
                    // Cancel may have switched the task to the cancelled state while the probe
                    // ran, and advancing here would overwrite that state.
                    if (!updateTask.IsCancelled)
                    {
                        updateTask.CurrentState = updateTask.DownloadUpdateState;
                    }
                }
                else
                {
                    updateTask.SetStepFailed("Remote server is unreachable. Please check your network connection.");
                }
            }
            catch (Exception e)
            {
                updateTask.SetStepFailed(e.Message);
            }
        }

        public void DownloadUpdate()
        {
            updateTask.SetStepFailed("Update failed");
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
