using System.IO;
using CommonLibrary.FileSystem;

namespace DrareVia.Core
{
    /// <summary>
    /// The platform's names and folders for the program's data; each platform derives its own.
    /// </summary>
    public abstract class ApplicationData
    {
        public abstract string ApplicationName { get; }
        public abstract string ApplicationVersion { get; }
        public abstract string DataRootFolder { get; }
        public abstract string TemporaryRootFolder { get; }

        public abstract string GetFullPathInAssetsFolder(string relativePath);

        public abstract void ResetMemoization();

        /// <summary>
        /// Where pictures from the content database are written as files; created on each read.
        /// </summary>
        public virtual string RalreviaDataFolder
        {
            get
            {
                var folder = Path.Combine(DataRootFolder, "RalreviaData");
                DSDirectory.CreateDirectoryIfNotExists(folder);
                return folder;
            }
        }

        public string GetFullPathInRalreviaDataFolder(string fileName)
        {
            return Path.Combine(RalreviaDataFolder, fileName);
        }

        /// <summary>
        /// A file written into the data folder needs nothing more on this platform.
        /// </summary>
        public void SpecialTreatmentForFileCreatedInDataFolder(string path)
        {
        }
    }
}
