/*
 * Tests that BusinessService operations work on the rows of the calling company. The fixture opens
 * AccountService and BusinessService on loopback and opens them on a separate thread. It then
 * registers two companies through AccountService, so the hosts must be open before Register runs.
 * Each test goes through Call, which builds a new channel and sends a Credentials header whose
 * user name is "companyId:user"; no operation takes a company id, yet the rows land in that
 * company. Tests share company A, so most give their rows random names (N, Guid) or a category id
 * of their own, and they assert on their own rows only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfServer;
using CyvaVel.WcfServer.ServerCore;
using System.Data.SqlClient;
using MIDALOR.COM.SQLWrap;
using WcfIdentity;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Hosts AccountService and BusinessService on loopback against the SQL Server stand-in and
    /// registers two companies, A (used by every test) and B (to check the company scope).
    /// </summary>
    public class BusinessFixture : IDisposable
    {
        /// <summary>
        /// Each service listens at Base followed by its class name. Client rebuilds that path from
        /// the contract name, so a contract must be named "I" plus its service class.
        /// </summary>
        public const string Base = "http://127.0.0.1:18761/";
        /// <summary>
        /// Collected by Open so that Dispose closes every host it started.
        /// </summary>
        private readonly List<ServiceHost> hosts = new List<ServiceHost>();
        /// <summary>
        /// Company ids that Login hands back. A is used by every test; B is used only to check that
        /// one company cannot reach another's rows.
        /// </summary>
        public int A, B;

        public BusinessFixture()
        {
            // AccountService is called by Register without a Credentials header, so its behaviour
            // is built with requireCaller false.
            Open(typeof(AccountService), typeof(IAccountService), false);
            Open(typeof(BusinessService), typeof(IBusinessService), true).Description.Behaviors.Add(new MessageBehaviourExtension());
            // On Mono, ServiceHost.Open leaves an ambient TransactionScope on the opening thread (and
            // Close completes it): connections later opened on that thread enlist in it and never
            // commit. Hosts are opened and closed on threads of their own to keep it away.
            OnOwnThread(() => { foreach (var h in hosts) h.Open(); });
            // Both companies use the same user name and password. Register gives each a new
            // company name, so Login returns two different ids.
            A = Register("boss", "pw1");
            B = Register("boss", "pw1");
        }

        public int Register(string user, string password)
        {
            // "co" plus the first 10 hex digits of a new GUID, such as "co3f2a9b1c0d", so every
            // registration creates a new company.
            var company = "co" + Guid.NewGuid().ToString("N").Substring(0, 10);
            string msg;
            int cid;
            var account = Client<IAccountService>();
            // If CreateUser fails, the service's message becomes the assertion text.
            Assert.True(account.CreateUser(user, password, "x@example.com", out msg, company), msg);
            // Only the out company id is used. Login's return value is not checked here.
            account.Login(user, password, company, out cid);
            return cid;
        }

        private ServiceHost Open(Type service, Type contract, bool requireCaller)
        {
            var host = new ServiceHost(service, new Uri(Base + service.Name));
            // 1 << 24 = 16,777,216 bytes. This lets replies such as long lists and the DataTable
            // from listRoles exceed the default size limit.
            host.AddServiceEndpoint(contract, new BasicHttpBinding { MaxReceivedMessageSize = 1 << 24 }, "");
            // Relies on the host already holding a ServiceDebugBehavior, which ServiceHost adds by
            // default. Without it, Find returns null and this line throws. Turning it on sends
            // server exception details back in faults.
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            host.Description.Behaviors.Add(new ChallengeSecurityBehavior(requireCaller));
            // Returned unopened so the caller can add behaviours before the shared Open below.
            hosts.Add(host);
            return host;
        }

        public T Client<T>()
        {
            // For IBusinessService, Substring(1) gives "BusinessService", the path Open used.
            // Every call builds a new factory and channel.
            return new ChannelFactory<T>(ClientBinding(), Base + typeof(T).Name.Substring(1)).CreateChannel();
        }

        /// <summary>
        /// The tests' client binding: basicHttpBinding that keeps no connection alive. Mono's
        /// HttpListener may close a connection just after its reply, and the next call sent on it
        /// fails with "Connection reset by peer".
        /// </summary>
        internal static Binding ClientBinding(TransferMode mode = TransferMode.Buffered)
        {
            // Wrapping BasicHttpBinding in a CustomBinding exposes its binding elements, so the
            // HTTP transport element can be changed without rebuilding the binding.
            var binding = new CustomBinding(new BasicHttpBinding { TransferMode = mode, MaxReceivedMessageSize = 1 << 24 });
            binding.Elements.Find<HttpTransportBindingElement>().KeepAliveEnabled = false;
            return binding;
        }

        /// <summary>Calls BusinessService as "cid:user" with the Credentials header.</summary>
        public R Call<R>(int cid, Func<IBusinessService, R> call, string user = "boss", string password = "pw1")
        {
            var client = Client<IBusinessService>();
            // Headers added to OutgoingMessageHeaders only apply to calls made on this channel
            // while the scope is open. The call must therefore run inside the using block.
            using (new OperationContextScope((IContextChannel)client))
            {
                // For company 42 and the default user this sends "42:boss" with "pw1". The service
                // reads the company from the part before the colon.
                OperationContext.Current.OutgoingMessageHeaders.Add(new Credentials { UserName = cid + ":" + user, Password = password }.ToMessageHeader());
                return call(client);
            }
        }

        /// <summary>Mono's ServiceHost.Open/Close leave an ambient transaction on the calling thread.</summary>
        internal static void OnOwnThread(ThreadStart run)
        {
            var t = new Thread(run);
            t.Start();
            // Join blocks until the thread ends, so the hosts are open (or closed) when the method
            // returns.
            t.Join();
        }

        public void Dispose()
        {
            // Closing also runs on a thread of its own, for the same ambient-transaction reason as
            // opening.
            OnOwnThread(() => { foreach (var h in hosts) h.Close(); });
        }
    }

    /// <summary>
    /// With IClassFixture, xUnit builds one BusinessFixture for all tests of this class. The hosts
    /// and both companies are shared.
    /// </summary>
    public class BusinessServiceTests : IClassFixture<BusinessFixture>
    {
        private readonly BusinessFixture f;

        public BusinessServiceTests(BusinessFixture f)
        {
            this.f = f;
        }

        /// <summary>
        /// Runs the call as the default user of company A.
        /// </summary>
        private R Call<R>(Func<IBusinessService, R> call) { return f.Call(f.A, call); }
        /// <summary>
        /// Call needs a result type, so actions are wrapped to return a dummy 0.
        /// </summary>
        private void Do(Action<IBusinessService> call) { f.Call(f.A, s => { call(s); return 0; }); }
        /// <summary>
        /// "n" plus 8 hex digits of a new GUID, so filters on the name match only this test's row.
        /// </summary>
        private static string N() { return "n" + Guid.NewGuid().ToString("N").Substring(0, 8); }
        /// <summary>
        /// Lets the bulk methods, which take lists, be given a few items inline.
        /// </summary>
        private static List<T> L<T>(params T[] x) { return x.ToList(); }

        /// <summary>Adds a row that no operation of the service writes (tags, template files).</summary>
        private void Seed(string insert)
        {
            // The SQL must bind the company id as @c. It runs on company A's connection string
            // outside any service call.
            DataProvider.ExecuteSql(insert, SCS.databaseString(f.A), new SqlParameter("@c", f.A));
        }

        [Fact]
        public void CompanyIsTheCallers()
        {
            // GetCurrentCompany takes no id, so the result can only come from the "A:boss"
            // credentials header.
            Assert.Equal(f.A, Call(s => s.GetCurrentCompany()).ID);
        }

        [Fact]
        public void UsersJoinGroupsAndAutoGroups()
        {
            Guid u = Guid.NewGuid(), g = Guid.NewGuid();
            // Bulk adapters take the rows to add first. For users in groups, the second list is
            // the rows to delete (see the second call below).
            Do(s => s.BulkAdapterUsersInGroup(L(new CooUsersInGroupDTO { userId = u, groupId = g }), null));
            Do(s => s.BulkAdapterUsersAutoGroup(L(new CooUsersAutoGroupDTO { userId = u, groupId = g, categoryId = 1 }), null));
            var inGroup = Call(s => s.listUsersInGroupDTO()).Single(x => x.userId == u);
            Assert.Equal(g, inGroup.groupId);
            Assert.Single(Call(s => s.listUsersAutoGroup()), x => x.userId == u);
            // Deleting passes back the listed row itself, with the id the service gave it.
            Do(s => s.BulkAdapterUsersInGroup(null, L(inGroup)));
            Assert.DoesNotContain(Call(s => s.listUsersInGroupDTO()), x => x.userId == u);
        }

        [Fact]
        public void CategoryGroupsAreAddedRenamedAndDeleted()
        {
            var g = new CooCategoryGroupDTO { groupId = Guid.NewGuid(), groupName = "sales" };
            // BulkAdapterGroups takes three lists: rows to add, rows to update, and ids to delete.
            Do(s => s.BulkAdapterGroups(L(g), null, null));
            g.groupName = "sales2";
            Do(s => s.BulkAdapterGroups(null, L(g), null));
            Assert.Equal("sales2", Call(s => s.listCategoryGroupDTO()).Single(x => x.groupId == g.groupId).groupName);
            Do(s => s.BulkAdapterGroups(null, null, L(g.groupId)));
            Assert.DoesNotContain(Call(s => s.listCategoryGroupDTO()), x => x.groupId == g.groupId);
        }

        [Fact]
        public void AppsAreListedAfterBulkInsertAndBumpTheCacheTime()
        {
            var name = N();
            Do(s => s.BulkAdapterApps(L(new CooAppDTO { pName = name, status = true }), null, null));
            // listApps takes a filter expression as text. The name is quoted inside it, and since
            // N makes the name unique, exactly one row matches.
            Assert.Single(Call(s => s.listApps("pName == \"" + name + "\"")));
            // Adding apps moves the company's "category" cache time. The check allows one minute
            // of local time (DateTime.Now) back from the assertion.
            Assert.Contains(SCS.ListCacheTime(f.A), x => x.cacheName == "category" && x.cacheTime > DateTime.Now.AddMinutes(-1));
        }

        [Fact]
        public void ChangePasswordChangesTheCallersPassword()
        {
            // A new company holds this user, so changing its password cannot break the other
            // tests, which all sign in to A.
            int cid = f.Register("clerk", "old");
            f.Call(cid, s => { s.ChangePassword("new"); return 0; }, "clerk", "old");
            // The call signs in with the new password. A refused sign-in would fault and fail the
            // test.
            Assert.Equal(cid, f.Call(cid, s => s.GetCurrentCompany(), "clerk", "new").ID);
        }

        [Fact]
        public void CategoriesAndTheirPermissions()
        {
            var c = Call(s => s.CreateCategory("orders"));
            Assert.True(c.ID > 0);
            c.categoryName = "orders2";
            Assert.Equal("orders2", Call(s => s.updateCategory(c)).categoryName);
            Do(s => s.BulkAdapterCategory(L(new CooCategoryDTO { categoryName = "bulk" }), null, null));
            // Expects 2 rows: the renamed "orders2" and "bulk". This holds because no other test
            // of this fixture adds category names matching the filter.
            Assert.Equal(2, Call(s => s.listCategory("categoryName.StartsWith(\"orders2\") or categoryName == \"bulk\"")).Count);
            var role = Guid.NewGuid();
            Do(s => s.BulkAdapterCategoryAuth(L(new CooCategoryAuthDTO { categoryId = c.ID, roleId = role }), null, null));
            // Pulls up the permission by its category id and checks that the role id came back
            // unchanged.
            Assert.Equal(role, Call(s => s.listCategoryAuth("categoryId == " + c.ID)).Single().roleId);
            Assert.True(Call(s => s.delCategory(c.ID)));
            // delCategory returned true, and a filter on the id now matches nothing.
            Assert.Empty(Call(s => s.listCategory("ID == " + c.ID)));
        }

        [Fact]
        public void DepartmentsAreUpdated()
        {
            var name = N();
            Do(s => s.BulkAdapterDepartment(L(new DepartmentDTO { departmentName = name }), null, null));
            // The list does not give back the new id, so the row is found by its unique name
            // before being updated.
            var d = Call(s => s.listDepartment("departmentName == \"" + name + "\"")).Single();
            d.departmentDesc = "desc";
            Do(s => s.BulkAdapterDepartment(null, L(d), null));
            Assert.Equal("desc", Call(s => s.listDepartment("ID == " + d.ID)).Single().departmentDesc);
        }

        [Fact]
        public void FamiliesAreDeleted()
        {
            var fam = Guid.NewGuid();
            Do(s => s.BulkAdapterFamily(L(new CooFamilyDTO { familyId = fam }), null, null));
            // A null filter lists all of the company's families. The row is then picked out by its
            // GUID to get the id used for deletion.
            var id = Call(s => s.listFamily(null)).Single(x => x.familyId == fam).ID;
            Do(s => s.BulkAdapterFamily(null, null, L(id)));
            Assert.DoesNotContain(Call(s => s.listFamily(null)), x => x.familyId == fam);
        }

        [Fact]
        public void UsersAreCreatedWithRolesUpdatedAndDeleted()
        {
            // CreateRoles returns the role id as a string, which is exactly what UserViewDTO.roles
            // takes.
            var roleId = Call(s => s.CreateRoles("staff", "Staff"));
            Do(s => s.BulkAdapterUsers(L(new UserViewDTO { UserName = "amy", Password = "p", xingming = "Amy", IsApproved = true, roles = roleId }), null, null));
            // User names are stored with the company prefix, so "amy" is kept as "<A>:amy". Role
            // names get the same prefix (next line).
            var amy = Call(s => s.listUserView("UserName == \"" + f.A + ":amy\"")).Single();
            Assert.Equal(f.A + ":staff", amy.roleNames);
            Assert.Equal(amy.UserId, Call(s => s.listUsers("xingming == \"Amy\"")).Single().UserId);
            // listCusers is called as the new user with its own password, which shows the
            // bulk-created user can sign in.
            Assert.Equal(amy.UserId, f.Call(f.A, s => s.listCusers(null), "amy", "p").Single(x => x.XingMing == "Amy").UserId);
            amy.xingming = "Amy B";
            // An empty roles string on update clears the user's roles, as the next assertion
            // shows.
            amy.roles = "";
            Do(s => s.BulkAdapterUsers(null, L(amy), null));
            // The filter compares UserId through ToString(), because the filter text holds the
            // GUID as a quoted string.
            amy = Call(s => s.listUserView("UserId.ToString() == \"" + amy.UserId + "\"")).Single();
            Assert.Equal("Amy B", amy.xingming);
            Assert.Equal("", amy.roles);
            // The delete list takes user ids as strings.
            Do(s => s.BulkAdapterUsers(null, null, L(amy.UserId.ToString())));
            Assert.Empty(Call(s => s.listUserView("UserName == \"" + f.A + ":amy\"")));
        }

        [Fact]
        public void RolesAreCreatedRenamedListedAndDeleted()
        {
            var id = Call(s => s.CreateRoles("clerk", "Clerk"));
            // The last argument is passed as 0. updateRoles reports success as a bool.
            Assert.True(Call(s => s.updateRoles(id, "clerk2", "Clerk 2", 0)));
            Assert.Equal("Clerk 2", Call(s => s.listRolesDTO("RoleName == \"" + f.A + ":clerk2\"")).Single().Description);
            // listRoles returns a DataTable. Registering the company gave it a "<A>:admin" role.
            Assert.Contains(Call(s => s.listRoles()).Rows.Cast<System.Data.DataRow>(), r => r["RoleName"].ToString() == f.A + ":admin");
            // Not empty, because the user registered for company A belongs to a role.
            Assert.NotEmpty(Call(s => s.listAspnet_UsersInRoles(null)));
            // One call adds "temp" and deletes the earlier role by its id. The update list is
            // null.
            Do(s => s.BulkAdapterRoles(L(new CooItemRoleDTO { RoleName = "temp", Description = "T" }), null, L(id)));
            var names = Call(s => s.listRolesDTO(null)).Select(x => x.RoleName).ToList();
            Assert.Contains(f.A + ":temp", names);
            Assert.DoesNotContain(f.A + ":clerk2", names);
            var temp = Call(s => s.listRolesDTO("RoleName == \"" + f.A + ":temp\"")).Single().RoleId.ToString();
            Assert.True(Call(s => s.delRoles(temp)));
        }

        [Fact]
        public void PatternsGetAnIndexColumnOnInit()
        {
            // Both patterns are sent with isSortStatistic 0.
            var p = Call(s => s.CreatePattern(new CooItemPatternDTO { categoryId = 500, pName = "qty", pTypeId = 2, isSortStatistic = 0 }));
            // The final true makes the bulk adapter store isSortStatistic 1 for "n2", as the next
            // line checks, even though 0 was sent.
            Do(s => s.BulkAdapterPatterns(L(new CooItemPatternView { categoryId = 500, pName = "n2", pTypeId = 3, isSortStatistic = 0 }), null, null, true));
            Assert.Equal(1, Call(s => s.listPattern("pName == \"n2\"")).Single().isSortStatistic);
            p.pName = "qty2";
            Assert.Equal("qty2", Call(s => s.updatePattern(p)).pName);
            Assert.True(Call(s => s.delPattern(p.ID)));
            // After "qty2" is deleted, only "n2" is left in category 500.
            Assert.Single(Call(s => s.listPattern("categoryId == 500")));
        }

        [Fact]
        public void RowAndColumnPermissionsTakeTheGrantee()
        {
            var role = Guid.NewGuid();
            // The grantee is parsed from authStr. The text "7" comes back as userPatternId 7.
            Do(s => s.BulkAdapterAuths(L(new CooItemAuthView { categoryId = 501, authStr = "7", isReadable = true }), null, null));
            var a = Call(s => s.listAuth("categoryId == 501")).Single();
            Assert.Equal(7, a.userPatternId);
            a.isEditable = true;
            Assert.True(Call(s => s.updateAuth(L(a))));
            Assert.True(Call(s => s.listAuth("categoryId == 501")).Single().isEditable);
            // Here authStr holds a role GUID, and it comes back as roleId.
            Do(s => s.BulkAdapterColumnAuths(L(new CooItemColumnAuthView { categoryId = 501, patternId = 1, authStr = role.ToString() }), null, null));
            Assert.Equal(role, Call(s => s.listColumnAuth("categoryId == 501")).Single().roleId);
            // updateColumnAuth for category 501 leaves a single row, now with pattern 2, so the
            // category's earlier column row is replaced, not added to.
            Assert.True(Call(s => s.updateColumnAuth(L(new CooItemColumnAuthDTO { patternId = 2, roleId = role }), 501)));
            Assert.Equal(2, Call(s => s.listColumnAuth("categoryId == 501")).Single().patternId);
        }

        [Fact]
        public void StatusesAndStatusMaps()
        {
            Call(s => s.CreateStatus(new CooStatusDTO { categoryId = 502, patternId = 9, statusName = "done", statusOrder = 2 }));
            Do(s => s.BulkAdapterStatus(L(new CooStatusDTO { categoryId = 502, patternId = 9, statusName = "open", statusOrder = 1 }), null, null));
            // listStatusSplit orders by statusOrder. "open" (order 1) comes before "done" (order
            // 2), even though "done" was created first.
            Assert.Equal(new[] { "open", "done" }, Call(s => s.listStatusSplit(502, 9)).Select(x => x.statusName));
            Assert.Equal(2, Call(s => s.listStatus("categoryId == 502")).Count);
            Do(s => s.BulkAdapterStatusMap(L(new CooStatusMapDTO { categoryId = 502, patternId = 9, depth = 1 }), null, null));
            Assert.Equal(1, Call(s => s.listStatusMap("categoryId == 502")).Single().depth);
        }

        [Fact]
        public void ViewsViewItemsAndViewJoins()
        {
            Do(s => s.BulkAdapterViews(L(new CooViewListDTO { categoryId = 503, panelName = "main" }), null, null));
            var v = Call(s => s.listViewList("categoryId == 503")).Single();
            Do(s => s.BulkAdapterViewItems(L(new CooViewItemDTO { categoryId = 503, viewId = v.ID, patternId = 1 }), null, null));
            Do(s => s.BulkAdapterViewJoins(L(new CooViewJoinDTO { categoryId = 503, joinCategoryId = 504 }), null, null));
            Assert.Equal(v.ID, Call(s => s.listViewItem("categoryId == 503")).Single().viewId);
            Assert.Equal(504, Call(s => s.listViewJoins("categoryId == 503")).Single().joinCategoryId);
            // SCS.ListViewJoins reads the company's view joins outside the service and sees the
            // new one.
            Assert.Contains(SCS.ListViewJoins(f.A), x => x.categoryId == 503);
        }

        [Fact]
        public void PagesElementsNavigationEventsAndPagePermissions()
        {
            // Category 505 holds this one pattern, and after the bulk page call the new page has
            // exactly one element (checked below).
            Call(s => s.CreatePattern(new CooItemPatternDTO { categoryId = 505, pName = "a", pOrder = 1 }));
            Do(s => s.BulkAdapterPages(L(new CooPageView { categoryId = 505, pageName = "form", pageType = 1 }), null, null, true));
            var page = Call(s => s.listCooPages("categoryId == 505")).Single();
            Assert.Equal((short)1, page.pageType);
            var el = Call(s => s.listCooPageElements("pageId == " + page.ID)).Single();
            Do(s => s.updateElementPositions(L(new Cposition { ID = el.ID, left = 10, top = 20 })));
            // The element's position is kept inside its property JSON, so the check looks for the
            // text "top":20.
            Assert.Contains("\"top\":20", Call(s => s.listCooPageElements("ID == " + el.ID)).Single().property);
            Do(s => s.BulkAdapterNavigate(L(new CooNavigateTagDTO { pageId = page.ID, navigateName = "nav" }), null, null));
            Assert.Single(Call(s => s.listNavigate("pageId == " + page.ID)));
            Do(s => s.BulkAdapterPageEvents(L(new CooPageEventDTO { pageId = page.ID, eventType = 1, eventSource = "x" }), null, null));
            Assert.Single(Call(s => s.listCooPageEvents("pageId == " + page.ID)));
            // As with item auths, authStr "3" becomes userPatternId 3.
            Do(s => s.BulkAdapterPageAuths(L(new CooPageAuthView { pageId = page.ID, authStr = "3", isReadable = true }), null, null));
            Assert.Equal(3, Call(s => s.listPageAuth("pageId == " + page.ID)).Single().userPatternId);
            Assert.Contains(SCS.ListCompanyPageAuth(f.A), x => x.pageId == page.ID);
        }

        [Fact]
        public void WorkflowsAreSaved()
        {
            Do(s => s.BulkAdapterWorkFlow(L(new CyvaVelFlowDTO { categoryId = 506, tagId1 = 1, tagId2 = 2 }), null, null));
            Assert.Equal(2, Call(s => s.listCyvaVelFlows("categoryId == 506")).Single().tagId2);
        }

        [Fact]
        public void TagPermissionsTagRolesAndTags()
        {
            Do(s => s.BulkAdapterTagAuths(L(new CooTagAuthDTO { categoryId = 507, tagName = "vip" }), null, null));
            var t = Call(s => s.listTagAuth("categoryId == 507")).Single();
            var role = Guid.NewGuid();
            Do(s => s.BulkAdapterTagAuthUserRoles(L(new CooTagAuthUserRoleView { tagAuthId = t.ID, categoryId = 507, authStr = role.ToString(), isRole = true }), null, null));
            Assert.Equal(role, Call(s => s.listTagAuthUserRole("tagAuthId == " + t.ID)).Single().roleId);
            // No service operation writes tags, so the row is inserted directly for company A.
            Seed("insert into [dbo].[CooTagNormal](tagName, companyId, categoryId) values('hot', @c, 507)");
            Assert.Equal("hot", Call(s => s.listTags("categoryId == 507")).Single().tagName);
        }

        [Fact]
        public void TemplatesAreListed()
        {
            Seed("insert into [dbo].[CooTemplateFile](filename, companyId) values('bill.xlsx', @c)");
            Assert.Equal("bill.xlsx", Call(s => s.listTemplates("filename.EndsWith(\".xlsx\")")).Single().filename);
        }

        [Fact]
        public void FilterExpressionNarrowsAList()
        {
            Do(s => s.BulkAdapterApps(L(new CooAppDTO { pName = "keep", eName = "k" }, new CooAppDTO { pName = "drop", eName = "k" }), null, null));
            // At least 2, because other tests of the shared company also add apps.
            Assert.True(Call(s => s.listApps(null)).Count >= 2);
            // The filter combines "and" with "!=". Both rows share eName "k", so only "keep" is
            // left.
            Assert.Equal(new[] { "keep" }, Call(s => s.listApps("eName == \"k\" and pName != \"drop\"")).Select(x => x.pName));
        }

        [Fact]
        public void CallerSeesOnlyItsOwnCompanysRows()
        {
            var mine = Call(s => s.CreateCategory("secret"));
            // Each call runs as the default user of company B, which can reach only B's rows.
            var theirs = f.Call(f.B, s => s.listCategory(null));
            Assert.DoesNotContain(theirs, x => x.ID == mine.ID);
            // A delete from B reports false, and the final line shows the row is still there.
            Assert.False(f.Call(f.B, s => s.delCategory(mine.ID)));
            Assert.Null(f.Call(f.B, s => s.updateCategory(mine)));
            // updateCategory returns null both for another company's row and for an id that does
            // not exist.
            Assert.Null(f.Call(f.B, s => s.updateCategory(new CooCategoryDTO { ID = -1 })));
            // The pattern is made in A's new category, so B's update of it can be checked below.
            var pattern = Call(s => s.CreatePattern(new CooItemPatternDTO { categoryId = mine.ID, pName = "secret", pTypeId = 5 }));
            Assert.Null(f.Call(f.B, s => s.updatePattern(pattern)));
            Assert.Single(Call(s => s.listCategory("ID == " + mine.ID)));
        }
    }
}
