/*
 * Drives the main menu page. On load it makes sure a default session exists, sends the page its
 * starting state, then runs the start-up tasks: the demo screen, the telemetry upload and the
 * cloud sync. The other public handlers open modal child views or system features. Child views
 * that change state get a ViewUpdater callback, so the menu sends its state again through
 * menuView_viewUpdated. Services are resolved from the TinyIoC container in the constructor and
 * again in MenuView_GroupChanged, so whatever the container holds after a group change is picked
 * up.
 */
using DSWebAppFramework.Common;
using DrareVia.Core.Contracts.Services;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Ralrevia;
using TinyIoC;
using CommonLibrary.Extensions;
using System.Linq;
using DrareVia.Core.Unlock;

namespace DrareVia.Common.Desktop.Views
{
    public class MenuView : DSView
    {
        /// <summary>
        /// Resolved at construction and reassigned in MenuView_GroupChanged.
        /// </summary>
        private ISessionService sessionService;
        private IMenuImageResolver menuImageResolver;
        private IUserSettingsRepository userSettingsRepository;
        private ITelemetryService telemetryService;
        private ISettingsRepository settingsRepository;
        private ISyncCloudService syncCloudService;

        public MenuView(IDSWindowController wc)
            : base(wc)
        {
            sessionService = TinyIoCContainer.Current.Resolve<ISessionService>();
            menuImageResolver = TinyIoCContainer.Current.Resolve<IMenuImageResolver>();
            userSettingsRepository = TinyIoCContainer.Current.Resolve<IUserSettingsRepository>();
            settingsRepository = TinyIoCContainer.Current.Resolve<ISettingsRepository>();
            telemetryService = TinyIoCContainer.Current.Resolve<ITelemetryService>();
            syncCloudService = TinyIoCContainer.Current.Resolve<ISyncCloudService>();
        }

        public void MenuView_Loaded()
        {
            // This must run first, because the initialize call below reads
            // sessionService.Current.Aircraft.Id for the background image.
            sessionService.LoadDefault();

            // Resolved on each call rather than kept in a field, as in MenuView_ViewUpdated and
            // ShowDemoScreenIfNeeded.
            IUnlockService unlockService = TinyIoCContainer.Current.Resolve<IUnlockService>();

            DSCallConfig.SetMethod("menuView_Initialize")
                .AddParam("menuBackgroundImage", menuImageResolver.GetMenuImageForAircraftId(sessionService.Current.Aircraft.Id))
                .AddParam("isLoggedIn", userSettingsRepository.IsLoggedIn)
                .AddParam("email", userSettingsRepository.Email)
                .AddParam("groupId", settingsRepository.GroupId)
                .AddParam("isAtLeastOneGroupUnlocked", unlockService.IsAtLeastOneGroupUnlocked)
                .AddParam("isCurrentGroupUnlocked", unlockService.IsCurrentGroupUnlocked)
                .AddParam("user", unlockService.User.ToJson())
                .Run(this);

            // Telemetry and sync are async void, so once the telemetry upload reaches its await,
            // the sync check runs without waiting for the upload to finish.
            ShowDemoScreenIfNeeded();

            SendTelemetryDataIfNeeded();

            SyncUserDataIfNeeded();
        }

        private void ShowDemoScreenIfNeeded()
        {
            // Shown only when no group is unlocked and the flag is set. The flag is cleared before
            // showing, so the demo appears once, and its ViewUpdater refreshes the menu when it
            // reports a change.
            if (!TinyIoCContainer.Current.Resolve<IUnlockService>().IsAtLeastOneGroupUnlocked && userSettingsRepository.ShowDemoView)
            {
                userSettingsRepository.ShowDemoView = false;
                new DemoView(RRWindow.ViewManager) { ViewUpdater = MenuView_ViewUpdated }.ShowModal(756, 550);
            }
        }

        private async void SendTelemetryDataIfNeeded()
        {
            // Skipped entirely when there are no stored records, so no progress dialog appears.
            if (telemetryService.HasRecords)
            {
                ShowProgressDialog("Please wait...");

                await telemetryService.SendAsync();

                HideProgressDialog();
            }
        }

        private async void SyncUserDataIfNeeded()
        {
            // Needs both flags. SyncOnStartup is cleared before the sync starts, so loading the
            // menu again does not sync again.
            if (userSettingsRepository.SyncOnStartup && userSettingsRepository.IsAutoSync)
            {
                userSettingsRepository.SyncOnStartup = false;

                ShowProgressDialog("Please wait...");

                await syncCloudService.SyncUserDataAsync();

                HideProgressDialog();
            }
        }

        public void MenuView_HowToUse()
        {
            new HowToUseView(RRWindow.ViewManager).ShowModal(1024, 768);
        }

