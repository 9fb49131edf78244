using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SqlClient;

using Newtonsoft.Json;
using MIDALOR.COM.SQLWrap;
using CyvaVel.WcfCommon.DTO;


namespace zentevio
{
	public partial class GETDATA : ZENTEVIOBase
	{
		public DynamicPage3 GetTable( Dictionary<string, object> z )
		{

			var tb = new DataTable();
			var rb = new DynamicPage3();

			if (!z.ContainsKey("GETTABLETYPE")) { return rb; }
			var queryType = (int)z["GETTABLETYPE"];

			int? page = 1;
			int? rows = 10;
			var sidx = string.Empty;
			var parameters = new List<SqlParameter>();
			int totalRecords = 0;
			var pps2 = pats;

			#region Debug

			var debugStr = string.Empty;


			#endregion


			int? mainCategoryId = (int?)z["mainCategoryId"];
			var pages = argsDic["pages"] as List<CooPageDTO>;
			var myPages = new List<CooPageEventDTO>();

			if (argsDic.ContainsKey("events")) {
				myPages = argsDic["events"] as List<CooPageEventDTO>;
			}


			var tabPages = pages.FirstOrDefault(x => x.pageType == 10); //主区域Tab
			var eventPages = pages.FirstOrDefault(x => x.pageType == 13);//事件区域

			var colsCal = string.Empty;
			var subColsCal = string.Empty;

			var tabEvents = myPages.SelectMany(
								c => pages, (c,d)=>new{c,d}).Where(a=>a.c.pageId==a.d.ID && a.d.pageType==13
								)
								.Select(a=>a.c).ToList();

			switch (queryType)
			{
				//GetTable序列化加载
				case 0:
					{

					#region prePareVar

					GetPageInfo((string)z["pageInfo"], ref page, ref rows, ref sidx);
					var viewPats = string2pats((string)z["viewCols"]);
					if (page < 1) page = 1;

					var lsc = (List<SearchCondition>)z["lsc"];
					var joinCols = string.Empty;


					viewPats = newViewPats(viewPats, lsc);


					var viewPieces1 = selectBuilding(viewPats, mainCategoryId);
					var viewPieces2 = filterBuilding(lsc, mainCategoryId, ref parameters,ref totalRecords, ref joinCols);

					var viewPieces = viewPieces1 + viewPieces2;


					if ( tabEvents.Any() ) {

						colsCal = tabEvents[0].eventSource;
						subColsCal = tabEvents[0].eventSource;

						colsCal = makeCalFormula(colsCal, viewPats);
						colsCal = "," + colsCal;
					}

					var sqlpagecount  = string.Empty;
					sqlpagecount = Regex.Replace(viewPieces, @"^select[\s\S]*?from", string.Format("select count(*) {0} from ", colsCal));

					var sqlserver_indentity = string.Format(" CyvaVel_{0}.server_identity ,CyvaVel_{0}.ID , ", mainCategoryId);
					if (viewPats.Any(x => x.cptColName == "ID"))
					{
						sqlserver_indentity = string.Empty;
					}
					viewPieces = Regex.Replace(viewPieces, @"^select\s*?1[^,]*?,", string.Format("select * from (select  ROW_NUMBER() OVER ( ORDER BY {0} ) AS RowNum, {1}", joinCols, sqlserver_indentity));
					viewPieces = viewPieces + @" ) zz where RowNum>{0} and RowNum<={1}  ".Replace("{0}", ((page - 1) * rows).ToString()).Replace("{1}", (page * rows).ToString());

					debugStr = debugStr + Environment.NewLine + Environment.NewLine + viewPieces;

					debugStr = debugStr + Environment.NewLine + Environment.NewLine + sqlpagecount;


					#endregion

					}

					break;
			}

			iDebug("buildSql", debugStr);


			var ds = DataProvider.GetDataSet(debugStr, db_conn, parameters.ToArray());

			#region Mapping 关联字段
			var ds2 = new DataSet();
			var str_att = new List<string>();
			var str_Author = new List<string>();
			var str_status = new List<int?>();

			switch (queryType)
			{
				case 0:
					{
						var viewPats = string2pats((string)z["viewCols"]);

						var dt = makeIntelligenceFullThin(mainCategoryId, viewPats, ds.Tables[0], ref str_att, ref str_Author, ref str_status);

						ds2.Tables.Add(dt);
						break;
					}
			}
			#endregion



			iDebug(ds.Tables[0]);
			iDebug(str_Author);




			var subDs = new DataSet();
			var subDs2 = new DataSet();
			var subDs3 = new List<CooViewJoinDTO>();

			if (z.ContainsKey("subViewCols"))
			{
				var mainPat = pats.FirstOrDefault(x => x.categoryId == mainCategoryId && x.cptColName == "ID");

				var identities = new List<Guid?>();
				identities = ds.Tables[0].AsEnumerable().Select(c => c.Field<Guid?>("server_identity")).ToList();


				if(identities.Count ==0 ) identities.Add(Guid.Empty);

				var sub_viewPats = matchListString((string)z["subViewCols"]);

				iDebug(sub_viewPats);

				foreach (var sub_viewPat in sub_viewPats)
				{
					var list = string2pats(sub_viewPat);

					if( !list.Any(y => y.cptColName == "ID" ) ) { list.Add(mainPat); }

					var chainCategories = new List<int>();
					var subCount = subDs.Tables.Count;
					var tc2 = chainJoins(parseMainCategoryId(sub_viewPat), mainCategoryId, viewJoins, ref chainCategories);

					if( tc2 ) {
						var sub_viewPieces1 = selectBuilding(list, parseMainCategoryId(sub_viewPat),true);
						var sub_viewJoins = viewJoins.FirstOrDefault(a => a.viewMainId == mainCategoryId && a.mainCateId == parseMainCategoryId(sub_viewPat) );

						if( sub_viewJoins != null ) {
							subDs3.Add( sub_viewJoins );

							var debugStr2 = string.Empty;
							debugStr2 = sub_viewPieces1 + string.Format("  where 1=1 and CyvaVel_{2}.status>0 and  CyvaVel_{0}.server_identity  in  ('{1}') ", mainCategoryId, string.Join("','",identities), parseMainCategoryId(sub_viewPat) );

							iDebug(debugStr2);

							var tbx = DataProvider.GetDataTable(debugStr2, db_conn);

							var subtb2 = makeIntelligenceFullThin(parseMainCategoryId(sub_viewPat), list, tbx, ref str_att, ref str_Author, ref str_status);
							subDs.Tables.Add(subtb2);
						}

					}
					// A sub-view that gets no table keeps its place with an empty one, so the
					// i-th table below stays the i-th sub-view's.
					if (subDs.Tables.Count == subCount) subDs.Tables.Add(new DataTable());

				}


			}



			var boolSp = false;
			if (str_att.Count + str_Author.Count + str_status.Count > 0) {
				boolSp = true;
			}

			str_att = str_att.Where(x => !string.IsNullOrWhiteSpace(x) ).ToList();
			str_Author = str_Author.Where(x => !string.IsNullOrWhiteSpace(x) ).ToList();

			if(str_att.Count ==0 ) str_att.Add(Guid.Empty.ToString());
			if(str_Author.Count ==0 ) str_Author.Add(Guid.Empty.ToString());
			if(str_status.Count ==0 ) str_status.Add(0);


			var dict_att = new Dictionary<string,string>();
			var dict_Author = new Dictionary<string,string>();
			var dict_status = new Dictionary<int, string>();
			var dict_department = new Dictionary<int, string>();

			var viewPats1 = string2pats((string)z["viewCols"]);

			if(boolSp || viewPats1.Any(x=>x.pTypeId == + 26)) {

				var sqltext2 = string.Format(@"
					select * from attachment where att_identity in ('{0}')
					select * from aspnet_users  where UserId in ('{1}')
					select *  from cooStatus where ID in ({2})
					
					", string.Join("','", safeGuids(str_att))
				, string.Join("','", safeGuids(str_Author))
				, string.Join(",", str_status)
				);

				if(viewPats1.Any(x=>x.pTypeId == 26 )) {
					sqltext2 = sqltext2 + " select * from department ";
				}

				var ds3 = DataProvider.GetDataSet(sqltext2, db_conn);

					// 文件关联
				dict_att = ds3.Tables[0].AsEnumerable().Select(
					c => new { att_identity = c.Field<Guid?>("att_identity").ToString().ToLower(), FilePath = c.Field<string>("FilePath") }
				).ToList().Distinct().ToDictionary(x => x.att_identity, x => x.FilePath);


					// 人名
				dict_Author = ds3.Tables[1].AsEnumerable().Select(
					c => new { UserId = c.Field<Guid?>("UserId").ToString().ToLower(), XingMing = (string)c.Field<string>("XingMing") }
				).ToList().Distinct().ToDictionary(x => x.UserId, x => x.XingMing);


					//状态
				dict_status = ds3.Tables[2].AsEnumerable().Select(
					c => new { ID = c.Field<int?>("ID").Value, statusName = (string)c.Field<string>("statusName") }
				).ToList().Distinct().ToDictionary(x => x.ID, x => x.statusName);

				if(viewPats1.Any(x=>x.pTypeId == 26)) {


					//部门
					dict_department = ds3.Tables[3].AsEnumerable().Select(
						c => new { ID = c.Field<int?>("ID").Value, departmentName = (string)c.Field<string>("departmentName") }
					).ToList().ToDictionary(x => x.ID, x => x.departmentName);
				}

				var viewPats2 = string2pats((string)z["viewCols"]);

				#region View Mapping
				switch (queryType)
				{
					case 0:
						{
							tb = mappingResource(viewPats2, ds2.Tables[0], ref dict_att
										, ref dict_Author, ref dict_status, ref dict_department);
							break;
						}
				}
				#endregion

				var dsTemp = new Dictionary<string , DataTable>();

				if(z.ContainsKey("subViewCols"))
				{
					var sub_viewPats = matchListString((string)z["subViewCols"]);
					var mainPat = pats.FirstOrDefault(x=>x.categoryId ==mainCategoryId && x.cptColName == "ID");

					iDebug("subViewCols",sub_viewPats);

					for(int i = 0; i < sub_viewPats.Count; i ++)
					{
						var vp = string2pats(sub_viewPats[i]);
						var t = mappingResource(vp, subDs.Tables[i], ref dict_att
										, ref dict_Author, ref dict_status );
						subDs2.Tables.Add(t.Copy() );
					}

					iDebug(subDs2);
					iDebug("subDs2");

					foreach(DataRow dr in tb.Rows)
					{
						var dtTemp = new DataTable();
						for(int i =0; i < sub_viewPats.Count; i ++)
						{
							var colss = subDs2.Tables[i].AsEnumerable();
							var bbn = colss.Where( a=>a.Field<Guid?>(string.Format("c{0}rowid",mainCategoryId)) ==dr.Field<Guid?>("server_identity")).ToList();
							dtTemp = bbn.Count >0 ? bbn.CopyToDataTable() : new DataTable();
							dsTemp.Add(string.Format("{0}_{1}",parseMainCategoryId(sub_viewPats[i]) ,dr["server_identity"].ToString().ToLower()), dtTemp);
						}
					}
				}

				rb.listItems = tb;

				rb.StatisticsSTR = getCalFormula(subColsCal, ds.Tables[1]);
				rb.itemCount = Convert.ToInt32(ds.Tables[1].Rows[0][0]);
				rb.outlist = dsTemp;

			}
			else
			{
				var dsTemp = new Dictionary<string , DataTable>();

				if(z.ContainsKey("subViewCols"))
				{
					var sub_viewPats = matchListString((string)z["subViewCols"]);
					foreach(DataRow dr in tb.Rows)
					{
						var dtTemp = new DataTable();
						for(int i =0; i < sub_viewPats.Count; i ++)
						{
							var colss = subDs2.Tables[i].AsEnumerable();
							var bbn = colss.Where( a=>a.Field<Guid?>(string.Format("c{0}rowid",mainCategoryId)) ==dr.Field<Guid?>("server_identity")).ToList();
							if( bbn.Count >0 ) dtTemp = bbn.CopyToDataTable();
							dsTemp.Add(string.Format("{0}_{1}",parseMainCategoryId(sub_viewPats[i]) ,dr["server_identity"].ToString().ToLower()), dtTemp);
						}
					}
				}


				rb.listItems = ds2.Tables[0];
				rb.StatisticsSTR = getCalFormula(subColsCal, ds.Tables[1]);
				rb.itemCount = Convert.ToInt32(ds.Tables[1].Rows[0][0]);
				rb.outlist = dsTemp;
			}

			return rb;
		}

		private static IEnumerable<string> safeGuids(IEnumerable<string> values)
		{
			return values.Select(x => { Guid g; return Guid.TryParse(x, out g) ? g.ToString() : Guid.Empty.ToString(); });
		}
	}
}
