/*
 * Picks how the downloaded database is applied: Patch gets a PatchMethod, while Replace and any
 * other value get a ReplaceMethod, each a new instance per call.
 */
using static DrareVia.Core.Network.Update.UpdateTask;

namespace DrareVia.Core.Network.Update
{
    public class DataUpdateMethodFactory
    {
        public static IDataUpdateMethod GetUpdateMethod(DataUpdateType updateTaskType)
        {
            return updateTaskType switch {
                DataUpdateType.Replace => new ReplaceMethod(),
                DataUpdateType.Patch => new PatchMethod(),
                _ => new ReplaceMethod(),
            };
        }
    }
}
