/*
 * Drives the study views the way their page does, by calling their public handler methods
 * directly, then checks what each view sent back. Last picks the newest logged page call of a
 * given name and reads its parameters, Html reads the rendered question, and Query reads rows the
 * views wrote to the database. Most tests go through StartStudy, which leaves a study question
 * view open, in some tests after first changing exam options through its lambda. The order of
 * calls matters, because each view reacts to the selections made before it.
 */
using System.Linq;
using NUnit.Framework;
using DrareVia.Common.Desktop.Views;
using DrareVia.Core.Contracts.Services;
using DrareVia.Core.Ralrevia;
using DrareVia.Core.Utils;
using Newtonsoft.Json.Linq;

namespace DrareVia.Tests
{
    /// <summary>
    /// Exam options, studying, the E6B calculator, leaving a study session, and the rules
    /// these rest on: question filters, the demo's restriction, positions and answer modes.
    /// </summary>
    [TestFixture]
    public class StudyTests : ProgramTest
    {
        [Test]
        public void ExamOptions_NextRefusesAnEmptySelectionThenStartsStudying()
        {
            Menu.MenuView_ExamOptions();
            var options = View<ExamOptionsView>();
            // The chapters arrive as a JSON string parameter, so they are parsed again with
            // JArray. All three chapters are listed, in this order.
            var chapters = JArray.Parse((string)Last(options, "examOptionsView_Initialize")["chapters"]);
            Assert.That(chapters.Select(c => (string)c["name"]), Is.EqualTo(new[] { "Pilot Qualifications", "Airworthiness", "Performance and Limitations" }));

            // With no chapter chosen, Next only shows a warning and does not move on, so the same
            // view is still usable below.
            options.ExamOptionsView_Next();
            Assert.That(Last(options, "ShowMessage")["text"], Is.EqualTo(RalreviaHelper.TextConstants.ANY_CHAPTER_SELECTED_WARNING));

            // Selecting chapter 1 refreshes both labels at once: one of three chapters is chosen,
            // and only 2 questions remain under the current filters.
            options.ExamOptionsView_ChapterChanged(1, true);
            var label = Last(options, "ExamOptionsView_UpdateSelectedChaptersLabel");
            Assert.That(label["selectedChaptersLabel"], Is.EqualTo("(1 of 3 selected)"));
            Assert.That(label["questionCountLabel"], Is.EqualTo("2 Questions given current options / filters."));

            // Now Next closes the options view, opens the study view and stores the chosen chapter
            // against session 0, so only chapter 1 comes back from the query.
            options.ExamOptionsView_Next();
            Assert.That(options.IsClosed, Is.True);
            Assert.That(RRWindow.ViewManager.CurrentView, Is.InstanceOf<StudyQuestionView>());
            Assert.That(Query("SELECT CHAPTERID FROM CHAPTER WHERE SESSIONID=0").Select(r => r["CHAPTERID"]), Is.EqualTo(new[] { 1L }));
        }

        [Test]
        public void ExamOptions_Filters_LimitTheChaptersAndQuestions()
        {
            Menu.MenuView_ExamOptions();
            var options = View<ExamOptionsView>();
            options.ExamOptionsView_SelectAll();
            // Locked: only ids divisible by 20; question 100 names V-MC, which a Cessna 150 leaves empty.
            Assert.That(Last(options, "ExamOptionsView_UpdateSelectedChaptersLabel")["questionCountLabel"], Does.StartWith("4 Questions"));

            // Searching also rebuilds the chapter list through UpdateChapters, so the filter shows
            // in the list the page receives and not only in the count.
            options.ExamOptionsView_SearchByText("crosswind");
            var chapters = JArray.Parse((string)Last(options, "ExamOptionsView_UpdateChapters")["chapters"]);
            Assert.That(chapters.Select(c => (string)c["name"]), Is.EqualTo(new[] { "Performance and Limitations" }));

            // The empty search clears the text filter, so each filter is checked on its own.
            // Choosing test 2 then lowers the count from 4 to 2.
            options.ExamOptionsView_SearchByText("");
            options.ExamOptionsView_TestChanged(2);
            Assert.That(Last(options, "ExamOptionsView_UpdateSelectedChaptersLabel")["questionCountLabel"], Does.StartWith("2 Questions"));

            // This choice leaves no chapter at all. Next then refuses with the no-question warning
            // rather than the no-chapter one.
            options.ExamOptionsView_WhichQuestionsChanged(3);
            Assert.That(JArray.Parse((string)Last(options, "ExamOptionsView_UpdateChapters")["chapters"]), Is.Empty);
            options.ExamOptionsView_Next();
            Assert.That(Last(options, "ShowMessage")["text"], Is.EqualTo(RalreviaHelper.TextConstants.ANY_QUESTION_AVAILABLE_WARNING));

            // The list is still empty after choosing 3 a second time and then 1.
            options.ExamOptionsView_WhichQuestionsChanged(3);
            options.ExamOptionsView_WhichQuestionsChanged(1);
            Assert.That(JArray.Parse((string)Last(options, "ExamOptionsView_UpdateChapters")["chapters"]), Is.Empty);
        }

