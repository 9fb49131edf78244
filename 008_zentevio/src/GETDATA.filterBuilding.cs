/*
 * Turns a list of search conditions into the WHERE text of a query on the CyvaVel_ tables,
 * together with its SQL parameters and an ORDER BY string. Conditions that have an operation but
 * no value only set the sort. The rest are dispatched by pTypeId, mostly to sqlReplace3, which
 * extends sqlWhere and receives the parameter list and counter by reference. The counter u numbers
 * the "@_p" parameter names. Tree conditions may first query the database for the matching node.
 * The result is the parenthesised WHERE text followed by a status filter and an always-true tail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using CyvaVel.Core;
using System.Data;

using CyvaVel.WcfCommon.DTO;

using MIDALOR.COM.SQLWrap;


namespace zentevio
{
    public partial class GETDATA : ZENTEVIOBase
    {
       
        #region 建筑类
       // 过滤摸板，处理条件创建查询的where语句
        public string filterBuilding(List<SearchCondition> listSC,int? mainCategoryId, ref List<SqlParameter> parameters , ref int u , ref string overColSTR)
        {


          

            // Starts from an always-true condition, so the " and ..." fragments appended below
            // need no special case for the first one.
            string sqlWhere = string.Format(" where 1 = 1 ", mainCategoryId);
            // This is the default status filter on the main table. A Status condition replaces it
            // with an exact match on its value.
            string sqlAnd = string.Format(" and CyvaVel_{0}.status > 0 ", mainCategoryId);
            // sql is an always-true tail whose number shows the last branch that set it: 4 by
            // default, 41 when any Status condition exists, 42 after a sort-only condition, and 45
            // once a Status condition is processed.
            string sql = " and 4 = 4";

            // Conditions with findex > 0 are grouped by build_conditions instead of being joined
            // with plain ANDs.
            List<SearchCondition> indexedConditions = listSC.Where(x => x.findex > 0).OrderBy(x => x.findex).ToList();
            if (indexedConditions.Count > 0)
            {
                int maxIndex = listSC.Select(c => c.findex).Max();
                // The nesting level is the base-100 logarithm of the largest findex, rounded to
                // the nearest integer. findex 5 gives 0.35 and level 0, 102 gives about 1.004 and
                // level 1, and 10000 gives 2.
                int maxLevel = Convert.ToInt32(Math.Log(maxIndex, 100));
                string sqlOrder = build_conditions("", indexedConditions, 0, 1, maxLevel);
                // The grouped text replaces the starting condition and leaves one parenthesis
                // open, which is closed after the loop. Fragments added in the loop therefore fall
                // inside it.
                sqlWhere = string.Format(" where CyvaVel_{0}.status > 0 and (( {1} ) ", mainCategoryId,   sqlOrder);
            }
            iDebug(listSC);
            if (listSC.Any(x => x.pTypeId == (int)PropertyType.Status))
            {
                sql = " and 41 = 41";
            }

            foreach (SearchCondition sc in listSC)
            {

                // 情况一：当对应条件是排序，且用户为输入条件时
                if (sc.operation != (int)OperationType.空白 && sc.pTypeId != (int)PropertyType.Tree && (sc.val1 == null || string.IsNullOrWhiteSpace(sc.val1.ToString())))
                {
                    // A condition with an operation but a blank val1, other than Tree, only
                    // chooses the sort column. It adds no filter and no parameter, and it does not
                    // advance u.
                    sql = " and 42 = 42";
                    // Id fields sort on the table's ID column instead of a "c" pattern column. For
                    // example, categoryId 7, patternId 3 and desc give " CyvaVel_7.c3  desc".
                    string column = ".c" + sc.patternId;
                    if (sc.pTypeId == (int)PropertyType.Id) // 当字段为ID字段
                    { column = ".ID"; }
                    // String and other types produce the same text here. An orderBy other than asc
                    // or desc leaves overColSTR unchanged, and a later condition's sort replaces
                    // an earlier one.
                    switch (sc.pTypeId) {
                        case (int)PropertyType.String:

                            if (sc.orderBy == (int)OrderType.asc)
                            {
                                overColSTR = " CyvaVel_" + sc.categoryId + column + "  asc";
                            }
                            if (sc.orderBy == (int)OrderType.desc)
                            {
                                overColSTR = " CyvaVel_" + sc.categoryId + column + "  desc";
                            }
                            break;
                        default:

                            if (sc.orderBy == (int)OrderType.asc)
                            {
                                overColSTR = " CyvaVel_" + sc.categoryId + column + "  asc";
                            }
                            if (sc.orderBy == (int)OrderType.desc)
                            {
                                overColSTR = " CyvaVel_" + sc.categoryId + column + "  desc";
                            }
                            break;

                    }



                    continue;
                }
                // u is advanced before each remaining condition, even one that a continue below
                // skips. It goes to sqlReplace3 by reference, and the Status and Tree cases use it
                // for their own "@_p" names.
                u = u + 1;
             

                iDebug(sc);
                switch (sc.pTypeId)
                {
                    case (int)PropertyType.String:
                        if (sc.orderBy > 0)
                        {
                            // An ascending sort is written without a direction keyword, which SQL
                            // treats as ascending.
                            overColSTR = " CyvaVel_" + sc.categoryId + ".c" + sc.patternId;
                            if (sc.orderBy == (int)OrderType.desc)
                            {
                                overColSTR = " CyvaVel_" + sc.categoryId + ".c" + sc.patternId + "  desc";
                            }
                        }
                        sqlWhere = sqlReplace3(sqlWhere, sc,   ref parameters, ref u);
                        break;
                    case (int)PropertyType.Formula:
                        sqlWhere = sqlReplace3(sqlWhere, sc, ref parameters, ref u);
                        break;
                    case (int)PropertyType.Reference:
                    case (int)PropertyType.Select:
                    case (int)PropertyType.MultiSelect:
                        // Select-like values must be integer lists (IsSplitInt) other than "0";
                        // otherwise the condition is skipped.
                        if (sc.val1 == null || sc.val1.ToString() == "0" || !sc.val1.ToString().IsSplitInt())
                            continue;
                        sqlWhere = sqlReplace3(sqlWhere, sc, ref parameters, ref u);
                        break;
                    case (int)PropertyType.HtmlText:
                        // HtmlText values must pass IsSplitGuid. The sort is set only after the
                        // filter is added, so a skipped value sets no sort either.
                        if (sc.val1 == null || !sc.val1.ToString().IsSplitGuid())
                            continue;
                        sqlWhere = sqlReplace3(sqlWhere, sc,   ref parameters, ref u);
                        if (sc.orderBy > 0)
                        {
                            overColSTR = " CyvaVel_" + sc.categoryId + ".c" + sc.patternId;
                            if (sc.orderBy == (int)OrderType.desc)
                            {
                                overColSTR = " CyvaVel_" + sc.categoryId + ".c" + sc.patternId + "  desc";
                            }
                        }


                        break;
                    case (int)PropertyType.Object:
                        // Object conditions filter on any non-null value.
                        if (sc.val1 == null)
                            continue;
                        sqlWhere = sqlReplace3(sqlWhere, sc, ref parameters, ref u);
                        break;
                  
                    case (int)PropertyType.Status:
                        sql = " and 45 = 45";
                        // The status value becomes an Int parameter, and the main table's status
                        // test changes from "> 0" to equality. For example, val1 2 with u 4 and
                        // main category 7 gives " and CyvaVel_7.status= @_p4". When indexed
                        // conditions exist, the "status > 0" inside the grouped WHERE still
                        // applies.
                        parameters.Add(MakeParaInt("@_p" + u, sc.val1));
                        sqlAnd = " and CyvaVel_" + mainCategoryId + ".status= @_p" + u;
                        break;
                    case (int)PropertyType.DateTime:
                    case (int)PropertyType.Time:
                        if (sc.orderBy > 0)
                        {
                            overColSTR = " CyvaVel_" + sc.categoryId + ".c" + sc.patternId;
                            if (sc.orderBy == (int)OrderType.desc)
                            {
                                overColSTR = " CyvaVel_" + sc.categoryId + ".c" + sc.patternId + "  desc";
                            }
                        }
                        sqlWhere = sqlReplace3(sqlWhere, sc,   ref parameters, ref u);
                        break;
                    case (int)PropertyType.Integer:
                    case (int)PropertyType.Float:
                    case (int)PropertyType.Salary:
                        // Numeric filters need IsSplitInt, for Float and Salary too. The sort is
                        // applied whether or not a filter was added.
                        if (sc.val1 != null && sc.val1.ToString().IsSplitInt())
                        {
                            sqlWhere = sqlReplace3(sqlWhere, sc,  ref parameters, ref u);
                        }
                        if (sc.orderBy > 0)
                        {
                            overColSTR = " CyvaVel_" + sc.categoryId + ".c" + sc.patternId;
                            if (sc.orderBy == (int)OrderType.desc)
                            {
                                overColSTR = " CyvaVel_" + sc.categoryId + ".c" + sc.patternId + "  desc";
                            }
                        }
                        break;
                    case (int)PropertyType.Location:
                        // Location filters need a non-blank GUID list.
                        if (sc.val1 != null && !string.IsNullOrWhiteSpace(sc.val1.ToString()) && sc.val1.ToString().IsSplitGuid())
                        {
                            sqlWhere = sqlReplace3(sqlWhere, sc,   ref parameters, ref u);
                        }
                        break;
                    case (int)PropertyType.Money:
                        // Money passes a null or blank value on to sqlReplace3, as well as any
                        // value that passes IsDouble. Only non-numeric text is dropped, and
                        // sorting applies either way.
                        bool valueUsable = sc.val1 == null || string.IsNullOrWhiteSpace(sc.val1.ToString()) || sc.val1.ToString().IsDouble();
     
                        if ( valueUsable  )
                        {
                            sqlWhere = sqlReplace3(sqlWhere, sc,    ref parameters, ref u);
                        }
                        if (sc.orderBy > 0)
                        {
                            overColSTR = " CyvaVel_" + sc.categoryId + ".c" + sc.patternId;
                            if (sc.orderBy == (int)OrderType.desc)
                            {
                                overColSTR = " CyvaVel_" + sc.categoryId + ".c" + sc.patternId + "  desc";
                            }
                        }
                        break;
                    case (int)PropertyType.Date:
                        DateTime parsedDate;
                        // A Date condition is skipped only when val1 is non-null, fails
                        // IsDateTIme, has no comma and does not parse as a DateTime. Null values
                        // and comma-separated values still reach sqlReplace3.
                        if (sc.val1 != null && !sc.val1.ToString().IsDateTIme() && !sc.val1.ToString().Contains(",") && !DateTime.TryParse(sc.val1.ToString(), out parsedDate))
                        {
                            continue;
                        }
                        sqlWhere = sqlReplace3(sqlWhere, sc, ref parameters, ref u);
                        if (sc.orderBy > 0)
                        {
                            overColSTR = " CyvaVel_" + sc.categoryId + ".c" + sc.patternId;
                            if (sc.orderBy == (int)OrderType.desc)
                            {
                                overColSTR = " CyvaVel_" + sc.categoryId + ".c" + sc.patternId + "  desc";
                            }
                        }
                        break;
                    case (int)PropertyType.Id:
                        // Id conditions need a value, a sort or both. A value filters through
                        // sqlReplace3, and asc or desc sorts on the ID column of the condition's
                        // category.
                        if (sc.val1 == null && sc.orderBy == null)
                        {
                            continue;
                        }
                        if (sc.val1 != null)
                        {
                            sqlWhere = sqlReplace3(sqlWhere, sc,  ref parameters, ref u);
                        }
                        if (sc.orderBy == (int)OrderType.asc || sc.orderBy == (int)OrderType.desc)
                        {

                            switch (sc.orderBy)
                            {
                                case (int)OrderType.asc:
                                    overColSTR = " CyvaVel_" + sc.categoryId + ".ID asc";
                                    break;
                                case (int)OrderType.desc:
                                    overColSTR = " CyvaVel_" + sc.categoryId + ".ID desc";
                                    break;
                                default:
                                    break;
                            }


                        }

                        iDebug("sqlWhere", sqlWhere);

                        break;
                    case (int)PropertyType.Tree:
                        // A GUID or GUID list with no val2 is filtered directly. Otherwise val1 is
                        // a key or search text for one tree node, and val2 holds the depth
                        // options.
                        if (sc.val1 != null && (sc.val1.ToString().IsGuid() || sc.val1.ToString().IsSplitGuid()) && sc.val2 == null)
                        {
                            sqlWhere = sqlReplace3(sqlWhere, sc, ref parameters , ref u);
                        }
                        else
                        {
                            if (sc.val1 != null && !string.IsNullOrWhiteSpace(sc.val1.ToString()))
                            {

                                DataSet ds = new DataSet();
                                // A GUID val1 selects a row by server_identity. Other text finds a
                                // row whose treeText contains it, using a parameter list that only
                                // this lookup query receives.
                                if (sc.val1.ToString().IsGuid())
                                {
                                    ds = DataProvider.GetDataSet(string.Format("select top 1 * from CyvaVel_{0} where  server_identity ='{1}' ", sc.categoryId, sc.val1), db_conn);

                                }
                                else
                                {
                                    List<SqlParameter> likeParameters = new List<SqlParameter>
                                    {
                                  MakePara2("@_p" + u , "%" +   sc.val1 + "%")
                                    };
                                    ds = DataProvider.GetDataSet(string.Format("select top 1 * from CyvaVel_{0} where treeText like @_p{1}", sc.categoryId, u ), db_conn , likeParameters.ToArray());


                                }





                                if (ds.Tables[0].Rows.Count > 0)
                                {
                                    string treeNode = ds.Tables[0].Rows[0]["treeNode"].ToString();
                                    // nodeId is the run of digits at the end of treeNode; for
                                    // example, "3.15.42" gives "42". Rows whose ID equals it are
                                    // kept alongside the treeNode match.
                                    var nodeId = System.Text.RegularExpressions.Regex.Match(treeNode, @"\d+$").Value;
                                    // With no depth options, the filter keeps rows with exactly
                                    // this treeNode or with ID equal to nodeId.
                                    if (sc.val2 == null || string.IsNullOrWhiteSpace(sc.val2.ToString()))
                                    {
                                        parameters.Add(MakePara2("@_p" + u , treeNode));
                                        sqlWhere = sqlWhere + string.Format(" and (treeNode = @_p{0} or CyvaVel_{2}.ID = {1}) ", u, nodeId , sc.categoryId);
                                    }
                                    else
                                    {

                                        // val2 must split into exactly two parts, a flag and a
                                        // maximum depth. Any other count adds no tree filter for
                                        // this condition.
                                        string[] depthOptions = sc.val2.ToString().Split(',');
                                        if (depthOptions.Count() == 2)
                                        {
                                            if (depthOptions[0] == "1") // 和字条件
                                            {
                                                // Flag "1" widens the match to descendants.
                                                // Appending "." to both sides makes treeNode "3.15"
                                                // match "3.15." and "3.15.8." but not "3.150.". With
                                                // val2 "1,2" the depth is also limited to at most 2,
                                                // and a null depth counts as 0.
                                                parameters.Add(MakePara2("@_p" + u , treeNode + ".%"));
                                                sqlWhere = sqlWhere + string.Format(" and (treeNode+'.' like @_p{0} or CyvaVel_{2}.ID = {1} ) ", u , nodeId , sc.categoryId);
                                                if (depthOptions[1].IsInt())
                                                {
                                                    sqlWhere = sqlWhere + string.Format(" and isNull(depth,0)  <={0}  ", depthOptions[1]);
                                                }

                                            }
                                            else
                                            {
                                                // Any other flag keeps only the exact node, still
                                                // applying the depth limit when the second part is
                                                // an integer.
                                                parameters.Add(MakePara2("@_p" + u , treeNode));
                                                sqlWhere = sqlWhere + string.Format(" and (treeNode = @_p{0} or CyvaVel_{2}.ID = {1}) ", u, nodeId, sc.categoryId);
                                                if (depthOptions[1].IsInt())
                                                {

                                                    sqlWhere = sqlWhere + string.Format(" and isNull(depth,0)  <={0}  ", depthOptions[1]);
                                                }
                                            }
                                        }
                                    }

                                }
                                else
                                {
                                    // When no node matches, an always-false condition is appended,
                                    // so the query returns no rows instead of ignoring the filter.
                                    sqlWhere = sqlWhere + " and 2=1 ";
                                }
                            }
                            else if (sc.val2 != null)
                            {
                                // With a blank val1 but depth options present, only the depth
                                // limit is added, and the flag part is not checked.
                                string[] depthOptions = sc.val2.ToString().Split(',');
                                if (depthOptions.Count() == 2 && depthOptions[1].IsInt())
                                {
                                    sqlWhere = sqlWhere + string.Format(" and isNull(depth,0)  <={0}  ", depthOptions[1]);
                                }
                            }
                        }


                        break;
                    default:
                        break;
                }
            }
            iDebug("overColSTR", overColSTR);

            // overColSTR enters with the caller's value, and any condition may replace it. If it
            // is still blank, rows sort by descending main-table ID, e.g. "CyvaVel_7.ID desc" for
            // main category 7.
            if (string.IsNullOrWhiteSpace(overColSTR))
            {


                overColSTR = "CyvaVel_" + mainCategoryId + ".ID desc";

            }
            else
            {
                // Otherwise the main table's ID desc is appended as a final tie-breaker, unless
                // the sort text already names that column.
                if (!overColSTR.Contains("CyvaVel_" + mainCategoryId + ".ID"))
                {
                    overColSTR = overColSTR + " , CyvaVel_" + mainCategoryId + ".ID desc";
                }

            }

            // Any Tree condition puts treeIndex descending and depth ascending ahead of every
            // other sort key.
            if (listSC.Any(x => x.pTypeId == (int)PropertyType.Tree))
            {
                overColSTR = " CyvaVel_" + mainCategoryId + ".treeIndex desc" +
                ",  CyvaVel_" + mainCategoryId + ".depth asc," + overColSTR;

            }

            // Closes the parenthesis left open by the findex grouping. This test matches the one
            // that opened it.
            if (listSC.Any(x => x.findex > 0))
            {
                sqlWhere = sqlWhere + " )";
            }




            // Every "where" in the text gets an opening parenthesis, and the next line closes it.
            // With no conditions and main category 7, the result is, spacing aside, " where ( 1 =
            // 1 ) and CyvaVel_7.status > 0 and 4 = 4".
            sqlWhere = sqlWhere.Replace("where", "where (") ; // 替换sql关键词
            sqlWhere = sqlWhere + " )  ";
            return sqlWhere + sqlAnd + sql;


        }
        #endregion

    }
}
