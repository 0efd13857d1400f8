/*
 * Resolves paths under the Assets folder inside the framework's resources path, working out that
 * folder on first access and reusing it afterwards.
 */
using CommonLibrary.FileSystem;
using System.IO;

namespace DrareVia.Common.Desktop.Helpers
{
    public class AssetHelper
    {

        public string GetFullPath(string relativePath)
        {
            // Path.Combine returns relativePath unchanged when it is rooted.
            return Path.Combine(AssetRootFolder, relativePath);
        }

        private string assetRootFolder;

        public string AssetRootFolder
        {
            get
            {
                if (assetRootFolder == null)
                {
                    assetRootFolder = Path.Combine(DSWebAppFramework.Common.DSResources.ResourcesPath, "Assets");
                }
                return assetRootFolder;
            }
        }
    }
}
