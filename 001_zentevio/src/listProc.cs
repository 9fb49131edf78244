/*
 * Rewrites a page's search conditions before a listing is run. listEvent picks a handler by
 * pageId. Each handler removes any pattern-41 condition, looks its text up with a LIKE query
 * against the configured connection, and appends a new condition that carries the matching ids as
 * a comma-joined string. Handlers replace gd.lsc with a new list and store it in ret.data.
 */
using System;
using System.Data;
using CyvaVel.WcfCommon.DTO;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using MIDALOR.COM.SQLWrap;

namespace zentevio
{
    public class listProc
    {
        public static ReturnWrap listEvent(GETDATA gd, int? pageId)
        {
			ReturnWrap ret = new ReturnWrap();
			// For page type 10, ret.data starts as the caller's condition list; otherwise it is an
			// empty dictionary, kept unless a handler below replaces it.
			if (gd.page != null && gd.page.pageType == 10)
            {
				ret.data = gd.lsc;
			}
			else
			{
				ret.data = new Dictionary<string, object>();
			}
			// A null pageId or one without a case returns ret.data as set above.
			switch (pageId)
			{
				case 12:
                    event_12(gd, ref ret);
				break;
				case 43:
                    event_43(gd, ref ret);
				break;
				case 279:
                    event_279(gd, ref ret);
				break;


			}
			return ret;
		}

		private static void event_12(GETDATA gd, ref ReturnWrap ret)
        {
			// Only the first pattern-41 condition feeds the search, but the next line drops all of
			// them, leaving gd.lsc a new list.
			var search_db = gd.lsc.FirstOrDefault(x => x.patternId == 41);
			gd.lsc = gd.lsc.Where(x => x.patternId != 41).ToList();
			if (search_db != null)
			{
				List<Guid?> ids = new List<Guid?>();
				List<SqlParameter> parameters = new List<SqlParameter>();
				// Wrapping the text in % makes the parameterized LIKE a substring match.
				parameters.Add(new SqlParameter("@key", "%" + search_db.val1 + "%"));
				DataSet ds = DataProvider.GetDataSet(
				@"
		select aa.c31 from CyvaVel_3 aa left join CyvaVel_4 bb on aa.c32 = bb.server_identity		
		where  bb.c41 like @key and aa.status>0", gd.getConfig("db_conn"), parameters.ToArray());
				// With no rows, Guid.Empty is added so the joined id string is never empty.
				if (ds.Tables[0].Rows.Count == 0)
				{
					ids.Add(Guid.Empty);
				}
				else
				{
					// Distinct removes repeats produced by the join; ids {a, a, b} join later as
					// "a,b".
					ids = ds.Tables[0].AsEnumerable().Select(c => c.Field<Guid?>("c31")).Distinct().ToList();
				}
				// A positive findex selects the constructor overload that also takes findex.
				if (search_db.findex > 0)
				{
					gd.lsc.Add(new SearchCondition(20, string.Join(",", ids), null, search_db.findex, 5, 16, null, 2));
				}
				else
				{
					gd.lsc.Add(new SearchCondition(20, string.Join(",", ids), 5, 16, null, 2));
				}
				
			}
			// This runs even when no pattern-41 condition was found, so ret.data always ends as
			// the filtered list.
			ret.data = gd.lsc;
		}

		private static void event_43(GETDATA gd, ref ReturnWrap ret)
        {
			// Same steps as event_12, but reads c74 from CyvaVel_7 joined on c75, and builds the
			// condition with 57 and 6.
			var search_db = gd.lsc.FirstOrDefault(x => x.patternId == 41);
			gd.lsc = gd.lsc.Where(x => x.patternId != 41).ToList();
			if (search_db != null)
			{
				List<Guid?> ids = new List<Guid?>();
				List<SqlParameter> parameters = new List<SqlParameter>();
				parameters.Add(new SqlParameter("@key", "%" + search_db.val1 + "%"));
				DataSet ds = DataProvider.GetDataSet(
				@"
		select aa.c74 from CyvaVel_7 aa left join CyvaVel_4 bb on aa.c75 = bb.server_identity		
		where  bb.c41 like @key and aa.status>0", gd.getConfig("db_conn"), parameters.ToArray());
				if (ds.Tables[0].Rows.Count == 0)
				{
					ids.Add(Guid.Empty);
				}
				else
				{
					ids = ds.Tables[0].AsEnumerable().Select(c => c.Field<Guid?>("c74")).Distinct().ToList();
				}
				if (search_db.findex > 0)
				{
					gd.lsc.Add(new SearchCondition(57, string.Join(",", ids), null, search_db.findex, 5, 16, null, 6));
				}
				else
				{
					gd.lsc.Add(new SearchCondition(57, string.Join(",", ids), 5, 16, null, 6));
				}
				
			}
			ret.data = gd.lsc;
		}

		private static void event_279(GETDATA gd, ref ReturnWrap ret)
        {
			// Runs the same query and builds the same condition as event_43.
			var search_db = gd.lsc.FirstOrDefault(x => x.patternId == 41);
			gd.lsc = gd.lsc.Where(x => x.patternId != 41).ToList();
			if (search_db != null)
			{
				List<Guid?> ids = new List<Guid?>();
				List<SqlParameter> parameters = new List<SqlParameter>();
				parameters.Add(new SqlParameter("@key", "%" + search_db.val1 + "%"));
				DataSet ds = DataProvider.GetDataSet(
				@"
		select aa.c74 from CyvaVel_7 aa left join CyvaVel_4 bb on aa.c75 = bb.server_identity		
		where  bb.c41 like @key and aa.status>0", gd.getConfig("db_conn"), parameters.ToArray());
				if (ds.Tables[0].Rows.Count == 0)
				{
					ids.Add(Guid.Empty);
				}
				else
				{
					ids = ds.Tables[0].AsEnumerable().Select(c => c.Field<Guid?>("c74")).Distinct().ToList();
				}
				if (search_db.findex > 0)
				{
					gd.lsc.Add(new SearchCondition(57, string.Join(",", ids), null, search_db.findex, 5, 16, null, 6));
				}
				else
				{
					gd.lsc.Add(new SearchCondition(57, string.Join(",", ids), 5, 16, null, 6));
				}
				
			}
			ret.data = gd.lsc;
		}
	}
	public class myClass
	{
		public static void test()
		{

		}
	}
}
