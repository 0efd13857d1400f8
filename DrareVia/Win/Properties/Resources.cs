using System.Drawing;

namespace DrareVia.Win.Properties
{
    internal static class Resources
    {
        /// <summary>
        /// The window's icon, embedded from Icon.ico (a blank placeholder).
        /// </summary>
        internal static Icon Icon => new Icon(typeof(Resources).Assembly.GetManifestResourceStream("DrareVia.Icon.ico"));
    }
}
