/*
 * Turns saved search conditions into SQL. It finds each placeholder of the form [n] {findex} in a
 * WHERE template and replaces it with a comparison chosen by the condition's pTypeId and operation
 * code. When formatEnable is false it appends the comparison to the string with " and " or " or "
 * instead. Most builders add SqlParameter objects named @_p plus a running counter to a list the
 * caller owns; the list and the counter are passed by ref, so the caller must run the built text
 * with that same list. The static sqlReplace writes values into the text through sqlValue instead
 * of using parameters. The class also holds regex checks for condition expressions, a
 * serialization-based deep copy and a digits-only date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using System.Globalization;
using CyvaVel.Core;
using CyvaVel.WcfCommon.DTO;



namespace MIDALOR.COM.BIZHelper
{
    /// <summary>
    /// Holds no fields, so the instance methods behave the same on any instance and the static
    /// members need none. The static sqlReplace3 builds its parameters with the same MakePara
    /// helpers as the instance builders.
    /// </summary>
    public class common
    {
        /// <summary>
        /// 对象拷贝
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T DeepClone<T>(T obj)
        {
            // Copies obj by serializing it with BinaryFormatter into memory and reading it back.
            // The result is a separate object graph in which references that were shared inside
            // the original stay shared. Every type reached from obj must be marked serializable,
            // or Serialize throws a SerializationException.
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Serialize(ms, obj);
                // Rewinds the stream after writing, because Deserialize reads from the current
                // position, which would otherwise be the end of the data.
                ms.Position = 0;
                // The object read back has the same runtime type that was written, so the cast to
                // T holds.
                return (T)formatter.Deserialize(ms);
            }
        }
        #region 创建参数函数
        /// <summary>
        /// 创建bool参数
        /// </summary>
        /// <param name="name"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static SqlParameter MakeParaBool(string name, object val)
        {
            // Every MakePara helper calls the full SqlParameter constructor the same way: input
            // direction, nullable flag set, precision and scale 0, no source column and the
            // current row version. Only the name, SQL type, size and value differ. A null val
            // becomes DBNull.Value, because SqlClient treats a parameter whose Value is null as
            // not supplied and the command fails, while DBNull sends SQL NULL. This one is a Bit
            // parameter of size 1.
            return new SqlParameter(name,
                        System.Data.SqlDbType.Bit,
                        1,
                        System.Data.ParameterDirection.Input,
                        true,
                        0,
                        0,
                        string.Empty,
                        System.Data.DataRowVersion.Current,
                        val ?? DBNull.Value);
        }
        /// <summary>
        /// 创建短字符串参数
        /// </summary>
        /// <param name="name"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static SqlParameter MakePara2(string name,object val)
        {
            // NVarChar with size 255. For input parameters SqlClient sends at most Size
            // characters, so a longer value, such as a long LIKE or regex pattern built in
            // sqlReplace2, is cut to 255 characters rather than rejected.
            return new SqlParameter(name,
                        System.Data.SqlDbType.NVarChar,
                        255,
                        System.Data.ParameterDirection.Input,
                        true,
                        0,
                        0,
                        string.Empty,
                        System.Data.DataRowVersion.Current,
                        val ?? DBNull.Value);
        }
        /// <summary>
        /// 创建Int参数
        /// </summary>
        /// <param name="name"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static SqlParameter MakeParaInt(string name, object val)
        {
            // The size 32 has no effect for the fixed-length Int type. Callers pass both boxed
            // values and strings, such as single items split from a comma list. SqlClient converts
            // the value when the command executes, so text that is not a valid integer makes the
            // execution throw, not this call.
            return new SqlParameter(name,
                       System.Data.SqlDbType.Int,
                       32,
                       System.Data.ParameterDirection.Input,
                       true,
                       0,
                       0,
                       string.Empty,
                       System.Data.DataRowVersion.Current,
                       val ?? DBNull.Value);
        }
        /// <summary>
        /// 创建Decimal参数
        /// </summary>
        /// <param name="name"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static SqlParameter MakeParaDecimal(string name, object val)
        {
            // Decimal parameter. As with the Int helper, a string val1 from a search condition is
            // converted only when the command executes, and non-numeric text fails at that point.
            return new SqlParameter(name,
                       System.Data.SqlDbType.Decimal,
                       32,
                       System.Data.ParameterDirection.Input,
                       true,
                       0,
                       0,
                       string.Empty,
                       System.Data.DataRowVersion.Current,
                       val ?? DBNull.Value);
        }
        /// <summary>
        /// 创建DateTime参数
        /// </summary>
        /// <param name="name"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static SqlParameter MakeParaDateTime(string name, object val)
        {
            // DateTime parameter with the type's fixed 8-byte size. A text value is converted when
            // the command runs, so text that cannot be read as a date fails then rather than here.
            return new SqlParameter(name,
                       SqlDbType.DateTime,
                       8,
                       ParameterDirection.Input,
                       true,
                       0,
                       0,
                       string.Empty,
                       DataRowVersion.Current,
                       val ?? DBNull.Value);
        }
        /// <summary>
        /// 创建Guid参数
        /// </summary>
        /// <param name="name"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static SqlParameter MakeParaGuid(string name, object val)
        {
            // UniqueIdentifier parameter. Callers pass either a Guid built from the condition text
            // or, in the list branch of sqlReplace2, the raw text item, which SqlClient converts
            // at execution.
            return new SqlParameter(name,
                       SqlDbType.UniqueIdentifier,
                       32,
                       ParameterDirection.Input,
                       true,
                       0,
                       0,
                       string.Empty,
                       DataRowVersion.Current,
                       val ?? DBNull.Value);
        }
        #endregion
        #region 搜索条件正则验证
        /// <summary>
        /// 由基本库-【搜索规则组】-【规则】-【查询条件】-【其他条件】来构造
        /// 正则表达式只判断关系组： { } [ ] ( )  and or \d （数字） （空格）
        /// 其他以文本形式操作
        /// 
        /// 这个还是无法判断数字的逻辑长度是否正确，所以需要在前台严格的进行规则创建，在基本库中不要让出异常数据
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public bool CheckForValid(string s)
        {
            // Accepts a condition expression only if it is built entirely from the tokens { } [ ]
            // ( ), the words and/or in any letter case, digits and white space, in any order and
            // count. For example "[1] {1} and ([2] {2} or [3] {3})" passes. "[1] {1} xor [2] {2}"
            // fails because x is not an allowed token. Token order and bracket balance are not
            // tested.
            Regex reg = new Regex(@"^(\{|\}|\[|\]|\(|\)|and|or|\d|\s)+$", RegexOptions.IgnoreCase);
            // The pattern needs at least one token, so an empty string returns false. A null
            // string makes IsMatch throw ArgumentNullException.
            return reg.IsMatch(s);
        }
        #endregion
        #region 为qualitySln常见联合查询产生的
        /// <summary>
        /// Checks a computed-column expression in two steps. First every field reference of the
        /// form [eName] for the given patterns is removed. The rest must then consist only of
        /// whitelisted aggregates, arithmetic, numbers, case-expression keywords, quotes, commas
        /// and a&lt;digits&gt;.data references.
        /// </summary>
        public bool CheckForValidLinq(string s,List<CooItemPatternDTO> listpats)
        {
            // With no patterns the alternation built below would be "()", which matches the empty
            // string everywhere. The method returns false at once instead, so no expression is
            // valid for an empty list. A null list throws at Count.
            if (listpats.Count==0)
            {
                return false;
            }

            string fieldPattern = string.Empty;
            foreach (var item in listpats)
            {
                // Adds one alternative per pattern with escaped square brackets. For eNames qty
                // and price the string becomes "\[qty\]|\[price\]|". The eName text goes in
                // unescaped, so any regex metacharacter inside a name keeps its regex meaning.
                fieldPattern +="\\["+item.eName+"\\]|";
            }
            // Trims the trailing | left by the loop and wraps the alternatives in a group, giving
            // "(\[qty\]|\[price\])" for the example above.
            fieldPattern="("+fieldPattern.Trim(new char[]{'|'})+")";
            // Deletes every listed field reference, so "sum([qty])*2" becomes "sum()*2" before the
            // whitelist test. A bracketed name that is not among the patterns stays in the text
            // and then fails, because [ and ] are not in the whitelist.
            string remainder = Regex.Replace(s, fieldPattern, "");

            // The whitelist is case-insensitive and its tokens repeat freely, so "sum()*2" passes
            // as sum, (, ), * and the number 2. A column reference like a12.data passes as one
            // token. Letters that do not form one of the listed words make the match fail.
            Regex reg = new Regex(@"^(sum|avg|max|min|\/|\*|\+|-|,|\(|\)|a\d+\.data|\s|\d+(\.\d+)?|case|when|in|then|else|end|as|')+$", RegexOptions.IgnoreCase);
            // A failed match returns false. This includes the case where the expression held
            // nothing but field references: "[qty]" is reduced to an empty string, and the +
            // quantifier needs at least one token.
            if (!reg.IsMatch(remainder)) {
                return false;
            
            }
            return true;

        }
        #endregion
        #region sql语句模式替换

        /// <summary>
        /// 用于替换搜索条件
        /// 适用其它基础分类的标签搜索
        /// </summary>
        /// <param name="whereSTR"></param>
        /// <param name="sc"></param>
        /// <param name="rep"></param>
        /// <returns></returns>
        public static string sqlReplace(string whereSTR, SearchCondition sc, string rep,bool formatEnable)
        {
            // Static variant that writes values straight into the SQL text instead of adding
            // parameters. rep is the column or condition expression supplied by the caller, and
            // sc.findex picks the placeholder. With formatEnable true, every match of "[digits]
            // {findex}" is replaced by the built condition. With it false, the condition is
            // appended to whereSTR after " and " and the method returns at once. Example: whereSTR
            // "[1] {1} and [2] {2}", findex 2, pTypeId 3, operation 3, val1 "10" and rep
            // "t.amount" give "[1] {1} and t.amount > 10".
            var sql = string.Empty;
            // A pTypeId with no case below leaves sql empty, so the method returns an empty string
            // rather than whereSTR.
            switch (sc.pTypeId)
            {
                //bool
                case 1:
                    // In append mode the bool branch ignores the operation and always requires rep
                    // to equal 1.
                    if (!formatEnable)
                    {
                        // whereSTR is not searched in append mode, so any placeholder it holds
                        // stays in the result unchanged.
                        return whereSTR + " and " + rep + " =  1";
                    }
                    switch (sc.operation)
                    {
                        case 1:
                            // sc.findex is placed into the pattern as plain text. For findex 2 the
                            // pattern matches "[7] {2}" and "[7]   {2}" but not "[7]{2}", since at
                            // least one white space is required, and not "[7] {12}". Regex.Replace
                            // replaces every match, so a placeholder repeated in the template is
                            // filled each time.
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep + "= 1"); break;
                        case 4:
                            // Operation 4 turns into rep < 1, so for a 0/1 flag it selects the
                            // rows where the flag is 0.
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep + "< 1"); break;
                        default:
                            // Any code other than 1 or 4 turns the placeholder into 1=1. That
                            // condition is always true and keeps the surrounding and/or expression
                            // valid.
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1"); break;
                    }
                    break;
                //分类，MutilTag，
                case 2:
                // Types 2 and 12 share the bool logic, except that operation 5 also counts as a
                // match, like operation 1.
                case 12:
                    if (!formatEnable)
                    {
                        return whereSTR + " and " + rep + " = 1 ";
                    }
                    switch (sc.operation)
                    {
                        case 1:
                        case 5: sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep + "= 1"); break;
                        case 4: sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep + "< 1"); break;
                        default: sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1"); break;
                    }
                    break;
                //原有属性部分用户，UserGroup
                case 5:
                // Types 5 and 7 treat operations 1 and 6 as a match. Every other code, including
                // 4, turns into 1=1.
                case 7:
                    if (!formatEnable)
                    {
                        return whereSTR + " and " + rep + " = 1 ";
                    }
                    switch (sc.operation)
                    {
                        case 1:
                        case 6: sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep + "= 1"); break;
                        default: sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1"); break;
                    }
                    break;
                //Int，decimal，datetime，objectIndex
                case 3:
                case 4:
                case 6:
                case 16:
                    // Numeric-like types render val1 through sqlValue. Valid numbers stay bare and
                    // everything else is quoted, so "10" arrives as 10 while a date text arrives
                    // as a quoted string literal.
                    switch (sc.operation)
                    {
                        case 1:
                            if (!formatEnable)
                            {
                                // Append mode, for example val1 "10" with rep "t.amount", appends
                                // " and t.amount =   10".
                                return whereSTR + " and " + rep + " =   " + sqlValue(sc.val1);
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep + "= " + sqlValue(sc.val1)); break;
                        case 2:
                            if (!formatEnable)
                            {
                                return whereSTR + " and " + rep + " <   " + sqlValue(sc.val1);
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep + " < " + sqlValue(sc.val1)); break;
                        case 3:
                            if (!formatEnable)
                            {
                                return whereSTR + " and " + rep + " >   " + sqlValue(sc.val1);
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep + " > " + sqlValue(sc.val1)); break;
                        // In this method code 7 produces <= and code 8 produces >=.
                        case 7:
                            if (!formatEnable)
                            {
                                return whereSTR + " and " + rep + " <=   " + sqlValue(sc.val1);
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep + " <= " + sqlValue(sc.val1)); break;
                        case 8:
                            if (!formatEnable)
                            {
                                return whereSTR + " and " + rep + " >=   " + sqlValue(sc.val1);
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep + " >= " + sqlValue(sc.val1)); break;
                        // Operation 5 builds an in-list through sqlValueList. For example, val1
                        // "1,2,3" gives "rep in (1,2,3)" and "1,x" gives "rep in (1,'x')".
                        case 5:
                            if (!formatEnable)
                            {
                                // Append mode returns the in-list for every type in this group and
                                // any val1, without the type and value check used below.
                                return whereSTR + " and " + rep + " in  (" + sqlValueList(sc.val1) + ")";
                            }
                            // In replace mode the list is used only for type 16, and only when
                            // val1 contains a comma or passes IsInt. Other types or values turn
                            // the placeholder into 1=1.
                            if ((sc.val1.ToString().Contains(",") || sc.val1.ToString().IsInt()) && sc.pTypeId == 16)
                            {
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep + " in (" + sqlValueList(sc.val1) + ")"); break;
                            }
                            else
                            {
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1"); break;
                            }
                        default:
                            // Operation codes without a branch here, such as 4 or 0, become 1=1.
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1"); break;
                    }
                    break;
                //MultiUser,fileType
                case 19:
                case 20:
                    if (!formatEnable)
                    {
                        return whereSTR + " and " + rep + " = 1 ";
                    }
                    sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep + "= 1"); break;
                //flowIndex，index
                case 13:
                case 18:
                    if (!formatEnable)
                    {
                        return whereSTR + " and " + rep;
                    }
                    sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep);
                    break;
                // Type 17 always tests rep for equality with val1 rendered by sqlValue, whatever
                // the operation code.
                case 17:
                    if (!formatEnable)
                    {
                        return whereSTR + " and " + rep + " = " + sqlValue(sc.val1);
                    }
                    sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", rep + " = " + sqlValue(sc.val1));
                    break;
            }
            return sql;
        }
        /// <summary>
        /// 基础分类模式使用
        /// 用于替换搜索条件
        /// </summary>
        /// <param name="whereSTR"></param>
        /// <param name="sc"></param>
        /// <param name="rep"></param>
        /// <returns></returns>
        public static string sqlReplace3(string whereSTR, SearchCondition sc, CooItemPatternDTO pat, int k, bool formatEnable, ref List<SqlParameter> parameters,ref int u)
        {
            // Builds conditions against the category table alias CyvaVel_<categoryId>, where each
            // field is the column c<patternId>; categoryId 8 and patternId 3 address CyvaVel_8.c3.
            // Values travel as parameters named @_p<u> added to the caller's list. Single-value
            // branches use @_p<u> without changing u, so the caller has to advance u before the
            // next condition. List branches add one parameter per item and leave u one past the
            // last name used. Codes 11 to 18 mirror 1 to 8 but join with " or " in append mode; in
            // replace mode they give the same text as 1 to 8, because the template supplies the
            // connector.
            var catId = pat.categoryId.ToString();
            var sql = string.Empty;
            var paramNames = string.Empty;
            // A pTypeId with no case below leaves sql empty, and the method returns an empty string.
            switch (sc.pTypeId)
            {
                //bool
                case 1:
                    // The bool value travels as a Bit parameter named @_p<u>, added before the
                    // operation is examined.
                    parameters.Add(common.MakeParaBool("@_p" + u, sc.val1));
                    // Append mode wraps the column in ISNULL(...,0), so a row with no stored value
                    // counts as 0. With @_p = 1, operation 4 keeps such rows and the default
                    // equality drops them. Operation 14 is the or-joined form of 4.
                    if (!formatEnable)
                    {
                        switch (sc.operation)
                        {
                            case 4:
                                return whereSTR + " and  ISNULL(CyvaVel_" + catId + ".c" + sc.patternId + ",0) <>  @_p" + u + " ";
                            case 14:
                                return whereSTR + " or  ISNULL(CyvaVel_" + catId + ".c" + sc.patternId + ",0) <>  @_p" + u + " ";
                            default:
                                return whereSTR + " and   ISNULL(CyvaVel_" + catId + ".c" + sc.patternId + ",0) = @_p" + u + " ";
                        }
                    }
                    // Replace mode compares the raw column, so a NULL value satisfies neither =
                    // nor <>. Only operations 1 and 4 produce a comparison.
                    switch (sc.operation)
                    {
                        case 1:
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " = @_p" + u + " "); break;
                        case 4:
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " <> @_p" + u + " "); break;
                        default:
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1"); break;

                    }
                    break;
                //是否为公共查询
                case 21:
                    // Public-query flag. isPublicValue becomes 1 only when val1's text is "true" in any
                    // letter case; anything else, such as "1" or "yes", gives 0.
                    var isPublicValue = 0;
                    if (sc.val1.ToString().ToLower() == "true")
                    {
                        isPublicValue = 1;
                    }
                    // Append mode does not use isPublicValue. Operation 4 selects rows whose isPublic is
                    // not 1, treating NULL as 0, and every other operation selects isPublic = 1.
                    if (!formatEnable)
                    {
                        if (sc.operation == 4)
                        {
                            return whereSTR + " and  isnull(CyvaVel_" + catId + ".isPublic,0) <> 1 ";
                        }
                        else
                        {
                            return whereSTR + " and  CyvaVel_" + catId + ".isPublic = 1 ";
                        }
                    }
                    // Replace mode writes isPublicValue into the SQL as a literal 0 or 1 and ignores the
                    // operation code.
                    sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".isPublic = " + isPublicValue); break;
                //分类，分组
                case 2:
                case 3:
                    // Adds the single Int parameter only when val1 passes IsInt and the operation
                    // is not a list form (5, 9 or 15). The list branches name their own parameters
                    // from the same u, and @_p<u> would otherwise appear twice.
                    if (sc.val1.ToString().IsInt() && sc.operation != 5 && sc.operation != 9 && sc.operation != 15)
                    {
                        parameters.Add(common.MakeParaInt("@_p" + u, sc.val1));
                    }
                    switch (sc.operation)
                    {
                        // Operation 0 is a null test: appended with " and " in append mode, put in
                        // place of the placeholder in replace mode.
                        case 0:
                            if (!formatEnable)
                            {
                                return whereSTR + " and CyvaVel_" + catId + ".c" + sc.patternId + "  is null ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + "  is null "); break;
                        case 1:
                            if (!formatEnable)
                            {
                                // Append mode ends here with " and CyvaVel_<cat>.c<pattern>  =
                                // @_p<u> ".
                                return whereSTR + " and CyvaVel_" + catId + ".c" + sc.patternId + "  = @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + "  = @_p" + u + " "); break;
                        case 2:
                            if (!formatEnable)
                            {
                                return whereSTR + " and CyvaVel_" + catId + ".c" + sc.patternId + " < @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " < @_p" + u + " "); break;

                        case 3:
                            if (!formatEnable)
                            {
                                return whereSTR + " and CyvaVel_" + catId + ".c" + sc.patternId + " > @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " > @_p" + u + " "); break;

                        case 4:
                            if (!formatEnable)
                            {
                                return whereSTR + " and CyvaVel_" + catId + ".c" + sc.patternId + " <> @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " <> @_p" + u + " "); break;

                        case 7:
                            if (!formatEnable)
                            {
                                return whereSTR + " and CyvaVel_" + catId + ".c" + sc.patternId + " >= @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " >= @_p" + u + " "); break;
                        case 8:
                            if (!formatEnable)
                            {
                                return whereSTR + " and  CyvaVel_" + catId + ".c" + sc.patternId + " <= @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " <= @_p" + u + " "); break;
                        case 5:
                            // Operation 5 splits val1 on commas and gives each item its own Int
                            // parameter. With val1 "3,7" and u 4 it adds @_p4 = 3 and @_p5 = 7 and
                            // builds " @_p4, @_p5,". The trailing comma is trimmed and u is left
                            // at 6, producing an in-list of both names.
                            var listItems = sc.val1.ToString().Split(',');
                            paramNames = string.Empty;
                            foreach (var item in listItems)
                            {
                                parameters.Add(common.MakeParaInt("@_p" + u, item));
                                paramNames += " @_p" + u + ",";
                                u++;
                            }
                            if (!formatEnable)
                            {
                                // Trim(',') removes only the trailing comma, because the built
                                // string starts with a space.
                                return whereSTR + " and  CyvaVel_" + catId + ".c" + sc.patternId + "  in  (" + paramNames.Trim(',') + ")";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + "  in (" + paramNames.Trim(',') + ")"); break;
                        // Operations 11 to 18 repeat 1 to 8 with " or " as the append-mode
                        // connector.
                        case 11:
                            // 将等于 反应为or ={val}
                            if (!formatEnable)
                            {
                                return whereSTR + " or CyvaVel_" + catId + ".c" + sc.patternId + "  = @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + "  = @_p" + u + " "); break;

                        case 12:
                            if (!formatEnable)
                            {
                                return whereSTR + " or CyvaVel_" + catId + ".c" + sc.patternId + " < @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " < @_p" + u + " "); break;

                        case 13:
                            if (!formatEnable)
                            {
                                return whereSTR + " or CyvaVel_" + catId + ".c" + sc.patternId + " > @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " > @_p" + u + " "); break;

                        case 14:
                            if (!formatEnable)
                            {
                                return whereSTR + " or CyvaVel_" + catId + ".c" + sc.patternId + " <> @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " <> @_p" + u + " "); break;

                        case 17:
                            if (!formatEnable)
                            {
                                return whereSTR + " or CyvaVel_" + catId + ".c" + sc.patternId + " >= @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " >= @_p" + u + " "); break;
                        case 18:
                            if (!formatEnable)
                            {
                                return whereSTR + " or  CyvaVel_" + catId + ".c" + sc.patternId + " <= @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " <= @_p" + u + " "); break;
                        case 15:
                            // Operation 15 builds the same numbered Int list as 5, joined with "
                            // or " in append mode.
                            var orListItems = sc.val1.ToString().Split(',');
                            paramNames = string.Empty;
                            foreach (var item in orListItems)
                            {
                                parameters.Add(common.MakeParaInt("@_p" + u, item));
                                paramNames += " @_p" + u + ",";
                                u++;
                            }
                            if (!formatEnable)
                            {
                                return whereSTR + " or  CyvaVel_" + catId + ".c" + sc.patternId + "  in  (" + paramNames.Trim(',') + ")";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + "  in (" + paramNames.Trim(',') + ")"); break;
                        // Codes without a branch, such as 6, turn the placeholder into 1=1.
                        default:
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1"); break;
                    }
                    break;
                //Decimal
                case 4:
                case 6:
                    // Type 4 binds val1 as Decimal and type 6 as DateTime. Both share the
                    // comparison switch below and the single name @_p<u>.
                    if (sc.pTypeId == 4)
                    {
                        parameters.Add(common.MakeParaDecimal("@_p" + u, sc.val1));
                    }
                    else
                    {
                        parameters.Add(common.MakeParaDateTime("@_p" + u, sc.val1));
                    }
                    switch (sc.operation)
                    {   
                        case 0:
                            // Operation 0 is a null test in both modes, like the category branch.
                            if (!formatEnable)
                            {
                                return whereSTR + " and CyvaVel_" + catId + ".c" + sc.patternId + "  is null ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + "  is null "); break;
                        case 1:
                            if (!formatEnable)
                            {
                                return whereSTR + " and CyvaVel_" + catId + ".c" + sc.patternId + "  = @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + "  = @_p" + u + " "); break;
                        case 2:
                            if (!formatEnable)
                            {
                                return whereSTR + " and CyvaVel_" + catId + ".c" + sc.patternId + " < @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " < @_p" + u + " "); break;
                        case 3:
                            if (!formatEnable)
                            {
                                return whereSTR + " and CyvaVel_" + catId + ".c" + sc.patternId + " > @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " > @_p" + u + " "); break;
                        case 4:
                            if (!formatEnable)
                            {
                                return whereSTR + " and CyvaVel_" + catId + ".c" + sc.patternId + " <> @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " <> @_p" + u + " "); break;
                        case 7:
                            if (!formatEnable)
                            {
                                return whereSTR + " and CyvaVel_" + catId + ".c" + sc.patternId + " >= @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " >= @_p" + u + " "); break;
                        case 8:
                            if (!formatEnable)
                            {
                                return whereSTR + " and  CyvaVel_" + catId + ".c" + sc.patternId + " <= @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " <= @_p" + u + " "); break;
                        case 11:
                            // 将等于 反应为or ={val}
                            if (!formatEnable)
                            {
                                return whereSTR + " or CyvaVel_" + catId + ".c" + sc.patternId + "  = @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + "  = @_p" + u + " "); break;

                        case 12:
                            if (!formatEnable)
                            {
                                return whereSTR + " or CyvaVel_" + catId + ".c" + sc.patternId + " < @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " < @_p" + u + " "); break;

                        case 13:
                            if (!formatEnable)
                            {
                                return whereSTR + " or CyvaVel_" + catId + ".c" + sc.patternId + " > @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " > @_p" + u + " "); break;

                        case 14:
                            if (!formatEnable)
                            {
                                return whereSTR + " or CyvaVel_" + catId + ".c" + sc.patternId + " <> @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " <> @_p" + u + " "); break;

                        case 17:
                            if (!formatEnable)
                            {
                                return whereSTR + " or CyvaVel_" + catId + ".c" + sc.patternId + " >= @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " >= @_p" + u + " "); break;
                        case 18:
                            if (!formatEnable)
                            {
                                return whereSTR + " or  CyvaVel_" + catId + ".c" + sc.patternId + " <= @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " <= @_p" + u + " "); break;
                        default:
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1"); break;
                    }
                    break;
                //用户搜索
                case 12://搜索条件本身放到用户guid中，然后右连接该用户表，比对guid就OK了
                    // User fields bind val1 as a Guid only when it passes IsGuid and the operation
                    // is not a list form (5 or 15), whose branches name their own parameters from
                    // the same u. new Guid throws FormatException on text it cannot parse, and this
                    // applies to every item in the list branches below.
                    if (sc.val1.ToString().IsGuid() && sc.operation != 5 && sc.operation != 15)
                    {
                        parameters.Add(common.MakeParaGuid("@_p" + u, new Guid(sc.val1.ToString())));
                    }
                    switch (sc.operation)
                    {
                        case 1:
                            if (!formatEnable)
                            {
                                return whereSTR + " and CyvaVel_" + catId + ".c" + sc.patternId + "  = @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + "  = @_p" + u + " "); break;
                        case 4:
                            if (!formatEnable)
                            {
                                return whereSTR + " and CyvaVel_" + catId + ".c" + sc.patternId + " <> @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " <> @_p" + u + " "); break;
                        case 5:
                            // Operation 5 converts each comma-separated item with new Guid, so one
                            // malformed item throws before any SQL is returned. Two good items
                            // give @_p<u> and @_p<u+1>, and u grows by 2.
                            var listItems = sc.val1.ToString().Split(',');
                            paramNames = string.Empty;
                            foreach (var item in listItems)
                            {
                                parameters.Add(common.MakeParaGuid("@_p" + u, new Guid(item)));
                                paramNames += " @_p" + u + ",";
                                u++;
                            }
                            if (!formatEnable)
                            {
                                return whereSTR + " and  CyvaVel_" + catId + ".c" + sc.patternId + "  in  (" + paramNames.Trim(',') + ")";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + "  in (" + paramNames.Trim(',') + ")"); break;
                        case 11:
                            // 将等于 反应为or ={val}
                            if (!formatEnable)
                            {
                                return whereSTR + " or CyvaVel_" + catId + ".c" + sc.patternId + "  = @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + "  = @_p" + u + " "); break;

                        case 14:
                            if (!formatEnable)
                            {
                                return whereSTR + " or CyvaVel_" + catId + ".c" + sc.patternId + " <> @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " <> @_p" + u + " "); break;

                        case 15:
                            // Operation 15 builds the same Guid list as 5, joined with " or " in
                            // append mode.
                            var orListItems = sc.val1.ToString().Split(',');
                            paramNames = string.Empty;
                            foreach (var item in orListItems)
                            {
                                parameters.Add(common.MakeParaGuid("@_p" + u, new Guid(item)));
                                paramNames += " @_p" + u + ",";
                                u++;
                            }
                            if (!formatEnable)
                            {
                                return whereSTR + " or  CyvaVel_" + catId + ".c" + sc.patternId + "  in  (" + paramNames.Trim(',') + ")";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + "  in (" + paramNames.Trim(',') + ")"); break;
                        default:
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1"); break;
                    }
                    break;
                //String
                case 5:
                case 7:
                    // String fields add their parameter inside each case because the value
                    // differs: plain val1 for equality (1 and 11), and val1 wrapped in % for the
                    // contains match (6 and 16). Other codes add no parameter and become 1=1.
                    switch (sc.operation)
                    {
                        case 1:
                            parameters.Add(common.MakePara2("@_p" + u, sc.val1));
                            if (!formatEnable)
                            {
                                return whereSTR + " and CyvaVel_" + catId + ".c" + sc.patternId + " = @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " = @_p" + u + "  "); break;
                        case 6:
                            // For val1 "abc" the parameter is "%abc%". Any % or _ inside val1 is
                            // not escaped and acts as a LIKE wildcard.
                            parameters.Add(common.MakePara2("@_p" + u, "%" + sc.val1 + "%"));
                            if (!formatEnable)
                            {
                                return whereSTR + " and CyvaVel_" + catId + ".c" + sc.patternId + " like @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " like @_p" + u + "  "); break;
                        case 11:
                            parameters.Add(common.MakePara2("@_p" + u, sc.val1));
                            if (!formatEnable)
                            {
                                return whereSTR + " or CyvaVel_" + catId + ".c" + sc.patternId + " = @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " = @_p" + u + "  "); break;
                        case 16:
                            parameters.Add(common.MakePara2("@_p" + u, "%" + sc.val1 + "%"));
                            if (!formatEnable)
                            {
                                return whereSTR + " or CyvaVel_" + catId + ".c" + sc.patternId + " like @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".c" + sc.patternId + " like @_p" + u + "  "); break;
                        default:
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1"); break;
                    }

                    break;
                //分类数组，标签数组
                case 13:
                case 16:
                    // Type 13 filters the column c<patternId>; type 16 filters the table's own ID
                    // column instead.
                    var columnStr = "c" + sc.patternId;
                    if (sc.pTypeId == 16)
                    {
                        columnStr = "ID";
                    }
                    // A single integer uses one Int parameter. For operations 5 and 15 the in-list
                    // then holds just that one parameter.
                    if (sc.val1.ToString().IsInt())
                    {
                        parameters.Add(common.MakeParaInt("@_p" + u, sc.val1));
                        switch (sc.operation)
                        {
                            case 1:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and CyvaVel_" + catId + "." + columnStr + " =   @_p" + u;
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + "." + columnStr + " = @_p" + u); break;
                            case 2:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and CyvaVel_" + catId + "." + columnStr + " <   @_p" + u;
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + "." + columnStr + "  < @_p" + u); break;
                            case 3:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and CyvaVel_" + catId + "." + columnStr + " >   @_p" + u;
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + "." + columnStr + "  > @_p" + u); break;
                            case 4:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and CyvaVel_" + catId + "." + columnStr + " <>   @_p" + u;
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + "." + columnStr + "  <> @_p" + u); break;
                            case 7:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and  CyvaVel_" + catId + "." + columnStr + " >=   @_p" + u;
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + "." + columnStr + "  >= @_p" + u); break;
                            case 8:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and CyvaVel_" + catId + "." + columnStr + " <=   @_p" + u;
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + "." + columnStr + "  <= @_p" + u); break;
                            case 5:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and CyvaVel_" + catId + "." + columnStr + " in (@_p" + u + ")";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + "." + columnStr + " in (@_p" + u + ") "); break;
                            case 11:
                                if (!formatEnable)
                                {
                                    return whereSTR + " or CyvaVel_" + catId + "." + columnStr + " =   @_p" + u;
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + "." + columnStr + " = @_p" + u); break;
                            case 12:
                                if (!formatEnable)
                                {
                                    return whereSTR + " or CyvaVel_" + catId + "." + columnStr + " <   @_p" + u;
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + "." + columnStr + "  < @_p" + u); break;
                            case 13:
                                if (!formatEnable)
                                {
                                    return whereSTR + " or CyvaVel_" + catId + "." + columnStr + " >   @_p" + u;
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + "." + columnStr + "  > @_p" + u); break;
                            case 14:
                                if (!formatEnable)
                                {
                                    return whereSTR + " or CyvaVel_" + catId + "." + columnStr + " <>   @_p" + u;
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + "." + columnStr + "  <> @_p" + u); break;
                            case 17:
                                if (!formatEnable)
                                {
                                    return whereSTR + " or  CyvaVel_" + catId + "." + columnStr + " >=   @_p" + u;
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + "." + columnStr + "  >= @_p" + u); break;
                            case 18:
                                if (!formatEnable)
                                {
                                    return whereSTR + " or CyvaVel_" + catId + "." + columnStr + " <=   @_p" + u;
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + "." + columnStr + "  <= @_p" + u); break;
                            case 15:
                                if (!formatEnable)
                                {
                                    return whereSTR + " or CyvaVel_" + catId + "." + columnStr + " in (@_p" + u + ")";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + "." + columnStr + " in (@_p" + u + ") "); break;
                            default:
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1"); break;
                        }
                    }
                    else if (sc.val1.ToString().IsSplitInt())
                    {
                        // A comma list of integers, as accepted by IsSplitInt, is used only by
                        // operation 5, and other operations become 1=1. When val1 passes neither
                        // check, no branch sets sql and the method returns an empty string.
                        if (sc.operation != 5)
                        {
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                        }
                        else
                        {
                            var listItems = sc.val1.ToString().Split(',');
                            paramNames = string.Empty;
                            foreach (var item in listItems)
                            {
                                // Each item becomes its own Int parameter and u advances once per
                                // item, as in the category list branch.
                                parameters.Add(common.MakeParaInt("@_p" + u, item));
                                paramNames += " @_p" + u + ",";
                                u++;
                            }
                            if (!formatEnable)
                            {
                                return whereSTR + " and CyvaVel_" + catId + "." + columnStr + " in  (" + paramNames.Trim(',') + ")";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + "." + columnStr + " in (" + paramNames.Trim(',') + ")");
                        }
                    }


                    break;
                //MultiUser,fileType
                case 17:
                case 19:
                case 20:
                    // Types 17, 19 and 20 turn a comma list into a regular expression of
                    // comma-wrapped alternatives: val1 "a,b" becomes ",a,|,b,". The operation code
                    // is ignored.
                    parameters.Add(common.MakePara2("@_p" + u, "," + sc.val1.ToString().Replace(",", ",|,") + ","));
                    if (!formatEnable)
                    {
                        // The column is wrapped in commas before ufn_RegExIsMatch is called. A
                        // stored "x,a,y" is tested as ",x,a,y,", so it contains ",a," even when a
                        // is the first or last item, while a stored "ab" does not match a.
                        return whereSTR + " and [dbo].[ufn_RegExIsMatch](','+ CyvaVel_" + catId + ".c" + sc.patternId + " +',' ,@_p" + u + ", 1)=1";
                    }
                    sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " [dbo].[ufn_RegExIsMatch](','+ CyvaVel_" + catId + ".c" + sc.patternId + " +',',@_p" + u + ", 1)=1 "); break;
               
                //flowIndex，index
                case 18:
                    // Type 18 filters the parentId column with one Int parameter and ignores the
                    // operation code.
                    parameters.Add(common.MakeParaInt("@_p" + u, sc.val1));
                    if (!formatEnable)
                    {
                        return whereSTR + " and  CyvaVel_" + catId + ".parentId = " + "@_p" + u;
                    }
                    sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + catId + ".parentId = " + "@_p" + u);
                    break;
            }
            return sql;
        }



        /// <summary>
        /// 针对任务使用
        /// </summary>
        /// <param name="whereSTR"></param>
        /// <param name="sc"></param>
        /// <param name="k"></param>
        /// <param name="formatEnable"></param>
        /// <param name="parameters"></param>
        /// <param name="u"></param>
        /// <returns></returns>
        public string sqlReplace(CooItemPatternDTO cpat, string whereSTR, SearchCondition sc, int k, bool formatEnable, ref List<SqlParameter> parameters, ref int u)
        {
            // Task variant. The filtered column is CyvaVel_<categoryId>.c<cpat.ID>, taken from the
            // pattern object rather than from sc.patternId. Codes 11 to 18 have no branches here
            // and fall to 1=1. Parameters and u follow the sqlReplace3 rules: single-value
            // branches reuse @_p<u> without advancing u, and list branches advance it once per
            // item.
            var sql = string.Empty;
            var paramNames = string.Empty;
            string patternColumn = "CyvaVel_" + cpat.categoryId + ".c" + cpat.ID;
            var paraName = string.Empty;
            var columnName = string.Empty;
            // A pTypeId with no case below leaves sql empty, and an empty string is returned.
            switch (sc.pTypeId)
            {
                //bool
                case 1:
                    // The bool value is bound as NVarChar text here, not Bit, and append mode
                    // always tests equality whatever the operation.
                    parameters.Add(common.MakePara2("@_p" + u, sc.val1));
                    if (!formatEnable)
                    {
                        return whereSTR + " and    " + patternColumn + " = @_p" + u + " ";
                    }
                    switch (sc.operation)
                    {
                        case 1:
                            // Replace mode supports equality (1) and inequality (4); anything else
                            // becomes 1=1.
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + patternColumn + " = @_p" + u + " "); break;
                        case 4:
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + patternColumn + " <> @_p" + u + " "); break;
                        default:
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1"); break;
                    }
                    break;
                //分类，MutilTag，
                case 2:
                case 3:
                    // As in sqlReplace3, the single Int parameter is skipped for operation 5,
                    // whose list branch names its own parameters from u.
                    if (sc.val1.ToString().IsInt() && sc.operation != 5)
                    {
                        parameters.Add(common.MakeParaInt("@_p" + u, sc.val1));
                    }
                    switch (sc.operation)
                    {
                        case 1:
                            if (!formatEnable)
                            {
                                return whereSTR + " and  " + patternColumn + "  = @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + patternColumn + "  = @_p" + u + " "); break;
                        case 2:
                            if (!formatEnable)
                            {
                                return whereSTR + " and " + patternColumn + " < @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + patternColumn + " < @_p" + u + " "); break;

                        case 3:
                            if (!formatEnable)
                            {
                                return whereSTR + " and " + patternColumn + " > @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + patternColumn + " > @_p" + u + " "); break;

                        case 4:
                            if (!formatEnable)
                            {
                                return whereSTR + " and " + patternColumn + " <> @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + patternColumn + " <> @_p" + u + " "); break;

                        case 7:
                            if (!formatEnable)
                            {
                                return whereSTR + " and " + patternColumn + " >= @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + patternColumn + " >= @_p" + u + " "); break;
                        case 8:
                            if (!formatEnable)
                            {
                                return whereSTR + " and  " + patternColumn + " <= @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + patternColumn + " <= @_p" + u + " "); break;
                        case 5:
                            // Splits val1 on commas into numbered Int parameters. For example,
                            // "3,7" with u 4 yields @_p4 and @_p5 and leaves u at 6.
                            var listItems = sc.val1.ToString().Split(',');
                            paramNames = string.Empty;
                            foreach (var item in listItems)
                            {
                                parameters.Add(common.MakeParaInt("@_p" + u, item));
                                paramNames += " @_p" + u + ",";
                                u++;
                            }
                            if (!formatEnable)
                            {
                                return whereSTR + " and  " + patternColumn + "  in  (" + paramNames.Trim(',') + ")";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + patternColumn + "  in (" + paramNames.Trim(',') + ")"); break;

                        default:
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1"); break;
                    }
                    break;
                //Int，decimal，datetime，objectIndex
                case 4:
                case 6:
                    // Type 4 is bound as Decimal and type 6 as DateTime. There is no null test for
                    // operation 0 here, so it falls to 1=1.
                    if (sc.pTypeId == 4)
                    {
                        parameters.Add(common.MakeParaDecimal("@_p" + u, sc.val1));
                    }
                    else
                    {
                        parameters.Add(common.MakeParaDateTime("@_p" + u, sc.val1));
                    }
                    switch (sc.operation)
                    {
                        case 1:
                            if (!formatEnable)
                            {
                                return whereSTR + " and  " + patternColumn + " = @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + patternColumn + " = @_p" + u + " "); break;
                        case 2:
                            if (!formatEnable)
                            {
                                return whereSTR + " and " + patternColumn + " < @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + patternColumn + " < @_p" + u + " "); break;
                        case 3:
                            if (!formatEnable)
                            {
                                return whereSTR + " and " + patternColumn + " > @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + patternColumn + " > @_p" + u + " "); break;
                        case 4:
                            if (!formatEnable)
                            {
                                return whereSTR + " and " + patternColumn + " <> @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + patternColumn + " <> @_p" + u + " "); break;
                        case 7:
                            if (!formatEnable)
                            {
                                return whereSTR + " and " + patternColumn + " >= @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + patternColumn + " >= @_p" + u + " "); break;
                        case 8:
                            if (!formatEnable)
                            {
                                return whereSTR + " and  " + patternColumn + " <= @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + patternColumn + " <= @_p" + u + " "); break;

                        default:
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1"); break;
                    }
                    break;
                //用户搜索
                case 12:
                    // Guid handling follows sqlReplace3, but only operations 1, 4 and 5 produce a
                    // comparison.
                    if (sc.val1.ToString().IsGuid() && sc.operation != 5)
                    {
                        parameters.Add(common.MakeParaGuid("@_p" + u, new Guid(sc.val1.ToString())));
                    }
                    switch (sc.operation)
                    {
                        case 1:
                            if (!formatEnable)
                            {
                                return whereSTR + " and  " + patternColumn + "  = @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + patternColumn + "  = @_p" + u + " "); break;
                        case 4:
                            if (!formatEnable)
                            {
                                return whereSTR + " and " + patternColumn + " <> @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + patternColumn + " <> @_p" + u + " "); break;
                        case 5:
                            // Each item is parsed with new Guid, so one malformed item throws
                            // FormatException.
                            var listItems = sc.val1.ToString().Split(',');
                            paramNames = string.Empty;
                            foreach (var item in listItems)
                            {
                                parameters.Add(common.MakeParaGuid("@_p" + u, new Guid(item)));
                                paramNames += " @_p" + u + ",";
                                u++;
                            }
                            if (!formatEnable)
                            {
                                return whereSTR + " and  " + patternColumn + "  in  (" + paramNames.Trim(',') + ")";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + patternColumn + "  in (" + paramNames.Trim(',') + ")"); break;
                        default:
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1"); break;
                    }
                    break;
                //String
                case 5:
                case 7:
                    // The %val1% parameter is added before the operation is checked, and both
                    // branches use LIKE. Operation 1 is therefore also a contains match here, not
                    // an exact equality.
                    parameters.Add(common.MakePara2("@_p" + u, "%" + sc.val1 + "%"));
                    switch (sc.operation)
                    {
                        case 1:

                            if (!formatEnable)
                            {
                                return whereSTR + " and " + patternColumn + " like @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + patternColumn + " like @_p" + u + " "); break;
                        case 6:
                            if (!formatEnable)
                            {
                                return whereSTR + " and " + patternColumn + " like @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + patternColumn + " like @_p" + u + " "); break;
                        default:
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1"); break;
                    }

                    break;
                //分类数组，标签数组
                case 13:
                case 16:
                    // paraName fixes @_p<u> before any list loop changes u. Type 16 switches the
                    // column to the category table's ID.
                    paraName = "@_p" + u;
                    columnName = patternColumn;
                    if (sc.pTypeId == 16)
                    {
                        columnName = "CyvaVel_" + cpat.categoryId + ".ID";
                    }
                    // A single integer binds one Int parameter under paraName. Operation 5 then
                    // gives an in-list holding only that one name.
                    if (sc.val1.ToString().IsInt())
                    {
                        parameters.Add(common.MakeParaInt(paraName, sc.val1));
                        switch (sc.operation)
                        {
                            case 1:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and " + columnName + " =   " + paraName;
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + columnName + " = " + paraName); break;
                            case 2:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and " + columnName + " <   " + paraName;
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + columnName + "  < " + paraName); break;
                            case 3:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and " + columnName + " >   " + paraName;
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + columnName + "  > " + paraName); break;
                            case 7:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and " + columnName + " >=   " + paraName;
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + columnName + "  >= " + paraName); break;
                            case 8:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and " + columnName + " <=   " + paraName;
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + columnName + "  <= " + paraName); break;
                            case 5:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and " + columnName + " in (" + paraName + ")";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + columnName + " in (" + paraName + ") "); break;
                            default:
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1"); break;
                        }
                    }
                    else if (sc.val1.ToString().IsSplitInt())
                    {
                        // Comma lists apply only to operation 5. If val1 is neither a single
                        // integer nor such a list, sql stays empty and an empty string is returned.
                        if (sc.operation != 5)
                        {
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                        }
                        else
                        {
                            var listItems = sc.val1.ToString().Split(',');
                            paramNames = string.Empty;
                            foreach (var item in listItems)
                            {
                                parameters.Add(common.MakeParaInt("@_p" + u, item));
                                paramNames += " @_p" + u + ",";
                                u++;
                            }
                            if (!formatEnable)
                            {
                                return whereSTR + " and " + columnName + " in  (" + paramNames.Trim(',') + ")";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + columnName + " in (" + paramNames.Trim(',') + ")");
                        }
                    }
                    break;
                //MultiUser,fileType
                case 17:
                case 19:
                case 20:
                    // Same comma-wrapped alternation as in sqlReplace3: "a,b" becomes ",a,|,b,",
                    // matched against the column wrapped in commas.
                    parameters.Add(common.MakePara2("@_p" + u, "," + sc.val1.ToString().Replace(",", ",|,") + ","));
                    if (!formatEnable)
                    {
                        return whereSTR + " and [dbo].[ufn_RegExIsMatch](','+ " + patternColumn + " +',' ,@_p" + u + ", 1)=1";
                    }
                    sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " [dbo].[ufn_RegExIsMatch](','+ " + patternColumn + " +',',@_p" + u + ", 1)=1 "); break;
               
                //flowIndex，index
                case 18:
                    // Type 18 compares parentId with one Int parameter and ignores the operation.
                    paraName = "@_p" + u;
                    parameters.Add(common.MakeParaInt(paraName, sc.val1));
                    if (!formatEnable)
                    {
                        return whereSTR + " and  CyvaVel_" + cpat.categoryId + ".parentId = " + paraName;
                    }
                    sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " CyvaVel_" + cpat.categoryId + ".parentId = " + paraName);
                    break;
            }
            return sql;
        }




        /// <summary>
        /// 有扩展属性
        /// 使用子查询列replace掉
        /// 要在前一步构造出基于分类id内联，列名为一下代码中的pname
        /// 这时内存中已经有sql文本的query框架，到后面添加搜索条件，通过一个replace列动态数组的方式，
        /// 将列替换为[+动态拼接的子查询+],后续再替换一下括号
        /// </summary>
        /// <param name="whereSTR"></param>
        /// <param name="sc"></param>
        /// <param name="k"></param>
        /// <param name="formatEnable"></param>
        /// <param name="parameters"></param>
        /// <param name="u"></param>
        /// <returns></returns>
        public string sqlReplace2(List<int> extColumns, Dictionary<int, string> dc, string whereSTR, SearchCondition sc, int c, bool formatEnable, ref List<SqlParameter> parameters, ref int u)
        {
            // Builds conditions for extended attributes read from a derived table aliased a<c>.
            // Attributes whose patternId is in extColumns have their own column, named by
            // dc[patternId]; a key missing from dc throws KeyNotFoundException. All other
            // attributes are stored as tagged text in aggregate columns such as boolSET, intSET,
            // floatSET, datetimeSET, userSET, stringSET, wikiSET, userGroupSET, statGroupSET and
            // tagSET, where each entry reads <patternId:value/>. Those are matched with LIKE or
            // with database regex functions. Parameter naming and u follow the sqlReplace3 rules.
            var sql = string.Empty;
            StringBuilder valuePattern = new StringBuilder();
            var paramNames = string.Empty;
            var paraName = string.Empty;
            var columnName = string.Empty;
            // A pTypeId with no case below leaves sql empty, and an empty string is returned.
            switch (sc.pTypeId)
            {
                //bool
                case 1:
                    valuePattern = new StringBuilder();
                    // For patternId 12 and val1 True the pattern is "%<12:True/>%", which finds
                    // that exact entry anywhere in boolSET. The value is written through its
                    // ToString, so a bool prints as True or False and must equal the stored entry
                    // text.
                    valuePattern.AppendFormat("%<{0}:{1}/>%", sc.patternId, sc.val1);
                    parameters.Add(common.MakePara2("@_p" + u, valuePattern.ToString()));
                    // Append mode always uses LIKE whatever the operation. Replace mode maps 4 to
                    // NOT LIKE and anything but 1 or 4 to 1=1.
                    if (!formatEnable)
                    {
                        return whereSTR + " and  a" + c + ".boolSET like @_p" + u + "";
                    }
                    switch (sc.operation)
                    {
                        case 1:
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + c + ".boolSET like @_p" + u + ""); break;
                        case 4:
                            // NOT LIKE keeps rows whose boolSET lacks the entry. A NULL boolSET is
                            // excluded, because NULL NOT LIKE yields unknown.
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + c + ".boolSET not like @_p" + u + ""); break;
                        default:
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1"); break;

                    }
                    break;
                //分类，MutilTag，
                case 2:
                case 3:
                    // Category fields with a dedicated column compare that column directly. The
                    // rest are searched inside a<c>.intSET.
                    if (extColumns.Contains(sc.patternId))
                    {
                        if (sc.val1.ToString().IsInt() && sc.operation != 5)
                        {
                            parameters.Add(common.MakeParaInt("@_p" + u, sc.val1));
                        }
                        switch (sc.operation)
                        {
                            case 1:
                                if (!formatEnable)
                                {
                                    // The column name comes from dc, so patternId must have an
                                    // entry there as well as in extColumns.
                                    return whereSTR + " and a" + c + "." + dc[sc.patternId] + "  = @_p" + u + " ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + c + "." + dc[sc.patternId] + "  = @_p" + u + " "); break;
                            case 2:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and a" + c + "." + dc[sc.patternId] + " < @_p" + u + " ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + c + "." + dc[sc.patternId] + " < @_p" + u + " "); break;

                            case 3:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and a" + c + "." + dc[sc.patternId] + " > @_p" + u + " ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + c + "." + dc[sc.patternId] + " > @_p" + u + " "); break;
                            case 4:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and a" + c + "." + dc[sc.patternId] + " <> @_p" + u + " ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + c + "." + dc[sc.patternId] + " <> @_p" + u + " "); break;
                            case 7:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and a" + c + "." + dc[sc.patternId] + " >= @_p" + u + " ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + c + "." + dc[sc.patternId] + " >= @_p" + u + " "); break;
                            case 8:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and  a" + c + "." + dc[sc.patternId] + " <= @_p" + u + " ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + c + "." + dc[sc.patternId] + " <= @_p" + u + " "); break;
                            case 5:
                                // The lambda below cannot capture the ref parameter u, which C#
                                // forbids, so its current value is copied to startIndex first. RemoveAll
                                // drops any parameter already named @_p<startIndex> before the loop reuses
                                // that name.
                                var startIndex = u;
                                parameters.RemoveAll(x => x.ParameterName == "@_p" + startIndex);
                                var listItems = sc.val1.ToString().Split(',');
                                paramNames = string.Empty;
                                foreach (var item in listItems)
                                {
                                    // Each list item becomes an Int parameter, and u ends one past
                                    // the last name. For example, "3,7" with u 4 leaves u at 6.
                                    parameters.Add(common.MakeParaInt("@_p" + u, item));
                                    paramNames += " @_p" + u + ",";
                                    u++;
                                }
                                if (!formatEnable)
                                {
                                    return whereSTR + " and  a" + c + "." + dc[sc.patternId] + "  in  (" + paramNames.Trim(',') + ")";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + c + "." + dc[sc.patternId] + "  in (" + paramNames.Trim(',') + ")"); break;

                            default:
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1"); break;
                        }
                    }
                    else
                    {
                        // In the tagged-text path val1 is first bound as NVarChar text. runIndex
                        // copies u for the lambdas below, for the same ref-capture reason as startIndex
                        // above.
                        parameters.Add(common.MakePara2("@_p" + u, sc.val1));
                        var runIndex = u;
                        switch (sc.operation)
                        {
                            case 1:
                                parameters.RemoveAll(x => x.ParameterName == "@_p" + runIndex);
                                // patternId 5 and val1 42 give "%<5:42/>%", the whole entry.
                                valuePattern.AppendFormat("<{0}:{1}/>", sc.patternId, sc.val1);
                                parameters.Add(common.MakePara2("@_p" + u, "%" + valuePattern.ToString() + "%"));

                                if (!formatEnable)
                                {
                                    return whereSTR + " and  a" + c + ".intSET  like @_p" + u + "  ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "  a" + c + ".intSET  like @_p" + u + "  "); break;

                            case 2:
                                if (!formatEnable)
                                {
                                    // The comparison pulls the number out of intSET with a
                                    // lookbehind pattern. For patternId 5 the SQL pattern is
                                    // '(?<=<5:)[\d\+-]+', which yields 42 from "<5:42/><6:7/>".
                                    // Convert(int, ...) then compares that number with @_p<u>.
                                    return whereSTR + " and   Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + c + ".intSET,'(?<=<" + sc.patternId + ":)[\\d\\+-]+')) < @_p" + u + " ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + c + ".intSET,'(?<=<" + sc.patternId + ":)[\\d\\+-]+') )< @_p" + u + " "); break;

                            case 3:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and   Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + c + ".intSET,'(?<=<" + sc.patternId + ":)[\\d\\+-]+')) > @_p" + u + " ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + c + ".intSET,'(?<=<" + sc.patternId + ":)[\\d\\+-]+')) > @_p" + u + " "); break;
                            case 4:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and   Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + c + ".intSET,'(?<=<" + sc.patternId + ":)[\\d\\+-]+')) <> @_p" + u + " ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + c + ".intSET,'(?<=<" + sc.patternId + ":)[\\d\\+-]+')) <> @_p" + u + " "); break;
                            case 7:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and   Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + c + ".intSET,'(?<=<" + sc.patternId + ":)[\\d\\+-]+')) >= @_p" + u + " ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + c + ".intSET,'(?<=<" + sc.patternId + ":)[\\d\\+-]+')) >= @_p" + u + " "); break;
                            case 8:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and    Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + c + ".intSET,'(?<=<" + sc.patternId + ":)[\\d\\+-]+')) <= @_p" + u + " ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(int,[dbo].[ufn_RegexMatchNumberic](a" + c + ".intSET,'(?<=<" + sc.patternId + ":)[\\d\\+-]+')) <= @_p" + u + " "); break;

                            case 5:
                                parameters.RemoveAll(x => x.ParameterName == "@_p" + runIndex);
                                // Operation 5 replaces the text parameter with a regex in which
                                // commas become |. patternId 5 and val1 "3,4" give "<5:(3|4)\/>",
                                // which ufn_RegExIsMatch tests against intSET; the escaped slash
                                // matches the entry's literal /.
                                var valOut = sc.val1.ToString().Replace(",", "|");
                                valuePattern = new StringBuilder();
                                valuePattern.AppendFormat("<{0}:({1})\\/>", sc.patternId, valOut);
                                parameters.Add(common.MakePara2("@_p" + u, valuePattern.ToString()));
                                if (!formatEnable)
                                {
                                    return whereSTR + " and   [dbo].[ufn_RegExIsMatch](a" + c + ".intSET,@_p" + u + " ,1) = 1 ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "  [dbo].[ufn_RegExIsMatch](a" + c + ".intSET,@_p" + u + " ,1) = 1 "); break;

                            // Codes without a branch turn the placeholder into 1=1, while the text
                            // parameter stays in the list.
                            default:
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1"); break;
                        }
                    }
                    break;

                //Int，decimal，datetime，objectIndex
                case 4:
                case 6:
                    // Decimal and date fields with a dedicated column bind val1 by type and
                    // compare the column directly.
                    if (extColumns.Contains(sc.patternId))
                    {
                        if (sc.pTypeId == 4)
                        {
                            parameters.Add(common.MakeParaDecimal("@_p" + u, sc.val1));
                        }
                        else
                        {
                            parameters.Add(common.MakeParaDateTime("@_p" + u, sc.val1));
                        }
                        switch (sc.operation)
                        {
                            case 1:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and a" + c + "." + dc[sc.patternId] + "  = @_p" + u + " ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + c + "." + dc[sc.patternId] + "  = @_p" + u + " "); break;
                            case 2:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and a" + c + "." + dc[sc.patternId] + " < @_p" + u + " ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + c + "." + dc[sc.patternId] + " < @_p" + u + " "); break;
                            case 3:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and a" + c + "." + dc[sc.patternId] + " > @_p" + u + " ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + c + "." + dc[sc.patternId] + " > @_p" + u + " "); break;
                            case 4:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and a" + c + "." + dc[sc.patternId] + " <> @_p" + u + " ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + c + "." + dc[sc.patternId] + " <> @_p" + u + " "); break;
                            case 7:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and a" + c + "." + dc[sc.patternId] + " >= @_p" + u + " ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + c + "." + dc[sc.patternId] + " >= @_p" + u + " "); break;
                            case 8:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and  a" + c + "." + dc[sc.patternId] + " <= @_p" + u + " ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + c + "." + dc[sc.patternId] + " <= @_p" + u + " "); break;

                            default:
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1"); break;
                        }
                    }
                    else
                    {
                        // Tagged-text path. The defaults read floatSET, convert to decimal(18,4)
                        // and extract with ufn_RegexMatchNumberic. Type 6 switches to datetimeSET,
                        // datetime and ufn_RegexMatchDateTime.
                        var tableAlias = "a" + c;
                        var setColumn = ".floatSET";
                        var columnType = "decimal(18,4)";
                        var funcName = "RegexMatchNumberic";
                        var setColumnName = tableAlias + setColumn;
                        if (sc.pTypeId == 6)
                        {
                            setColumn = ".datetimeSET";
                            // setColumnName was built from the old setColumn, so it is rebuilt after
                            // the switch; without this, type 6 would still read floatSET.
                            setColumnName = tableAlias + setColumn;
                            columnType = "datetime";
                            funcName = "RegexMatchDateTime";
                        }
                        // The parameter type follows pTypeId, so the comparison runs between the
                        // converted extract and a Decimal or DateTime value.
                        if (sc.pTypeId == 4)
                        {
                            parameters.Add(common.MakeParaDecimal("@_p" + u, sc.val1));
                        }
                        else
                        {
                            parameters.Add(common.MakeParaDateTime("@_p" + u, sc.val1));
                        }
                        switch (sc.operation)
                        {
                            case 1:
                                if (!formatEnable)
                                {
                                    // '(?<=<9:)[^\/]+' takes everything after "<9:" up to the next
                                    // slash, so the entry "<9:3.5/>" yields 3.5 before the Convert
                                    // and the comparison.
                                    return whereSTR + " and    Convert(" + columnType + ",[dbo].[ufn_" + funcName + "](" + setColumnName + ",'(?<=<" + sc.patternId + ":)[^\\/]+')) = @_p" + u + " ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(" + columnType + ",[dbo].[ufn_" + funcName + "](" + setColumnName + ",'(?<=<" + sc.patternId + ":)[^\\/]+')) = @_p" + u + " "); break;
                            case 2:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and   Convert(" + columnType + ",[dbo].[ufn_" + funcName + "](" + setColumnName + ",'(?<=<" + sc.patternId + ":)[^\\/]+')) < @_p" + u + " ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(" + columnType + ",[dbo].[ufn_" + funcName + "](" + setColumnName + ",'(?<=<" + sc.patternId + ":)[^\\/]+')) < @_p" + u + " "); break;
                            case 3:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and   Convert(" + columnType + ",[dbo].[ufn_" + funcName + "](" + setColumnName + ",'(?<=<" + sc.patternId + ":)[^\\/]+')) > @_p" + u + " ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(" + columnType + ",[dbo].[ufn_" + funcName + "](" + setColumnName + ",'(?<=<" + sc.patternId + ":)[^\\/]+')) > @_p" + u + " "); break;

                            case 4:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and   Convert(" + columnType + ",[dbo].[ufn_" + funcName + "](" + setColumnName + ",'(?<=<" + sc.patternId + ":)[^\\/]+')) <> @_p" + u + " ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(" + columnType + ",[dbo].[ufn_" + funcName + "](" + setColumnName + ",'(?<=<" + sc.patternId + ":)[^\\/]+')) <> @_p" + u + " "); break;
                            case 7:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and   Convert(" + columnType + ",[dbo].[ufn_" + funcName + "](" + setColumnName + ",'(?<=<" + sc.patternId + ":)[^\\/]+')) >= @_p" + u + " ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(" + columnType + ",[dbo].[ufn_" + funcName + "](" + setColumnName + ",'(?<=<" + sc.patternId + ":)[^\\/]+')) >= @_p" + u + " "); break;
                            case 8:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and    Convert(" + columnType + ",[dbo].[ufn_" + funcName + "](" + setColumnName + ",'(?<=<" + sc.patternId + ":)[^\\/]+')) <= @_p" + u + " ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(" + columnType + ",[dbo].[ufn_" + funcName + "](" + setColumnName + ",'(?<=<" + sc.patternId + ":)[^\\/]+')) <= @_p" + u + " "); break;

                            default:
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1"); break;
                        }
                    }
                    break;
                //用户搜索
                case 12:
                    // User fields with a dedicated column bind a Guid parameter when val1 passes
                    // IsGuid and compare the column directly.
                    if (extColumns.Contains(sc.patternId))
                    {
                        if (sc.val1.ToString().IsGuid() && sc.operation != 5)
                        {
                            parameters.Add(common.MakeParaGuid("@_p" + u, new Guid(sc.val1.ToString())));
                        }
                        switch (sc.operation)
                        {
                            case 1:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and a" + c + "." + dc[sc.patternId] + "  = @_p" + u + " ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + c + "." + dc[sc.patternId] + "  = @_p" + u + " "); break;
                            case 4:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and a" + c + "." + dc[sc.patternId] + " <> @_p" + u + " ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + c + "." + dc[sc.patternId] + " <> @_p" + u + " "); break;
                            case 5:
                                var startIndex = u;
                                parameters.RemoveAll(x => x.ParameterName == "@_p" + startIndex);
                                var listItems = sc.val1.ToString().Split(',');
                                paramNames = string.Empty;
                                foreach (var item in listItems)
                                {
                                    // Here each list item is handed to MakeParaGuid as text, so
                                    // SqlClient converts it when the command runs.
                                    parameters.Add(common.MakeParaGuid("@_p" + u, item));
                                    paramNames += " @_p" + u + ",";
                                    u++;
                                }
                                if (!formatEnable)
                                {
                                    return whereSTR + " and  a" + c + "." + dc[sc.patternId] + "  in  (" + paramNames.Trim(',') + ")";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + c + "." + dc[sc.patternId] + "  in (" + paramNames.Trim(',') + ")"); break;
                            default:
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1"); break;
                        }
                    }
                    else
                    {
                        // Tagged path. The value after "<patternId:" in userSET is extracted up to
                        // the next / or >, and isnull supplies a fixed fallback text when no entry
                        // exists. Convert then turns the result into uniqueidentifier for the
                        // comparison.
                        var setColumnName = "a" + c + ".userSET";
                        var columnType = "uniqueidentifier";

                        // The Guid parameter is added for every operation here, with val1 passed
                        // as given.
                        parameters.Add(common.MakeParaGuid("@_p" + u, sc.val1));
                        switch (sc.operation)
                        {
                            case 1:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and    Convert(" + columnType + ",isnull([dbo].[ufn_RegexMatch](" + setColumnName + ",'(?<=<" + sc.patternId + ":)[^\\/>]+'),'00000000-0000-0000-0000-000000000000')) = @_p" + u + " ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "   Convert(" + columnType + ",isnull([dbo].[ufn_RegexMatch](" + setColumnName + ",'(?<=<" + sc.patternId + ":)[^\\/>]+'),'00000000-0000-0000-0000-000000000000')) = @_p" + u + " "); break;
                            case 5:

                                var startIndex = u;
                                parameters.RemoveAll(x => x.ParameterName == "@_p" + startIndex);
                                // Operation 5 swaps that parameter for the regex
                                // "<patternId:(g1|g2)\/>", built by turning the comma list into
                                // alternatives. ufn_RegExIsMatch tests it against userSET.
                                var valOut = sc.val1.ToString().Replace(",", "|");
                                valuePattern = new StringBuilder();
                                valuePattern.AppendFormat("<{0}:({1})\\/>", sc.patternId, valOut);
                                parameters.Add(common.MakePara2("@_p" + u, valuePattern.ToString()));
                                if (!formatEnable)
                                {
                                    return whereSTR + " and   [dbo].[ufn_RegExIsMatch](" + setColumnName + ",@_p" + u + " ,1) = 1 ";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "  [dbo].[ufn_RegExIsMatch](" + setColumnName + ",@_p" + u + " ,1) = 1 "); break;
                            default:
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1"); break;
                        }
                    }
                    break;
                //String
                case 5:
                case 7:
                    valuePattern = new StringBuilder();
                    var textColumn = string.Empty;
                    switch (sc.pTypeId)
                    {
                        // Type 5 searches stringSET and type 7 searches wikiSET.
                        case 5: textColumn = "a" + c + ".stringSET"; break;
                        case 7: textColumn = "a" + c + ".wikiSET"; break;
                        case 6:
                        default:
                            textColumn = "a" + c + ".stringSET";
                            break;
                    }
                    switch (sc.operation)
                    {
                        case 1:
                            // Operation 1 matches the whole stored value. patternId 3 and val1 abc
                            // give "%<3:abc/>%", which finds "<3:abc/>" but not "<3:abcd/>".
                            valuePattern.AppendFormat("%<{0}:{1}/>%", sc.patternId, sc.val1);
                            parameters.Add(common.MakePara2("@_p" + u, valuePattern.ToString()));
                            if (!formatEnable)
                            {
                                return whereSTR + " and " + textColumn + " like @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + textColumn + " like @_p" + u + " "); break;
                        case 6:
                            valuePattern.AppendFormat("%<{0}:%{1}%/>%", sc.patternId, sc.val1);
                            parameters.Add(common.MakePara2("@_p" + u, valuePattern.ToString()));
                            if (!formatEnable)
                            {
                                return whereSTR + " and " + textColumn + " like @_p" + u + " ";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + textColumn + " like @_p" + u + " "); break;

                        default:
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1"); break;
                    }

                    break;
                //分类数组，标签数组
                case 13:
                case 16:
                    paraName = "@_p" + u;
                    columnName = string.Empty;
                    // Type 13 compares a<c>.workFlowId and type 16 compares a<c>.indexId. paraName
                    // fixes @_p<u> before any list loop moves u.
                    if (sc.pTypeId == 13)
                    {
                        columnName = "a" + c + ".workFlowId";
                    }
                    if (sc.pTypeId == 16)
                    {
                        columnName = "a" + c + ".indexId";
                    }
                    // A single integer binds one Int parameter. Operation 5 then gives an in-list
                    // holding just that name.
                    if (sc.val1.ToString().IsInt())
                    {

                        parameters.Add(common.MakeParaInt(paraName, sc.val1));
                        switch (sc.operation)
                        {
                            case 1:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and " + columnName + " =   " + paraName;
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + columnName + " = " + paraName); break;
                            case 2:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and " + columnName + " <   " + paraName;
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + columnName + "  < " + paraName); break;
                            case 3:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and " + columnName + " >   " + paraName;
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + columnName + "  > " + paraName); break;
                            case 7:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and " + columnName + " >=   " + paraName;
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + columnName + "  >= " + paraName); break;
                            case 8:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and " + columnName + " <=   " + paraName;
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + columnName + "  <= " + paraName); break;
                            case 5:
                                if (!formatEnable)
                                {
                                    return whereSTR + " and " + columnName + " in (" + paraName + ")";
                                }
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + columnName + " in (" + paraName + ") "); break;
                            default:
                                sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1"); break;
                        }
                    }
                    else if (sc.val1.ToString().IsSplitInt())
                    {
                        // Comma lists apply only to operation 5. A val1 that is neither a single
                        // integer nor such a list leaves sql empty, and an empty string is returned.
                        if (sc.operation != 5)
                        {
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", "1=1");
                        }
                        else
                        {
                            var listItems = sc.val1.ToString().Split(',');
                            paramNames = string.Empty;
                            foreach (var item in listItems)
                            {
                                parameters.Add(common.MakeParaInt("@_p" + u, item));
                                paramNames += " @_p" + u + ",";
                                u++;
                            }
                            if (!formatEnable)
                            {
                                return whereSTR + " and " + columnName + " in  (" + paramNames.Trim(',') + ")";
                            }
                            sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " " + columnName + " in (" + paramNames.Trim(',') + ")");
                        }
                    }
                    break;
                //MultiUser
                case 19:
                    valuePattern = new StringBuilder();
                    // [^/]* keeps the match inside the one entry, so val1 found in another
                    // attribute's entry later in userGroupSET does not count.
                    valuePattern.AppendFormat("<{0}:[^/]*{1}[^/]*/>", sc.patternId, sc.val1);
                    parameters.Add(common.MakePara2("@_p" + u, valuePattern.ToString()));
                    if (!formatEnable)
                    {
                        return whereSTR + " and [dbo].[ufn_RegExIsMatch](a" + c + ".userGroupSET,@_p" + u + ", 1)=1";
                    }
                    sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " [dbo].[ufn_RegExIsMatch](a" + c + ".userGroupSET,@_p" + u + ", 1)=1 "); break;

                //UserGroup
                case 20:
                    valuePattern = new StringBuilder();
                    // Type 20 matches val1 as one whole item of a comma list of numbers. patternId
                    // 4 and val1 7 give "<4:(\d+,)*?7(,\d+)*?/>", which matches "<4:3,7,9/>" but
                    // not "<4:17/>" or "<4:3,17/>".
                    valuePattern.AppendFormat("<{0}:(\\d+,)*?{1}(,\\d+)*?/>", sc.patternId, sc.val1);
                    parameters.Add(common.MakePara2("@_p" + u, valuePattern.ToString()));
                    if (!formatEnable)
                    {
                        return whereSTR + " and [dbo].[ufn_RegExIsMatch](a" + c + ".statGroupSET,@_p" + u + ", 1)=1";
                    }
                    sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " [dbo].[ufn_RegExIsMatch](a" + c + ".statGroupSET,@_p" + u + ", 1)=1 "); break;

                //flowIndex，index
                case 18:
                    // Type 18 compares a<c>.parentId with one Int parameter and ignores the
                    // operation.
                    paraName = "@_p" + u;
                    parameters.Add(common.MakeParaInt(paraName, sc.val1));
                    if (!formatEnable)
                    {
                        return whereSTR + " and  a" + c + ".parentId = " + paraName;
                    }
                    sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + c + ".parentId = " + paraName);
                    break;
                //MultiUser,fileType
                case 17:
                    valuePattern = new StringBuilder();
                    // Type 17 looks in tagSET for the exact entry, for example "%<4:abc/>%" for
                    // patternId 4 and val1 abc.
                    valuePattern.AppendFormat("%<{0}:{1}/>%", sc.patternId, sc.val1);
                    parameters.Add(common.MakePara2("@_p" + u, valuePattern.ToString()));
                    if (!formatEnable)
                    {
                        return whereSTR + " and a" + c + ".tagSET like @_p" + u;
                    }
                    sql = Regex.Replace(whereSTR, @"\[\d+\]\s+\{" + sc.findex + @"\}", " a" + c + ".tagSET like @_p" + u + " "); break;
            }
            return sql;
        }
        #endregion
        /// <summary>
        /// Renders a value as a SQL literal for the static sqlReplace. Text that decimal.TryParse
        /// accepts with NumberStyles.Float and the invariant culture is returned unchanged, so
        /// "12.5" and "-3" stay bare. Anything else is wrapped in single quotes with each quote
        /// doubled, so O'Neil becomes 'O''Neil'. A null val throws NullReferenceException at
        /// ToString.
        /// </summary>
        private static string sqlValue(object val)
        {
            var valueText = val.ToString();
            decimal number;
            // NumberStyles.Float also admits surrounding white space and exponents, so " 1e3 "
            // counts as a number and is written out as given, spaces included. Thousands
            // separators are not allowed, so "1,000" is quoted.
            if (decimal.TryParse(valueText, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return valueText;
            }
            return "'" + valueText.Replace("'", "''") + "'";
        }
        private static string sqlValueList(object val)
        {
            // Splits on commas and renders each item with sqlValue, so "1,2,x" becomes "1,2,'x'".
            // An empty item, for example from a trailing comma, becomes ''.
            return string.Join(",", val.ToString().Split(',').Select(x => sqlValue(x)));
        }
        /// <summary>
        /// Returns today's local date as digits only.
        /// </summary>
        public string getDate()
        {
            // ToShortDateString uses the current culture's short date pattern, so the digit order,
            // and whether single-digit days and months are padded, follow that culture.
            var date = DateTime.Now.ToShortDateString();
            // Removes every non-digit character, such as slashes, dots or dashes, so the result is
            // a plain digit string whose length can vary with the date and culture.
            date = Regex.Replace(date, @"\D", "");
            return date;
        }
        /// <summary>
        /// Empty constructor. The class holds no state, so the instance methods need only a fresh
        /// instance.
        /// </summary>
        public common()
        {

        }
    }
}
