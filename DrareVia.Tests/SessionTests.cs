/*
 * Checks saving sessions on the device and in the cloud, loading, renaming and deleting them, and
 * the cloud account views, with the program running as the demo, so cloud session and sync
 * requests end in the demo message. Saving finishes asynchronously, so the tests wait for the
 * view's Close call before reading the SESSION and QUESTION tables. Integer columns come back as
 * long, hence the 0L and 20L values.
 */
using System.Linq;
using NUnit.Framework;
using DrareVia.Common.Desktop.Views;
using DrareVia.Core.Contracts.Services;
using DrareVia.Core.Ralrevia;
using DSWebAppFramework.Common;
using Newtonsoft.Json.Linq;

namespace DrareVia.Tests
{
    /// <summary>
    /// Saving and loading sessions, the cloud account, and the demo's refusals of the cloud.
    /// </summary>
    [TestFixture]
    public class SessionTests : ProgramTest
    {
        /// <summary>
        /// Opens the save view from the study view and picks the location: 0 for this device, 1 for
        /// the cloud in these tests. It then saves under the name and waits for the view to close,
        /// so the save has finished before the caller reads the database.
        /// </summary>
        private DSView SaveSession(StudyQuestionView study, string name, int location = 0)
        {
            study.StudyQuestionView_SaveSession();
            var save = View("SaveSessionView");
            Call(save, "SaveSessionView_SaveLocationChanged", location);
            Call(save, "SaveSessionView_Save", name);
            WaitFor(save, "Close");
            return save;
        }

        [Test]
        public void SaveSession_OnThisDevice_KeepsTheSessionAndItsQuestions()
        {
            var study = StartStudy();
            study.StudyQuestionView_SaveSession();
            var save = View("SaveSessionView");
            // The suggested name is the name of the current test, and an empty name keeps the view
            // open.
            Assert.That(Last(save, "saveSessionView_Initialize")["sessionName"], Is.EqualTo("Private Pilot Oral Exam"));
            Call(save, "SaveSessionView_Save", "");
            Assert.That(save.IsClosed, Is.False);

            Call(save, "SaveSessionView_Save", "Morning");
            WaitFor(save, "Close");
            Assert.That(Last(save, "ShowMessage")["text"], Is.EqualTo(RalreviaHelper.TextConstants.SESSION_SUCCESSFULLY_SAVED));
            // A device-only session is stored as unsynchronized, and its questions keep the study
            // order through ORDINAL.
            var row = Query("SELECT ID, SYNCHRONIZED FROM SESSION WHERE NAME='Morning'").Single();
            Assert.That(row["SYNCHRONIZED"], Is.EqualTo(0L));
            Assert.That(Query("SELECT QUESTIONID FROM QUESTION WHERE SESSIONID=" + row["ID"] + " ORDER BY ORDINAL").Select(r => r["QUESTIONID"]),
                Is.EqualTo(new[] { 20L, 40L, 60L, 80L }));
        }

        [Test]
        public void SaveSession_ToTheCloudInDemo_IsRefusedAndKeptOnThisDevice()
        {
            // The cloud location is refused in the demo, but the session is still saved to the
            // device, unsynchronized. The message says so after the demo text.
            var save = SaveSession(StartStudy(), "Cloudy", 1);

            Assert.That((string)Last(save, "ShowMessage")["text"], Does.StartWith(RalreviaHelper.TextConstants.CLOUD_SESSION_DEMO_MESSAGE)
                .And.EndWith("Your session has been saved, but to this device only."));
            Assert.That(Query("SELECT SYNCHRONIZED FROM SESSION WHERE NAME='Cloudy'").Single()["SYNCHRONIZED"], Is.EqualTo(0L));
        }

