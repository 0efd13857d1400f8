/*
 * Applies a database update described by an UpdateConfig.
 */
using DrareVia.Core.Utils;

namespace DrareVia.Core.Network.Update
{
    public interface IDataUpdateMethod
    {
        void UpdateDatabase(UpdateConfig config);
    }
}
