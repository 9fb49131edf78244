using System;
using System.Collections.Generic;
using System.Linq;

namespace CyvaVel.Core
{
    /// <summary>
    /// Checks and escapes for the strings that search conditions and item tags carry.
    /// </summary>
    public static class StringExtensions
    {
        public static bool IsInt(this string s)
        {
            int i;
            return int.TryParse(s, out i);
        }

        /// <summary>One int, or a comma list of ints.</summary>
        public static bool IsSplitInt(this string s)
        {
            return s != null && s.Split(',').All(x => x.Trim().IsInt());
        }

        public static bool IsGuid(this string s)
        {
            Guid g;
            return Guid.TryParse(s, out g);
        }

        /// <summary>One Guid, or a comma list of Guids.</summary>
        public static bool IsSplitGuid(this string s)
        {
            return s != null && s.Split(',').All(x => x.Trim().IsGuid());
        }

        public static bool IsDouble(this string s)
        {
            double d;
            return double.TryParse(s, out d);
        }

        public static bool IsDateTIme(this string s)
        {
            DateTime d;
            return DateTime.TryParse(s, out d);
        }

        /// <summary>Doubles single quotes so the value fits inside a SQL string literal.</summary>
        public static string sqlChar(this string s)
        {
            return s == null ? null : s.Replace("'", "''");
        }

        /// <summary>Escapes the characters that would end a &lt;patternId:value/&gt; tag.</summary>
        public static string ProtectSpecChar(this string s)
        {
            return s == null ? null : s.Replace("<", "&lt;").Replace(">", "&gt;");
        }

        public static string UnProtectSpecChar(this string s)
        {
            return s == null ? null : s.Replace("&lt;", "<").Replace("&gt;", ">");
        }

        /// <summary>The ids as a comma list, e.g. "1,2,3".</summary>
        public static string MakeIds(this List<int> ids)
        {
            return string.Join(",", ids);
        }
    }
}
