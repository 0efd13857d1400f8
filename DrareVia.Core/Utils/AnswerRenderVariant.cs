/*
 * Chooses whether the question or the answer is shown first.
 */
namespace DrareVia.Core.Utils
{
    public enum AnswerRenderVariant
    {
        QuestionAnswer,
        AnswerQuestion
    }
}
