/*
 * Drives the exam options screen. On load it takes the current session and sends the view the
 * tests for the active group, the chapters that match the session's options, the selected
 * chapters, the aircraft type and the unlock state, all in one DSCallConfig call. Each handler
 * below edits that same session object in place. The handlers that change which chapters are
 * listed (search text, test, aircraft, question filters) reload the chapter list and push it back,
 * then refresh the selection and question-count labels. ExamOptionsView_Next checks the session
 * with ExamOptionsService, then saves it and replaces this view with the study view.
 */
using CommonLibrary.Extensions;
using DSWebAppFramework.Common;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Contracts.Services;
using DrareVia.Core.Extensions;
using DrareVia.Core.Models;
using DrareVia.Core.Ralrevia;
using DrareVia.Core.Services;
using DrareVia.Core.Unlock;
using DrareVia.Core.Utils;
using System.Collections.Generic;
using System.Linq;
using TinyIoC;
using static DrareVia.Core.Ralrevia.RalreviaHelper;

namespace DrareVia.Common.Desktop.Views
{
    public class ExamOptionsView : DSView
    {
        private ISettingsRepository settingsRepository;
        private ITestRepository testRepository;
        private IChapterRepository chapterRepository;
        private ISessionService sessionService;
        private ExamOptionsService examOptionsService;
        /// <summary>
        /// Taken from sessionService.Current in ExamOptionsView_Loaded and null until then; every
        /// handler that reads or edits it relies on the load having run first.
        /// </summary>
        private Session session;

        /// <summary>
        /// Services are resolved from the TinyIoC container here, while the unlock service is
        /// resolved again at each use.
        /// </summary>
        public ExamOptionsView(IDSWindowController wc) : base(wc)
        {
            settingsRepository = TinyIoCContainer.Current.Resolve<ISettingsRepository>();
            testRepository = TinyIoCContainer.Current.Resolve<ITestRepository>();
            chapterRepository = TinyIoCContainer.Current.Resolve<IChapterRepository>();
            sessionService = TinyIoCContainer.Current.Resolve<ISessionService>();
            examOptionsService = TinyIoCContainer.Current.Resolve<ExamOptionsService>();
        }

        public void ExamOptionsView_Loaded()
        {
            // The same Session instance is kept, so later edits by the handlers change the current
            // session directly.
            session = sessionService.Current;

            // Loaded once and reused for both the initialize call and the label update, so the two
            // work from the same list.
            var chapterList = chapterRepository.GetChapterListForSelectedOptions(session);

            var call = DSCallConfig.SetMethod("examOptionsView_Initialize")
                                   .AddParam("session", session.ToJson())
                                   .AddParam("tests", testRepository.GetTestsForGroupId(settingsRepository.GroupId).ToJson())
                                   .AddParam("chapters", chapterList.ToJson())
                                   .AddParam("selectedChapters", session.SelectedChapters.ToJson())
                                   .AddParam("aircraftType", (int)settingsRepository.AircraftType);

            var unlockService = TinyIoCContainer.Current.Resolve<IUnlockService>();
            // Read at call time, so the view gets the unlock state as it stands when the screen
            // loads.
            call.AddParam("isCurrentGroupUnlocked", unlockService.IsCurrentGroupUnlocked);

            call.Run(this);

            // Passes the list already fetched so the repository is not queried a second time.
            UpdateSelectedChaptersLabel(chapterList);
        }

        private string GetSelectedChaptersLabel(int chaptersCount, int selectedChaptersCount)
        {
            return $"({selectedChaptersCount} of {chaptersCount} selected)";
        }

        private string GetQuestionCountLabel(int questionCount)
        {
            return $"{questionCount} Questions given current options / filters.";
        }

        /// <summary>
        /// Counts the selection against the chapters listed now, not the whole session set. With 10
        /// listed chapters and 4 selected, of which 3 are listed, the label reads "(3 of 10
        /// selected)" and the question count sums the QuestionCount of only those 3. With no list
        /// passed, it fetches one for the current session options.
        /// </summary>
        private void UpdateSelectedChaptersLabel(IEnumerable<Chapter> chapters = null)
        {
            if (chapters == null)
            {
                chapters = chapterRepository.GetChapterListForSelectedOptions(session);
            }

            // Matching is by Id, so chapter objects from different loads still count as selected.
            var selectedChapters = chapters.Where(c => session.SelectedChapters.Any(sc => sc.Id == c.Id));
            var questionCount = selectedChapters.Sum(c => c.QuestionCount);

            var call = DSCallConfig.SetMethod("ExamOptionsView_UpdateSelectedChaptersLabel")
                                   .AddParam("selectedChaptersLabel", GetSelectedChaptersLabel(chapters.Count(), selectedChapters.Count()))
                                   .AddParam("questionCountLabel", GetQuestionCountLabel(questionCount));

            call.Run(this);
        }

