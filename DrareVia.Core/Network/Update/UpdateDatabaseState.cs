/*
 * Third step of the update state machine: it records whether the downloaded data is already
 * current and applies the update with the method chosen by the config's data update type. It then
 * calls DataManager.Connect and moves UpdateTask on to removing the temporary file. Any exception
 * becomes the failure message, and other steps called here fail the task as out of order.
 */
using System;

namespace DrareVia.Core.Network.Update
{
    public class UpdateDatabaseState : IUpdateState
    {
        private UpdateTask updateTask;
        private ITaskUI updateTaskUI;
        private DataManager dataManager;
        private DrareVia.Core.Contracts.Persistence.IDSPersistence persistence;

        public UpdateDatabaseState(UpdateTask updateTask)
        {
            this.updateTask = updateTask;
            updateTaskUI = updateTask.UpdateTaskUI;
            dataManager = updateTask.Config.DataManager;
            persistence = updateTask.Config.Persistence;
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
            updateTaskUI.SetStatus(TaskStatus.Working, "Updating database ...");
            try
            {
                // Runs before the update is applied, and its result only changes the completion
                // message; the update is applied either way.
                CheckIfDatabaseUpToDate();
                var updateMethod = DataUpdateMethodFactory.GetUpdateMethod(updateTask.CurrentDataUpdateType);
                updateMethod.UpdateDatabase(updateTask.Config);
                dataManager.Connect();
                if (!updateTask.IsCancelled)
                {
                    updateTask.CurrentState = updateTask.RemoveUpdateDatabaseState;
                }
            }
            catch (Exception e)
            {
                updateTask.SetStepFailed(e.Message);
            }
        }

        private void CheckIfDatabaseUpToDate()
        {
            // The UPDATE context name is reused by PatchMethod, which registers it again.
            persistence.SetDB(updateTask.Config.UpdateDbName, "UPDATE");
            var settingQuery = "SELECT ZSValue FROM ZTBLSETTINGS WHERE ZSName LIKE 'AppDateOfRelease'";
            var dataOfReleaseSetting = persistence.Context["UPDATE"].GetScalar<string>(settingQuery);
            // An AppDateOfRelease value that is null, empty or whitespace counts as up to date.
            updateTask.IsUpToDate = string.IsNullOrWhiteSpace(dataOfReleaseSetting);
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
