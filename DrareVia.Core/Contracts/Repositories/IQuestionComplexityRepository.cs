/*
 * Stores a QuestionComplexity per question id. It lists question ids either for one complexity or
 * for the complexities a session has selected.
 */
using System.Collections.Generic;
using DrareVia.Core.Models;
using DrareVia.Core.Utils;

namespace DrareVia.Core.Contracts.Repositories
{
    public interface IQuestionComplexityRepository
    {
        QuestionComplexity GetComplexityByQuestionId(int questionId);
        void SetComplexityForQuestionId(int questionId, QuestionComplexity complexity);
        IEnumerable<int> GetQuestionsIdListForComplexity(QuestionComplexity complexity);
        IEnumerable<int> GetQuestionsIdListForSelectedComplexity(Session session);
    }
}
