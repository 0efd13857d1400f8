/*
 * Works out the folder paths the application keeps its data in, and creates each folder on the
 * first read of its property. Each path is cached in a field until ResetMemoization clears it.
 * DataRootFolder nests the configured group name under a fixed base path, so a changed group name
 * is picked up on the next read after a reset. TemporaryRootFolder and RalreviaDataFolder are
 * built under DataRootFolder, so reading either of them first creates the root.
 */
using System;
using System.IO;
using System.Reflection;

using TinyIoC;
using CommonLibrary.FileSystem;
using DrareVia.Core;
using DrareVia.Common.Desktop.Helpers;

namespace DrareVia
{
    public class ApplicationDataImplementation : ApplicationData
    {
		/// <summary>
		/// Cached paths, where null means the path has not been computed yet.
		/// </summary>
		private string dataRootFolder;
		private string temporaryRootFolder;
		private string ralreviaDataFolder;

        public ApplicationDataImplementation()
        {
			dataRootFolder = null;
			temporaryRootFolder = null;
		}

		public override string ApplicationName
        {
            get { return "DrareVia"; }
        }

        public override string ApplicationVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }
		
        public override string DataRootFolder
        {
            get
            {
				if(dataRootFolder == null)
				{
	                dataRootFolder = Path.Combine(DSWebAppFramework.Common.DSResources.BaseDataPath, "Raldavia Software", "DrareVia");
					// The group name is the last path segment, so each group gets its own folder
					// tree.
					dataRootFolder = Path.Combine(dataRootFolder, DrareVia.Win.Properties.Settings.Default.GroupName);
                    // The folder is created on the first read, so callers can rely on it existing.
                    DSDirectory.CreateDirectoryIfNotExists(dataRootFolder);
				}

				return dataRootFolder;
            }
        }

        public override string TemporaryRootFolder
        {
            get
            {
				if(temporaryRootFolder == null)
				{
	                temporaryRootFolder = Path.Combine(DataRootFolder, "tmp");
	                DSDirectory.CreateDirectoryIfNotExists(temporaryRootFolder);
				}
				
				return temporaryRootFolder;
            }
        }

		public override string GetFullPathInAssetsFolder(string relativePath)
		{		
			return new AssetHelper().GetFullPath(relativePath);
        }
		
		public override string RalreviaDataFolder
        {
            get
            {
				if(ralreviaDataFolder == null)
				{
		            // Reading DataRootFolder here also creates the root folder first if it does
		            // not exist yet.
		            ralreviaDataFolder = Path.Combine(DataRootFolder, "RalreviaData");

		            try
		            {
		            	DSDirectory.CreateDirectoryIfNotExists(ralreviaDataFolder);
		            }
		            catch
		            {
		            	// An empty string is not null, so a failed create is cached and not
		            	// retried until ResetMemoization runs. Callers must handle an empty path.
		            	ralreviaDataFolder = String.Empty;
		            }
				}
	            
	            return ralreviaDataFolder;
            }
        }

		public override void ResetMemoization()
		{
			// Clearing all three makes the next read of each property recompute its path and
			// create its folder again.
			dataRootFolder = null;
			temporaryRootFolder = null;
			ralreviaDataFolder = null;
        }
    }
}
