/*
 * Applies an update by copying the downloaded database over the main database file, overwriting
 * it; nothing happens when the update file is missing, and the UI is optional.
 */
using CommonLibrary;
using CommonLibrary.FileSystem;

namespace DrareVia.Core.Network.Update
{
    public class ReplaceMethod : IDataUpdateMethod
    {
        public void UpdateDatabase(UpdateConfig config)
        {
            if (DSFile.Exists(config.UpdateDbName))
            {
                if (config.UpdateTaskUI != null)
                {
                    config.UpdateTaskUI.SetStatus(TaskStatus.Working, "Replacing database...", -1f);
                }
                DSFile.Copy(config.UpdateDbName, config.MainDbName, default(SafeStorageFolder), true);
            }
        }
    }
}
