/*
 * Where a session is saved: locally or in the cloud.
 */
namespace DrareVia.Core.Utils
{
    public enum SessionSaveLocation
    {
        Local,
        Cloud
    }
}
