/*
 * Parses JSON settings into field-pattern lists and paging values, and handles "@(...)" formulas.
 * typePats builds new CooItemPatternDTO entries, while string2pats picks existing entries out of
 * the shared pats list by id. getCalFormula fills each formula from the first row of a DataTable
 * and evaluates it through odreEvalBase.jsEval. makeCalFormula rewrites "[id]" tokens into column
 * names. Both formula methods find formulas with the same balanced-parenthesis pattern.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data;
using CyvaVel.WcfCommon.DTO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace zentevio
{
    #region getdata utils

    
    public partial class GETDATA:ZENTEVIOBase
    {

        /// <summary>
        /// Each property name is a field id and each value is its type id, so {"42":"16"} gives ID
        /// 42 and pTypeId 16; a non-numeric name or value makes Convert.ToInt32 throw.
        /// </summary>
        private List<CooItemPatternDTO> typePats(string pTypeIdCols)
        {
            List<CooItemPatternDTO> result = new List<CooItemPatternDTO>();
            JObject json = (JObject)JsonConvert.DeserializeObject(pTypeIdCols);
            foreach (JProperty prop in json.Properties())
            {
                CooItemPatternDTO pat = new CooItemPatternDTO();
                pat.ID = Convert.ToInt32(prop.Name);
                pat.pTypeId = Convert.ToInt32(prop.Value.ToString());
                result.Add(pat);
            }
            return result;
        }

        //get {} item list
        private List<string> matchListString(string source)
        {
            // Matches only innermost, non-empty brace groups, so "{a}{b{c}}" yields "{a}" and
            // "{c}", and "{}" yields nothing.
            Regex braceRegex = new Regex(@"\{[^\{\}]+\}");

            MatchCollection matches = braceRegex.Matches(source);
            List<string> result = new List<string>();
            foreach (Match m in matches)
            {
                result.Add(m.Value);
            }
            return result;
        }

        private int? parseMainCategoryId(string viewCol)
        {
            int mainCateId = 0;
            // Takes the digits right after a leading "{", allowing spaces, so " { 12,3}" gives 12;
            // with no match the result stays 0, never null.
            string mainIdStr = Regex.Match(viewCol, @"(?<=^\s*?\{\s*?)\d+").Value;
            if (!string.IsNullOrWhiteSpace(mainIdStr))
            {
                mainCateId = Convert.ToInt32(mainIdStr);
            }
            return mainCateId;
        }

        private List<CooItemPatternDTO> string2pats(string viewCols)
        {
            List<CooItemPatternDTO> result = new List<CooItemPatternDTO>();
            JObject json = (JObject)JsonConvert.DeserializeObject(viewCols);
            foreach (JProperty prop in json.Properties())
            {
                List<int> pids = JsonConvert.DeserializeObject<List<int>>(prop.Value.ToString());
                // Keeps the order of ids in each array; ids missing from pats drop out, and an id
                // listed twice is added twice.
                var propPats = pids.SelectMany(c => pats, (c, d) => new { c, d }).Where(a => a.c == a.d.ID).Select(a => a.d).ToList();
                result.AddRange(propPats);
            }
            return result;
        }


        private Dictionary<string, string> GetPageInfoDictionary(string pageInfo)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            JObject json = (JObject)JsonConvert.DeserializeObject(pageInfo);
            foreach (JProperty item in json.Properties())
            {
                // Nested values are stored as their JSON text, because Value.ToString is used for
                // every property.
                if (!result.ContainsKey(item.Name))
                {
                    result.Add(item.Name, item.Value.ToString());
                }
            }
            return result;
        }

        private void GetPageInfo(string pageInfo, ref int? pageIndex, ref int? pageSize, ref string pageExpression)
        {
            JObject json = (JObject)JsonConvert.DeserializeObject(pageInfo);
            // Names are compared case-sensitively, and a key absent from the JSON leaves the
            // caller's value unchanged.
            foreach (JProperty item in json.Properties())
            {
                if (item.Name == "pageIndex")
                {
                    pageIndex = Convert.ToInt32(item.Value.ToString());
                }
                if (item.Name == "pageSize")
                {
                    pageSize = Convert.ToInt32(item.Value.ToString());
                }
                if (item.Name == "pageExpression")
                {
                    pageExpression = item.Value.ToString();
                }
            }

        }

        #endregion



        #region  caculate

        protected string getCalFormula(string caculateSource, DataTable dt)
        {
            //解析 计算公式

            string result = string.Empty;
            // Balancing groups make the match end at the ")" that closes "@(", so "@(1+(2*3))" is
            // taken whole.
            string pattern = @"@\((?>\((?<Open>)|\)(?<-Open>)|(?:(?![\(\)]).)*)*(?(Open)(?!))\)";

            //构造计算器
            List<string> calList = new List<string>();
            // Column 0 is skipped, so calList[0] is column 1 of the first row; with no rows
            // nothing is added and the method returns an empty string instead of the source.
            for (int i = 1; dt.Rows.Count > 0 && i < dt.Columns.Count; i++)
            {
                calList.Add(dt.Rows[0][i].ToString());
            }

            if (calList.Count > 0)
            {
                result = Regex.Replace(caculateSource, pattern, (m) =>
                {
                    char[] trimChars = new char[] { '@', '(', ')' };
                    string formula = m.Value.Trim(trimChars);
                    string toExeEventString = Regex.Replace(formula, @"\d+",
                        (m2) =>
                        {
                            // Numbers are 1-based column positions: with row [id, 3, 5], "@(1+2)"
                            // becomes "3+5" and evaluates to "8", while "@(2*10)" keeps 10 because
                            // there is no tenth value.
                            int columnIndex = Convert.ToInt32(m2.Value) - 1;
                            if (columnIndex >= 0 && calList.Count > columnIndex) // 判断现在数据源数量是否存在对应的列 如果有则返回该列否则返回原值
                            {
                                return calList[columnIndex];
                            }
                            else
                            {
                                return m2.Value;
                            }
                        }
                        );

                    return odreEvalBase.jsEval(toExeEventString).ToString();  //调用js


                }, RegexOptions.IgnoreCase);
            }
            return result;
        }


        //解析计算公式的数值
        protected string makeCalFormula(string eventString, List<CooItemPatternDTO> pats)
        {
            Regex formulaRegex = new Regex(@"@\((?>\((?<Open>)|\)(?<-Open>)|(?:(?![\(\)]).)*)*(?(Open)(?!))\)", RegexOptions.IgnoreCase);


            MatchCollection formulaMatches = formulaRegex.Matches(eventString);

            string result = string.Empty;
            for (int i = 0; i < formulaMatches.Count; i++)
            {
                // Only the "@" is removed, so the outer parentheses stay: "@([3]+[4])" becomes
                // "([3]+[4])" before tokens are replaced.
                string formula = formulaMatches[i].Value.Substring(1);
                formula = Regex.Replace(formula, @"\[(\d+)\]", (m2) =>
                {
                    int patId = Convert.ToInt32(m2.Value.Trim(new char[] { '[', ']' }));
                    // When field 3 has t_rootCol "c3" and field 4 has "c4", the token "[3]"
                    // becomes "c3", giving "(c3+c4)"; an unknown id becomes an empty string.
                    CooItemPatternDTO pat = pats.Where(p => p.ID == patId).FirstOrDefault();
                    if (pat != null)
                        return pat.t_rootCol;

                    return string.Empty;

                }, RegexOptions.IgnoreCase);

                result += formula + ",";
            }
            // Formulas are joined with commas, so two formulas give "(…),(…)"; trimming removes
            // only the trailing separator and any commas at the ends.
            return result.Trim(new char[] { ',' });
        }

        #endregion
    }

}