        [Test]
        public void Study_StepsThroughQuestionsAndShowsAnswersWithTheAircraftsValues()
        {
            // StartStudy with no options opens the first question. The demo warning is part of the
            // rendered page, and the count label says the 4 questions come in subject order.
            var study = StartStudy();
            Assert.That(Html(study), Does.Contain("What are V<sub>X</sub> and V<sub>Y</sub> of the Cessna 150?"));
            Assert.That(Html(study), Does.Contain(RalreviaHelper.TextConstants.DEMO_MODE_WARNING));
            Assert.That(Last(study, "studyQuestionView_QuestionChanged")["countLabelText"], Is.EqualTo("1 of 4 (questions displayed in order by subject)"));

            // Showing the answer fills the aircraft's speeds into the answer text. By default the
            // answer is rendered above the question, which the index comparison checks.
            study.StudyQuestionView_ShowAnswer();
            var answer = Html(study);
            Assert.That(answer, Does.Contain("V<sub>X</sub> is 55 knots and V<sub>Y</sub> is 68 knots."));
            Assert.That(answer, Does.Contain("the speed of the best angle of climb"));
            Assert.That(answer.IndexOf("55 knots"), Is.LessThan(answer.IndexOf("of the Cessna 150?")));

            // Switching reverses that order, so the question text now comes first.
            study.StudyQuestionView_SwitchQuestionAnswer();
            Assert.That(Html(study).IndexOf("of the Cessna 150?"), Is.LessThan(Html(study).IndexOf("55 knots")));

            // Next moves from question 1 to 2, last jumps to 4, and previous from there gives 3,
            // whose text embeds an image as a base64 PNG data URI. First then returns to 1.
            study.StudyQuestionView_ShowNextQuestion();
            Assert.That(Html(study), Does.Contain("Which medical certificate"));
            study.StudyQuestionView_ShowLastQuestion();
            Assert.That(Html(study), Does.Contain("demonstrated crosswind component"));
            study.StudyQuestionView_ShowPreviousQuestion();
            Assert.That(Html(study), Does.Contain("Which inspections keep the Cessna 150 airworthy? <img class='content-image' alt=\"\" src=\"data:image/png;base64,"));
            study.StudyQuestionView_ShowFirstQuestion();
            Assert.That(Html(study), Does.Contain("What are V<sub>X</sub>"));
        }

        [Test]
        public void Study_FlagDifficultyFontSizeAndKeys()
        {
            var study = StartStudy();

            // Flagging re-renders the question with its flag mark.
            study.StudyQuestionView_ToogleQuestionFlag();
            Assert.That(Html(study), Does.Contain("Question Flagged"));
            // Two difficulty choices in a row leave a single COMPLEXITY row holding Hard's value
            // 2, so a later choice replaces the earlier one instead of adding a row.
            study.StudyQuestionView_ComplexityChanged((int)QuestionComplexity.Easy);
            study.StudyQuestionView_ComplexityChanged((int)QuestionComplexity.Hard);
            Assert.That(Query("SELECT QUESTIONID, COMPLEXITY FROM COMPLEXITY").Select(r => (long)r["COMPLEXITY"]), Is.EqualTo(new[] { 2L }));

            study.StudyQuestionView_FontSizeIncrease();
            Assert.That(Last(study, "studyQuestionView_FontSizeChanged")["fontSize"], Is.EqualTo(15));
            // Fit to width is a toggle: the value sent after this call differs from the one sent
            // with the question when it was shown.
            study.StudyQuestionView_FitToWidth();
            Assert.That(Last(study, "studyQuestionView_FitToWidthChanged")["isFitToWidth"], Is.Not.EqualTo(Last(study, "studyQuestionView_QuestionChanged")["isFitToWidth"]));

            // The view turns key codes into page calls. 32 becomes the show-answer call, 39 next
            // and 8 previous, and they are logged in that order as the last three entries.
            study.KeyDown(32);
            study.KeyDown(39);
            study.KeyDown(8);
            Assert.That(study.Log.Skip(study.Log.Count - 3).Select(e => e.Name), Is.EqualTo(new[] {
                "studyQuestionView_ShowAnswerKeyPress", "studyQuestionView_NextQuestionKeyPress", "studyQuestionView_PreviousQuestionKeyPress" }));

            // Help opens a separate view, found by its name, whose initialize call carries the
            // title.
            study.StudyQuestionView_ShowHelp();
            Assert.That(Last(View("HelpView"), "helpView_Initialize")["title"], Is.EqualTo("How to use the app"));
        }

