/*
 * When an answer appears: after a click, at once, or after a delay.
 */
namespace DrareVia.Core.Utils
{
    public enum ShowAnswerVariant
    {
        AfterClick,
        Immediately,
        AfterDelay
    }
}
