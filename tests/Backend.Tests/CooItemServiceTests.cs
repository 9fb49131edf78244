/*
 * Tests listing, searching, grouping, creating, updating and deleting items through CooItemService
 * against a company the fixture builds. The fixture opens four services on loopback and creates
 * three users through AccountService and BusinessService: an admin, a reader-role user and a user
 * with no role. It then inserts patterns, page events and page, item and column permissions with
 * direct SQL and keeps the new ids in fields. Tests create items with bulkCreateItem and find
 * their rows by the stringSET column, which holds tags like "<patternId:value/>". They read listed
 * items as JSON whose keys v0, v1 and so on follow the listed columns. Items of category 1 are
 * shared by all tests, so each test names its items with a prefix or name of its own.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfServer;
using CyvaVel.WcfServer.ServerCore;
using WcfIdentity;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Hosts CooItemService on loopback against the SQL Server stand-in for a new company whose
    /// category 1 has a string field, an int field kept in column i0, float, date, bool and user fields kept in tags,
    /// a text field no role may read, an int field kept in a tag and a date field kept in column d0; category 2 has a label field
    /// and a date field kept in its column d0;
    /// pages 1, 2 and 3 (whose event sums [qty]) are open to boss's role, which may read and group every row (its item
    /// auth row names it as role and group), while
    /// ann's role reads the rows whose user field holds her; cal has no role. Category 1 also has an attachments
    /// field and a second user field; page 6 has an auth row without a role; the page events of pages 4 and 5
    /// (ids Unused and Twice) are WHERE templates.
    /// </summary>
    public class CooItemFixture : IDisposable
    {
        public const string Base = "http://127.0.0.1:18762/";
        private readonly List<ServiceHost> hosts = new List<ServiceHost>();
        /// <summary>
        /// "ci" plus 10 hex digits of a new GUID, used as the company name when registering and
        /// again by the web service test.
        /// </summary>
        public readonly string Company = "ci" + Guid.NewGuid().ToString("N").Substring(0, 10);
        /// <summary>
        /// Ids handed back by SCOPE_IDENTITY when the fixture inserts patterns and page events. The
        /// tests use them as patternId or page event ids.
        /// </summary>
        public int CompanyId, Str, Num, Price, Day, Flag, Owner, Secret, Loose, When, Label, Made, Files, Helper, Unused, Twice;
        public Guid Ann;
        /// <summary>
        /// The admin's stored user name, "&lt;companyId&gt;:boss".
        /// </summary>
        public string Caller { get { return CompanyId + ":boss"; } }

        public CooItemFixture()
        {
            foreach (var t in new[] { typeof(AccountService), typeof(BusinessService), typeof(CooItemService), typeof(CooWebService) })
            {
                // The contract is the interface named "I" plus the class name, the same rule
                // Client uses to build the path.
                var contract = t.GetInterfaces().First(i => i.Name == "I" + t.Name);
                var host = new ServiceHost(t, new Uri(Base + t.Name));
                host.AddServiceEndpoint(contract, new BasicHttpBinding { MaxReceivedMessageSize = 1 << 24 }, "");
                host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
                // AccountService and CooWebService are called without a Credentials header.
                // CooWebService takes company, user and password in its message body (see the web
                // service test).
                host.Description.Behaviors.Add(new ChallengeSecurityBehavior(t != typeof(AccountService) && t != typeof(CooWebService)));
                if (t == typeof(CooItemService)) host.Description.Behaviors.Add(new MessageBehaviourExtension());
                hosts.Add(host);
            }
            BusinessFixture.OnOwnThread(() => { foreach (var h in hosts) h.Open(); });
            string msg;
            Client<IAccountService>().CreateUser("boss", "pw", "b@example.com", out msg, Company);
            Client<IAccountService>().Login("boss", "pw", Company, out CompanyId);
            // RoleIds is a comma-separated list, and the admin's first role is the one the page
            // and item permissions below are given to.
            var role = SCS.ListCompanyUsers(CompanyId).First(x => x.UserName == Caller).RoleIds.Split(',')[0];
            var reader = Call<IBusinessService, string>(s => s.CreateRoles("reader", "Reader"));
            // This user gets the reader role. The one created next gets none.
            Call<IBusinessService, int>(s => { s.BulkAdapterUsers(new List<UserViewDTO> { new UserViewDTO { UserName = "ann", Password = "pw", xingming = "Ann", IsApproved = true, roles = reader } }, null, null); return 0; });
            Ann = SCS.ListCompanyUsers(CompanyId).First(x => x.UserName == CompanyId + ":ann").UserId.Value;
            Call<IBusinessService, int>(s => { s.BulkAdapterUsers(new List<UserViewDTO> { new UserViewDTO { UserName = "cal", Password = "pw", xingming = "Cal", IsApproved = true } }, null, null); return 0; });
            // Enlist=false keeps this connection out of any ambient transaction on the thread, so
            // the inserts commit on their own.
            using (var c = new SqlConnection(SCS.databaseString(CompanyId) + ";Enlist=false"))
            {
                c.Open();
                // Every insert ends in "select SCOPE_IDENTITY()" to return the new id, or in
                // "select 0" when the id is not needed. This lets one ExecuteScalar helper run
                // them all.
                Func<string, int> scalar = sql => Convert.ToInt32(new SqlCommand(sql, c).ExecuteScalar());
                // pTypeId values used here: 5 string, 2 int, 4 float, 6 date, 1 bool, 12 user and
                // 10 attachments. isSortStatistic -1 puts the value in a tag, while 0 (as for qty)
                // gives it a column.
                Str = scalar("insert into [dbo].[CooItemPattern] (companyId, categoryId, pName, pTypeId, isSortStatistic, isUnique) values (" + CompanyId + ", 1, 'name', 5, -1, 1) select SCOPE_IDENTITY()");
                Num = scalar("insert into [dbo].[CooItemPattern] (companyId, categoryId, pName, eName, pTypeId, isSortStatistic) values (" + CompanyId + ", 1, 'qty', 'qty', 2, 0) select SCOPE_IDENTITY()");
                // Tag-kept field of category 1 of the given type, with no name.
                Func<int, int> tagged = type => scalar("insert into [dbo].[CooItemPattern] (companyId, categoryId, pTypeId, isSortStatistic) values (" + CompanyId + ", 1, " + type + ", -1) select SCOPE_IDENTITY()");
                Price = tagged(4);
                Day = tagged(6);
                Flag = tagged(1);
                Owner = tagged(12);
                Secret = tagged(5);
                Loose = tagged(2);
                When = scalar("insert into [dbo].[CooItemPattern] (companyId, categoryId, pTypeId, isSortStatistic) values (" + CompanyId + ", 1, 6, 0) select SCOPE_IDENTITY()");
                Label = scalar("insert into [dbo].[CooItemPattern] (companyId, categoryId, pTypeId, isSortStatistic) values (" + CompanyId + ", 2, 5, -1) select SCOPE_IDENTITY()");
                Made = scalar("insert into [dbo].[CooItemPattern] (companyId, categoryId, pTypeId, isSortStatistic) values (" + CompanyId + ", 2, 6, 0) select SCOPE_IDENTITY()");
                Files = tagged(10);
                Helper = tagged(12);
                // WHERE template whose clauses reference the name and qty fields through
                // placeholders {1} and {2}. A listing that names only {1} must drop the {2}
                // clause.
                Unused = scalar("insert into [dbo].[CooPageEvent] (companyId, pageId, eventSource) values (" + CompanyId + ", 4, 'and ([" + Str + "] {1} and [" + Num + "] {2})') select SCOPE_IDENTITY()");
                // Names placeholder {1} twice, so one condition fills two clauses.
                Twice = scalar("insert into [dbo].[CooPageEvent] (companyId, pageId, eventSource) values (" + CompanyId + ", 5, 'and ([" + Str + "] {1} or [" + Str + "] {1})') select SCOPE_IDENTITY()");
                // Page 6's permission row has no roleId, so no role opens the page.
                scalar("insert into [dbo].[CooPageAuth] (pageId, companyId, categoryId) values (6, " + CompanyId + ", 1) select 0");
                // The reader role reads the category 1 rows whose Owner field holds the reading
                // user.
                scalar("insert into [dbo].[CooItemAuth] (companyId, categoryId, RoleId, userPatternId, isReadable) values (" + CompanyId + ", 1, '" + reader + "', " + Owner + ", 1) select 0");
                // The reader role may read only the name column.
                scalar("insert into [dbo].[CooItemColumnAuth] (patternId, isReadable, companyId, categoryId, roleId) values (" + Str + ", 1, " + CompanyId + ", 1, '" + reader + "') select 0");
                foreach (var page in new[] { 1, 2, 3 }) scalar("insert into [dbo].[CooPageAuth] (pageId, roleId, companyId, categoryId) values (" + page + ", '" + role + "', " + CompanyId + ", 1) select 0");
                // Page 2's event calls stamp on the server. The extension test creates a procedure
                // named "<companyId>_stamp" for it.
                scalar("insert into [dbo].[CooPageEvent] (companyId, pageId, eventSource) values (" + CompanyId + ", 2, '__server.stamp();') select 0");
                // Page 3's event sums the qty field. Listing with page 3 fills StatisticsSTR.
                scalar("insert into [dbo].[CooPageEvent] (companyId, pageId, eventSource) values (" + CompanyId + ", 3, 'sum([qty]) as total') select 0");
                scalar("insert into [dbo].[CooPage] (companyId, categoryId) values (" + CompanyId + ", 1) select 0");
                // The admin role's item permission, with the role as both RoleId and groupId. This
                // row has no userPatternId, which AllowDelete uses to find it.
                scalar("insert into [dbo].[CooItemAuth] (companyId, categoryId, RoleId, groupId, isReadable) values (" + CompanyId + ", 1, '" + role + "', '" + role + "', 1) select 0");
                // Secret and Helper are left out, so no role may read them. Every other field of
                // category 1 is readable and editable for the admin role.
                foreach (var p in new[] { Str, Num, Price, Day, Flag, Owner, Loose, When, Files }) scalar("insert into [dbo].[CooItemColumnAuth] (patternId, isReadable, isEditable, companyId, categoryId, roleId) values (" + p + ", 1, 1, " + CompanyId + ", 1, '" + role + "') select 0");
            }
        }

        public T Client<T>()
        {
            return new ChannelFactory<T>(BusinessFixture.ClientBinding(), Base + typeof(T).Name.Substring(1)).CreateChannel();
        }

        public R Call<R>(Func<ICooItemService, R> call, string user = "boss")
        {
            return Call<ICooItemService, R>(call, user);
        }

        public R Call<T, R>(Func<T, R> call, string user = "boss")
        {
            var client = Client<T>();
            using (new OperationContextScope((IContextChannel)client))
            {
                OperationContext.Current.OutgoingMessageHeaders.Add(new Credentials { UserName = CompanyId + ":" + user, Password = "pw" }.ToMessageHeader());
                // Server faults are rethrown as a plain Exception holding the detail text.
                // Failures then show the server's error, and tests can check that text in Message.
                try { return call(client); }
                catch (FaultException<ExceptionDetail> e) { throw new Exception(e.Detail.ToString()); }
            }
        }

        public void Dispose()
        {
            BusinessFixture.OnOwnThread(() => { foreach (var h in hosts) h.Close(); });
        }
    }

    public class CooItemServiceTests : IClassFixture<CooItemFixture>
    {
        private readonly CooItemFixture f;

        public CooItemServiceTests(CooItemFixture f)
        {
            this.f = f;
        }

        private ListItemValuePair Item(string name, int qty)
        {
            // Category 1 item with the name and qty fields. Each pair is (patternId, pTypeId,
            // value).
            return new ListItemValuePair { categoryId = 1, list = new List<ItemValuePair> { new ItemValuePair(f.Str, 5, name), new ItemValuePair(f.Num, 2, qty) } };
        }

        private void Create(string name, int qty)
        {
            Create(Item(name, qty));
        }

        private void Create(ListItemValuePair item, params ItemValuePair[] more)
        {
            item.list.AddRange(more);
            // bulkCreateItem returns "" on success and an error text otherwise. Its last argument
            // is the page, and pages 6 and 99 are refused in other tests.
            Assert.Equal("", f.Call(c => c.bulkCreateItem(new List<ListItemValuePair> { item }, 1, 1)));
        }

        private DynamicPage List(string user, params SearchCondition[] sc)
        {
            Dictionary<string, string> outlist;
            // The listing runs as the given user, so that user's row and column permissions apply.
            // It reads the category 1 patterns through SCS.
            return f.Call(c => c.ListCooItem(sc.ToList(), 1, 1, 50, SCS.ListCompanyCategoryPatterns(f.CompanyId, 1), new List<CooViewJoinDTO>(), out outlist, 1, 0), user);
        }

        private string Find(string name)
        {
            // Operation 1 matches the whole name. Exactly one row must match, so names must not
            // repeat across tests.
            var page = List("boss", Sc(f.Str, 5, 1, name));
            Assert.Equal(1, page.itemCount);
            return page.listItems[0];
        }

        private object Db(string sql, string name)
        {
            using (var c = new SqlConnection(SCS.databaseString(f.CompanyId) + ";Enlist=false"))
            {
                c.Open();
                var cmd = new SqlCommand(sql, c);
                cmd.Parameters.AddWithValue("@co", f.CompanyId);
                // The LIKE pattern finds the row whose stringSET holds the name tag. With Str 17
                // and "pear" it is "%<17:pear/>%".
                cmd.Parameters.AddWithValue("@tag", "%<" + f.Str + ":" + name + "/>%");
                cmd.Parameters.AddWithValue("@name", name);
                return cmd.ExecuteScalar();
            }
        }

        private int IndexId(string name)
        {
            // indexId is the id that update, move and delete operations take. ID is the one
            // DetailCooItem takes.
            return Convert.ToInt32(Db("select indexId from [dbo].[CooItem] where companyId=@co and stringSET like @tag", name));
        }

        private void AllowDelete()
        {
            // Deleting needs a CooItemAuth row of the category whose cRole names one of the caller's roles.
            Db("update [dbo].[CooItemAuth] set cRole=@name where companyId=@co", (string)Db("select RoleName from [dbo].[aspnet_Roles] where RoleId=(select RoleId from [dbo].[CooItemAuth] where companyId=@co and userPatternId is null)", ""));
        }

        private static SearchCondition Sc(int patternId, int pTypeId, int operation, object val1)
        {
            return new SearchCondition { patternId = patternId, pTypeId = pTypeId, operation = operation, val1 = val1 };
        }

        /// <summary>The names of the items that start with prefix and meet the conditions, as user lists them.</summary>
        private string Names(string prefix, string user, params SearchCondition[] sc)
        {
            // Operation 6 on the name field keeps the items starting with the prefix. The v0 value
            // of each is pulled out with a regex, sorted and joined with commas, giving e.g.
            // "ft-birch,ft-cherry".
            var page = List(user, sc.Concat(new[] { Sc(f.Str, 5, 6, prefix) }).ToArray());
            return string.Join(",", page.listItems.Select(x => System.Text.RegularExpressions.Regex.Match(x, @"""v0"":""([^""]*)""").Groups[1].Value).OrderBy(x => x));
        }

        [Fact]
        public void SearchConditionsOfEachFieldType()
        {
            Create(Item("ft-birch", 4), new ItemValuePair(f.Price, 4, "2.5"), new ItemValuePair(f.Day, 6, "2026-01-05"), new ItemValuePair(f.Flag, 1, "True"));
            Create(Item("ft-cherry", 8), new ItemValuePair(f.Price, 4, "9.75"), new ItemValuePair(f.Day, 6, "2026-03-01"), new ItemValuePair(f.Flag, 1, "False"));
            Assert.Equal("ft-birch,ft-cherry", Names("ft-", "boss"));
            // Operation 3 with "5" keeps qty 8 and drops qty 4, so it means greater than.
            Assert.Equal("ft-cherry", Names("ft-", "boss", Sc(f.Num, 2, 3, "5")));
            // Operation 5 with "4,7" keeps qty 4, so the value is a list to match any of.
            Assert.Equal("ft-birch", Names("ft-", "boss", Sc(f.Num, 2, 5, "4,7")));
            // Operation 2 with "5" keeps price 2.5 and drops 9.75, so it means less than.
            Assert.Equal("ft-birch", Names("ft-", "boss", Sc(f.Price, 4, 2, "5")));
            Assert.Equal("ft-cherry", Names("ft-", "boss", Sc(f.Day, 6, 3, "2026-02-01")));
            Assert.Equal("ft-birch", Names("ft-", "boss", Sc(f.Flag, 1, 1, "True")));
            // pTypeId 16 with patternId 0 matches on the item's indexId.
            Assert.Equal("ft-cherry", Names("ft-", "boss", Sc(0, 16, 1, IndexId("ft-cherry").ToString())));
        }

        [Fact]
        public void RowsAndColumnsFollowThePermissions()
        {
            Create(Item("pm-mine", 1), new ItemValuePair(f.Owner, 12, f.Ann.ToString()), new ItemValuePair(f.Secret, 5, "hidden"));
            Create(Item("pm-other", 1));
            Assert.Equal("pm-mine,pm-other", Names("pm-", "boss"));
            // The reader role's permission row limits its user to items whose Owner field holds
            // that user.
            Assert.Equal("pm-mine", Names("pm-", "ann"));
            Assert.Contains("hidden", (string)Db("select stringSET from [dbo].[CooItem] where companyId=@co and stringSET like @tag", "pm-mine"));
            // The secret value is stored in stringSET (line above) but left out of the listing,
            // because no column permission lets any role read it.
            Assert.DoesNotContain("hidden", Find("pm-mine"));
        }

        [Fact]
        public void TreeFieldsMoveAnItemUnderAParentAndBack()
        {
            Create("tr-trunk", 1);
            Create("tr-twig", 1);
            int trunk = IndexId("tr-trunk"), twig = IndexId("tr-twig");
            // pTypeId 18 with patternId 0 sets the item's parent to the given indexId. Passing 0
            // moves it back.
            Func<int, bool> move = parent => f.Call(c => c.UpdateCooItem(new ListItemValuePair { categoryId = 1, itemId = twig, list = new List<ItemValuePair> { new ItemValuePair(0, 18, parent) } }, 1));
            Assert.True(move(trunk));
            Assert.Equal("tr-twig", Names("tr-", "boss", Sc(0, 18, 1, trunk.ToString())));
            var rootOnly = Sc(0, 18, 1, null);
            // With val1 null and val2 "<trunk>,0", only the trunk matches.
            rootOnly.val2 = trunk + ",0";
            Assert.Equal("tr-trunk", Names("tr-", "boss", rootOnly));
            Assert.True(move(0));
            // Back at the top level, the twig no longer matches the parent condition.
            Assert.Equal("", Names("tr-", "boss", Sc(0, 18, 1, trunk.ToString())));
        }

        [Fact]
        public void UpdateThenDetailShowsItAndTheLogListsIt()
        {
            Create("pear", 1);
            var idx = IndexId("pear");
            // DetailCooItem takes the row ID, which differs from the indexId the update uses.
            var id = Convert.ToInt32(Db("select ID from [dbo].[CooItem] where companyId=@co and stringSET like @tag", "pear"));
            Assert.True(f.Call(c => c.UpdateCooItem(new ListItemValuePair { categoryId = 1, itemId = idx, list = new List<ItemValuePair> { new ItemValuePair(f.Str, 5, "pear2") } }, 1)));
            List<CooItemJoinDTO> joins;
            Dictionary<int, List<string>> sub;
            Assert.Contains(@"""v0"":""pear2""", f.Call(c => c.DetailCooItem(id, 1, out joins, out sub)));
            Assert.NotEmpty(f.Call(c => c.GetLogByItemId(idx, 1)));
        }

        [Fact]
        public void FakeDeleteFindBackAndDelete()
        {
            AllowDelete();
            Create("plum", 1);
            Create("fig", 1);
            int plum = IndexId("plum"), fig = IndexId("fig");
            // Null means no row is left.
            Func<string, object> status = n => Db("select status from [dbo].[CooItem] where companyId=@co and stringSET like @tag", n);
            f.Call(c => { c.FakeDeleteItemByID(new List<int> { plum }, 1); return 0; });
            // A fake delete sets status to 0, FindBack sets it back to 1, and DeleteItemByID
            // removes the row.
            Assert.Equal(0, Convert.ToInt32(status("plum")));
            f.Call(c => { c.FindBack(new List<int> { plum }, 1); return 0; });
            Assert.Equal(1, Convert.ToInt32(status("plum")));
            f.Call(c => { c.DeleteItemByID(fig, 1); return 0; });
            Assert.Null(status("fig"));
        }

        [Fact]
        public void UpdateCreateJoinsNewRelatedItemsAndDetailShowsThem()
        {
            var pine = Item("pine", 1);
            var cone = Item("cone", 2);
            cone.categoryId = 2;
            pine.relatedList = new List<ListItemValuePair> { cone };
            // The related category 2 item is created with pine, and the two are joined.
            Assert.True(f.Call(c => c.updateCreateItem(new List<ListItemValuePair> { pine }, 1)));
            Func<string, int> id = n => Convert.ToInt32(Db("select ID from [dbo].[CooItem] where companyId=@co and stringSET like @tag", n));
            List<CooItemJoinDTO> joins = null;
            Dictionary<int, List<string>> sub = null;
            f.Call(c => c.DetailCooItem(id("pine"), 1, out joins, out sub));
            Assert.Equal(id("cone"), joins.Single().joinId);
            // sub is keyed by category. Category 2 holds the one related item.
            Assert.Single(sub[2]);
        }

        [Fact]
        public void UpdateCreateExtensionRunsTheCompanysProcedureOfThePageEvent()
        {
            // The procedure is named after the company, as page 2's event expects. It marks the
            // rows whose stringSET matches @tag with status 7.
            Db("create procedure [dbo].[" + f.CompanyId + "_stamp] @tag nvarchar(100) as update [dbo].[CooItem] set status = 7 where stringSET like @tag", "");
            // The pair's value is the LIKE pattern for cedar's name tag.
            var tag = new ItemValuePair(1, 5, "%<" + f.Str + ":cedar/>%");
            // Page 2 is passed, so its event runs after the save with the given pairs.
            f.Call(c => { c.updateCreateItemExtension(new List<ListItemValuePair> { Item("cedar", 1) }, 2, new List<ItemValuePair> { tag }); return 0; });
            Assert.Equal(7, Convert.ToInt32(Db("select status from [dbo].[CooItem] where companyId=@co and stringSET like @tag", "cedar")));
        }

        [Fact]
        public void UpdateComplexUpdatesCreatesAndDeletes()
        {
            AllowDelete();
            Create("oak", 1);
            Create("elm", 1);
            // The update sets qty to 5 on oak and creates ash as a related item. The dictionary,
            // keyed by elm's indexId, deletes elm.
            var oak = new ListItemValuePair { categoryId = 1, itemId = IndexId("oak"), list = new List<ItemValuePair> { new ItemValuePair(f.Num, 2, 5) }, relatedList = new List<ListItemValuePair> { Item("ash", 1) } };
            f.Call(c => { c.UpdateComplexItem(1, oak, new Dictionary<int, int> { { IndexId("elm"), 1 } }); return 0; });
            // v1 is the qty field in the listed JSON.
            Assert.Contains(@"""v1"":5", Find("oak"));
            Find("ash");
            Assert.Equal(0, List("boss", Sc(f.Str, 5, 1, "elm")).itemCount);
        }

        [Fact]
        public void ChoosingAWorkflowIsLogged()
        {
            Create("yew", 1);
            var idx = IndexId("yew");
            // pTypeId 13 with value 4 records a workflow choice, and the log shows 4 as tagId1.
            Assert.True(f.Call(c => c.UpdateCooItem(new ListItemValuePair { categoryId = 1, itemId = idx, list = new List<ItemValuePair> { new ItemValuePair(f.Str, 13, 4) } }, 1)));
            Assert.Equal(4, f.Call(c => c.GetWorkFlowLogByItemId(idx, 1)).Single().tagId1);
        }

        [Fact]
        public void List2GroupAndTestSearch()
        {
            Create("grape", 1);
            Create("grape", 2);
            var byName = new List<SearchCondition> { new SearchCondition { patternId = f.Str, pTypeId = 5, operation = 1, val1 = "grape", findex = 0 } };
            Dictionary<string, List<string>> ret2;
            Assert.Equal(2, f.Call(c => c.ListCooItem2(byName, 1, 1, 10, out ret2, 1, new Dictionary<int, List<SearchCondition>>())).itemCount);
            // Groups by the name field, then counts (pTypeId 0). Both "grape" rows fall in one
            // group, with count 2.
            var groups = f.Call(c => c.ListCooItemGroup(byName, 1, new List<CooViewJoinDTO>(), 1, 0, 100, new List<GroupCondition> { new GroupCondition { patternId = f.Str, pTypeId = 5 }, new GroupCondition { pTypeId = 0, orderType = 1 } }));
            Assert.Equal(@"{""v0"":""grape"",""v1"":2}", groups.Single());
            var patterns = SCS.ListCompanyCategoryPatterns(f.CompanyId, 1);
            // An empty last argument lets TestListCooItem return true.
            Assert.True(f.Call(c => c.TestListCooItem(byName, 1, patterns, new List<CooViewJoinDTO>(), 1, "")));
            // A last argument of "drop table x" makes TestSearch return false.
            Assert.False(f.Call(c => c.TestSearch(byName, 1, 1, 10, patterns, new List<CooViewJoinDTO>(), 1, "drop table x")));
        }

        [Fact]
        public void AnIntFieldWithoutIndexColumnIsListedAndSearchedFromItsTag()
        {
            Create(Item("lo-six", 1), new ItemValuePair(f.Loose, 2, 6));
            Create(Item("lo-two", 1), new ItemValuePair(f.Loose, 2, 2));
            // Loose is kept in a tag, not a column, yet operation 3 still compares it as a number.
            var overFive = Sc(f.Loose, 2, 3, "5");
            Assert.Equal("lo-six", Names("lo-", "boss", overFive));
            // The tag value shows in the listed JSON as ":6,".
            Assert.Contains(":6,", Find("lo-six"));
            Assert.True(f.Call(c => c.TestSearch(new List<SearchCondition> { overFive }, 1, 1, 10, SCS.ListCompanyCategoryPatterns(f.CompanyId, 1), new List<CooViewJoinDTO>(), 1, "")));
        }

        [Fact]
        public void GroupSumsAnIndexedIntAndBucketsADateByMonth()
        {
            Create(Item("gs-grape", 1), new ItemValuePair(f.When, 6, "2026-04-03"));
            Create(Item("gs-grape", 2), new ItemValuePair(f.When, 6, "2026-04-20"));
            Create(Item("gs-kiwi", 3), new ItemValuePair(f.When, 6, "2026-05-01"));
            // Groups by name, then by When with Format 3, then by qty with pTypeId 3. The grape
            // dates fall into one month, and the qty sums are 1 + 2 = 3 for grape and 3 for kiwi.
            var groups = f.Call(c => c.ListCooItemGroup(new List<SearchCondition> { Sc(f.Str, 5, 6, "gs-") }, 1, new List<CooViewJoinDTO>(), 1, 0, 100, new List<GroupCondition>
            {
                new GroupCondition { patternId = f.Str, pTypeId = 5, orderType = 1 },
                new GroupCondition { patternId = f.When, pTypeId = 6, Format = 3, orderType = 2 },
                new GroupCondition { patternId = f.Num, pTypeId = 3, orderType = 3 }
            }));
            // Format 3 shows each date as the first day of its month.
            Assert.Equal(new[] { @"{""v0"":""gs-grape"",""v1"":""2026-04-01T00:00:00"",""v2"":3}", @"{""v0"":""gs-kiwi"",""v1"":""2026-05-01T00:00:00"",""v2"":3}" }, groups.OrderBy(x => x));
        }

        [Fact]
        public void ADateFieldWithAnIndexColumnIsListedSearchedAndDetailed()
        {
            Create(Item("dx-birch", 1), new ItemValuePair(f.When, 6, "2026-01-05"));
            Create(Item("dx-cherry", 1), new ItemValuePair(f.When, 6, "2026-02-20"));
            Assert.Equal("dx-cherry", Names("dx-", "boss", Sc(f.When, 6, 3, "2026-02-01")));
            Assert.Contains("2026-02-20", Find("dx-cherry"));
            var id = Convert.ToInt32(Db("select ID from [dbo].[CooItem] where companyId=@co and stringSET like @tag", "dx-cherry"));
            List<CooItemJoinDTO> joins;
            Dictionary<int, List<string>> sub;
            Assert.Contains("2026-02-20", f.Call(c => c.DetailCooItem(id, 1, out joins, out sub)));
        }

        /// <summary>Creates name joined to items cone (made 2026-04-01), bark (2026-01-10) and seed of category 2, and gives the conditions label = cone and made after 2026-03-01.</summary>
        private SearchCondition[] Pine(string name)
        {
            var pine = Item(name, 1);
            // Three category 2 items joined to the new item. Only cone gets a date after the
            // condition's date, bark gets one before it, and seed gets none.
            pine.relatedList = new[] { "cone", "bark", "seed" }.Select(x => new ListItemValuePair { categoryId = 2, list = new List<ItemValuePair> { new ItemValuePair(f.Label, 5, x) } }).ToList();
            pine.relatedList[0].list.Add(new ItemValuePair(f.Made, 6, "2026-04-01"));
            pine.relatedList[1].list.Add(new ItemValuePair(f.Made, 6, "2026-01-10"));
            Assert.True(f.Call(c => c.updateCreateItem(new List<ListItemValuePair> { pine }, 1)));
            // otherCategoryId 2 applies each condition to the joined category 2 items, not to the
            // listed item itself.
            return new[] { new SearchCondition { patternId = f.Label, pTypeId = 5, operation = 1, val1 = "cone", otherCategoryId = 2 }, new SearchCondition { patternId = f.Made, pTypeId = 6, operation = 3, val1 = "2026-03-01", otherCategoryId = 2 } };
        }

        [Fact]
        public void AConditionOnAJoinedCategorysFieldNarrowsTheList()
        {
            // Each of the two conditions is tried alone, and each must still find the one item.
            foreach (var joined in Pine("uc-pine"))
            {
                Dictionary<string, string> ret2;
                var page = f.Call(c => c.ListCooItem(new List<SearchCondition> { Sc(f.Str, 5, 1, "uc-pine"), joined }, 1, 1, 50, SCS.ListCompanyCategoryPatterns(f.CompanyId, 1), new List<CooViewJoinDTO> { new CooViewJoinDTO { categoryId = 1, joinCategoryId = 2 } }, out ret2, 1, 0));
                Assert.Equal(1, page.itemCount);
            }
        }

        [Fact]
        public void GroupingByAJoinedCategorysFieldTakesAConditionOnIt()
        {
            foreach (var joined in Pine("ug-pine"))
            {
                // Groups by the joined label field. Only cone meets either condition, so the
                // single group is cone with count 1.
                var groups = f.Call(c => c.ListCooItemGroup(new List<SearchCondition> { Sc(f.Str, 5, 1, "ug-pine"), joined }, 1, new List<CooViewJoinDTO>(), 1, 0, 100, new List<GroupCondition> { new GroupCondition { patternId = f.Label, pTypeId = 5 }, new GroupCondition { pTypeId = 0, orderType = 1 } }));
                Assert.Equal(@"{""v0"":""cone"",""v1"":1}", groups.Single());
            }
        }

        [Fact]
        public void AStatusConditionOnAJoinedCategoryIsAddedToTheOtherConditions()
        {
            // Adds a status condition (pTypeId 15) on the joined category with no value, and drops
            // the date condition. Only the label condition and the status condition are left.
            var joined = Pine("us-pine").Concat(new[] { new SearchCondition { patternId = f.Label, pTypeId = 15, otherCategoryId = 2 } }).Where(x => x.pTypeId != 6);
            Dictionary<string, string> ret2;
            var page = f.Call(c => c.ListCooItem(new[] { Sc(f.Str, 5, 1, "us-pine") }.Concat(joined).ToList(), 1, 1, 50, SCS.ListCompanyCategoryPatterns(f.CompanyId, 1), new List<CooViewJoinDTO> { new CooViewJoinDTO { categoryId = 1, joinCategoryId = 2 } }, out ret2, 1, 0));
            Assert.Equal(1, page.itemCount);
            var groups = f.Call(c => c.ListCooItemGroup(new[] { Sc(f.Str, 5, 1, "us-pine") }.Concat(joined).ToList(), 1, new List<CooViewJoinDTO>(), 1, 0, 100, new List<GroupCondition> { new GroupCondition { patternId = f.Label, pTypeId = 5 }, new GroupCondition { pTypeId = 0, orderType = 1 } }));
            Assert.Equal(@"{""v0"":""cone"",""v1"":1}", groups.Single());
        }

        [Fact]
        public void AUserWithoutGroupAccessGroupsOnlyTheRowsWhoseUserFieldHoldsHim()
        {
            var boss = SCS.ListCompanyUsers(f.CompanyId).First(x => x.UserName == f.Caller).UserId.Value;
            Create(Item("ga-mine", 1), new ItemValuePair(f.Owner, 12, f.Ann.ToString()));
            Create(Item("ga-other", 1));
            Create(Item("ga-help", 1), new ItemValuePair(f.Owner, 12, boss.ToString()), new ItemValuePair(f.Helper, 12, f.Ann.ToString()));
            // Groups the "ga-" items by name, then by count, and joins the sorted groups with
            // spaces.
            Func<string, string> groups = user => string.Join(" ", f.Call(c => c.ListCooItemGroup(new List<SearchCondition> { Sc(f.Str, 5, 6, "ga-") }, 1, new List<CooViewJoinDTO>(), 1, 0, 100, new List<GroupCondition> { new GroupCondition { patternId = f.Str, pTypeId = 5, orderType = 1 }, new GroupCondition { pTypeId = 0, orderType = 2 } }), user).OrderBy(x => x));
            // ga-help holds the reader user only in Helper, not in Owner, so it is left out, as is
            // ga-other.
            Assert.Equal(@"{""v0"":""ga-mine"",""v1"":1}", groups("ann"));
            // The admin's permission row names its role as group, so all three items are grouped.
            Assert.Equal(@"{""v0"":""ga-help"",""v1"":1} {""v0"":""ga-mine"",""v1"":1} {""v0"":""ga-other"",""v1"":1}", groups("boss"));
        }

        [Fact]
        public void ACategoryWithoutItemAuthListsNothingToAUserWithoutItsRole()
        {
            Dictionary<string, string> ret2;
            // Category 2 has no item permission row, so the list is empty even for the admin.
            Assert.Equal(0, f.Call(c => c.ListCooItem(new List<SearchCondition>(), 2, 1, 50, SCS.ListCompanyCategoryPatterns(f.CompanyId, 2), new List<CooViewJoinDTO>(), out ret2, 1, 0)).itemCount);
        }

        [Fact]
        public void AUserWithoutRolesListsTheRowsWhoseUserFieldHoldsHim()
        {
            Create("nr-none", 1);
            // The user with no role reads nothing: no permission row grants it rows.
            Assert.Equal("", Names("nr-", "cal"));
        }

        [Fact]
        public void AListWithTheTreeOfItsCategoryTakesAnItemWhoseParentIsOffThePage()
        {
            Create("rt-trunk", 1);
            Create("rt-twig", 1);
            int trunk = IndexId("rt-trunk"), twig = IndexId("rt-twig");
            Assert.True(f.Call(c => c.UpdateCooItem(new ListItemValuePair { categoryId = 1, itemId = twig, list = new List<ItemValuePair> { new ItemValuePair(0, 18, trunk) } }, 1)));
            Dictionary<string, string> ret2;
            // A join of category 1 to itself with nRelation 1. Only the twig matches the
            // condition, and its parent is not on the page, yet the list returns the twig.
            var page = f.Call(c => c.ListCooItem(new List<SearchCondition> { Sc(f.Str, 5, 1, "rt-twig") }, 1, 1, 50, SCS.ListCompanyCategoryPatterns(f.CompanyId, 1), new List<CooViewJoinDTO> { new CooViewJoinDTO { categoryId = 1, joinCategoryId = 1, nRelation = 1 } }, out ret2, 1, 0));
            Assert.Equal(1, page.itemCount);
        }

        [Fact]
        public void APageTemplateKeepsItsConditionsAndDropsTheClausesNoConditionNames()
        {
            Create("tp-fig", 1);
            Create("tp-yew", 2);
            var byName = Sc(f.Str, 5, 1, "tp-fig");
            // findex 1 fills placeholder {1} of the templates.
            byName.findex = 1;
            Dictionary<string, string> ret2;
            foreach (var template in new[] { 4, 5 })
                Assert.Equal(1, f.Call(c => c.ListCooItem(new List<SearchCondition> { byName }, 1, 1, 50, SCS.ListCompanyCategoryPatterns(f.CompanyId, 1), new List<CooViewJoinDTO>(), out ret2, 1, template)).itemCount);
            foreach (var template in new[] { f.Unused, f.Twice })
                Assert.Equal(@"{""v0"":""tp-fig"",""v1"":1}", f.Call(c => c.ListCooItemGroup(new List<SearchCondition> { byName }, 1, new List<CooViewJoinDTO>(), 1, template, 100, new List<GroupCondition> { new GroupCondition { patternId = f.Str, pTypeId = 5 }, new GroupCondition { pTypeId = 0, orderType = 1 } })).Single());
        }

        [Fact]
        public void AnAttachmentsFieldShowsTheAttachmentsItLists()
        {
            // Inserts an attachment for the company and returns its new ID.
            Func<string, int> attach = name => Convert.ToInt32(Db("insert into [dbo].[Attachment] (companyId, Filename) values (@co, @name) select SCOPE_IDENTITY()", name));
            var listed = attach("listed.txt");
            var other = attach("other.txt");
            Create(Item("at-box", 1), new ItemValuePair(f.Files, 10, listed));
            var id = Convert.ToInt32(Db("select ID from [dbo].[CooItem] where companyId=@co and stringSET like @tag", "at-box"));
            // Both attachments get the item's ID. The detail must still show only the one the
            // field lists.
            Db("update [dbo].[Attachment] set itemId=" + id + " where ID in (" + listed + ", " + other + ")", "");
            List<CooItemJoinDTO> joins;
            Dictionary<int, List<string>> sub;
            var detail = f.Call(c => c.DetailCooItem(id, 1, out joins, out sub));
            Assert.Contains("listed.txt", detail);
            Assert.DoesNotContain("other.txt", detail);
        }

        [Fact]
        public void APageAuthRowWithoutARoleOpensThePageToNoRole()
        {
            // Page 6's permission row has no role, so the admin is refused on it.
            Assert.Equal("no page auth", f.Call(c => c.bulkCreateItem(new List<ListItemValuePair> { Item("x", 1) }, 1, 6)));
        }

        [Fact]
        public void APageEventSumsAFieldThatNoConditionNames()
        {
            Create("rd-birch", 4);
            Create("rd-cherry", 8);
            Dictionary<string, string> ret2;
            var page = f.Call(c => c.ListCooItem(new List<SearchCondition> { Sc(f.Str, 5, 6, "rd-") }, 1, 1, 50, SCS.ListCompanyCategoryPatterns(f.CompanyId, 1), new List<CooViewJoinDTO>(), out ret2, 3, 0));
            // The page 3 event sums qty over the "rd-" items: 4 + 8 = 12.
            Assert.Equal("12", page.StatisticsSTR);
        }

        [Fact]
        public void FakeDeleteOfAParentWithItsChild()
        {
            AllowDelete();
            Create("fd-trunk", 1);
            Create("fd-twig", 1);
            int trunk = IndexId("fd-trunk"), twig = IndexId("fd-twig");
            Assert.True(f.Call(c => c.UpdateCooItem(new ListItemValuePair { categoryId = 1, itemId = twig, list = new List<ItemValuePair> { new ItemValuePair(0, 18, trunk) } }, 1)));
            // Parent and child are fake-deleted together, and neither is listed after.
            f.Call(c => { c.FakeDeleteItemByID(new List<int> { trunk, twig }, 1); return 0; });
            Assert.Equal("", Names("fd-", "boss"));
        }

        [Fact]
        public void BulkUpdateSetsASharedValue()
        {
            Create("lime", 1);
            Create("lemon", 2);
            var change = new List<ItemValuePair> { new ItemValuePair(f.Num, 2, 9) };
            // Both items take the same list of changes, setting qty to 9.
            f.Call(c => c.bulkUpdateItem(new Dictionary<int, List<ItemValuePair>> { { IndexId("lime"), change }, { IndexId("lemon"), change } }, 1, new List<ListItemValuePair>(), 1));
            Assert.Contains(@"""v1"":9", Find("lime"));
            Assert.Contains(@"""v1"":9", Find("lemon"));
        }

        [Fact]
        public void BulkUpdateGivesEachGroupItsOwnValue()
        {
            foreach (var n in new[] { "bg-a", "bg-b", "bg-c", "bg-d", "bg-e" }) Create(n, 1);
            Func<object, List<ItemValuePair>> qty = v => new List<ItemValuePair> { new ItemValuePair(f.Num, 2, v) };
            // Items map to their own values. bg-e maps to null, so its value comes from the
            // single-item list instead.
            var groups = new Dictionary<int, List<ItemValuePair>> { { IndexId("bg-a"), qty(3) }, { IndexId("bg-b"), qty(3) }, { IndexId("bg-c"), qty(4) }, { IndexId("bg-d"), qty(4) }, { IndexId("bg-e"), qty(null) } };
            var single = new ListItemValuePair { categoryId = 1, itemId = IndexId("bg-e"), list = qty("6") };
            // bg-e ends with 6, the value from the single-item update.
            f.Call(c => c.bulkUpdateItem(groups, 1, new List<ListItemValuePair> { single }, 1));
            Assert.Contains(@"""v1"":3", Find("bg-a"));
            Assert.Contains(@"""v1"":3", Find("bg-b"));
            Assert.Contains(@"""v1"":4", Find("bg-c"));
            Assert.Contains(@"""v1"":4", Find("bg-d"));
            Assert.Contains(@"""v1"":6", Find("bg-e"));
        }

        [Fact]
        public void UpdateCreateExtensionTellsAFailedSave()
        {
            // "many" is given for the int qty field, so the save fails.
            var bad = new ListItemValuePair { categoryId = 1, list = new List<ItemValuePair> { new ItemValuePair(f.Str, 5, "ux-bad"), new ItemValuePair(f.Num, 2, "many") } };
            var e = Assert.ThrowsAny<Exception>(() => f.Call(c => { c.updateCreateItemExtension(new List<ListItemValuePair> { bad }, 2, new List<ItemValuePair>()); return 0; }));
            // The rethrown message must hold the service's failure text.
            Assert.Contains("保存失败", e.Message);
        }

        [Fact]
        public void SearchFindsALongName()
        {
            // "ln-" plus 300 'x' characters, a 303-character name.
            var name = "ln-" + new string('x', 300);
            Create(name, 1);
            Assert.Contains(name, Find(name));
        }

        [Fact]
        public void ConditionOperationsSevenAndEightAreAtLeastAndAtMost()
        {
            // Calls the static sqlReplace directly with template "[1] {0}", a float condition on
            // "5" and the column expression "x".
            Func<int, string> where = op => CyvaVel.WcfServer.ServerCore.Service.common.sqlReplace("[1] {0}", new SearchCondition { pTypeId = 4, operation = op, val1 = "5" }, "x", true);
            // Operation 7 puts ">=" after the column, and operation 8 puts "<=".
            Assert.Contains("x >= ", where(7));
            Assert.Contains("x <= ", where(8));
        }

        [Fact]
        public void UserInConditionOnAJoinedIndexColumnBindsGuids()
        {
            var parameters = new List<SqlParameter>();
            int u = 0;
            // Operation 5 with two comma-joined GUIDs on a user field.
            var sc = new SearchCondition { patternId = 9, pTypeId = 12, operation = 5, val1 = Guid.NewGuid() + "," + Guid.NewGuid() };
            // Pattern 9 maps to column "g0". sqlReplace2 adds to the parameter list through ref.
            CyvaVel.WcfServer.ServerCore.Service.common.sqlReplace2(new List<int> { 9 }, new Dictionary<int, string> { { 9, "g0" } }, "[1] {0}", sc, 2, true, ref parameters, ref u);
            // One parameter per GUID, each holding a Guid value, not text.
            Assert.Equal(2, parameters.Count);
            Assert.All(parameters, p => Assert.IsType<Guid>(p.Value));
        }

        [Fact]
        public void CreateThenSearchAndCount()
        {
            Create("apple", 3);
            Assert.Contains(@"""v0"":""apple"",""v1"":3", Find("apple"));
            // At least 1, because other tests also create items in category 1.
            Assert.True(f.Call(c => c.ListCount(1)) >= 1);
        }

        [Fact]
        public void CreateIsRefusedWithoutPageAuth()
        {
            Assert.Equal("no page auth", f.Call(c => c.bulkCreateItem(new List<ListItemValuePair> { Item("x", 1) }, 1, 99)));
        }

        [Fact]
        public void WebServiceImportsAListAndRefusesWrongCompanyUserOrEmptyList()
        {
            var web = f.Client<ICooWebService>();
            // Builds the web service message with the given company name, password and list, and
            // returns the message text from the reply.
            Func<string, string, List<ListItemValuePair>, string> import = (co, pw, l) => web.testData(new WSDLMessage { companyName = co, username = "boss", password = pw, mdata = l }).msg;
            // The four replies here cover, in order, a wrong company name, a wrong password, an
            // empty list and a successful import.
            Assert.Equal("公司名称不符", import("nope" + f.Company, "pw", null));
            Assert.Equal("用户未通过验证", import(f.Company, "bad", null));
            Assert.Equal("条数为0", import(f.Company, "pw", new List<ListItemValuePair>()));
            Assert.Equal("已导入", import(f.Company, "pw", new List<ListItemValuePair> { Item("melon", 7) }));
            Assert.Contains(@"""v0"":""melon"",""v1"":7", Find("melon"));
            // The imported item got an indexId, like items created through CooItemService.
            Assert.True(IndexId("melon") > 0);
        }

        [Fact]
        public void CheckUniqueFindsATakenValue()
        {
            Create("kiwi", 1);
            var p = new CooItemPatternDTO { ID = f.Str, pTypeId = 5, categoryId = 1, isUnique = true };
            // The value "kiwi" is already taken, so CheckUnique returns false. checkData returns 2
            // for the same value.
            Assert.False(f.Call(c => c.CheckUnique("kiwi", p, 0)));
            Assert.Equal(2, f.Call(c => c.checkData(1, f.Str, "kiwi", null)));
        }

        [Fact]
        public void MessagesCreateReplyReadAndFileBack()
        {
            Assert.True(f.Call(c => c.CreateMSG(new CooMessageRWDTO { mContent = "hi" }, null)));
            // The first listed message, used as the parent of the reply.
            var root = f.Call(c => c.ListCooMessage(null, 0, 1, 10)).listItems[0];
            Assert.True(f.Call(c => c.ReplyMessage(new CooMessageRWDTO { mContent = "re", parentId = root.ID })));
            // SingleMessage with true returns the root and its reply, 2 messages.
            Assert.Equal(2, f.Call(c => c.SingleMessage(root.ID, true)).Count);
            f.Call(c => { c.Fileback(root.ID); return 0; });
        }

        /// <summary>
        /// Endpoint behaviour that adds itself as a client message inspector and keeps the headers
        /// of the last reply received.
        /// </summary>
        private class ReplyHeaders : IEndpointBehavior, System.ServiceModel.Dispatcher.IClientMessageInspector
        {
            public System.ServiceModel.Channels.MessageHeaders Last;
            public void AddBindingParameters(ServiceEndpoint e, System.ServiceModel.Channels.BindingParameterCollection b) { }
            public void ApplyClientBehavior(ServiceEndpoint e, System.ServiceModel.Dispatcher.ClientRuntime r) { r.MessageInspectors.Add(this); }
            public void ApplyDispatchBehavior(ServiceEndpoint e, System.ServiceModel.Dispatcher.EndpointDispatcher d) { }
            public void Validate(ServiceEndpoint e) { }
            public object BeforeSendRequest(ref System.ServiceModel.Channels.Message m, IClientChannel c) { return null; }
            public void AfterReceiveReply(ref System.ServiceModel.Channels.Message m, object s) { Last = m.Headers; }
        }

        [Fact]
        public void StartCacheRepliesWithTheCacheTimeHeader()
        {
            var headers = new ReplyHeaders();
            var factory = new ChannelFactory<ICooItemService>(BusinessFixture.ClientBinding(), CooItemFixture.Base + "CooItemService");
            // Added before CreateChannel so that ApplyClientBehavior registers the inspector on
            // this channel.
            factory.Endpoint.Behaviors.Add(headers);
            var client = factory.CreateChannel();
            using (new OperationContextScope((IContextChannel)client))
            {
                OperationContext.Current.OutgoingMessageHeaders.Add(new Credentials { UserName = f.Caller, Password = "pw" }.ToMessageHeader());
                client.startCache();
            }
            // FindHeader returns -1 when no header of that name and namespace is present.
            Assert.True(headers.Last.FindHeader("cacheTime", "http://localhost") >= 0);
        }
    }
}
