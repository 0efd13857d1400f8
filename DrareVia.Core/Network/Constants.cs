/*
 * Holds the remote server's host name and the root URL that the reachability check uses.
 */
namespace DrareVia.Core.Network
{
    public class Constants
    {
        public const string FaaTestHost = "www.examprep.example";
        public const string FaaTestRootUrl = "http://www.examprep.example/";
    }
}
