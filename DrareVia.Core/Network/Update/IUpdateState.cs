/*
 * Update steps: check reachability, download, apply, then remove the update database.
 */
namespace DrareVia.Core.Network.Update
{
    public interface IUpdateState
    {
        void CheckReachability();
        void DownloadUpdate();
        void UpdateDatabase();
        void RemoveUpdateDatabase();
    }
}
