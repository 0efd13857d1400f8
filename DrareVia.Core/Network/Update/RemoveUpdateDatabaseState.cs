/*
 * Final step of a successful run: it deletes the temporary update database if it exists. Unlike
 * the other steps, it leaves the current state unchanged, so UpdateTask.CompleteUpdate then
 * reports success. A delete error fails the task, and other steps called here fail it as out of
 * order.
 */
using CommonLibrary.FileSystem;
using System;

namespace DrareVia.Core.Network.Update
{
    public class RemoveUpdateDatabaseState : IUpdateState
    {
        private UpdateTask updateTask;
        private ITaskUI updateTaskUI;

        public RemoveUpdateDatabaseState(UpdateTask updateTask)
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
            updateTask.SetStepFailed("Update failed");
        }

        public void UpdateDatabase()
        {
            updateTask.SetStepFailed("Update failed");
        }

        public void RemoveUpdateDatabase()
        {
            updateTaskUI.SetStatus(TaskStatus.Working, "Removing temporary files ...");
            try
            {
                // Checked first so that a missing file is not treated as an error.
                if (updateTask.ExistsUpdateDb)
                {
                    DSFile.Delete(updateTask.Config.UpdateDbName);
                }
            }
            catch (Exception e)
            {
                updateTask.SetStepFailed(e.Message);
            }
        }

        public void AudioUpdate()
        {
            updateTask.SetStepFailed("Update failed");
        }
    }
}