        [Test]
        public void Study_AnswerModes_ImmediatelyAndAfterTheDelay()
        {
            // With answers shown immediately, the answer is already in the first render, and key
            // code 13 is logged as a next-question call.
            var study = StartStudy(options => options.ExamOptionsView_ShowAnswersChanged((int)ShowAnswerVariant.Immediately));
            Assert.That(Html(study), Does.Contain("55 knots"));
            study.KeyDown(13);
            Assert.That(study.Log.Last().Name, Is.EqualTo("studyQuestionView_NextQuestionKeyPress"));

            study = StartStudy(options =>
            {
                // A delay of 1 reaches the page's interval timer as 1000. The answer is missing
                // until the timer has fired and the question is rendered again, which WaitFor
                // blocks on.
                options.ExamOptionsView_ShowAnswersChanged((int)ShowAnswerVariant.AfterDelay);
                options.ExamOptionsView_DelayChanged(1);
            });
            Assert.That(Last(study, "studyQuestionView_SetInterval")["delay"], Is.EqualTo(1000d));
            Assert.That(Html(study), Does.Not.Contain("55 knots"));
            WaitFor(study, "studyQuestionView_RenderQuestion", 2, 10);
            Assert.That(Html(study), Does.Contain("55 knots"));
        }

        [Test]
        public void Study_Positions_WrapWhenEndlessAndEndWhenEachWasSeen()
        {
            // With questions asked continuously the positions wrap: next from the last question
            // gives the first, and previous from the first gives the last.
            var study = StartStudy(options => options.ExamOptionsView_AskQuestionsChanged((int)AskQuestionVariant.Continously));
            study.StudyQuestionView_ShowLastQuestion();
            study.StudyQuestionView_ShowNextQuestion();
            Assert.That(Html(study), Does.Contain("What are V<sub>X</sub>"));
            study.StudyQuestionView_ShowPreviousQuestion();
            Assert.That(Html(study), Does.Contain("demonstrated crosswind component"));

            // In this mode the last question reports no next question. Asking for one anyway ends
            // with the congratulation message instead of wrapping.
            study = StartStudy(options => options.ExamOptionsView_AskQuestionsChanged((int)AskQuestionVariant.UntilSeenEachQuestionOnce));
            study.StudyQuestionView_ShowLastQuestion();
            Assert.That(Last(study, "studyQuestionView_QuestionChanged")["hasNextQuestion"], Is.False);
            study.StudyQuestionView_ShowNextQuestion();
            Assert.That(Last(study, "ShowMessage")["text"], Is.EqualTo(RalreviaHelper.TextConstants.AT_LEAST_ONCE_CONGRATULATION));
        }

        [Test]
        public void E6bCalculator_RunsTheChosenCalculation()
        {
            // The calculator opens from a study session. TrueAirspeed for an indicated 100 at 5000
            // feet gives 110, about 2 percent more per 1000 feet.
            StartStudy().StudyQuestionView_ShowE6bCalculator();
            var calculator = View<E6bCalculatorView>();

            calculator.E6bCalculatorView_Calculate((int)DrareVia.Core.Calculator.E6BCalculator.Variant.TrueAirspeed, "{\"IndicatedAirspeed\":100,\"MSLAltitude\":5000}");
            Assert.That((double)JObject.Parse((string)Last(calculator, "e6bCalculatorView_ShowResult")["result"])["Airspeed"], Is.EqualTo(110));
        }

