/*
 * Keeps per-question flags: toggling flips one, and the flagged ids can be listed.
 */
using System.Collections.Generic;

namespace DrareVia.Core.Contracts.Repositories
{
    public interface IFlagQuestionRepository
    {
        bool ToogleQuestionFlag(int questionId);
        bool IsQuestionFlagged(int questionId);
        IEnumerable<int> GetFlaggedQuestionsIdList();
    }
}