        /// <summary>
        /// Resends the same payload as the load, under examOptionsView_ViewUpdated. It is handed to
        /// UnlockView as its ViewUpdater callback. Unlike ExamOptionsView_Loaded, it does not
        /// refresh the selection labels.
        /// </summary>
        private void ViewUpdated()
        {
            var chapterList = chapterRepository.GetChapterListForSelectedOptions(session);

            var call = DSCallConfig.SetMethod("examOptionsView_ViewUpdated")
                                   .AddParam("session", session.ToJson())
                                   .AddParam("tests", testRepository.GetTestsForGroupId(settingsRepository.GroupId).ToJson())
                                   .AddParam("chapters", chapterList.ToJson())
                                   .AddParam("selectedChapters", session.SelectedChapters.ToJson())
                                   .AddParam("aircraftType", (int)settingsRepository.AircraftType);


            var unlockService = TinyIoCContainer.Current.Resolve<IUnlockService>();
            call.AddParam("isCurrentGroupUnlocked", unlockService.IsCurrentGroupUnlocked);
            call.Run(this);
        }

        #region Select area events

        /// <summary>
        /// Looks the chapter up by id and hands the checkbox flag to ToggleValue on the selected
        /// set. The labels are then rebuilt from a freshly loaded chapter list.
        /// </summary>
        public void ExamOptionsView_ChapterChanged(int chapterId, bool value)
        {
            var chapter = chapterRepository.GetChapterById(chapterId);
            session.SelectedChapters.ToggleValue(chapter, value);

            UpdateSelectedChaptersLabel(null);
        }

        /// <summary>
        /// Replaces the selection with exactly the chapters listed now, so a chapter selected
        /// earlier but hidden by the current filters is dropped from the set.
        /// </summary>
        public void ExamOptionsView_SelectAll()
        {
            var chapters = chapterRepository.GetChapterListForSelectedOptions(session);
            session.SelectedChapters = chapters.ToHashSet();

            UpdateSelectedChaptersLabel(chapters);
        }

        /// <summary>
        /// Clears every selected chapter, including ones the current filters hide.
        /// </summary>
        public void ExamOptionsView_SelectNone()
        {
            session.SelectedChapters.Clear();

            UpdateSelectedChaptersLabel(null);
        }

        /// <summary>
        /// Search text and test both change which chapters the repository returns, so each goes
        /// through UpdateChapters.
        /// </summary>
        public void ExamOptionsView_SearchByText(string searchText)
        {
            session.SearchText = searchText;
            UpdateChapters();
        }

        public void ExamOptionsView_TestChanged(int testId)
        {
            session.Test = testRepository.GetTestById(testId);
            UpdateChapters();
        }

        public void ExamOptionsView_ChangeAircraft()
        {
            // AircraftChanged is given as the ViewUpdater callback of the modal aircraft picker.
            var view = new SelectAircraftView(RRWindow.ViewManager);
            view.ViewUpdater = AircraftChanged;
            view.ShowModal(1024, 768);
        }

        /// <summary>
        /// Reads session.Aircraft.Name, so session.Aircraft must be set when this runs. It resends
        /// the chapters and selection for the new aircraft and refreshes the labels from the same
        /// list.
        /// </summary>
        private void AircraftChanged()
        {
            var listChapter = chapterRepository.GetChapterListForSelectedOptions(session);
            var call = DSCallConfig.SetMethod("ExamOptionsView_AircraftChanged")
                                   .AddParam("aircraftName", session.Aircraft.Name)
                                   .AddParam("chapters", listChapter.ToJson())
                                   .AddParam("selectedChapters", session.SelectedChapters.ToJson());

            call.Run(this);

            UpdateSelectedChaptersLabel(listChapter);
        }

        /// <summary>
        /// Shared refresh after any option that affects filtering: one repository load feeds both
        /// the chapter list call and the label update.
        /// </summary>
        private void UpdateChapters()
        {
            var listChapter = chapterRepository.GetChapterListForSelectedOptions(session);
            var call = DSCallConfig.SetMethod("ExamOptionsView_UpdateChapters")
                                   .AddParam("chapters", listChapter.ToJson())
                                   .AddParam("selectedChapters", session.SelectedChapters.ToJson());
            call.Run(this);

            UpdateSelectedChaptersLabel(listChapter);
        }

