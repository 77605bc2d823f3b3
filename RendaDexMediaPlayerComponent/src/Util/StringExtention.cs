/*
 * String helpers that turn file paths into file URLs and test URL prefixes with ordinal
 * comparisons.
 */
using System;
using System.Linq;

namespace RendaDex.Media.PlayerComponent.Util
{
    public static class StringExtention
    {
        public static string PathToURL(this String filePath, string removeBaseDir = null)
        {
            if (!filePath.CheckIfValid())
                return "";

            return "file:///" + filePath.Replace("\\", "/");
        }

        public static bool IsURLOfflineFile(this String url)
        {
            return url.StartsWith("file://", StringComparison.Ordinal);
        }

        public static bool IsURLLocalhost(this String url)
        {
            return url.BeginsWith("http://localhost", true) || url.BeginsWith("localhost", true);
        }

        /// <summary>
        /// Checks if string is null or empty.
        /// </summary>
        public static bool CheckIfValid(this String text, bool trimAndCheck = false)
        {
            return text != null && text.Length > 0;
        }

        /// <summary>
        /// Check if string begins with given string
        /// </summary>
        /// <param name="str"></param>
        /// <param name="beginsWith"></param>
        /// <param name="caseSensitive"></param>
        /// <returns></returns>
        public static bool BeginsWith(this String str, string beginsWith, bool caseSensitive = true)
        {
            // A prefix longer than the string cannot match, and one of equal length is a plain
            // equality test.
            if (beginsWith.Length > str.Length)
                return false;

            if (beginsWith.Length == str.Length)
                return String.Equals(beginsWith, str, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);

            // The backward search covers only the first beginsWith.Length characters, so the only
            // possible match index is 0. For "localhost:80" and the prefix "localhost" it returns
            // 0.
            return str.LastIndexOf(beginsWith, beginsWith.Length - 1, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Removes given prefix from string if found at index 0.
        /// </summary>
        public static string RemovePrefix(this String str, string prefix, bool caseSensitive = true)
        {
            // Only a prefix at index 0 is removed: "abcabc" with prefix "abc" gives "abc".
            if (str.Length >= prefix.Length && str.BeginsWith(prefix, caseSensitive))
                return str.Substring(prefix.Length);

            return str;
        }
    }
}