        /// <summary>
        /// Worked values: 100 °C is 100 × 9/5 + 32 = 212 °F, 1013 hectopascals is about 29.91
        /// inches of mercury, and 100 knots × 1.15078 is 115.08 mph. A wind 90 degrees off the
        /// heading puts all 20 knots across, and 0 feet at 15 °C is standard air, so density
        /// altitude is 0. A wind straight on the nose takes 100 − 20 = 80 off the ground speed.
        /// </summary>
        [TestCase(DrareVia.Core.Calculator.E6BCalculator.Variant.CelsiusToFahrenheit, "{\"Temperature\":100}", "Temperature", 212)]
        [TestCase(DrareVia.Core.Calculator.E6BCalculator.Variant.PressureCoversion, "{\"Pressure\":1013}", "Pressure", 29.91)]
        [TestCase(DrareVia.Core.Calculator.E6BCalculator.Variant.KnotsToMPH, "{\"WindSpeed\":100}", "WindSpeed", 115.08)]
        [TestCase(DrareVia.Core.Calculator.E6BCalculator.Variant.RunwayCrosswinds, "{\"Heading\":360,\"WindDirection\":270,\"WindSpeed\":20}", "Crosswind", 20)]
        [TestCase(DrareVia.Core.Calculator.E6BCalculator.Variant.DensityAltitude, "{\"PressureAltitude\":0,\"Temperature\":15,\"IsCelsius\":true}", "DensityAltitude", 0)]
        [TestCase(DrareVia.Core.Calculator.E6BCalculator.Variant.Course, "{\"Heading\":90,\"Airspeed\":100,\"WindDirection\":90,\"WindSpeed\":20}", "GroundSpeed", 80)]
        [TestCase(DrareVia.Core.Calculator.E6BCalculator.Variant.Course, "{\"Heading\":5,\"Airspeed\":100,\"WindDirection\":95,\"WindSpeed\":20}", "Course", 354)]
        [TestCase(DrareVia.Core.Calculator.E6BCalculator.Variant.RunwayCrosswinds, "{\"Heading\":360,\"WindDirection\":330,\"WindSpeed\":20}", "GroundSpeed", 17)]
        [TestCase(DrareVia.Core.Calculator.E6BCalculator.Variant.Dewpoint, "{\"Temperature\":20,\"IsCelsius\":true,\"RelativeHumidity\":50}", "Dewpoint", 9)]
        [TestCase(DrareVia.Core.Calculator.E6BCalculator.Variant.MagneticEurope, "{\"LatitudeDegree\":50,\"LongitudeDegree\":10}", "MagneticVariation", -1.6)]
        public void E6bCalculator_KnownValues(DrareVia.Core.Calculator.E6BCalculator.Variant variant, string inputs, string field, double expected)
        {
            // The view is made directly, without a study session or being shown, and Calculate
            // still logs its result call. Heading 5 with a wind of 20 from 95 gives a track near
            // 353.7, and 20 °C at 50 percent humidity gives a dewpoint near 9.3. With the absolute
            // tolerance of 0.005, these pass only if the calculator returns them rounded to whole
            // numbers.
            var calculator = new E6bCalculatorView(RRWindow.ViewManager);
            calculator.E6bCalculatorView_Calculate((int)variant, inputs);
            Assert.That((double)JObject.Parse((string)Last(calculator, "e6bCalculatorView_ShowResult")["result"])[field], Is.EqualTo(expected).Within(0.005));
        }

        [Test]
        public void Exit_ClosingTheWindowWhileStudying_AsksWhereToGo()
        {
            var study = StartStudy();
            // OnFormClosing is protected, so reflection calls it with a user close. That raises
            // the window's closing handling without closing the form.
            typeof(System.Windows.Forms.Form).GetMethod("OnFormClosing", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(Window, new object[] { new System.Windows.Forms.FormClosingEventArgs(System.Windows.Forms.CloseReason.UserClosing, false) });

            // The window asks through the study view. Answer 2 keeps the session open, and answer
            // 0 leaves it for the menu.
            var dialog = Last(study, "ShowConfirmationDialog");
            Assert.That(dialog["text"], Is.EqualTo(RalreviaHelper.TextConstants.EXIT_STUDY_SESSION));
            dialog.Answer(2);
            Assert.That(RRWindow.ViewManager.CurrentView, Is.SameAs(study));
            dialog.Answer(0);
            Assert.That(RRWindow.ViewManager.CurrentView, Is.InstanceOf<MenuView>());
        }
    }
}
