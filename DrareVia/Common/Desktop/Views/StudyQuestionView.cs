/*
 * Bridges the study-question web page and StudyService. The page calls the public
 * StudyQuestionView_ methods; each asks StudyService for the HTML of a question or its answer, and
 * RenderQuestion sends that HTML back. StudyService reports each question change through the
 * QuestionChanged callback, which refreshes labels, navigation, flag and complexity on the page.
 * The session is read once at construction and sets the answer mode, order and delay. In delayed
 * mode a System.Timers timer reveals the answer on its own.
 */
using CommonLibrary;
using DSWebAppFramework.Common;
using DrareVia.Core;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Contracts.Services;
using DrareVia.Core.Ralrevia;
using DrareVia.Core.Services;
using DrareVia.Core.Utils;
using System;
using System.Timers;
using TinyIoC;
using Model = DrareVia.Core.Models;

namespace DrareVia.Common.Desktop.Views
{
    /// <summary>
    /// This Class is the JavaScript to C# Interface for the StudyQuestion
    /// </summary>
    public class StudyQuestionView : DSView
    {
        private readonly StudyService studyService;
        private readonly ISessionService sessionService;
        private readonly IChapterRepository chapterRepository;
        private readonly IUserSettingsRepository userSettingsRepository;
        private readonly IFlagQuestionRepository flagQuestionRepository;
        private readonly IQuestionComplexityRepository questionComplexityRepository;
        private readonly ISettingCloudService settingCloudService;

        /// <summary>
        /// The session object taken at construction. Later changes to sessionService.Current are
        /// not seen here, while the answer order toggled by this view is written onto it.
        /// </summary>
        private Model.Session session;
        /// <summary>
        /// Holds the newest delayed-answer timer. SetAnswerTimer disposes the previous one before
        /// replacing it, and exiting to the menu disposes it.
        /// </summary>
        private Timer timer;

        public StudyQuestionView(IDSWindowController wc) : base(wc)
        {
            this.studyService = TinyIoCContainer.Current.Resolve<StudyService>();
            this.sessionService = TinyIoCContainer.Current.Resolve<ISessionService>();
            this.chapterRepository = TinyIoCContainer.Current.Resolve<IChapterRepository>();
            this.userSettingsRepository = TinyIoCContainer.Current.Resolve<IUserSettingsRepository>();
            this.flagQuestionRepository = TinyIoCContainer.Current.Resolve<IFlagQuestionRepository>();
            this.questionComplexityRepository = TinyIoCContainer.Current.Resolve<IQuestionComplexityRepository>();
            this.settingCloudService = TinyIoCContainer.Current.Resolve<ISettingCloudService>();

            this.session = sessionService.Current;
        }

        public void StudyQuestionView_Loaded()
        {
            // Set before Populate and the first render so that question changes raised by either
            // are forwarded to the page.
            this.studyService.QuestionChanged = QuestionChanged;
            this.studyService.Populate();
            this.ShowNextQuestion();
        }

        private void ShowNextQuestion()
        {
            // Stops only when the session asks to see each question once and nothing is left; then
            // the congratulation is shown and nothing is rendered. For any other ask variant the
            // next question is requested even when HasNextQuestion is false.
            if (!studyService.HasNextQuestion
                && session.AskQuestionVariant == AskQuestionVariant.UntilSeenEachQuestionOnce)
            {
                ShowMessage("DrareVia", RalreviaHelper.TextConstants.AT_LEAST_ONCE_CONGRATULATION, "Close");
                return;
            }
            string questionHtml = studyService.RenderNextQuestion();
            RenderQuestion(questionHtml);
        }

        private void ShowPreviousQuestion()
        {
            string questionHtml = studyService.RenderPreviousQuestion();
            RenderQuestion(questionHtml);
        }

        /// <summary>
        /// Called by StudyService with the new question's id. It pushes the session as JSON plus
        /// labels, navigation state, display settings, flag and complexity in one page call.
        /// Complexity goes as an integer, the form StudyQuestionView_ComplexityChanged casts back.
        /// </summary>
        private void QuestionChanged(int questionId) =>
            DSCallConfig.SetMethod("studyQuestionView_QuestionChanged")
                .AddParam("session", session.ToJson())
                .AddParam("countLabelText", GetCountLabelText())
                .AddParam("subjectLabelText", GetSubjectLabelText(questionId))
                .AddParam("hasNextQuestion", studyService.HasNextQuestion)
                .AddParam("hasPreviousQuestion", studyService.HasPreviousQuestion)
                .AddParam("fontSize", userSettingsRepository.FontSize)
                .AddParam("isFitToWidth", userSettingsRepository.FitExplanationImage)
                .AddParam("isFlagged", flagQuestionRepository.IsQuestionFlagged(questionId))
                .AddParam("complexity", (int)questionComplexityRepository.GetComplexityByQuestionId(questionId))
                .Run(this);

