/*
 * The two rotation senses, clockwise and counterclockwise, with no other option.
 */
namespace DrareVia.Core.Utils
{
    public enum RotationDirection
    {
        Clockwise,
        CounterClockwise
    }
}
