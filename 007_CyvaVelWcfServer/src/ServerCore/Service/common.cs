using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using CyvaVel.WcfCommon.DTO;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SqlClient;
using CyvaVel.Core;
using CyvaVel.WcfCommon.Constants;
using MIDALOR.COM.SQLWrap;
namespace CyvaVel.WcfServer.ServerCore.Service
{
    /// <summary>
    /// Has no fields and keeps no state between calls. Every method works only from its arguments,
    /// apart from the database batch and the SCS calls in the two cache-time methods.
    /// </summary>
    public static class common
    {
        /// <summary>
        /// 创建经典字符串参数
        /// </summary>
        /// <param name="name">参数名</param>
        /// <param name="val">参数值</param>
        /// <returns>参数对象</returns>
        public static   SqlParameter MakePara2(string name, object val)
        {
           // Size -1 sends an NVarChar(max), so no LIKE or regex pattern built below is cut short.
           return  new   SqlParameter(name,  SqlDbType.NVarChar,-1,ParameterDirection.Input, true,  0,0 ,  string.Empty, DataRowVersion.Current , val);
        }
        /// <summary>
        /// 创建int参数
        /// </summary>
        /// <param name="name">参数名</param>
        /// <param name="val">参数值</param>
        /// <returns>参数对象</returns>
        public static SqlParameter MakeParaInt(string name, object val)
        {
            // Builds an input Int parameter. The size argument 32 has no effect on a fixed-length
            // type such as Int. val is stored as given, so a string item from a split list is
            // converted to Int only when the command runs, and text that is not a number fails
            // there rather than here.
            return new SqlParameter(name, SqlDbType.Int , 32, ParameterDirection.Input, true  , 0  , 0 , string.Empty , DataRowVersion.Current , val );
        }
        /// <summary>
        /// 创建decimal参数
        /// </summary>
        /// <param name="name">参数名</param>
        /// <param name="val">参数值</param>
        /// <returns>参数对象</returns>
        public static SqlParameter MakeParaDecimal(string name, object val)
        {
            // Builds an input Decimal parameter with precision and scale both passed as 0. The
            // object in val is stored as given, so a string taken from sc.val1 is converted only
            // when the command executes.
            return new SqlParameter(name, SqlDbType.Decimal, 32, ParameterDirection.Input, true, 0, 0, string.Empty, DataRowVersion.Current, val);
        }
        /// <summary>
        /// 创建日期参数
        /// </summary>
        /// <param name="name">参数名</param>
        /// <param name="val">参数值</param>
        /// <returns>参数对象</returns>
        public static SqlParameter MakeParaDateTime(string name, object val)
        {
            // Builds an input DateTime parameter with size 8. As with the other helpers, val is
            // stored unconverted, so a text date in sc.val1 is parsed by SqlClient at execution
            // time and not when the parameter is built.
            return new SqlParameter(name, SqlDbType.DateTime, 8, ParameterDirection.Input, true, 0, 0, string.Empty, DataRowVersion.Current, val);
        }
        /// <summary>
        /// 创建uniqueidentifie参数
        /// </summary>
        /// <param name="name">参数名</param>
        /// <param name="val">参数值</param>
        /// <returns>参数对象</returns>
        public static SqlParameter MakeParaGuid(string name, object val)
        {
            // Builds an input UniqueIdentifier parameter. Callers pass either a Guid built with
            // new Guid(...) (the extension-column and list paths) or the raw sc.val1 object (the
            // userSET paths). In the second case any conversion to uniqueidentifier happens when
            // the command runs.
            return new SqlParameter(name, SqlDbType.UniqueIdentifier, 32, ParameterDirection.Input, true, 0, 0, string.Empty, DataRowVersion.Current, val);
        }
        /// <summary>
        /// 更新服务器缓存
        /// </summary>
        /// <param name="key">服务器缓存key</param>
        public static void updateCacheTime(string key,int companyId)
        {
            // The value returned by SCS.databaseString for this companyId is handed to
            // DataProvider.ExecuteNonQuery together with the batch below. The database that
            // receives the cache-time row therefore depends on companyId.
            string sqlConnectionString = SCS.databaseString(companyId);
            // Doubles every single quote so the key cannot end its T-SQL string literal early:
            // O'Brien becomes O''Brien. companyId needs no such step because an int concatenates
            // as plain digits.
            string safeKey = key == null ? null : key.Replace("'", "''");
            // Sends one batch that runs an UPDATE and then, only if no row exists for this
            // cacheName and companyId, an INSERT. Either way the pair ends up with a row whose
            // cacheTime is the server's getdate(), not the client clock. safeKey is used at each
            // of its three places in the text, so the quote doubling covers all of them.
            DataProvider.ExecuteNonQuery("update  [dbo].[CooCacheTime] set cacheTime=getdate() where cacheName='" + safeKey +"' and companyId="+companyId+ @"

                if not exists(select * from  [dbo].[CooCacheTime] where cacheName='" + safeKey + "' and companyId=" + companyId + ") begin   insert into   [dbo].[CooCacheTime](cacheName,cacheTime,companyId) values('" + safeKey + "',getdate()," + companyId + ")  end  ", sqlConnectionString);
            // Runs only after ExecuteNonQuery has returned, with the same companyId. If the batch
            // throws, this call is never reached.
            SCS.updateCacheTime(companyId);
        }
        /// <summary>
        /// 获取服务器端缓存时间列表
        /// </summary>
        /// <returns>服务器缓存key</returns>
        public static   List<CooCacheTimeDTO > listCacheTime(int companyId)
        {
            // Delegates entirely to SCS.ListCacheTime for the given company. No filtering, sorting
            // or copying of the list happens here.
            return SCS.ListCacheTime(companyId);
        }
        
        /// <summary>
        /// 正则测试
        /// </summary>
        /// <param name="s">字符串</param>
        /// <returns>
        /// true
        ///false 
        ///</returns>
        public static   bool CheckForValid(string s)
        {
            // The pattern is anchored at both ends and repeated with +, so the whole string must
            // be a run of braces, square brackets, parentheses, the words and/or in any letter
            // case, digits and whitespace. "([1] {0} and [2] {1})" passes, "[1] {0} xor [2] {1}"
            // fails at x, and an empty string fails because + needs at least one token. A new
            // Regex is built on every call.
            Regex whitelist = new Regex("^(\\{|\\}|\\[|\\]|\\(|\\)|and|or|\\d|\\s)+$", RegexOptions.IgnoreCase);
            // IsMatch throws ArgumentNullException when s is null, so callers must pass a string.
            return whitelist.IsMatch(s);
        }

        /// <summary>
        /// Linq格式检查方法
        /// </summary>
        /// <param name="s">字符串</param>
        /// <param name="listpats">模型字段列表</param>
        /// <returns>true/false</returns>
        public static   bool CheckForValidLinq(string s, List<CooItemPatternDTO> listpats)
        {
        
            // An empty field list rejects every expression before any regex is built. Without this
            // check the alternation would be "()", which removes nothing.
            if (listpats.Count == 0)
            {
                return false;
            }
            // Collects one alternative per field; the loop leaves a trailing '|' that the Trim
            // below removes.
            string fieldPattern = string.Empty;
            foreach (CooItemPatternDTO pattern in listpats)
            {
              
                // Wraps each eName in escaped square brackets. For eNames price and qty the loop
                // yields \[price\]|\[qty\]|, so only the bracketed form of a name is treated as a
                // field reference.
                fieldPattern = fieldPattern + @"\[" + pattern.eName + "\\]|";

            }
            // Trimming the trailing '|' and adding parentheses gives (\[price\]|\[qty\]), a single
            // group that matches any one field reference.
            fieldPattern = "(" + fieldPattern.Trim(new char[] { '|' }) + ")";
            // Deletes every field reference so that only operators, numbers and keywords remain to
            // be checked: sum([price]*[qty]) becomes sum(*). A bracketed name that is not in
            // listpats stays, and its letters then have to pass the whitelist.
            string remainder = Regex.Replace(s, fieldPattern, "");
            // The remainder must consist only of aggregate names, arithmetic operators, commas,
            // parentheses, aliases of the form a3.data, numbers with an optional fraction, CASE
            // keywords, IN, AS, single quotes and whitespace, in any order and letter case. sum(*)
            // passes and sum(*) % 2 fails at '%'. An expression made only of field references
            // leaves an empty remainder, which fails because + needs one token.
            Regex whitelist = new Regex(@"^(sum|avg|max|min|\/|\*|\+|-|,|\(|\)|a\d+\.data|\s|\d+(\.\d+)?|case|when|in|then|else|end|as|')+$", RegexOptions.IgnoreCase);
            // Apart from the empty-list check, failing this whitelist is the only way to get
            // false. A nonempty list with a matching remainder returns true.
            if (!whitelist.IsMatch(remainder))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// 替换
        /// </summary>
        /// <param name="whereSTR">字符串</param>
        /// <param name="sc">选择条件</param>
        /// <param name="rep">替换字段</param>
        /// <param name="formatEnable">格式化否</param>
        /// <returns>替换后字符串</returns>
        public static   string sqlReplace( string whereSTR, SearchCondition sc, string rep, bool formatEnable)
        {
            // result stays empty only when sc.pTypeId matches none of the cases below, and that
            // empty string is then returned to the caller.
            string result = string.Empty;
         
            // This overload adds no parameters: values go straight into the SQL text, either as
            // fixed comparisons on rep or as literals from SqlValue. rep is inserted as given. It
            // is the left side of each comparison, or the whole condition for workflow and parent
            // types.
            switch (sc.pTypeId)
            {
               
                // Select conditions compare rep with 1. Operation 1 gives rep= 1, operation 4
                // gives rep< 1, and any other operation turns the token into 1=1.
                case EnumPatternType.SelectType://选择 
                    {
                        // With formatEnable false the template is not searched at all. The
                        // condition is appended after " and " and uses = 1 whatever the operation,
                        // so operation 4 is not honoured on this path.
                        if (!formatEnable)
                            return whereSTR + " and " + rep + " =  1";

                        switch (sc.operation)
                        {
                            case 1:
                                // The token pattern is [digits], whitespace, then {findex}. With
                                // findex 2 and rep x.flag, "([7] {1} and [9] {2})" becomes "([7]
                                // {1} and x.flag= 1)". Every token carrying {2} is replaced,
                                // whatever number sits in its square brackets, and a template
                                // without such a token comes back unchanged.
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep + "= 1");
                                break;
                            case 4:
                                // rep< 1 holds when rep evaluates to 0 or less, the negated form
                                // of operation 1.
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep + "< 1");
                                break;
                            default:
                                // Unsupported operations turn the token into 1=1. This removes the
                                // restriction while keeping the surrounding and/or and parentheses
                                // valid SQL.
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                break;
                        }
                        break;
                    }
                // Integer and user-select conditions share the select logic, except that operation
                // 5 is also accepted.
                case EnumPatternType.IntType://整数
                case EnumPatternType.UserSelectType://用户选择
                    {
                        // As for select conditions, the appended form is always rep = 1, whatever
                        // the operation.
                        if (!formatEnable)
                            return whereSTR + " and " + rep + " = 1 ";

                        switch (sc.operation)
                        {
                            case 1:
                            // Operations 1 and 5 both become rep= 1, so the value list of
                            // operation 5 never reaches the SQL; rep has to carry the whole test.
                            case 5:
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep + "= 1");
                                break;
                            case 4:
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep + "< 1");
                                break;
                            default:
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                break;
                        }
                        break;
                    }
                // String and wiki conditions accept operations 1 and 6, both rendered as rep= 1.
                // Any other operation yields 1=1.
                case EnumPatternType.StringType://字符串
                case EnumPatternType.WikiType://超链接
                    {
                        if (!formatEnable)
                            return whereSTR + " and " + rep + " = 1 ";

                        // Operation 6 is treated exactly like operation 1 here; the contains-style
                        // search that operation 6 gets in the parameterised methods does not apply
                        // in this overload.
                        if (sc.operation == 1 || sc.operation == 6)
                        {
                            result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep + "= 1");
                        }
                        else
                        {
                            result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                        }
                        break;
                    }
                // These four types are the ones that write sc.val1 into the SQL through SqlValue,
                // which leaves numbers bare and quotes anything else. Like conditions further down
                // do the same.
                case EnumPatternType.RelationType://关联类
                case EnumPatternType.SimpleFloatType://浮点型
                case EnumPatternType.DateTimeType://日期型
                case EnumPatternType.IndexType://项目进度
                    {
                         // Each operation checks formatEnable on its own. An unsupported operation
                         // with formatEnable false therefore falls to default and still searches
                         // the template for the token instead of appending.
                         switch (sc.operation)
                         {
                             case 1://=
                                 if (!formatEnable)
                                     return whereSTR + " and " + rep + " =   " + SqlValue(sc.val1.ToString());
                                 // With rep a1.score and val1 12.5, operation 1 yields a1.score=
                                 // 12.5. With val1 abc it yields a1.score= 'abc', because SqlValue
                                 // quotes text that does not parse as a decimal.
                                 result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep + "= " + SqlValue(sc.val1.ToString()));
                                 break;
                            // Operations 2, 3, 7 and 8 write <, >, >= and <= in the same way as
                            // the equality above. Operations 4 and 6 are not handled for these
                            // types and become 1=1.
                            case 2://<
                                 if (!formatEnable)
                                     return whereSTR + " and " + rep + " <   " + SqlValue(sc.val1.ToString());
                                 result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep + " < " + SqlValue(sc.val1.ToString()));
                                 break;
                            case 3://>
                                 if (!formatEnable)
                                     return whereSTR + " and " + rep + " >   " + SqlValue(sc.val1.ToString());
                                 result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep + " > " + SqlValue(sc.val1.ToString()));
                                 break;
                             case 7://>=
                                 if (!formatEnable)
                                     return whereSTR + " and " + rep + " >=   " + SqlValue(sc.val1.ToString());
                                 result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep + " >= " + SqlValue(sc.val1.ToString()));
                                 break;
                            case 8://<=
                                 if (!formatEnable)
                                     return whereSTR + " and " + rep + " <=   " + SqlValue(sc.val1.ToString());
                                 result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep + " <= " + SqlValue(sc.val1.ToString()));
                                 break;
                             // With formatEnable false, every type in this group turns the
                             // comma-separated sc.val1 into an IN list through SqlValueList.
                             case 5://in
                                 if (!formatEnable)
                                     return whereSTR + " and " + rep + " in  (" + SqlValueList(sc.val1.ToString()) + ")";

                                 // With formatEnable true, IN is produced only for index
                                 // conditions whose value contains a comma or passes IsInt.
                                 // Relation, float and date conditions with operation 5, and index
                                 // values failing both tests, end as 1=1.
                                 if (sc.val1.ToString().Contains(",") || sc.val1.ToString().IsInt())
                                 {
                                     if (sc.pTypeId == EnumPatternType.IndexType)
                                     {
                                         // With rep a2.indexId and val1 3,5,x this gives
                                         // a2.indexId in (3,5,'x'), since each item goes through
                                         // SqlValue on its own.
                                         result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep + " in (" + SqlValueList(sc.val1.ToString()) + ")");
                                         // This break leaves the operation switch directly, so the
                                         // 1=1 replacement below is skipped for the IN case.
                                         break;
                                     }
                                 }
                                 result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                 break;
                             default:
                                 result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                 break;
                         }
                        break;
                    }

                // Group and auto-number conditions become rep = 1 whatever the operation, on both
                // the append and the template path.
                case EnumPatternType.UserGroup://小组
                case EnumPatternType.AutoNumber://自动编号
                   {
                        if (!formatEnable)
                            return whereSTR + " and " + rep + " = 1 ";

                        result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep + "= 1");
                        break;
                    }
                // Workflow and parent conditions use rep itself as the condition with nothing
                // added, so rep must already be a complete boolean expression.
                case EnumPatternType.WorkFlowType://工作流类型
                case EnumPatternType.UserParent://父类
                    {
                        if (!formatEnable)
                            return whereSTR + " and " + rep;
                        result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep); 
                        break;
                    }
                // Like conditions compare rep for equality with SqlValue(sc.val1) whatever the
                // operation. No LIKE operator is produced in this overload.
                case   EnumPatternType.LikeType ://模糊类型
                    {
                          if (!formatEnable)
                            return whereSTR + " and " + rep  +" = " +SqlValue(sc.val1.ToString ());
                          result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep + " = " + SqlValue(sc.val1.ToString()));
                        break;
                    }

            }
            // If the template has no token for findex, result holds whereSTR unchanged, because
            // Regex.Replace returns its input when nothing matches.
            return result;
        
        }


        /// <summary>
        /// 替换3
        /// </summary>
        /// <param name="extColumns">列名集合</param>
        /// <param name="dc">字段</param>
        /// <param name="whereSTR">where条件</param>
        /// <param name="sc">选择条件</param>
        /// <param name="pat">模型字段</param>
        /// <param name="aliasNo">第几个模型</param>
        /// <param name="formatEnable">是否格式化</param>
        /// <param name="parameters">参数</param>
        /// <param name="paramIndex">参数编号</param>
        /// <returns>替换后字符串</returns>
        public static   string sqlReplace3( List<int> extColumns, Dictionary<int, string> dc, string whereSTR, SearchCondition sc, CooItemPatternDTO pat,int aliasNo, bool formatEnable, ref  List<SqlParameter> parameters,ref int paramIndex)
        {

            // The table alias is "a" followed by pat.categoryId, for example a7 for category 7.
            // aliasNo has no effect on the SQL this method writes. pat must not be null, since its
            // categoryId is read before any branch.
            string categoryId = pat.categoryId.ToString();
            // The branches that build a LIKE or regex pattern each start a fresh StringBuilder, so
            // text from one branch never carries into another.
            StringBuilder tagPattern = new StringBuilder();
            string result = string.Empty;
          
            // Single-value branches use @_p{paramIndex} and leave paramIndex unchanged, so the
            // caller must move past that name before the next condition to avoid duplicate names
            // in parameters. IN-list branches and the string operation 6 advance paramIndex
            // themselves, which reaches the caller because it is passed by ref.
            switch (sc.pTypeId)
            {
              
                // Select values are matched as a whole segment in boolSET. patternId 12 and val1
                // formatted as True give %<12:True/>%, which finds that segment anywhere in the
                // column.
                case EnumPatternType.SelectType://选择 
                    {
                        tagPattern = new StringBuilder();
                        tagPattern.AppendFormat(@"%<{0}:{1}/>%", sc.patternId, sc.val1);
                        // Added before the operation switch, so operations that yield "1=1" still
                        // leave @_p{paramIndex} in the list, unused.
                        parameters.Add(MakePara2( "@_p" +paramIndex,tagPattern.ToString() ));
                        // With formatEnable false the appended condition is always LIKE, so
                        // operation 4 is not negated on this path.
                        if (!formatEnable)
                            return whereSTR + " and  a" + categoryId + ".boolSET like @_p"+paramIndex + " ";
                   
                        switch (sc.operation)
                        {
                            case 1:
                                // Operation 1 keeps rows whose boolSET contains the segment.
                                // Operation 4 writes NOT LIKE with the same parameter to keep rows
                                // without it.
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + ".boolSET like @_p" + paramIndex + " ");
                                break;
                            case 4:
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + ".boolSET not like @_p" + paramIndex + " ");
                                break;
                            default:
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                break;
                        }
                        break;
                    }
                // Only the text "true" in any letter case sets isPublic to 1; every other value,
                // including "1", compares with 0. No parameter is added because the value is a
                // literal 0 or 1 built here.
                case EnumPatternType.PublicType://公开
                    {
                        int isPublic = 0;
                        if (sc.val1.ToString().ToLower() == "true")
                        {
                            isPublic = 1;
                        }
                        if (!formatEnable)
                            return whereSTR + " and  a" + categoryId + ".isPublic = " + isPublic + " ";
                        
                        // The operation is not consulted, so every operation becomes an equality
                        // on isPublic.
                        result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + ".isPublic = " + isPublic);
                        break;
                    }
                // Integer and relation values take one of two paths. If patternId is an extension
                // column, that column is compared directly; otherwise intSET is searched for the
                // "<patternId:value/>" segment.
                case EnumPatternType.IntType://整数
                case EnumPatternType.RelationType://关联类
                    {
                        // A patternId found in extColumns must also be a key of dc, or each
                        // dc[sc.patternId] lookup below throws KeyNotFoundException.
                        if (extColumns.Contains(sc.patternId))
                        {
                            // Operation 5 is excluded because its loop adds one parameter per list
                            // item. A value that fails IsInt adds no parameter here, although the
                            // generated SQL still names @_p{paramIndex}.
                            if (sc.val1.ToString().IsInt() && sc.operation != 5)
                            {
                                parameters.Add(MakeParaInt("@_p"+paramIndex, sc.val1));
                            }

                            switch (sc.operation)
                            {
                                case 1:
                                    if (!formatEnable)
                                        return whereSTR + " and a" + categoryId + "." + dc[sc.patternId] + "  = @_p" + paramIndex + " ";
                                    // With categoryId 7, dc[12] = intCol1 and paramIndex 4,
                                    // operation 1 yields " a7.intCol1  = @_p4 ". The append path
                                    // builds the same fragment after " and ".
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + "  = @_p" + paramIndex + " ");
                                    break;
                                // Operations 2, 3, 4, 7 and 8 map to <, >, <>, >= and <=. Each
                                // builds the same fragment whether it is appended or put in place
                                // of the token.
                                case 2://<
                                    if (!formatEnable)
                                        return whereSTR + " and a" + categoryId + "." + dc[sc.patternId] + " < @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + " < @_p" + paramIndex + " ");
                                    break;
                                case 3://>
                                    if (!formatEnable)
                                        return whereSTR + " and a" + categoryId + "." + dc[sc.patternId] + " > @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + " > @_p" + paramIndex + " ");
                                    break;
                                case 4:
                                    if (!formatEnable)
                                        return whereSTR + " and a" + categoryId + "." + dc[sc.patternId] + " <> @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + " <> @_p" + paramIndex + " ");
                                    break;
                                 

                                case 7://>=
                                    if (!formatEnable)
                                        return whereSTR + " and a" + categoryId + "." + dc[sc.patternId] + " >= @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + " >= @_p" + paramIndex + " ");
                                    break;

                                case 8://<=
                                    if (!formatEnable)
                                        return whereSTR + " and  a" + categoryId + "." + dc[sc.patternId] + " <= @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + " <= @_p" + paramIndex + " ");
                                    break;

                                case 5:
                                    {
                                        // Each item gets its own @_p{paramIndex} and paramIndex is advanced, leaving
                                        // paramIndex one past the last name used. For "4,7" with paramIndex=10 the
                                        // result is "in ( @_p10, @_p11)" and paramIndex ends at 11.
                                        // MakeParaInt receives the raw string items.
                                        string[] items = sc.val1.ToString().Split(',');
                                        string inList = string.Empty;
                                        // An empty val1 still splits into one empty item, so one
                                        // parameter is added for it and the IN list names that
                                        // single parameter.
                                        foreach (string item in items)
                                        {
                                            parameters.Add(MakeParaInt("@_p"+paramIndex, item));
                                            inList = inList + " @_p"+paramIndex+",";
                                            paramIndex = paramIndex + 1;
                                        }
                                        // The Trim removes only the trailing comma after the last
                                        // name, leaving a leading space that SQL ignores.
                                        if (!formatEnable)
                                            return whereSTR + " and  a" + categoryId + "." + dc[sc.patternId] + "  in  (" + inList.Trim(new char[] { ',' }) + ")";

                                        result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + "  in (" + inList.Trim(new char[] { ',' }) + ")");

                                    }
                                  
                                    break;
                                default:
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                    break;
                            }
                            break;
                        }

                        // Without an extension column the value is first registered as an Int
                        // parameter. Operations 1 and 5 swap it out, operations 2–8 compare
                        // against it, and the default leaves it in the list unused.
                        parameters.Add(MakeParaInt("@_p" + paramIndex,sc.val1));
                        // The ref parameter paramIndex cannot be captured by the lambdas below, so its
                        // value is copied into a local first.
                        int valueIndex = paramIndex;
                        switch (sc.operation)
                        {
                            case 1:
                                {
                                    // Removes the Int parameter added above and puts an NVarChar
                                    // pattern under the same name, turning the equality into a
                                    // LIKE on intSET. patternId 12 and val1 5 give %<12:5/>%,
                                    // which matches <12:5/> but not <12:15/>.
                                    parameters.RemoveAll(x => x.ParameterName == "@_p" + valueIndex);
                                    parameters.Add(MakePara2("@_p" + paramIndex, "%<" + sc.patternId + ":" + sc.val1.ToString() + "/>%"));

                                    if (!formatEnable)
                                        return whereSTR + " and  a" + categoryId + ".intSET  like @_p" + paramIndex + "  ";

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "  a" + categoryId + ".intSET  like @_p" + paramIndex + "  ");
                                    break;

                                }
                            // Operations 2–8 pass intSET and the lookbehind pattern to
                            // ufn_RegexMatchNumberic, cast the result to int and compare it with
                            // the Int parameter. For patternId 12 the pattern is
                            // (?<=<12:)[\d\+-]+, which starts matching right after "<12:".
                            case 2://小于
                                if (!formatEnable)
                                    return whereSTR + " and   Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + categoryId + ".intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+') )"+" < @_p" + paramIndex + " ";
                              
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + categoryId + ".intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+') )" + "< @_p" + paramIndex + " ");
                    
                                break;
                            case 3://大于
                                if (!formatEnable)
                                    return whereSTR + " and   Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + categoryId + ".intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+') )" +"> @_p" + paramIndex + " ";
                         
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + categoryId + ".intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+')) > @_p" + paramIndex + " ");
                       
                                break;
                            case 4:
                                if (!formatEnable)
                                    return whereSTR + " and   Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + categoryId + ".intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+') )" + "<> @_p" + paramIndex + " ";
                           
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}",
                                    "   Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + categoryId + ".intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+') )" + "<> @_p" + paramIndex + " ");
                            
                                break;
                          
                            case 7://大于等于
                                if (!formatEnable)
                                    return whereSTR + " and   Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + categoryId + ".intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+') )" + ">= @_p" + paramIndex + " ";
                                
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + categoryId + ".intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+') )" + ">= @_p" + paramIndex + " ");
                        
                                break;

                            case 8://小于等于
                                if (!formatEnable)
                                    return whereSTR + " and    Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + categoryId + ".intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+'))" + " <= @_p" + paramIndex + " ";
                      
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + categoryId + ".intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+') )" + "<= @_p" + paramIndex + " ");
                    
                                break;
                          
                            case 5:
                                {
                                    // The Int parameter is swapped for an NVarChar regex under the
                                    // same name, just as operation 1 swaps it for a LIKE pattern.
                                    parameters.RemoveAll(x => x.ParameterName == "@_p" + valueIndex);
                                    // Commas become regex alternation, so 3,4 turns into 3|4.
                                    string alternatives = sc.val1.ToString().Replace(",", "|");
                                    tagPattern = new StringBuilder();
                                    // patternId 12 and val1 3,4 give <12:(3|4)\/>, which matches a
                                    // segment holding exactly 3 or 4. The trailing \/> stops 3
                                    // from matching inside <12:35/>.
                                    tagPattern.AppendFormat(@"<{0}:({1})\/>", sc.patternId, alternatives);
                                    parameters.Add(MakePara2("@_p" + paramIndex, tagPattern.ToString ()));
                                    if (!formatEnable)
                                        return whereSTR + " and   [dbo].[ufn_RegExIsMatch](a" + categoryId + ".intSET,@_p" + paramIndex + " ,1) = 1 ";
                            
                                    // The row passes when ufn_RegExIsMatch returns 1. The pattern
                                    // has no anchors, so the segment may sit anywhere in intSET.
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "  [dbo].[ufn_RegExIsMatch](a" + categoryId + ".intSET,@_p" + paramIndex + " ,1) = 1 ");

                                    break;
                                }
                            default:
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                break;
                        }

                        break;
                    }

                // Floats and dates follow the integer layout, with the parameter type taken from
                // pTypeId: Decimal for floats, DateTime for dates. On the extension path
                // operations 5 and 6 fall to 1=1.
                case EnumPatternType.SimpleFloatType://浮点型
                case EnumPatternType.DateTimeType://日期型
                    {

                        if (extColumns.Contains(sc.patternId))
                        {
                            if (sc.pTypeId == EnumPatternType.SimpleFloatType)
                            {
                                parameters.Add(MakeParaDecimal("@_p"+paramIndex, sc.val1));
                            }
                            else
                            {
                                parameters.Add(MakeParaDateTime("@_p"+paramIndex, sc.val1));

                            }
                            // The parameter is already in the list before this switch, so an
                            // unsupported operation leaves it unused while the token becomes 1=1.
                            switch (sc.operation)
                            {
                                case 1:
                                    if (!formatEnable)
                                        return whereSTR + " and a" + categoryId + "." + dc[sc.patternId] + "  = @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + "  = @_p" + paramIndex + " ");
                                    break;
                                case 2://<
                                    if (!formatEnable)
                                        return whereSTR + " and a" + categoryId + "." + dc[sc.patternId] + " < @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + " < @_p" + paramIndex + " ");
                                    break;
                                case 3://>
                                    if (!formatEnable)
                                        return whereSTR + " and a" + categoryId + "." + dc[sc.patternId] + " > @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + " > @_p" + paramIndex + " ");
                                    break;
                                case 4:
                                    if (!formatEnable)
                                        return whereSTR + " and a" + categoryId + "." + dc[sc.patternId] + " <> @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + " <> @_p" + paramIndex + " ");
                                    break;
                                

                                case 7://大于等于
                                    if (!formatEnable)
                                        return whereSTR + " and a" + categoryId + "." + dc[sc.patternId] + " >= @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + " >= @_p" + paramIndex + " ");
                                    break;

                                case 8://小于等于
                                    if (!formatEnable)
                                        return whereSTR + " and  a" + categoryId + "." + dc[sc.patternId] + " <= @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + " <= @_p" + paramIndex + " ");
                                    break;

                                default:
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                    break;
                            }
                            break;

                        }


                        // The defaults describe the float case. Date conditions switch all three
                        // values to datetimeSET, a datetime cast and ufn_RegexMatchDateTime.
                        string setColumn = "a" + categoryId + ".floatSET";
                        string sqlType = "decimal(18,4)";
                        string matchFunction = "RegexMatchNumberic";
                        // matchFunction is spliced into [dbo].[ufn_...], so this choice decides
                        // which SQL function extracts the value.
                        if (sc.pTypeId == EnumPatternType.DateTimeType)
                        {
                            setColumn = "a" + categoryId + ".datetimeSET";
                            sqlType = "datetime";
                            matchFunction = "RegexMatchDateTime";
                        }
                        // The value parameter is added before the operation switch, so it stays in
                        // the list even when the token ends as 1=1.
                        if (sc.pTypeId == EnumPatternType.SimpleFloatType)
                        {
                            parameters.Add(MakeParaDecimal("@_p"+paramIndex, sc.val1));
                        }
                        else
                        {
                            parameters.Add(MakeParaDateTime("@_p"+paramIndex, sc.val1));
                          
                        }
                        switch (sc.operation)
                        {
                            case 1:
                                if (!formatEnable)
                                    return whereSTR + " and    Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+')) = @_p" + paramIndex + " ";
                                // For a float with patternId 9 and categoryId 7, operation 1
                                // yields
                                // Convert(decimal(18,4),[dbo].[ufn_RegexMatchNumberic](a7.floatSET,'(?<=<9:)[\d\+-\.]+'))
                                // = @_p{paramIndex}.
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+')) = @_p" + paramIndex + " ");
                                break;
                            case 2://小于
                                if (!formatEnable)
                                    return whereSTR + " and   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+') )" + "< @_p" + paramIndex + " ";
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+')) < @_p" + paramIndex + " ");
                                break;
                            case 3://大于
                                if (!formatEnable)
                                    return whereSTR + " and   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+') )" + "> @_p" + paramIndex + " ";

                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+')) > @_p" + paramIndex + " ");
                                break;
                            case 4://不等于
                                if (!formatEnable)
                                    return whereSTR + " and   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+') )" + "<> @_p" + paramIndex + " ";

                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}",
                                    "   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+') )" + "<> @_p" + paramIndex + " ");
                                break;
                              
                            case 7://大于等于
                                if (!formatEnable)
                                    return whereSTR + " and   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+') )" + ">= @_p" + paramIndex + " ";

                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(" + sqlType + ",[dbo].[ufn_"+matchFunction+"](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+')) >= @_p" + paramIndex + " ");
                                break;

                            case 8://小于等于
                                if (!formatEnable)
                                    return whereSTR + " and    Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+') )" + "<= @_p" + paramIndex + " ";

                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+')) <= @_p" + paramIndex + " ");
                                break;
                            default:
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                break;
                        }
                        break;
                    }
                // User-select values are GUIDs. The extension path compares the column directly;
                // otherwise the value is pulled out of userSET.
                case EnumPatternType.UserSelectType://用户选择
                    {
                        if (extColumns.Contains(sc.patternId))
                        {

                            // IsGuid gates the Guid constructor here, so a single value is parsed
                            // only when IsGuid accepts it. Operation 5 is excluded because its
                            // loop parses each item separately.
                            if (sc.val1.ToString().IsGuid() && sc.operation != 5)
                            {
                                parameters.Add( MakeParaGuid("@_p"+paramIndex, new Guid(sc.val1.ToString())));
                            }
                            // Only operations 1, 4 and 5 are handled on this path; ordering
                            // comparisons fall to 1=1.
                            switch (sc.operation)
                            {
                                case 1:

                                    if (!formatEnable)
                                        return whereSTR + " and a" + categoryId + "." + dc[sc.patternId] + "  = @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + "  = @_p" + paramIndex + " ");
                                    
                                    break;
                              
                                case 4:
                                    if (!formatEnable)
                                        return whereSTR + " and a" + categoryId + "." + dc[sc.patternId] + " <> @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + " <> @_p" + paramIndex + " ");
                                    break;
                               
                               
                                case 5:
                                    {
                                        string[] items = sc.val1.ToString().Split(',');
                                        string inList = string.Empty;
                                        foreach (string item in items)
                                        {
                                            // new Guid(item) throws FormatException for an item
                                            // that is not a GUID. The call then ends with the
                                            // earlier items' parameters already in the list and
                                            // paramIndex already advanced past them.
                                            parameters.Add(MakeParaGuid("@_p"+paramIndex,    new Guid( item)));
                                            inList = inList + " @_p"+paramIndex+",";
                                            paramIndex = paramIndex + 1;
                                        }
                                        if (!formatEnable)
                                            return whereSTR + " and  a" + categoryId + "." + dc[sc.patternId] + "  in  (" + inList.Trim(new char[] { ',' }) + ")";

                                        result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + "  in (" + inList.Trim(new char[] { ',' }) + ")");

                                    }
                                  
                                    break;
                                default:
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                    break;
                            }
                            break;

                        }


                        string setColumn = "a" + categoryId + ".userSET";
                        string sqlType = "uniqueidentifier";
                        // The raw sc.val1 object becomes the Guid parameter with no IsGuid check.
                        // It is added before the switch, so it remains in the list when the
                        // operation is unsupported.
                        parameters.Add(MakeParaGuid("@_p"+paramIndex, sc.val1));
                            int valueIndex = paramIndex;
                        switch (sc.operation)
                        {
                            case 1:
                                if (!formatEnable)
                                    return whereSTR + " and    Convert(" + sqlType + ",isnull([dbo].[ufn_RegexMatch](" + setColumn + @",'(?<=<" + sc.patternId + @":)[^\/>]+'),'00000000-0000-0000-0000-000000000000')) = @_p" + paramIndex + " ";

                                // ufn_RegexMatch takes the text after "<patternId:" up to the next
                                // '/' or '>'. When that yields NULL, isnull substitutes a fixed
                                // GUID literal so the cast has a value. The result is cast to
                                // uniqueidentifier and compared with the parameter.
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(" + sqlType + ",isnull([dbo].[ufn_RegexMatch](" + setColumn + @",'(?<=<" + sc.patternId + @":)[^\/>]+'),'00000000-0000-0000-0000-000000000000')) = @_p" + paramIndex + " ");
                                break;
                          
                            // Operation 5 swaps the Guid parameter for an NVarChar regex in the
                            // same way as the intSET branch: idA,idB under patternId 12 gives
                            // <12:(idA|idB)\/>.
                            case 5:
                                {
                                    parameters.RemoveAll(x => x.ParameterName == "@_p"+valueIndex);
                                    string alternatives = sc.val1.ToString().Replace(",", "|");
                                    tagPattern = new StringBuilder();
                                    tagPattern.AppendFormat(@"<{0}:({1})\/>", sc.patternId, alternatives);
                                    parameters.Add(MakePara2("@_p"+paramIndex, tagPattern.ToString()));
                                    if (!formatEnable)
                                        return whereSTR + " and   [dbo].[ufn_RegExIsMatch](" + setColumn + ",@_p" + paramIndex + " ,1) = 1 ";

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "  [dbo].[ufn_RegExIsMatch](" + setColumn + ",@_p" + paramIndex + " ,1) = 1 ");
                                    
                                    break;
                                }
                            // On the userSET path only operations 1 and 5 are handled, so
                            // operation 4, which the extension path supports, becomes 1=1 here.
                            default:
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                break;
                        }
                        break;
                    }
              
                // String and wiki values are always searched inside stringSET or wikiSET by LIKE;
                // extColumns is not consulted for these types.
                case EnumPatternType.StringType://字符串
                case EnumPatternType.WikiType://超链接
                    {
                        tagPattern = new StringBuilder();
                        string column = string.Empty;
                        switch (sc.pTypeId)
                        {
                            case EnumPatternType.StringType:
                                column = "a" + categoryId + ".stringSET";
                                break;
                            case EnumPatternType.WikiType:
                                column = "a" + categoryId + ".wikiSET";
                                break;
                            // Neither type that reaches this branch selects the default arm; it
                            // falls back to stringSET.
                            default:
                                column = "a" + categoryId + ".stringSET";
                                break;
                        }
                        switch (sc.operation)
                        {
                            case 1:
                                {
                                    // Operation 1 matches the whole value. patternId 4 and val1
                                    // abc give %<4:abc/>%, so a segment <4:abcd/> does not match.
                                    tagPattern.AppendFormat(@"%<{0}:{1}/>%", sc.patternId, sc.val1);
                                    parameters.Add(MakePara2("@_p"+paramIndex, tagPattern.ToString()));
                                    if (!formatEnable)
                                        return whereSTR + " and " + column + " like @_p"+paramIndex+" ";

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + column + " like @_p"+paramIndex+" ");
                                    break;
                                }
                            case 6:
                                {
                                    // Operation 6 allows text on both sides of the value:
                                    // %<4:%abc%/>% matches <4:xabcx/>.
                                    tagPattern.AppendFormat(@"%<{0}:%{1}%/>%", sc.patternId, sc.val1);
                                    StringBuilder sb2 = new StringBuilder();
                                    // sb2 gives %<4:%><%abc%/>%, which matches when a '><' lies
                                    // between "<4:" and a later abc. This covers the case where
                                    // the first pattern's % ran past the end of field 4's segment
                                    // into another one; NOT LIKE drops those rows.
                                    sb2.AppendFormat(@"%<{0}:%><%{1}%/>%", sc.patternId, sc.val1);
                                    parameters.Add(MakePara2("@_p"+paramIndex, tagPattern.ToString()));
                                    // This branch uses two names, @_p{paramIndex-1} and @_p{paramIndex}, so paramIndex is
                                    // advanced here and ends on the second name.
                                    paramIndex = paramIndex + 1;
                                    int notLikeIndex = paramIndex;
                                    parameters.Add(MakePara2("@_p" + notLikeIndex, sb2.ToString()));
                                    if (!formatEnable)
                                        return whereSTR + " and " + column + " like @_p" + (paramIndex - 1) + " and " + column + " not like @_p" + notLikeIndex + " ";

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + column + " like @_p" + (paramIndex - 1) + " and " + column + " not like @_p" + notLikeIndex + " ");
                                    break;
                                }
                            // Operations other than 1 and 6 add no parameter and turn the token
                            // into 1=1.
                            default:
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                break;
                        }
                        break;
                    }
            
                // Workflow and index conditions compare a plain column, workFlowId or indexId
                // under the category alias, with one Int parameter or with an IN list of them.
                case EnumPatternType.WorkFlowType://工作流类型
                case EnumPatternType.IndexType://项目进度
                    {
                        // paramName is fixed on entry, so the single-value path uses
                        // @_p{paramIndex} as it was passed in.
                        string paramName = "@_p" + paramIndex;
                        string column = "a" + aliasNo + ".data";
                        if (sc.pTypeId == EnumPatternType.WorkFlowType)
                        {
                            column = "a" + categoryId + ".workFlowId";
                        }
                        if (sc.pTypeId == EnumPatternType.IndexType)
                        {
                            column = "a" + categoryId + ".indexId";
                        }
                        // IsInt selects the single-value path. When val1 passes neither IsInt nor
                        // IsSplitInt, no parameter is added and result stays empty; that empty
                        // string is returned even when formatEnable is false.
                        if (sc.val1.ToString().IsInt())
                        {
                            // The parameter precedes the switch, so unsupported operations leave
                            // it in the list. Operation 5 with a single integer becomes in (@_pN)
                            // with that one parameter.
                            parameters.Add(MakeParaInt(paramName, sc.val1));
                            switch (sc.operation)
                            {
                                case 1://=
                                    if (!formatEnable)
                                        return whereSTR + " and " + column + " =   " + paramName;

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + column + " = " + paramName);
                                    break;
                                case 2://<
                                    if (!formatEnable)
                                        return whereSTR + " and " + column + " <   " + paramName;

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + column + "  < " + paramName);
                                    break;
                                case 3://>
                                    if (!formatEnable)
                                        return whereSTR + " and " + column + " >   " + paramName;

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + column + "  > " + paramName);
                                    break;
                                case 7://>=
                                    if (!formatEnable)
                                        return whereSTR + " and " + column + " >=   " + paramName;

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + column + "  >= " + paramName);
                                    break;
                                case 8:// <=
                                    if (!formatEnable)
                                        return whereSTR + " and " + column + " <=   " + paramName;

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + column + "  <= " + paramName);
                                    break;
                                case 5://in
                                    if (!formatEnable)
                                        return whereSTR + " and " + column + " in (" + paramName + ")";

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + column + " in (" + paramName + ") ");
                                    break;
                                default:
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                    break;
                            }
                            break;
                        }

                        // A comma list is accepted only with operation 5; any other operation
                        // turns the token into 1=1 and adds no parameter.
                        if (sc.val1.ToString().IsSplitInt())
                        {
                            if (sc.operation != 5)
                            {
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                break;
                            }

                            // 3,5 with paramIndex 2 adds @_p2 and @_p3 and leaves paramIndex at 4.
                            string[] items = sc.val1.ToString().Split(',');
                            string inList = string.Empty;
                            foreach (string item in items)
                            {
                                parameters.Add(MakeParaInt("@_p" + paramIndex, item));
                                inList = inList + " @_p" + paramIndex + ",";
                                paramIndex = paramIndex + 1;
                            }
                            if (!formatEnable)
                                return whereSTR + " and " + column + " in  (" + inList.Trim(new char[] { ',' }) + ")";

                            result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + column + " in (" + inList.Trim(new char[] { ',' }) + ")");

                        }
                        break;
                    }
                // The operation is not consulted. Every operation becomes a regex test on
                // userGroupSET for a segment of this pattern that contains val1 somewhere in its
                // value.
                case EnumPatternType.UserGroup://小组
                    {
                        tagPattern = new StringBuilder();
                        tagPattern.AppendFormat(@"<{0}:.*{1}.*/>", sc.patternId, sc.val1);
                        parameters.Add(MakePara2("@_p" + paramIndex, tagPattern.ToString()));
                        if (!formatEnable)
                            return whereSTR + " and [dbo].[ufn_RegExIsMatch](a" + categoryId + ".userGroupSET,@_p"+paramIndex+", 1)=1";

                        result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " [dbo].[ufn_RegExIsMatch](a" + categoryId + ".userGroupSET,@_p"+paramIndex+", 1)=1 ");
                        break;
                    }
                // The regex treats the segment value as a comma-separated list of numbers and
                // requires val1 to be one whole element of it.
                case EnumPatternType.AutoNumber://自动编号
                    {
                        tagPattern = new StringBuilder();
                        // patternId 12 and val1 7 give <12:(\d+,)*?7(,\d+)*?/>, which matches
                        // <12:3,7,9/> and <12:7/> but not <12:17/>, because the digits before 7
                        // must end in a comma.
                        tagPattern.AppendFormat(@"<{0}:(\d+,)*?{1}(,\d+)*?/>", sc.patternId, sc.val1);
                        parameters.Add(MakePara2("@_p" + paramIndex, tagPattern.ToString()));
                        if (!formatEnable)
                            return whereSTR + " and [dbo].[ufn_RegExIsMatch](a" + categoryId + ".statGroupSET,@_p"+paramIndex+", 1)=1";

                        result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " [dbo].[ufn_RegExIsMatch](a" + categoryId + ".statGroupSET,@_p"+paramIndex+", 1)=1 ");
                        break;
                    }
                // An equality on parentId with one Int parameter, whatever the operation.
                case EnumPatternType.UserParent://父类
                    {
                        string paramName = "@_p" + paramIndex;
                        parameters.Add(MakeParaInt(paramName, sc.val1));
                        if (!formatEnable)
                            return whereSTR + " and  a" + categoryId + ".parentId = " + paramName;

                        result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + ".parentId = " + paramName);
                        break;
                    }
                // Here like conditions use the same comma-list regex as auto-number, applied to
                // tagSET, rather than a LIKE pattern.
                case EnumPatternType.LikeType://模糊类型
                    {
                        tagPattern = new StringBuilder();
                        tagPattern.AppendFormat(@"<{0}:(\d+,)*?{1}(,\d+)*?/>", sc.patternId, sc.val1);
                        parameters.Add(MakePara2("@_p" + paramIndex, tagPattern.ToString()));
                        if (!formatEnable)
                            return whereSTR + " and [dbo].[ufn_RegExIsMatch](a" + categoryId +".tagSET,@_p"+paramIndex+", 1)=1";

                        result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " [dbo].[ufn_RegExIsMatch](a" + categoryId + ".tagSET,@_p"+paramIndex+", 1)=1 ");
                        break;
                    }
                  
            }
            // Holds the rewritten template, the unchanged template when no token carried findex,
            // or an empty string when no branch set it.
            return result;
        
        }

        /// <summary>
        /// 替换 sql
        /// </summary>
        /// <param name="extColumns">扩展列集合</param>
        /// <param name="dc">字段</param>
        /// <param name="whereSTR">where条件</param>
        /// <param name="sc">选择条件</param>
        /// <param name="aliasNo">模型编号</param>
        /// <param name="formatEnable">是否格式化</param>
        /// <param name="parameters">参数</param>
        /// <param name="paramIndex">参数编号</param>
        /// <returns>替换后字符串</returns>
        public static string sqlReplace(List<int> extColumns, Dictionary<int, string> dc, string whereSTR, SearchCondition sc, int aliasNo, bool formatEnable,  ref  List<SqlParameter> parameters, ref int paramIndex)
        {
            // Same case layout as sqlReplace3, except that every column is written under the fixed
            // alias aa, so the caller's query must expose the searched table as aa.
            StringBuilder tagPattern = new StringBuilder();
            string result = string.Empty;
            // Parameters are named @_p{paramIndex}. Only the IN-list loops advance paramIndex;
            // single-value branches leave it for the caller to move on.
            switch (sc.pTypeId)
            {
              
                // Operations 1 and 4 give LIKE and NOT LIKE on aa.boolSET. With formatEnable false
                // the LIKE form is always appended.
                case EnumPatternType.SelectType://选择 
                    {
                        tagPattern = new StringBuilder();
                        tagPattern.AppendFormat(@"%<{0}:{1}/>%", sc.patternId, sc.val1);
                        // The pattern is added before the operation switch, so it stays in the
                        // list when the token becomes 1=1.
                        parameters.Add(MakePara2("@_p"+paramIndex, tagPattern.ToString()));
                        if (!formatEnable)
                            return whereSTR+" and  aa.boolSET like @_p"+paramIndex + " ";

                        switch (sc.operation)
                        {
                            case 1:
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " aa.boolSET like @_p"+paramIndex+" ");
                                break;
                            case 4:
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " aa.boolSET not like @_p"+paramIndex+" ");
                                break;
                            default:
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                break;
                        }
                        break;
                    }
                // Extension columns are compared as aa.<name from dc>; other integer and relation
                // values are searched in aa.intSET.
                case EnumPatternType.IntType://整数
                case EnumPatternType.RelationType://关联类
                    {
                        if (extColumns.Contains(sc.patternId))
                        {
                            // As in sqlReplace3, operation 5 adds its own parameters in the loop,
                            // and a value failing IsInt adds none here.
                            if (sc.val1.ToString().IsInt() && sc.operation != 5)
                            {
                                parameters.Add(MakeParaInt("@_p"+paramIndex, sc.val1));
                            }

                            switch (sc.operation)
                            {
                                case 1:
                                    if (!formatEnable)
                                        return whereSTR + " and aa." + dc[sc.patternId] + "  = @_p" + paramIndex + " ";

                                    // With dc[12] = intCol1 and paramIndex 4, operation 1 yields "
                                    // aa.intCol1  = @_p4 ".
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " aa." + dc[sc.patternId] + "  = @_p" + paramIndex + " ");
                                    break;
                                // Operations 2, 3, 4, 7 and 8 map to <, >, <>, >= and <=.
                                case 2://<
                                    if (!formatEnable)
                                        return whereSTR + " and aa." + dc[sc.patternId] + " < @_p" + paramIndex + " ";

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " aa." + dc[sc.patternId] + " < @_p" + paramIndex + " ");
                                    break;
                                case 3://>
                                    if (!formatEnable)
                                        return whereSTR + " and aa." + dc[sc.patternId] + " > @_p" + paramIndex + " ";

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " aa." + dc[sc.patternId] + " > @_p" + paramIndex + " ");
                                    break;
                                case 4:
                                    if (!formatEnable)
                                        return whereSTR + " and aa." + dc[sc.patternId] + " <> @_p" + paramIndex + " ";

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " aa." + dc[sc.patternId] + " <> @_p" + paramIndex + " ");
                                    break;
                                

                                case 7://大于等于
                                    if (!formatEnable)
                                        return whereSTR + " and aa." + dc[sc.patternId] + " >= @_p" + paramIndex + " ";

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " aa." + dc[sc.patternId] + " >= @_p" + paramIndex + " ");
                                    break;

                                case 8://小于等于
                                    if (!formatEnable)
                                        return whereSTR + " and  aa." + dc[sc.patternId] + " <= @_p" + paramIndex + " ";

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " aa." + dc[sc.patternId] + " <= @_p" + paramIndex + " ");
                                    break;
                                case 5:
                                    {
                                        string[] items = sc.val1.ToString().Split(',');
                                        string inList = string.Empty;
                                        // 4,7 with paramIndex 10 adds @_p10 and @_p11 and leaves
                                        // paramIndex at 12.
                                        foreach (string item in items)
                                        {
                                            parameters.Add(MakeParaInt("@_p"+paramIndex, item));
                                            inList = inList + " @_p"+paramIndex+",";
                                            paramIndex = paramIndex + 1;
                                        }
                                        if (!formatEnable)
                                            return whereSTR + " and  aa." + dc[sc.patternId] + "  in  (" + inList.Trim(new char[] { ',' }) + ")";

                                        result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " aa." + dc[sc.patternId] + "  in (" + inList.Trim(new char[] { ',' }) + ")");

                                    }

                                    break;
                                default:
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                    break;
                            }
                            break;
                        }
                        // The Int parameter precedes the switch, and valueIndex keeps a copy of
                        // its name so operations 1 and 5 can remove it inside a lambda.
                        parameters.Add(MakeParaInt("@_p" + paramIndex, sc.val1));
                        int valueIndex = paramIndex;
                        switch (sc.operation)
                        {
                            case 1:
                                {
                                    // Operation 1 swaps the Int parameter for the LIKE pattern
                                    // %<patternId:val1/>% under the same name, so the test matches
                                    // the exact segment in aa.intSET.
                                    parameters.RemoveAll(x => x.ParameterName == "@_p" + valueIndex);
                                    parameters.Add(MakePara2("@_p" + paramIndex , "%<" + sc.patternId + ":" + sc.val1.ToString() + "/>%"));
                                    if (!formatEnable)
                                        return whereSTR + " and  aa.intSET  like @_p" + paramIndex + "  ";

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "  aa.intSET  like @_p" + paramIndex + "  ");


                                    break;

                                }

                            // Operations 2–8 pass aa.intSET and the lookbehind pattern to
                            // ufn_RegexMatchNumberic, cast the result to int and compare it with
                            // the Int parameter.
                            case 2://小于
                                if (!formatEnable)
                                    return whereSTR + " and   Convert(int,[dbo].[ufn_RegexMatchNumberic](aa.intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+') ) < @_p" + paramIndex + " ";

                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(int,[dbo].[ufn_RegexMatchNumberic](aa.intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+') )" + "< @_p" + paramIndex + " ");

                                break;
                            case 3://大于
                                if (!formatEnable)
                                    return whereSTR + " and   Convert(int,[dbo].[ufn_RegexMatchNumberic](aa.intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+') )" + "> @_p" + paramIndex + " ";

                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(int,[dbo].[ufn_RegexMatchNumberic](aa.intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+')) > @_p" + paramIndex + " ");

                                break;
                            case 4:
                                if (!formatEnable)
                                    return whereSTR + " and   Convert(int,[dbo].[ufn_RegexMatchNumberic](aa.intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+') )" + "<> @_p" + paramIndex + " ";

                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}",
                                    "   Convert(int,[dbo].[ufn_RegexMatchNumberic](aa.intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+') )" + "<> @_p" + paramIndex + " ");

                                break;
                           

                            case 7://大于等于
                                if (!formatEnable)
                                    return whereSTR + " and   Convert(int,[dbo].[ufn_RegexMatchNumberic](aa.intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+') )" + ">= @_p" + paramIndex + " ";

                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(int,[dbo].[ufn_RegexMatchNumberic](aa.intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+') )" + ">= @_p" + paramIndex + " ");

                                break;

                            case 8://小于等于
                                if (!formatEnable)
                                    return whereSTR + " and    Convert(int,[dbo].[ufn_RegexMatchNumberic](aa.intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+'))" + " <= @_p" + paramIndex + " ";

                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(int,[dbo].[ufn_RegexMatchNumberic](aa.intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+') )" + "<= @_p" + paramIndex + " ");

                                break;
                            // Operation 5 swaps the Int parameter for a regex: 3,4 under patternId
                            // 12 gives <12:(3|4)\/>, tested with ufn_RegExIsMatch on aa.intSET.
                            case 5:
                                {
                                    parameters.RemoveAll(x => x.ParameterName == "@_p" + valueIndex);
                                    string alternatives = sc.val1.ToString().Replace(",", "|");
                                    tagPattern = new StringBuilder();
                                    tagPattern.AppendFormat(@"<{0}:({1})\/>", sc.patternId, alternatives);
                                    parameters.Add(MakePara2("@_p" + paramIndex, tagPattern.ToString()));
                                    if (!formatEnable)
                                        return whereSTR + " and   [dbo].[ufn_RegExIsMatch](aa.intSET,@_p" + paramIndex + " ,1) = 1 ";

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "  [dbo].[ufn_RegExIsMatch](aa.intSET,@_p" + paramIndex + " ,1) = 1 ");
                                    
                                    break;
                                }
                            default:
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                break;
                        }

                        break;
                    }

                // Floats and dates use a Decimal or DateTime parameter according to pTypeId.
                // Extension columns are compared directly; otherwise floatSET or datetimeSET is
                // searched.
                case EnumPatternType.SimpleFloatType://浮点型
                case EnumPatternType.DateTimeType://日期型
                    {
                        if (extColumns.Contains(sc.patternId))
                        {
                            if (sc.pTypeId == EnumPatternType.SimpleFloatType)
                            {
                                parameters.Add(MakeParaDecimal("@_p"+paramIndex, sc.val1));
                            }
                            else
                            {
                                parameters.Add(MakeParaDateTime("@_p"+paramIndex, sc.val1));

                            }
                            switch (sc.operation)
                            {
                                case 1:
                                    if (!formatEnable)
                                        return whereSTR + " and aa." + dc[sc.patternId] + "  = @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " aa." + dc[sc.patternId] + "  = @_p" + paramIndex + " ");
                                    break;
                                case 2://<
                                    if (!formatEnable)
                                        return whereSTR + " and aa." + dc[sc.patternId] + " < @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " aa." + dc[sc.patternId] + " < @_p" + paramIndex + " ");
                                    break;
                                case 3://>
                                    if (!formatEnable)
                                        return whereSTR + " and aa." + dc[sc.patternId] + " > @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " aa." + dc[sc.patternId] + " > @_p" + paramIndex + " ");
                                    break;
                                case 4:
                                    if (!formatEnable)
                                        return whereSTR + " and aa." + dc[sc.patternId] + " <> @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " aa." + dc[sc.patternId] + " <> @_p" + paramIndex + " ");
                                    break;
                                

                                case 7://大于等于
                                    if (!formatEnable)
                                        return whereSTR + " and aa." + dc[sc.patternId] + " >= @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " aa." + dc[sc.patternId] + " >= @_p" + paramIndex + " ");
                                    break;

                                case 8://小于等于
                                    if (!formatEnable)
                                        return whereSTR + " and  aa." + dc[sc.patternId] + " <= @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " aa." + dc[sc.patternId] + " <= @_p" + paramIndex + " ");
                                    break;

                                default:
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                    break;
                            }
                            break;

                        }


                        // Float defaults; date conditions switch to aa.datetimeSET, a datetime
                        // cast and ufn_RegexMatchDateTime below.
                        string setColumn = "aa.floatSET";
                        string sqlType = "decimal(18,4)";
                        string matchFunction = "RegexMatchNumberic";
                        if (sc.pTypeId == EnumPatternType.DateTimeType)
                        {
                            setColumn = "aa.datetimeSET";
                            sqlType = "datetime";
                            matchFunction = "RegexMatchDateTime";
                        }
                        // The value parameter is added before the switch, so it stays in the list
                        // when the operation is unsupported.
                        if (sc.pTypeId == EnumPatternType.SimpleFloatType)
                        {
                            parameters.Add(MakeParaDecimal("@_p"+paramIndex, sc.val1));
                        }
                        else
                        {
                            parameters.Add(MakeParaDateTime("@_p"+paramIndex, sc.val1));

                        }
                        switch (sc.operation)
                        {
                            case 1:
                                if (!formatEnable)
                                    return whereSTR + " and    Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+')) = @_p" + paramIndex + " ";

                                // For a float with patternId 9, operation 1 yields
                                // Convert(decimal(18,4),[dbo].[ufn_RegexMatchNumberic](aa.floatSET,'(?<=<9:)[\d\+-\.]+'))
                                // = @_p{paramIndex}.
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+')) = @_p" + paramIndex + " ");

                                break;
                            case 2://小于
                                if (!formatEnable)
                                    return whereSTR + " and   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+') )" + "< @_p" + paramIndex + " ";

                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+')) < @_p" + paramIndex + " ");

                                break;
                            case 3://大于
                                if (!formatEnable)
                                    return whereSTR + " and   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+') )" + "> @_p" + paramIndex + " ";

                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+')) > @_p" + paramIndex + " ");

                                break;
                            case 4://不等于
                                if (!formatEnable)
                                    return whereSTR + " and   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+') )" + "<> @_p" + paramIndex + " ";

                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}",
                                    "   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+') )" + "<> @_p" + paramIndex + " ");

                                break;
                           

                            case 7://大于等于
                                if (!formatEnable)
                                    return whereSTR + " and   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+') )" + ">= @_p" + paramIndex + " ";

                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+')) >= @_p" + paramIndex + " ");

                                break;

                            case 8://小于等于
                                if (!formatEnable)
                                    return whereSTR + " and    Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+') )" + "<= @_p" + paramIndex + " ";

                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+')) <= @_p" + paramIndex + " ");

                                break;
                            default:
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                break;
                        }
                        break;
                    }
                // User-select values compare a GUID column directly for extension columns, or the
                // value extracted from aa.userSET otherwise.
                case EnumPatternType.UserSelectType://用户选择
                    {
                        if (extColumns.Contains(sc.patternId))
                        {

                            // A single value is parsed with new Guid only when IsGuid accepts it;
                            // operation 5 parses each list item in its loop.
                            if (sc.val1.ToString().IsGuid() && sc.operation != 5)
                            {
                                parameters.Add(MakeParaGuid("@_p"+paramIndex, new Guid(sc.val1.ToString())));
                            }
                            // Operations other than 1, 4 and 5 become 1=1 on this path.
                            switch (sc.operation)
                            {
                                case 1:

                                    if (!formatEnable)
                                        return whereSTR + " and aa." + dc[sc.patternId] + "  = @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " aa." + dc[sc.patternId] + "  = @_p" + paramIndex + " ");

                                    break;
                            
                                case 4:
                                    if (!formatEnable)
                                        return whereSTR + " and aa." + dc[sc.patternId] + " <> @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " aa." + dc[sc.patternId] + " <> @_p" + paramIndex + " ");
                                    break;
                                
                                case 5:
                                    {
                                        string[] items = sc.val1.ToString().Split(',');
                                        string inList = string.Empty;
                                        foreach (string item in items)
                                        {
                                            // A list item that is not a GUID makes new Guid throw
                                            // FormatException, with the earlier items already
                                            // added and paramIndex already advanced.
                                            parameters.Add(MakeParaGuid("@_p"+paramIndex, new Guid(item)));
                                            inList = inList + " @_p"+paramIndex+",";
                                            paramIndex = paramIndex + 1;
                                        }
                                        if (!formatEnable)
                                            return whereSTR + " and  aa." + dc[sc.patternId] + "  in  (" + inList.Trim(new char[] { ',' }) + ")";

                                        result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " aa." + dc[sc.patternId] + "  in (" + inList.Trim(new char[] { ',' }) + ")");

                                    }
                                   
                                    break;
                                default:
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                    break;
                            }
                            break;

                        }


                        string setColumn = "aa.userSET";
                        string sqlType = "uniqueidentifier";


                        // The raw sc.val1 becomes the Guid parameter here, with no IsGuid check.
                        parameters.Add(MakeParaGuid("@_p"+paramIndex, sc.val1));
                            int valueIndex =paramIndex;
                        switch (sc.operation)
                        {
                            case 1:

                                if (!formatEnable)
                                    return whereSTR + " and    Convert(" + sqlType + ",isnull([dbo].[ufn_RegexMatch](" + setColumn + @",'(?<=<" + sc.patternId + @":)[^\/>]+'),'00000000-0000-0000-0000-000000000000')) = @_p" + paramIndex + " ";

                                // ufn_RegexMatch takes the text after "<patternId:" up to the next
                                // '/' or '>'. isnull replaces a NULL with a fixed GUID literal
                                // before the cast to uniqueidentifier and the equality test.
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(" + sqlType + ",isnull([dbo].[ufn_RegexMatch](" + setColumn + @",'(?<=<" + sc.patternId + @":)[^\/>]+'),'00000000-0000-0000-0000-000000000000')) = @_p" + paramIndex + " ");
                                break;
                            
                            // Operation 5 swaps the Guid parameter for an NVarChar regex built
                            // from the comma list and tests aa.userSET with ufn_RegExIsMatch.
                            case 5:
                                {
                                    parameters.RemoveAll(x => x.ParameterName == "@_p"+valueIndex);
                                    string alternatives = sc.val1.ToString().Replace(",", "|");
                                    tagPattern = new StringBuilder();
                                    tagPattern.AppendFormat(@"<{0}:({1})\/>", sc.patternId, alternatives);
                                    parameters.Add(MakePara2("@_p"+paramIndex, tagPattern.ToString()));
                                    if (!formatEnable)
                                        return whereSTR + " and   [dbo].[ufn_RegExIsMatch](" + setColumn + ",@_p" + paramIndex + " ,1) = 1 ";

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "  [dbo].[ufn_RegExIsMatch](" + setColumn + ",@_p" + paramIndex + " ,1) = 1 ");
                                    
                                    break;
                                }
                            // Operation 4 is not handled on the userSET path and becomes 1=1.
                            default:
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                break;
                        }
                        break;
                    }

                // String and wiki values are searched in aa.stringSET or aa.wikiSET by LIKE;
                // extColumns is not consulted.
                case EnumPatternType.StringType://字符串
                case EnumPatternType.WikiType://超链接
                    {
                        tagPattern = new StringBuilder();
                        string column = string.Empty;
                        switch (sc.pTypeId)
                        {
                            case EnumPatternType.StringType:
                                column = "aa.stringSET";
                                break;
                            case EnumPatternType.WikiType:
                                column = "aa.wikiSET";
                                break;
                            default:
                                column = "aa.stringSET";
                            break;
                        }
                        switch (sc.operation)
                        {
                            case 1:
                                {
                                  
                        
                                    // patternId 4 and val1 abc give %<4:abc/>%, matching only a
                                    // segment whose whole value is abc.
                                    tagPattern.AppendFormat(@"%<{0}:{1}/>%", sc.patternId, sc.val1);
                                    parameters.Add(MakePara2("@_p"+paramIndex, tagPattern.ToString()));
                                    if (!formatEnable)
                                        return whereSTR+" and "+column+ " like @_p"+paramIndex+" ";

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " "+column+" like @_p"+paramIndex+" ");
                                    break;
                                }
                            case 6:
                                {
                                    // Unlike sqlReplace3, operation 6 here uses only the positive
                                    // LIKE pattern and does not advance paramIndex.
                                    tagPattern.AppendFormat(@"%<{0}:%{1}%/>%", sc.patternId, sc.val1);
                                    parameters.Add(MakePara2("@_p"+paramIndex, tagPattern.ToString()));
                                    if (!formatEnable)
                                        return whereSTR +" and "+column+" like @_p" + paramIndex + " ";

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + column + " like @_p"+paramIndex+" ");
                                    break;
                                }
                            // Other operations add no parameter and turn the token into 1=1.
                            default:
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                break;
                        }
                        break;
                    }
             
                case EnumPatternType.WorkFlowType://工作流类型
                case EnumPatternType.IndexType://项目进度
                    {
                        string paramName = "@_p" + paramIndex;
                        // aliasNo is used only for this default alias, which is replaced for both types
                        // this branch handles.
                        string column = "a" + aliasNo + ".data";
                        if (sc.pTypeId == EnumPatternType.WorkFlowType)
                        {
                            column = "aa.workFlowId";
                        }
                        if (sc.pTypeId == EnumPatternType.IndexType)
                        {
                            column = "aa.indexId";
                        }
                        // A single integer uses one Int parameter named paramName. A value passing
                        // neither IsInt nor IsSplitInt adds nothing and leaves result empty.
                        if (sc.val1.ToString().IsInt())
                        {
                            // Added before the switch, so unsupported operations leave it in the
                            // list.
                            parameters.Add(MakeParaInt(paramName, sc.val1));
                            switch (sc.operation)
                            {
                                case 1://=
                                    if (!formatEnable)
                                        return whereSTR + " and " + column + " =   " + paramName;

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + column + " = " + paramName);
                                    break;
                                case 2://<
                                    if (!formatEnable)
                                        return whereSTR + " and " + column + " <   " + paramName;

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + column + "  < " + paramName);
                                    break;
                                case 3://>
                                    if (!formatEnable)
                                        return whereSTR + " and " + column + " >   " + paramName;

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + column + "  > " + paramName);
                                    break;
                                case 7://>=
                                    if (!formatEnable)
                                        return whereSTR + " and " + column + " >=   " + paramName;

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + column + "  >= " + paramName);
                                    break;
                                case 8:// <=
                                    if (!formatEnable)
                                        return whereSTR + " and " + column + " <=   " + paramName;

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + column + "  <= " + paramName);
                                    break;
                                case 5://in
                                    if (!formatEnable)
                                        return whereSTR + " and " + column + " in (" + paramName + ")";

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + column + " in (" + paramName + ") ");
                                    break;
                                default:
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                    break;
                            }
                            break;
                        }

                        // A comma list is accepted only with operation 5; other operations turn
                        // the token into 1=1 without adding a parameter.
                        if (sc.val1.ToString().IsSplitInt())
                        {
                            if (sc.operation != 5)
                            {
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                break;
                            }

                            // 3,5 with paramIndex 2 adds @_p2 and @_p3 and leaves paramIndex at 4.
                            string[] items = sc.val1.ToString().Split(',');
                            string inList = string.Empty;
                            foreach (string item in items)
                            {
                                parameters.Add(MakeParaInt("@_p" + paramIndex , item));
                                inList = inList + " @_p" + paramIndex + ",";
                                paramIndex = paramIndex + 1;
                            }
                            if (!formatEnable)
                                return whereSTR + " and " + column + " in  (" + inList.Trim(new char[] { ',' }) + ")";
                            result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + column + " in (" + inList.Trim(new char[] { ',' }) + ")");

                        }
                        break;
                    }
                case EnumPatternType.UserGroup://小组
                    {
                        tagPattern = new StringBuilder();
                        tagPattern.AppendFormat(@"<{0}:.*{1}.*/>", sc.patternId, sc.val1);
                        parameters.Add(MakePara2("@_p"+paramIndex, tagPattern.ToString()));
                        if (!formatEnable)
                            return whereSTR + " and [dbo].[ufn_RegExIsMatch](aa.userGroupSET,@_p"+paramIndex+", 1)=1";
                        result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " [dbo].[ufn_RegExIsMatch](aa.userGroupSET,@_p" + paramIndex + ", 1)=1 ");
                        break;
                    }
                // val1 must be one whole element of the segment's comma list: 7 matches
                // <12:3,7,9/> but not <12:17/>.
                case EnumPatternType.AutoNumber://自动编号
                    {
                        tagPattern = new StringBuilder();
                        tagPattern.AppendFormat(@"<{0}:(\d+,)*?{1}(,\d+)*?/>", sc.patternId, sc.val1);
                        parameters.Add(MakePara2("@_p"+paramIndex, tagPattern.ToString()));
                        if (!formatEnable)
                            return whereSTR + " and [dbo].[ufn_RegExIsMatch](aa.statGroupSET,@_p"+paramIndex+", 1)=1";

                        result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " [dbo].[ufn_RegExIsMatch](aa.statGroupSET,@_p" + paramIndex + ", 1)=1 ");
                        break;
                    }
                // An equality on aa.parentId with one Int parameter, whatever the operation.
                case EnumPatternType.UserParent://父类
                    {
                        string paramName = "@_p" + paramIndex;
                        parameters.Add(MakeParaInt(paramName, sc.val1));
                        if (!formatEnable)
                            return whereSTR + " and  aa.parentId = " + paramName;

                        result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " aa.parentId = " + paramName);
                        break;
                    }
                case EnumPatternType.LikeType://模糊
                    {
                        // tagPattern is reused without being reset; it is empty on entry to this branch.
                        tagPattern.AppendFormat(@"%<{0}:{1}/>%", sc.patternId, sc.val1);
                        // Here like conditions are a LIKE on aa.tagSET for the exact segment
                        // %<patternId:val1/>%, not the comma-list regex that sqlReplace3 uses.
                        parameters.Add(MakePara2("@_p"+paramIndex, tagPattern.ToString()));
                        // The appended form ends without a trailing space, unlike the template
                        // form.
                        if (!formatEnable)
                            return whereSTR + " and aa.tagSET like @_p"+paramIndex+"";

                        result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " aa.tagSET like @_p" + paramIndex + " ");
                        break;
                    }
            }
            // Holds the rewritten template, the unchanged template when no token carried findex,
            // or an empty string when no branch set it.
            return result;
        
        }
        /// <summary>
        /// 替换sql2
        /// </summary>
        /// <param name="extColumns">扩展列集合</param>
        /// <param name="dc">字段模型</param>
        /// <param name="whereSTR">where字符串</param>
        /// <param name="sc">选择条件</param>
        /// <param name="categoryId">实体模型索引号</param>
        /// <param name="formatEnable">是否格式化</param>
        /// <param name="parameters">参数</param>
        /// <param name="paramIndex">参数号</param>
        /// <returns>替换后字符串</returns>
        public static string sqlReplace2(List<int> extColumns, Dictionary<int, string> dc, string whereSTR, SearchCondition sc, int categoryId, bool formatEnable, ref List<SqlParameter> parameters, ref int paramIndex)
        {
            // Same case layout as sqlReplace3, but the alias is "a" followed by the categoryId
            // argument rather than pat.categoryId. The non-extension integer parameter type and
            // the list handling differ, as noted below.
            StringBuilder tagPattern = new StringBuilder();
            string result = string.Empty;

            switch (sc.pTypeId)
            {
                
                // Operations 1 and 4 give LIKE and NOT LIKE on a{categoryId}.boolSET; with
                // formatEnable false the LIKE form is always appended.
                case EnumPatternType.SelectType://选择  
                    {

                        tagPattern = new StringBuilder();
                        tagPattern.AppendFormat(@"%<{0}:{1}/>%", sc.patternId, sc.val1);
                        parameters.Add(MakePara2("@_p"+paramIndex, tagPattern.ToString()));
                        // The appended and template forms here end without a trailing space.
                        if (!formatEnable)
                            return whereSTR + " and  a"+categoryId+".boolSET like @_p"+paramIndex +"";

                        switch (sc.operation)
                        {
                            case 1:
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + ".boolSET like @_p"+paramIndex+"");
                                break;
                            case 4:
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + ".boolSET not like @_p"+paramIndex+"");
                                break;
                            default:
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                break;
                        }
                        break;
                    }
                // Extension columns are compared through the column named in dc; other values are
                // searched in a{categoryId}.intSET.
                case EnumPatternType.IntType://整数
                case EnumPatternType.RelationType://关联类
                    {
                        if (extColumns.Contains(sc.patternId))
                        {
                            if (sc.val1.ToString().IsInt() && sc.operation != 5)
                            {
                                parameters.Add(MakeParaInt("@_p"+paramIndex, sc.val1));
                            }

                            switch (sc.operation)
                            {
                                case 1:
                                    if (!formatEnable)
                                        return whereSTR + " and a" + categoryId + "." + dc[sc.patternId] + "  = @_p" + paramIndex + " ";

                                    // With categoryId 7, dc[12] = intCol1 and paramIndex 4,
                                    // operation 1 yields " a7.intCol1  = @_p4 ".
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + "  = @_p" + paramIndex + " ");
                                    break;
                                // Operations 2, 3, 4, 7 and 8 map to <, >, <>, >= and <=.
                                case 2://<
                                    if (!formatEnable)
                                        return whereSTR + " and a" + categoryId + "." + dc[sc.patternId] + " < @_p" + paramIndex + " ";

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + " < @_p" + paramIndex + " ");
                                    break;
                                case 3://>
                                    if (!formatEnable)
                                        return whereSTR + " and a" + categoryId + "." + dc[sc.patternId] + " > @_p" + paramIndex + " ";

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + " > @_p" + paramIndex + " ");
                                    break;
                                case 4:
                                    if (!formatEnable)
                                        return whereSTR + " and a" + categoryId + "." + dc[sc.patternId] + " <> @_p" + paramIndex + " ";

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + " <> @_p" + paramIndex + " ");
                                    break;
                                    
                                
                                case 7://>等于
                                    if (!formatEnable)
                                        return whereSTR + " and a" + categoryId + "." + dc[sc.patternId] + " >= @_p" + paramIndex + " ";

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + " >= @_p" + paramIndex + " ");
                                    break;
                                case 8:
                                    if (!formatEnable)
                                        return whereSTR + " and  a" + categoryId + "." + dc[sc.patternId] + " <= @_p" + paramIndex + " ";

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + " <= @_p" + paramIndex + " ");
                                    break;
                                case 5:
                                    {
                                        // Drops any parameter already named @_p{paramIndex}, so the first
                                        // list item does not add a second parameter with that
                                        // name.
                                        int listIndex = paramIndex;
                                        parameters.RemoveAll(x => x.ParameterName == "@_p" + listIndex);

                                        // 4,7 with paramIndex 10 adds @_p10 and @_p11 and leaves
                                        // paramIndex at 12.
                                        string[] items = sc.val1.ToString().Split(',');
                                        string inList = string.Empty;
                                        foreach (string item in items)
                                        {
                                            parameters.Add(MakeParaInt("@_p"+paramIndex, item));
                                            inList = inList + " @_p"+paramIndex+",";
                                            paramIndex = paramIndex + 1;
                                        }
                                        if (!formatEnable)
                                            return whereSTR + " and  a" + categoryId + "." + dc[sc.patternId] + "  in  (" + inList.Trim(new char[] { ',' }) + ")";

                                        result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + "  in (" + inList.Trim(new char[] { ',' }) + ")");
                                       
                                    }
                                    break;
                                default:
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                    break;
                            }
                            break;
                        }
                        // In this method the value parameter is NVarChar through MakePara2, not
                        // Int. In operations 2–8 SQL Server compares it with the int from Convert
                        // and, by data type precedence, converts the NVarChar side to int.
                        parameters.Add(MakePara2("@_p" +paramIndex , sc.val1));
                        int valueIndex = paramIndex;
                        switch (sc.operation)
                        {
                            case 1:
                                {
                                    // Operation 1 swaps the value parameter for the LIKE pattern
                                    // %<patternId:val1/>% under the same name.
                                    parameters.RemoveAll(x => x.ParameterName == "@_p" + valueIndex);
                                    parameters.Add(MakePara2("@_p" + paramIndex , "%<" + sc.patternId + ":" + sc.val1.ToString() + "/>%"));

                                    if (!formatEnable)
                                        return whereSTR + " and  a" + categoryId + ".intSET  like @_p" + paramIndex + "  ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "  a" + categoryId + ".intSET  like @_p" + paramIndex + "  ");


                                    break;

                                }
                            // Operations 2–8 pass a{categoryId}.intSET and the lookbehind pattern
                            // to ufn_RegexMatchNumberic, cast the result to int and compare.
                            case 2://小于
                                if (!formatEnable)
                                    return whereSTR + " and   Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + categoryId + ".intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+')) < @_p" + paramIndex + " ";
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + categoryId + ".intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+') )" + "< @_p" + paramIndex + " ");

                                break;
                            case 3://大于
                                if (!formatEnable)
                                    return whereSTR + " and   Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + categoryId + ".intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+')) > @_p" + paramIndex + " ";

                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + categoryId + ".intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+')) > @_p" + paramIndex + " ");

                                break;
                            case 4:
                                if (!formatEnable)
                                    return whereSTR + " and   Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + categoryId + ".intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+')) <> @_p" + paramIndex + " ";

                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}",
                                    "   Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + categoryId + ".intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+')) <> @_p" + paramIndex + " ");

                                break;
                           
                            case 7://大于等于
                                if (!formatEnable)
                                    return whereSTR + " and   Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + categoryId + ".intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+')) >= @_p" + paramIndex + " ";

                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + categoryId + ".intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+')) >= @_p" + paramIndex + " ");

                                break;

                            case 8://小于等于
                                if (!formatEnable)
                                    return whereSTR + " and    Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + categoryId + ".intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+')) <= @_p" + paramIndex + " ";

                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + categoryId + ".intSET,'(?<=<" + sc.patternId + @":)[\d\+-]+')) <= @_p" + paramIndex + " ");

                                break;
                            // Operation 5 swaps the value parameter for a regex: 3,4 under
                            // patternId 12 gives <12:(3|4)\/>.
                            case 5:
                                {
                                    parameters.RemoveAll(x => x.ParameterName == "@_p" + valueIndex);
                                    string alternatives = sc.val1.ToString().Replace(",", "|");
                                    tagPattern = new StringBuilder();
                                    tagPattern.AppendFormat(@"<{0}:({1})\/>", sc.patternId, alternatives);
                                    parameters.Add(MakePara2("@_p" + paramIndex, tagPattern.ToString()));
                                    if (!formatEnable)
                                        return whereSTR + " and   [dbo].[ufn_RegExIsMatch](a" + categoryId + ".intSET,@_p" + paramIndex + " ,1) = 1 ";

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "  [dbo].[ufn_RegExIsMatch](a" + categoryId + ".intSET,@_p" + paramIndex + " ,1) = 1 ");
                                    
                                    break;
                                }
                            default:
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                break;
                        }

                        break;
                    }

                // Floats and dates use a Decimal or DateTime parameter according to pTypeId.
                // Extension columns are compared directly; otherwise floatSET or datetimeSET under
                // a{categoryId} is searched.
                case EnumPatternType.SimpleFloatType://浮点型
                case EnumPatternType.DateTimeType://日期型
                    {
                        if (extColumns.Contains(sc.patternId))
                        {
                            if (sc.pTypeId == EnumPatternType.SimpleFloatType)
                            {
                                parameters.Add(MakeParaDecimal("@_p"+paramIndex, sc.val1));
                            }
                            else
                            {
                                parameters.Add(MakeParaDateTime("@_p"+paramIndex, sc.val1));

                            }
                            switch (sc.operation)
                            {
                                case 1:
                                    if (!formatEnable)
                                        return whereSTR + " and a" + categoryId + "." + dc[sc.patternId] + "  = @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + "  = @_p" + paramIndex + " ");
                                    break;
                                case 2://<
                                    if (!formatEnable)
                                        return whereSTR + " and a" + categoryId + "." + dc[sc.patternId] + " < @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + " < @_p" + paramIndex + " ");
                                    break;
                                case 3://>
                                    if (!formatEnable)
                                        return whereSTR + " and a" + categoryId + "." + dc[sc.patternId] + " > @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + " > @_p" + paramIndex + " ");
                                    break;
                                case 4:
                                    if (!formatEnable)
                                        return whereSTR + " and a" + categoryId + "." + dc[sc.patternId] + " <> @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + " <> @_p" + paramIndex + " ");
                                    break;
                                    
                                
                                case 7://大于等于
                                    if (!formatEnable)
                                        return whereSTR + " and a" + categoryId + "." + dc[sc.patternId] + " >= @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + " >= @_p" + paramIndex + " ");
                                    break;

                                case 8://小于等于
                                    if (!formatEnable)
                                        return whereSTR + " and  a" + categoryId + "." + dc[sc.patternId] + " <= @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + " <= @_p" + paramIndex + " ");
                                    break;
                                default:
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                    break;
                            }
                            break;

                        }


                        // Float defaults; date conditions switch to datetimeSET, a datetime cast
                        // and ufn_RegexMatchDateTime.
                        string matchFunction = "RegexMatchNumberic";
                        string setColumn = "a" + categoryId + ".floatSET";
                        string sqlType = "decimal(18,4)";
                        if (sc.pTypeId == EnumPatternType.DateTimeType)
                        {
                            setColumn = "a" + categoryId + ".datetimeSET";
                            sqlType = "datetime";
                            matchFunction = "RegexMatchDateTime";
                        }
                        // The value parameter precedes the switch, so it stays in the list when
                        // the token becomes 1=1.
                        if (sc.pTypeId == EnumPatternType.SimpleFloatType)
                        {
                            parameters.Add(MakeParaDecimal("@_p"+paramIndex, sc.val1));
                        }
                        else
                        {
                            parameters.Add(MakeParaDateTime("@_p"+paramIndex, sc.val1));

                        }
                        switch (sc.operation)
                        {
                            case 1:
                                if (!formatEnable)
                                    return whereSTR + " and    Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+')) = @_p" + paramIndex + " ";

                                // For a float with patternId 9 and categoryId 7, operation 1
                                // yields
                                // Convert(decimal(18,4),[dbo].[ufn_RegexMatchNumberic](a7.floatSET,'(?<=<9:)[\d\+-\.]+'))
                                // = @_p{paramIndex}.
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+')) = @_p" + paramIndex + " ");

                                break;
                            case 2://小于
                                if (!formatEnable)
                                    return whereSTR + " and   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+')) < @_p" + paramIndex + " ";
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+')) < @_p" + paramIndex + " ");

                                break;
                            case 3://大于
                                if (!formatEnable)
                                    return whereSTR + " and   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+')) > @_p" + paramIndex + " ";
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+')) > @_p" + paramIndex + " ");

                                break;
                            case 4://不等于
                                if (!formatEnable)
                                    return whereSTR + " and   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+')) <> @_p" + paramIndex + " ";

                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}",
                                    "   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+')) <> @_p" + paramIndex + " ");

                                break;
                         
                            case 7://大于等于
                                if (!formatEnable)
                                    return whereSTR + " and   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+')) >= @_p" + paramIndex + " ";

                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+')) >= @_p" + paramIndex + " ");

                                break;

                            case 8://小于等于
                                if (!formatEnable)
                                    return whereSTR + " and    Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+')) <= @_p" + paramIndex + " ";

                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(" + sqlType + ",[dbo].[ufn_" + matchFunction + "](" + setColumn + ",'(?<=<" + sc.patternId + @":)[\d\+-\.]+')) <= @_p" + paramIndex + " ");

                                break;
                            default:
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                break;
                        }
                        break;
                    }
                // User-select values compare a GUID column directly for extension columns, or the
                // value extracted from a{categoryId}.userSET otherwise.
                case EnumPatternType.UserSelectType://用户选择
                    {
                        if (extColumns.Contains(sc.patternId))
                        {

                            // A single value is parsed with new Guid only when IsGuid accepts it;
                            // operation 5 parses its items in the loop.
                            if (sc.val1.ToString().IsGuid() && sc.operation != 5)
                            {
                                parameters.Add(MakeParaGuid("@_p"+paramIndex, new Guid(sc.val1.ToString())));
                            }
                            switch (sc.operation)
                            {
                                case 1:

                                    if (!formatEnable)
                                        return whereSTR + " and a" + categoryId + "." + dc[sc.patternId] + "  = @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + "  = @_p" + paramIndex + " ");

                                    break;
                            
                                case 4:
                                    if (!formatEnable)
                                        return whereSTR + " and a" + categoryId + "." + dc[sc.patternId] + " <> @_p" + paramIndex + " ";
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + " <> @_p" + paramIndex + " ");
                                    break;
                              
                                case 5:
                                    {
                                        // As in the integer list, any parameter already named
                                        // @_p{paramIndex} is removed before the loop adds the
                                        // first item under that name.
                                        int listIndex = paramIndex;
                                        parameters.RemoveAll(x => x.ParameterName == "@_p" + listIndex);

                                        string[] items = sc.val1.ToString().Split(',');
                                        string inList = string.Empty;
                                        foreach (string item in items)
                                        {
                                            // A list item that is not a GUID makes new Guid throw
                                            // FormatException, with the earlier items already
                                            // added and paramIndex already advanced.
                                            parameters.Add(MakeParaGuid("@_p"+paramIndex, new Guid(item)));
                                            inList = inList + " @_p"+paramIndex+",";
                                            paramIndex = paramIndex + 1;
                                        }
                                        if (!formatEnable)
                                            return whereSTR + " and  a" + categoryId + "." + dc[sc.patternId] + "  in  (" + inList.Trim(new char[] { ',' }) + ")";

                                        result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + "." + dc[sc.patternId] + "  in (" + inList.Trim(new char[] { ',' }) + ")");

                                    }
                                   
                                    break;
                                default:
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                    break;
                            }
                            break;

                        }


                        string setColumn = "a" + categoryId + ".userSET";
                        string sqlType = "uniqueidentifier";
                        // The raw sc.val1 becomes the Guid parameter, with no IsGuid check, and it
                        // is added before the switch.
                        parameters.Add(MakeParaGuid("@_p"+paramIndex, sc.val1));
                            int valueIndex =paramIndex;
                        switch (sc.operation)
                        {
                            case 1:

                                if (!formatEnable)
                                    return whereSTR + " and    Convert(" + sqlType + ",isnull([dbo].[ufn_RegexMatch](" + setColumn + @",'(?<=<" + sc.patternId + @":)[^\/>]+'),'00000000-0000-0000-0000-000000000000')) = @_p" + paramIndex + " ";

                                // ufn_RegexMatch takes the text after "<patternId:" up to the next
                                // '/' or '>'. isnull replaces a NULL with a fixed GUID literal
                                // before the cast and the equality test.
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(" + sqlType + ",isnull([dbo].[ufn_RegexMatch](" + setColumn + @",'(?<=<" + sc.patternId + @":)[^\/>]+'),'00000000-0000-0000-0000-000000000000')) = @_p" + paramIndex + " ");
                                break;
                          
                            // Operation 5 swaps the Guid parameter for an NVarChar regex built
                            // from the comma list and tests userSET with ufn_RegExIsMatch.
                            case 5:
                                {
                                    parameters.RemoveAll(x => x.ParameterName == "@_p"+valueIndex);
                                    string alternatives = sc.val1.ToString().Replace(",", "|");
                                    tagPattern = new StringBuilder();
                                    tagPattern.AppendFormat(@"<{0}:({1})\/>", sc.patternId, alternatives);
                                    parameters.Add(MakePara2("@_p"+paramIndex, tagPattern.ToString()));
                                    if (!formatEnable)
                                        return whereSTR + " and   [dbo].[ufn_RegExIsMatch](" + setColumn + ",@_p" + paramIndex + " ,1) = 1 ";

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "  [dbo].[ufn_RegExIsMatch](" + setColumn + ",@_p" + paramIndex + " ,1) = 1 ");
                                   
                                    break;
                                }
                            // Operation 4 is not handled on the userSET path and becomes 1=1.
                            default:
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                break;
                        }
                        break;
                    }
            
                // String and wiki values are searched in stringSET or wikiSET under a{categoryId}
                // by LIKE; extColumns is not consulted.
                case EnumPatternType.StringType://字符串
                case EnumPatternType.WikiType://超链接
                    {
                        tagPattern = new StringBuilder();
                        string column = string.Empty;
                        switch (sc.pTypeId)
                        {
                            case EnumPatternType.StringType:
                                column = "a" + categoryId + ".stringSET";
                                break;
                            case EnumPatternType.WikiType:
                                column = "a" + categoryId + ".wikiSET";
                                break;
                            default:
                                column = "a" + categoryId + ".stringSET";
                                break;
                        }
                        switch (sc.operation)
                        {
                            case 1:
                                {
                                    // patternId 4 and val1 abc give %<4:abc/>%, matching only a
                                    // segment whose whole value is abc.
                                    tagPattern.AppendFormat(@"%<{0}:{1}/>%", sc.patternId, sc.val1);
                                    parameters.Add(MakePara2("@_p"+paramIndex, tagPattern.ToString()));
                                    if (!formatEnable)
                                        return whereSTR + " and " + column + " like @_p" + paramIndex + " ";

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + column + " like @_p" + paramIndex + " ");
                                    break;
                                }
                            // Operation 6 here writes only the positive contains pattern
                            // %<4:%abc%/>%, with one parameter and no change to paramIndex.
                            case 6:
                                {
                                    tagPattern.AppendFormat(@"%<{0}:%{1}%/>%", sc.patternId, sc.val1);
                                    parameters.Add(MakePara2("@_p"+paramIndex, tagPattern.ToString()));
                                    if (!formatEnable)
                                        return whereSTR + " and " + column + " like @_p" + paramIndex + " ";

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + column + " like @_p"+paramIndex+" ");
                                    break;
                                }
                            // Other operations add no parameter and turn the token into 1=1.
                            default:
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                break;
                        }
                        break;
                    }
                case EnumPatternType.WorkFlowType://工作流类型
                case EnumPatternType.IndexType://项目进度
                    {
                        string paramName = "@_p" + paramIndex;
                        // column stays empty only for types that never reach this branch.
                        string column = string.Empty;
                        if (sc.pTypeId == EnumPatternType.WorkFlowType)
                        {
                            column = "a" + categoryId + ".workFlowId";
                        }
                        if (sc.pTypeId == EnumPatternType.IndexType)
                        {
                            column = "a" + categoryId + ".indexId";
                        }
                        // A single integer uses one Int parameter named paramName. A value passing
                        // neither IsInt nor IsSplitInt adds nothing and leaves result empty.
                        if (sc.val1.ToString().IsInt())
                        {
                            // Added before the switch, so unsupported operations leave it in the
                            // list.
                            parameters.Add(MakeParaInt(paramName, sc.val1));
                            switch (sc.operation)
                            {
                                case 1://=
                                    if (!formatEnable)
                                        return whereSTR + " and " + column + " =   " + paramName;

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + column + " = " + paramName);
                                    break;
                                case 2://<
                                    if (!formatEnable)
                                        return whereSTR + " and " + column + " <   " + paramName;

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + column + "  < " + paramName);
                                    break;
                                case 3://>
                                    if (!formatEnable)
                                        return whereSTR + " and " + column + " >   " + paramName;

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + column + "  > " + paramName);
                                    break;
                                case 7://>=
                                    if (!formatEnable)
                                        return whereSTR + " and " + column + " >=   " + paramName;

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + column + "  >= " + paramName);
                                    break;
                                case 8:// <=
                                    if (!formatEnable)
                                        return whereSTR + " and " + column + " <=   " + paramName;

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + column + "  <= " + paramName);
                                    break;
                                case 5://in
                                    if (!formatEnable)
                                        return whereSTR + " and " + column + " in (" + paramName + ")";

                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + column + " in (" + paramName + ") ");
                                    break;
                                default:
                                    result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                    break;
                            }
                            break;
                        }

                        // A comma list is accepted only with operation 5; other operations turn
                        // the token into 1=1 without adding a parameter.
                        if (sc.val1.ToString().IsSplitInt())
                        {
                            if (sc.operation != 5)
                            {
                                result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                                break;
                            }

                            // 3,5 with paramIndex 2 adds @_p2 and @_p3 and leaves paramIndex at 4.
                            string[] items = sc.val1.ToString().Split(',');
                            string inList = string.Empty;
                            foreach (string item in items)
                            {
                                parameters.Add(MakeParaInt("@_p" + paramIndex, item));
                                inList = inList + " @_p" + paramIndex + ",";
                                paramIndex = paramIndex + 1;
                            }
                            if (!formatEnable)
                                return whereSTR + " and " + column + " in  (" + inList.Trim(new char[] { ',' }) + ")";
                            result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + column + " in (" + inList.Trim(new char[] { ',' }) + ")");

                        }
                        break;
                    }

                case   EnumPatternType.UserGroup://小组
                    {
                        tagPattern = new StringBuilder();
                        tagPattern.AppendFormat(@"<{0}:.*{1}.*/>", sc.patternId, sc.val1);
                        parameters.Add(MakePara2("@_p"+paramIndex, tagPattern.ToString()));
                        if (!formatEnable)
                            return whereSTR + " and [dbo].[ufn_RegExIsMatch](a" + categoryId + ".userGroupSET,@_p"+paramIndex+", 1)=1";
                        result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " [dbo].[ufn_RegExIsMatch](a" + categoryId + ".userGroupSET,@_p" + paramIndex + ", 1)=1 ");
                        break;
                    }
                // val1 must be one whole element of the segment's comma list: 7 matches
                // <12:3,7,9/> but not <12:17/>.
                case    EnumPatternType.AutoNumber://自动编号
                    {
                        tagPattern = new StringBuilder();
                        tagPattern.AppendFormat(@"<{0}:(\d+,)*?{1}(,\d+)*?/>", sc.patternId, sc.val1);
                        parameters.Add(MakePara2("@_p"+paramIndex, tagPattern.ToString()));
                        if (!formatEnable)
                            return whereSTR + " and [dbo].[ufn_RegExIsMatch](a" + categoryId + ".statGroupSET,@_p"+paramIndex+", 1)=1";

                        result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " [dbo].[ufn_RegExIsMatch](a" + categoryId + ".statGroupSET,@_p" + paramIndex + ", 1)=1 ");
                        break;
                    }
                // An equality on a{categoryId}.parentId with one Int parameter, whatever the
                // operation.
                case     EnumPatternType.UserParent://父类
                    {
                        string paramName = "@_p" + paramIndex;
                        parameters.Add(MakeParaInt(paramName, sc.val1));
                        if (!formatEnable)
                            return whereSTR + " and  a" + categoryId + ".parentId = " + paramName;

                        result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + ".parentId = " + paramName);
                        break;
                    }
                
             
                // Like conditions here are a LIKE on a{categoryId}.tagSET for the exact segment
                // %<patternId:val1/>%. The appended form has no trailing space.
                case   EnumPatternType.LikeType://模糊类型
                    {
                        tagPattern = new StringBuilder();
                        tagPattern.AppendFormat(@"%<{0}:{1}/>%", sc.patternId, sc.val1);
                        parameters.Add(MakePara2("@_p"+paramIndex, tagPattern.ToString()));
                        if (!formatEnable)
                            return whereSTR + " and a" + categoryId + ".tagSET like @_p"+paramIndex+"" ;

                        result = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + categoryId + ".tagSET like @_p"+paramIndex+" ");
                        break;
                    }
                  
            }
            // Holds the rewritten template, the unchanged template when no token carried findex,
            // or an empty string when no branch set it.
            return result;
        
        }

        /// <summary>
        /// Formats one value for the four-argument sqlReplace. Text that parses as a decimal under
        /// NumberStyles.Float and the invariant culture is returned as written, so 12.5, -3 and 1e3
        /// stay bare and a leading or trailing space is kept. Anything else is wrapped in single
        /// quotes with inner quotes doubled: O'Neil becomes 'O''Neil'. A null s fails the parse and
        /// then throws NullReferenceException at Replace.
        /// </summary>
        private static string SqlValue(string s)
        {
            decimal n;
            // The invariant culture fixes '.' as the decimal separator, so 1,5 does not parse and
            // is quoted. Without AllowThousands, 1,000 is quoted as well.
            if (decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out n))
                return s;
            return "'" + s.Replace("'", "''") + "'";
        }

        private static string SqlValueList(string s)
        {
            // Splits on every comma and formats each piece with SqlValue on its own, so 3,x,O'Neil
            // becomes 3,'x','O''Neil'. Numbers and text can be mixed in one list.
            return string.Join(",", s.Split(',').Select(x => SqlValue(x)));
        }

        public static string getDate()
        {
             // Takes DateTime.Now, which is local time, formats it as a short date in the current
             // thread culture and deletes every non-digit. The order and padding of the digits
             // therefore follow the culture: a yyyy/M/d pattern gives the year followed by an
             // unpadded month and day, so the length varies across the year.
             return   Regex.Replace(DateTime.Now.ToShortDateString(), @"\D", "");
        }
    }
}