        /// <summary>
        /// For example, Position 3, QuestionsCount 40 and BySubject give "3 of 40 (questions
        /// displayed in order by subject)"; every other order variant is labelled random order.
        /// </summary>
        private string GetCountLabelText() => string.Format(
            "{0} of {1} (questions displayed in {2})",
            session.Position,
            studyService.QuestionsCount,
            session.QuestionOrderVariant == QuestionOrderVariant.BySubject ? "order by subject" : "random order");

        /// <summary>
        /// With no chapter found the name part is empty, so a test named Basic gives "Basic:  ",
        /// with the trailing space always present.
        /// </summary>
        private string GetSubjectLabelText(int questionId) =>
            $"{session.Test.Name}: {chapterRepository.GetChapterByQuestionId(questionId, session.Test.Id)?.Name ?? string.Empty} ";

        /// <summary>
        /// Every display path goes through here. The countdown starts only in AfterDelay mode while
        /// the answer is not shown, so redrawing an unanswered question, for example after the
        /// fit-to-width toggle, restarts it.
        /// </summary>
        private void RenderQuestion(string questionHtml)
        {
            if (session.ShowAnswerVariant == ShowAnswerVariant.AfterDelay && !studyService.IsAnswerRendered)
            {
                SetAnswerTimer();
            }

            DSCallConfig.SetMethod("studyQuestionView_RenderQuestion")
                .AddParam("htmlText", questionHtml)
                .AddParam("fontSize", userSettingsRepository.FontSize)
                .AddParam("isFitToWidth", userSettingsRepository.FitExplanationImage)
                .Run(this);
        }

        /// <summary>
        /// Keeps one countdown at a time by stopping and disposing the old timer and clearing the
        /// page's interval first. The page's interval and the C# timer get the same delay in
        /// milliseconds; a 5 s delay gives 5000. With AutoReset false the C# timer fires once.
        /// </summary>
        private void SetAnswerTimer()
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();

                DSCallConfig.SetMethod("studyQuestionView_ClearInterval").Run(this);
            }

            DSCallConfig.SetMethod("studyQuestionView_SetInterval")
                .AddParam("delay", session.Delay.TotalMilliseconds)
                .Run(this);