        [Test]
        public void LoadSession_ListsRenamesLoadsAndDeletesAfterConfirmation()
        {
            var study = StartStudy();
            study.StudyQuestionView_ShowNextQuestion();
            SaveSession(study, "Morning");
            var id = (long)Query("SELECT ID FROM SESSION WHERE NAME='Morning'").Single()["ID"];

            Menu.MenuView_ExamOptions();
            View<ExamOptionsView>().ExamOptionsView_LoadSavedSessionView();
            var load = View<LoadSessionView>();
            var sessions = JArray.Parse((string)WaitFor(load, "loadSessionView_Initialize")["localSessions"]);
            Assert.That(sessions.Select(s => (long)s["id"]), Is.EqualTo(new[] { id }));

            // Renaming trims the surrounding spaces, and the list is rebuilt with the new name.
            load.LoadSessionView_UpdateSessionName(id, 1, " Evening ");
            Assert.That((string)JArray.Parse((string)WaitFor(load, "loadSessionView_Initialize", 2)["localSessions"])[0]["name"], Is.EqualTo("Evening"));

            // The third argument picks the action. 0 loads the session, making it the current one
            // and opening the study view with its questions. 1 deletes the session once the
            // confirmation is answered with 1.
            load.LoadSessionView_SelectSession(id, 1, 0);
            WaitFor(load, "Close");
            var loaded = (StudyQuestionView)RRWindow.ViewManager.CurrentView;
            Assert.That(Resolve<ISessionService>().Current.Name, Is.EqualTo("Evening"));
            Assert.That(Html(loaded), Does.Contain("Which medical certificate"));

            Menu.MenuView_ExamOptions();
            View<ExamOptionsView>().ExamOptionsView_LoadSavedSessionView();
            load = View<LoadSessionView>();
            load.LoadSessionView_SelectSession(id, 1, 1);
            WaitFor(load, "ShowConfirmationDialog").Answer(1);
            WaitFor(load, "loadSessionView_Initialize", 2);
            // Rows with ID 0 are left out of the check, so it only shows that the saved session is
            // gone.
            Assert.That(Query("SELECT ID FROM SESSION WHERE ID<>0"), Is.Empty);
        }

        [Test]
        public void LoadSession_CloudListAndCopyInDemo_AreRefused()
        {
            SaveSession(StartStudy(), "Morning");
            var id = (long)Query("SELECT ID FROM SESSION WHERE NAME='Morning'").Single()["ID"];
            // Here the load view is built and shown directly instead of through the menu.
            var load = new LoadSessionView(RRWindow.ViewManager);
            load.ShowModal(1024, 768);

            // Refreshing the cloud list and action 3 on a session are both refused in the demo,
            // and the local session stays in place.
            load.LoadSessionView_RefreshSessionList();
            Assert.That(WaitFor(load, "ShowMessage")["text"], Is.EqualTo(RalreviaHelper.TextConstants.CLOUD_SESSION_DEMO_MESSAGE));
            load.LoadSessionView_SelectSession(id, 1, 3);
            Assert.That(WaitFor(load, "ShowMessage", 2)["text"], Is.EqualTo(RalreviaHelper.TextConstants.CLOUD_SESSION_DEMO_MESSAGE));
            Assert.That(Query("SELECT ID FROM SESSION WHERE ID<>0").Count, Is.EqualTo(1));
        }

