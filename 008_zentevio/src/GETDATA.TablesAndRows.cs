using System;
using System.Collections.Generic;
using System.Linq;
using MIDALOR.COM;
using MIDALOR.COM.SQLWrap;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Dynamic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;
using MIDALOR.COM.BIZHelper;
namespace zentevio
{
	public partial class GETDATA : ZENTEVIOBase
	{		
		protected List<CooDataTableList> dataTable3List(DataTable dt,int categoryId,bool inherit)
		{
            var list = new List<CooDataTableList>();
			var cpat=pats.Find(r=>r.categoryId==categoryId);
			if(dt.Rows.Count>0)
			{
                if (inherit)
				{
					var cparent=pats.Find(r=>cpat!=null&&r.ID==cpat.parentPId);
					if(cpat!=null)
					{
                        list = dt.AsEnumerable().Select(r => dr2dataTableList3(r, cparent?.displayItem3, cpat.displayItem3)).ToList();
					}
					else
					{
                        list = dt.AsEnumerable().Select(r => dr2dataTableList3(r, null, null)).ToList();
					}
				}
				else
				{
					if(cpat!=null)
					{
                        list = dt.AsEnumerable().Select(r => dr2dataTableList3(r, null, cpat.displayItem3)).ToList();
					}
					else
					{
                        list = dt.AsEnumerable().Select(r => dr2dataTableList3(r, null, null)).ToList();
					}
				}
			}

			return list;
		}
        public ZENTEVIOTable GetTable2(string categoryIds,int? mainCategoryId,List<SearchCondition> lsc)
        {
            return GetTable2(categoryIds, mainCategoryId, lsc, 1, 1000);
        }
        public ZENTEVIOTable GetTable3(int? mainCategoryId,List<SearchCondition> lsc,int? pageIndex,int? pageSize,string viewCols)
        {
            var tables = new DataTable();
            var result=new ZENTEVIOTable();
            result.mainCategoryId=mainCategoryId;


            var parameters = new List<SqlParameter>();
            var numberPara = 0;
            var sb = string.Empty;
            var orderby = string.Empty;


var pats=string2pats(viewCols);
pats=newViewPats(pats,lsc );
var sSelect=selectBuilding(pats,mainCategoryId);
var filter=filterBuilding(lsc,mainCategoryId,ref parameters,ref numberPara,ref orderby);

var sql=sSelect+filter;



                sql = Regex.Replace(sql, "^select ", string.Format("select * from (select  ROW_NUMBER() OVER ( ORDER BY {0} ) AS RowNum ,", orderby));

                sql = sql + string.Format(" ) zz where RowNum>{0} and RowNum<={1}  ",(pageIndex-1)*pageSize,pageIndex*pageSize);


sb=sb+Environment.NewLine+Environment.NewLine+sql;

var ds = DataProvider.GetDataSet(sb, db_conn, parameters.ToArray());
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
            var tables = new DataTable();
            var result=new ZENTEVIOTable();
            result.mainCategoryId=mainCategoryId;


            var parameters = new List<SqlParameter>();
            var numberPara = 0;
            var sb = string.Empty;
            var orderby = string.Empty;

var cs=categoryIds.Split(',');
var clist=cs.Select(x=>Convert.ToInt32(x) ).ToList();


var tempcategoryIds=categoryIds;
tempcategoryIds=newCategoryIds(tempcategoryIds,lsc);


var sSelect=selectBuilding(tempcategoryIds);
var filter=filterBuilding(lsc,mainCategoryId,ref parameters,ref numberPara,ref orderby);


var sql=sSelect+filter;



                sql = Regex.Replace(sql, "^select ", string.Format("select * from (select  ROW_NUMBER() OVER ( ORDER BY {0} ) AS RowNum ,", orderby));

                sql = sql + string.Format(" ) zz where RowNum>{0} and RowNum<={1}  ", (pageIndex - 1) * pageSize, pageIndex * pageSize);


sb=sb+Environment.NewLine+Environment.NewLine+sql;


var ds = DataProvider.GetDataSet(sb, db_conn, parameters.ToArray());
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
            var tables = new DataTable();
            var result=new ZENTEVIORow();
            result.mainCategoryId=mainCategoryId;


            var parameters = new List<SqlParameter>();
            var numberPara = 0;
            var sb = string.Empty;
            var orderby = string.Empty;

var cs=categoryIds.Split(',');
var clist=cs.Select(x=>Convert.ToInt32(x) ).ToList();


var tempcategoryIds=categoryIds;
tempcategoryIds=newCategoryIds(tempcategoryIds,lsc);

var sSelect=selectBuilding(tempcategoryIds);
var filter=filterBuilding(lsc,mainCategoryId,ref parameters,ref numberPara,ref orderby);

var sql=sSelect+filter;

var sqlFind=string.Empty;
sqlFind=Regex.Replace(sql,@"^select[\s\S]*?from", "select count(*) from ");
sql=Regex.Replace(sql,"^select ", " select top 1 ",RegexOptions.IgnoreCase);


sb=sb+Environment.NewLine+Environment.NewLine+sql;



var ds = DataProvider.GetDataSet(sb, db_conn, parameters.ToArray());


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
        public ZENTEVIORow GetRow3(int? mainCategoryId,List<SearchCondition> lsc,string viewCols)
		{
            var tables = new DataTable();
            var result=new ZENTEVIORow();
            result.mainCategoryId=mainCategoryId;


            var parameters = new List<SqlParameter>();
            var numberPara = 0;
            var sb = string.Empty;
            var orderby = string.Empty;


var pats=string2pats(viewCols);
pats=newViewPats(pats,lsc );
var sSelect=selectBuilding(pats,mainCategoryId);
var filter=filterBuilding(lsc,mainCategoryId,ref parameters,ref numberPara,ref orderby);

var sql=sSelect+filter;

var sqlFind=string.Empty;
sqlFind=Regex.Replace(sql,@"^select[\s\S]*?from", "select count(*) from ");
sql=Regex.Replace(sql,"^select ", " select top 1 ",RegexOptions.IgnoreCase);


sb=sb+Environment.NewLine+Environment.NewLine+sql;



var ds = DataProvider.GetDataSet(sb, db_conn, parameters.ToArray());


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

        public DynamicPage3 GetTable()
		{
			var args=argsDic;
			var configs=configurations;

			var lsc=new List<SearchCondition>();

			var user=new cUser();


            var patterns = new List<CooItemPatternDTO>();
						
			var pageIndex=1;
			var pageSize=10;

			var pages=new List<CooPageDTO>();
var pageId=0;


var elements=new List<CooPageElementDTO>();

			
			iDebug("GetTableA");
			
			
			
			if(args.ContainsKey("lsc")){lsc=args["lsc"] as List<SearchCondition>;}
			if(args.ContainsKey("pages")){ pages=args["pages"] as List<CooPageDTO>;}
            if (args.ContainsKey("user")) { user = args["user"] as cUser; }
			
			if(args.ContainsKey("patterns")){patterns=args["patterns"] as List<CooItemPatternDTO>;}
			if(args.ContainsKey("elements")){elements=args["elements"] as List<CooPageElementDTO>;}
			
			if(args.ContainsKey("pageIndex")){pageIndex=(int)args["pageIndex"];}
			if(args.ContainsKey("pageSize")){pageSize=(int)args["pageSize"];}
            if (args.ContainsKey("pageId")) { pageId = (int)args["pageId"]; }

			iDebug("GetTableB");

            var subPage= pages.FirstOrDefault(r => r.uri == "/NewRecordFrom");
            var eles = pages.Where(r => r.uri != "/NewRecordFrom").ToList();

            var ele1 = elements.Where(x => x.pageId == pageId).Select(x => x.patternId.Value).ToList();

			
			
			
			var patternGroup=
				
				patterns.Where(r=>ele1.Contains(r.ID))
								.GroupBy(e=>e.categoryId.Value).Select(g=>g);
			
			
			iDebug("GetTableC");
			
			var jsons2=new List<string>();
			
			var strs=string.Empty;
            if(eles.Count()>0)
			{
                foreach (var ele in eles)
				{
					var patterns3=pages.SelectMany(c=>elements,(c,d)=>new {c,d}).SelectMany(a=>patterns,(a,e)=>new {a,e}).Where(a=>a.a.c.mainId==ele.ID&&a.a.d.pageId==a.a.c.ID&&a.a.d.patternId==a.e.ID).GroupBy(a=>a.e.categoryId.Value,a=>a.e).Select(g=>g);
                    List<string> catejsonobj = new List<string>();
                    foreach (var g in patterns3)
                    {
                        catejsonobj.Add(string.Format(" {0}:[{1}] ", g.Key,
                                                      string.Join(",", g.Select(x => x.ID))));
                    }

					var strs2=string.Format("{{ {0} }}",string.Join(",",catejsonobj));
					
					jsons2.Add(strs2);
				}
                strs = string.Format("[{0}]", string.Join(",", jsons2));
			}


            List<string> catejsonobj3 = new List<string>();
            foreach (var g in patternGroup)
            {
                catejsonobj3.Add(string.Format(" {0}:[{1}] ", g.Key,
                                              string.Join(",", g.Select(x => x.ID))));
            }
            var strs3g = string.Format("{{ {0} }}", string.Join(",", catejsonobj3));


			var jsonview2=string.Format("{{ pageIndex:{0},pageSize:{1},pageExpression:\"\" }}" ,pageIndex,pageSize);

			var mainpage=pages.FirstOrDefault(r=>r.assemble==0);
            var others = new Dictionary<string, object>();
            others.Add("GETTABLETYPE", 0);
            others.Add("mainCategoryId", mainpage.categoryId);
            others.Add("viewCols", strs3g);
            others.Add("pageInfo", jsonview2);
            others.Add("lsc", lsc);
            if (!string.IsNullOrWhiteSpace(strs)) { others.Add("subViewCols", strs); }


		    iDebug(strs3g);
		    return GetTable(others);
		}

public string replace_s2(string b)
{

    b = Regex.Replace(b, "<<<<", "{");
    b = Regex.Replace(b, ">>>>", "}");

    b = Regex.Replace(b, "\"<<<.*?>>>\"", match =>
    {
        var mstr = match.Value;
        mstr = Regex.Replace(mstr, "(\"<<<|>>>\")", "");

        // Serializing the table escaped the cell's text once; this undoes it.
        mstr = Regex.Replace(mstr, "\\\\([\"\\\\])", "$1");
        return mstr;
    });

    b = Regex.Replace(b, "T(d{2}:d{2}:d{2})", match =>
    {
        return " " + match.Groups[1].Value;
    });


    var presite = fileServer;
    b = Regex.Replace(b, "\"FilePath\":\"([^\"]+)\"", m =>
    {
        return "\"FilePath\":\"" + presite + "/" + m.Groups[1].Value + "\"";
    });

    return b;
}
public List<object> replace_datatable(DataTable dt)
{
    var list = new List<object>();

    foreach (DataRow r in dt.Rows)
    {
        foreach (DataColumn c in dt.Columns)
        {
            if (r[c.ColumnName] != DBNull.Value)
            {
                var str = r[c.ColumnName].ToString();
                if (str.Contains("\"att_identity\"") || str.Contains("\"departmentName\"")
                  || str.Contains("\"tagName\"") || str.Contains("\"statusName\"") || str.Contains("\"UserId\"")  || str.Contains("[]")  || str.Contains("{}"))
                {
                    if (str.StartsWith("[") || str.StartsWith("{")) {
                        r[c.ColumnName] = "<<<" + str + ">>>";
                    }
                    
                }
            }
        }
    }

    var json = JsonConvert.SerializeObject(dt);

	const string pattern1="(?isx)\\{(?>\\{(?<Open>)|\\}(?<-Open>)|(?:(?![\\{\\}]).)*)*(?(Open)(?!))\\}";

	MatchCollection mc=Regex.Matches(json, pattern1);

foreach (Match m in mc){
    var b = m.Value;
    b = replace_s2(b);

    dynamic cv=JsonConvert.DeserializeObject(b);

    var list2=cv as object;

    list.Add(list2);
}
    return list;
}
    }
}
