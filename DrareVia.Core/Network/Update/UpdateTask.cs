/*
 * Runs one data update as a state machine. The constructor creates one instance of each state, all
 * sharing this task and its config, and starts in CheckReachabilityState. Start then calls the
 * four steps in a fixed order on whatever state is current. Each working state handles only its
 * own step and then sets CurrentState to the next one. SetStepFailed and Cancel switch to terminal
 * states that ignore later steps.
 */
using System;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Ralrevia;
using static DrareVia.Core.Ralrevia.RalreviaHelper;

namespace DrareVia.Core.Network.Update
{
    public class UpdateTask
    {
        private IUserSettingsRepository userSettingRepository;
        private IUpdateState currentState;

        public UpdateConfig Config { get; }

        public DataUpdateType CurrentDataUpdateType
        {
            get
            {
                return Config.DataUpdateType;
            }
        }
        public AudioUpdateType CurrentAudioUpdateType
        {
            get
            {
                return Config.AudioUpdateType;
            }
        }
        public ITaskUI UpdateTaskUI
        {
            get
            {
                return Config.UpdateTaskUI;
            }
        }
        /// <summary>
        /// Write-only; the states use it to advance, and IsCancelled and IsFailed compare it by
        /// reference with the shared state instances.
        /// </summary>
        public IUpdateState CurrentState
        {
            set
            {
                currentState = value;
            }
        }
        public CheckReachabilityState CheckReachabilityState  { get; }
        public DownloadUpdateState DownloadUpdateState  { get; }
        public UpdateDatabaseState UpdateDatabaseState  { get; }
        public RemoveUpdateDatabaseState RemoveUpdateDatabaseState  { get; }
        public UpdateFailedState UpdateFailedState  { get; }
        public UpdateCancelledState UpdateCancelledState  { get; }

        public bool IsCancelled
        {
            get
            {
                return currentState == UpdateCancelledState;
            }
        }

        public bool IsFailed
        {
            get
            {
                return currentState == UpdateFailedState;
            }
        }

        /// <summary>
        /// Set by UpdateDatabaseState, and it only chooses which completion message is shown.
        /// </summary>
        public bool IsUpToDate { get; set; }

        public bool ExistsUpdateDb
        {
            get
            {
                return CommonLibrary.FileSystem.DSFile.Exists(Config.UpdateDbName);
            }
        }

        public UpdateTask(UpdateConfig updateConfig)
        {
            Config = updateConfig;
            userSettingRepository = updateConfig.UserSettingsRepository;

            CheckReachabilityState = new CheckReachabilityState(this);
            DownloadUpdateState = new DownloadUpdateState(this);
            UpdateDatabaseState = new UpdateDatabaseState(this);
            RemoveUpdateDatabaseState = new RemoveUpdateDatabaseState(this);
            UpdateFailedState = new UpdateFailedState(this);
            UpdateCancelledState = new UpdateCancelledState(this);

            currentState = CheckReachabilityState;
        }

        public void Start()
        {
            // Each call reads currentState afresh, so a transition made inside one step decides
            // which object handles the next.
            currentState.CheckReachability();
            currentState.DownloadUpdate();
            currentState.UpdateDatabase();
            currentState.RemoveUpdateDatabase();

            CompleteUpdate();
        }

        private void CompleteUpdate()
        {
            // Success is reported only when the current state is neither failed nor cancelled, and
            // LastUpdateDate is stamped only then.
            if (!IsFailed && !IsCancelled)
            {
                userSettingRepository.LastUpdateDate = DateTime.Now;
                var message = IsUpToDate
                    ? TextConstants.DATA_IS_UPTODATE
                    : TextConstants.UPDATE_SUCCESSFULL;
                message += " You will now be returned to the main menu.";
                UpdateTaskUI.SetStatus(TaskStatus.Completed, message);
            }
        }

        /// <summary>
        /// The message goes to the UI before the switch; a step that fails after Cancel also lands
        /// here and replaces the cancelled state.
        /// </summary>
        public void SetStepFailed(string message = "Update failed")
        {
            UpdateTaskUI.SetStatus(TaskStatus.Failed, message);
            currentState = UpdateFailedState;
        }

        public void Cancel()
        {
            UpdateTaskUI.SetStatus(TaskStatus.Cancelled, "Update cancelled");

            // The token is cancelled before the state switch; states check IsCancelled after their
            // work so that they do not advance past this state.
            Config.TokenSource.Cancel(true);
            currentState = UpdateCancelledState;
        }

        public enum DataUpdateType
        {
            Replace, Patch
        }

        public enum AudioUpdateType
        {
            Normal
        }
    }
}
