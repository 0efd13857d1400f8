/*
 * Chooses whether questions repeat continuously or stop once each has been seen.
 */
namespace DrareVia.Core.Utils
{
    public enum AskQuestionVariant
    {
        Continously,
        UntilSeenEachQuestionOnce
    }
}
