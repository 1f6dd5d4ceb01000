/*
 * Turns note HTML into plain text with two precompiled regexes and a final HtmlDecode.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace SqliteDAO.Utility
{
    /// <summary>
    /// 把备忘录的html内容转成文本：换行标签变成换行，去掉其它标签，还原字符实体
    /// </summary>
    public static class FilterHTML
    {
        private static readonly Regex lineTags = new Regex(@"<br\s*/?>|</div>|</p>", RegexOptions.IgnoreCase);

        private static readonly Regex tags = new Regex("<[^>]+>");

        public static string FilterHTMLText(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return "";
            }
            // Breaks become newlines before other tags are stripped, and entities decode last. So
            // "a<br>x&amp;y" gives "a\nx&y".
            return WebUtility.HtmlDecode(tags.Replace(lineTags.Replace(html, "\n"), ""));
        }
    }
}
