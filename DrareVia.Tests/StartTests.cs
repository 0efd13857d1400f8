/*
 * Checks what the program does at start and around the menu: the installed databases and first
 * menu state, the demo prompt, logging out, and which messages count as viewed. It also covers
 * error reports sent at the next menu load, the page component's lookups by name, and the requests
 * handed to the host.
 */
using System.IO;
using System.Linq;
using NUnit.Framework;
using DrareVia.Common.Desktop.Components;
using DrareVia.Common.Desktop.Views;
using DrareVia.Core;
using DrareVia.Core.Contracts.Services;
using DrareVia.Core.Extensions;
using DrareVia.Core.Ralrevia;
using DrareVia.Core.ViewModels;
using DSWebAppFramework.Common;
using Newtonsoft.Json.Linq;

namespace DrareVia.Tests
{
    /// <summary>
    /// The start, the demo prompt, logging out, error reports, the page component, system
    /// features, and the rule of marking the maker's messages as viewed.
    /// </summary>
    [TestFixture]
    public class StartTests : ProgramTest
    {
        [Test]
        public void Start_InstallsTheDefaultGroupAndShowsTheMenu()
        {
            var dataManager = Resolve<DataManager>();
            // Both the main and the user database files exist after the first start, and the menu
            // opens on group 1 with nothing unlocked.
            Assert.That(File.Exists(dataManager.MainDbName) && File.Exists(dataManager.UserDbName), Is.True);
            Assert.That(Window.Title, Is.EqualTo("DrareVia 1.0.0.0"));

            var initialize = Last(Menu, "menuView_Initialize");
            Assert.That(initialize["menuBackgroundImage"], Is.EqualTo("MENU_CESSNA_150"));
            Assert.That(initialize["groupId"], Is.EqualTo(1));
            Assert.That(initialize["isLoggedIn"], Is.False);
            Assert.That(initialize["isAtLeastOneGroupUnlocked"], Is.False);
            Assert.That(Resolve<ISessionService>().Current.Test.Name, Is.EqualTo("Private Pilot Oral Exam"));
        }

        [Test]
        public void DemoPrompt_ShownOncePerStart_OffersBuyActivateAndClose()
        {
            // Buying from the demo prompt opens the order page, closes the prompt and opens the
            // unlock view.
            var demo = View<DemoView>();
            demo.DemoView_BuyNow();
            Assert.That(Window.Log, Has.Member("WebPage http://www.vendor.example/PRODUCTS/DrareVia/order.asp"));
            Assert.That(demo.IsClosed && !View<UnlockView>().IsClosed, Is.True);

            // Showing another menu in the same run does not bring the prompt back; only a new
            // Start does.
            new MenuView(RRWindow.ViewManager).ShowFullscreen();
            Assert.That(RRWindow.ViewManager.Views().OfType<DemoView>(), Is.Empty);

            Start();
            View<DemoView>().DemoView_Close();
            Assert.That(RRWindow.ViewManager.Views().OfType<DemoView>(), Is.Empty);
        }

        [Test]
        public void Logout_AfterConfirmation_ForgetsTheAccount()
        {
            var userSettings = Resolve<Core.Contracts.Repositories.IUserSettingsRepository>();
            userSettings.Email = "pilot@example.com";
            userSettings.IsLoggedIn = true;

            Menu.MenuView_Logout();
            // In this dialog answer 1 keeps the user logged in, and answer 0 logs out and clears
            // the stored email.
            Last(Menu, "ShowConfirmationDialog").Answer(1);
            Assert.That(userSettings.IsLoggedIn, Is.True);

            Menu.MenuView_Logout();
            Last(Menu, "ShowConfirmationDialog").Answer(0);
            Assert.That(Last(Menu, "menuView_viewUpdated")["isLoggedIn"], Is.False);
            Assert.That(userSettings.Email, Is.Empty);
        }

        [Test]
        public void Messages_MarkedAsViewed_SkipOnlyTheCriticalOnes()
        {
            var userSettings = Resolve<Core.Contracts.Repositories.IUserSettingsRepository>();
            // Unlike MarkAsViewed on a single message, this extension leaves critical messages
            // out, so only the normal one is recorded.
            new[] { new MessageViewModel { Guid = "CRITICAL", Importance = 2 }, new MessageViewModel { Guid = "NORMAL" } }.MarkMessagesAsViewed(userSettings);

            Assert.That(userSettings.ViewedMessagesIds, Is.EquivalentTo(new[] { "NORMAL" }));
        }

        [Test]
        public void ErrorReport_TrackedBeforeAStart_IsSentAtTheNextMenuLoad()
        {
            var telemetry = Resolve<ITelemetryService>();
            // A report tracked before the start stays queued until the menu loads. The test then
            // polls, with a limit of 30, for the queue to empty.
            telemetry.Track(new System.InvalidOperationException("boom"));
            Assert.That(telemetry.HasRecords, Is.True);

            Start();
            WaitFor(Menu, "ShowProgressDialog");
            Assert.That(WaitUntil(() => !Resolve<ITelemetryService>().HasRecords, 30), Is.True);
        }

        [Test]
        public void RalreviaComponent_GivesImageLinksAndTextConstantsByName()
        {
            var component = (RalreviaComponent)((DSBaseWindow)RRWindow.ViewManager).Components.Single();

            // An unknown image name yields an empty string rather than a missing key, while known
            // names resolve to a file in the program's data folder.
            var images = JObject.Parse(component.GetRalreviaImageUrlsCollection("MENU_CESSNA_150", "NO_SUCH_IMAGE"));
            Assert.That((string)images["MENU_CESSNA_150"], Does.StartWith("dswebapp:///").And.EndWith("/RalreviaData/MENU_CESSNA_150.png"));
            Assert.That((string)images["NO_SUCH_IMAGE"], Is.Empty);

            var texts = JObject.Parse(component.GetTextConstantsCollection("HELPDESK_URL", "CHECKRIDECHECKLIST"));
            Assert.That((string)texts["HELPDESK_URL"], Is.EqualTo("http://www.vendor.example/helpdesk"));
            Assert.That((string)texts["CHECKRIDECHECKLIST"], Does.Contain("Pre-checkride checklist"));
        }

        [Test]
        public void SystemFeatures_BrowserLinksAndCalculator_GoToTheHost()
        {
            // The checkride link goes to the default browser, the calculator to the host's own
            // view, and a link from a study question is opened as a URL. The log keeps these three
            // requests in order.
            Menu.MenuView_OpenCheckride();
            var study = StartStudy();
            study.StudyQuestionView_ShowCalculator();
            study.StudyQuestionView_OpenInDefaultBrowser("http://www.studyprep.example/Ralrevia/issue.asp?qid=20");

            Assert.That(Window.Log, Is.EqualTo(new[] {
                "OpenDefaultBrowser http://www.vendor.example",
                "CalculatorView",
                "OpenUrl http://www.studyprep.example/Ralrevia/issue.asp?qid=20" }));
        }
    }
}
