using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Alachisoft.NCache.Web.Caching;
using CyvaVel.WcfCommon.DTO;
using MIDALOR.COM.SQLWrap;
using Newtonsoft.Json.Linq;
using Xunit;
using zentevio;

namespace Backend.Tests
{
    /// <summary>
    /// weixin.*, dingding.* and MobileAlert against the API stand-in (stubs/apiservers.sh start), whose
    /// /etc/hosts entries send the fixed host names to 127.0.0.1; no call is made without them.
    /// </summary>
    public class ZentevioServicesTests
    {
        /// <summary>
        /// Eight hex characters of a fresh GUID, fixed for the whole run because the field is
        /// static. It is appended to cache names, corp ids, keys and template names so that a run
        /// does not pick up tokens or templates left by an earlier one, for example "wxcache" +
        /// Run.
        /// </summary>
        static readonly string Run = Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// xUnit builds a new instance for every test, so this check runs before each one and fails
        /// it at once when the host mapping is absent.
        /// </summary>
        public ZentevioServicesTests()
        {
            var loopback = File.ReadAllLines("/etc/hosts").Select(l => l.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(f => f.Length > 1 && f[0] == "127.0.0.1").SelectMany(f => f.Skip(1)).ToList();
            // All three names must be present; the first missing one throws, and the message names
            // that host.
            foreach (var host in new[] { "qyapi.weixin.qq.com", "oapi.dingtalk.com", "api.jpush.cn" })
                if (!loopback.Contains(host)) throw new InvalidOperationException(host + " is not on loopback: run stubs/apiservers.sh start");
        }

        /// <summary>
        /// Both helpers ask gettoken with their own per-run cache name and id, so the token they
        /// share across tests is kept apart from the caches that the gettoken tests inspect.
        /// </summary>
        static string WxToken() { return weixin.gettoken("wx" + Run, "corp" + Run, "secret", "app"); }
        static string DdToken() { return dingding.gettoken("dd" + Run, "key" + Run, "secret", "app"); }

        [Fact]
        public void WeixinGettokenIsServedFromTheCacheTheSecondTime()
        {
            string cache = "wxcache" + Run, corp = "corp" + Run;

            var first = weixin.gettoken(cache, corp, "secret", "app1");
            // The second call passes an empty secret. GettokenHandsBackAnErrorReplyUncached shows
            // that an empty secret sent to an unfilled cache gets an error reply, so an equal
            // result here can only come from the cache filled by the first call.
            var second = weixin.gettoken(cache, corp, "", "app1");

            Assert.False(string.IsNullOrEmpty(first));
            Assert.Equal(first, second);
            // weixin stores the token in the named cache under the corp id, "_", the app name and
            // "_access_token".
            Assert.Equal(first, NCache.InitializeCache(cache).Get(corp + "_app1_access_token"));
        }

        [Fact]
        public void WeixinScheduleAddThenUpdate()
        {
            var t = WxToken();
            var start = DateTime.Now.AddHours(1);

            // Attendees go in as a JSON array string. The schedule_id from the add reply is the id
            // the update names, and the update must echo it back.
            var add = JObject.Parse(weixin.scheduleadd(t, "u1", start, start.AddHours(1), "[{\"userid\":\"u2\"}]", "review", "plan", "cal1"));
            var id = (string)add["schedule_id"];
            var update = JObject.Parse(weixin.scheduleupdate(t, id, "u1", start, start.AddHours(2), "[]", "review", "plan 2"));

            Assert.Equal(0, (int)add["errcode"]);
            Assert.False(string.IsNullOrEmpty(id));
            Assert.Equal(0, (int)update["errcode"]);
            Assert.Equal(id, (string)update["schedule_id"]);
        }

        [Fact]
        public void WeixinCalendarAddThenUpdate()
        {
            var t = WxToken();

            var add = JObject.Parse(weixin.calendaradd(t, "team", "shared days", "[{\"userid\":\"u2\",\"read_only\":1}]", "u1"));
            var update = JObject.Parse(weixin.calendarupdate(t, (string)add["cal_id"], "team", "renamed", "[]"));

            Assert.Equal(0, (int)add["errcode"]);
            // The calendar id is checked only for the "wc" start that the reply gives it.
            Assert.StartsWith("wc", (string)add["cal_id"]);
            Assert.Equal(0, (int)update["errcode"]);
        }

        [Fact]
        public void WeixinMessageSendSendsATextMessage()
        {
            // Recipients are joined by '|' into one string.
            var rsp = JObject.Parse(weixin.messagesend(WxToken(), "u1|u2", 1000002, "hello"));

            Assert.Equal(0, (int)rsp["errcode"]);
            Assert.False(string.IsNullOrEmpty((string)rsp["msgid"]));
        }

        [Fact]
        public void WeixinUserSimpleListOfADepartment()
        {
            var rsp = JObject.Parse(weixin.usersimplelist(WxToken(), 1, null));

            Assert.Equal(0, (int)rsp["errcode"]);
            Assert.IsType<JArray>(rsp["userlist"]);
        }

        [Fact]
        public void WXHttpUploadFileUploadsAFileAsMedia()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "minutes of the meeting");

