// zentevio's WeChat Work (weixin.*), DingTalk (dingding.*) and push (dataop.MobileAlert) calls as the
// host makes them, printing what they return. They reach the API stand-in only while
// stubs/apiservers.sh is started (it points qyapi.weixin.qq.com, oapi.dingtalk.com and api.jpush.cn at
// 127.0.0.1 in /etc/hosts); without it the calls are skipped, so no other address is contacted, and
// a call that fails is printed, not thrown.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using CyvaVel.WcfCommon.DTO;
using MIDALOR.COM.SQLWrap;
using Newtonsoft.Json;
using zentevio;

/// <summary>
/// Each service job runs in turn through Call, so one failure prints and the rest still run. Ids
/// from earlier replies feed later calls.
/// </summary>
static class ZentevioServicesExample
{
    public static void Run(string dbConn)
    {
        // Each hosts line loses its part after "#" and is split on spaces and tabs. Lines whose
        // first field is the loopback address give their remaining fields as host names.
        var loopback = File.ReadAllLines("/etc/hosts").Select(l => l.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            .Where(f => f.Length > 1 && f[0] == "127.0.0.1").SelectMany(f => f.Skip(1)).ToList();
        // All three service hosts must be mapped, or nothing is called.
        if (!new[] { "qyapi.weixin.qq.com", "oapi.dingtalk.com", "api.jpush.cn" }.All(loopback.Contains))
        {
            Console.WriteLine("weixin / dingding / MobileAlert: skipped, the API stand-in is not started (stubs/apiservers.sh start)");
            return;
        }
        // run is the first 8 hex digits of a new Guid. It is appended to app ids and names so each
        // run's ids differ. wx and dd hold the tokens.
        string run = Guid.NewGuid().ToString("N").Substring(0, 8), wx = null, dd = null;
        var start = DateTime.Now.AddHours(1);
        // The lambda assigns wx, so later calls see the token. If gettoken fails, wx stays null
        // and they get null.
        Call("weixin.gettoken", () => wx = weixin.gettoken("wx" + run, "corp" + run, "secret", "app"));
        // Field takes schedule_id from this reply for the update, or an empty string when this
        // call failed.
        var add = Call("weixin.scheduleadd", () => weixin.scheduleadd(wx, "u1", start, start.AddHours(1), "[{\"userid\":\"u2\"}]", "review", "plan", "cal1"));
        Call("weixin.scheduleupdate", () => weixin.scheduleupdate(wx, Field(add, "schedule_id"), "u1", start, start.AddHours(2), "[]", "review", "plan 2"));
        // The calendar id for the update comes the same way, from cal_id.
        var cal = Call("weixin.calendaradd", () => weixin.calendaradd(wx, "team", "shared days", "[{\"userid\":\"u2\",\"read_only\":1}]", "u1"));
        Call("weixin.calendarupdate", () => weixin.calendarupdate(wx, Field(cal, "cal_id"), "team", "renamed", "[]"));
        Call("weixin.messagesend", () => weixin.messagesend(wx, "u1|u2", 1000002, "hello"));
        Call("weixin.usersimplelist", () => weixin.usersimplelist(wx, 1, null));
        // A temp file with known text is the upload body, sent under the name minutes.txt.
        var file = Path.GetTempFileName();
        File.WriteAllText(file, "minutes of the meeting");
        Call("weixin.WXHttpUploadFile", () => weixin.WXHttpUploadFile("https://qyapi.weixin.qq.com/cgi-bin/media/upload?type=file&access_token=" + wx, file, "minutes.txt"));

        Call("dingding.gettoken", () => dd = dingding.gettoken("dd" + run, "key" + run, "secret", "app"));
        // The template is saved under a name containing run, so getConfigForm can look up the same
        // name.
        var saved = Call("dingding.process_form_template", () => dingding.process_form_template(dd, "{\"saveProcessRequest\":{\"name\":\"leave " + run + "\",\"form_component_list\":[]}}"));
        Call("dingding.getConfigForm", () => dingding.getConfigForm(dd, "leave " + run));
        // process_code is read from result in the saved reply. A null reply gives an empty code; a
        // reply without those fields throws inside the lambda, and Call prints it.
        Call("dingding.getFormInstanceData", () => dingding.getFormInstanceData(dd, saved == null ? "" : (string)Newtonsoft.Json.Linq.JObject.Parse(saved)["result"]["process_code"], "1700000000000"));
        Call("dingding.getFormDetailData", () => dingding.getFormDetailData(dd, "pi-" + run));
        Call("dingding.configFormList", () => dingding.configFormList(dd));
        Call("dingding.getUserList", () => dingding.getUserList(dd, 1));
        Call("dingding.getUserInfo", () => dingding.getUserInfo(dd, "u1"));
        Call("dingding.getUserRecord", () => dingding.getUserRecord(dd, "u1", 0, 10, 0));

        // MobileAlert: an item of an "…DEFINE" category reaching a status whose workflow names an
        // approver and a copied user; each gets a push through JPush.
        Call("MobileAlert", () =>
        {
            // A random company id from 100000 to 999998 keeps this run's rows apart from earlier
            // ones.
            int company = new Random().Next(100000, 999999);
            // Each insert returns its new id through SCOPE_IDENTITY, and the flow rows use both
            // ids.
            var cat = Convert.ToInt32(DataProvider.ExecuteScalar("insert into CooCategory (companyId, categoryName) values (@c, 'OrderDEFINE') select SCOPE_IDENTITY()", dbConn, new SqlParameter("@c", company)));
            var status = Convert.ToInt32(DataProvider.ExecuteScalar("insert into CooStatus (companyId, statusName) values (@c, 'approved') select SCOPE_IDENTITY()", dbConn, new SqlParameter("@c", company)));
            // One flow row uses tagId1 with the status and a userId. Its contentPats '5' matches
            // the pattern under which the item pushes its text.
            DataProvider.ExecuteSql("insert into CyvaVelflow (companyId, categoryId, tagId1, userId, contentPats) values (@c, @cat, @s, @u, '5')", dbConn,
                new SqlParameter("@c", company), new SqlParameter("@cat", cat), new SqlParameter("@s", status), new SqlParameter("@u", Guid.NewGuid()));
            // The other row uses tagId2 and names a copied user in ccUsers as a Guid string.
            DataProvider.ExecuteSql("insert into CyvaVelflow (companyId, categoryId, tagId2, ccUsers, contentPats) values (@c, @cat, @s, @u, '5')", dbConn,
                new SqlParameter("@c", company), new SqlParameter("@cat", cat), new SqlParameter("@s", status), new SqlParameter("@u", Guid.NewGuid().ToString()));
            // The PUSH calls chain: pattern 9 with type 13 carries the status id, and pattern 5
            // carries the text.
            var item = new ListItemValuePair { categoryId = cat, list = new List<ItemValuePair>() }.PUSH(9, 13, status).PUSH(5, 5, "<b>PO-7</b>");
            return JsonConvert.SerializeObject(dataop.MobileAlert("appkey" + run, "master", "Shop", dbConn, new List<ListItemValuePair> { item }, company));
        });
    }

    /// <summary>
    /// The job's result is printed and returned. Any exception is printed and null is returned, so
    /// later steps go on.
    /// </summary>
    static string Call(string job, Func<string> call)
    {
        try
        {
            var result = call();
            Console.WriteLine(job + ": " + result);
            return result;
        }
        catch (Exception e)
        {
            Console.WriteLine(job + " failed: " + e.Message);
            return null;
        }
    }

    static string Field(string json, string name)
    {
        // A failed call leaves json null and gives an empty string; a missing field gives null.
        return json == null ? "" : (string)Newtonsoft.Json.Linq.JObject.Parse(json)[name];
    }
}
