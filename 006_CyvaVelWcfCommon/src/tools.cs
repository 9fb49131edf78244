/*
 * Turns a list of SearchCondition items into a filter expression string and its parameter values.
 * BUILDFILTER walks the list by index and drops each condition whose val1 fails the check for its
 * pTypeId. It hands each surviving condition to buildCondition, which appends an && or || clause
 * against column S{categoryId}.C{patternId} and records a value keyed by its @ number. Clauses are
 * concatenated in list order with no brackets around them. After the loop, the recorded values are
 * appended to the caller's parameters list.
 */
using System;
using System.Collections.Generic;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.Core;

namespace CyvaVel.WcfCommon
{
    public static class tools
    {
        /// <summary>
        /// parameter已经经过指定，而且赋值完成
        /// </summary>
        /// <param name="lsc"></param>
        /// <param name="parameters"></param> 
        public static string BUILDFILTER(List<SearchCondition> lsc, ref List<object> parameters)
        {
            // This seed is always true, so every appended clause can start with its own && or ||
            // joiner. With no accepted conditions, the result is just this seed.
            var whereSTR = " 1==1 ";
            // Values are keyed by paramNo, the number written into each @paramNo placeholder: the position the
            // value takes in the caller's list, after the entries it already holds and the values
            // of the conditions before it.
            Dictionary<int, object> valuesByNo = new Dictionary<int, object>();
            for (int i = 0; i < lsc.Count; i++)
            {
                var item = lsc[i];
                int paramNo = parameters.Count + valuesByNo.Count;
                // Each pTypeId has its own check on val1. A condition that fails its check is
                // skipped with continue, and a pTypeId with no case here is ignored entirely.
                switch (item.pTypeId)
                {
                    case 1:
                    case 21:
                        if (item.val1 == null || String.IsNullOrWhiteSpace(item.val1.ToString()))
                        {
                            continue;
                        }
                        //执行到这里，说明一定是一个有效的输入
                        whereSTR = buildCondition(whereSTR, item, ref valuesByNo, ref paramNo);
                        break;
                    // Skips a val1 of exactly "0" as well as any value failing IsSplitInt.
                    // buildCondition later splits the accepted text on commas.
                    case 13:
                    case 17:
                    case 20:
                        if (item.val1 == null || (item.val1.ToString() == "0" || !item.val1.ToString().IsSplitInt()))
                        {
                            continue;
                        }
                        whereSTR = buildCondition(whereSTR, item, ref valuesByNo, ref paramNo);
                        break;
                    // Accepted only when val1 passes IsSplitGuid. A list that passes reaches
                    // buildCondition and is handled there by the in-list operations.
                    case 12:
                        if (item.val1 == null || !item.val1.ToString().IsSplitGuid())
                        {
                            continue;
                        }
                        whereSTR = buildCondition(whereSTR, item, ref valuesByNo, ref paramNo);
                        break;
                    case 5:
                    case 7:
                        if (item.val1 == null || String.IsNullOrWhiteSpace(item.val1.ToString()))
                        {
                            continue;
                        }
                        whereSTR = buildCondition(whereSTR, item, ref valuesByNo, ref paramNo);
                        break;
                    // Unlike pTypeId 13, 17 and 20, a val1 of "0" is accepted here and becomes a
                    // real comparison with zero.
                    case 2:
                    case 3:
                        if (item.val1 == null || (!item.val1.ToString().IsSplitInt()))
                        {
                            continue;
                        }
                        whereSTR = buildCondition(whereSTR, item, ref valuesByNo, ref paramNo);
                        break;
                    case 19:
                        if (item.val1 == null || String.IsNullOrWhiteSpace(item.val1.ToString()) || !item.val1.ToString().IsSplitGuid())
                        {
                            continue;
                        }
                        whereSTR = buildCondition(whereSTR, item, ref valuesByNo, ref paramNo);
                        break;
                    // Decimal text must pass IsDouble here; buildCondition then parses it with
                    // Convert.ToDecimal.
                    case 4:
                        if (item.val1 == null || String.IsNullOrWhiteSpace(item.val1.ToString()) || !item.val1.ToString().IsDouble())
                        {
                            continue;
                        }
                        whereSTR = buildCondition(whereSTR, item, ref valuesByNo, ref paramNo);
                        break;
                    case 6:
                        if (item.val1 == null || String.IsNullOrWhiteSpace(item.val1.ToString()))
                        {
                            continue;
                        }
                        // A value that IsDateTIme rejects still passes if DateTime.TryParse
                        // accepts it under the current culture. Only text that both reject is
                        // skipped.
                        if (!item.val1.ToString().IsDateTIme())//只是为了验证输入是否正确
                        {
                            DateTime parsedDate;
                            if (!DateTime.TryParse(item.val1.ToString(), out parsedDate))
                            {
                                continue;
                            }
                        }
                        whereSTR = buildCondition(whereSTR, item, ref valuesByNo, ref paramNo);
                        break;
                    case 16:

                        // Whatever orderBy holds, a null val1 is skipped, so this condition
                        // filters only when val1 is set.
                        if (item.val1 == null && !item.orderBy.HasValue)//如果不限制，跳转下一个
                        {
                            continue;
                        }
                        if (item.val1 == null)
                        {//如果val1为null,那么字段主要是用来排序的一个字段，它在循环中负责传递
                            continue;
                        }
                        whereSTR = buildCondition(whereSTR, item, ref valuesByNo, ref paramNo);
                        break;
                    case 18://目前使用在树形结构分类查询
                        // Kept when either val1 or val2 is set. buildCondition tries val1 as a
                        // parentId first and falls back to val2.
                        if (item.val1 == null && item.val2 == null)
                        {
                            continue;
                        }
                        whereSTR = buildCondition(whereSTR, item, ref valuesByNo, ref paramNo);
                        break;
                }
            }
            // Values are appended in the order valuesByNo enumerates its keys, and any entries already
            // in the caller's list stay in front of them.
            foreach (var item in valuesByNo.Keys)
            {
                parameters.Add(valuesByNo[item]);
            }
            return whereSTR;
        }