        public void MenuView_CloudAccount()
        {
            new CloudAccountView(RRWindow.ViewManager) { ViewUpdater = MenuView_ViewUpdated }.ShowModal(800, 540);
        }

        public void MenuView_Update()
        {
            // GroupView gets MenuView_GroupChanged instead of MenuView_ViewUpdated, so services
            // are resolved again before the menu refreshes.
            new GroupView(RRWindow.ViewManager) { ViewUpdater = MenuView_GroupChanged }.ShowModal(1024, 768);
        }

        public void MenuView_SelectAircraft()
        {
            // Group ids 1 to 6 get the aircraft picker. Any other group, such as 7, is sent to
            // PreCheckrideView instead.
            if (new int[] { 1, 2, 3, 4, 5, 6 }.Contains(settingsRepository.GroupId))
            {
                new SelectAircraftView(RRWindow.ViewManager) { ViewUpdater = MenuView_ViewUpdated }.ShowModal(1024, 768);
            }
            else
            {
                new PreCheckrideView(RRWindow.ViewManager).ShowModal(1024, 768);
            }
        }

        public void MenuView_ExamOptions()
        {
            new ExamOptionsView(RRWindow.ViewManager).ShowModal(1024, 768);
        }

        public void MenuView_PreCheckrideChecklist()
        {
            new PreCheckrideView(RRWindow.ViewManager).ShowModal(1024, 768);
        }

        public void MenuView_Exit()
        {
            RRWindow.Instance.TerminateApplication();
        }

        public void MenuView_OpenCheckride()
        {
            RRWindow.Instance.OpenSystemFeature(SystemFeature.OpenDefaultBrowser, "http://www.vendor.example");
        }

        public void MenuView_Logout()
        {
            // The button order sets the callback index: 0 is "Yes - Log Out".
            ShowConfirmationDialog("DrareVia", RalreviaHelper.TextConstants.LOGOUT_ALERT, MenuView_LogoutAlert, new string[] { "Yes - Log Out", "No - Stay Logged in" });
        }

        public void MenuView_LogoutAlert(int variant)
        {
            // Clears the stored login and credentials, then sends the logged-out state to the
            // page.
            if (variant == 0)
            {
                userSettingsRepository.IsLoggedIn = false;
                userSettingsRepository.Email = string.Empty;
                userSettingsRepository.Password = string.Empty;
                MenuView_ViewUpdated();
            }
        }

        /// <summary>
        /// Sends the same parameters as menuView_Initialize to a different script function, so both
        /// lists must stay in step with the page. It reads sessionService.Current.Aircraft.Id, so a
        /// current session must exist, as MenuView_Loaded makes sure.
        /// </summary>
        public void MenuView_ViewUpdated()
        {
            IUnlockService unlockService = TinyIoCContainer.Current.Resolve<IUnlockService>();

            DSCallConfig.SetMethod("menuView_viewUpdated")
                .AddParam("menuBackgroundImage", menuImageResolver.GetMenuImageForAircraftId(sessionService.Current.Aircraft.Id))
                .AddParam("isLoggedIn", userSettingsRepository.IsLoggedIn)
                .AddParam("email", userSettingsRepository.Email)
                .AddParam("groupId", settingsRepository.GroupId)
                .AddParam("isAtLeastOneGroupUnlocked", unlockService.IsAtLeastOneGroupUnlocked)
                .AddParam("isCurrentGroupUnlocked", unlockService.IsCurrentGroupUnlocked)
                .AddParam("user", unlockService.User.ToJson())
                .Run(this);
        }

        public void MenuView_ShowUnlockView()
        {
            new UnlockView(RRWindow.ViewManager) { ViewUpdater = MenuView_ViewUpdated }.ShowModal(1024, 768);
        }

        public void MenuView_BuyNow()
        {
            // Opens the unlock view, whose ViewUpdater refreshes the menu, then opens the purchase
            // link in the default browser.
            MenuView_ShowUnlockView();
            RRWindow.Instance.OpenSystemFeature(SystemFeature.OpenDefaultBrowser, RalreviaHelper.TextConstants.BUY_NOW_URL);
        }

        /// <summary>
        /// Resolves every service field again before refreshing, so the menu reads from the
        /// services the container holds after the group change.
        /// </summary>
        public void MenuView_GroupChanged()
        {
            sessionService = TinyIoCContainer.Current.Resolve<ISessionService>();
            menuImageResolver = TinyIoCContainer.Current.Resolve<IMenuImageResolver>();
            userSettingsRepository = TinyIoCContainer.Current.Resolve<IUserSettingsRepository>();
            settingsRepository = TinyIoCContainer.Current.Resolve<ISettingsRepository>();
            telemetryService = TinyIoCContainer.Current.Resolve<ITelemetryService>();
            syncCloudService = TinyIoCContainer.Current.Resolve<ISyncCloudService>();

            MenuView_ViewUpdated();
        }
    }
}