            timer = new Timer(session.Delay.TotalMilliseconds);
            timer.Elapsed += OnTimerShowAnswer;
            timer.Enabled = true;
            timer.AutoReset = false;
        }

        /// <summary>
        /// Runs on a thread-pool thread from System.Timers, so the answer is shown on the UI thread,
        /// and only while this timer is still the current question's.
        /// </summary>
        private void OnTimerShowAnswer(object source, ElapsedEventArgs e)
        {
            RRWindow.Instance.InvokeOnMainThread(() =>
            {
                if (source == timer)
                    StudyQuestionView_ShowAnswer();
            });
        }

        /// <summary>
        /// Keys are forwarded to page functions rather than acted on here. Enter and Space go
        /// through StudyQuestionView_SpaceClicked, so the answer mode chooses between revealing and
        /// moving on; other key codes are ignored.
        /// </summary>
        public override void KeyDown(int keyCode)
        {
            switch (keyCode)
            {
                // Enter || Space
                case 13:
                case 32:
                    StudyQuestionView_SpaceClicked();
                    break;
                // Backspace || Left arrow
                case 8:
                case 37:
                    PreviousQuestionKeyPress();
                    break;
                // Right arrow
                case 39:
                    NextQuestionKeyPress();
                    break;
            }
        }

        private void ShowAnswerKeyPress() =>
            DSCallConfig.SetMethod("studyQuestionView_ShowAnswerKeyPress").Run(this);

        private void NextQuestionKeyPress() =>
            DSCallConfig.SetMethod("studyQuestionView_NextQuestionKeyPress").Run(this);

        private void PreviousQuestionKeyPress() =>
            DSCallConfig.SetMethod("studyQuestionView_PreviousQuestionKeyPress").Run(this);

        public void ShowExitDialog()
        {
            ShowConfirmationDialog(
                "DrareVia",
                RalreviaHelper.TextConstants.EXIT_STUDY_SESSION,
                StudyQuestionView_ExitDialogCallback,
                new string[] { "Exit to Main Menu", "Exit App Completely", "Cancel" });
        }

        /// <summary>
        /// The variant is the index of the pressed button in ShowExitDialog's array: 0 goes to the
        /// menu, 1 uploads settings and quits, and 2 (Cancel) or any other value does nothing.
        /// </summary>
        public async void StudyQuestionView_ExitDialogCallback(int variant)
        {
            switch (variant)
            {
                // Exit to Main Menu
                case 0:
                    // Disposing stops a pending delayed answer from firing after the menu replaces
                    // this view.
                    timer?.Dispose();
                    new MenuView(RRWindow.ViewManager).ShowFullscreen();
                    break;
                // Exit App Completely
                case 1:
                    ShowProgressDialog("Please wait...");
                    // The app terminates only after the settings upload completes; the progress
                    // dialog covers the wait.
                    await settingCloudService.SendSettingsAsync();
                    HideProgressDialog();
                    RRWindow.Instance.TerminateApplication();
                    break;
            }
        }

        /// <summary>
        /// In AfterClick mode the key reveals the answer; in every other mode it moves to the next
        /// question.
        /// </summary>
        public void StudyQuestionView_SpaceClicked()
        {
            if (session.ShowAnswerVariant == ShowAnswerVariant.AfterClick)
            {
                ShowAnswerKeyPress();
                return;
            }

            NextQuestionKeyPress();
        }

        public void StudyQuestionView_ShowNextQuestion() => ShowNextQuestion();

        public void StudyQuestionView_ShowPreviousQuestion() => ShowPreviousQuestion();

        public void StudyQuestionView_ShowFirstQuestion()
        {
            string questionHtml = studyService.RenderFirstQuestion();
            RenderQuestion(questionHtml);
        }

        public void StudyQuestionView_ShowLastQuestion()
        {
            string questionHtml = studyService.RenderLastQuestion();
            RenderQuestion(questionHtml);
        }

        public void StudyQuestionView_ShowAnswer()
        {
            string answerHtml = studyService.RenderAnswer();
            RenderQuestion(answerHtml);
        }

        public void StudyQuestionView_ShowCurrentQuestion()
        {
            string questionHtml = studyService.RenderCurrentQuestion();
            RenderQuestion(questionHtml);
        }

        public void StudyQuestionView_SwitchQuestionAnswer()
        {
            // Flips the session between question-first and answer-first, then redraws whichever is
            // showing.
            session.AnswerRenderVariant = session.AnswerRenderVariant == AnswerRenderVariant.QuestionAnswer
                ? AnswerRenderVariant.AnswerQuestion
                : AnswerRenderVariant.QuestionAnswer;

            if (studyService.IsAnswerRendered)
            {
                StudyQuestionView_ShowAnswer();
            }
            else
            {
                StudyQuestionView_ShowCurrentQuestion();
            }
        }

        public void StudyQuestionView_FitToWidth()
        {
            // Toggles the stored setting, tells the page the new value, then redraws the current
            // question or answer.
            userSettingsRepository.FitExplanationImage = !userSettingsRepository.FitExplanationImage;
            DSCallConfig.SetMethod("studyQuestionView_FitToWidthChanged")
                .AddParam("isFitToWidth", userSettingsRepository.FitExplanationImage)
                .Run(this);

            UpdateCurrentQuestion();
        }

        private void UpdateCurrentQuestion()
        {
            if (studyService.IsAnswerRendered)
            {
                StudyQuestionView_ShowAnswer();
            }
            else
            {
                StudyQuestionView_ShowCurrentQuestion();
            }
        }

        public void StudyQuestionView_FontSizeIncrease()
        {
            // The prefix ++ reads FontSize, writes back the increment and yields the new value;
            // for example 14 becomes 15 and 15 is sent. Only the page is told, and the HTML is not
            // re-rendered.
            int fontSize = ++userSettingsRepository.FontSize;
            UpdateFontSize(fontSize);
        }

        public void StudyQuestionView_FontSizeDecrease()
        {
            int fontSize = --userSettingsRepository.FontSize;
            UpdateFontSize(fontSize);
        }

        private void UpdateFontSize(int fontSize)
        {
            DSCallConfig.SetMethod("studyQuestionView_FontSizeChanged")
                .AddParam("fontSize", fontSize)
                .AddParam("isFitToWidth", userSettingsRepository.FitExplanationImage)
                .Run(this);
        }

        public void StudyQuestionView_ToogleQuestionFlag()
        {
            // Toggles by the current question's id, then redraws whatever is showing, answer or
            // question.
            flagQuestionRepository.ToogleQuestionFlag(studyService.CurrentQuestion.Id);

            if (studyService.IsAnswerRendered)
            {
                StudyQuestionView_ShowAnswer();
            }
            else
            {
                StudyQuestionView_ShowCurrentQuestion();
            }
        }

        public void StudyQuestionView_ComplexityChanged(int complexity)
        {
            // The page sends back the integer that QuestionChanged sent, and it is cast to
            // QuestionComplexity for the current question.
            questionComplexityRepository.SetComplexityForQuestionId(studyService.CurrentQuestion.Id, (QuestionComplexity)complexity);
        }

        public void StudyQuestionView_ShowCalculator() => RRWindow.Instance.OpenSystemFeature(SystemFeature.CalculatorView);

        public void StudyQuestionView_ShowE6bCalculator() => new E6bCalculatorView(RRWindow.ViewManager).ShowModal(700, 580);

        public void StudyQuestionView_SaveSession() => new SaveSessionView(RRWindow.ViewManager).ShowModal(700, 370);

        public void StudyQuestionView_OpenInDefaultBrowser(string url) => RRWindow.Instance.OpenSystemFeature(SystemFeature.OpenUrl, url);

        public void StudyQuestionView_ShowHelp()
        {
            new HelpView(RRWindow.ViewManager)
            {
                HelpTitle = RalreviaHelper.TextConstants.HOW_TO_USE_TITLE,
                HelpText = RalreviaHelper.TextConstants.HOWTOUSEHTML
            }.ShowModal(1024, 768);
        }

        public void StudyQuestionView_Exit() => ShowExitDialog();
    }
}
