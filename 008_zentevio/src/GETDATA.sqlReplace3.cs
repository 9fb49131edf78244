/*
 * Builds the SQL filter text for one saved search condition against a CyvaVel_ table alias, and
 * adds the matching SqlParameter objects to a list shared with the caller. sqlReplace3 first picks
 * a branch by the field type in pTypeId, then by the operation code. When findex is zero, the
 * condition is appended to whereSTR behind " and " or " or ". Otherwise, most branches swap every
 * copy of the placeholder " n = n " already in whereSTR, where n is findex, for the condition
 * text. Parameter names are "@_p" plus the counter u, which is passed by reference so that
 * successive calls on one filter share one numbering and one parameter list.
 */
using System;
using System.Collections.Generic;
using CyvaVel.Core;
using CyvaVel.WcfCommon.DTO;

namespace zentevio
{
    /// <summary>
    /// 专门返回数据的类
    /// </summary>
    public partial class GETDATA : ZENTEVIOBase
    {
        #region 动态条件字符串拼接
        
        public string sqlReplace3(string whereSTR, SearchCondition sc, ref List<System.Data.SqlClient.SqlParameter> parameters, ref int u)
        {
            // The category number becomes the suffix of every table alias, as in CyvaVel_12 for
            // categoryId 12. It is kept as text because field types 5 and 7 may extend it further
            // down with "_" and val2 before any SQL is built from it.
            var categoryId = sc.categoryId.ToString();

            // and_or is true exactly when findex is non-zero. Throughout the method, "!and_or"
            // therefore means "append" and the else branches mean "swap the placeholder".
            var and_or = sc.findex != 0;//判断and 或者 or  
            // A path that swaps nothing returns the filter it was given, so the caller keeps the
            // conditions already in it.
            var replaceWhere = whereSTR;
            // Each field-type case ends in one of three ways: it returns early with text appended
            // to whereSTR, it stores swapped text in replaceWhere and breaks, or it breaks having
            // changed nothing. Every path that breaks meets the single return at the end of the
            // method.
            switch (sc.pTypeId)
            {
                // Field type 1 compares a yes/no column and tests findex == 0 directly instead of
                // and_or. The two tests mean the same thing, so the append and swap forms split
                // here exactly as in the other types.
                case 1://BooleanConditionCell
                    // The yes/no parameter is added before findex is checked, so it exists for
                    // both the append and the swap forms.
                    parameters.Add(MakeParaBool("@_p" + u, sc.val1));
                    // The append form returns from inside this if, so the swap switch below runs
                    // only when findex is non-zero.
                    if (sc.findex == 0)
                    {
                        //where and
                        switch (sc.operation)
                        {
                            // Example: categoryId 12, patternId 7 and u 5 append " and
                            // ISNULL(CyvaVel_12.c7,0) <>  @_p5 ", so a row with a null flag is
                            // compared as 0 against the parameter.
                            case (int)OperationType.不等于:
                                // ISNULL(...,0) makes a null yes/no column compare as 0, so unset
                                // rows count as "no" instead of dropping out of the comparison.
                                return whereSTR + " and  ISNULL(CyvaVel_" + categoryId + ".c" + sc.patternId + ",0) <>  @_p" + u + " ";
                            // 或者不包含 builds the same <> test but joins it with or, so a row passes
                            // when either the filter already in whereSTR or this test holds. SQL's
                            // precedence of and over or in the rest of the text then decides the
                            // grouping.
                            case (int)OperationType.或者不包含:
                                return whereSTR + " or  ISNULL(CyvaVel_" + categoryId + ".c" + sc.patternId + ",0) <>  @_p" + u + " ";
                            // Any other operation, 等于 included, appends the equality test joined
                            // with and. The extra spaces after "and" do not change the SQL.
                            default:
                                return whereSTR + " and   ISNULL(CyvaVel_" + categoryId + ".c" + sc.patternId + ",0) = @_p" + u + " ";
                        }
                    }
                    // In the swap form the and/or joiner already sits in whereSTR around the
                    // placeholder, so only the comparison operator is chosen here. 等于 and 或者Is
                    // give =, while 不等于 and 或者不包含 give <>.
                    switch (sc.operation)
                    {
                        case (int)OperationType.等于:
                        case (int)OperationType.或者Is:
                            // The regex pattern holds only spaces, digits and "=", so it matches
                            // literally, and every occurrence is replaced. Example: findex 3,
                            // categoryId 12, patternId 7, u 5 turns " 3 = 3 " into "
                            // ISNULL(CyvaVel_12.c7,0) = @_p5 ". The leading and trailing spaces in
                            // the pattern stop findex 3 from matching inside " 13 = 13 ".
                            replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " ISNULL(CyvaVel_" + categoryId + ".c" + sc.patternId + ",0) = @_p" + u + " ");
                            break;
                        // With ISNULL in place, a row whose flag is null is compared as 0, so it
                        // passes this <> test whenever the parameter is not 0.
                        case (int)OperationType.不等于:
                        case (int)OperationType.或者不包含:
                            replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " ISNULL(CyvaVel_" + categoryId + ".c" + sc.patternId + ",0) <> @_p" + u + " ");
                            break;
                        default:
                            // For any other operation the placeholder becomes " 0=0 ", which is
                            // always true. The surrounding filter text stays valid SQL, and the
                            // saved condition has no effect.
                            replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " 0=0 ");
                            break;
                    }
                    // There is no return here: the swapped text waits in replaceWhere and leaves
                    // through the final return at the end of the method.
                    break;
                // Field type 21 filters on the row's isPublic column rather than a c{patternId}
                // column, so patternId is not used anywhere in this case.
                case 21://公开私有
                    // isPublic is 1 only when val1's text is "true" in any letter case; any other
                    // value gives 0.
                    int isPublic = 0;
                    //最初是根据 是否发布到应用来判断的，现在改成了是否公开groupp
                    if (sc.val1.ToString().ToLower() == "true")
                    {
                        isPublic = 1;//此时只看出来公开答案
                    }
                    // In the append form the compared value is the literal 1 and isPublic is not
                    // used. 等于 and unknown operations keep public rows. 不等于 keeps rows whose
                    // isPublic is null or not 1. No parameter is added for this field.
                    if (sc.findex == 0)
                    {
                        // Neither a parameter nor val1 appears in this append form. A condition
                        // whose val1 is "false" therefore still appends the isPublic = 1 test when
                        // the operation is 等于.
                        switch (sc.operation)
                        {
                            case (int)OperationType.等于:
                            default:
                                return whereSTR + " and  CyvaVel_" + categoryId + ".isPublic = 1 ";
                            // Without isnull, a null flag would make "<> 1" evaluate to unknown in
                            // SQL and the row would be dropped. Mapping null to 0 keeps such rows
                            // as not public.
                            case (int)OperationType.不等于:
                                return whereSTR + " and  isnull(CyvaVel_" + categoryId + ".isPublic,0) <> 1 ";
                        }
                    }
                    // In the swap form isPublic is written into the SQL as a literal 0 or 1, not
                    // as a parameter. No trailing space follows it.
                    replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".isPublic = " + isPublic);
                    // Example: findex 2, categoryId 12 and val1 "True" turn " 2 = 2 " into "
                    // CyvaVel_12.isPublic = 1". The operation code is not consulted in this form,
                    // so val1 alone decides between 0 and 1.
                    break;
                // Field types 2, 3 and 26 share this body. Single values are bound as ints named
                // @_p{u`}`, and the list operations split val1 on commas and bind each item as its
                // own int parameter.
                case 3://NumberConditionCell 
                case 2://NumberConditionCell 两个case是一样的        
                case 26:// EverWrittenTimesConditionCell  

                    // The single number parameter is added only when val1 parses as an int and the
                    // operation is not one of the list operations. The list operations build their
                    // own parameters from the comma-separated text further down.
                    if (sc.val1.ToString().IsInt() && sc.operation != (int)OperationType.介于 && sc.operation != (int)OperationType.不包含 && sc.operation != (int)OperationType.或者介于)
                    {
                        // The name uses the current u without advancing it, so every comparison
                        // below that writes "@_p" + u refers to this same parameter.
                        parameters.Add(MakeParaInt("@_p" + u, sc.val1));
                    }
                    // Each case has one shape. With and_or false it returns whereSTR plus the
                    // joiner and the comparison at once; with and_or true it swaps the placeholder
                    // text and breaks to the final return.
                    switch (sc.operation)
                    {
                        // 空白 tests for null and adds no parameter of its own. The parameter added
                        // above, if any, is simply not referenced here.
                        case (int)OperationType.空白:
                            if (!and_or)//and
                            {
                                // Example: categoryId 12 and patternId 7 append " and
                                // CyvaVel_12.c7  is null ". IS NULL is needed because comparing
                                // with NULL using = never yields true in SQL.
                                return whereSTR + " and CyvaVel_" + categoryId + ".c" + sc.patternId + "  is null ";
                            }
                            else//or
                            {
                                // Example: findex 4 turns " 4 = 4 " into " CyvaVel_12.c7  is null
                                // ", leaving untouched whatever joiner precedes the placeholder.
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + "  is null ");
                            }
                            break;
                        case (int)OperationType.等于:
                            if (!and_or)//and
                            {
                                // Example: u 5 appends " and CyvaVel_12.c7  = @_p5 ", where @_p5
                                // is the int parameter added before the switch.
                                return whereSTR + " and CyvaVel_" + categoryId + ".c" + sc.patternId + "  = @_p" + u + " ";
                            }
                            else //or
                            {
                                // Example: findex 3, categoryId 12, patternId 7 and u 5 turn " 3 =
                                // 3 " into " CyvaVel_12.c7  = @_p5 ".
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + "  = @_p" + u + " ");
                            }
                            break;
                        // The ordering comparisons below differ only in their operator text. Each
                        // of them reuses the single int parameter bound before the switch.
                        case (int)OperationType.小于:
                            if (!and_or)//and
                            {
                                return whereSTR + " and CyvaVel_" + categoryId + ".c" + sc.patternId + " < @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + " < @_p" + u + " ");
                            }
                            break;
                        case (int)OperationType.大于:
                            if (!and_or)//and
                            {
                                return whereSTR + " and CyvaVel_" + categoryId + ".c" + sc.patternId + " > @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + " > @_p" + u + " ");
                            }
                            break;
                        // A row whose column is null does not pass <>, because SQL treats a
                        // comparison with NULL as unknown. Unlike field type 1, there is no ISNULL
                        // wrapper here.
                        case (int)OperationType.不等于:
                            if (!and_or)//and
                            {
                                return whereSTR + " and CyvaVel_" + categoryId + ".c" + sc.patternId + " <> @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + " <> @_p" + u + " ");
                            }
                            break;
                        case (int)OperationType.大于等于:
                            if (!and_or)//and
                            {
                                return whereSTR + " and CyvaVel_" + categoryId + ".c" + sc.patternId + " >= @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + " >= @_p" + u + " ");
                            }
                            break;
                        case (int)OperationType.小于等于:
                            if (!and_or)//and
                            {
                                // The doubled space after "and" here is only whitespace and does
                                // not change the SQL.
                                return whereSTR + " and  CyvaVel_" + categoryId + ".c" + sc.patternId + " <= @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + " <= @_p" + u + " ");
                            }
                            break;
                        case (int)OperationType.介于:
                            // val1 is a comma-separated list, such as "1,5,9". With u at 4 this
                            // adds @_p4, @_p5 and @_p6, builds " @_p4, @_p5, @_p6," and leaves u
                            // at 7. Trim(',') then removes the final comma so the IN list is well
                            // formed.
                            var listText = sc.val1.ToString();
                            // Split keeps empty items, so "1,,2" yields three items, and the empty
                            // one is still handed to MakeParaInt under its own name.
                            string[] listValues = listText.Split(',');
                            string listParams = string.Empty;
                            foreach (var item in listValues)
                            {
                                parameters.Add(MakeParaInt("@_p" + u, item));
                                listParams += " @_p" + u + ",";
                                u++;
                            }
                            // By this point u has moved past the list, so the names come from
                            // listParams, not from u. Example append: names @_p4 to @_p6 give "
                            // and  CyvaVel_12.c7  in  ( @_p4, @_p5, @_p6)".
                            if (!and_or)//and
                            {
                                // Despite the operation name, the list is matched with IN, so only
                                // the listed values qualify, not a range between them.
                                return whereSTR + " and  CyvaVel_" + categoryId + ".c" + sc.patternId + "  in  (" + listParams.Trim(',') + ")";
                            }
                            else//or
                            {
                                // Example swap: findex 2 with names @_p4 to @_p6 turns " 2 = 2 "
                                // into " CyvaVel_12.c7  in ( @_p4, @_p5, @_p6)". Trim strips only
                                // commas, so the space before the first name remains.
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + "  in (" + listParams.Trim(',') + ")");
                            }
                            break;
                        // The 或者… operations differ from their plain counterparts only in the
                        // append form, where they join with "or" instead of "and". In the swap
                        // form the joiner comes from the text around the placeholder.
                        case (int)OperationType.或者Is:
                            if (!and_or)//and
                            {
                                // Example: u 5 appends " or CyvaVel_12.c7  = @_p5 ". This widens
                                // the result instead of narrowing it, since a row that matches
                                // only this test passes.
                                return whereSTR + " or CyvaVel_" + categoryId + ".c" + sc.patternId + "  = @_p" + u + " ";
                            }
                            else //or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + "  = @_p" + u + " ");
                            }
                            break;
                        // The ordering comparisons in the 或者 family reuse the int parameter bound
                        // before the switch, just like their plain counterparts.
                        case (int)OperationType.或者小于:
                            if (!and_or)//and
                            {
                                return whereSTR + " or CyvaVel_" + categoryId + ".c" + sc.patternId + " < @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + " < @_p" + u + " ");
                            }
                            break;
                        case (int)OperationType.或者大于:
                            if (!and_or)//and
                            {
                                return whereSTR + " or CyvaVel_" + categoryId + ".c" + sc.patternId + " > @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + " > @_p" + u + " ");
                            }
                            break;
                        case (int)OperationType.或者不包含:
                            if (!and_or)//and
                            {
                                return whereSTR + " or CyvaVel_" + categoryId + ".c" + sc.patternId + " <> @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + " <> @_p" + u + " ");
                            }
                            break;
                        case (int)OperationType.或者大于等于:
                            if (!and_or)//and
                            {
                                return whereSTR + " or CyvaVel_" + categoryId + ".c" + sc.patternId + " >= @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + " >= @_p" + u + " ");
                            }
                            break;
                        case (int)OperationType.或者小于等于:
                            if (!and_or)//and
                            {
                                return whereSTR + " or  CyvaVel_" + categoryId + ".c" + sc.patternId + " <= @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + " <= @_p" + u + " ");
                            }
                            break;
                        // 或者介于 repeats the 介于 loop with its own variables, so the names and the
                        // advance of u are the same. Only the append form differs, joining the IN
                        // test with or.
                        case (int)OperationType.或者介于:
                            var orListText = sc.val1.ToString();
                            string[] orListValues = orListText.Split(',');
                            string orListParams = string.Empty;
                            foreach (var item in orListValues)
                            {
                                parameters.Add(MakeParaInt("@_p" + u, item));
                                orListParams += " @_p" + u + ",";
                                u++;
                            }
                            if (!and_or)//and
                            {
                                // Example: "1,5" with u 4 appends " or  CyvaVel_12.c7  in  ( @_p4,
                                // @_p5)" and leaves u at 6.
                                return whereSTR + " or  CyvaVel_" + categoryId + ".c" + sc.patternId + "  in  (" + orListParams.Trim(',') + ")";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + "  in (" + orListParams.Trim(',') + ")");
                            }
                            break;
                        default:
                            // Unknown operations neutralise the placeholder with an always-true "
                            // 0 = 0 ".
                            replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " 0 = 0 ");
                            break;
                    }
                    // The number types end here; any swap result in replaceWhere flows to the
                    // final return.
                    break;
                // Field types 4 and 6 build the same comparison text as the number types. They
                // differ in how values are bound: the parameter type comes from pTypeId, and 空白
                // also receives a value parameter here before its null test is built.
                case 4://DateConditionCell 
                case 6:// CreatedAtConditionCell 

                    // Field type 4 binds its value as a decimal and type 6 as a DateTime. The list
                    // operation 介于 binds each item with the same type choice inside its loop.
                    if (sc.operation != (int)OperationType.介于)
                    {
                        // Only types 4 and 6 reach this code, so the else branch binds a DateTime
                        // for type 6.
                        if (sc.pTypeId == 4)
                        {
                            parameters.Add(MakeParaDecimal("@_p" + u, sc.val1));
                        }
                        else
                        {
                            parameters.Add(MakeParaDateTime("@_p" + u, sc.val1));
                        }
                    }
                    // 或者介于 has no case in this switch. It falls to default, which turns its
                    // placeholder into " 0=0 ".
                    switch (sc.operation)
                    {
                        case (int)OperationType.空白:
                            if (!and_or)//and
                            {
                                return whereSTR + " and CyvaVel_" + categoryId + ".c" + sc.patternId + "  is null ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + "  is null ");
                            }
                            break;
                        case (int)OperationType.等于:
                            if (!and_or)//and
                            {
                                // Example: type 6 with u 3 appends " and CyvaVel_12.c7  = @_p3 ",
                                // where @_p3 is the DateTime parameter bound above. For type 4 the
                                // same text compares against the decimal parameter.
                                return whereSTR + " and CyvaVel_" + categoryId + ".c" + sc.patternId + "  = @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + "  = @_p" + u + " ");
                            }
                            break;
                        // The SQL text for each comparison is identical for types 4 and 6; only
                        // the type of the parameter bound earlier differs.
                        case (int)OperationType.小于:
                            if (!and_or)//and
                            {
                                return whereSTR + " and CyvaVel_" + categoryId + ".c" + sc.patternId + " < @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + " < @_p" + u + " ");
                            }
                            break;
                        case (int)OperationType.大于:
                            if (!and_or)//and
                            {
                                return whereSTR + " and CyvaVel_" + categoryId + ".c" + sc.patternId + " > @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + " > @_p" + u + " ");
                            }
                            break;
                        case (int)OperationType.不等于:
                            if (!and_or)//and
                            {
                                return whereSTR + " and CyvaVel_" + categoryId + ".c" + sc.patternId + " <> @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + " <> @_p" + u + " ");
                            }
                            break;
                        // The single-value parameter was skipped for 介于 above, so the list names
                        // start at the current u. Example: two items with u 3 bind @_p3 and @_p4
                        // and leave u at 5.
                        case (int)OperationType.介于:
                            var listText = sc.val1.ToString();
                            string[] listValues = listText.Split(',');
                            string listParams = string.Empty;
                            foreach (var item in listValues)
                            {
                                // Each list item is bound as decimal or DateTime, chosen by
                                // pTypeId exactly as for the single value, so the column type
                                // decides the parameter type.
                                if (sc.pTypeId == 4) parameters.Add(MakeParaDecimal("@_p" + u, item));
                                if (sc.pTypeId == 6) parameters.Add(MakeParaDateTime("@_p" + u, item));
                                listParams += " @_p" + u + ",";
                                u++;
                            }
                            if (!and_or)//and
                            {
                                // The IN list holds one parameter per item, so a row passes only
                                // when its value equals one of the listed items, not when it falls
                                // between them.
                                return whereSTR + " and  CyvaVel_" + categoryId + ".c" + sc.patternId + "  in  (" + listParams.Trim(',') + ")";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + "  in (" + listParams.Trim(',') + ")");
                            }
                            break;
                        case (int)OperationType.大于等于:
                            if (!and_or)//and
                            {
                                return whereSTR + " and CyvaVel_" + categoryId + ".c" + sc.patternId + " >= @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + " >= @_p" + u + " ");
                            }
                            break;
                        case (int)OperationType.小于等于:
                            if (!and_or)//and
                            {
                                return whereSTR + " and  CyvaVel_" + categoryId + ".c" + sc.patternId + " <= @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + " <= @_p" + u + " ");
                            }
                            break;
                        // 或者Is produces the same swap text as 等于. Only the append form differs,
                        // joining with or instead of and.
                        case (int)OperationType.或者Is:
                            if (!and_or)//and
                            {
                                return whereSTR + " or CyvaVel_" + categoryId + ".c" + sc.patternId + "  = @_p" + u + " ";
                            }
                            else //or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + "  = @_p" + u + " ");
                            }
                            break;
                        case (int)OperationType.或者小于:
                            if (!and_or)//and
                            {
                                return whereSTR + " or CyvaVel_" + categoryId + ".c" + sc.patternId + " < @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + " < @_p" + u + " ");
                            }
                            break;
                        case (int)OperationType.或者大于:
                            if (!and_or)//and
                            {
                                return whereSTR + " or CyvaVel_" + categoryId + ".c" + sc.patternId + " > @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + " > @_p" + u + " ");
                            }
                            break;
                        case (int)OperationType.或者不包含:
                            if (!and_or)//and
                            {
                                return whereSTR + " or CyvaVel_" + categoryId + ".c" + sc.patternId + " <> @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + " <> @_p" + u + " ");
                            }
                            break;
                        case (int)OperationType.或者大于等于:
                            if (!and_or)//and
                            {
                                return whereSTR + " or CyvaVel_" + categoryId + ".c" + sc.patternId + " >= @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + " >= @_p" + u + " ");
                            }
                            break;
                        case (int)OperationType.或者小于等于:
                            if (!and_or)//and
                            {
                                return whereSTR + " or  CyvaVel_" + categoryId + ".c" + sc.patternId + " <= @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + " <= @_p" + u + " ");
                            }
                            break;
                        // With findex 0, this Replace looks for " 0 = 0 " and writes " 0=0 " in
                        // its place, which is equally true. whereSTR keeps its meaning and gains
                        // no condition.
                        default:
                            replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " 0=0 ");
                            break;
                    }
                    break;
                // Field types 12 and 23 compare owner values through Guid parameters and offer
                // null tests, equality, inequality and comma-separated Guid lists. Ordering
                // comparisons have no case here.
                case 12:
                case 23:// OwnerConditionCell
                    // The owner value is bound as a Guid only when it parses as one and the
                    // operation is not a list operation. The list operations below call new Guid
                    // on each item, which throws on malformed text.
                    if (sc.val1.ToString().IsGuid() && sc.operation != (int)OperationType.介于 && sc.operation != (int)OperationType.或者介于)
                    {
                        // The name @_p{u} bound here is the one that 等于, 不等于, 或者Is and 或者不包含 refer
                        // to below.
                        parameters.Add(MakeParaGuid("@_p" + u, new Guid(sc.val1.ToString())));
                    }
                    switch (sc.operation)
                    {
                        // 或者为空 adds "or ... is null" in the append form. In the swap form it is
                        // the same null test as 空白.
                        case (int)OperationType.或者为空:
                            if (!and_or)//and
                            {
                                return whereSTR + " or CyvaVel_" + categoryId + ".c" + sc.patternId + "  is null ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + "  is null ");
                            }
                            break;
                        // 空白 and 或者为空 give identical null-test text. They differ only in whether
                        // the append form joins with and or with or.
                        case (int)OperationType.空白:
                            if (!and_or)//and
                            {
                                return whereSTR + " and CyvaVel_" + categoryId + ".c" + sc.patternId + "  is null ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + "  is null ");
                            }
                            break;
                        case (int)OperationType.等于:
                            if (!and_or)//and
                            {
                                // Example: u 2 appends " and CyvaVel_12.c7  = @_p2 ", comparing
                                // the column with the Guid bound before the switch.
                                return whereSTR + " and CyvaVel_" + categoryId + ".c" + sc.patternId + "  = @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + "  = @_p" + u + " ");
                            }
                            break;
                        case (int)OperationType.不等于:
                            if (!and_or)//and
                            {
                                return whereSTR + " and CyvaVel_" + categoryId + ".c" + sc.patternId + " <> @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + " <> @_p" + u + " ");
                            }
                            break;
                        // 介于 was excluded from the single-Guid binding above, so each
                        // comma-separated item gets its own name. Example: two Guids with u 6 bind
                        // @_p6 and @_p7 and leave u at 8.
                        case (int)OperationType.介于:
                            var listText = sc.val1.ToString();
                            string[] listValues = listText.Split(',');
                            string listParams = string.Empty;
                            foreach (var item in listValues)
                            {
                                // Every item must be a valid Guid. One bad item throws, and any
                                // parameters already added by earlier items stay in the list.
                                parameters.Add(MakeParaGuid("@_p" + u, new Guid(item)));
                                listParams += " @_p" + u + ",";
                                u++;
                            }

                            if (!and_or)//and
                            {
                                // The appended IN test lets a row pass when its owner value equals
                                // any of the listed Guids.
                                return whereSTR + " and  CyvaVel_" + categoryId + ".c" + sc.patternId + "  in  (" + listParams.Trim(',') + ")";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + "  in (" + listParams.Trim(',') + ")");
                            }
                            break;
                        case (int)OperationType.或者Is:
                            if (!and_or)//and
                            {
                                return whereSTR + " or CyvaVel_" + categoryId + ".c" + sc.patternId + "  = @_p" + u + " ";
                            }
                            else //or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + "  = @_p" + u + " ");
                            }
                            break;
                        case (int)OperationType.或者不包含:
                            if (!and_or)//and
                            {
                                return whereSTR + " or CyvaVel_" + categoryId + ".c" + sc.patternId + " <> @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + " <> @_p" + u + " ");
                            }
                            break;
                        // 或者介于 repeats the Guid loop with its own variables; only the appended IN
                        // test is joined with or.
                        case (int)OperationType.或者介于:
                            var orListText = sc.val1.ToString();
                            string[] orListValues = orListText.Split(',');
                            string orListParams = string.Empty;
                            foreach (var item in orListValues)
                            {
                                parameters.Add(MakeParaGuid("@_p" + u, new Guid(item)));
                                orListParams += " @_p" + u + ",";
                                u++;
                            }
                            if (!and_or)//and
                            {
                                return whereSTR + " or  CyvaVel_" + categoryId + ".c" + sc.patternId + "  in  (" + orListParams.Trim(',') + ")";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + "  in (" + orListParams.Trim(',') + ")");
                            }
                            break;
                        // Operations with no case here, such as 小于 or 包含, turn the placeholder
                        // into " 0=0 ". With findex 0, the rewrite touches only " 0 = 0 " text and
                        // adds no condition.
                        default:
                            replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " 0=0 ");
                            break;
                    }
                    break;
                case 5:
                case 7:// WriterConditionCell 
                    // A positive integer in val2 selects a suffixed table alias. Example:
                    // categoryId 12 and val2 3 give CyvaVel_12_3. A zero, negative or non-numeric
                    // val2 keeps the plain alias.
                    if (sc.val2 != null && sc.val2.ToString().IsInt() && Convert.ToInt32(sc.val2) > 0)
                    {
                        // Every alias built below in this case uses the extended categoryId, so
                        // all SQL for this condition targets the suffixed alias, as in
                        // CyvaVel_12_3.
                        categoryId = string.Format("{0}_{1}", categoryId, sc.val2);
                    }
                    // Unlike the earlier field types, parameters here are created inside each
                    // case, so 空白 and the operations that reach default add none.
                    switch (sc.operation)
                    {
                        case (int)OperationType.空白:
                            if (!and_or)//and
                            {
                                return whereSTR + " and CyvaVel_" + categoryId + ".c" + sc.patternId + "  is null ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + "  is null ");
                            }
                            break;
                        case (int)OperationType.等于:
                            // MakePara2 binds val1 as given. The same helper is used for every
                            // value in this case, including the LIKE pattern and each list item.
                            parameters.Add(MakePara2("@_p" + u, sc.val1));
                            if (!and_or)//and
                            {
                                // Example: u 4 appends " and CyvaVel_12.c7 = @_p4 ", or " and
                                // CyvaVel_12_3.c7 = @_p4 " when val2 is 3.
                                return whereSTR + " and CyvaVel_" + categoryId + ".c" + sc.patternId + " = @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + " = @_p" + u + "  ");
                            }
                            break;
                        case (int)OperationType.包含://包含。。。
                            // The value is wrapped in % on both sides, so LIKE matches it anywhere
                            // in the column. Example: "ab" becomes "%ab%".
                            parameters.Add(MakePara2("@_p" + u, "%" + sc.val1 + "%"));
                            // Example: val1 "ab" with u 4 appends " and CyvaVel_12.c7 like @_p4 ",
                            // with @_p4 holding "%ab%".
                            if (!and_or)//and
                            {
                                return whereSTR + " and CyvaVel_" + categoryId + ".c" + sc.patternId + " like @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + " like @_p" + u + "  ");
                            }
                            break;
                        // The items are not type-checked before binding; each one goes to
                        // MakePara2 as the text found between commas.
                        case (int)OperationType.介于:
                            var listText = sc.val1.ToString();
                            string[] listValues = listText.Split(',');
                            // The IN list starts with the literal '____', so it always has at
                            // least one entry and stays valid SQL even before any parameter is
                            // added. Example: "x,y" with u 2 gives ('____' ,@_p2 ,@_p3 ) and
                            // leaves u at 4.
                            var listParams = "'____'";
                            foreach (var item in listValues)
                            {
                                parameters.Add(MakePara2("@_p" + u, item));
                                listParams += " ,@_p" + u + " ";
                                u++;
                            }
                            // This list form is always appended with "and", whatever findex is. A
                            // placeholder in whereSTR is never swapped on this path.
                            return whereSTR + " and  CyvaVel_" + categoryId + ".c" + sc.patternId + " in (" + listParams + ")  ";
                        // 或者Is binds val1 the same way as 等于; only the append form joins with or.
                        case (int)OperationType.或者Is:
                            parameters.Add(MakePara2("@_p" + u, sc.val1));
                            if (!and_or)//and
                            {
                                return whereSTR + " or CyvaVel_" + categoryId + ".c" + sc.patternId + " = @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + " = @_p" + u + "  ");
                            }
                            break;
                        // 或者包含 builds the same %value% pattern as 包含, and in the append form the
                        // LIKE test is joined with or.
                        case (int)OperationType.或者包含://是包含
                            parameters.Add(MakePara2("@_p" + u, "%" + sc.val1 + "%"));
                            if (!and_or)//and
                            {
                                return whereSTR + " or CyvaVel_" + categoryId + ".c" + sc.patternId + " like @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + " like @_p" + u + "  ");
                            }
                            break;
                        default:
                            replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " 0=0 ");
                            break;
                    }
                    break;
                // Field types 13 and 16 match identifiers. The text of val1 picks the branch,
                // tested in order. The Guid forms apply only when pTypeId equals PropertyType.Id.
                // A value that fits none of the forms adds nothing, and whereSTR comes back
                // unchanged with any placeholder still in it.
                case 13://GuidFlag  主键专用  
                case 16://动态窗体的主键 (存储规则是 当前数据内容 SearchCondition.patternId不为空)

                    // The parameter name is taken from u once, and the numeric and Guid
                    // single-value branches below reuse it.
                    var paraName = "@_p" + u;
                    // Example: patternId 7 gives "c7". When pTypeId equals PropertyType.Id, the
                    // next line replaces it with "ID".
                    var columnName = "c" + sc.patternId;
                    // Type 16 matches on the ID column instead of a c{patternId} field column.
                    if (sc.pTypeId == (int)PropertyType.Id) columnName = "ID";
                    // The iDebug calls receive the condition and the results of three of the
                    // checks used by the branch chain below. Their return values are not used, and
                    // the branch chain evaluates the checks again.
                    iDebug("sc"
                        ,sc);
                    iDebug(
                    sc.val1.ToString().IsInt());

                    iDebug(
                    System.Text.RegularExpressions.Regex.IsMatch(sc.val1.ToString(), @"^\d+(,\d+)*?$"));

                    iDebug(
                    sc.val1.ToString().IsGuid() && sc.pTypeId == (int)PropertyType.Id);

                    // The checks run in order: a single int, then a comma-separated int list, then
                    // a single Guid, then a comma-separated Guid list. The two Guid forms apply
                    // only to type 16.
                    if (sc.val1.ToString().IsInt())//是数字
                    {
                        //绑定参数
                        parameters.Add(MakeParaInt(paraName, sc.val1));
                        // In this branch, 介于 and 或者介于 are accepted too and become one-item IN
                        // tests on the single int parameter.
                        switch (sc.operation)
                        {
                            case (int)OperationType.等于:
                                if (!and_or)//and
                                {
                                    // These appended strings end right after the parameter name,
                                    // with no trailing space. Example: categoryId 12, patternId 7
                                    // and u 5 give " and CyvaVel_12.c7 =   @_p5".
                                    return whereSTR + " and CyvaVel_" + categoryId + "." + columnName + " =   " + paraName;
                                }
                                else//or
                                {
                                    // Example swap when pTypeId equals PropertyType.Id: findex 1
                                    // and u 5 turn " 1 = 1 " into " CyvaVel_12.ID = @_p5".
                                    replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + "." + columnName + " = " + paraName);
                                }
                                break;
                            case (int)OperationType.小于:
                                if (!and_or)//and
                                {
                                    return whereSTR + " and CyvaVel_" + categoryId + "." + columnName + " <   " + paraName;
                                }
                                else//or
                                {
                                    replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + "." + columnName + "  < " + paraName);
                                }
                                break;
                            case (int)OperationType.大于:
                                if (!and_or)//and
                                {
                                    return whereSTR + " and CyvaVel_" + categoryId + "." + columnName + " >   " + paraName;
                                }
                                else//or
                                {
                                    replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + "." + columnName + "  > " + paraName);
                                }
                                break;
                            case (int)OperationType.不等于:
                                if (!and_or)//and
                                {
                                    return whereSTR + " and CyvaVel_" + categoryId + "." + columnName + " <>   " + paraName;
                                }
                                else//or
                                {
                                    replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + "." + columnName + "  <> " + paraName);
                                }
                                break;
                            case (int)OperationType.大于等于:
                                if (!and_or)//and
                                {
                                    return whereSTR + " and  CyvaVel_" + categoryId + "." + columnName + " >=   " + paraName;
                                }
                                else//or
                                {
                                    replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + "." + columnName + "  >= " + paraName);
                                }
                                break;
                            case (int)OperationType.小于等于:
                                if (!and_or)//and
                                {
                                    return whereSTR + " and CyvaVel_" + categoryId + "." + columnName + " <=   " + paraName;
                                }
                                else//or
                                {
                                    replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + "." + columnName + "  <= " + paraName);
                                }
                                break;
                            case (int)OperationType.介于:
                                if (!and_or)//and
                                {
                                    // With a single int, IN holds one parameter, so it behaves as
                                    // an equality test.
                                    return whereSTR + " and CyvaVel_" + categoryId + "." + columnName + " in (" + paraName + ")";
                                }
                                else//or
                                {
                                    replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + "." + columnName + " in (" + paraName + ") ");
                                }
                                break;
                            // The 或者 cases mirror the plain ones above and differ only in joining
                            // the appended text with or.
                            case (int)OperationType.或者Is:
                                if (!and_or)//and
                                {
                                    return whereSTR + " or CyvaVel_" + categoryId + "." + columnName + " =   " + paraName;
                                }
                                else//or
                                {
                                    replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + "." + columnName + " = " + paraName);
                                }
                                break;
                            case (int)OperationType.或者小于:
                                if (!and_or)//and
                                {
                                    return whereSTR + " or CyvaVel_" + categoryId + "." + columnName + " <   " + paraName;
                                }
                                else//or
                                {
                                    replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + "." + columnName + "  < " + paraName);
                                }
                                break;
                            case (int)OperationType.或者大于:
                                if (!and_or)//and
                                {
                                    return whereSTR + " or CyvaVel_" + categoryId + "." + columnName + " >   " + paraName;
                                }
                                else//or
                                {
                                    replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + "." + columnName + "  > " + paraName);
                                }
                                break;
                            case (int)OperationType.或者不包含:
                                if (!and_or)//and
                                {
                                    return whereSTR + " or CyvaVel_" + categoryId + "." + columnName + " <>   " + paraName;
                                }
                                else//or
                                {
                                    replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + "." + columnName + "  <> " + paraName);
                                }
                                break;
                            case (int)OperationType.或者大于等于:
                                if (!and_or)//and
                                {
                                    return whereSTR + " or  CyvaVel_" + categoryId + "." + columnName + " >=   " + paraName;
                                }
                                else//or
                                {
                                    replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + "." + columnName + "  >= " + paraName);
                                }
                                break;
                            case (int)OperationType.或者小于等于:
                                if (!and_or)//and
                                {
                                    return whereSTR + " or CyvaVel_" + categoryId + "." + columnName + " <=   " + paraName;
                                }
                                else//or
                                {
                                    replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + "." + columnName + "  <= " + paraName);
                                }
                                break;
                            case (int)OperationType.或者介于:
                                if (!and_or)//and
                                {
                                    return whereSTR + " or CyvaVel_" + categoryId + "." + columnName + " in (" + paraName + ")";
                                }
                                else//or
                                {
                                    replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + "." + columnName + " in (" + paraName + ") ");
                                }
                                break;
                            // Operations without a case in this branch, such as 空白 or 包含, turn the
                            // placeholder into " 0=0 ".
                            default:
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " 0=0 ");
                                break;
                        }

                    }
                    else if (System.Text.RegularExpressions.Regex.IsMatch(sc.val1.ToString(), @"^\d+(,\d+)*?$"))//是数字带', '
                    {
                        // A comma-separated int list is accepted only for 介于. For any other
                        // operation the placeholder becomes " 0=0 ", and in the append form
                        // nothing is added and replaceWhere is returned.
                        if (sc.operation != (int)OperationType.介于)
                        {
                            replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " 0=0 ");
                        }
                        else
                        {
                            // Each number in the list gets its own parameter. Example: "4,8" with
                            // u 1 binds @_p1 and @_p2 and leaves u at 3.
                            var listText = sc.val1.ToString();
                            // The pattern that admitted this text also matches a lone number. A
                            // lone number that IsInt accepts is handled by the branch above
                            // instead, because that check runs first.
                            string[] listValues = listText.Split(',');
                            string listParams = string.Empty;
                            foreach (var item in listValues)
                            {
                                parameters.Add(MakeParaInt("@_p" + u, item));
                                listParams += " @_p" + u + ",";
                                u++;
                            }

                            if (!and_or)//and
                            {
                                // Example: categoryId 12, pTypeId equal to PropertyType.Id, and
                                // names @_p1 and @_p2 append " and CyvaVel_12.ID in  ( @_p1,
                                // @_p2)".
                                return whereSTR + " and CyvaVel_" + categoryId + "." + columnName + " in  (" + listParams.Trim(',') + ")";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + "." + columnName + " in (" + listParams.Trim(',') + ")");
                            }
                        }
                    }
                    else if (sc.val1.ToString().IsGuid() && sc.pTypeId == (int)PropertyType.Id)//是GUID
                    {
                        // These iDebug calls receive a label, the operation code and and_or; no
                        // value they return is used here.
                        iDebug("server_identity");
                        // A single Guid for type 16 is matched against server_identity, not ID.
                        // Both 等于 and 介于 produce the same equality test.
                        parameters.Add(MakeParaGuid(paraName, new Guid(sc.val1.ToString())));
                        iDebug(sc.operation);
                        iDebug(and_or);

                        switch (sc.operation)
                        {
                            case (int)OperationType.等于:
                            case (int)OperationType.介于:
                                if (!and_or)//and
                                {
                                    // Example: categoryId 12 and u 3 append " and
                                    // CyvaVel_12.server_identity =   @_p3".
                                    return whereSTR + 
                                        " and CyvaVel_" + categoryId + ".server_identity =   " + paraName;
                                }
                                else//or
                                {
                                    // Example swap: findex 2 and u 3 turn " 2 = 2 " into "
                                    // CyvaVel_12.server_identity = @_p3".
                                    replaceWhere = System.Text.RegularExpressions.Regex.Replace(
                                         whereSTR, 
                                         " " + sc.findex + " = " + sc.findex + " ", 
                                         " CyvaVel_" + categoryId + ".server_identity = " + paraName);
                                }
                                break;
                            // Other operations leave the filter unchanged, and the Guid
                            // parameter added above is left in the list unused.
                            default:
                                break;
                        }

                    }
                    else if (sc.val1.ToString().IsSplitGuid() && sc.pTypeId == (int)PropertyType.Id)//是GUID带','  主键专用
                    {
                        // The Guid-list form for type 16 works only with 介于. Other operations
                        // neutralise the placeholder with " 0=0 ".
                        if (sc.operation != (int)OperationType.介于)
                        {
                            replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " 0=0 ");
                        }
                        else
                        {
                            var listText = sc.val1.ToString();
                            var listValues = listText.Split(',');
                            var listParams = string.Empty;
                            // Example: two Guids with u 7 bind @_p7 and @_p8, build " @_p7, @_p8,"
                            // and leave u at 9.
                            foreach (var item in listValues)
                            {
                                // new Guid throws if an item is not a valid Guid.
                                parameters.Add(MakeParaGuid("@_p" + u, new Guid(item)));
                                listParams += " @_p" + u + ",";
                                u++;
                            }

                            if (!and_or)//and
                            {
                                // The Guid list is matched against server_identity with IN, so a
                                // row passes if its identity equals any listed Guid.
                                return whereSTR + " and CyvaVel_" + categoryId + ".server_identity  in  (" + listParams.Trim(',') + ")";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".server_identity  in (" + listParams.Trim(',') + ")");
                            }

                        }
                    }
                    // The identifier types end here. Any branch above that swapped text hands it
                    // on through the final return.
                    break;
                // Field types 17, 19 and 20 ignore the operation code. Every call binds one
                // pattern parameter and then adds or swaps the same regex-match test.
                case 17://MultipleDropdownlist
                case 19:
                case 20://MultipleDropdownlist 同一个下拉框选多个umber

                    // The selected values become an alternation in which each value is framed by
                    // commas. Example: "a,b" becomes ",a,|,b,".
                    parameters.Add(MakePara2("@_p" + u, "," + sc.val1.ToString().Replace(",", ",|,") + ","));
                    if (!and_or)//and
                    {
                        // The column is also wrapped in commas before the regex check. Each
                        // pattern alternative therefore has to match a whole stored item, so "a"
                        // does not match inside "ab". The third argument and the "=1" check are
                        // passed through to the database function as written.
                        return whereSTR + " and [dbo].[ufn_RegExIsMatch](','+ CyvaVel_" + categoryId + ".c" + sc.patternId + " +',' ,@_p" + u + ", 1)=1";
                    }
                    else//or
                    {
                        // Example swap: findex 2, categoryId 12, patternId 7 and u 4 turn " 2 = 2
                        // " into " [dbo].[ufn_RegExIsMatch](','+ CyvaVel_12.c7 +',',@_p4, 1)=1 ".
                        replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " [dbo].[ufn_RegExIsMatch](','+ CyvaVel_" + categoryId + ".c" + sc.patternId + " +',',@_p" + u + ", 1)=1 ");
                    }
                    break;
                case 18://MultipleTenantUsers员工组选人
                    // Operations not listed here add nothing. For them the method returns
                    // the filter without swapping any placeholder.
                    switch (sc.operation)
                    {
                        case (int)OperationType.空白:
                            if (!and_or)//and
                            {
                                // Example: categoryId 12 and patternId 7 append " and
                                // CyvaVel_12.c7  is null ".
                                return whereSTR + " and CyvaVel_" + categoryId + ".c" + sc.patternId + "  is null ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + "  is null ");
                            }
                            break;
                        case (int)OperationType.等于:
                            // A single staff-group value is bound as a Guid parameter and compared
                            // for equality.
                            parameters.Add(MakeParaGuid("@_p" + u, sc.val1));
                            if (!and_or)//and
                            {
                                // Example: u 2 appends " and CyvaVel_12.c7 = @_p2 ", with @_p2
                                // carrying val1 as a Guid parameter.
                                return whereSTR + " and CyvaVel_" + categoryId + ".c" + sc.patternId + " = @_p" + u + " ";
                            }
                            else//or
                            {
                                replaceWhere = System.Text.RegularExpressions.Regex.Replace(whereSTR, " " + sc.findex + " = " + sc.findex + " ", " CyvaVel_" + categoryId + ".c" + sc.patternId + " = @_p" + u + "  ");
                            }
                            break;
                        case (int)OperationType.介于:
                            // A null or blank list returns whereSTR unchanged and adds no
                            // parameters. This guard runs before Split, so an empty string never
                            // reaches new Guid.
                            if (sc.val1 == null || string.IsNullOrWhiteSpace(sc.val1.ToString()))
                                return whereSTR;
                            // Example: two Guids with u 3 bind @_p3 and @_p4, append " and
                            // CyvaVel_12.c7 in (@_p3,@_p4)  ", and leave u at 5.
                            var listText = sc.val1.ToString();
                            string[] listValues = listText.Split(',');
                            var listParams = new List<string>();
                            foreach (var item in listValues)
                            {
                                // Each list item must be a valid Guid. The names are joined with
                                // commas, so no trailing comma needs trimming.
                                parameters.Add(MakeParaGuid("@_p" + u, new Guid(item)));
                                listParams.Add("@_p" + u);
                                u++;
                            }

                            // This list form is always appended with "and", even when findex is
                            // non-zero.
                            return whereSTR + " and  CyvaVel_" + categoryId + ".c" + sc.patternId + " in (" + string.Join(",", listParams) + ")  ";
                    }
                    // This break is reached by the swap forms of 空白 and 等于, and by any operation
                    // without a case in this switch.
                    break;

                // Field types not handled here return whereSTR untouched.
                default:
                    // Field types with no case here add no parameters and leave u unchanged.
                    break;
            }
            // replaceWhere still equals whereSTR unless a swap branch replaced it. Regex.Replace
            // returns its input unchanged when the pattern is absent, so a swap whose " findex =
            // findex " text is missing also gives back whereSTR as it was.
            return replaceWhere;
        }


        #endregion
    }
}
