/*
 * Returns an answer's text for a question id, which varies by aircraft id.
 */
namespace DrareVia.Core.Contracts.Repositories
{
    public interface IAnswerRepository
    {
        string GetAnswerTextByQuestionId(int questionId, int aircraftId);
    }
}
