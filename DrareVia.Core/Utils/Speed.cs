/*
 * Speed units on offer: knots or miles per hour.
 */
namespace DrareVia.Core.Utils
{
    public enum Speed
    {
        Knots,
        Mph
    }
}
