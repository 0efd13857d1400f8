/*
 * Returns the definition strings linked to a given question id.
 */
using System.Collections.Generic;

namespace DrareVia.Core.Contracts.Repositories
{
    public interface ITermsRepository
    {
        IEnumerable<string> GetDefinitionsForQuestionId(int questionId);
    }
}
