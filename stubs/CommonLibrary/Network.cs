// Stand-in for the maker's CommonLibrary (not to be had): reachability checks and downloads over HTTP.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace CommonLibrary.Network
{
    public abstract class Reachability
    {
        public abstract bool IsHostReachable(string url);
        public abstract Task<bool> IsHostReachableAsync(string url);
    }

    /// <summary>
    /// A host is reachable when it gives any HTTP answer within a few seconds.
    /// </summary>
    public class ReachabilityImplementation : Reachability
    {
        private static readonly TimeSpan timeout = TimeSpan.FromSeconds(5);

        public override bool IsHostReachable(string url)
        {
            return Task.Run(() => IsHostReachableAsync(url)).Result;
        }

        public override async Task<bool> IsHostReachableAsync(string url)
        {
            try
            {
                using (var client = new HttpClient { Timeout = timeout })
                using (await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public static class NetworkHelper
    {
        /// <summary>
        /// Streams the body to the file, reporting (total length, length so far) in bytes; throws on
        /// an error status and when the token is cancelled.
        /// </summary>
        public static void DownloadFile(string url, string path, CancellationToken cancellationToken, Action<double, double> progress)
        {
            Task.Run(async () =>
            {
                using (var client = new HttpClient())
                using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
                {
                    response.EnsureSuccessStatusCode();
                    double total = response.Content.Headers.ContentLength ?? 0;
                    double current = 0;
                    var buffer = new byte[81920];
                    using (var source = await response.Content.ReadAsStreamAsync())
                    using (var target = File.Create(path))
                    {
                        int read;
                        while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                        {
                            await target.WriteAsync(buffer, 0, read, cancellationToken);
                            current += read;
                            progress?.Invoke(Math.Max(total, current), current);
                        }
                    }
                }
            }, cancellationToken).GetAwaiter().GetResult();
        }
    }
}
