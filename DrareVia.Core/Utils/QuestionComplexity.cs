/*
 * Question difficulty levels; as integers, Neutral is 0, Easy is 1 and Hard is 2.
 */
namespace DrareVia.Core.Utils
{
    public enum QuestionComplexity
    {
        Neutral = 0,
        Easy = 1,
        Hard = 2
    }
}