        #endregion

        #region Style area events

        /// <summary>
        /// C# does not range-check an int cast into an enum, so the variant numbers the view sends
        /// must match the enum values.
        /// </summary>
        public void ExamOptionsView_QuestionOrderChanged(int variant)
        {
            session.QuestionOrderVariant = (QuestionOrderVariant)variant;
        }

        #endregion

        #region Style area events

        /// <summary>
        /// Same unchecked enum cast as the question order handler.
        /// </summary>
        public void ExamOptionsView_AskQuestionsChanged(int variant)
        {
            session.AskQuestionVariant = (AskQuestionVariant)variant;
        }

        public void ExamOptionsView_ShowAnswersChanged(int variant)
        {
            session.ShowAnswerVariant = (ShowAnswerVariant)variant;
        }

        /// <summary>
        /// The value is taken as seconds: 5 gives 5 s, and TimeSpan normalizes larger values, so 90
        /// gives 1 min 30 s.
        /// </summary>
        public void ExamOptionsView_DelayChanged(int value)
        {
            session.Delay = new System.TimeSpan(0, 0, value);
        }

        #endregion

        #region Filter Ares Events

        /// <summary>
        /// Variants 0 to 3 each flip one filter flag (easy, neutral, hard, flagged only) rather
        /// than set it, so the view must send one call per change. Any other number flips nothing
        /// but still reloads the chapters.
        /// </summary>
        public void ExamOptionsView_WhichQuestionsChanged(int variant)
        {
            switch (variant)
            {
                case 0: session.Easy = !session.Easy; break;
                case 1: session.Neutral = !session.Neutral; break;
                case 2: session.Hard = !session.Hard; break;
                case 3: session.FlaggedOnly = !session.FlaggedOnly; break;
            }

            UpdateChapters();
        }

        #endregion

        #region Other Settings Area Events

        public void ExamOptionsView_RotorDirectionChanged(int variant)
        {
            // Same unchecked enum cast as the order and style handlers.
            session.RotationDirection = (RotationDirection)variant;
        }

        #endregion

        /// <summary>
        /// When the session fails the service check, it shows the service's error and stays on this
        /// screen. Otherwise it closes this view, stamps and saves the current session as the
        /// default, and opens the study view fullscreen.
        /// </summary>
        public void ExamOptionsView_Next()
        {
            var result = examOptionsService.CanShowStudyQuestionView(session);
            if (result.IsFailure)
            {
                ShowMessage("DrareVia", result.Error, "Close");
                return;
            }

            ExamOptionsView_Close();

            sessionService.Current.Timestamp = System.DateTime.Now;
            sessionService.SaveDefault();

            new StudyQuestionView(RRWindow.ViewManager).ShowFullscreen();
        }

        /// <summary>
        /// Both help handlers open a HelpView modally at 1024 by 768 and differ only in title and
        /// text.
        /// </summary>
        public void ExamOptionsView_ShowPresentationOptionsHelp()
        {
            var view = new HelpView(RRWindow.ViewManager);
            view.HelpTitle = TextConstants.PRESENTATION_OPTIONS_TITLE;
            view.HelpText = TextConstants.PRESENTATION_OPTIONS_TEXT;
            view.ShowModal(1024, 768);
        }

        public void ExamOptionsView_RotorDirectionHelp()
        {
            var view = new HelpView(RRWindow.ViewManager);
            view.HelpTitle = "Main Rotor";
            view.HelpText = TextConstants.CLOCKWISE_COUNTERCLOCKWISE;
            view.ShowModal(1024, 768);
        }

        public void ExamOptionsView_LoadSavedSessionView()
        {
            var view = new LoadSessionView(RRWindow.ViewManager);
            view.ShowModal(1024, 768);
        }

        public void ExamOptionsView_Close()
        {
            Close();
        }

        public void ExamOptionsView_ShowUnlockView()
        {
            // ViewUpdated is set as the callback, so whenever UnlockView invokes it this screen
            // resends its whole state, including isCurrentGroupUnlocked.
            var view = new UnlockView(RRWindow.ViewManager);
            view.ViewUpdater = ViewUpdated;
            view.ShowModal(1024, 768);
        }
    }
}
