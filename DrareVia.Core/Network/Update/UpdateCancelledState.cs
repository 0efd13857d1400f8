/*
 * Terminal state after UpdateTask.Cancel: every step does nothing, so the remaining calls in Start
 * fall through and CompleteUpdate, seeing IsCancelled, reports nothing further.
 */
namespace DrareVia.Core.Network.Update
{
    public class UpdateCancelledState : IUpdateState
    {
        private UpdateTask updateTask;
        private ITaskUI updateTaskUI;

        public UpdateCancelledState(UpdateTask updateTask)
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
        {}

        public void AudioUpdate()
        {}
    }
}
