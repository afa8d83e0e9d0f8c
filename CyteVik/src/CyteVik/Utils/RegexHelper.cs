/*
 * Two regex checks on text: the first run of digits read as an int, and whether the text is a
 * dotted IPv4 address. Null input is treated as an empty string.
 */
using System.Text.RegularExpressions;

namespace CyteVik.Utils
{
    public static class RegexHelper
    {
        /// <summary>
        /// 获取字符串中的第一个整数,没有则返回0
        /// </summary>
        public static int GetInteger(string str)
        {
            var match = Regex.Match(str ?? "", @"\d+");
            // A digit run too large for int fails TryParse and yields 0, the same as no digits.
            return match.Success && int.TryParse(match.Value, out int value) ? value : 0;
        }

        /// <summary>
        /// 是否为IPv4地址
        /// </summary>
        public static bool IsIpAddress(string str)
        {
            // The octet alternatives cover 250–255, 200–249, 100–199 and 0–99, with no leading
            // zero. The anchors reject extra text such as a trailing space.
            return Regex.IsMatch(str ?? "", @"^((25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)\.){3}(25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)$");
        }
    }
}
