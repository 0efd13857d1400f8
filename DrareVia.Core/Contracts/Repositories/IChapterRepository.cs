/*
 * Finds chapters by id, by question within a test, or from a session's options. It also saves and
 * reloads the chapters picked for a session id.
 */
using System.Collections.Generic;
using DrareVia.Core.Models;

namespace DrareVia.Core.Contracts.Repositories
{
    public interface IChapterRepository
    {
        Chapter GetChapterById(int chapterId);
        Chapter GetChapterByQuestionId(int questionId, int testId);

        IEnumerable<Chapter> GetChaptersList(int[] ids);

        IEnumerable<Chapter> GetChapterListForSelectedOptions(Session session);

        IEnumerable<Chapter> GetUserSelectedChapters(long sessionId);
        void SaveUserSelectedChapters(int[] chaptersIds, long sessionId);
    }
}
