/*
 * Drives the group and update views through their handler methods against the update server,
 * waiting on logged page calls because installing and updating finish later than the call that
 * starts them. Installs and patches change the content database and the settings repositories,
 * which the tests read back through Resolve and Query. The culture test restores the culture in
 * finally so that it does not carry into later tests. The last test starts the built program as a
 * separate process to check the program update path end to end.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using NUnit.Framework;
using DrareVia.Common.Desktop.Views;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Contracts.Services;
using DrareVia.Core.Network;
using DrareVia.Core.Ralrevia;
using DrareVia.Core.Utils;
using Newtonsoft.Json.Linq;

namespace DrareVia.Tests
{
    /// <summary>
    /// Groups, content updates, the program's update check, and the update rules:
    /// patches with removals, the up-to-date answer, and a group the server has no content for.
    /// </summary>
    [TestFixture]
    public class UpdateTests : ProgramTest
    {
        /// <summary>
        /// The initialize call can come after the menu handler returns, so every test waits for it
        /// before reading the group list.
        /// </summary>
        private GroupView OpenGroups()
        {
            Menu.MenuView_Update();
            var groups = View<GroupView>();
            WaitFor(groups, "groupView_Initialize");
            return groups;
        }

        /// <summary>
        /// Reads the status parameter of a progress entry as an int, to be compared with TaskStatus
        /// values cast the same way.
        /// </summary>
        private static int Status(DSWebAppFramework.Common.DSLogEntry progress) => (int)progress["status"];

        [Test]
        public void Groups_InstallTheHelicopterGroupAndSwitchToIt()
        {
            var groups = OpenGroups();
            var list = JArray.Parse((string)Last(groups, "groupView_Initialize")["groups"]);
            // There is one list entry per available group, and at the start only OPR is installed.
            Assert.That(list.Count, Is.EqualTo(RalreviaHelper.TextConstants.AVAILABLE_GROUPS.Length));
            Assert.That(list.Where(g => (bool)g["isInstalled"]).Select(g => (string)g["abbreviation"]), Is.EqualTo(new[] { "OPR" }));

            // The install of group 8 ends with a message. Only after it must the last progress
            // entry read Completed and the refreshed list show OHP installed.
            groups.GroupView_CheckForUpdateOrInstallGroup(8);
            WaitFor(groups, "ShowMessage");
            Assert.That(Status(Last(groups, "groupView_SetProgress")), Is.EqualTo((int)TaskStatus.Completed));
            var updated = JArray.Parse((string)Last(groups, "groupView_UpdateGroupsList")["groups"]);
            Assert.That((bool)updated.Single(g => (string)g["abbreviation"] == "OHP")["isInstalled"], Is.True);

            // FitExplanationImage is set first so that the reset done by switching groups shows.
            // Selecting group 8 closes the view, stores the group id and clears that setting.
            Resolve<IUserSettingsRepository>().FitExplanationImage = true;
            groups.GroupView_SelectGroup(8);
            WaitFor(groups, "Close");
            Assert.That(Resolve<ISettingsRepository>().GroupId, Is.EqualTo(8));
            Assert.That(Resolve<IUserSettingsRepository>().FitExplanationImage, Is.False);
            // The menu is told to show the helicopter background, and choosing an aircraft in this
            // group puts PreCheckrideView last among the open views.
            Assert.That(Last(Menu, "menuView_viewUpdated")["menuBackgroundImage"], Is.EqualTo("MENU_HELI_PVT"));

            Menu.MenuView_SelectAircraft();
            Assert.That(RRWindow.ViewManager.Views().Last(), Is.InstanceOf<PreCheckrideView>());
        }

        [Test]
        public void HelicopterGroup_RendersTheRotorDirectionWords()
        {
            // Group 8 must be installed and selected before a study session in it can start.
            var groups = OpenGroups();
            groups.GroupView_CheckForUpdateOrInstallGroup(8);
            WaitFor(groups, "ShowMessage");
            groups.GroupView_SelectGroup(8);
            WaitFor(groups, "Close");

            // Without a chosen direction, the pedal text names counterclockwise rotation. Choosing
            // Clockwise in the options changes both the rotation and the pedal in the same
            // sentence.
            var study = StartStudy(options => options.ExamOptionsView_ShowAnswersChanged((int)ShowAnswerVariant.Immediately));
            Assert.That(Html(study), Does.Contain("The left pedal, as the main rotor turns counterclockwise seen from above."));
            study.StudyQuestionView_ShowNextQuestion();
            Assert.That(Html(study), Does.Contain("To the right, so more left pedal is needed."));

            study = StartStudy(options => options.ExamOptionsView_RotorDirectionChanged((int)RotationDirection.Clockwise));
            Assert.That(Html(study), Does.Contain("The right pedal, as the main rotor turns clockwise seen from above."));
        }

        /// <summary>
        /// In a culture whose calendar is not the Gregorian one (Thai Buddhist).
        /// </summary>
        [Test]
        public void UpdateCurrent_PatchesTheNewerReleaseThenReportsUpToDate()
        {
            // Both the default culture for new threads and the current thread's culture are set,
            // so work on background threads also runs in th-TH. Its Thai Buddhist calendar counts
            // years 543 ahead of the Gregorian one, so a date formatted in one calendar and read
            // in the other would be that far off.
            var culture = Thread.CurrentThread.CurrentCulture;
            CultureInfo.DefaultThreadCurrentCulture = Thread.CurrentThread.CurrentCulture = new CultureInfo("th-TH");
            try
            {
                var groups = OpenGroups();
                groups.GroupView_UpdateCurrent();
                var confirmation = Last(groups, "ShowConfirmationDialog");
                // The confirmation names the group to update, and answer 1 goes ahead.
                Assert.That((string)confirmation["text"], Does.Contain("<div>Private Pilot</div>"));
                confirmation.Answer(1);
                Assert.That(WaitFor(groups, "ShowMessage")["title"], Is.EqualTo("Update complete!"));
                // The stored update date must carry the current Gregorian year, and the version
                // must move to 2, with OPR now listed as up to date.
                Assert.That(Resolve<IUserSettingsRepository>().LastUpdateDate.Year, Is.EqualTo(DateTime.Now.Year));
                Assert.That(Resolve<ISettingsRepository>().VersionId, Is.EqualTo(2));
                var listed = JArray.Parse((string)Last(groups, "groupView_UpdateGroupsList")["groups"]);
                Assert.That((bool)listed.Single(g => (string)g["abbreviation"] == "OPR")["isUpToDate"], Is.True);

                // The patch removes question 61 and adds 160. It also changes question 40's answer
                // text alike for every aircraft row, since only one distinct text remains.
                Assert.That(Resolve<ISettingsRepository>().DateOfRelease, Is.EqualTo(new DateTime(2026, 6, 1)));
                Assert.That(Query("SELECT ZQUESTIONID FROM ZQUESTIONS WHERE ZQUESTIONID IN (61, 160)", "_DEFAULT_").Select(r => r["ZQUESTIONID"]), Is.EqualTo(new[] { 160L }));
                Assert.That(Query("SELECT DISTINCT ZANSWERTEXT FROM ZQUESTIONSAIRS WHERE ZQUESTIONID=40", "_DEFAULT_").Single()["ZANSWERTEXT"], Does.EndWith("or BasicMed."));

                // A second update finds nothing newer. The first message is still in the log, so
                // the wait is for the second one.
                groups.GroupView_UpdateCurrent();
                Last(groups, "ShowConfirmationDialog").Answer(1);
                Assert.That(WaitFor(groups, "ShowMessage", 2)["title"], Is.EqualTo("Up to date!"));
            }
            finally
            {
                // With null, new threads go back to taking the system culture, and the thread gets
                // its saved culture back.
                CultureInfo.DefaultThreadCurrentCulture = null;
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Test]
        public void Install_OfAGroupTheServerHasNoContentFor_Fails()
        {
            var groups = OpenGroups();
            // Group 5 has no content on the server, so the install ends with a Failed progress
            // entry whose text carries the HTTP 404 status. No completion message appears, and the
            // group stays uninstalled.
            groups.GroupView_CheckForUpdateOrInstallGroup(5);
            WaitUntil(() => groups.Log.Any(e => e.Name == "groupView_SetProgress" && Status(e) == (int)TaskStatus.Failed), 30);

            Assert.That((string)Last(groups, "groupView_SetProgress")["updateText"], Does.Contain("404"));
            Assert.That(groups.Log.Any(e => e.Name == "ShowMessage"), Is.False);
            var group = Resolve<IGroupRepository>().GetGroupById(5);
            Assert.That(Resolve<IGroupRepository>().IsInstalled(group), Is.False);
        }

        [Test]
        public void Groups_QuickUpdateUserInfoAndUnlock()
        {
            var groups = OpenGroups();
            // Declining the confirmation with answer 0 means no group gets a status update.
            groups.GroupView_UpdateInstalled();
            Last(groups, "ShowConfirmationDialog").Answer(0);
            Assert.That(groups.Log.Any(e => e.Name == "groupView_UpdateGroupStatus"), Is.False);

            groups.GroupView_ShowUserInfo();
            // User info is shown as a message that starts with the registered-info title
            // paragraph.
            Assert.That((string)Last(groups, "ShowMessage")["text"], Does.StartWith("<p>" + RalreviaHelper.TextConstants.REGISTERED_INFO_TITLE_1));

            // Closing the unlock view without unlocking refreshes the list with no group unlocked.
            groups.GroupView_UnlockGroup(1);
            View<UnlockView>().UnlockView_Close();
            Assert.That(Last(groups, "groupView_UpdateGroupsList")["isAtLeastOneGroupUnlocked"], Is.False);
        }

        [Test]
        public void UpdateView_PatchesAndReplacesTheContent()
        {
            var update = new UpdateView(RRWindow.ViewManager);
            update.ShowModal(700, 400);

            // Patching ends with a confirmation that says the user returns to the menu. Question
            // 160 is already in the database when it is asked, and answering closes the view.
            update.UpdateView_UpdateByPatch();
            var completed = WaitFor(update, "ShowConfirmationDialog");
            Assert.That((string)completed["text"], Is.EqualTo(RalreviaHelper.TextConstants.UPDATE_SUCCESSFULL + " You will now be returned to the main menu."));
            Assert.That(Query("SELECT ZQUESTIONID FROM ZQUESTIONS WHERE ZQUESTIONID=160", "_DEFAULT_"), Is.Not.Empty);
            completed.Answer(0);
            Assert.That(update.IsClosed, Is.True);

            update = new UpdateView(RRWindow.ViewManager);
            update.ShowModal(700, 400);
            // Replacing asks first, and answer 0 goes ahead. A second confirmation marks the end,
            // after which the settings table has rows and the release date is stored.
            update.UpdateView_UpdateByReplace();
            Last(update, "ShowConfirmationDialog").Answer(0);
            WaitFor(update, "ShowConfirmationDialog", 2);
            Assert.That(Query("SELECT ZSNAME FROM ZTBLSETTINGS", "_DEFAULT_"), Is.Not.Empty);
            Assert.That(Resolve<ISettingsRepository>().DateOfRelease, Is.EqualTo(new DateTime(2026, 6, 1)));
        }

        /// <summary>
        /// Runs the built program in a process of its own, with an updater whose settings name a
        /// newer version, and answers its question with Enter (xdotool).
        /// </summary>
        [Test]
        public void ProgramUpdate_WhenNewerAndAccepted_StartsTheUpdaterAndEndsTheProgram()
        {
            var folder = Path.Combine(Path.GetTempPath(), "drarevia-update-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(TestContext.CurrentContext.TestDirectory))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            File.WriteAllText(Path.Combine(folder, "wyUpdate.settings"), "2.0.0.0");

            // The program runs under mono with its output redirected, and that output is where the
            // updater's message is checked.
            var program = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "DrareVia.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // xdotool waits until a window titled exactly Software update exists, focuses it and
            // presses Return to accept, within up to 60 seconds.
            var answer = Process.Start("bash", "-c \"xdotool search --sync --name '^Software update$' windowfocus --sync key Return\"");
            answer.WaitForExit(60000);

            // Accepting must end the program within 60 seconds, and its output must say the
            // updater would install 2.0.0.0.
            Assert.That(program.WaitForExit(60000), Is.True);
            Assert.That(program.StandardOutput.ReadToEnd(), Does.Contain("wyUpdate would now install DrareVia 2.0.0.0"));
            Directory.Delete(folder, true);
        }
    }
}