            // WXHttpUploadFile takes the whole upload URL with the token already in its query, the
            // local path, and the file name to send. The reply reports type "file" and a media_id.
            var rsp = JObject.Parse(weixin.WXHttpUploadFile("https://qyapi.weixin.qq.com/cgi-bin/media/upload?type=file&access_token=" + WxToken(), path, "minutes.txt"));

            Assert.Equal(0, (int)rsp["errcode"]);
            Assert.Equal("file", (string)rsp["type"]);
            Assert.False(string.IsNullOrEmpty((string)rsp["media_id"]));
        }

        [Fact]
        public void DingdingGettokenIsServedFromTheCacheTheSecondTime()
        {
            string cache = "ddcache" + Run;

            var first = dingding.gettoken(cache, "key" + Run, "secret", "app1");
            var second = dingding.gettoken(cache, "key" + Run, "", "app1");

            Assert.False(string.IsNullOrEmpty(first));
            Assert.Equal(first, second);
            // Unlike the weixin key, the dingding key carries no corp or key id: it is just the
            // app name followed by "_dingding_access_token".
            Assert.Equal(first, NCache.InitializeCache(cache).Get("app1_dingding_access_token"));
        }

        [Fact]
        public void GettokenHandsBackAnErrorReplyUncached()
        {
            // With an empty secret and caches that nothing has filled, gettoken returns the
            // server's error JSON as its string result, not a token and not an exception.
            var dd = JObject.Parse(dingding.gettoken("ddbad" + Run, "key" + Run, "", "app1"));
            var wx = JObject.Parse(weixin.gettoken("wxbad" + Run, "corp" + Run, "", "app1"));

            Assert.Equal(40089, (int)dd["errcode"]);
            Assert.Equal(41004, (int)wx["errcode"]);
            // Nothing is stored under the token key after the error reply.
            Assert.Null(NCache.InitializeCache("ddbad" + Run).Get("app1_dingding_access_token"));
        }

        [Fact]
        public void DingdingProcessTemplateIsFoundByNameAndListsInstancesFromANumericStartTime()
        {
            var t = DdToken();

            // The template name carries Run so that getConfigForm, which looks templates up by
            // name, finds this run's template. Its process_code comes back under result.
            var saved = JObject.Parse(dingding.process_form_template(t, "{\"saveProcessRequest\":{\"name\":\"leave " + Run + "\",\"form_component_list\":[]}}"));
            var code = (string)saved["result"]["process_code"];
            var byName = JObject.Parse(dingding.getConfigForm(t, "leave " + Run));
            // The start time is a millisecond count held in a string. The "yesterday" call below
            // throws FormatException, which shows the wrapper parses this text as a number.
            var ids = JObject.Parse(dingding.getFormInstanceData(t, code, "1700000000000"));

            Assert.Equal(code, (string)byName["process_code"]);
            Assert.Equal(0, (int)ids["errcode"]);
            Assert.Throws<FormatException>(() => dingding.getFormInstanceData(t, code, "yesterday"));
        }

        [Fact]
        public void DingdingFormDetailAndFormList()
        {
            var t = DdToken();

            var detail = JObject.Parse(dingding.getFormDetailData(t, "pi-" + Run));
            var forms = JObject.Parse(dingding.configFormList(t));

            // getFormDetailData echoes the instance id it was asked for under process_instance.
            Assert.Equal("pi-" + Run, (string)detail["process_instance"]["process_instance_id"]);
            Assert.Equal(0, (int)forms["errcode"]);
        }

        [Fact]
        public void DingdingUserListInfoAndWorkRecords()
        {
            var t = DdToken();

            var list = JObject.Parse(dingding.getUserList(t, 1));
            var info = JObject.Parse(dingding.getUserInfo(t, "u1"));
            var records = JObject.Parse(dingding.getUserRecord(t, "u1", 0, 10, 0));

            Assert.Equal(0, (int)list["errcode"]);
            Assert.Equal("u1", (string)info["result"]["userid"]);
            Assert.Equal(0, (int)records["errcode"]);
        }

