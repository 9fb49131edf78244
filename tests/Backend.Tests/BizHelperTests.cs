/*
 * Exercises the helper library's cache lookups, SQL condition builders, import checks and workbook
 * and archive jobs in two test classes. BizHelperTests needs no database: its static constructor
 * seeds a named cache with one user and two statuses for company 5, and Configs builds the
 * configuration list that points the library at that cache, a connection string and a debug log
 * file. BizHelperDbTests calls BizHelperTests.Configs and AliceId, which also runs that static
 * constructor, so the seeded cache entries exist for the database tests too. Tests that need their
 * own table create one with a random number in its name, and the library's entry points take
 * positional object arrays, so each test fills only some slots.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Alachisoft.NCache.Runtime;
using Alachisoft.NCache.Web.Caching;
using CyvaVel.Core;
using CyvaVel.Distributed.CacheDTO;
using CyvaVel.WcfCommon.DTO;
using MIDALOR.COM.BIZHelper;
using MIDALOR.COM.SQLWrap;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Jobs of MIDALOR.COM.BIZHelper (002) that need no database.</summary>
    public class BizHelperTests
    {
        /// <summary>
        /// Name of the cache that the static constructor writes and that Configs passes as
        /// cache_name; the two must stay equal for the library to read the seeded entries.
        /// </summary>
        const string CacheName = "biz_tests";
        /// <summary>
        /// Stamped on the seeded user and statuses and passed as companyid; the database tests
        /// write the same 5 straight into their SQL and configurations.
        /// </summary>
        const int CompanyId = 5;
        /// <summary>
        /// A new value on every run, so tests compare against this field and never a fixed guid;
        /// AliceId exposes it to BizHelperDbTests.
        /// </summary>
        static readonly Guid Alice = Guid.NewGuid();
        internal static Guid AliceId { get { return Alice; } }

        /// <summary>
        /// A static constructor runs once, before the first static member or instance is used, so
        /// the cache is filled before any test here or in BizHelperDbTests reads it.
        /// </summary>
        static BizHelperTests()
        {
            // What the host's cache writer does: users and statuses of the company into the cache.
            var cache = NCache.InitializeCache(CacheName);
            // companyId is set here; the copy below fills the remaining fields from the user
            // object.
            var user = new UserCacheDTO { companyId = CompanyId };
            // The first coo_object test expects PassWord to come back empty, even though "secret"
            // is set on this object.
            CompareDiff.CopyClassToCacheDTO(new cUser { UserName = "alice", UserId = Alice, PassWord = "secret", XingMing = "Alice" }, user);
            // Key is "user:" plus the guid's default hyphenated text; the entry expires one hour
            // from now and has no sliding expiry.
            cache.Insert("user:" + Alice, user, DateTime.Now.AddHours(1), Cache.NoSlidingExpiration, CacheItemPriority.Normal);
            // Status 1 "open" and status 2 "done"; tests reach them by key "status:1" or by the ID
            // values 1 and 2 in table cells.
            foreach (var s in new[] { new CooStatusDTO { ID = 1, statusName = "open", companyId = CompanyId, data1 = "x" }, new CooStatusDTO { ID = 2, statusName = "done", companyId = CompanyId } })
            {
                var sc = new StatusCacheDTO();
                CompareDiff.CopyClassToCacheDTO(s, sc);
                cache.Insert("status:" + s.ID, sc, DateTime.Now.AddHours(1), Cache.NoSlidingExpiration, CacheItemPriority.Normal);
            }
            // Only this handle is released; TestCacheShowsTheCachedEntry later expects test_cache
            // to find "status:1" by cache name alone.
            cache.Dispose();
        }

        /// <summary>
        /// The default connection string equals BizHelperDbTests.Conn, so database tests can call
        /// this with or without an argument.
        /// </summary>
        internal static List<CooConfigurationDTO> Configs(string dbConn = "Data Source=127.0.0.1,14330;Initial Catalog=CyvaVel;User ID=sa;Password=sa")
        {
            // Keys are lowercase here; the Import test builds its own list with "fileServer" and
            // "companyId". Two tests remove debug_log from this list to compare behaviour without
            // a log file.
            var kv = new Dictionary<string, string> { { "cache_name", CacheName }, { "db_conn", dbConn }, { "companyid", CompanyId.ToString() },
                { "file_server", "http://files/" }, { "debug_log", Path.Combine(Path.GetTempPath(), "biz_debug.log") } };
            return kv.Select(x => new CooConfigurationDTO { configuration_key = x.Key, configuration_value = x.Value }).ToList();
        }

        /// <summary>
        /// Columns are named "c" plus a pattern ID so they line up with the "3:..;4:.." map. Row 1
        /// holds the seeded user and the status list "1,2"; row 2 holds DBNull in both cells.
        /// </summary>
        static DataTable Items()
        {
            var dt = new DataTable("items");
            dt.Columns.Add("ID", typeof(int));
            dt.Columns.Add("c3", typeof(Guid));
            dt.Columns.Add("c4", typeof(string));
            dt.Rows.Add(1, Alice, "1,2");
            dt.Rows.Add(2, DBNull.Value, DBNull.Value);
            return dt;
        }

        [Fact]
        public void CooObjectDataSetFormTurnsUserAndStatusColumnsIntoJson()
        {
            var ds = new DataSet();
            ds.Tables.Add(Items());
            // Only slot 5 is filled with the configurations; the other slots stay null.
            var args = new object[6];
            args[5] = Configs();

            // The map string lists pattern ID and second number pairs split by semicolons, here c3
            // with 12 and c4 with 20.
            var outDs = CacheStatusLookup.coo_object(args, ds, "3:12;4:20");

            // The output carries a "__" plus source column name for each mapped column, holding
            // JSON text.
            var row = outDs.Tables[0].Rows[0];
            var user = JObject.Parse((string)row["__c3"]);
            Assert.Equal("alice", (string)user["UserName"]);
            Assert.Equal("", (string)user["PassWord"]);
            var stats = JArray.Parse((string)row["__c4"]);
            // The order of statuses is not asserted, so both sides are sorted; "1,2" yields both
            // cached statuses.
            Assert.Equal(new[] { "done", "open" }, stats.Select(x => (string)x["statusName"]).OrderBy(x => x));
            // A DBNull status cell is expected to give the JSON text "[]".
            Assert.Equal("[]", outDs.Tables[0].Rows[1]["__c4"]);
        }

        [Fact]
        public void CooObjectDataTableFormReadsSingleStatus()
        {
            var dt = new DataTable();
            dt.Columns.Add("ID", typeof(int));
            dt.Columns.Add("c7", typeof(int));
            dt.Rows.Add(1, 2);
            var args = new object[6];
            args[5] = Configs();

            // The DataTable form takes the map as a list of pairs rather than a string; pattern 7
            // is paired with 13.
            var outDt = CacheStatusLookup.coo_object(args, dt, new List<KeyValuePair<int, int>> { new KeyValuePair<int, int>(7, 13) });

            // The cell value 2 resolves to cached status 2, "done", written as a single JSON
            // object.
            Assert.Equal("done", (string)JObject.Parse((string)outDt.Rows[0]["__c7"])["statusName"]);
            // Columns outside the map keep their values.
            Assert.Equal(1, outDt.Rows[0]["ID"]);
        }

        [Fact]
        public void TestCacheShowsTheCachedEntry()
        {
            // Reads one entry by cache name and key and returns it as JSON text.
            var json = CacheStatusLookup.test_cache(CacheName, "status:1");
            Assert.Equal("open", (string)JObject.Parse(json)["statusName"]);
        }

        [Fact]
        public void ExpandGroupIdsAddsSubGroups()
        {
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            // One set: a is the main group, b its sub group.
            var sets = new List<CooGroupSetDTO> { new CooGroupSetDTO { mainGroup = a, subGroup = b } };

            // The result is a comma-joined list of guid strings.
            var ids = CacheStatusLookup.expandGroupIds(a.ToString(), sets).Split(',');

            // The starting group is part of the result along with its sub group; order is not
            // asserted.
            Assert.Equal(new[] { a.ToString(), b.ToString() }.OrderBy(x => x), ids.OrderBy(x => x));
            // Input that is not a guid gives the text of Guid.Empty rather than an exception.
            Assert.Equal(Guid.Empty.ToString(), CacheStatusLookup.expandGroupIds("not a guid", sets));
        }

        /// <summary>
        /// Each row gives pTypeId, operation, the value, the exact expected SQL fragment with its
        /// spacing, and the SqlDbType of the first parameter, or null when none is added.
        /// </summary>
        [Theory]
        [InlineData(1, 4, "True", " and  ISNULL(CyvaVel_8.c3,0) <>  @_p1 ", SqlDbType.Bit)]
        [InlineData(21, 1, "true", " and  CyvaVel_8.isPublic = 1 ", null)]
        [InlineData(2, 3, "5", " and CyvaVel_8.c3 > @_p1 ", SqlDbType.Int)]
        [InlineData(3, 5, "5,6", " and  CyvaVel_8.c3  in  ( @_p1, @_p2)", SqlDbType.Int)]
        [InlineData(4, 7, "2.5", " and CyvaVel_8.c3 >= @_p1 ", SqlDbType.Decimal)]
        [InlineData(6, 8, "2020-01-02", " and  CyvaVel_8.c3 <= @_p1 ", SqlDbType.DateTime)]
        [InlineData(12, 1, "00000000-0000-0000-0000-000000000001", " and CyvaVel_8.c3  = @_p1 ", SqlDbType.UniqueIdentifier)]
        [InlineData(5, 6, "ab", " and CyvaVel_8.c3 like @_p1 ", SqlDbType.NVarChar)]
        [InlineData(13, 5, "1,2", " and CyvaVel_8.c3 in  ( @_p1, @_p2)", SqlDbType.Int)]
        [InlineData(16, 1, "7", " and CyvaVel_8.ID =   @_p1", SqlDbType.Int)]
        [InlineData(20, 5, "4", " and [dbo].[ufn_RegExIsMatch](','+ CyvaVel_8.c3 +',' ,@_p1, 1)=1", SqlDbType.NVarChar)]
        public void SqlReplace3BuildsTheConditionOfEachFieldType(int pTypeId, int operation, string val, string sql, SqlDbType? type)
        {
            var ps = new List<SqlParameter>();
            // Next parameter number; passed by ref so the method advances it for every parameter
            // it adds.
            int u = 1;
            var sc = new SearchCondition { patternId = 3, pTypeId = pTypeId, operation = operation, val1 = val, findex = 1 };

            // Pattern ID 3 and categoryId 8 produce the column c3 on the alias ending in _8; the
            // receiver string is empty.
            Assert.Equal(sql, "".sqlReplace3(sc, new CooItemPatternDTO { ID = 3, categoryId = 8 }, 0, false, ref ps, ref u));
            // Only the first parameter's type is checked; rows without a parameter compare null.
            Assert.Equal(type, ps.Select(p => (SqlDbType?)p.SqlDbType).FirstOrDefault());
        }

        [Fact]
        public void SqlReplaceFillsThePlaceholderWithLiterals()
        {
            var sc = new SearchCondition { pTypeId = 3, operation = 3, val1 = "10", findex = 2 };
            // findex 2 means only the "[2] {2}" pair is replaced, here by a literal "> 10" on the
            // given column, and "[1] {1}" is left as it was.
            Assert.Equal("[1] {1} and t.amount > 10", common.sqlReplace("[1] {1} and [2] {2}", sc, "t.amount", true));
        }

        [Fact]
        public void SqlReplace2MatchesTaggedSetColumns()
        {
            var ps = new List<SqlParameter>();
            // Starting at 4 makes the single parameter @_p4, showing numbering continues from the
            // value passed in.
            int u = 4;
            var sc = new SearchCondition { patternId = 12, pTypeId = 1, operation = 1, val1 = true, findex = 1 };

            var sql = new common().sqlReplace2(new List<int>(), new Dictionary<int, string>(), "", sc, 2, false, ref ps, ref u);

            // The second argument 2 appears as the alias a2.
            Assert.Equal(" and  a2.boolSET like @_p4", sql);
            // The boolean true is rendered "True" inside a tag for pattern 12, wrapped in % for
            // LIKE.
            Assert.Equal("%<12:True/>%", ps[0].Value);
        }

        [Fact]
        public void CheckForValidAcceptsOnlyConditionTokens()
        {
            var c = new common();
            // Bracketed and braced tokens joined by and or or, with parentheses, are accepted; xor
            // is not.
            Assert.True(c.CheckForValid("[1] {1} and ([2] {2} or [3] {3})"));
            Assert.False(c.CheckForValid("[1] {1} xor [2] {2}"));
            var pats = new List<CooItemPatternDTO> { new CooItemPatternDTO { eName = "qty" } };
            // Bracketed names must be eName values of the given patterns; "qty" is known, "price"
            // is not.
            Assert.True(c.CheckForValidLinq("sum([qty])*2", pats));
            Assert.False(c.CheckForValidLinq("sum([price])", pats));
        }

        [Fact]
        public void CheckDataMapsNamesToIdsAndRejectsBadRows()
        {
            var dt = new DataTable();
            dt.Columns.Add("Owner");
            dt.Columns.Add("State");
            dt.Columns.Add("Qty");
            // Row 1 is valid; row 2 names an unknown user; row 3 fails the validator of Qty.
            dt.Rows.Add("Alice", "open", "5");
            dt.Rows.Add("Nobody", "open", "6");
            dt.Rows.Add("Alice", "open", "x");
            var pats = new List<CooItemPatternDTO> {
                new CooItemPatternDTO { ID = 3, categoryId = 8, pName = "Owner", pTypeId = 12 },
                new CooItemPatternDTO { ID = 4, categoryId = 8, pName = "State", pTypeId = 13 },
                new CooItemPatternDTO { ID = 5, categoryId = 8, pName = "Qty", pTypeId = 5, validator = @"^\d+$" } };
            // Status 11 belongs to group 1, and the map ties pattern 4, the State column, to that
            // group.
            var statuses = new List<CooStatusDTO> { new CooStatusDTO { ID = 11, statusName = "open", groupId = 1 } };
            var maps = new List<CooStatusMapDTO> { new CooStatusMapDTO { patternId = 4, groupId = 1 } };
            var users = new List<cUser> { new cUser { UserId = Alice, XingMing = "Alice" } };

            // dt is passed by ref; the rejected rows come back in a separate table and the test
            // expects them gone from dt.
            var rejected = AttachmentImporter.checkData(statuses, users, maps, ref dt, pats);

            Assert.Equal(2, rejected.Rows.Count);
            Assert.Single(dt.Rows);
            // The name "Alice" in the Owner column is turned into the user's guid by XingMing.
            Assert.Equal(Alice, dt.Rows[0]["Owner"]);
            // "open" is turned into status ID 11.
            Assert.Equal(11, dt.Rows[0]["State"]);
        }

        [Fact]
        public void CheckDataMapsOnlyTheColumnsThatHoldText()
        {
            var dt = new DataTable();
            dt.Columns.Add("State");
            dt.Columns.Add("Stage");
            dt.Columns.Add("Owner");
            dt.Columns.Add("Helper");
            // Row 1 holds DBNull for Helper; row 2 holds a guid string there. Stage holds "11",
            // already an ID.
            dt.Rows.Add("open", "11", "Alice", DBNull.Value);
            dt.Rows.Add("open", "11", "Alice", Alice.ToString());
            var pats = new List<CooItemPatternDTO> {
                new CooItemPatternDTO { ID = 4, categoryId = 8, pName = "State", pTypeId = 13 },
                new CooItemPatternDTO { ID = 6, categoryId = 8, pName = "Stage", pTypeId = 13 },
                new CooItemPatternDTO { ID = 3, categoryId = 8, pName = "Owner", pTypeId = 12 },
                new CooItemPatternDTO { ID = 7, categoryId = 8, pName = "Helper", pTypeId = 12 } };
            var statuses = new List<CooStatusDTO> { new CooStatusDTO { ID = 11, statusName = "open", groupId = 1 } };
            var maps = new List<CooStatusMapDTO> { new CooStatusMapDTO { patternId = 4, groupId = 1 }, new CooStatusMapDTO { patternId = 6, groupId = 1 } };
            var users = new List<cUser> { new cUser { UserId = Alice, XingMing = "Alice" } };

            var rejected = AttachmentImporter.checkData(statuses, users, maps, ref dt, pats);

            // DBNull cells and values that are already IDs are not rejected.
            Assert.Equal(0, rejected.Rows.Count);
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(11, dt.Rows[0]["State"]);
            // Stage keeps the string "11" while State, holding the name "open", becomes the
            // integer 11.
            Assert.Equal("11", dt.Rows[0]["Stage"]);
            Assert.Equal(Alice, dt.Rows[1]["Owner"]);
            // A Helper cell that already holds a guid string is kept as that string.
            Assert.Equal(Alice.ToString(), dt.Rows[1]["Helper"]);
        }

        [Fact]
        public void CooObjectDataTableFormWithoutDebugLogGivesAnEmptyTableOnABadCell()
        {
            var dt = new DataTable();
            dt.Columns.Add("c7", typeof(string));
            // "x" is in the column mapped with 13 and is not a status ID.
            dt.Rows.Add("x");
            var args = new object[6];
            // The same configurations minus debug_log.
            args[5] = Configs().Where(x => x.configuration_key != "debug_log").ToList();

            var outDt = CacheStatusLookup.coo_object(args, dt, new List<KeyValuePair<int, int>> { new KeyValuePair<int, int>(7, 13) });

            // Without a debug log the DataTable form is expected to return a table with no columns
            // instead of throwing.
            Assert.Empty(outDt.Columns);
        }

        [Fact]
        public void CooObjectDataSetFormPassesABadCellsErrorOn()
        {
            // The loop runs once with debug_log and once without it.
            foreach (var configs in new[] { Configs(), Configs().Where(x => x.configuration_key != "debug_log").ToList() })
            {
                var ds = new DataSet();
                ds.Tables.Add(Items());
                var bad = new DataTable("bad");
                bad.Columns.Add("c7", typeof(string));
                bad.Rows.Add("x");
                // The bad table is added after the good one, so the error comes from the second
                // table.
                ds.Tables.Add(bad);
                var args = new object[6];
                args[5] = configs;

                // Unlike the DataTable form, the DataSet form is expected to pass the
                // FormatException on whether or not a log is configured.
                Assert.Throws<FormatException>(() => CacheStatusLookup.coo_object(args, ds, "3:12;7:13"));
            }
        }

        [Fact]
        public void ExpandGroupIdsAddsNestedSubGroups()
        {
            Guid a = Guid.NewGuid(), b = Guid.NewGuid(), c = Guid.NewGuid(), d = Guid.NewGuid();
            // The sets form a loop a, b, c, d, back to a.
            var sets = new List<CooGroupSetDTO> { new CooGroupSetDTO { mainGroup = a, subGroup = b }, new CooGroupSetDTO { mainGroup = b, subGroup = c },
                new CooGroupSetDTO { mainGroup = c, subGroup = d }, new CooGroupSetDTO { mainGroup = d, subGroup = a } };

            // The call must return despite the loop.
            var ids = CacheStatusLookup.expandGroupIds(a.ToString(), sets).Split(',');

            // Each of the four groups appears once, nested ones included.
            Assert.Equal(new[] { a, b, c, d }.Select(x => x.ToString()).OrderBy(x => x), ids.OrderBy(x => x));
        }

        /// <summary>
        /// Derives from CacheStatusLookup so the tests can call its inherited static helpers
        /// through these wrappers.
        /// </summary>
        class Rules : CacheStatusLookup
        {
            public static int Join3(int categoryId, int joinCategoryId, List<CooViewJoinDTO> joins) { return get3join(categoryId, joinCategoryId, joins); }
            public static string Group(string rule, List<CooItemPatternDTO> pats) { return rowRuleExtractionGroup(rule, pats); }
            public static string Row(string rule, cUser user)
            {
                // Only the rule and the user vary; roles, groups, patterns and group sets are
                // empty lists.
                return rowRuleExtraction(rule, new List<CooItemRoleDTO>(), user, new List<CooCategoryGroupDTO>(), new List<CooItemPatternDTO>(), CompanyId, new List<CooGroupSetDTO>());
            }
        }

        [Fact]
        public void Get3joinFindsTheCategoryBothJoinTo()
        {
            // Both category 5 and category 7 join to 9.
            var joins = new List<CooViewJoinDTO> { new CooViewJoinDTO { categoryId = 5, joinCategoryId = 9 }, new CooViewJoinDTO { categoryId = 7, joinCategoryId = 9 } };

            Assert.Equal(9, Rules.Join3(5, 7, joins));
        }

        [Fact]
        public void RowRuleExtractionGroupAppliesTheAutoGroupOfAPatternColumn()
        {
            var sql = Rules.Group("currentGroup=c3", new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 3, categoryId = 8 } });

            Assert.Contains("outer apply", sql);
            // The c3 column of pattern 3 is compared with autogroup.userId from an outer apply.
            Assert.Contains("CyvaVel_8.c3 =autogroup.userId", sql);
        }

        [Fact]
        public void RowRuleExtractionDecidesAHyphenFreeGuidStartingWithC()
        {
            // The "N" form has no hyphens and starts with the letter c.
            var id = new Guid("c0ffee00000000000000000000000001");

            // A rule naming the calling user's own ID gives "1=1".
            Assert.Equal("1=1", Rules.Row("currentUser=" + id.ToString("N"), new cUser { UserId = id }).Trim());
            // The same rule with a different user gives "2=1".
            Assert.Equal("2=1", Rules.Row("currentUser=" + id.ToString("N"), new cUser { UserId = Alice }).Trim());
        }

        [Fact]
        public void SqlReplace3ListsOfUsersAndNullTestsNameEachParameterOnce()
        {
            var ps = new List<SqlParameter>();
            int u = 1;
            // Operation 15 on pTypeId 12 with one user ID.
            var one = new SearchCondition { patternId = 3, pTypeId = 12, operation = 15, val1 = Alice.ToString(), findex = 1 };

            // The expected fragment starts with "or" rather than "and" and holds one parameter.
            Assert.Equal(" or  CyvaVel_8.c3  in  ( @_p1)", "".sqlReplace3(one, new CooItemPatternDTO { ID = 3, categoryId = 8 }, 0, false, ref ps, ref u));
            // No parameter name may repeat in the list.
            Assert.Equal(ps.Count, ps.Select(p => p.ParameterName).Distinct().Count());

            // Types 2, 4 and 6 with operation 0; ps and u carry over between loop passes.
            foreach (var type in new[] { 2, 4, 6 })
            {
                var sc = new SearchCondition { patternId = 3, pTypeId = type, operation = 0, val1 = "1", findex = 1 };
                // Only the "[2] {1}" pair is replaced, by a null test with no parameter, and "[1]
                // {2}" is kept.
                Assert.Equal("[1] {2} and  CyvaVel_8.c3  is null ", "[1] {2} and [2] {1}".sqlReplace3(sc, new CooItemPatternDTO { ID = 3, categoryId = 8 }, 0, true, ref ps, ref u));
            }
        }

        [Fact]
        public void SqlReplace2MatchesWholeEntriesOfTaggedSetColumns()
        {
            var c = new common();
            var ps = new List<SqlParameter>();
            int u = 1;

            // The three calls share ps and u, so each result is read from the last parameter
            // added.
            c.sqlReplace2(new List<int>(), new Dictionary<int, string>(), "", new SearchCondition { patternId = 12, pTypeId = 2, operation = 1, val1 = "7", findex = 1 }, 2, false, ref ps, ref u);
            // pTypeId 2 with operation 1 gives the exact tag for pattern 12.
            Assert.Equal("%<12:7/>%", ps.Last().Value);

            c.sqlReplace2(new List<int>(), new Dictionary<int, string>(), "", new SearchCondition { patternId = 3, pTypeId = 5, operation = 6, val1 = "ab", findex = 1 }, 2, false, ref ps, ref u);
            // Operation 6 on pTypeId 5 puts %ab% inside the tag for a contains match.
            Assert.Equal("%<3:%ab%/>%", ps.Last().Value);

            c.sqlReplace2(new List<int>(), new Dictionary<int, string>(), "", new SearchCondition { patternId = 4, pTypeId = 19, operation = 1, val1 = Alice.ToString(), findex = 1 }, 2, false, ref ps, ref u);
            // For pTypeId 19 the parameter is used as a regular expression against the tag text.
            var pattern = (string)ps.Last().Value;
            // It matches when the guid is one entry in the comma list of tag 4.
            Assert.Matches(pattern, "<4:" + Guid.NewGuid() + "," + Alice + "/><5:x/>");
            // It must not match when the guid sits in another tag.
            Assert.DoesNotMatch(pattern, "<4:" + Guid.NewGuid() + "/><5:" + Alice + "/>");
        }

        [Fact]
        public void ExportedWorkbookReadsBack()
        {
            var dt = new DataTable("Sheet1");
            dt.Columns.Add("Name");
            dt.Columns.Add("Qty");
            dt.Rows.Add("bolt", "12");
            var ds = new DataSet();
            ds.Tables.Add(dt);
            // A fresh name in the temp folder keeps runs apart.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");

            AttachmentImporter.ExportDataSet(ds, path);
            var back = AttachmentImporter.Get_table_from_exel(path);
            // The file is deleted before the asserts, so a failing assert leaves no file behind.
            File.Delete(path);

            // Column names and order come back from the header row.
            Assert.Equal(new[] { "Name", "Qty" }, back.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal("bolt", back.Rows[0]["Name"]);
            // Values come back as text.
            Assert.Equal("12", back.Rows[0]["Qty"]);
        }
    }
}

namespace Backend.Tests
{
    /// <summary>Jobs of MIDALOR.COM.BIZHelper (002) against the SQL Server stand-in (stubs/sqlserver.sh start).</summary>
    public class BizHelperDbTests
    {
        /// <summary>
        /// Equals the default connection of BizHelperTests.Configs.
        /// </summary>
        const string Conn = "Data Source=127.0.0.1,14330;Initial Catalog=CyvaVel;User ID=sa;Password=sa";
        static readonly Random Rnd = new Random();

        /// <summary>
        /// The argument is appended after the fixed columns inside the parentheses, so it must
        /// start with a comma.
        /// </summary>
        static int NewCategory(string columns)
        {
            // Next's upper bound is exclusive, so the table number is 100000 to 999998.
            int cat = Rnd.Next(100000, 999999);
            DataProvider.ExecuteSql("create table CyvaVel_" + cat + " (ID int identity(1,1) primary key, [status] int, server_identity uniqueidentifier, ga nchar(4), gb nchar(4), gc nchar(4), g nchar(255)" + columns + ")", Conn);
            return cat;
        }

        /// <summary>
        /// Inserts an Attachment row for company 5 with a backslash-separated relative path and
        /// returns its new att_identity.
        /// </summary>
        static Guid NewAttachment(string name)
        {
            var att = Guid.NewGuid();
            DataProvider.ExecuteSql("insert into Attachment (Filename, FilePath, companyId, att_identity) values (@n, @p, 5, @a)", Conn,
                new SqlParameter("@n", name), new SqlParameter("@p", "5\\20200101\\" + name), new SqlParameter("@a", att));
            return att;
        }

        [Fact]
        public void GetAttsReadsTheCompanysAttachments()
        {
            var att = NewAttachment("a.png");
            // One real ID and one unknown; only the real one is expected back.
            var atts = CacheStatusLookup.get_atts(Conn, 5, new List<Guid> { att, Guid.NewGuid() });
            Assert.Equal("a.png", atts.Single().Filename);
        }

        [Fact]
        public void WrapListPagesTheCategoryWithConditionsAndReferences()
        {
            // c3 holds a user ID, c4 a status ID and c5 an attachment ID as text.
            int cat = NewCategory(", c3 uniqueidentifier, c4 int, c5 nvarchar(max)");
            Guid item = Guid.NewGuid(), att = NewAttachment("b.png");
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], server_identity, c3, c4, c5) values (1, @i, @u, 2, @a)", Conn,
                new SqlParameter("@i", item), new SqlParameter("@u", BizHelperTests.AliceId), new SqlParameter("@a", att.ToString()));
            // The second row has c4 = 1, so the condition on pattern 4 leaves only the first row.
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], server_identity, c4) values (1, @i, 1)", Conn, new SqlParameter("@i", Guid.NewGuid()));
            DataProvider.ExecuteSql("insert into AttachmentMap (categoryId, companyId, att_identity, server_identity) values (@c, 5, @a, @i)", Conn,
                new SqlParameter("@c", cat), new SqlParameter("@a", att), new SqlParameter("@i", item));
            // Slot 1 holds conditions, 3 the company, 4 configurations, 5 patterns, 6 and 7 hold 1
            // and 10, and 9 joins; slots 0, 2 and 8 stay null.
            var args = new object[10];
            args[1] = new List<SearchCondition> { new SearchCondition { patternId = 4, pTypeId = 13, operation = 1, val1 = "2", categoryId = cat } };
            args[3] = (int?)5;
            args[4] = BizHelperTests.Configs(Conn);
            args[5] = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 3, categoryId = cat, pTypeId = 12 },
                new CooItemPatternDTO { ID = 4, categoryId = cat, pTypeId = 13 }, new CooItemPatternDTO { ID = 5, categoryId = cat, pTypeId = 10 } };
            args[6] = (int?)1;
            args[7] = (int?)10;
            args[9] = new List<CooViewJoinDTO>();

            var page = CacheStatusLookup.wrap_list(args, "select * from CyvaVel_" + cat);

            // itemCount counts the rows left after the condition.
            Assert.Equal(1, page.itemCount);
            var row = page.listItems.Rows.Cast<DataRow>().Single();
            // The user comes from the cache seeded by BizHelperTests, found through AliceId.
            Assert.Equal("alice", (string)JObject.Parse((string)row["__c3"])["UserName"]);
            Assert.Equal("done", (string)JObject.Parse((string)row["__c4"])["statusName"]);
            // The attachment list is read from the database through the AttachmentMap row.
            Assert.Equal("b.png", (string)JArray.Parse((string)row["__c5"]).Single()["Filename"]);
        }

        [Fact]
        public void CooObjectReadsAttachmentListsWithSurroundingCommas()
        {
            var att = NewAttachment("c.png");
            var dt = new DataTable("items");
            dt.Columns.Add("c5", typeof(string));
            // The ID is wrapped in commas.
            dt.Rows.Add("," + att + ",");
            var ds = new DataSet();
            // A copy goes into the set, so the two calls work on separate tables.
            ds.Tables.Add(dt.Copy());
            var args = new object[6];
            args[5] = BizHelperTests.Configs(Conn);

            var fromSet = CacheStatusLookup.coo_object(args, ds, "5:10").Tables[0].Rows[0];
            var fromTable = CacheStatusLookup.coo_object(args, dt, new List<KeyValuePair<int, int>> { new KeyValuePair<int, int>(5, 10) }).Rows[0];

            // The DataSet and DataTable forms must both return the same single file.
            Assert.Equal("c.png", (string)JArray.Parse((string)fromSet["__c5"]).Single()["Filename"]);
            Assert.Equal("c.png", (string)JArray.Parse((string)fromTable["__c5"]).Single()["Filename"]);
        }

        [Fact]
        public void WrapListAppliesTheConditionsToAnUppercaseOrOwnWhereClause()
        {
            int cat = NewCategory(", c4 int");
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], server_identity, c4) values (1, @i, 2)", Conn, new SqlParameter("@i", Guid.NewGuid()));
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], server_identity, c4) values (1, @i, 1)", Conn, new SqlParameter("@i", Guid.NewGuid()));
            // An uppercase WHERE and the query's own condition; the search condition must be added
            // to both.
            foreach (var where in new[] { " WHERE 1=1", " where [status] = 1" })
            {
                var args = new object[10];
                args[1] = new List<SearchCondition> { new SearchCondition { patternId = 4, pTypeId = 13, operation = 1, val1 = "2", categoryId = cat } };
                args[3] = (int?)5;
                args[4] = BizHelperTests.Configs(Conn);
                args[5] = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 4, categoryId = cat, pTypeId = 13 } };
                args[6] = (int?)1;
                args[7] = (int?)10;
                args[9] = new List<CooViewJoinDTO>();

                var page = CacheStatusLookup.wrap_list(args, "select * from CyvaVel_" + cat + where);

                // Only the row with c4 = 2 is counted in each case.
                Assert.Equal(1, page.itemCount);
            }
        }

        [Fact]
        public void ImportZipImagesStoresImagesThumbnailsAndRows()
        {
            var work = Path.Combine(Path.GetTempPath(), "biz_zip_" + Guid.NewGuid().ToString("N"));
            // Folder A1 holds one 300 by 100 PNG; the folder name is expected to become the sku.
            Directory.CreateDirectory(Path.Combine(work, "src", "A1"));
            using (var bmp = new System.Drawing.Bitmap(300, 100))
                bmp.Save(Path.Combine(work, "src", "A1", "x.png"), System.Drawing.Imaging.ImageFormat.Png);
            // The third argument makes the archive recurse into subfolders; the null filter adds
            // every file.
            new ICSharpCode.SharpZipLib.Zip.FastZip().CreateZip(Path.Combine(work, "in.zip"), Path.Combine(work, "src"), true, null);
            var kv = new Dictionary<string, string> { { "db_conn", Conn }, { "temp_folder", Path.Combine(work, "temp") }, { "att_folder", Path.Combine(work, "att") },
                { "debug_log", Path.Combine(work, "log") }, { "companyid", "5" } };
            // Slot 5 holds the importing user, 7 the configurations and 8 the archive path.
            var args = new object[9];
            args[5] = new cUser { UserId = Guid.NewGuid() };
            args[7] = kv.Select(x => new CooConfigurationDTO { configuration_key = x.Key, configuration_value = x.Value }).ToList();
            args[8] = Path.Combine(work, "in.zip");

            long ms;
            var rows = AttachmentImporter.Import_Zip_Images(args, out ms);

            var r = rows.Rows.Cast<DataRow>().Single();
            Assert.Equal("A1", r["sku"]);
            // FilePath uses backslashes, which are changed to this platform's separator.
            var file = Path.Combine(work, "att", ((string)r["FilePath"]).Replace('\\', Path.DirectorySeparatorChar));
            Assert.True(File.Exists(file));
            // Two PNG files under the stored folder: the image and its thumbnail.
            Assert.True(Directory.GetFiles(Path.GetDirectoryName(file), "*.png", SearchOption.AllDirectories).Length == 2);
            Assert.Equal(1, Convert.ToInt32(DataProvider.ExecuteScalar("select count(*) from Attachment where att_identity = @a", Conn, new SqlParameter("@a", r["att_identity"]))));
            // The temp folder must be removed after the import.
            Assert.False(Directory.Exists(Path.Combine(work, "temp")));
        }

        [Fact]
        public void ImportBulkCopiesAcceptedRowsAndRecordsTheRejected()
        {
            int cat = NewCategory(", c5 nvarchar(max)");
            var fileServer = Path.Combine(Path.GetTempPath(), "biz_import_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            var dt = new DataTable();
            dt.Columns.Add("Qty");
            dt.Rows.Add("5");
            dt.Rows.Add("x");
            // Index 4 holds the patterns and 7 the configurations, which use the keys "fileServer"
            // and "companyId".
            var args = new List<object> { null, new List<CooStatusDTO>(), new List<cUser>(), new List<CooStatusMapDTO>(),
                new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 5, categoryId = cat, pName = "Qty", pTypeId = 5, validator = @"^\d+$" } }, null, null,
                new List<CooConfigurationDTO> { new CooConfigurationDTO { configuration_key = "fileServer", configuration_value = fileServer },
                    new CooConfigurationDTO { configuration_key = "companyId", configuration_value = "5" } } };

            int ok, failed;
            long ms;
            var errors = AttachmentImporter.Import(args, dt, Conn, out ok, out failed, out ms);

            // "5" passes the validator and "x" does not.
            Assert.Equal(1, ok);
            Assert.Equal(1, failed);
            Assert.True(errors.ID > 0);
            // The rejected rows are saved as a file below fileServer, and the returned record has
            // a database ID.
            Assert.True(File.Exists(Path.Combine(fileServer, errors.FilePath.Replace('\\', Path.DirectorySeparatorChar))));
            // Qty, pattern 5, goes to column c5, and only the accepted row is in the table.
            Assert.Equal("5", DataProvider.ExecuteScalar("select c5 from CyvaVel_" + cat, Conn));
        }
    }
}
