// Stand-in for the maker's CommonLibrary (not to be had): gzip of one file into another.
using System;
using System.IO;
using System.IO.Compression;
using CommonLibrary.Exceptions;

namespace CommonLibrary.Compression
{
    /// <summary>
    /// Gzips a file into another and back, with any exception becoming a failed Result carrying its
    /// message; RunInBackground starts an action on the thread pool.
    /// </summary>
    public static class Compression
    {
        public static Result ZipFile(string sourcePath, string zippedPath)
        {
            return Run(() =>
            {
                using (var source = File.OpenRead(sourcePath))
                using (var target = new GZipStream(File.Create(zippedPath), CompressionMode.Compress))
                {
                    source.CopyTo(target);
                }
            });
        }

        public static Result UnzipFile(string zippedPath, string targetPath)
        {
            return Run(() =>
            {
                using (var source = new GZipStream(File.OpenRead(zippedPath), CompressionMode.Decompress))
                using (var target = File.Create(targetPath))
                {
                    source.CopyTo(target);
                }
            });
        }

        private static Result Run(Action action)
        {
            try
            {
                action();
                return Result.Ok();
            }
            catch (Exception e)
            {
                return Result.Fail(e.Message);
            }
        }
    }
}

namespace CommonLibrary.Thread
{
    public static class DSThread
    {
        public static void RunInBackground(Action action)
        {
            System.Threading.Tasks.Task.Run(action);
        }
    }
}
