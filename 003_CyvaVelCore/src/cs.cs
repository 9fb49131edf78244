using System.Text.RegularExpressions;

namespace CyvaVel.Core
{
    public static class cs
    {
        public static string NullToString(object o)
        {
            return o == null ? string.Empty : o.ToString();
        }

        /// <summary>
        /// True when a page's statistics expression (the columns added to a count query) is safe to
        /// put into the query: no statement separator, comment or statement keyword.
        /// </summary>
        public static bool IllegalExpression(string expression)
        {
            if (string.IsNullOrWhiteSpace(expression)) return false;
            return !Regex.IsMatch(expression, @";|--|/\*|\b(insert|update|delete|drop|alter|create|truncate|exec|execute|declare|grant|revoke|shutdown|xp_\w*|sp_\w*)\b", RegexOptions.IgnoreCase);
        }
    }
}