        [Fact]
        public void MobileAlertPushesTheCopyAndTheWorkflowAlerts()
        {
            // SQL Server on local port 14330, database CyvaVel.
            const string Conn = "Data Source=127.0.0.1,14330;Initial Catalog=CyvaVel;User ID=sa;Password=sa";
            // A random company id keeps this test's flow rows apart from rows that earlier runs
            // left behind.
            int company = new Random().Next(100000, 999999);
            // Each insert ends with select SCOPE_IDENTITY(), so ExecuteScalar returns the new
            // row's id. Both tests expect "Order" in the title, so the category name 'OrderDEFINE'
            // reaches the title as "Order".
            var cat = Convert.ToInt32(DataProvider.ExecuteScalar("insert into CooCategory (companyId, categoryName) values (@c, 'OrderDEFINE') select SCOPE_IDENTITY()", Conn, new SqlParameter("@c", company)));
            var status = Convert.ToInt32(DataProvider.ExecuteScalar("insert into CooStatus (companyId, statusName) values (@c, 'approved') select SCOPE_IDENTITY()", Conn, new SqlParameter("@c", company)));
            Guid approver = Guid.NewGuid(), copied = Guid.NewGuid();
            // Two flow rows share the category and status. The first names an approver in userId
            // under tagId1; the second names a copied user in ccUsers under tagId2. contentPats
            // '5' names field 5, whose value becomes the title text.
            DataProvider.ExecuteSql("insert into CyvaVelflow (companyId, categoryId, tagId1, userId, contentPats) values (@c, @cat, @s, @u, '5')", Conn,
                new SqlParameter("@c", company), new SqlParameter("@cat", cat), new SqlParameter("@s", status), new SqlParameter("@u", approver));
            DataProvider.ExecuteSql("insert into CyvaVelflow (companyId, categoryId, tagId2, ccUsers, contentPats) values (@c, @cat, @s, @u, '5')", Conn,
                new SqlParameter("@c", company), new SqlParameter("@cat", cat), new SqlParameter("@s", status), new SqlParameter("@u", copied.ToString()));
            // Field 9 carries the status id and field 5 the marked-up order number; the expected
            // titles read "PO-7", so the markup is stripped.
            var item = new ListItemValuePair { categoryId = cat, list = new List<ItemValuePair>() }.PUSH(9, 13, status).PUSH(5, 5, "<b>PO-7</b>");
            var log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log", "zentevio.log");
            // The lines already in the log are counted first, so that only lines appended by this
            // call are examined below.
            int logged = File.Exists(log) ? File.ReadAllLines(log).Length : 0;

            var dt = dataop.MobileAlert("appkey" + Run, "master", "Shop", Conn, new List<ListItemValuePair> { item }, company);

            // Rows come back with the copy first, prefixed "[抄送] ", then the approver. Each title
            // has two spaces before "Order", and the approver's title ends with a space.
            Assert.Equal(new[] { "[抄送] PO-7  Order|" + copied, "PO-7  Order |" + approver },
                dt.Rows.Cast<DataRow>().Select(r => r["title"] + "|" + r["users"]));
            // The log gains one line with "msg_id" per alert pushed, two in all.
            var answers = File.ReadAllLines(log).Skip(logged).Where(l => l.Contains("\"msg_id\"")).ToList();
            Assert.Equal(2, answers.Count);
        }

        [Fact]
        public void MobileAlertWithoutACompanyStillAlertsTheNamedUsers()
        {
            const string Conn = "Data Source=127.0.0.1,14330;Initial Catalog=CyvaVel;User ID=sa;Password=sa";
            int company = new Random().Next(100000, 999999);
            var cat = Convert.ToInt32(DataProvider.ExecuteScalar("insert into CooCategory (companyId, categoryName) values (@c, 'Order') select SCOPE_IDENTITY()", Conn, new SqlParameter("@c", company)));
            var status = Convert.ToInt32(DataProvider.ExecuteScalar("insert into CooStatus (companyId, statusName) values (@c, 'sent') select SCOPE_IDENTITY()", Conn, new SqlParameter("@c", company)));
            Guid approver = Guid.NewGuid(), copied = Guid.NewGuid();
            DataProvider.ExecuteSql("insert into CyvaVelflow (companyId, categoryId, tagId1, userId, contentPats) values (@c, @cat, @s, @u, '5')", Conn,
                new SqlParameter("@c", company), new SqlParameter("@cat", cat), new SqlParameter("@s", status), new SqlParameter("@u", approver));
            DataProvider.ExecuteSql("insert into CyvaVelflow (companyId, categoryId, tagId2, ccUsers, contentPats) values (@c, @cat, @s, @u, '5')", Conn,
                new SqlParameter("@c", company), new SqlParameter("@cat", cat), new SqlParameter("@s", status), new SqlParameter("@u", copied.ToString()));
            var item = new ListItemValuePair { categoryId = cat, list = new List<ItemValuePair>() }.PUSH(9, 13, status).PUSH(5, 5, "PO-8");

            // Passing null for the company still yields both rows, the copy first.
            var dt = dataop.MobileAlert("appkey" + Run, "master", "Shop", Conn, new List<ListItemValuePair> { item }, null);

            Assert.Equal(new[] { "[抄送] PO-8  Order|" + copied, "PO-8  Order |" + approver },
                dt.Rows.Cast<DataRow>().Select(r => r["title"] + "|" + r["users"]));
        }
    }
}
