/*
 * Builds paged or single-row queries over CyvaVel_ category tables and shapes their results for
 * callers. Each query method gets a column list (from category ids or from a viewCols string) and
 * appends a filter built from the search conditions. That filter step also yields the ORDER BY
 * text and the SQL parameters. The query then runs as one batch and its first result table is
 * wrapped. GetTable() turns the page, element and pattern definitions in argsDic into viewCols
 * strings and passes them to the dictionary overload. replace_datatable turns a DataTable into a
 * list of deserialized JSON row objects, with marked cells embedded as JSON rather than as
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIDALOR.COM.SQLWrap;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using CyvaVel.WcfCommon.DTO;
using MIDALOR.COM.BIZHelper;
namespace zentevio
{
	public partial class GETDATA : ZENTEVIOBase
	{		
		/// <summary>
		/// Maps each row through dr2dataTableList3, using display settings from the first pattern
		/// whose categoryId matches. With inherit, the parent pattern (matched by parentPId)
		/// supplies a second display item, or null when there is none. An empty table gives an
		/// empty list.
		/// </summary>
		protected List<CooDataTableList> dataTable3List(DataTable dt,int categoryId,bool inherit)
		{
            var list = new List<CooDataTableList>();
			var categoryPat=pats.Find(r=>r.categoryId==categoryId);
			if(dt.Rows.Count>0)
			{
                if (inherit)
				{
					var parentPat=pats.Find(r=>categoryPat!=null&&r.ID==categoryPat.parentPId);
					if(categoryPat!=null)
					{
                        list = dt.AsEnumerable().Select(r => dr2dataTableList3(r, parentPat?.displayItem3, categoryPat.displayItem3)).ToList();
					}
					else
					{
                        list = dt.AsEnumerable().Select(r => dr2dataTableList3(r, null, null)).ToList();
					}
				}
				else
				{
					if(categoryPat!=null)
					{
                        list = dt.AsEnumerable().Select(r => dr2dataTableList3(r, null, categoryPat.displayItem3)).ToList();
					}
					else
					{
                        list = dt.AsEnumerable().Select(r => dr2dataTableList3(r, null, null)).ToList();
					}
				}
			}

			return list;
		}
        /// <summary>
        /// Defaults to the first page of up to 1000 rows.
        /// </summary>
        public ZENTEVIOTable GetTable2(string categoryIds,int? mainCategoryId,List<SearchCondition> lsc)
        {
            return GetTable2(categoryIds, mainCategoryId, lsc, 1, 1000);
        }
        /// <summary>
        /// Unlike GetTable2, this takes its selected columns from the viewCols string, widened by
        /// the columns the conditions refer to, rather than from a list of category ids.
        /// </summary>
        public ZENTEVIOTable GetTable3(int? mainCategoryId,List<SearchCondition> lsc,int? pageIndex,int? pageSize,string viewCols)
        {
            var result=new ZENTEVIOTable();
            result.mainCategoryId=mainCategoryId;


            var parameters = new List<SqlParameter>();
            var parameterIndex = 0;
            var batch = string.Empty;
            var orderby = string.Empty;


var viewPats=string2pats(viewCols);
viewPats=newViewPats(viewPats,lsc );
var selectSql=selectBuilding(viewPats,mainCategoryId);
// filterBuilding fills orderby through its ref argument, so it must run before the ROW_NUMBER
// wrapping below, which inserts that text into the query.
var filter=filterBuilding(lsc,mainCategoryId,ref parameters,ref parameterIndex,ref orderby);

var sql=selectSql+filter;



                // The pattern is anchored and case-sensitive, so the wrapping only takes place
                // when the built SQL starts with a lowercase "select ".
                sql = Regex.Replace(sql, "^select ", string.Format("select * from (select  ROW_NUMBER() OVER ( ORDER BY {0} ) AS RowNum ,", orderby));

                // Worked example: pageIndex 2 with pageSize 10 keeps RowNum 11 to 20, and
                // pageIndex 1 keeps rows 1 to pageSize.
                sql = sql + string.Format(" ) zz where RowNum>{0} and RowNum<={1}  ",(pageIndex-1)*pageSize,pageIndex*pageSize);


batch=batch+Environment.NewLine+Environment.NewLine+sql;

var ds = DataProvider.GetDataSet(batch, db_conn, parameters.ToArray());
// With no rows only an empty list is set and dt stays unset; mergeColumn checks dt before
// matching.
if(ds.Tables[0].Rows.Count==0)
{
    result.list=new List<object>();
	return result;
}
else
{
    result.list = ds.Tables[0].AsDynamicEnumerable().ToList();
    result.dt = ds.Tables[0];
	return result;
}



       }
        public ZENTEVIOTable GetTable2(string categoryIds,int? mainCategoryId,List<SearchCondition> lsc,int? pageIndex,int? pageSize)
		{
            var result=new ZENTEVIOTable();
            result.mainCategoryId=mainCategoryId;


            var parameters = new List<SqlParameter>();
            var parameterIndex = 0;
            var batch = string.Empty;
            var orderby = string.Empty;

var queryCategoryIds=newCategoryIds(categoryIds,lsc);


var selectSql=selectBuilding(queryCategoryIds);
var filter=filterBuilding(lsc,mainCategoryId,ref parameters,ref parameterIndex,ref orderby);


var sql=selectSql+filter;



                sql = Regex.Replace(sql, "^select ", string.Format("select * from (select  ROW_NUMBER() OVER ( ORDER BY {0} ) AS RowNum ,", orderby));

                sql = sql + string.Format(" ) zz where RowNum>{0} and RowNum<={1}  ", (pageIndex - 1) * pageSize, pageIndex * pageSize);


batch=batch+Environment.NewLine+Environment.NewLine+sql;


var ds = DataProvider.GetDataSet(batch, db_conn, parameters.ToArray());
if(ds.Tables[0].Rows.Count==0)
{
    result.list=new List<object>();
	return result;
}
else
{
    result.list = ds.Tables[0].AsDynamicEnumerable().ToList();
    result.dt = ds.Tables[0];
	return result;
}
        }
        public ZENTEVIORow GetRow(string categoryIds,int? mainCategoryId,List<SearchCondition> lsc)
		{
            var result=new ZENTEVIORow();
            result.mainCategoryId=mainCategoryId;


            var parameters = new List<SqlParameter>();
            var parameterIndex = 0;
            var batch = string.Empty;
            var orderby = string.Empty;

var queryCategoryIds=newCategoryIds(categoryIds,lsc);

var selectSql=selectBuilding(queryCategoryIds);
var filter=filterBuilding(lsc,mainCategoryId,ref parameters,ref parameterIndex,ref orderby);

var sql=selectSql+filter;

// Here the replacement ignores case and turns the query into a top 1 select, with no ROW_NUMBER
// paging; result.row stays null when nothing comes back.
sql=Regex.Replace(sql,"^select ", " select top 1 ",RegexOptions.IgnoreCase);


batch=batch+Environment.NewLine+Environment.NewLine+sql;



var ds = DataProvider.GetDataSet(batch, db_conn, parameters.ToArray());


if(ds.Tables[0].Rows.Count==0)
{
    result.row=null;
    return result;
}
else
{
    // row holds the dynamic form of the first row and dr holds the DataRow itself.
    result.row=ds.Tables[0].AsDynamicEnumerable().ToList()[0];
    result.dr=ds.Tables[0].Rows[0];


	return result;
}
        }
        public ZENTEVIORow GetRow3(int? mainCategoryId,List<SearchCondition> lsc,string viewCols)
		{
            var result=new ZENTEVIORow();
            result.mainCategoryId=mainCategoryId;


            var parameters = new List<SqlParameter>();
            var parameterIndex = 0;
            var batch = string.Empty;
            var orderby = string.Empty;


var viewPats=string2pats(viewCols);
viewPats=newViewPats(viewPats,lsc );
var selectSql=selectBuilding(viewPats,mainCategoryId);
var filter=filterBuilding(lsc,mainCategoryId,ref parameters,ref parameterIndex,ref orderby);

var sql=selectSql+filter;

sql=Regex.Replace(sql,"^select ", " select top 1 ",RegexOptions.IgnoreCase);


batch=batch+Environment.NewLine+Environment.NewLine+sql;



var ds = DataProvider.GetDataSet(batch, db_conn, parameters.ToArray());


if(ds.Tables[0].Rows.Count==0)
{
    result.row=null;
    return result;
}
else
{
    result.row=ds.Tables[0].AsDynamicEnumerable().ToList()[0];
    result.dr=ds.Tables[0].Rows[0];


	return result;
}
        }

        /// <summary>
        /// Reads its inputs from argsDic and keeps the defaults (empty lists, page 1 of 10, pageId
        /// 0) for any missing key. It builds viewCols from the patterns placed on page pageId,
        /// grouped by category, giving for example "{  5:[12,13] , 7:[20]  }".
        /// </summary>
        public DynamicPage3 GetTable()
		{

			var lsc=new List<SearchCondition>();



            var patterns = new List<CooItemPatternDTO>();
						
			var pageIndex=1;
			var pageSize=10;

			var pages=new List<CooPageDTO>();
var pageId=0;


var elements=new List<CooPageElementDTO>();

			
			iDebug("GetTableA");
			
			
			
			if(argsDic.ContainsKey("lsc")){lsc=argsDic["lsc"] as List<SearchCondition>;}
			if(argsDic.ContainsKey("pages")){ pages=argsDic["pages"] as List<CooPageDTO>;}
			
			if(argsDic.ContainsKey("patterns")){patterns=argsDic["patterns"] as List<CooItemPatternDTO>;}
			if(argsDic.ContainsKey("elements")){elements=argsDic["elements"] as List<CooPageElementDTO>;}
			
			if(argsDic.ContainsKey("pageIndex")){pageIndex=(int)argsDic["pageIndex"];}
			if(argsDic.ContainsKey("pageSize")){pageSize=(int)argsDic["pageSize"];}
            if (argsDic.ContainsKey("pageId")) { pageId = (int)argsDic["pageId"]; }

			iDebug("GetTableB");

            // Every page whose uri is not "/NewRecordFrom" contributes one sub-view entry.
            var otherPages = pages.Where(r => r.uri != "/NewRecordFrom").ToList();

            var pagePatternIds = elements.Where(x => x.pageId == pageId).Select(x => x.patternId.Value).ToList();

			
			
			
			var patternGroups=
				
				patterns.Where(r=>pagePatternIds.Contains(r.ID))
								.GroupBy(e=>e.categoryId.Value).Select(g=>g);
			
			
			iDebug("GetTableC");
			
			var subViewColList=new List<string>();
			
			var subViewCols=string.Empty;
            if(otherPages.Count()>0)
			{
                foreach (var otherPage in otherPages)
				{
					// For one such page, this pairs each page whose mainId is that page's ID with
					// the elements on it and their patterns. The pattern ids are then grouped by
					// category into one viewCols-style object for that page.
					var subPatternGroups=pages.SelectMany(c=>elements,(c,d)=>new {c,d}).SelectMany(a=>patterns,(a,e)=>new {a,e}).Where(a=>a.a.c.mainId==otherPage.ID&&a.a.d.pageId==a.a.c.ID&&a.a.d.patternId==a.e.ID).GroupBy(a=>a.e.categoryId.Value,a=>a.e).Select(g=>g);
                    List<string> categoryCols = new List<string>();
                    foreach (var categoryGroup in subPatternGroups)
                    {
                        categoryCols.Add(string.Format(" {0}:[{1}] ", categoryGroup.Key,
                                                      string.Join(",", categoryGroup.Select(x => x.ID))));
                    }

					var subViewCol=string.Format("{{ {0} }}",string.Join(",",categoryCols));
					
					subViewColList.Add(subViewCol);
				}
                // Two other pages give "[{ ... },{ ... }]"; with none, subViewCols stays empty and
                // is not passed on.
                subViewCols = string.Format("[{0}]", string.Join(",", subViewColList));
			}


            List<string> mainCategoryCols = new List<string>();
            foreach (var categoryGroup in patternGroups)
            {
                mainCategoryCols.Add(string.Format(" {0}:[{1}] ", categoryGroup.Key,
                                              string.Join(",", categoryGroup.Select(x => x.ID))));
            }
            var viewCols = string.Format("{{ {0} }}", string.Join(",", mainCategoryCols));


			var pageInfo=string.Format("{{ pageIndex:{0},pageSize:{1},pageExpression:\"\" }}" ,pageIndex,pageSize);

			// The main category comes from the first page with assemble 0.
			var mainPage=pages.FirstOrDefault(r=>r.assemble==0);
            var tableArgs = new Dictionary<string, object>();
            tableArgs.Add("GETTABLETYPE", 0);
            tableArgs.Add("mainCategoryId", mainPage.categoryId);
            tableArgs.Add("viewCols", viewCols);
            tableArgs.Add("pageInfo", pageInfo);
            tableArgs.Add("lsc", lsc);
            if (!string.IsNullOrWhiteSpace(subViewCols)) { tableArgs.Add("subViewCols", subViewCols); }


		    iDebug(viewCols);
		    return GetTable(tableArgs);
		}

/// <summary>
/// Undoes the markers that replace_datatable wraps around JSON cells. A quoted
/// "&lt;&lt;&lt;...&gt;&gt;&gt;" value loses its quotes and markers and one level of escaping, so
/// the cell becomes nested JSON instead of a string.
/// </summary>
public string replace_s2(string b)
{

    b = Regex.Replace(b, "<<<<", "{");
    b = Regex.Replace(b, ">>>>", "}");

    b = Regex.Replace(b, "\"<<<.*?>>>\"", match =>
    {
        var cellJson = match.Value;
        cellJson = Regex.Replace(cellJson, "(\"<<<|>>>\")", "");

        // Serializing the table escaped the cell's text once; this undoes it.
        cellJson = Regex.Replace(cellJson, "\\\\([\"\\\\])", "$1");
        return cellJson;
    });

    b = Regex.Replace(b, "T(d{2}:d{2}:d{2})", match =>
    {
        return " " + match.Groups[1].Value;
    });


    // Each FilePath value gets the file server as a prefix; "a/b.png" becomes fileServer +
    // "/a/b.png".
    b = Regex.Replace(b, "\"FilePath\":\"([^\"]+)\"", m =>
    {
        return "\"FilePath\":\"" + fileServer + "/" + m.Groups[1].Value + "\"";
    });

    return b;
}
/// <summary>
/// Changes the passed table in place. A cell is wrapped in "&lt;&lt;&lt;" and "&gt;&gt;&gt;" when
/// it starts with "[" or "{" and contains one of the listed keys, "[]" or "{}", so it survives
/// serialization as a recognizable string.
/// </summary>
public List<object> replace_datatable(DataTable dt)
{
    var list = new List<object>();

    foreach (DataRow r in dt.Rows)
    {
        foreach (DataColumn c in dt.Columns)
        {
            if (r[c.ColumnName] != DBNull.Value)
            {
                var cell = r[c.ColumnName].ToString();
                if (cell.Contains("\"att_identity\"") || cell.Contains("\"departmentName\"")
                  || cell.Contains("\"tagName\"") || cell.Contains("\"statusName\"") || cell.Contains("\"UserId\"")  || cell.Contains("[]")  || cell.Contains("{}"))
                {
                    if (cell.StartsWith("[") || cell.StartsWith("{")) {
                        r[c.ColumnName] = "<<<" + cell + ">>>";
                    }
                    
                }
            }
        }
    }

    var json = JsonConvert.SerializeObject(dt);

	// The balancing-group pattern matches each outermost {...} block and counts nested braces, so
	// each match is one serialized row including any embedded JSON.
	const string rowPattern="(?isx)\\{(?>\\{(?<Open>)|\\}(?<-Open>)|(?:(?![\\{\\}]).)*)*(?(Open)(?!))\\}";

	MatchCollection matches=Regex.Matches(json, rowPattern);

foreach (Match m in matches){
    var rowJson = m.Value;
    rowJson = replace_s2(rowJson);

    // Each row is cleaned up and deserialized on its own, so the list holds one dynamic JSON
    // object per table row.
    dynamic row=JsonConvert.DeserializeObject(rowJson);

    var rowObject=row as object;

    list.Add(rowObject);
}
    return list;
}
    }
}
