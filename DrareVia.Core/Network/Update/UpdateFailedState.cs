/*
 * Terminal state after SetStepFailed: every step does nothing except RemoveUpdateDatabase, which
 * Start still calls afterwards, so a failed run deletes the temporary update database if it
 * exists.
 */
using CommonLibrary.FileSystem;
using System;

namespace DrareVia.Core.Network.Update
{
    public class UpdateFailedState : IUpdateState
    {
        private UpdateTask updateTask;
        private ITaskUI updateTaskUI;

        public UpdateFailedState(UpdateTask updateTask)
        {
            this.updateTask = updateTask;
            updateTaskUI = updateTask.UpdateTaskUI;
        }

        public void CheckReachability()
        {}

        public void DownloadUpdate()
        {}

        public void UpdateDatabase()
        {}

        public void RemoveUpdateDatabase()
        {
            try
            {
                if (updateTask.ExistsUpdateDb)
                {
                    DSFile.Delete(updateTask.Config.UpdateDbName);
                }
            }
            catch (Exception e)
            {
                // Calling SetStepFailed again keeps this state and replaces the shown message with
                // the delete error.
                updateTask.SetStepFailed(e.Message);
            }
        }

        public void AudioUpdate()
        {}
    }
}
