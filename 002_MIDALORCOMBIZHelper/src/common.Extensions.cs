/*
 * Lets a condition string call common.sqlReplace3 as an extension method.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using CyvaVel.WcfCommon.DTO;

namespace MIDALOR.COM.BIZHelper
{
    public static class commonExtensions
    {
        /// <summary>common.sqlReplace3 called on the condition text it extends.</summary>
        public static string sqlReplace3(this string whereSTR, SearchCondition sc, CooItemPatternDTO pat, int k, bool formatEnable, ref List<SqlParameter> parameters, ref int u)
        {
            // Both ref arguments pass straight through, so the caller sees any change
            // common.sqlReplace3 makes to them.
            return common.sqlReplace3(whereSTR, sc, pat, k, formatEnable, ref parameters, ref u);
        }
    }
}
