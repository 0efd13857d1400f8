/*
 * Drives the program's views as the user would and checks what they send to the page, what they
 * ask of the host and what reaches the databases. Last reads the arguments of a view's most recent
 * call of a given name. Window.Log lists requests to the host window in order. Query returns rows
 * whose columns are read by name, and Start runs the program start again.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using NUnit.Framework;
using DrareVia.Common.Desktop.Views;
using DrareVia.Core.Contracts.Persistence;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Contracts.Services;
using DrareVia.Core.Ralrevia;
using DrareVia.Core.Unlock;
using Newtonsoft.Json.Linq;

namespace DrareVia.Tests
{
    /// <summary>
    /// Unlocking, how to use, selecting and customizing aircraft, and the pre-checkride checklist.
    /// </summary>
    [TestFixture]
    public class ContentTests : ProgramTest
    {
        [Test]
        public void Unlock_CodeRefusedByTheLicenceServer_StaysLocked()
        {
            // A code that the licence server refuses ends with the not-valid alert and leaves
            // every group locked.
            Menu.MenuView_ShowUnlockView();
            var unlock = View<UnlockView>();

            unlock.UnlockView_ProcessConfetti("A-CODE-FROM-THE-SHOP");
            Assert.That(Last(unlock, "ShowMessage")["text"], Is.EqualTo(RalreviaHelper.TextConstants.NOT_VALID_CONFETTI_ALERT));
            Assert.That(Resolve<IUnlockService>().IsAtLeastOneGroupUnlocked, Is.False);

            // RELOCK is handled as a command rather than a code and answers with its own message.
            unlock.UnlockView_ProcessConfetti("RELOCK");
            Assert.That(Last(unlock, "ShowMessage")["text"], Is.EqualTo("Relock of app SUCCESSFUL"));

            unlock.UnlockView_BuyNow();
            unlock.UnlockView_OpenHelpdesk();
            // Both buttons reach the host as OpenUrl requests, in the order pressed, and the log
            // holds nothing else from this test.
            Assert.That(Window.Log, Is.EqualTo(new[] {
                "OpenUrl http://www.vendor.example/PRODUCTS/DrareVia/order.asp",
                "OpenUrl http://www.vendor.example/helpdesk" }));

            unlock.UnlockView_Close();
            // Closing the unlock view refreshes the menu, which still reports the current group as
            // locked.
            Assert.That(Last(Menu, "menuView_viewUpdated")["isCurrentGroupUnlocked"], Is.False);
        }

        [Test]
        public void HowToUse_ShowsTheHelpTextWithItsImage()
        {
            Menu.MenuView_HowToUse();
            // The help text is HTML with its image embedded as a PNG data URI, so no separate
            // image file is needed.
            var text = (string)Last(View<HowToUseView>(), "howToUseView_Initialize")["howToUseText"];

            Assert.That(text, Does.Contain("<h1>How to use this app</h1>"));
            Assert.That(text, Does.Contain("<img src='data:image/png;base64,iVBORw0KGgo"));
        }

        [Test]
        public void SelectAircraft_SetsTheSessionsAircraft()
        {
            Menu.MenuView_SelectAircraft();
            var select = View<SelectAircraftView>();
            var aircraft = JArray.Parse((string)Last(select, "selectAircraftView_Initialize")["aircraft"]);
            // Only the group's two aircraft are offered, followed by the entry for a custom
            // aircraft.
            Assert.That(aircraft.Select(a => (string)a["name"]), Is.EqualTo(new[] { "Cessna 150", "Cessna 152", "[---Custom Aircraft---]" }));

            select.SelectAircraftView_AircraftChanged(3);
            // Changing the highlighted aircraft only updates its picture, taken from the
            // resolver's table for id 3. Selecting it below sets the session's aircraft, closes
            // the view and refreshes the menu.
            Assert.That(Last(select, "selectAircraftView_AircraftChanged")["aircraftImage"], Is.EqualTo("AIRCRAFT_CESSNA_152"));

            select.SelectAircraftView_AircraftSelected(3);
            Assert.That(Resolve<ISessionService>().Current.Aircraft.Name, Is.EqualTo("Cessna 152"));
            Assert.That(select.IsClosed, Is.True);
            Assert.That(Last(Menu, "menuView_viewUpdated"), Is.Not.Null);
        }

        [Test]
        public void CustomizeAircraft_NewAircraftNeedsANameAndIsSavedWithItsConfiguration()
        {
            Menu.MenuView_SelectAircraft();
            var select = View<SelectAircraftView>();
            // 10001 is above 1000, the range the image resolver treats as custom aircraft.
            // Choosing it asks for confirmation, and answer 0 opens the customize view for a new
            // aircraft.
            select.SelectAircraftView_AircraftSelected(10001);
            Last(select, "ShowConfirmationDialog").Answer(0);
            var customize = View<CustomizeAircraftView>();
            Assert.That(Last(customize, "customizeAircraftView_Initialize")["isNewAircraft"], Is.True);

            // Switching to unit 1 from a configuration marked KNOTS 1 converts each speed and
            // rounds it to a whole number. 55 becomes 63, and the range 60-70 is converted end by
            // end to 69-81.
            customize.CustomizeAircraftView_SpeedUnitChanged(1, "{\"KNOTS\":1,\"ME\":true,\"VX\":\"55\",\"VY\":\"60-70\"}");
            var converted = JObject.Parse((string)Last(customize, "customizeAircraftView_ConfigurationUpdated")["configuration"]);
            Assert.That((string)converted["VX"], Is.EqualTo("63"));
            Assert.That((string)converted["VY"], Is.EqualTo("69-81"));

            var culture = Thread.CurrentThread.CurrentCulture;
            // Under a German culture the comma is the decimal separator, so 100,5 must still be
            // read as one hundred and a half; it converts to 116. The culture is restored before
            // the assertion.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            customize.CustomizeAircraftView_SpeedUnitChanged(1, "{\"KNOTS\":1,\"VX\":\"100,5\"}");
            Thread.CurrentThread.CurrentCulture = culture;
            Assert.That((string)JObject.Parse((string)Last(customize, "customizeAircraftView_ConfigurationUpdated")["configuration"])["VX"], Is.EqualTo("116"));

            customize.CustomizeAircraftView_MultiEngineChanged(true);
            // Turning on multi-engine for a custom id gives the custom multi-engine picture,
            // matching what the image resolver does for ids above 1000.
            Assert.That(Last(customize, "customizeAircraftView_UpdateImage")["aircraftImage"], Is.EqualTo("AIRCRAFT_CUSTOM_MULTI_ENGINE"));

            // A name of only whitespace is refused, and nothing reaches the AIRCRAFT table.
            customize.CustomizeAircraftView_Save(converted.ToString(), " ");
            Assert.That(Last(customize, "ShowMessage")["text"], Is.EqualTo(RalreviaHelper.TextConstants.EMPTY_AIRCRAFT_NAME));
            Assert.That(Query("SELECT * FROM AIRCRAFT"), Is.Empty);

            customize.CustomizeAircraftView_Save(converted.ToString(), "My Twin");
            Assert.That(customize.IsClosed, Is.True);
            // After saving, the selection view is refreshed with the new aircraft in its list and
            // its multi-engine picture.
            var list = JArray.Parse((string)Last(select, "selectAircraftView_SelectCustomAircraft")["aircraft"]);
            Assert.That(list.Select(a => (string)a["name"]), Has.Member("My Twin"));
            Assert.That(Last(select, "selectAircraftView_SelectCustomAircraft")["aircraftImage"], Is.EqualTo("AIRCRAFT_CUSTOM_MULTI_ENGINE"));
        }

        [Test]
        public void CustomizeAircraft_RestoreDefaults_UndoesTheUsersValues()
        {
            Menu.MenuView_SelectAircraft();
            View<SelectAircraftView>().SelectAircraftView_CustomizeAircraft(2);
            var customize = View<CustomizeAircraftView>();
            var configuration = JObject.Parse((string)Last(customize, "customizeAircraftView_Initialize")["configuration"]);
            configuration["VX"] = "50";
            // A null name is accepted for an existing aircraft, and the changed VX is stored for
            // aircraft 2.
            customize.CustomizeAircraftView_Save(configuration.ToString(), null);
            Assert.That(Resolve<DrareVia.Core.Contracts.Repositories.IAircraftConfigurationRepository>().GetConfigurationForAircraftId(2).VX, Is.EqualTo("50"));

            View<SelectAircraftView>().SelectAircraftView_CustomizeAircraft(2);
            // Restore defaults, sent to a fresh customize view, shows the default VX of 55 again
            // in place of the user's 50.
            View<CustomizeAircraftView>().CustomizeAircraftView_RestoreDefaults();
            var restored = JObject.Parse((string)Last(View<CustomizeAircraftView>(), "customizeAircraftView_ConfigurationUpdated")["configuration"]);
            Assert.That((string)restored["VX"], Is.EqualTo("55"));
        }

        [Test]
        public void PreCheckrideChecklist_ShowsTheChecklist()
        {
            Menu.MenuView_PreCheckrideChecklist();
            var checklist = View<PreCheckrideView>();
            Assert.That((string)Last(checklist, "preCheckrideView_Initialize")["preCheckrideText"], Does.Contain("<h1>Pre-checkride checklist</h1>"));

            checklist.PreCheckrideView_OpenInDefaultBrowser("http://www.faa.example/");
            Assert.That(Window.Log, Has.Member("OpenDefaultBrowser http://www.faa.example/"));

            // Setting the checklist text to NULL in the content database and starting again gives
            // empty text rather than a failure.
            Resolve<IDSPersistence>().Context["_DEFAULT_"].ExecuteNonQuery("UPDATE ZTEXTCONST SET ZCONSTVALUE=NULL WHERE ZCONSTNAME='CHECKRIDECHECKLIST'");
            Start();
            Menu.MenuView_PreCheckrideChecklist();
            Assert.That((string)Last(View<PreCheckrideView>(), "preCheckrideView_Initialize")["preCheckrideText"], Is.Empty);
        }

        [Test]
        public void CustomAircraft_QuestionsFollowTheAircraftWithAnswers()
        {
            var content = Resolve<IDSPersistence>().Context["_DEFAULT_"];
            // Adds aircraft 4 and links question 20 to it with empty answer text. The first
            // aircraft of group 1 is then expected to count 2 questions, reported as text.
            content.ExecuteNonQuery("INSERT INTO ZAIRS (ZAIRID, ZAIRNAME) VALUES (4, 'Cessna 172')");
            content.ExecuteNonQuery("INSERT INTO ZQUESTIONSAIRS (ZQUESTIONID, ZAIRCRAFTID, ZANSWERTEXT) VALUES (20, 4, '')");

            Assert.That(Resolve<IAircraftRepository>().GetFirstAircraftByGroupId(1).QuestionCount, Is.EqualTo("2"));
        }
    }
}
