/*
 * Whether a data download is a fresh install or an update.
 */
namespace DrareVia.Core.Utils
{
    public enum UpdateType
    {
        Install,
        Update
    }
}
