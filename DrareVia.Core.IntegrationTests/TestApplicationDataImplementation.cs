/*
 * Supplies ApplicationData paths for the test run, rooted in the NUnit test directory instead of a
 * user profile. The data and temporary folders are computed and created on first access and then
 * cached in fields. ResetMemoization clears the cache, so the next access rebuilds the paths and
 * recreates any missing folders.
 */
using CommonLibrary.FileSystem;
using NUnit.Framework;
using DrareVia.Core;
using System.IO;

namespace DrareVia.Core.IntegrationTests
{
    class TestApplicationDataImplementation : ApplicationData
    {
        public override string ApplicationName { get { return "DrareVia"; } }
        public override string ApplicationVersion { get { return "0.0.1"; } }

        private string dataRootFolder;
        public override string DataRootFolder {
            get {
                if (dataRootFolder == null) {
                    // With a test directory T, the data root becomes T/Contoso Labs/DrareVia.
                    dataRootFolder = Path.Combine(TestContext.CurrentContext.TestDirectory, @"Contoso Labs", "DrareVia");
                    DSDirectory.CreateDirectoryIfNotExists(dataRootFolder);
                }

                return dataRootFolder;
            }
        }

        private string temporaryRootFolder;
        public override string TemporaryRootFolder {
            get {
                if (temporaryRootFolder == null) {
                    // Because this nests inside DataRootFolder, reading it first also creates the
                    // data root.
                    temporaryRootFolder = Path.Combine(DataRootFolder, @"tmp");
                    DSDirectory.CreateDirectoryIfNotExists(temporaryRootFolder);
                }

                return temporaryRootFolder;
            }
        }

        public override string GetFullPathInAssetsFolder(string relativePath)
        {
            // Resolved from the test directory, not the data root; nothing is cached or created,
            // and StartUp uses it to find main.db.
            return Path.Combine(TestContext.CurrentContext.TestDirectory, @"Assets", relativePath);
        }

        public override void ResetMemoization()
        {
            // With both fields null, the next read of either property recomputes its path and
            // creates its folder again if it is missing.
            dataRootFolder = null;
            temporaryRootFolder = null;
        }
    }
}
