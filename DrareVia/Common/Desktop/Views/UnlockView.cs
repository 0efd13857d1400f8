/*
 * Lets the user unlock content with a confetti code or relock the app. On load the page learns
 * whether any group is already unlocked. A submitted code is either a relock word, a valid code
 * that is applied, or rejected with an alert. Closing runs the ViewUpdater callback first.
 */
using DSWebAppFramework.Common;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Ralrevia;
using DrareVia.Core.Unlock;
using DrareVia.Core.Utils;
using System;
using TinyIoC;

namespace DrareVia.Common.Desktop.Views
{
    /// <summary>
    /// This Class is the JavaScript to C# Interface for the Unlock
    /// </summary>
    public class UnlockView : DSView
    {
        private readonly IUnlockService unlockService;
        public Action ViewUpdater;

        public UnlockView(IDSWindowController wc) : base(wc)
        {
            this.unlockService = TinyIoCContainer.Current.Resolve<IUnlockService>();
        }

        public void UnlockView_Loaded() =>
            DSCallConfig.SetMethod("unlockView_Initialize")
                .AddParam("isAtLeastOneGroupUnlocked", unlockService.IsAtLeastOneGroupUnlocked)
                .Run(this);

        public void UnlockView_ProcessConfetti(string confetti)
        {
            // The exact, case-sensitive words LOCK and RELOCK relock instead of unlocking, and are
            // checked first so they never reach IsValidConfetti.
            if (confetti == "LOCK" || confetti == "RELOCK")
            {
                unlockService.Relock();
                ShowMessage("DrareVia", "Relock of app SUCCESSFUL", "Close");
            }
            else if (unlockService.IsValidConfetti(confetti))
            {
                unlockService.ProcessConfetti(confetti);
                DSCallConfig.SetMethod("unlockView_UnlockSuccessed").Run(this);
            }
            else
            {
                ShowMessage("DrareVia", RalreviaHelper.TextConstants.NOT_VALID_CONFETTI_ALERT, "Close");
            }
        }

        public void UnlockView_BuyNow() => RRWindow.Instance.OpenSystemFeature(SystemFeature.OpenUrl, RalreviaHelper.TextConstants.BUY_NOW_URL);

        public void UnlockView_OpenHelpdesk() => RRWindow.Instance.OpenSystemFeature(SystemFeature.OpenUrl, RalreviaHelper.TextConstants.HELPDESK_URL);

        public void UnlockView_Close()
        {
            // Runs before Close so whoever set ViewUpdater can react while this view still exists;
            // when it is null, nothing is notified.
            ViewUpdater?.Invoke();
            Close();
        }
    }
}
