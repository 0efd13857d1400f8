/*
 * Drives a study session: it loads the question list for the current session, moves through it
 * with session.Position, and builds HTML for the question view or the answer view. Populate must
 * run first, because it sets the session, the aircraft configuration and the list that every other
 * member reads. Position always holds the index of the next question to show, so after any
 * successful move it equals the current question's index plus one. Question and answer text is
 * filled in from the aircraft configuration and, for helicopters, from the session's rotation
 * direction before embedded images are rendered. The IsAnswerRendered flag tells the shared
 * question builder whether it is part of an answer view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Models;
using DrareVia.Core.Ralrevia;
using System.Text.RegularExpressions;
using TinyIoC;
using DrareVia.Core.Unlock;
using DrareVia.Core.Utils;
using DrareVia.Core.Contracts.Services;

namespace DrareVia.Core.Services
{
    public class StudyService
    {
        private RalreviaHelper ralreviaHelper;
        private IQuestionRepository questionRepository;
        private IAnswerRepository answerRepository;
        private IFlagQuestionRepository flagQuestionRepository;
        private ITermsRepository termsRepository;
        private IUserSettingsRepository userSettingsRepository;
        private ISettingsRepository settingsRepository;
        private IAircraftConfigurationRepository aircraftConfigurationRepository;
        private ISessionService sessionService;
        
        private List<Question> questions;
        private Session session;
        private AircraftConfiguration aircraftConfiguration;
        /// <summary>
        /// Used at the top of an answer view, or at the top of a question view when no answer is
        /// shown, so the banner appears only once per page.
        /// </summary>
        private string questionFlaggedHtmlTemplate = "<div style='margin:5px;color:white;text-align: right;'>Question Flagged <i class='fa fa-flag' style='color:#FFEB3B;font-family:FontAwesome !important;' aria-hidden='true'></i></div>";

        public int QuestionsCount { get; private set; }
        public Question CurrentQuestion { get; private set; }
        /// <summary>
        /// Invoked without a null check whenever the current question changes, so it must be
        /// assigned before any navigation method runs.
        /// </summary>
        public Action<int> QuestionChanged { get; set; }
        public bool IsAnswerRendered { get; set; }

        public StudyService(ISessionService sessionService, IQuestionRepository questionRepository,
            IAnswerRepository answerRepository, IFlagQuestionRepository flagQuestionRepository,
            IAircraftConfigurationRepository aircraftConfigurationRepository,
            ITermsRepository termsRepository, IUserSettingsRepository userSettingsRepository, ISettingsRepository settingsRepository,
            RalreviaHelper ralreviaHelper)
        {
            this.sessionService = sessionService;
            this.questionRepository = questionRepository;
            this.answerRepository = answerRepository;
            this.flagQuestionRepository = flagQuestionRepository;
            this.termsRepository = termsRepository;
            this.userSettingsRepository = userSettingsRepository;
            this.settingsRepository = settingsRepository;
            this.aircraftConfigurationRepository = aircraftConfigurationRepository;
            this.ralreviaHelper = ralreviaHelper;
        }

        /// <summary>
        /// A default session gets its questions from the selected options. Any other session
        /// reloads the saved question list by its id. Either way, the list is also stored back on
        /// the session.
        /// </summary>
        public void Populate()
        {
            session = sessionService.Current;
            aircraftConfiguration = aircraftConfigurationRepository.GetConfigurationForAircraftId(session.Aircraft.Id);

            if (session.IsDefault)
                questions = questionRepository.GetQuestionListForSelectedOptions(session).ToList();
            else
                questions = questionRepository.GetQuestionListForSavedSession(session.Id).ToList();

            QuestionsCount = questions.Count();
            session.Questions = questions;
        }

        /// <summary>
        /// When there is no next question, CurrentQuestion stays as it is and is shown again. In
        /// continuous mode the position wraps to 0 once it passes the end, so with 3 questions and
        /// Position 3 the next question shown is index 0.
        /// </summary>
        public string RenderNextQuestion()
        {
            IsAnswerRendered = false;

            if (HasNextQuestion)
            {
                if ((session.AskQuestionVariant == AskQuestionVariant.Continously && session.Position >= QuestionsCount))
                    session.Position = 0;

                // The post-increment leaves Position one past the shown question, which is the
                // rule that HasPreviousQuestion and RenderPreviousQuestion rely on.
                CurrentQuestion = questions[session.Position++];
                QuestionChanged.Invoke(CurrentQuestion.Id);             
            }
                
            if (session.ShowAnswerVariant == ShowAnswerVariant.Immediately) return RenderAnswer();
            else return GetCurrentQuestionHtml();       
        }

        /// <summary>
        /// Re-renders without moving. Clearing IsAnswerRendered means that in the non-immediate
        /// mode the question view with its prompt comes back even if the answer was showing.
        /// </summary>
        public string RenderCurrentQuestion()
        {
            IsAnswerRendered = false;

            if (session.ShowAnswerVariant == ShowAnswerVariant.Immediately) return RenderAnswer();
            else return GetCurrentQuestionHtml();
        }

        /// <summary>
        /// Steps from the current question's list index, not from Position. For example, if the
        /// current question is index 3, Position becomes 2, question 2 is shown, and Position ends
        /// at 3.
        /// </summary>
        public string RenderPreviousQuestion()
        {
            IsAnswerRendered = false;

            if (HasPreviousQuestion)
            {
                int currentIndex = questions.IndexOf(CurrentQuestion);
                session.Position = currentIndex - 1;

                // In continuous mode, stepping back from index 0 wraps to the last question.
                if ((session.AskQuestionVariant == AskQuestionVariant.Continously && session.Position < 0))
                    session.Position = QuestionsCount - 1;

                // The range check skips the move when the computed position is still outside the
                // list.
                if (session.Position >= 0 && session.Position < questions.Count)
                {
                    CurrentQuestion = questions[session.Position++];
                    QuestionChanged.Invoke(CurrentQuestion.Id);
                }
            }    

            if (session.ShowAnswerVariant == ShowAnswerVariant.Immediately) return RenderAnswer();
            else return GetCurrentQuestionHtml();
        }

        public string RenderFirstQuestion()
        {
            session.Position = 0;
            return RenderNextQuestion();
        }
        /// <summary>
        /// Sets Position to the last index so that RenderNextQuestion shows the last question and
        /// leaves Position equal to QuestionsCount.
        /// </summary>
        public string RenderLastQuestion()
        {
            session.Position = QuestionsCount - 1;
            return RenderNextQuestion();
        }

        /// <summary>
        /// An id not in the list leaves the position unchanged and returns the current question's
        /// view, even when answers are set to show immediately.
        /// </summary>
        public string RenderQuestionById(int questionId)
        {
            var question = questions.FirstOrDefault(q => q.Id == questionId);
            if (question != null)
            {
                session.Position = questions.IndexOf(question);
                return RenderNextQuestion();
            }

            return GetCurrentQuestionHtml(); 
        }
      
        public string RenderAnswer()
        {
            // Set first, so the GetCurrentQuestionHtml calls below leave out their own flag
            // banner, "show the answer" prompt and demo warning; this method adds the banner and
            // the warning itself.
            IsAnswerRendered = true;

            StringBuilder sb = new StringBuilder();

            if (flagQuestionRepository.IsQuestionFlagged(CurrentQuestion.Id))
                sb.Append(questionFlaggedHtmlTemplate);

            // QuestionAnswer puts the question above the answer; any other variant puts the answer
            // first.
            if (session.AnswerRenderVariant == AnswerRenderVariant.QuestionAnswer)
            {
                sb.Append(GetCurrentQuestionHtml());
                sb.Append("<br/>"); // it so that the <i> and so lower display flex come down a little
                sb.Append(GetCurrentAnswerHtml());
            }
            else
            {
                sb.Append(GetCurrentAnswerHtml());
                sb.Append("<br/>");  // it so that the <i> and so lower display flex come down a little
                sb.Append(GetCurrentQuestionHtml());
            }              

            sb.Append("<div class='space-tip' style='display: table;margin: 0 auto;background-color:#3F51B5; font-weight:bold; color:white; padding: 5px 20px; text-align: center; border-radius:3px; margin-top:15px'>");
            sb.Append("Press " + NextActionString() + " to move to the next question.");
            sb.Append("</div>");

            sb.Append("<div style='margin-top:20px;'><center><a href='" + GetReportUrl() + @"' class='btn-blue-rounded requestterm' target='_blank'>Report an issue with this Question</a>");

            // Chapter ids are de-duplicated and comma-joined, so chapters with ids 3, 3 and 5 give
            // chapters=3,5.
            var url = string.Format(@"http://www.studyprep.example/Ralrevia/customquestions.asp?chapters={0}&aid=0&tid={1}&PROGNAME=DrareVia"
                , string.Join(",", session.SelectedChapters.Select(c => c.Id).Distinct().ToArray())
                , session.Test.Id);

            sb.Append("<a href='" + url + @"'  class='btn-blue-rounded requestterm' target='_blank'>Send us your post-checkride feedback</a></center></div>");

            sb.Append(GetDemoWarningIfNeeded());
            return sb.ToString();
        }
        
        /// <summary>
        /// In continuous mode there is always a next question. Otherwise one remains while Position
        /// is below the count.
        /// </summary>
        public bool HasNextQuestion
        {
            get
            {
                if (session.AskQuestionVariant == AskQuestionVariant.Continously)
                    return true;

                return session.Position < QuestionsCount;
            }
        }

        /// <summary>
        /// Outside continuous mode, Position greater than 1 means the current question is at index
        /// 1 or later, so an earlier one exists.
        /// </summary>
        public bool HasPreviousQuestion
        {
            get 
            {
                if (session.AskQuestionVariant == AskQuestionVariant.Continously)
                    return true;

                return session.Position > 1;
            }
        }

        /// <summary>
        /// The flag banner, prompt and demo warning are added only when this is a plain question
        /// view. The prompt wording depends on where the answer will appear.
        /// </summary>
        private string GetCurrentQuestionHtml()
        {
            var questionContent = questionRepository.GetQuestionTextById(CurrentQuestion.Id);
            StringBuilder sb = new StringBuilder();
            if (!IsAnswerRendered && flagQuestionRepository.IsQuestionFlagged(CurrentQuestion.Id))
                sb.Append(questionFlaggedHtmlTemplate);

            sb.Append(@"<div style=""border-width:4px;border-style:solid;border-color:black;background-color:white;padding:15px;position:relative;"">");
            sb.Append(ProccessStudyText(questionContent));
            sb.Append("</div>");

            if (!IsAnswerRendered)
            {
                sb.Append("<div class='space-tip' style='display: table;margin: 0 auto;background-color:#388E3C; font-weight:bold; color:white; padding: 5px 20px; text-align: center; border-radius:3px; margin-top:10px'>");

                if (session.AnswerRenderVariant == AnswerRenderVariant.QuestionAnswer)
                    sb.Append("Press " + NextActionString() + " to show the answer. Answer will appear below the question.");
                else
                    sb.Append("Press " + NextActionString() + " to show the answer.");
                sb.Append("</div>");

                sb.Append(GetDemoWarningIfNeeded());
            }

            return sb.ToString();
        }

        /// <summary>
        /// The term definitions are appended inside the same bordered box, after the answer text.
        /// </summary>
        private string GetCurrentAnswerHtml()
        {
            var answerContent = answerRepository.GetAnswerTextByQuestionId(CurrentQuestion.Id, session.Aircraft.Id);

            StringBuilder sb = new StringBuilder();

            sb.Append(@"<div style=""border-width:4px;border-style:solid;border-color:black;background-color:white;padding:15px;position:relative;"">");

            // Answer
            sb.Append(ProccessStudyText(answerContent));

            // Terms
            var termsList = termsRepository.GetDefinitionsForQuestionId(CurrentQuestion.Id);
            foreach (var term in termsList)            
                sb.Append(term);

            // Close Div
            sb.Append("</div>");

            return sb.ToString();
        }

        /// <summary>
        /// Tokens match a dollar sign, then capital letters, digits or hyphens, then a dollar sign.
        /// Each pass takes the first match and replaces every occurrence of it, so "Vx is $VX$
        /// knots" with VX "62" becomes "Vx is 62 knots". $AIRCRAFT$ is filled with the aircraft
        /// name instead of a configuration value.
        /// </summary>
        private string ProccessStudyText(string studyText)
        {
            Regex aircraftVariables = new Regex(@"\$([A-Z-0-9]+)\$", RegexOptions.Compiled);
            while (aircraftVariables.IsMatch(studyText))
            {
                var current = aircraftVariables.Match(studyText).Value;

                if (current == "$AIRCRAFT$")               
                    studyText = studyText.Replace(current, session.Aircraft.Name);
                else
                    // An aircraft without a configuration leaves the placeholder empty.
                    studyText = studyText.Replace(current, aircraftConfiguration?.GetPropertyValue(current.Trim('$')) ?? string.Empty);
            }
           
            // Only helicopter builds swap the percent-delimited direction words. A
            // counter-clockwise session uses each word as written, and any other direction mirrors
            // it, so %LEFT% pedal becomes "right pedal". %CLOCKWISE% cannot match inside
            // %COUNTERCLOCKWISE%, because the percent sign sits before COUNTER, so the order of
            // the replacements does not matter.
            if (settingsRepository.AircraftType == AircraftType.Helicopter)
            {
                Regex directionWords = new Regex(@"\%([A-Z-0-9]+)\%", RegexOptions.Compiled);
                if (directionWords.IsMatch(studyText))
                {
                    if (session.RotationDirection == RotationDirection.CounterClockwise)
                    {
                        studyText = studyText.Replace("%LEFT%", "left")
                               .Replace("%RIGHT%", "right")
                               .Replace("%CLOCKWISE%", "clockwise")
                               .Replace("%COUNTERCLOCKWISE%", "counterclockwise")
                               .Replace("%UP%", "up")
                               .Replace("%DOWN%", "down")
                               .Replace("%MORE%", "more")
                               .Replace("%LESS%", "less");
                    }
                    else
                    {
                        studyText = studyText.Replace("%LEFT%", "right")
                               .Replace("%RIGHT%", "left")
                               .Replace("%CLOCKWISE%", "counterclockwise")
                               .Replace("%COUNTERCLOCKWISE%", "clockwise")
                               .Replace("%UP%", "down")
                               .Replace("%DOWN%", "up")
                               .Replace("%MORE%", "less")
                               .Replace("%LESS%", "more");
                    }
                }
            }

            // Images are rendered after all token replacement, on the finished text.
            studyText = ralreviaHelper.RenderEmbededImages(studyText, "");            

            return studyText;
        }

        private string NextActionString()
        {
            return "Space";         
        }
        
        public string GetReportUrl()
        {
            return string.Format(@"http://www.studyprep.example/Ralrevia/issue.asp?qid={0}&PROGNAME=DrareVia&device=win", CurrentQuestion.Id);
        }

        /// <summary>
        /// Resolves the unlock service from the container on every call and adds the warning only
        /// while the current group is locked.
        /// </summary>
        private string GetDemoWarningIfNeeded()
        {
            var unlockService = TinyIoCContainer.Current.Resolve<IUnlockService>();           

            if (unlockService.IsCurrentGroupUnlocked) return string.Empty;

            return "<div style='margin-top:20px;padding:15px;border-radius:5px; background-color:rgb(255, 198, 0);'>"
                + RalreviaHelper.TextConstants.DEMO_MODE_WARNING + "</div>";
        }
    }
}
