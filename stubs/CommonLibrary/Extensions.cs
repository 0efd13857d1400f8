// Stand-in for the maker's CommonLibrary (not to be had): string and sequence helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CommonLibrary.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// A JSON array of each item's own JSON.
        /// </summary>
        public static string ToJson(this IEnumerable<IJsonSerializable> items)
        {
            return "[" + string.Join(",", items.Select(i => i.ToJson())) + "]";
        }

        /// <summary>
        /// The UTF-8 bytes of the text as lower-case hex digits; null gives an empty string.
        /// </summary>
        public static string ToHex(this string text)
        {
            return string.Concat(Encoding.UTF8.GetBytes(text ?? string.Empty).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Doubles each single quote so the text can stand inside a SQL string literal.
        /// </summary>
        public static string ToSqliteSafe(this string text)
        {
            return (text ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// A file path as a link of the given scheme, such as dswebapp:///home/a.png; an empty path
        /// stays empty.
        /// </summary>
        public static string ToSchemeUrl(this string path, string scheme)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            return scheme + ":///" + path.Replace('\\', '/').TrimStart('/');
        }

        public static string ToHtmlNewLine(this string text)
        {
            return (text ?? string.Empty).Replace("\r\n", "<br/>").Replace("\n", "<br/>");
        }

        public static string CleanFileName(this string fileName)
        {
            return new string(fileName.Where(c => !Path.GetInvalidFileNameChars().Contains(c)).ToArray());
        }

        public static double BytesToMegabytes(this double bytes)
        {
            return bytes / 1024d / 1024d;
        }
    }
}