        private static string buildCondition(string whereSTR, SearchCondition sc, ref Dictionary<int, object> parameters, ref Int32 paramNo)
        {
            // With categoryId 7 and patternId 3, every column reference below reads S7.C3.
            string categoryCode = sc.categoryId.ToString();
            switch (sc.pTypeId)
            {
                case 1://bit
                    // "True" or "False" in any case, or an int (1 or 0) as text.
                    parameters.Add(paramNo, Convert.ToBoolean(sc.val1.ToString().IsInt() ? Convert.ToInt32(sc.val1) : sc.val1));
                    // Only 4 (&& !=) and 14 (|| !=) are distinct here; every other operation, 11
                    // included, gives && ==.
                    switch (sc.operation)
                    {
                        case 4:
                            whereSTR += " &&  S" + categoryCode + ".C" + sc.patternId + "  !=  @" + paramNo + " ";
                            break;
                        case 14:
                            whereSTR += " ||  S" + categoryCode + ".C" + sc.patternId + "  !=  @" + paramNo + " ";
                            break;
                        default:
                            whereSTR += "  &&  S" + categoryCode + ".C" + sc.patternId + "  ==  @" + paramNo + " ";
                            break;

                    }
                    break;
                case 2://int
                case 3://tock
                    // A comma-list val1 rather than a single int leaves intValue at 0. That 0 is
                    // stored under paramNo even when the clause inlines the list.
                    dynamic intValue = sc.val1.ToString().IsInt() ? Convert.ToInt32(sc.val1) : 0;
                    switch (sc.operation)
                    {
                        case 0:
                            // This clause uses no placeholder, though a value is still stored for
                            // paramNo below.
                            whereSTR += " && S" + categoryCode + ".C" + sc.patternId + "  == null ";
                            break;
                        case 1:
                            whereSTR += " && S" + categoryCode + ".C" + sc.patternId + "  == @" + paramNo + " ";
                            break;
                        case 2:
                            whereSTR += " && S" + categoryCode + ".C" + sc.patternId + " <  @" + paramNo + " ";
                            break;
                        case 3:
                            whereSTR += " && S" + categoryCode + ".C" + sc.patternId + " >  @" + paramNo + " ";
                            break;
                        case 4:
                            whereSTR += " && S" + categoryCode + ".C" + sc.patternId + "  !=  @" + paramNo + " ";
                            break;
                        case 7:
                            whereSTR += " && S" + categoryCode + ".C" + sc.patternId + " >=  @" + paramNo + " ";
                            break;
                        case 8:
                            whereSTR += " && S" + categoryCode + ".C" + sc.patternId + " <=  @" + paramNo + " ";
                            break;
                        case 5:
                            // Each list item is written into the text as given, not bound as a
                            // parameter, and 2=1 is a false seed for the OR chain. For val1 "3,5"
                            // the clause is, spacing aside, && ( 2=1 || S7.C3 == 3 || S7.C3 == 5
                            // ).
                            string[] andItems = sc.val1.ToString().Split(',');
                            whereSTR += " &&  ( 2=1 ";
                            foreach (var item in andItems)
                            {
                                whereSTR += "  ||  S" + categoryCode + ".C" + sc.patternId + " == " + item;
                            }
                            whereSTR += " )";
                            break;
                        case 11:
                            whereSTR += " || S" + categoryCode + ".C" + sc.patternId + "  == @" + paramNo + " ";
                            break;
                        case 12:
                            whereSTR += " || S" + categoryCode + ".C" + sc.patternId + " <  @" + paramNo + " ";
                            break;
                        case 13:
                            whereSTR += " || S" + categoryCode + ".C" + sc.patternId + " >  @" + paramNo + " ";
                            break;
                        case 14:
                            whereSTR += "  || S" + categoryCode + ".C" + sc.patternId + "  !=  @" + paramNo + " ";
                            break;
                        case 17:
                            whereSTR += " || S" + categoryCode + ".C" + sc.patternId + " >=  @" + paramNo + " ";
                            break;
                        case 18:
                            whereSTR += " || S" + categoryCode + ".C" + sc.patternId + " <=  @" + paramNo + " ";
                            break;
                        case 15:
                            string[] orItems = sc.val1.ToString().Split(',');
                            whereSTR += " ||  ( 2=1 ";
                            foreach (var item in orItems)
                            {
                                whereSTR += "  ||  S" + categoryCode + ".C" + sc.patternId + " == " + item;
                            }
                            whereSTR += " )";
                            break;
                    }
                    // This runs after the switch, so a value is stored for paramNo whatever the
                    // operation, including 0, 5, 15 and unlisted codes.
                    parameters.Add(paramNo, intValue);
                    break;
                case 4://decimal
                case 6://date
                    // The value is converted before the clause is chosen. A date that BUILDFILTER
                    // accepted via DateTime.TryParse goes through Convert.ToDateTime, which also
                    // parses with the current culture.
                    switch (sc.pTypeId)
                    {
                        case 4:
                            parameters.Add(paramNo, Convert.ToDecimal(sc.val1));
                            break;
                        case 6:
                            parameters.Add(paramNo, Convert.ToDateTime(sc.val1));
                            break;
                    }
                    // Uses the same operation table as the int branch, minus the in-list
                    // operations 5 and 15, which add no clause here.
                    switch (sc.operation)
                    {
                        case 0:
                            whereSTR += " && S" + categoryCode + ".C" + sc.patternId + "  == null ";
                            break;
                        case 1:
                            whereSTR += " && S" + categoryCode + ".C" + sc.patternId + "  == @" + paramNo + " ";
                            break;
                        case 2:
                            whereSTR += " && S" + categoryCode + ".C" + sc.patternId + " <  @" + paramNo + " ";
                            break;
                        case 3:
                            whereSTR += " && S" + categoryCode + ".C" + sc.patternId + " >  @" + paramNo + " ";
                            break;
                        case 4:
                            whereSTR += " && S" + categoryCode + ".C" + sc.patternId + "  !=  @" + paramNo + " ";
                            break;
                        case 7:
                            whereSTR += " && S" + categoryCode + ".C" + sc.patternId + " >=  @" + paramNo + " ";
                            break;
                        case 8:
                            whereSTR += " && S" + categoryCode + ".C" + sc.patternId + " <=  @" + paramNo + " ";
                            break;
                        case 11:
                            whereSTR += " || S" + categoryCode + ".C" + sc.patternId + "  == @" + paramNo + " ";
                            break;
                        case 12:
                            whereSTR += " || S" + categoryCode + ".C" + sc.patternId + " <  @" + paramNo + " ";
                            break;
                        case 13:
                            whereSTR += " || S" + categoryCode + ".C" + sc.patternId + " >  @" + paramNo + " ";
                            break;
                        case 14:
                            whereSTR += "  || S" + categoryCode + ".C" + sc.patternId + "  !=  @" + paramNo + " ";
                            break;
                        case 17:
                            whereSTR += " || S" + categoryCode + ".C" + sc.patternId + " >=  @" + paramNo + " ";
                            break;
                        case 18:
                            whereSTR += " || S" + categoryCode + ".C" + sc.patternId + " <=  @" + paramNo + " ";
                            break;
                    }
                    break;

                case 12://Guid
                    // A list val1 leaves guidValue as Guid.Empty; only the single-value operations use
                    // @paramNo.
                    dynamic guidValue = sc.val1.ToString().IsGuid() ? new Guid(sc.val1.ToString()) : Guid.Empty;
                    switch (sc.operation)
                    {
                        case 1:
                            whereSTR += " && S" + categoryCode + ".C" + sc.patternId + "  == @" + paramNo + " ";
                            break;
                        case 4:
                            whereSTR += " && S" + categoryCode + ".C" + sc.patternId + "  !=  @" + paramNo + " ";
                            break;
                        case 5:
                            // Each item becomes a double-quoted literal in the text rather than a
                            // Guid parameter.
                            string[] andGuids = sc.val1.ToString().Split(',');
                            whereSTR += " &&  ( 2=1 ";
                            foreach (var item in andGuids)
                            {
                                whereSTR += "  ||  S" + categoryCode + ".C" + sc.patternId + " == \"" + item + "\" ";
                            }
                            whereSTR += " )";
                            break;
                        case 11:
                            whereSTR += " || S" + categoryCode + ".C" + sc.patternId + "  == @" + paramNo + " ";
                            break;
                        case 14:
                            whereSTR += "  || S" + categoryCode + ".C" + sc.patternId + "  !=  @" + paramNo + " ";
                            break;
                        case 15:
                            string[] orGuids = sc.val1.ToString().Split(',');
                            whereSTR += " ||  ( 2=1 ";
                            foreach (var item in orGuids)
                            {
                                whereSTR += "  ||  S" + categoryCode + ".C" + sc.patternId + " == \"" + item + "\" ";
                            }
                            whereSTR += " )";
                            break;
                        // Ordering operations add no clause for Guid columns.
                        case 2: break;
                        case 3: break;
                        case 12: break;
                        case 13: break;
                    }
                    parameters.Add(paramNo, guidValue);

                    break;
                case 5://string
                case 7:
                    // Stored before the switch; operations other than 1, 5, 6, 11 and 16 keep the
                    // value but add no clause.
                    parameters.Add(paramNo, Convert.ToString(sc.val1));
                    switch (sc.operation)
                    {
                        case 1:
                            whereSTR += " && S" + categoryCode + ".C" + sc.patternId + "  == @" + paramNo + " ";
                            break;
                        case 5:
                            string[] andTexts = sc.val1.ToString().Split(',');
                            whereSTR += " &&  ( 2=1 ";
                            foreach (var item in andTexts)
                            {
                                // Embedded quotes are doubled before quoting: val1 a"b,c gives
                                // S7.C3 == "a""b" and S7.C3 == "c". A comma inside a wanted value
                                // splits it in two.
                                whereSTR += "  ||  S" + categoryCode + ".C" + sc.patternId + " == \"" + item.Replace("\"", "\"\"") + "\" ";
                            }
                            whereSTR += " )";
                            break;

                        case 6:
                            // Substring match against the bound value; operation 16 is the same
                            // test joined with ||.
                            whereSTR += " && S" + categoryCode + ".C" + sc.patternId + ".Contains(@" + paramNo + ") ";
                            break;
                        case 11:
                            whereSTR += " || S" + categoryCode + ".C" + sc.patternId + "  == @" + paramNo + " ";
                            break;
                        case 16:
                            whereSTR += " || S" + categoryCode + ".C" + sc.patternId + ".Contains(@" + paramNo + ") ";
                            break;
                    }
                    break;
                case 13://table
                case 16://sysuser
                    // idValue is 0 whenever val1 is not a single int, which includes every list handled
                    // by the else branch below.
                    dynamic idValue = sc.val1.ToString().IsInt() ? Convert.ToInt32(sc.val1) : 0;

                    // pTypeId 16 compares the row's own ID instead of column C{patternId}.
                    string columnName = "C" + sc.patternId;
                    if (sc.pTypeId == 16)
                    {
                        columnName = "ID";
                    }
                    // A single int uses @paramNo. A value that fails both this check and IsSplitInt adds
                    // no clause but still stores 0 under paramNo.
                    if (sc.val1.ToString().IsInt())
                    {
                        switch (sc.operation)
                        {
                            case 1:
                            // Operation 5 falls back to plain equality when val1 is a single int.
                            case 5:
                                whereSTR += " && S" + categoryCode + "." + columnName + "  == @" + paramNo + " ";
                                break;
                            case 2:
                                whereSTR += " && S" + categoryCode + "." + columnName + "  <  @" + paramNo + " ";

                                break;
                            case 3:
                                whereSTR += " && S" + categoryCode + "." + columnName + "  >  @" + paramNo + " ";

                                break;
                            case 4:
                                whereSTR += " && S" + categoryCode + "." + columnName + "  !=  @" + paramNo + " ";

                                break;
                            case 7:
                                whereSTR += " && S" + categoryCode + "." + columnName + "  >=  @" + paramNo + " ";

                                break;
                            case 8:
                                whereSTR += " && S" + categoryCode + "." + columnName + "  <=  @" + paramNo + " ";

                                break;
                            case 11:
                                whereSTR += " || S" + categoryCode + "." + columnName + "  == @" + paramNo + " ";

                                break;
                            case 12:
                                whereSTR += " || S" + categoryCode + "." + columnName + "  <  @" + paramNo + " ";

                                break;
                            case 13:
                                whereSTR += " || S" + categoryCode + "." + columnName + "  >  @" + paramNo + " ";

                                break;
                            case 14:
                                whereSTR += " || S" + categoryCode + "." + columnName + "  !=  @" + paramNo + " ";

                                break;
                            case 17:
                                whereSTR += " || S" + categoryCode + "." + columnName + "  >=  @" + paramNo + " ";

                                break;
                            case 18:
                                whereSTR += " || S" + categoryCode + "." + columnName + "  <=  @" + paramNo + " ";

                                break;
                            case 15:
                                // Operation 15 is likewise equality, joined with ||.
                                whereSTR += " || S" + categoryCode + "." + columnName + "  == @" + paramNo + " ";

                                break;
                        }
                    }
                    else if (sc.val1.ToString().IsSplitInt())
                    {
                        // The list form ignores operation, always joins with &&, inlines each item
                        // and compares the same column as above. For val1 "4,9" the clause is,
                        // spacing aside, && ( 2=1 || S7.C3 == 4 || S7.C3 == 9 ).
                        string[] ints = sc.val1.ToString().Split(',');
                        whereSTR += " &&  ( 2=1 ";
                        foreach (var item in ints)
                        {
                            whereSTR += "  ||  S" + categoryCode + "." + columnName + " == " + item + " ";
                        }
                        whereSTR += " )";
                    }
                    parameters.Add(paramNo, idValue);

                    break;
                case 19:
                    #region 包含任意一个
                    // Matches when any listed item is a whole element of a comma-separated column.
                    // Both sides are wrapped in commas, so for column "12,5" the test
                    // ",12,5,".Contains(",5,") is true, while item 1 gives ",1," and is false.
                    // Items are inlined inside the quotes.
                    string[] guids = sc.val1.ToString().Split(',');
                    whereSTR += " &&  ( 2=1 ";
                    foreach (var item in guids)
                    {
                        string wrappedItem = "\"," + item + ",\"";
                        whereSTR += "  ||  (\",\"+S" + categoryCode + ".C" + sc.patternId + " +\",\").Contains( " + wrappedItem + " )";
                    }
                    whereSTR += " )";
                    // The whole val1 string is stored under paramNo, though the clause never names @paramNo.
                    parameters.Add(paramNo, Convert.ToString(sc.val1));
                    #endregion
                    break;
                case 20:
                    // pTypeId 20 builds the same any-element test as 19.
                    string[] ids = sc.val1.ToString().Split(',');
                    whereSTR += " &&  ( 2=1 ";
                    foreach (var item in ids)
                    {
                        string wrappedItem = "\"," + item + ",\"";
                        whereSTR += "  ||  (\",\"+S" + categoryCode + ".C" + sc.patternId + " +\",\").Contains( " + wrappedItem + " )";
                    }
                    whereSTR += " )";
                    parameters.Add(paramNo, Convert.ToString(sc.val1));
                    break;
                case 18://树形结构catalog表之分类使用
                    // A single-int val1 takes precedence: it filters on parentId through @paramNo, and
                    // val2 is ignored.
                    if (sc.val1 != null && sc.val1.ToString().IsInt())//查询一个指定parentId的分类项
                    {
                        parameters.Add(paramNo, Convert.ToInt32(sc.val1));
                        whereSTR += " && S" + categoryCode + ".parentId  == @" + paramNo + " ";
                    }
                    else if (sc.val2 != null)//查询一个指定root的全部分类项
                    {
                        // val2 is read as "root,depth": "4,2" gives && S7.rootId == 4 && S7.depth
                        // <= 2, both inlined after Convert.ToInt32. A root of 0 or less adds no
                        // root test, and a missing or non-int second part adds no depth limit.
                        string[] rootAndDepth = sc.val2.ToString().Split(',');
                        if (rootAndDepth.Length >= 1 && rootAndDepth[0].IsInt() && Convert.ToInt32(rootAndDepth[0]) > 0)
                        {
                            whereSTR += " && S" + categoryCode + ".rootId  == " + Convert.ToInt32(rootAndDepth[0]) + " ";
                        }
                        //深度限定
                        if (rootAndDepth.Length > 1 && rootAndDepth[1].IsInt())
                        {
                            whereSTR += " && S" + categoryCode + ".depth  <=  " + Convert.ToInt32(rootAndDepth[1]) + " ";
                        }
                        // Stores val1 as text even though neither clause uses @paramNo. When val1 is set
                        // but not an int and val2 is null, neither a clause nor a value is added.
                        parameters.Add(paramNo, Convert.ToString(sc.val1));
                    }
                    break;

            }
            return whereSTR;
        }
    }
}
