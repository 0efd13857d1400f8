// Stand-in for the maker's CommonLibrary (not to be had): file and folder helpers.
using System.IO;

namespace CommonLibrary.FileSystem
{
    public static class DSFile
    {
        public static bool Exists(string path) => File.Exists(path);

        public static void Copy(string source, string destination, bool overwrite = false)
        {
            File.Copy(source, destination, overwrite);
        }

        /// <summary>
        /// The storage folder matters on the maker's mobile platforms only.
        /// </summary>
        public static void Copy(string source, string destination, SafeStorageFolder storageFolder, bool overwrite)
        {
            Copy(source, destination, overwrite);
        }

        public static void Delete(string path) => File.Delete(path);

        public static byte[] ReadAllBytes(string path) => File.ReadAllBytes(path);

        public static void WriteAllBytes(string path, byte[] bytes) => File.WriteAllBytes(path, bytes);
    }

    public static class DSDirectory
    {
        public static void CreateDirectoryIfNotExists(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
    }
}
