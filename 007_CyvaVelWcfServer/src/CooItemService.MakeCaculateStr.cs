/*
 * Turns an event string into a comma-separated list of SQL expressions, one per "@(...)" group.
 * Inside each group, every "[id]" is replaced by a column reference for the matching pattern in
 * pats. A pattern listed in extColumns maps to the column name that dc holds for it, read through
 * the alias "a" plus its category ID. Any other pattern has its number extracted from that alias's
 * intSET or floatSET text.
 */
using System.Collections.Generic;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.Constants;
using CyvaVel.WcfCommon.DTO;
using System.Text.RegularExpressions;

namespace CyvaVel.WcfServer
{
    public partial class CooItemService : BaseService, ICooItemService
    {
        #region PrivateMethod

        /// <summary>
        /// makeCaculateStr
        /// </summary>
        private string MakeCaculateStr(string eventString, List<CooItemPatternDTO> pats, List<int> extColumns, Dictionary<int, string> dc)
        {
            // Balancing groups match "@(" up to its own closing parenthesis, so "@(a+(b))" is
            // taken as one group.
            Regex atGroupRegex = new Regex(@"@\((?>\((?<Open>)|\)(?<-Open>)|(?:(?![\(\)]).)*)*(?(Open)(?!))\)", RegexOptions.IgnoreCase);
            MatchCollection parentheses = atGroupRegex.Matches(eventString);
            string converted = string.Empty;
            string convertType = "int";
            string convertSetType = "intSET";
            for (int i = 0; i < parentheses.Count; i++)
            {
                //去掉前面@符号集合
                string expression = parentheses[i].Value.Substring(1);

                //取出的变量名，然后进行转换
                expression = Regex.Replace(expression, @"\[(\d+)\]", match =>
                {
                    CooItemPatternDTO pattern = pats.Find(x => x.ID.ToString() == match.Groups[1].Value);
                    if (pattern == null)
                    {
                        return string.Empty;
                    }
                    // The type is chosen again for each "[id]", so a float pattern gives a DECIMAL
                    // conversion without affecting the other references.
                    if (pattern.pTypeId == EnumPatternType.SimpleFloatType)
                    {
                        convertType = "DECIMAL(18,4)";
                        convertSetType = "floatSET";
                    }
                    else
                    {
                        convertType = "int";
                        convertSetType = "intSET";
                    }
                    if (!extColumns.Contains(pattern.ID))
                    {
                        // For pattern 5 in category 3 of int type, this gives a Convert to int of
                        // the function called on a3.intSET with a lookbehind for "<5:".
                        return "Convert(" + convertType + ",[dbo].[ufn_RegexMatchNumberic](a" + pattern.categoryId + "." + convertSetType + ",'(?<=<" + pattern.ID + ":)[\\d-]+'))";
                    }
                    else
                    {
                        return "a" + pattern.categoryId + "." + dc[pattern.ID];
                    }
                }, RegexOptions.IgnoreCase);
                converted += expression + ",";
            }
            // Removes the comma after the last group. When there are no groups, the result is an
            // empty string.
            return converted.Trim(new char[] { ',' });
        }

        #endregion PrivateMethod
    }
}
