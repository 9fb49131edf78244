/*
 * Serves one page of a main category's records for query type 0, the only type handled. It builds
 * a select and a filter, numbers rows with ROW_NUMBER for the page window and adds a count query,
 * and both run as one batch. Attachment, user and status ids gathered from the page and any
 * sub-views feed one lookup batch, whose dictionaries mappingResource applies. Sub-view rows,
 * queried by the page's identities, are split per item into outlist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SqlClient;

using MIDALOR.COM.SQLWrap;
using CyvaVel.WcfCommon.DTO;


namespace zentevio
{
	public partial class GETDATA : ZENTEVIOBase
	{
		public DynamicPage3 GetTable( Dictionary<string, object> z )
		{

			var listItems = new DataTable();
			var result = new DynamicPage3();

			// Without GETTABLETYPE an empty DynamicPage3 comes back before any query runs.
			if (!z.ContainsKey("GETTABLETYPE")) { return result; }
			var queryType = (int)z["GETTABLETYPE"];

			int? pageIndex = 1;
			int? pageSize = 10;
			var pageExpression = string.Empty;
			var parameters = new List<SqlParameter>();
			int parameterIndex = 0;

			#region Debug

			var batchSql = string.Empty;


			#endregion


			int? mainCategoryId = (int?)z["mainCategoryId"];
			var pages = argsDic["pages"] as List<CooPageDTO>;
			var pageEvents = new List<CooPageEventDTO>();

			if (argsDic.ContainsKey("events")) {
				pageEvents = argsDic["events"] as List<CooPageEventDTO>;
			}


			var colsCal = string.Empty;
			var subColsCal = string.Empty;

			// Pairs every event with every page and keeps the events whose page has pageType 13;
			// only the first such event's eventSource feeds the calculated columns.
			var tabEvents = pageEvents.SelectMany(
								c => pages, (c,d)=>new{c,d}).Where(a=>a.c.pageId==a.d.ID && a.d.pageType==13
								)
								.Select(a=>a.c).ToList();

			switch (queryType)
			{
				//GetTable序列化加载
				case 0:
					{

					#region prePareVar

					GetPageInfo((string)z["pageInfo"], ref pageIndex, ref pageSize, ref pageExpression);
					var viewPats = string2pats((string)z["viewCols"]);
					// A page index below 1 becomes 1, so the row window never starts below row 0.
					if (pageIndex < 1) pageIndex = 1;

					var lsc = (List<SearchCondition>)z["lsc"];
					var joinCols = string.Empty;


					viewPats = newViewPats(viewPats, lsc);


					var selectSql = selectBuilding(viewPats, mainCategoryId);
					// filterBuilding appends numbered parameters and fills joinCols, which becomes
					// the ORDER BY of the row numbering.
					var filterSql = filterBuilding(lsc, mainCategoryId, ref parameters,ref parameterIndex, ref joinCols);

					var pageSql = selectSql + filterSql;


					if ( tabEvents.Any() ) {

						colsCal = tabEvents[0].eventSource;
						subColsCal = tabEvents[0].eventSource;

						colsCal = makeCalFormula(colsCal, viewPats);
						colsCal = "," + colsCal;
					}

					// The lazy match swaps everything from the leading select to the first from
					// for count(*) plus any tab-event columns, keeping the page query's from and
					// where.
					var countSql = Regex.Replace(pageSql, @"^select[\s\S]*?from", string.Format("select count(*) {0} from ", colsCal));

					var identityColumns = string.Format(" CyvaVel_{0}.server_identity ,CyvaVel_{0}.ID , ", mainCategoryId);
					if (viewPats.Any(x => x.cptColName == "ID"))
					{
						identityColumns = string.Empty;
					}
					// The select has to start with "select 1" and a comma: that first column is
					// replaced by the row number over joinCols, and the query becomes the inner
					// part of a derived table.
					pageSql = Regex.Replace(pageSql, @"^select\s*?1[^,]*?,", string.Format("select * from (select  ROW_NUMBER() OVER ( ORDER BY {0} ) AS RowNum, {1}", joinCols, identityColumns));
					// The window keeps rows after (page-1)*size up to page*size, e.g. page 3 of
					// size 10 keeps RowNum 21 to 30.
					pageSql = pageSql + @" ) zz where RowNum>{0} and RowNum<={1}  ".Replace("{0}", ((pageIndex - 1) * pageSize).ToString()).Replace("{1}", (pageIndex * pageSize).ToString());

					// The page query goes first and the count second, so table 0 of the data set
					// is the page and table 1 the count.
					batchSql = batchSql + Environment.NewLine + Environment.NewLine + pageSql;

					batchSql = batchSql + Environment.NewLine + Environment.NewLine + countSql;


					#endregion

					}

					break;
			}

			iDebug("buildSql", batchSql);


			var ds = DataProvider.GetDataSet(batchSql, db_conn, parameters.ToArray());

			#region Mapping 关联字段
			var thinTables = new DataSet();
			var attIds = new List<string>();
			var userIds = new List<string>();
			var statusIds = new List<int?>();

			switch (queryType)
			{
				case 0:
					{
						var viewPats = string2pats((string)z["viewCols"]);

						// makeIntelligenceFullThin adds the attachment, user and status ids it
						// meets to the three lists by ref, for the lookup batch below.
						var thinTable = makeIntelligenceFullThin(mainCategoryId, viewPats, ds.Tables[0], ref attIds, ref userIds, ref statusIds);

						thinTables.Tables.Add(thinTable);
						break;
					}
			}
			#endregion



			iDebug(ds.Tables[0]);
			iDebug(userIds);




			var subTables = new DataSet();
			var mappedSubTables = new DataSet();
			var subJoins = new List<CooViewJoinDTO>();

			if (z.ContainsKey("subViewCols"))
			{
				var mainPat = pats.FirstOrDefault(x => x.categoryId == mainCategoryId && x.cptColName == "ID");

				// Identities of the page's rows; an empty page gets Guid.Empty so the quoted
				// in-list below still holds one GUID literal.
				var identities = ds.Tables[0].AsEnumerable().Select(c => c.Field<Guid?>("server_identity")).ToList();


				if(identities.Count ==0 ) identities.Add(Guid.Empty);

				var subViewCols = matchListString((string)z["subViewCols"]);

				iDebug(subViewCols);

				foreach (var subViewCol in subViewCols)
				{
					var subPats = string2pats(subViewCol);

					if( !subPats.Any(y => y.cptColName == "ID" ) ) { subPats.Add(mainPat); }

					var chainCategories = new List<int>();
					var subCount = subTables.Tables.Count;
					// A sub-view is queried only when chainJoins links it to the main category and
					// a view join with this viewMainId and mainCateId exists.
					var chained = chainJoins(parseMainCategoryId(subViewCol), mainCategoryId, viewJoins, ref chainCategories);

					if( chained ) {
						var subSelectSql = selectBuilding(subPats, parseMainCategoryId(subViewCol),true);
						var subJoin = viewJoins.FirstOrDefault(a => a.viewMainId == mainCategoryId && a.mainCateId == parseMainCategoryId(subViewCol) );

						if( subJoin != null ) {
							subJoins.Add( subJoin );

							// {0} is the main category, {1} the page identities and {2} the sub
							// category; only sub rows with status above 0 come back.
							var subSql = subSelectSql + string.Format("  where 1=1 and CyvaVel_{2}.status>0 and  CyvaVel_{0}.server_identity  in  ('{1}') ", mainCategoryId, string.Join("','",identities), parseMainCategoryId(subViewCol) );

							iDebug(subSql);

							var subRows = DataProvider.GetDataTable(subSql, db_conn);

							var subThinTable = makeIntelligenceFullThin(parseMainCategoryId(subViewCol), subPats, subRows, ref attIds, ref userIds, ref statusIds);
							subTables.Tables.Add(subThinTable);
						}

					}
					// A sub-view that gets no table keeps its place with an empty one, so the
					// i-th table below stays the i-th sub-view's.
					if (subTables.Tables.Count == subCount) subTables.Tables.Add(new DataTable());

				}


			}



			var hasReferences = attIds.Count + userIds.Count + statusIds.Count > 0;

			attIds = attIds.Where(x => !string.IsNullOrWhiteSpace(x) ).ToList();
			userIds = userIds.Where(x => !string.IsNullOrWhiteSpace(x) ).ToList();

			if(attIds.Count ==0 ) attIds.Add(Guid.Empty.ToString());
			if(userIds.Count ==0 ) userIds.Add(Guid.Empty.ToString());
			if(statusIds.Count ==0 ) statusIds.Add(0);


			var attDic = new Dictionary<string,string>();
			var userDic = new Dictionary<string,string>();
			var statusDic = new Dictionary<int, string>();
			var departmentDic = new Dictionary<int, string>();

			var mainViewPats = string2pats((string)z["viewCols"]);

			// Lookups and mapping run when any id was collected or a view column has pTypeId 26;
			// otherwise the else branch returns the thin page unmapped.
			if(hasReferences || mainViewPats.Any(x=>x.pTypeId == 26)) {

				var lookupSql = string.Format(@"
					select * from attachment where att_identity in ('{0}')
					select * from aspnet_users  where UserId in ('{1}')
					select *  from cooStatus where ID in ({2})
					
					", string.Join("','", safeGuids(attIds))
				, string.Join("','", safeGuids(userIds))
				, string.Join(",", statusIds)
				);

				// The department query is the fourth result only for pTypeId 26, which is why
				// Tables[3] is read under the same test.
				if(mainViewPats.Any(x=>x.pTypeId == 26 )) {
					lookupSql = lookupSql + " select * from department ";
				}

				// Results come in batch order: attachments, users, statuses, then departments.
				// Distinct drops repeated key and value pairs, but one key with two different
				// values makes ToDictionary throw.
				var lookups = DataProvider.GetDataSet(lookupSql, db_conn);

					// 文件关联
				attDic = lookups.Tables[0].AsEnumerable().Select(
					c => new { att_identity = c.Field<Guid?>("att_identity").ToString().ToLower(), FilePath = c.Field<string>("FilePath") }
				).ToList().Distinct().ToDictionary(x => x.att_identity, x => x.FilePath);


					// 人名
				userDic = lookups.Tables[1].AsEnumerable().Select(
					c => new { UserId = c.Field<Guid?>("UserId").ToString().ToLower(), XingMing = c.Field<string>("XingMing") }
				).ToList().Distinct().ToDictionary(x => x.UserId, x => x.XingMing);


					//状态
				statusDic = lookups.Tables[2].AsEnumerable().Select(
					c => new { ID = c.Field<int?>("ID").Value, statusName = c.Field<string>("statusName") }
				).ToList().Distinct().ToDictionary(x => x.ID, x => x.statusName);

				if(mainViewPats.Any(x=>x.pTypeId == 26)) {


					//部门
					departmentDic = lookups.Tables[3].AsEnumerable().Select(
						c => new { ID = c.Field<int?>("ID").Value, departmentName = c.Field<string>("departmentName") }
					).ToList().ToDictionary(x => x.ID, x => x.departmentName);
				}

				var mappingPats = string2pats((string)z["viewCols"]);

				#region View Mapping
				switch (queryType)
				{
					case 0:
						{
							// Only the main table gets departments; sub-views use the overload
							// that passes an empty department dictionary.
							listItems = mappingResource(mappingPats, thinTables.Tables[0], ref attDic
										, ref userDic, ref statusDic, ref departmentDic);
							break;
						}
				}
				#endregion

				// Keys join the sub category and the item's lower-case identity, e.g. "12_" then
				// the identity; two page rows with the same identity make Add throw.
				var subRowsByItem = new Dictionary<string , DataTable>();

				if(z.ContainsKey("subViewCols"))
				{
					var subViewCols = matchListString((string)z["subViewCols"]);
					var mainPat = pats.FirstOrDefault(x=>x.categoryId ==mainCategoryId && x.cptColName == "ID");

					iDebug("subViewCols",subViewCols);

					for(int i = 0; i < subViewCols.Count; i ++)
					{
						var subPats = string2pats(subViewCols[i]);
						var mappedSub = mappingResource(subPats, subTables.Tables[i], ref attDic
										, ref userDic, ref statusDic );
						mappedSubTables.Tables.Add(mappedSub.Copy() );
					}

					iDebug(mappedSubTables);
					iDebug("subDs2");

					foreach(DataRow itemRow in listItems.Rows)
					{
						var itemSubRows = new DataTable();
						for(int i =0; i < subViewCols.Count; i ++)
						{
							var subRowsAll = mappedSubTables.Tables[i].AsEnumerable();
							// Sub rows belong to an item when their c<mainCategoryId>rowid column,
							// e.g. c7rowid for main category 7, equals the item's server_identity.
							var itemMatches = subRowsAll.Where( a=>a.Field<Guid?>(string.Format("c{0}rowid",mainCategoryId)) ==itemRow.Field<Guid?>("server_identity")).ToList();
							itemSubRows = itemMatches.Count >0 ? itemMatches.CopyToDataTable() : new DataTable();
							subRowsByItem.Add(string.Format("{0}_{1}",parseMainCategoryId(subViewCols[i]) ,itemRow["server_identity"].ToString().ToLower()), itemSubRows);
						}
					}
				}

				result.listItems = listItems;

				// StatisticsSTR uses the raw eventSource, not the makeCalFormula form, and
				// itemCount is the first cell of the count table.
				result.StatisticsSTR = getCalFormula(subColsCal, ds.Tables[1]);
				result.itemCount = Convert.ToInt32(ds.Tables[1].Rows[0][0]);
				result.outlist = subRowsByItem;

			}
			else
			{
				var subRowsByItem = new Dictionary<string , DataTable>();

				if(z.ContainsKey("subViewCols"))
				{
					var subViewCols = matchListString((string)z["subViewCols"]);
					// listItems is still the empty table from the start on this path, so this loop
					// adds nothing and outlist stays empty.
					foreach(DataRow itemRow in listItems.Rows)
					{
						var itemSubRows = new DataTable();
						for(int i =0; i < subViewCols.Count; i ++)
						{
							var subRowsAll = mappedSubTables.Tables[i].AsEnumerable();
							var itemMatches = subRowsAll.Where( a=>a.Field<Guid?>(string.Format("c{0}rowid",mainCategoryId)) ==itemRow.Field<Guid?>("server_identity")).ToList();
							if( itemMatches.Count >0 ) itemSubRows = itemMatches.CopyToDataTable();
							subRowsByItem.Add(string.Format("{0}_{1}",parseMainCategoryId(subViewCols[i]) ,itemRow["server_identity"].ToString().ToLower()), itemSubRows);
						}
					}
				}


				result.listItems = thinTables.Tables[0];
				result.StatisticsSTR = getCalFormula(subColsCal, ds.Tables[1]);
				result.itemCount = Convert.ToInt32(ds.Tables[1].Rows[0][0]);
				result.outlist = subRowsByItem;
			}

			return result;
		}

		private static IEnumerable<string> safeGuids(IEnumerable<string> values)
		{
			// Text that does not parse as a GUID is replaced by Guid.Empty, so the quoted in-lists
			// hold only GUID text.
			return values.Select(x => { Guid guid; return Guid.TryParse(x, out guid) ? guid.ToString() : Guid.Empty.ToString(); });
		}
	}
}
