/*
 * Decides whether the study question view may open for a session. It fails with one warning when
 * no chapter is available for the session's options, and with another when none of the selected
 * chapters is among the available ones. The one-argument overload loads the chapters from the
 * repository, while the other lets a caller reuse a list it already has.
 */
using CommonLibrary.Exceptions;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Models;
using static DrareVia.Core.Ralrevia.RalreviaHelper;
using System.Collections.Generic;
using System.Linq;

namespace DrareVia.Core.Services
{
    public class ExamOptionsService
    {
        private IChapterRepository chapterRepository;

        public ExamOptionsService(IChapterRepository chapterRepository)
        {
            this.chapterRepository = chapterRepository;
        }

        public Result CanShowStudyQuestionView(Session session)
        {
            var availableChapters = this.chapterRepository.GetChapterListForSelectedOptions(session);
            return this.CanShowStudyQuestionView(session, availableChapters);
        }

        public Result CanShowStudyQuestionView(Session session, IEnumerable<Chapter> availableChapters)
        {
            if (!availableChapters.Any())
            {
                return Result.Fail(TextConstants.ANY_QUESTION_AVAILABLE_WARNING);
            }

            // Chapters are matched by Id, not by reference, so selected chapters loaded separately
            // still count.
            var availableChaptersIds = availableChapters.Select(c => c.Id).ToArray();

            // If available ids are 1 and 2 and the selection holds only chapter 5, the check fails
            // just as an empty selection does.
            if (!session.SelectedChapters.Any() || !session.SelectedChapters.Any(c => availableChaptersIds.Contains(c.Id)))
            {
                return Result.Fail(TextConstants.ANY_CHAPTER_SELECTED_WARNING);
            }

            return Result.Ok();
        }
    }
}
