/*
 * Tests the zentevio types GETDATA, PUSHDATA, dataop and listProc. ZentevioTests checks SQL text
 * building and table reshaping in memory, and ZentevioDbTests runs the data jobs against a local
 * SQL Server. A GETDATA or PUSHDATA is built from a one-element object array holding a dictionary:
 * "configurations" supplies db_conn and companyId, and "zentevioCrossProcessInit" decides whether
 * construction loads the company's patterns, as the GetRow test shows by reading gd.pats after
 * passing true. Most tests instead set pats and viewJoins by hand after construction. Field N of a
 * category lives in column cN of table CyvaVel_<category>, and the database tests create such
 * tables under random numbers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using CyvaVel.WcfCommon.DTO;
using MIDALOR.COM.BIZHelper;
using MIDALOR.COM.SQLWrap;
using Xunit;
using zentevio;

namespace Backend.Tests
{
    /// <summary>Rules of zentevio (001+008+009) that need no database.</summary>
    public class ZentevioTests
    {
        /// <summary>
        /// Shared by both classes. The connection string may be empty when the method under test
        /// only builds SQL, and load is passed through as zentevioCrossProcessInit. Tests that need
        /// more keys take gd.configurations from here and add to it.
        /// </summary>
        internal static GETDATA Gd(string conn, int companyId, bool load)
        {
            var configs = new List<CooConfigurationDTO> {
                new CooConfigurationDTO { configuration_key = "db_conn", configuration_value = conn },
                new CooConfigurationDTO { configuration_key = "companyId", configuration_value = companyId.ToString() } };
            return new GETDATA(new object[] { new Dictionary<string, object> { { "configurations", configs }, { "zentevioCrossProcessInit", load } } });
        }

        [Fact]
        public void FilterBuildingBindsAContainsConditionAsLike()
        {
            var gd = Gd("", 1, false);
            gd.pats = new List<CooItemPatternDTO>();
            var ps = new List<SqlParameter>();
            int u = 0;
            string order = string.Empty;
            // Pattern 7 of category 3 with the value "ab"; the last argument is the category. The
            // asserts show it becomes a like on CyvaVel_3.c7, with the value wrapped as "%ab%".
            var lsc = new List<SearchCondition> { new SearchCondition(7, "ab", 6, 5, null, 3) };

            // ps receives the bound parameters, u counts them so they are named @_p0, @_p1 and so
            // on, and order receives the order clause.
            var where = gd.filterBuilding(lsc, 3, ref ps, ref u, ref order);

            Assert.Contains("CyvaVel_3.c7 like @_p", where);
            // The filter also tests the status column of the category table.
            Assert.Contains("CyvaVel_3.status", where);
            Assert.Equal("%ab%", ps.Single().Value);
            // No condition asks for an order, so the default is ID descending on the main table.
            Assert.Equal("CyvaVel_3.ID desc", order);
        }
        [Fact]
        public void GetReportSearchConditionReadsADateColumnsFormatAndAnUnderscoreOrderBy()
        {
            // Patterns 7 and 12 differ in pTypeId. The JSON holds only a format key listing
            // "7,12_2" and an order key "4_2", with no field values.
            var pats = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 7, pTypeId = 2 }, new CooItemPatternDTO { ID = 12, pTypeId = 6 } };
            List<GroupCondition> lgc;

            var scl = dataop.GetReportSearchCondition("[{\"_Key\":\"__Format_Col\",\"_Value\":\"7,12_2\"},{\"_Key\":\"__OrderBy_Hid\",\"_Value\":\"4_2\"}]",
                new List<CooPageDTO> { new CooPageDTO { ID = 1, uri = "/cooindex" } }, pats, new List<CooPageElementDTO>(), out lgc);

            Assert.Empty(scl);
            // No search conditions result. Each group reads as findex:patternId:Format:orderBy.
            // Pattern 12 gets format 2 at findex 1, pattern 7 is marked for ordering at findex 2,
            // and one empty group of zeros is also produced.
            Assert.Equal(new[] { "1:12:2:", "2:7:0:True", "0:0:0:" }, lgc.Select(g => g.findex + ":" + g.patternId + ":" + g.Format + ":" + g.orderBy));
        }
        [Fact]
        public void SqlReplace3PutsAGuidListInPlaceOfItsPlaceholder()
        {
            var gd = Gd("", 1, false);
            var ps = new List<SqlParameter>();
            int u = 0;
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();

            // The eight-argument condition is for pattern 4 of category 8, with two GUIDs joined
            // by a comma. The placeholder "( 3 = 3 )" is replaced by an in-list on CyvaVel_8.c4.
            var where = gd.sqlReplace3(" where ( 3 = 3 ) ", new SearchCondition(4, a + "," + b, null, 3, 5, 12, null, 8), ref ps, ref u);

            Assert.Equal(" where ( CyvaVel_8.c4  in ( @_p0, @_p1)) ", where);
            // Each GUID becomes its own parameter, typed as Guid rather than string. u ends at 2,
            // so the next parameter would be named @_p2.
            Assert.Equal(new object[] { a, b }, ps.Select(x => x.Value));
            Assert.Equal(2, u);
        }

        [Fact]
        public void SelectBuildingJoinsThroughTheChainOfViewJoins()
        {
            var gd = Gd("", 1, false);
            gd.pats = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 51, categoryId = 5, pTypeId = 3 },
                new CooItemPatternDTO { ID = 92, categoryId = 9, pTypeId = 3 }, new CooItemPatternDTO { ID = 93, categoryId = 9, pTypeId = 5 } };
            // Two links form a chain: category 3 joins 5 on c31 = c51, and 5 joins 9 on c52 = c92.
            gd.viewJoins = new List<CooViewJoinDTO> { new CooViewJoinDTO { categoryId = 3, joinCategoryId = 5, baseId = 31, joinPatternId = 51 },
                new CooViewJoinDTO { categoryId = 5, joinCategoryId = 9, baseId = 52, joinPatternId = 92 } };

            // Only 3 and 9 are asked for, yet 5 must be joined to reach 9. The columns of 9 (c92
            // and c93) are selected, none of 5's, and 3 is the base table.
            var sql = gd.selectBuilding("3,9");

            Assert.Equal("select  CyvaVel_3.*  ,c92  ,c93  from CyvaVel_3 left join CyvaVel_5 on c31 = c51  left join CyvaVel_9 on c52 = c92 ", sql);
        }
        [Fact]
        public void ColumnSyncMapsANewRecordOntoTheTargetCategory()
        {
            // Both maps go from category 4 to category 6: field 1 to field 11, and field 3 to
            // field 12.
            var maps = new List<CooTransformColumnDTO> { new CooTransformColumnDTO { source_column_id = 1, target_column_id = 11, source_category_id = 4, target_category_id = 6 },
                new CooTransformColumnDTO { source_column_id = 3, target_column_id = 12, source_category_id = 4, target_category_id = 6 } };
            // transformColumns is added to the constructor dictionary to give columnSync its maps.
            var gd = new GETDATA(new object[] { new Dictionary<string, object> { { "configurations", Gd("", 1, false).configurations },
                { "zentevioCrossProcessInit", false }, { "transformColumns", maps } } });
            // Field 3 has pTypeId 16 and the source record sets no value for it. The asserts show
            // that target field 12 receives the source's server_identity instead.
            gd.pats = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 1, categoryId = 4, pTypeId = 5 }, new CooItemPatternDTO { ID = 3, categoryId = 4, pTypeId = 16 } };
            var source = new ListItemValuePair { categoryId = 4 }.PUSH(1, 5, "fig");

            var records = gd.columnSync(9, new List<ListItemValuePair> { source });

            var r = records.Single();
            Assert.Equal(6, r.categoryId);
            Assert.Equal("fig", r.GETVAL(11));
            Assert.Equal(source.server_identity, r.GETVAL(12));
            // The source ends up with a non-empty identity, and that same value is the one copied
            // into field 12.
            Assert.NotEqual(Guid.Empty, source.server_identity);
        }
        [Fact]
        public void ReplaceDatatableTurnsReferenceCellsIntoObjects()
        {
            var configs = Gd("", 1, false).configurations;
            // fileServer is the prefix that replace_datatable puts before FilePath, joined with
            // "/".
            configs.Add(new CooConfigurationDTO { configuration_key = "fileServer", configuration_value = "http://files" });
            var gd = new GETDATA(new object[] { new Dictionary<string, object> { { "configurations", configs }, { "zentevioCrossProcessInit", false } } });
            var dt = new DataTable();
            dt.Columns.Add("c1");
            // Columns named with the "__" prefix may carry JSON text: __c3 holds an attachment
            // object, while c1 holds a plain value.
            dt.Columns.Add("__c3");
            dt.Rows.Add("x", "{ \"att_identity\":\"a1\",\"FilePath\":\"5/a.png\" }");

            var row = (Newtonsoft.Json.Linq.JObject)gd.replace_datatable(dt).Single();

            Assert.Equal("x", (string)row["c1"]);
            Assert.Equal("http://files/5/a.png", (string)row["__c3"]["FilePath"]);
        }
        [Fact]
        public void Table2ItemReadsTheFirstRowAsTypedValues()
        {
            var gd = Gd("", 1, false);
            // Field 2 has pTypeId 2 and its column is typed int, so the item value stays the
            // integer 3 rather than text.
            gd.pats = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 1, categoryId = 4, pTypeId = 5 }, new CooItemPatternDTO { ID = 2, categoryId = 4, pTypeId = 2 } };
            var dt = new DataTable();
            dt.Columns.Add("c1", typeof(string));
            dt.Columns.Add("c2", typeof(int));
            dt.Columns.Add("server_identity", typeof(Guid));
            var sid = Guid.NewGuid();
            dt.Rows.Add("fig", 3, sid);

            // Only the first row of dt is read, and its server_identity column becomes the item's
            // identity.
            var item = gd.Table2Item(dt, 4, 7);

            Assert.Equal(sid, item.server_identity);
            Assert.Equal("fig", item.GETVAL(1));
            Assert.Equal(3, item.GETVAL(2));
        }

        [Fact]
        public void SqlReplace3KeepsTheFilterForAGuidOfAGuidFlagField()
        {
            var gd = Gd("", 1, false);
            var ps = new List<SqlParameter>();
            int u = 0;

            // A single GUID for this flag field, with this condition shape, leaves the where text
            // exactly as given: no in-list replaces the placeholder.
            var where = gd.sqlReplace3(" where ( 3 = 3 ) and CyvaVel_8.status > 0 ", new SearchCondition(4, Guid.NewGuid().ToString(), null, 3, 1, 13, null, 8), ref ps, ref u);

            Assert.Equal(" where ( 3 = 3 ) and CyvaVel_8.status > 0 ", where);
        }
        [Fact]
        public void MakeIntelligenceFullThinSkipsTreeColumnsOfASourceWithNoTreeField()
        {
            var gd = Gd("", 1, false);
            var src = new DataTable();
            src.Columns.Add("c1");
            src.Columns.Add("ID", typeof(int));
            src.Columns.Add("server_identity", typeof(Guid));
            // The source carries treeNode and treeText, but the only pattern is not a tree field.
            // The build has to skip those columns and still map c1 to __c1.
            src.Columns.Add("treeNode");
            src.Columns.Add("treeText");
            src.Rows.Add("fig", 1, Guid.NewGuid(), "1", "root");
            // These ref lists are required by the signature; the test does not inspect them.
            List<string> atts = new List<string>(), users = new List<string>();
            var statuses = new List<int?>();

            var t = gd.makeIntelligenceFullThin(5, new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 1, categoryId = 5, pTypeId = 5 } }, src, ref atts, ref users, ref statuses);

            Assert.Equal("fig", t.Rows.Cast<DataRow>().Single()["__c1"]);
        }
        /// <summary>
        /// A GETDATA whose current page 1 exists with no elements, for the selectBuilding overload
        /// that takes patterns, a category and a flag.
        /// </summary>
        static GETDATA PageGd()
        {
            return new GETDATA(new object[] { new Dictionary<string, object> { { "configurations", Gd("", 1, false).configurations }, { "zentevioCrossProcessInit", false },
                { "pages", new List<CooPageDTO> { new CooPageDTO { ID = 1 } } }, { "pageId", 1 }, { "elements", new List<CooPageElementDTO>() } } });
        }
        [Fact]
        public void SelectBuildingOfViewColumnsJoinsALinkStoredFromTheMainCategory()
        {
            var gd = PageGd();
            gd.pats = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 31, categoryId = 3, pTypeId = 3 }, new CooItemPatternDTO { ID = 52, categoryId = 5, pTypeId = 5 } };
            // The link is stored on the main category 3: base field 31 joins field 51 of category
            // 5.
            gd.viewJoins = new List<CooViewJoinDTO> { new CooViewJoinDTO { categoryId = 3, joinCategoryId = 5, baseId = 31, joinPatternId = 51 } };

            // Category 3's patterns give the base table, and the join text comes straight from the
            // stored link.
            var sql = gd.selectBuilding(gd.pats, 3, false);

            Assert.EndsWith(" from CyvaVel_3 left join CyvaVel_5 on c31 = c51 ", sql);
        }
        [Fact]
        public void SelectBuildingJoinsALinkStoredTowardsTheMainCategory()
        {
            var gd = Gd("", 1, false);
            gd.pats = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 31, categoryId = 3, pTypeId = 3 }, new CooItemPatternDTO { ID = 52, categoryId = 5, pTypeId = 5 } };
            // Here the link is stored on category 5 and points back at 3. selectBuilding still
            // starts from 3, swaps the sides to give c31 = c52, and selects c52 from category 5.
            gd.viewJoins = new List<CooViewJoinDTO> { new CooViewJoinDTO { categoryId = 5, joinCategoryId = 3, baseId = 52, joinPatternId = 31 } };

            var sql = gd.selectBuilding("3,5");

            Assert.Equal("select  CyvaVel_3.*  ,c52  from CyvaVel_3 left join CyvaVel_5 on c31 = c52 ", sql);
        }
        [Fact]
        public void SelectBuildingSelectsNoLevelOfACategoryThatIsNotJoinedAtIt()
        {
            // Page 1 shows pattern 52 at level 2 through its element property, but no view join
            // connects category 5.
            var gd = new GETDATA(new object[] { new Dictionary<string, object> { { "configurations", Gd("", 1, false).configurations }, { "zentevioCrossProcessInit", false },
                { "pages", new List<CooPageDTO> { new CooPageDTO { ID = 1 } } }, { "pageId", 1 },
                { "elements", new List<CooPageElementDTO> { new CooPageElementDTO { pageId = 1, patternId = 52, property = "{ \"level\": 2 }" } } } } });
            gd.pats = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 31, categoryId = 3, pTypeId = 5 }, new CooItemPatternDTO { ID = 52, categoryId = 5, pTypeId = 5 } };
            gd.viewJoins = new List<CooViewJoinDTO>();

            var sql = gd.selectBuilding(new List<CooItemPatternDTO> { gd.pats[0] }, 3, false);

            // With only pattern 31 passed and category 5 not joined, no column of 5 is selected.
            // The leading "1 as tempxxx" column is part of the built text.
            Assert.Equal("select  1 as tempxxx,c31 from CyvaVel_3", sql);
        }
        // A table whose attachment field __c3 holds one attachment at a path with backslashes and
        // quotes, after mappingResource.
        static DataTable MappedAttachment(GETDATA gd)
        {
            // The cell holds the attachment's identity, and attDic maps that identity to a path
            // containing backslashes and double quotes. Pattern 3 has pTypeId 11, the attachment
            // kind in these tests.
            var att = Guid.NewGuid().ToString();
            var dt = new DataTable();
            dt.Columns.Add("__c3");
            dt.Rows.Add(att);
            var attDic = new Dictionary<string, string> { { att, @"C:\files\a ""b"".png" } };
            var userDic = new Dictionary<string, string>();
            var statusDic = new Dictionary<int, string>();
            // mappingResource rewrites the cells in place, so the same table is returned with __c3
            // replaced.
            gd.mappingResource(new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 3, pTypeId = 11 } }, dt, ref attDic, ref userDic, ref statusDic);
            return dt;
        }
        [Fact]
        public void MappingResourceWritesAnAttachmentPathAsAJsonString()
        {
            var dt = MappedAttachment(Gd("", 1, false));

            // Parsing the cell as JSON gives back the exact path, so mappingResource escaped the
            // backslashes and quotes when it wrote the cell.
            Assert.Equal(@"C:\files\a ""b"".png", (string)Newtonsoft.Json.Linq.JObject.Parse((string)dt.Rows[0]["__c3"])["FilePath"]);
        }
        [Fact]
        public void ReplaceDatatableReadsAMappedAttachmentPathWithBackslashesAndQuotes()
        {
            var configs = Gd("", 1, false).configurations;
            configs.Add(new CooConfigurationDTO { configuration_key = "fileServer", configuration_value = "http://files" });
            var gd = new GETDATA(new object[] { new Dictionary<string, object> { { "configurations", configs }, { "zentevioCrossProcessInit", false } } });
            var dt = MappedAttachment(gd);

            var row = (Newtonsoft.Json.Linq.JObject)gd.replace_datatable(dt).Single();

            // The server prefix is joined to the stored path verbatim, with its backslashes and
            // quotes kept.
            Assert.Equal(@"http://files/C:\files\a ""b"".png", (string)row["__c3"]["FilePath"]);
        }
        [Fact]
        public void MappingResourceSkipsTheEmptyItemOfABatchStatus()
        {
            var gd = Gd("", 1, false);
            var dt = new DataTable();
            dt.Columns.Add("__c3");
            // A batch status cell lists status ids separated by commas; "3," has an empty item
            // after the comma.
            dt.Rows.Add("3,");
            var attDic = new Dictionary<string, string>();
            var userDic = new Dictionary<string, string>();
            var statusDic = new Dictionary<int, string> { { 3, "open" } };

            gd.mappingResource(new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 3, pTypeId = 20 } }, dt, ref attDic, ref userDic, ref statusDic);

            // Only id 3 is looked up in statusDic and the empty item adds no entry. The output
            // must match the expected text exactly, spacing included.
            Assert.Equal("[{ \"ID\":3,\"statusName\":\"open\" }]", dt.Rows[0]["__c3"]);
        }

        // Opens the older table build to the tests.
        class ThinOld : GETDATA
        {
            /// <summary>
            /// The base constructor also receives a cUser under "user"; pats and viewJoins are then
            /// set on the instance, as in the other tests.
            /// </summary>
            public ThinOld(List<CooItemPatternDTO> pats, List<CooViewJoinDTO> viewJoins)
                : base(new object[] { new Dictionary<string, object> { { "configurations", Gd("", 1, false).configurations }, { "zentevioCrossProcessInit", false }, { "user", new cUser() } } })
            {
                this.pats = pats;
                this.viewJoins = viewJoins;
            }
            /// <summary>
            /// rows are the main records and others are the records of linked categories. The ref
            /// lists are thrown away after the call.
            /// </summary>
            public DataTable Build(List<CooDataTableList> rows, List<CooDataTableList> others)
            {
                List<string> atts = new List<string>(), users = new List<string>();
                var statuses = new List<int?>();
                return makeIntelligenceFullThinOld(pats, rows, others, ref atts, ref users, ref statuses);
            }
        }
        /// <summary>
        /// Each record gets its own one-column DataTable. Rows.Add returns the added row, which the
        /// record keeps, so rec.row.Table reaches that table when a test adds columns later.
        /// </summary>
        static CooDataTableList Rec(int categoryId, Guid identity, string column, object value)
        {
            var dt = new DataTable();
            dt.Columns.Add(column);
            return new CooDataTableList { categoryId = categoryId, server_identity = identity, row = dt.Rows.Add(value) };
        }
        [Fact]
        public void MakeIntelligenceFullThinOldLeavesAnUnlinkedAttachmentOfAnotherCategoryEmpty()
        {
            // Field 2 belongs to category 9 and is an attachment field, yet no view join links
            // category 9 and no other records are given.
            var gd = new ThinOld(new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 1, categoryId = 4, pTypeId = 5 }, new CooItemPatternDTO { ID = 2, categoryId = 9, pTypeId = 11 } },
                new List<CooViewJoinDTO>());

            var t = gd.Build(new List<CooDataTableList> { Rec(4, Guid.NewGuid(), "c1", "fig") }, new List<CooDataTableList>());

            var r = t.Rows.Cast<DataRow>().Single();
            Assert.Equal("fig", r["__c1"]);
            // __c2 exists in the output but stays DBNull; it takes no value from elsewhere.
            Assert.Equal(DBNull.Value, r["__c2"]);
        }
        [Fact]
        public void MakeIntelligenceFullThinOldSkipsAFieldTypeWithNoColumn()
        {
            var gd = new ThinOld(new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 1, categoryId = 4, pTypeId = 5 }, new CooItemPatternDTO { ID = 2, categoryId = 4, pTypeId = 8 } },
                new List<CooViewJoinDTO>());
            var rec = Rec(4, Guid.NewGuid(), "c1", "fig");
            // The record does have a c2 column, whose field has pTypeId 8. The build must get past
            // that field and still write __c1.
            rec.row.Table.Columns.Add("c2");

            var t = gd.Build(new List<CooDataTableList> { rec }, new List<CooDataTableList>());

            Assert.Equal("fig", t.Rows.Cast<DataRow>().Single()["__c1"]);
        }
        [Fact]
        public void MakeIntelligenceFullThinOldWritesTheAddressAsJsonStrings()
        {
            var gd = new ThinOld(new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 1, categoryId = 4, pTypeId = 24 } }, new List<CooViewJoinDTO>());
            // The street text holds double quotes and the city holds a backslash, so the output
            // shows both being escaped.
            var rec = Rec(4, Guid.NewGuid(), "c1", "12 \"North\" Rd");
            rec.city = @"Old\Town";

            var t = gd.Build(new List<CooDataTableList> { rec }, new List<CooDataTableList>());

            // A field of pTypeId 24 is written as a JSON string, with address taken from the row's
            // column and city taken from the record.
            var map = Newtonsoft.Json.Linq.JObject.Parse((string)t.Rows[0]["__c1"]);
            Assert.Equal("12 \"North\" Rd", (string)map["address"]);
            Assert.Equal(@"Old\Town", (string)map["city"]);
        }
        [Fact]
        public void MakeIntelligenceFullThinOldTakesEachRowsOwnValueThroughAOneToOneJoin()
        {
            // The one-to-one view join reaches category 9. Each record of category 9 shares its
            // server_identity with one main record and is marked pTypeId 3 with property
            // "server_identity".
            var gd = new ThinOld(new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 1, categoryId = 4, pTypeId = 5 }, new CooItemPatternDTO { ID = 7, categoryId = 9, pTypeId = 5 } },
                new List<CooViewJoinDTO> { new CooViewJoinDTO { categoryId2 = 9, pTypeId1 = 3, pTypeId2 = 5, isOneToOne = true, nRelation = 1 } });
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            var others = new List<CooDataTableList> { Rec(9, a, "c7", "for a"), Rec(9, b, "c7", "for b") };
            others.ForEach(o => { o.pTypeId = 3; o.property = "server_identity"; });

            var t = gd.Build(new List<CooDataTableList> { Rec(4, a, "c1", "x"), Rec(4, b, "c1", "y") }, others);

            // Row a shows "for a" and row b shows "for b": each main row takes the other record
            // whose identity matches its own, not the first record of the category.
            Assert.Equal(new[] { "for a", "for b" }, t.Rows.Cast<DataRow>().Select(r => (string)r["__c7"]));
        }
    }

    // Rows as a host hands them over: public types whose keys are properties.
    public class RowKey { public int? ID { get; set; } }
    /// <summary>
    /// Nullable keys let the recycle-bin tests hand over a row whose key is null.
    /// </summary>
    public class RowIdentity { public Guid? server_identity { get; set; } }

    /// <summary>zentevio's data jobs against the SQL Server stand-in (stubs/sqlserver.sh start).</summary>
    public class ZentevioDbTests
    {
        /// <summary>
        /// SQL Server on local port 14330, database CyvaVel.
        /// </summary>
        const string Conn = "Data Source=127.0.0.1,14330;Initial Catalog=CyvaVel;User ID=sa;Password=sa";
        /// <summary>
        /// One Random for the class. Next(100000, 999999) gives six-digit numbers from 100000 to
        /// 999998, used for category and company ids.
        /// </summary>
        static readonly Random Rnd = new Random();

        /// <summary>
        /// Creates CyvaVel_&lt;n&gt; with an identity ID starting at 1, a status, a
        /// server_identity, and columns c1 (text) and c2 (int), which are fields 1 and 2 to the
        /// code under test. The table stays in the database, and the random number keeps tests
        /// apart.
        /// </summary>
        static int NewCategory()
        {
            int cat = Rnd.Next(100000, 999999);
            DataProvider.ExecuteSql("create table CyvaVel_" + cat + " (ID int identity(1,1) primary key, [status] int, server_identity uniqueidentifier, c1 nvarchar(max), c2 int)", Conn);
            return cat;
        }

        [Fact]
        public void GetRowReadsTheCompanysPatternsAndFiltersTheCategory()
        {
            int cat = NewCategory(), company = Rnd.Next(100000, 999999);
            // Two patterns for a fresh company; the database assigns their IDs.
            DataProvider.ExecuteSql("insert into CooItemPattern (companyId, categoryId, pName, pTypeId) values (@c, @cat, 'name', 5), (@c, @cat, 'qty', 2)", Conn,
                new SqlParameter("@c", company), new SqlParameter("@cat", cat));
            // Three rows: "red apple" and "pear" are live, and "apple pie" has status 0. The
            // search for "apple" matches two of them and only the live one comes back, so rows
            // with status 0 are left out.
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], server_identity, c1, c2) values (1, newid(), 'red apple', 3), (1, newid(), 'pear', 4), (0, newid(), 'apple pie', 5)", Conn);
            // true makes the constructor load this company's patterns, which the first assert
            // reads back in insertion order.
            var gd = ZentevioTests.Gd(Conn, company, true);

            var row = gd.GetRow(cat.ToString(), cat, new List<SearchCondition> { new SearchCondition(1, "apple", 6, 5, null, cat) });

            Assert.Equal(new[] { "name", "qty" }, gd.pats.Select(p => p.pName));
            // row.row exposes the columns as members of a dynamic object, while dr is the DataRow;
            // c2 comes back as the int 3.
            Assert.Equal("red apple", (string)((dynamic)row.row).c1);
            Assert.Equal(3, row.dr["c2"]);
        }

        [Fact]
        public void UpdateCreateItemInsertsANewItemWithItsRelatedListAndRemovesTheMarkedOnes()
        {
            int cat = NewCategory(), child = Rnd.Next(100000, 999999);
            // The child table links to its parent through c6, which holds the parent's
            // server_identity. It starts with one live row, "old leaf", at ID 1.
            DataProvider.ExecuteSql("create table CyvaVel_" + child + " (ID int identity(1,1) primary key, [status] int, server_identity uniqueidentifier, c5 nvarchar(max), c6 uniqueidentifier)", Conn);
            DataProvider.ExecuteSql("insert into CyvaVel_" + child + " ([status], server_identity, c5) values (1, newid(), 'old leaf')", Conn);
            var gd = ZentevioTests.Gd(Conn, 1, false);
            gd.pats = new List<CooItemPatternDTO>();
            // The join names the child category and base field 6.
            gd.viewJoins = new List<CooViewJoinDTO> { new CooViewJoinDTO { viewId = child, baseId = 6 } };
            var item = new ListItemValuePair { categoryId = cat }.PUSH(1, 5, "plum").PUSH(2, 2, 9);
            // The related list holds one new child, with no itemId and field 5 set, and one entry
            // with itemId -1 and no fields, which marks child row ID 1 for removal.
            item.relatedList = new List<ListItemValuePair> { new ListItemValuePair { categoryId = child }.PUSH(5, 5, "new leaf"),
                new ListItemValuePair { categoryId = child, itemId = -1, list = new List<ItemValuePair>() } };

            // Returns the ID of the inserted main row.
            int id = gd.updateCreateItem(new List<ListItemValuePair> { item }, gd);

            var row = DataProvider.GetDataTable("select * from CyvaVel_" + cat + " where ID = " + id, Conn).Rows[0];
            Assert.Equal("plum", row["c1"]);
            Assert.Equal(9, row["c2"]);
            // A new item is written with status 1.
            Assert.Equal(1, row["status"]);
            var kids = DataProvider.GetDataTable("select * from CyvaVel_" + child + " order by ID", Conn).Rows.Cast<DataRow>().ToList();
            // Ordered by ID, the old leaf now has status 0 and the new leaf, at ID 2, is live.
            Assert.Equal(new object[] { 0, 1 }, kids.Select(r => r["status"]));
            Assert.Equal("new leaf", kids[1]["c5"]);
            // The new child's c6 holds the parent's server_identity, so children are linked to
            // their parent by identity.
            Assert.Equal(row["server_identity"], kids[1]["c6"]);
        }

        [Fact]
        public void MoveTableToRecycleBinByIdByIdentityAndRefusesNoKey()
        {
            int cat = NewCategory();
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], server_identity) values (1, @a), (1, @b), (1, newid())", Conn,
                new SqlParameter("@a", a), new SqlParameter("@b", b));
            var configs = ZentevioTests.Gd(Conn, 1, false).configurations;
            // PUSHDATA is built from the same dictionary shape as GETDATA.
            var pd = new PUSHDATA(new object[] { new Dictionary<string, object> { { "configurations", configs }, { "zentevioCrossProcessInit", false } } });

            // Rows are plain objects. A public ID property selects a row by ID, here row 1.
            var byId = pd.MoveTableToRecycleBin(new ZENTEVIOTable { mainCategoryId = cat, list = new List<object> { new RowKey { ID = 1 } } });
            // A public server_identity property selects a row by identity, here row 2.
            var byIdentity = pd.MoveTableToRecycleBin(new ZENTEVIOTable { mainCategoryId = cat, list = new List<object> { new RowIdentity { server_identity = b } } });
            // An object with neither property gets "000003" and changes nothing, as the final
            // statuses show.
            var noKey = pd.MoveTableToRecycleBin(new ZENTEVIOTable { mainCategoryId = cat, list = new List<object> { new object() } });

            Assert.Equal("000000", byId.returnCode);
            Assert.Equal("000000", byIdentity.returnCode);
            Assert.Equal("000003", noKey.returnCode);
            var status = DataProvider.GetDataTable("select ID, [status] from CyvaVel_" + cat + " order by ID", Conn).Rows.Cast<DataRow>().Select(r => r["status"]).ToArray();
            // Rows 1 and 2 went to status 0; row 3 stayed at 1.
            Assert.Equal(new object[] { 0, 0, 1 }, status);
        }
        [Fact]
        public void MoveTableToRecycleBinSkipsKeysThatAreNull()
        {
            int cat = NewCategory();
            Guid b = Guid.NewGuid();
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], server_identity) values (1, newid()), (1, @b), (1, newid())", Conn, new SqlParameter("@b", b));
            var configs = ZentevioTests.Gd(Conn, 1, false).configurations;
            var pd = new PUSHDATA(new object[] { new Dictionary<string, object> { { "configurations", configs }, { "zentevioCrossProcessInit", false } } });

            // A null key next to a usable one is skipped, the usable one is still applied, and the
            // return code is the same as for a plain success.
            var byId = pd.MoveTableToRecycleBin(new ZENTEVIOTable { mainCategoryId = cat, list = new List<object> { new RowKey { ID = 1 }, new RowKey { ID = null } } });
            var byIdentity = pd.MoveTableToRecycleBin(new ZENTEVIOTable { mainCategoryId = cat, list = new List<object> { new RowIdentity { server_identity = null }, new RowIdentity { server_identity = b } } });

            Assert.Equal("000000", byId.returnCode);
            Assert.Equal("000000", byIdentity.returnCode);
            var status = DataProvider.GetDataTable("select ID, [status] from CyvaVel_" + cat + " order by ID", Conn).Rows.Cast<DataRow>().Select(r => r["status"]).ToArray();
            Assert.Equal(new object[] { 0, 0, 1 }, status);
        }
        [Fact]
        public void GetTable2PagesTheFilteredRowsByIdDescending()
        {
            int cat = NewCategory();
            // The c2 values are 1, 2, 3 and 9.
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], server_identity, c2) values (1, newid(), 1), (1, newid(), 2), (1, newid(), 3), (1, newid(), 9)", Conn);
            var gd = ZentevioTests.Gd(Conn, 1, false);
            gd.pats = new List<CooItemPatternDTO>();

            // The condition on field 2 against "5" keeps the rows with c2 of 1, 2 and 3. ID
            // descending orders them 3, 2, 1, and the last two arguments, both 2, select the
            // second page of two rows, which holds only 1.
            var t = gd.GetTable2(cat.ToString(), cat, new List<SearchCondition> { new SearchCondition(2, "5", 2, 2, null, cat) }, 2, 2);

            Assert.Equal(new[] { 1 }, t.dt.Rows.Cast<DataRow>().Select(r => (int)r["c2"]));
            // t.list carries the same rows as dynamic objects.
            Assert.Equal(1, (int)((dynamic)t.list.Single()).c2);
        }

        [Fact]
        public void AnalyticGroupCountsTheSearchedRowsPerValueOfTheChosenColumn()
        {
            int cat = NewCategory();
            // x1 and x2 have c2 3; x3 and y have c2 4; x4 also has c2 4 but status 0.
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], server_identity, c1, c2) values (1, newid(), 'x1', 3), (1, newid(), 'x2', 3), (1, newid(), 'x3', 4), (1, newid(), 'y', 4), (0, newid(), 'x4', 4)", Conn);
            // AnalyticGroup reads its inputs by position from a nine-slot array; slots 0, 7 and 8
            // stay null here.
            var args = new object[9];
            // The search asks field 1 for "x" under the key "1_val1", and the format type is 2.
            args[1] = "[{\"_Key\":\"__Format_Type\",\"_Value\":\"2\"},{\"_Key\":\"1_val1\",\"_Value\":\"x\"}]";
            args[2] = new List<CooPageDTO> { new CooPageDTO { ID = 1, uri = "/cooindex" } };
            // Field 1 points through ParentID at page element 10, whose pTypeId is 2.
            args[3] = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 1, categoryId = cat, pTypeId = 5, ParentID = 10 },
                new CooItemPatternDTO { ID = 2, categoryId = cat, pTypeId = 2 } };
            args[4] = new List<CooPageElementDTO> { new CooPageElementDTO { ID = 10, pTypeId = 2 } };
            args[5] = new List<CooViewJoinDTO>();
            args[6] = ZentevioTests.Gd(Conn, 1, false).configurations;

            // The matches are x1 and x2 (c2 3) and x3 (c2 4). "y" fails the search and "x4" is
            // removed, so the counts keyed by c2 are 2 and 1.
            var dt = dataop.AnalyticGroup(args);

            Assert.Equal(new[] { "3:2", "4:1" }, dt.Rows.Cast<DataRow>().Select(r => r["c2"] + ":" + r["count"]));
        }

        [Fact]
        public void ListEventOfPage12TurnsTheNameSearchIntoAnIdCondition()
        {
            // CyvaVel_3 and CyvaVel_4 have fixed names shared across runs and tests. The create
            // throws SqlException when a table already exists, and swallowing it lets the test
            // reuse that table.
            foreach (var create in new[] { "create table CyvaVel_3 (ID int identity(1,1) primary key, [status] int, server_identity uniqueidentifier, c31 uniqueidentifier, c32 uniqueidentifier)",
                "create table CyvaVel_4 (ID int identity(1,1) primary key, [status] int, server_identity uniqueidentifier, c41 nvarchar(max))" })
            {
                try { DataProvider.ExecuteSql(create, Conn); } catch (SqlException) { }
            }
            Guid company = Guid.NewGuid(), person = Guid.NewGuid();
            // A random name makes this run's company row the only match.
            string name = "acme" + Rnd.Next();
            DataProvider.ExecuteSql("insert into CyvaVel_4 ([status], server_identity, c41) values (1, @c, @n)", Conn, new SqlParameter("@c", company), new SqlParameter("@n", name + " ltd"));
            DataProvider.ExecuteSql("insert into CyvaVel_3 ([status], server_identity, c31, c32) values (1, newid(), @p, @c)", Conn, new SqlParameter("@p", person), new SqlParameter("@c", company));
            var gd = ZentevioTests.Gd(Conn, 1, false);
            // The first condition searches company names in category 4; the second, on field 7,
            // must pass through unchanged.
            gd.lsc = new List<SearchCondition> { new SearchCondition(41, name, 6, 5, null, 4), new SearchCondition(7, "x", 1, 5, null, 3) };

            // For page 12 the name search is resolved in the database. The company row whose c41
            // contains the name gives its identity; the CyvaVel_3 row whose c32 holds that
            // identity gives the person in c31. That person becomes a condition on field 20 with
            // pTypeId 16, placed after the kept condition.
            var ret = listProc.listEvent(gd, 12);

            var lsc = (List<SearchCondition>)ret.data;
            Assert.Equal(new[] { 7, 20 }, lsc.Select(x => x.patternId));
            Assert.Equal(person.ToString(), lsc[1].val1);
            Assert.Equal(16, lsc[1].pTypeId);
        }
        [Fact]
        public void GetCooDataTableListLabelsRowsByTheCategorysDisplayColumn()
        {
            int cat = NewCategory();
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], server_identity, c1, c2) values (1, newid(), 'north', 1), (0, newid(), 'gone', 2)", Conn);
            var gd = ZentevioTests.Gd(Conn, 1, false);
            // Field 1 displays c1 and names field 2 as its parent; field 2 lives in category cat +
            // 1 and displays c2.
            gd.pats = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 1, categoryId = cat, parentPId = 2, displayItem3 = "c1" },
                new CooItemPatternDTO { ID = 2, categoryId = cat + 1, displayItem3 = "c2" } };

            // The where text is passed as raw SQL.
            var list = gd.GetCooDataTableList(cat, "where status > 0", gd);

            var one = list.Single();
            Assert.Equal("north", one.Label);
            // Label comes from c1 and Notes matches c2 of the same row, read through the parent
            // field's display column. The row with status 0 is filtered out.
            Assert.Equal("1", one.Notes);
            Assert.Equal(1, one.status);
            Assert.NotNull(one.server_identity);
        }

        [Fact]
        public void CreateUserAddsTheMemberToTheCompanyAndItsRoles()
        {
            int company = Rnd.Next(100000, 999999);
            string login = "bob" + Rnd.Next();
            // The role must exist beforehand, named "<company>:<role>"; createUser takes only the
            // plain role name.
            DataProvider.ProcedureScalar("aspnet_Roles_CreateRole", Conn, new SqlParameter("@ApplicationName", "CyvaVel"), new SqlParameter("@RoleName", company + ":clerk"));
            var configs = ZentevioTests.Gd(Conn, company, false).configurations;

            var id = dataop.createUser(company, "Bob", login, "pw", "clerk", "app-7", configs);

            // Three result sets: the user row, the user's role names and the membership comment.
            var ds = DataProvider.GetDataSet(@"select xingming, companyId from aspnet_Users where UserId = @u
select r.RoleName from aspnet_UsersInRoles ur inner join aspnet_Roles r on r.RoleId = ur.RoleId where ur.UserId = @u
select comment from aspnet_Membership where UserId = @u", Conn, new SqlParameter("@u", id));
            Assert.Equal("Bob", ds.Tables[0].Rows[0]["xingming"]);
            Assert.Equal(company, ds.Tables[0].Rows[0]["companyId"]);
            Assert.Equal(company + ":clerk", ds.Tables[1].Rows[0]["RoleName"]);
            // The membership comment ends with two empty items and then the app id.
            Assert.EndsWith(",,app-7", (string)ds.Tables[2].Rows[0]["comment"]);
        }
        [Fact]
        public void CreateUserGivesNullForANameAlreadyInTheCompany()
        {
            int company = Rnd.Next(100000, 999999);
            string login = "bob" + Rnd.Next();
            DataProvider.ProcedureScalar("aspnet_Roles_CreateRole", Conn, new SqlParameter("@ApplicationName", "CyvaVel"), new SqlParameter("@RoleName", company + ":clerk"));
            DataProvider.ProcedureScalar("aspnet_Roles_CreateRole", Conn, new SqlParameter("@ApplicationName", "CyvaVel"), new SqlParameter("@RoleName", company + ":boss"));
            var configs = ZentevioTests.Gd(Conn, company, false).configurations;
            // A first user with this login is created, and then the same login is tried again with
            // another name and role.
            var id = dataop.createUser(company, "Bob", login, "pw", "clerk", "app-7", configs);

            var again = dataop.createUser(company, "Rob", login, "pw", "boss", "app-8", configs);

            // A login that already exists in the company gives null.
            Assert.Null(again);
            var ds = DataProvider.GetDataSet(@"select xingming from aspnet_Users where UserId = @u
select r.RoleName from aspnet_UsersInRoles ur inner join aspnet_Roles r on r.RoleId = ur.RoleId where ur.UserId = @u", Conn, new SqlParameter("@u", id));
            Assert.Equal("Bob", ds.Tables[0].Rows[0]["xingming"]);
            // The first user's name is unchanged and the user gained no "boss" role.
            Assert.Equal(new[] { company + ":clerk" }, ds.Tables[1].Rows.Cast<DataRow>().Select(r => (string)r["RoleName"]));
        }

        [Fact]
        public void UpdateCooItemWritesTheFieldsShownInTheForm()
        {
            int cat = NewCategory();
            // The row starts with status 0.
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], server_identity, c1, c2) values (0, newid(), 'old', 1)", Conn);
            var gd = ZentevioTests.Gd(Conn, 1, false);
            // Only field 1 has showInAdd "1".
            gd.pats = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 1, categoryId = cat, pTypeId = 5, showInAdd = "1" },
                new CooItemPatternDTO { ID = 2, categoryId = cat, pTypeId = 2 } };
            gd.viewJoins = new List<CooViewJoinDTO>();
            var item = new ListItemValuePair { categoryId = cat, itemId = 1 }.PUSH(1, 5, "new").PUSH(2, 2, 7);

            gd.UpdateCooItem(item, gd);

            var row = DataProvider.GetDataTable("select * from CyvaVel_" + cat, Conn).Rows[0];
            Assert.Equal("new", row["c1"]);
            // c2 keeps 1 although the item carries 7, because only fields shown in the form are
            // written; status becomes 1.
            Assert.Equal(1, row["c2"]);
            Assert.Equal(1, row["status"]);
        }

        [Fact]
        public void Row2ItemReadsTheRowAsTypedValues()
        {
            int cat = NewCategory();
            var sid = Guid.NewGuid();
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], server_identity, c1, c2) values (1, @s, 'kiwi', 4)", Conn, new SqlParameter("@s", sid));
            var gd = ZentevioTests.Gd(Conn, 1, false);
            gd.pats = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 1, categoryId = cat, pTypeId = 5 }, new CooItemPatternDTO { ID = 2, categoryId = cat, pTypeId = 2 } };

            // With one row in the table and -1 as the second argument, that row is read, with
            // values typed by the patterns.
            var item = gd.Row2Item(cat, -1);

            Assert.Equal(sid, item.server_identity);
            Assert.Equal("kiwi", item.GETVAL(1));
            Assert.Equal(4, item.GETVAL(2));
        }

        [Fact]
        public void UpdateUserPropertyRewritesTheOldCommentAsKeys()
        {
            int company = Rnd.Next(100000, 999999);
            DataProvider.ProcedureScalar("aspnet_Roles_CreateRole", Conn, new SqlParameter("@ApplicationName", "CyvaVel"), new SqlParameter("@RoleName", company + ":clerk"));
            // The new user's comment starts in the comma form that createUser writes.
            var id = dataop.createUser(company, "Ann", "ann" + Rnd.Next(), "pw", "clerk", "app-1", ZentevioTests.Gd(Conn, company, false).configurations);

            // UpdateUserProperty rewrites the comment as key:value pairs joined by ";": a default
            // avatar url, the new mobile, and weappid carrying the app id from the old comment.
            dataop.UpdateUserProperty(id, new KeyValuePair<string, string>("mobile", "555"), Conn);

            var comment = DataProvider.GetDataTable("select comment from aspnet_Membership where UserId = @u", Conn, new SqlParameter("@u", id)).Rows[0][0];
            Assert.Equal("url:https://center.example/NodeWeb/images/avatar/default.jpg;mobile:555;weappid:app-1", comment);
        }

        [Fact]
        public void PrivateIndexWrapFindsTheUsersItem()
        {
            int cat = Rnd.Next(100000, 999999);
            var user = Guid.NewGuid();
            DataProvider.ExecuteSql("create table CyvaVel_" + cat + " (ID int identity(1,1) primary key, [status] int, server_identity uniqueidentifier, c9 uniqueidentifier)", Conn);
            // The user's row is ID 2, after an unrelated first row.
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], c9) values (1, newid()), (1, @u)", Conn, new SqlParameter("@u", user));

            // Finds the row whose c9 equals the user; the first row of the result carries that
            // row's ID as itemId.
            var wrap = dataop.PrivateIndexWrap(cat, 9, user, Conn);

            Assert.Equal(2, ((DataTable)wrap.data).Rows[0]["itemId"]);
        }
        [Fact]
        public void GetTablePagesThePageFieldsWithTheirCountAndStatistics()
        {
            int cat = NewCategory();
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], server_identity, c1, c2) values (1, newid(), 'a', 1), (1, newid(), 'b', 2), (1, newid(), 'c', 3), (0, newid(), 'd', 4)", Conn);
            // Field 1 carries a sum over c2 as its total expression; field 2 is a plain column.
            var pats = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 1, categoryId = cat, pTypeId = 5, t_rootCol = "sum(CyvaVel_" + cat + ".c2)" },
                new CooItemPatternDTO { ID = 2, categoryId = cat, pTypeId = 3 } };
            var configs = ZentevioTests.Gd(Conn, 1, false).configurations;
            // Page 1 lists fields 1 and 2. Page 2, with pageType 13 and assemble 1, holds the
            // statistics template in its event. The request asks for page 1 in pages of 2.
            var gd = new GETDATA(new object[] { new Dictionary<string, object> { { "configurations", configs }, { "zentevioCrossProcessInit", false },
                { "pages", new List<CooPageDTO> { new CooPageDTO { ID = 1, categoryId = cat, assemble = 0, uri = "/NewRecordFrom" }, new CooPageDTO { ID = 2, pageType = 13, assemble = 1 } } },
                { "events", new List<CooPageEventDTO> { new CooPageEventDTO { pageId = 2, eventSource = "Total: @([1])" } } },
                { "elements", new List<CooPageElementDTO> { new CooPageElementDTO { pageId = 1, patternId = 1 }, new CooPageElementDTO { pageId = 1, patternId = 2 } } },
                { "patterns", pats }, { "pageId", 1 }, { "pageIndex", 1 }, { "pageSize", 2 }, { "lsc", new List<SearchCondition>() } } });
            gd.pats = pats;
            gd.viewJoins = new List<CooViewJoinDTO>();

            var page = gd.GetTable();

            // itemCount counts the three live rows although the page holds only two; the row with
            // status 0 is left out.
            Assert.Equal(3, page.itemCount);
            // @([1]) is replaced by field 1's total: 1 + 2 + 3 = 6.
            Assert.Equal("Total: 6", page.StatisticsSTR);
            // The first page, ordered by ID descending, holds c and then b.
            Assert.Equal(new[] { "c:3", "b:2" }, page.listItems.Rows.Cast<DataRow>().Select(r => r["__c1"] + ":" + r["__c2"]));
        }
        [Fact]
        public void MergeColumnCopiesTheExtensionColumnOfTheSameIdentity()
        {
            int ext = Rnd.Next(100000, 999999);
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            // server_identity is text in this table, so matching is done on the string form.
            DataProvider.ExecuteSql("create table CyvaVel_" + ext + " (ID int identity(1,1) primary key, [status] int, server_identity nvarchar(36), c1 uniqueidentifier, c2 nvarchar(max))", Conn);
            // Only a's identity is in the table, with c2 "blue"; the other row is unrelated.
            DataProvider.ExecuteSql("insert into CyvaVel_" + ext + " ([status], server_identity, c1, c2) values (1, @a, @ga, 'blue'), (1, @x, @gx, 'red')", Conn,
                new SqlParameter("@a", a.ToString()), new SqlParameter("@ga", a), new SqlParameter("@x", Guid.NewGuid().ToString()), new SqlParameter("@gx", Guid.NewGuid()));
            var source = new DataTable();
            source.Columns.Add("server_identity", typeof(string));
            source.Rows.Add(a.ToString());
            source.Rows.Add(b.ToString());
            var gd = ZentevioTests.Gd(Conn, 1, false);
            gd.pats = new List<CooItemPatternDTO>();
            gd.viewJoins = new List<CooViewJoinDTO>();

            // Adds __c2 to the source rows from the extension table, matched by server_identity.
            // Row a gets "blue"; row b has no match and comes out empty.
            var merged = gd.mergeColumn(gd, source, ext, new List<SearchCondition>(), 2, 1);

            Assert.Equal(new[] { "blue", "" }, merged.Rows.Cast<DataRow>().Select(r => r["__c2"] as string ?? ""));
        }
        [Fact]
        public void EntireSubListAddsTheLiveChildrenOfTheItem()
        {
            int cat = NewCategory(), child = Rnd.Next(100000, 999999);
            Guid parent = Guid.NewGuid();
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], server_identity) values (1, @p)", Conn, new SqlParameter("@p", parent));
            DataProvider.ExecuteSql("create table CyvaVel_" + child + " (ID int identity(1,1) primary key, [status] int, server_identity uniqueidentifier, c6 uniqueidentifier)", Conn);
            // Three children: a live one of this parent, a removed one (status 0) of the same
            // parent, and a live one of another parent.
            DataProvider.ExecuteSql("insert into CyvaVel_" + child + " ([status], server_identity, c6) values (1, newid(), @p), (0, newid(), @p), (1, newid(), newid())", Conn, new SqlParameter("@p", parent));
            var gd = ZentevioTests.Gd(Conn, 1, false);
            var item = new ListItemValuePair { categoryId = cat, itemId = 1, relatedList = new List<ListItemValuePair>() };

            // The child's c6 links it to the parent's identity, and only the live children of this
            // parent are added.
            gd.EntireSubList(cat, child, 6, ref item);

            Assert.Equal(new[] { 1 }, item.relatedList.Select(x => x.itemId));
            // The added entry carries the child category and the child's ID, 1.
            Assert.Equal(child, item.relatedList[0].categoryId);
        }
        [Fact]
        public void GetTable3ReadsTheViewColumnsOfTheFilteredPage()
        {
            int cat = NewCategory();
            // The c2 values are 1, 2 and 3.
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], server_identity, c1, c2) values (1, newid(), 'a', 1), (1, newid(), 'b', 2), (1, newid(), 'c', 3)", Conn);
            var gd = new GETDATA(new object[] { new Dictionary<string, object> { { "configurations", ZentevioTests.Gd(Conn, 1, false).configurations },
                { "zentevioCrossProcessInit", false }, { "pages", new List<CooPageDTO> { new CooPageDTO { ID = 1 } } }, { "pageId", 1 }, { "elements", new List<CooPageElementDTO>() } } });
            gd.pats = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 1, categoryId = cat, pTypeId = 5 }, new CooItemPatternDTO { ID = 2, categoryId = cat, pTypeId = 3 } };
            gd.viewJoins = new List<CooViewJoinDTO>();

            // The condition on field 2 with "1" keeps b and c. The view columns JSON names only
            // field 1 of cat, and the page is page 1 of size 10.
            var t = gd.GetTable3(cat, new List<SearchCondition> { new SearchCondition(2, "1", 3, 3, null, cat) }, 1, 10, "{ \"" + cat + "\": [1] }");

            Assert.Equal(new[] { "c", "b" }, t.dt.Rows.Cast<DataRow>().Select(r => (string)r["c1"]));
            // Rows come in ID descending order, and c2, which is not among the view columns, is
            // absent.
            Assert.False(t.dt.Columns.Contains("c2"));
        }
        [Fact]
        public void GetRow3ReadsTheFirstFilteredRowWithTheViewColumns()
        {
            int cat = NewCategory();
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], server_identity, c1, c2) values (1, newid(), 'a', 1), (1, newid(), 'b', 5)", Conn);
            var gd = new GETDATA(new object[] { new Dictionary<string, object> { { "configurations", ZentevioTests.Gd(Conn, 1, false).configurations },
                { "zentevioCrossProcessInit", false }, { "pages", new List<CooPageDTO> { new CooPageDTO { ID = 1 } } }, { "pageId", 1 }, { "elements", new List<CooPageElementDTO>() } } });
            gd.pats = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 1, categoryId = cat, pTypeId = 5 }, new CooItemPatternDTO { ID = 2, categoryId = cat, pTypeId = 3 } };
            gd.viewJoins = new List<CooViewJoinDTO>();

            // Only b, with c2 of 5, matches the condition with "3"; the result carries c1 and the
            // main category.
            var r = gd.GetRow3(cat, new List<SearchCondition> { new SearchCondition(2, "3", 3, 3, null, cat) }, "{ \"" + cat + "\": [1] }");

            Assert.Equal("b", r.dr["c1"]);
            Assert.Equal(cat, r.mainCategoryId);
        }

        [Fact]
        public void ListEventOfPages43And279TurnTheNameSearchIntoAnIdCondition()
        {
            // Same setup as the page 12 test, but the linking table is CyvaVel_7, with the person
            // in c74 and the company in c75.
            foreach (var create in new[] { "create table CyvaVel_7 (ID int identity(1,1) primary key, [status] int, server_identity uniqueidentifier, c74 uniqueidentifier, c75 uniqueidentifier)",
                "create table CyvaVel_4 (ID int identity(1,1) primary key, [status] int, server_identity uniqueidentifier, c41 nvarchar(max))" })
            {
                try { DataProvider.ExecuteSql(create, Conn); } catch (SqlException) { }
            }
            Guid company = Guid.NewGuid(), person = Guid.NewGuid();
            string name = "acme" + Rnd.Next();
            DataProvider.ExecuteSql("insert into CyvaVel_4 ([status], server_identity, c41) values (1, @c, @n)", Conn, new SqlParameter("@c", company), new SqlParameter("@n", name + " ltd"));
            DataProvider.ExecuteSql("insert into CyvaVel_7 ([status], server_identity, c74, c75) values (1, newid(), @p, @c)", Conn, new SqlParameter("@p", person), new SqlParameter("@c", company));

            foreach (var page in new[] { 43, 279 })
            {
                var gd = ZentevioTests.Gd(Conn, 1, false);
                gd.lsc = new List<SearchCondition> { new SearchCondition(41, name, 6, 5, null, 4) };

                // Each page turns the name search into one condition on field 57 carrying the
                // person's id.
                var lsc = (List<SearchCondition>)listProc.listEvent(gd, page).data;

                Assert.Equal(57, lsc.Single().patternId);
                Assert.Equal(person.ToString(), lsc[0].val1);
            }
        }
        [Fact]
        public void GetTableWithASubViewListsTheChildRowsOfEachRecord()
        {
            int cat = NewCategory(), sub = Rnd.Next(100000, 999999);
            Guid key = Guid.NewGuid();
            // The main table gets c4, the key that the sub table's c6 points at, in place of
            // server_identity.
            DataProvider.ExecuteSql("alter table CyvaVel_" + cat + " add c4 uniqueidentifier", Conn);
            DataProvider.ExecuteSql("create table CyvaVel_" + sub + " (ID int identity(1,1) primary key, [status] int, server_identity uniqueidentifier, c5 nvarchar(max), c6 uniqueidentifier)", Conn);
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], server_identity, c1, c2, c4) values (1, newid(), 'a', 1, @k), (1, newid(), 'b', 2, newid())", Conn, new SqlParameter("@k", key));
            // Record a has one live child and one removed one; record b has none.
            DataProvider.ExecuteSql("insert into CyvaVel_" + sub + " ([status], server_identity, c5, c6) values (1, newid(), 'leaf', @k), (0, newid(), 'gone', @k)", Conn, new SqlParameter("@k", key));
            var gd = new GETDATA(new object[] { new Dictionary<string, object> { { "configurations", ZentevioTests.Gd(Conn, 1, false).configurations },
                { "zentevioCrossProcessInit", false }, { "pages", new List<CooPageDTO> { new CooPageDTO { ID = 1, categoryId = cat } } }, { "pageId", 1 }, { "elements", new List<CooPageElementDTO>() } } });
            // Field 3 reads the ID column and field 4 is the link key, of pTypeId 23; field 5
            // belongs to the sub category.
            gd.pats = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 1, categoryId = cat, pTypeId = 5 }, new CooItemPatternDTO { ID = 2, categoryId = cat, pTypeId = 2 },
                new CooItemPatternDTO { ID = 3, categoryId = cat, pTypeId = 16, cptColName = "ID" }, new CooItemPatternDTO { ID = 4, categoryId = cat, pTypeId = 23 },
                new CooItemPatternDTO { ID = 5, categoryId = sub, pTypeId = 5 } };
            // The join links the main table's field 4 to the sub table's field 6.
            gd.viewJoins = new List<CooViewJoinDTO> { new CooViewJoinDTO { categoryId = cat, joinCategoryId = sub, baseId = 4, joinPatternId = 6, viewMainId = cat, mainCateId = sub } };

            // viewCols and pageInfo are JSON-like text with unquoted keys; subViewCols lists field
            // 5 of the sub category.
            var page = gd.GetTable(new Dictionary<string, object> { { "GETTABLETYPE", 0 }, { "mainCategoryId", cat }, { "viewCols", "{ " + cat + ":[1,2] }" },
                { "pageInfo", "{ pageIndex:1,pageSize:10,pageExpression:\"\" }" }, { "lsc", new List<SearchCondition>() }, { "subViewCols", "[{ " + sub + ":[5] }]" } });

            Assert.Equal(2, page.itemCount);
            var a = page.listItems.Rows.Cast<DataRow>().Single(r => (string)r["__c1"] == "a");
            // outlist keys each child table by the sub category, "_" and the parent's
            // server_identity in lower case, even though the link runs through c4.
            var kids = page.outlist[sub + "_" + a["server_identity"].ToString().ToLower()];
            // Only the live child appears.
            Assert.Equal(new[] { "leaf" }, kids.Rows.Cast<DataRow>().Select(r => (string)r["__c5"]));
        }

        [Fact]
        public void UpdateCreateItemRemovesMarkedGrandchildrenInTheirOwnCategories()
        {
            // Four tables: the main one, a child category, and two grandchild categories, g1 and
            // g2.
            int cat = NewCategory(), child = NewCategory(), g1 = NewCategory(), g2 = NewCategory();
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], server_identity, c1) values (1, newid(), 'top')", Conn);
            foreach (var g in new[] { g1, g2 })
                DataProvider.ExecuteSql("insert into CyvaVel_" + g + " ([status], server_identity) values (1, newid()), (1, newid())", Conn);
            var gd = ZentevioTests.Gd(Conn, 1, false);
            gd.pats = new List<CooItemPatternDTO>();
            gd.viewJoins = new List<CooViewJoinDTO>();
            var kid = new ListItemValuePair { categoryId = child }.PUSH(1, 5, "kid");
            // Each grandchild entry marks a row of its own category: -1 for ID 1 of g1, and -2 for
            // ID 2 of g2.
            kid.relatedList = new List<ListItemValuePair> { new ListItemValuePair { categoryId = g1, itemId = -1, list = new List<ItemValuePair>() },
                new ListItemValuePair { categoryId = g2, itemId = -2, list = new List<ItemValuePair>() } };
            // The main item and the new child sit above them, so the removal marks are two levels
            // down.
            var item = new ListItemValuePair { categoryId = cat, itemId = -1, list = new List<ItemValuePair>(), relatedList = new List<ListItemValuePair> { kid } };

            gd.updateCreateItem(new List<ListItemValuePair> { item }, gd);

            Func<int, object[]> status = c => DataProvider.GetDataTable("select [status] from CyvaVel_" + c + " order by ID", Conn).Rows.Cast<DataRow>().Select(r => r[0]).ToArray();
            Assert.Equal(new object[] { 0, 1 }, status(g1));
            // Each mark removed the row with its own category and ID, leaving the other row live.
            Assert.Equal(new object[] { 1, 0 }, status(g2));
        }
        [Fact]
        public void EntireSubListCalledTwiceForARemovedItemAddsEachChildOnce()
        {
            int cat = NewCategory(), child = Rnd.Next(100000, 999999);
            Guid parent = Guid.NewGuid();
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], server_identity) values (1, @p)", Conn, new SqlParameter("@p", parent));
            DataProvider.ExecuteSql("create table CyvaVel_" + child + " (ID int identity(1,1) primary key, [status] int, server_identity uniqueidentifier, c6 uniqueidentifier)", Conn);
            // One live child of the parent.
            DataProvider.ExecuteSql("insert into CyvaVel_" + child + " ([status], server_identity, c6) values (1, newid(), @p)", Conn, new SqlParameter("@p", parent));
            var gd = ZentevioTests.Gd(Conn, 1, false);
            // itemId -1 marks main row 1 as removed, following the negative-id rule seen in the
            // updateCreateItem tests.
            var item = new ListItemValuePair { categoryId = cat, itemId = -1, relatedList = new List<ListItemValuePair>() };

            gd.EntireSubList(cat, child, 6, ref item);
            // The second call must not add the child again.
            gd.EntireSubList(cat, child, 6, ref item);

            // The child appears once, with its ID negated to -1.
            Assert.Equal(new[] { -1 }, item.relatedList.Select(x => x.itemId));
        }
        [Fact]
        public void GetCooDataTableListOfAnInheritingCategoryWithNoParentPattern()
        {
            int cat = NewCategory();
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], server_identity, c1, c2) values (1, newid(), 'north', 1)", Conn);
            var gd = ZentevioTests.Gd(Conn, 1, false);
            // Field 1 names parent pattern 99, which is not in pats.
            gd.pats = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 1, categoryId = cat, parentPId = 99, displayItem3 = "c1" } };

            var one = gd.GetCooDataTableList(cat, "where status > 0", gd).Single();

            Assert.Equal("north", one.Label);
            // With no parent pattern, Notes is empty and Label still comes from c1.
            Assert.Equal("", one.Notes);
        }
        [Fact]
        public void UpdateCooItemMapsANewlyAttachedFileToTheItem()
        {
            int cat = NewCategory();
            Guid att = Guid.NewGuid();
            DataProvider.ExecuteSql("alter table CyvaVel_" + cat + " add c3 nvarchar(max)", Conn);
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], server_identity, c1) values (1, newid(), 'old')", Conn);
            // The attachment row is inserted and its ID read back in one batch.
            var attId = DataProvider.GetDataTable("insert into Attachment (Filename, FilePath, companyId, att_identity) values ('a.png', '1/a.png', 1, @a) select ID from Attachment where att_identity = @a", Conn,
                new SqlParameter("@a", att)).Rows[0][0];
            var gd = ZentevioTests.Gd(Conn, 1, false);
            gd.pats = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 1, categoryId = cat, pTypeId = 5, showInAdd = "1" },
                new CooItemPatternDTO { ID = 3, categoryId = cat, pTypeId = 11, showInAdd = "1" } };
            gd.viewJoins = new List<CooViewJoinDTO>();

            // Field 3 (pTypeId 11) carries the attachment ID as text.
            gd.UpdateCooItem(new ListItemValuePair { categoryId = cat, itemId = 1 }.PUSH(1, 5, "new").PUSH(3, 11, attId.ToString()), gd);

            var map = DataProvider.GetDataTable("select itemId from AttachmentMap where att_identity = @a and categoryId = @c", Conn, new SqlParameter("@a", att), new SqlParameter("@c", cat));
            // UpdateCooItem adds one AttachmentMap row for the attachment's identity, this
            // category and item 1.
            Assert.Equal(new object[] { 1 }, map.Rows.Cast<DataRow>().Select(r => r[0]));
        }
        [Fact]
        public void UpdateCooItemWithAnEmptyAttachmentFieldWritesTheItem()
        {
            int cat = NewCategory();
            DataProvider.ExecuteSql("alter table CyvaVel_" + cat + " add c3 nvarchar(max)", Conn);
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], server_identity, c1) values (1, newid(), 'old')", Conn);
            var gd = ZentevioTests.Gd(Conn, 1, false);
            gd.pats = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 1, categoryId = cat, pTypeId = 5, showInAdd = "1" },
                new CooItemPatternDTO { ID = 3, categoryId = cat, pTypeId = 11, showInAdd = "1" } };
            gd.viewJoins = new List<CooViewJoinDTO>();

            // A null attachment value still returns true and the other field is written.
            Assert.True(gd.UpdateCooItem(new ListItemValuePair { categoryId = cat, itemId = 1 }.PUSH(1, 5, "new").PUSH(3, 11, null), gd));

            Assert.Equal("new", DataProvider.GetDataTable("select c1 from CyvaVel_" + cat, Conn).Rows[0][0]);
        }
        [Fact]
        public void UpdateCooItemGivesTheChildrenOfATreeItemItsText()
        {
            int cat = NewCategory();
            Guid parent = Guid.NewGuid();
            foreach (var column in new[] { "c3 uniqueidentifier", "treeNode nvarchar(max)", "treeText nvarchar(max)", "depth int" })
                DataProvider.ExecuteSql("alter table CyvaVel_" + cat + " add " + column, Conn);
            // The rows are the root at ID 1 with treeNode '', the edited item at ID 2 with
            // treeNode '1', and its child at ID 3 with treeNode '1.2'.
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], server_identity, c1, treeNode) values (1, @p, 'root', ''), (1, newid(), 'old', '1'), (1, newid(), 'leaf', '1.2')", Conn,
                new SqlParameter("@p", parent));
            var gd = ZentevioTests.Gd(Conn, 1, false);
            gd.pats = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 1, categoryId = cat, pTypeId = 5, showInAdd = "1" },
                new CooItemPatternDTO { ID = 3, categoryId = cat, pTypeId = 18, showInAdd = "1" } };
            gd.viewJoins = new List<CooViewJoinDTO>();
            // Item 2 is renamed, and field 3 (pTypeId 18) names the root as its parent by
            // identity.
            var item = new ListItemValuePair { categoryId = cat, itemId = 2 }.PUSH(1, 5, "new name").PUSH(3, 18, parent);

            gd.UpdateCooItem(item, gd);

            var leaf = DataProvider.GetDataTable("select treeText from CyvaVel_" + cat + " where ID = 3", Conn).Rows[0];
            // The child's treeText is the renamed item's new text.
            Assert.Equal("new name", leaf["treeText"]);
        }
        [Fact]
        public void GetTableEvaluatesAFormulaWithAZero()
        {
            int cat = NewCategory();
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], server_identity, c1, c2) values (1, newid(), 'a', 1), (1, newid(), 'b', 2), (1, newid(), 'c', 3)", Conn);
            var pats = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 1, categoryId = cat, pTypeId = 5, t_rootCol = "sum(CyvaVel_" + cat + ".c2)" },
                new CooItemPatternDTO { ID = 2, categoryId = cat, pTypeId = 3 } };
            var gd = new GETDATA(new object[] { new Dictionary<string, object> { { "configurations", ZentevioTests.Gd(Conn, 1, false).configurations }, { "zentevioCrossProcessInit", false },
                { "pages", new List<CooPageDTO> { new CooPageDTO { ID = 1, categoryId = cat, assemble = 0, uri = "/NewRecordFrom" }, new CooPageDTO { ID = 2, pageType = 13, assemble = 1 } } },
                { "events", new List<CooPageEventDTO> { new CooPageEventDTO { pageId = 2, eventSource = "Total: @([1]) / @(0)" } } },
                { "elements", new List<CooPageElementDTO> { new CooPageElementDTO { pageId = 1, patternId = 1 }, new CooPageElementDTO { pageId = 1, patternId = 2 } } },
                { "patterns", pats }, { "pageId", 1 }, { "pageIndex", 1 }, { "pageSize", 2 }, { "lsc", new List<SearchCondition>() } } });
            gd.pats = pats;
            gd.viewJoins = new List<CooViewJoinDTO>();

            var page = gd.GetTable();

            Assert.Equal("Total: 6 / 0", page.StatisticsSTR);
        }
        // A record "a" with one child in sub1 and none in sub2, and the GetTable of it with the
        // given sub-views.
        static Dictionary<string, DataTable> SubViewsOfARecord(Func<int, int, int, string> subViewCols, out string a)
        {
            // sub3 gets a pattern but no table and no view join; sub1 and sub2 each get a table
            // linked through the main table's c4.
            int cat = NewCategory(), sub1 = Rnd.Next(100000, 999999), sub2 = Rnd.Next(100000, 999999), sub3 = Rnd.Next(100000, 999999);
            Guid key = Guid.NewGuid();
            DataProvider.ExecuteSql("alter table CyvaVel_" + cat + " add c4 uniqueidentifier", Conn);
            DataProvider.ExecuteSql("create table CyvaVel_" + sub1 + " (ID int identity(1,1) primary key, [status] int, server_identity uniqueidentifier, c5 nvarchar(max), c6 uniqueidentifier)", Conn);
            DataProvider.ExecuteSql("create table CyvaVel_" + sub2 + " (ID int identity(1,1) primary key, [status] int, server_identity uniqueidentifier, c7 nvarchar(max), c8 uniqueidentifier)", Conn);
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], server_identity, c1, c2, c4) values (1, newid(), 'a', 1, @k)", Conn, new SqlParameter("@k", key));
            DataProvider.ExecuteSql("insert into CyvaVel_" + sub1 + " ([status], server_identity, c5, c6) values (1, newid(), 'leaf', @k)", Conn, new SqlParameter("@k", key));
            var gd = new GETDATA(new object[] { new Dictionary<string, object> { { "configurations", ZentevioTests.Gd(Conn, 1, false).configurations },
                { "zentevioCrossProcessInit", false }, { "pages", new List<CooPageDTO> { new CooPageDTO { ID = 1, categoryId = cat } } }, { "pageId", 1 }, { "elements", new List<CooPageElementDTO>() } } });
            gd.pats = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 1, categoryId = cat, pTypeId = 5 }, new CooItemPatternDTO { ID = 2, categoryId = cat, pTypeId = 2 },
                new CooItemPatternDTO { ID = 3, categoryId = cat, pTypeId = 16, cptColName = "ID" }, new CooItemPatternDTO { ID = 4, categoryId = cat, pTypeId = 23 },
                new CooItemPatternDTO { ID = 5, categoryId = sub1, pTypeId = 5 }, new CooItemPatternDTO { ID = 7, categoryId = sub2, pTypeId = 5 }, new CooItemPatternDTO { ID = 9, categoryId = sub3, pTypeId = 5 } };
            gd.viewJoins = new List<CooViewJoinDTO> { new CooViewJoinDTO { categoryId = cat, joinCategoryId = sub1, baseId = 4, joinPatternId = 6, viewMainId = cat, mainCateId = sub1 },
                new CooViewJoinDTO { categoryId = cat, joinCategoryId = sub2, baseId = 4, joinPatternId = 8, viewMainId = cat, mainCateId = sub2 } };

            // The caller picks the sub-views from the three category numbers it is given.
            var page = gd.GetTable(new Dictionary<string, object> { { "GETTABLETYPE", 0 }, { "mainCategoryId", cat }, { "viewCols", "{ " + cat + ":[1,2] }" },
                { "pageInfo", "{ pageIndex:1,pageSize:10,pageExpression:\"\" }" }, { "lsc", new List<SearchCondition>() }, { "subViewCols", subViewCols(sub1, sub2, sub3) } });

            // a is the lower-case identity used in the outlist keys.
            a = page.listItems.Rows.Cast<DataRow>().Single()["server_identity"].ToString().ToLower();
            return page.outlist;
        }
        [Fact]
        public void GetTableGivesASubViewWithNoChildRowsNoneOfAnotherSubView()
        {
            string a;
            int s1 = 0, s2 = 0;
            // sub2 is linked but has no rows for a.
            var outlist = SubViewsOfARecord((sub1, sub2, sub3) => { s1 = sub1; s2 = sub2; return "[{ " + sub1 + ":[5] },{ " + sub2 + ":[7] }]"; }, out a);

            Assert.Equal(new[] { "leaf" }, outlist[s1 + "_" + a].Rows.Cast<DataRow>().Select(r => (string)r["__c5"]));
            // sub2's entry exists and is empty; it is not filled with sub1's rows.
            Assert.Equal(0, outlist[s2 + "_" + a].Rows.Count);
        }
        [Fact]
        public void GetTableMapsASubViewAfterOneThatHasNoJoin()
        {
            string a;
            int s1 = 0;
            // sub3, which has no join, is listed first, and sub1 after it must still be mapped.
            var outlist = SubViewsOfARecord((sub1, sub2, sub3) => { s1 = sub1; return "[{ " + sub3 + ":[9] },{ " + sub1 + ":[5] }]"; }, out a);

            Assert.Equal(new[] { "leaf" }, outlist[s1 + "_" + a].Rows.Cast<DataRow>().Select(r => (string)r["__c5"]));
        }
    }
}
