/*
 * Loads questions by ids, from a session's options or from a saved session id. It also gives one
 * question's text and saves a session's question ids.
 */
using System.Collections.Generic;
using DrareVia.Core.Models;

namespace DrareVia.Core.Contracts.Repositories
{
    public interface IQuestionRepository
    {
        IEnumerable<Question> GetQuestionList(int[] ids);
        IEnumerable<Question> GetQuestionListForSelectedOptions(Session session);
        IEnumerable<Question> GetQuestionListForSavedSession(long sessionId);
        string GetQuestionTextById(int questionId);
        void SaveUserSelectedQuestions(int[] questionIds, long sessionId);
    }
}