        [Test]
        public void CloudAccount_LogsInLogsOutAndDeletesTheAccount()
        {
            Menu.MenuView_CloudAccount();
            var account = View<CloudAccountView>();
            // Logging in closes the view and switches the menu to logged in. The stored password
            // setting must not contain the password as typed.
            account.CloudAccountView_Save("pilot@example.com", "secret1");
            WaitFor(account, "Close");
            Assert.That(Last(Menu, "menuView_viewUpdated")["isLoggedIn"], Is.True);
            Assert.That((string)Query("SELECT VALUE FROM SETTING WHERE NAME='USER_PASSWORD'").Single()["VALUE"], Does.Not.Contain("secret1"));

            // After a restart the account view gets the password back as typed, so the stored form
            // can be turned back into it.
            Start();
            Menu.MenuView_CloudAccount();
            account = View<CloudAccountView>();
            Assert.That(Last(account, "cloudAccountView_Initialize")["password"], Is.EqualTo("secret1"));
            account.CloudAccountView_AutoSyncChanged();
            Assert.That(Resolve<DrareVia.Core.Contracts.Repositories.IUserSettingsRepository>().IsAutoSync, Is.False);
            account.CloudAccountView_LogOut();
            Assert.That(Last(account, "ShowMessage")["text"], Is.EqualTo(RalreviaHelper.TextConstants.LOGOUT_SUCCESSFULL));
            Assert.That(Last(Menu, "menuView_viewUpdated")["isLoggedIn"], Is.False);

            account.CloudAccountView_Save("pilot@example.com", "secret1");
            WaitFor(account, "Close");
            Menu.MenuView_CloudAccount();
            account = View<CloudAccountView>();
            // Deleting the account takes two confirmations; the second has an agree checkbox and
            // names the account in its text. Afterwards the view is initialized again with an
            // empty email.
            account.CloudAccountView_DeleteAccount();
            Last(account, "ShowConfirmationDialog").Answer(1);
            var second = Last(account, "ShowConfirmationDialogWithAgreeCheckbox");
            Assert.That((string)second["text"], Does.Contain("your pilot@example.com account"));
            second.Answer(1);
            Assert.That(WaitFor(account, "ShowMessage")["text"], Is.EqualTo(RalreviaHelper.TextConstants.DELETE_ACCOUNT_SUCCESSFULL));
            Assert.That(Last(account, "cloudAccountView_Initialize")["email"], Is.Empty);
        }

        [Test]
        public void CloudAccount_RefusesMalformedCredentialsAndAWrongPassword()
        {
            Menu.MenuView_CloudAccount();
            var account = View<CloudAccountView>();
            // Both problems are reported together in one message, joined by a line break.
            account.CloudAccountView_Save("pilot-at-example", "123");
            Assert.That(Last(account, "ShowMessage")["text"],
                Is.EqualTo("Please enter a valid email address.<br/>The password must have at least 6 characters."));

            account.CloudAccountView_Save("copilot@example.com", "secret1");
            WaitFor(account, "Close");
            Menu.MenuView_CloudAccount();
            account = View<CloudAccountView>();
            // Once the account exists, a different password is refused and the user stays logged
            // out.
            account.CloudAccountView_Save("copilot@example.com", "wrong-password");
            Assert.That(WaitFor(account, "ShowMessage")["text"], Is.EqualTo("The password is not correct for this account."));
            Assert.That(Resolve<DrareVia.Core.Contracts.Repositories.IUserSettingsRepository>().IsLoggedIn, Is.False);
        }

        [Test]
        public void CloudAccount_LostPasswordAndPrivacyPages()
        {
            Menu.MenuView_CloudAccount();
            var account = View<CloudAccountView>();
            // The lost-password page opens inside the program, while the privacy policy goes to
            // the host as a web page.
            account.CloudAccountView_LostPassword();
            Assert.That(Last(View<InnerWebView>(), "innerWebView_Initialize")["url"], Is.EqualTo("https://www.vendor-cloud.example/script/cloudsync/default.aspx?action=getuserinfo"));
            account.CloudAccountView_PrivacyPolicy();
            Assert.That(Window.Log, Has.Member("WebPage http://www.vendor-cloud.example/privacypolicy"));
        }

        [Test]
        public void CloudSyncAndSettingsUpload_InDemo_EndWithTheDemoMessage()
        {
            // Both services are called directly and waited on. In the demo each returns a result
            // whose Error is the demo message instead of throwing.
            var sync = Resolve<ISyncCloudService>().SyncUserDataAsync().Result;
            var settings = Resolve<ISettingCloudService>().SendSettingsAsync().Result;

            Assert.That(sync.Error, Is.EqualTo(RalreviaHelper.TextConstants.CLOUD_SESSION_DEMO_MESSAGE));
            Assert.That(settings.Error, Is.EqualTo(RalreviaHelper.TextConstants.CLOUD_SESSION_DEMO_MESSAGE));
        }
    }
}
