using Newtonsoft.Json.Linq;

namespace DrareVia.Core.UnitTests.Utils
{
    public static class Json
    {
        /// <summary>
        /// True when the whole text is one JSON value.
        /// </summary>
        public static bool IsValid(string json)
        {
            try
            {
                JToken.Parse(json);
                return true;
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                return false;
            }
        }
    }
}
