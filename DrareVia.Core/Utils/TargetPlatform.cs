/*
 * Target platform: iOS, Android, or anything else grouped as Other.
 */
namespace DrareVia.Core.Utils
{
    public enum TargetPlatform
    {
        Other,
        iOS,
        Android
    }
}
