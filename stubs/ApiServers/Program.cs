// Stands in for the three HTTPS APIs zentevio calls and that can't be had here: WeChat Work
// (qyapi.weixin.qq.com: gettoken, oa/schedule, oa/calendar, message/send, user/simplelist,
// media/upload), DingTalk (oapi.dingtalk.com: gettoken, topapi/process*, topapi/v2/user/*) and the
// JPush push API (api.jpush.cn: v3/push). It answers in the shapes those services use, from what
// each request carries; it keeps nothing: tokens are signed with a key made at start and checked
// by their signature and expiry, ids are digests of what was sent, and lists of what it was never
// told (users, tasks, instances) come back empty.
// usage: ApiServers <cert.pem> <key.pem> [url, default https://127.0.0.1:443]
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;

// Every handler except the two gettoken ones checks in one order: Refused tests the access_token
// (the push API reads its Basic header instead), Body reads the JSON once, then fields are tested
// in turn and the first failure comes back as that service's error body, with HTTP 200 for WeChat
// Work and DingTalk and 401 or 400 for JPush.
var key = RandomNumberGenerator.GetBytes(32);
const int TokenLife = 7200;

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
var cert = X509Certificate2.CreateFromPemFile(args[0], args[1]);
builder.WebHost.ConfigureKestrel(k => k.ConfigureHttpsDefaults(h => h.ServerCertificate = cert));
var app = builder.Build();
app.Urls.Add(args.Length > 2 ? args[2] : "https://127.0.0.1:443");

string Hash(string s) => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant()[..32];
// The key is new on each start, so tokens from an earlier run fail this check and give 40014,
// whereas a token from the real services stays valid for its expires_in.
string Sign(string p) => Convert.ToHexString(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(p)))[..32];
// Only the corpid or appkey goes into the token, and the gettoken routes check the secret just for
// being non-empty, so any pair gets a token, where the real services reject a wrong secret.
string Issue(string kind, string who)
{
    var p = kind + "|" + who + "|" + DateTimeOffset.UtcNow.AddSeconds(TokenLife).ToUnixTimeSeconds();
    return Convert.ToBase64String(Encoding.UTF8.GetBytes(p)).Replace('+', '-').Replace('/', '_').TrimEnd('=') + "." + Sign(p);
}
// null when the request's access_token is one this process issued for that kind, still valid
IResult Refused(HttpContext c, string kind)
{
    string t = c.Request.Query["access_token"];
    if (string.IsNullOrEmpty(t)) return Results.Json(new { errcode = 41001, errmsg = "access_token missing" });
    var parts = t.Split('.');
    string p = null;
    try
    {
        var b = parts[0].Replace('-', '+').Replace('_', '/');
        p = Encoding.UTF8.GetString(Convert.FromBase64String(b + new string('=', (4 - b.Length % 4) % 4)));
    }
    catch (FormatException) { }
    if (parts.Length != 2 || p == null || parts[1] != Sign(p) || !p.StartsWith(kind + "|"))
        return Results.Json(new { errcode = 40014, errmsg = "invalid access_token" });
    if (long.Parse(p[(p.LastIndexOf('|') + 1)..]) < DateTimeOffset.UtcNow.ToUnixTimeSeconds())
        return Results.Json(new { errcode = 42001, errmsg = "access_token expired" });
    return null;
}
async Task<JsonObject> Body(HttpContext c)
{
    try { return JsonNode.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync()) as JsonObject ?? new JsonObject(); }
    catch (System.Text.Json.JsonException) { return null; }
}
IResult Bad(string what) => Results.Json(new { errcode = 40058, errmsg = "invalid Request Parameter: " + what });
long? Num(JsonNode n)
{
    if (n is JsonValue v)
    {
        if (v.TryGetValue(out long l)) return l;
        if (v.TryGetValue(out string s) && long.TryParse(s, out l)) return l;
    }
    return null;
}
bool IsInteger(JsonNode n) => n is JsonValue v && v.TryGetValue(out long _);
string Str(JsonNode n) => n is JsonValue v && v.TryGetValue(out string s) ? s : null;

// ---------- WeChat Work (qyapi.weixin.qq.com) ----------
app.MapGet("/cgi-bin/gettoken", (string corpid, string corpsecret) =>
    string.IsNullOrEmpty(corpid) ? Results.Json(new { errcode = 41002, errmsg = "corpid missing" })
    : string.IsNullOrEmpty(corpsecret) ? Results.Json(new { errcode = 41004, errmsg = "corpsecret missing" })
    : Results.Json(new { errcode = 0, errmsg = "ok", access_token = Issue("wx", corpid), expires_in = TokenLife }));

// a schedule's times are Unix seconds, the end after the start
IResult ScheduleTimes(JsonObject s)
{
    long? start = Num(s["start_time"]), end = Num(s["end_time"]);
    if (start == null || end == null || start <= 0) return Bad("start_time/end_time");
    if (end <= start) return Results.Json(new { errcode = 400102, errmsg = "end_time must be later than start_time" });
    return null;
}
app.MapPost("/cgi-bin/oa/schedule/add", async (HttpContext c) =>
{
    var r = Refused(c, "wx"); if (r != null) return r;
    var s = (await Body(c))?["schedule"] as JsonObject;
    if (s == null) return Bad("schedule");
    if ((r = ScheduleTimes(s)) != null) return r;
    return Results.Json(new { errcode = 0, errmsg = "ok", schedule_id = Hash(s.ToJsonString()) });
});
app.MapPost("/cgi-bin/oa/schedule/update", async (HttpContext c) =>
{
    var r = Refused(c, "wx"); if (r != null) return r;
    var s = (await Body(c))?["schedule"] as JsonObject;
    // Any non-empty schedule_id is accepted and echoed, even one never added, where the real
    // service rejects an unknown id.
    if (s == null || string.IsNullOrEmpty(Str(s["schedule_id"]))) return Bad("schedule.schedule_id");
    if ((r = ScheduleTimes(s)) != null) return r;
    return Results.Json(new { errcode = 0, errmsg = "ok", schedule_id = Str(s["schedule_id"]) });
});
// summary 1-128 characters and a color are required; shares, when given, is a list of users
IResult CalendarFields(JsonObject cal)
{
    var summary = Str(cal["summary"]);
    if (string.IsNullOrEmpty(summary) || summary.Length > 128) return Bad("calendar.summary");
    if (string.IsNullOrEmpty(Str(cal["color"]))) return Bad("calendar.color");
    if (cal["shares"] != null && (cal["shares"] is not JsonArray a || a.Any(x => string.IsNullOrEmpty(Str(x?["userid"]))))) return Bad("calendar.shares");
    return null;
}
app.MapPost("/cgi-bin/oa/calendar/add", async (HttpContext c) =>
{
    var r = Refused(c, "wx"); if (r != null) return r;
    var cal = (await Body(c))?["calendar"] as JsonObject;
    if (cal == null || string.IsNullOrEmpty(Str(cal["organizer"]))) return Bad("calendar.organizer");
    if ((r = CalendarFields(cal)) != null) return r;
    return Results.Json(new { errcode = 0, errmsg = "ok", cal_id = "wc" + Hash(cal.ToJsonString()) });
});
app.MapPost("/cgi-bin/oa/calendar/update", async (HttpContext c) =>
{
    var r = Refused(c, "wx"); if (r != null) return r;
    var cal = (await Body(c))?["calendar"] as JsonObject;
    // Likewise any cal_id passes here, where the real service rejects one it does not know.
    if (cal == null || string.IsNullOrEmpty(Str(cal["cal_id"]))) return Bad("calendar.cal_id");
    if ((r = CalendarFields(cal)) != null) return r;
    return Results.Json(new { errcode = 0, errmsg = "ok" });
});
app.MapPost("/cgi-bin/message/send", async (HttpContext c) =>
{
    var r = Refused(c, "wx"); if (r != null) return r;
    var m = await Body(c);
    if (m == null || !IsInteger(m["agentid"])) return Results.Json(new { errcode = 40056, errmsg = "invalid agentid" });
    if (new[] { "touser", "toparty", "totag" }.All(k => string.IsNullOrEmpty(Str(m[k])))) return Bad("touser/toparty/totag");
    if (Str(m["msgtype"]) != "text") return Results.Json(new { errcode = 40008, errmsg = "invalid message type" });
    if (string.IsNullOrEmpty(Str(m["text"]?["content"]))) return Results.Json(new { errcode = 44004, errmsg = "empty content" });
    return Results.Json(new { errcode = 0, errmsg = "ok", invaliduser = "", invalidparty = "", invalidtag = "", msgid = Hash(m.ToJsonString()) });
});
app.MapGet("/cgi-bin/user/simplelist", (HttpContext c) =>
{
    var r = Refused(c, "wx"); if (r != null) return r;
    if (!int.TryParse(c.Request.Query["department_id"], out var dep) || dep <= 0) return Results.Json(new { errcode = 60123, errmsg = "invalid party id" });
    string fc = c.Request.Query["fetch_child"];
    if (!string.IsNullOrEmpty(fc) && fc != "0" && fc != "1") return Bad("fetch_child");
    return Results.Json(new { errcode = 0, errmsg = "ok", userlist = Array.Empty<object>() });
});
app.MapPost("/cgi-bin/media/upload", async (HttpContext c) =>
{
    var r = Refused(c, "wx"); if (r != null) return r;
    string type = c.Request.Query["type"];
    if (!new[] { "image", "voice", "video", "file" }.Contains(type)) return Results.Json(new { errcode = 40004, errmsg = "invalid media type" });
    if (!c.Request.HasFormContentType) return Results.Json(new { errcode = 41005, errmsg = "media data missing" });
    var file = (await c.Request.ReadFormAsync()).Files.GetFile("media");
    if (file == null) return Results.Json(new { errcode = 41005, errmsg = "media data missing" });
    if (file.Length < 5) return Results.Json(new { errcode = 40005, errmsg = "invalid file size" });
    using var ms = new MemoryStream();
    await file.CopyToAsync(ms);
    return Results.Json(new { errcode = 0, errmsg = "", type, media_id = "3" + Convert.ToHexString(SHA256.HashData(ms.ToArray())).ToLowerInvariant()[..40], created_at = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() });
});

// ---------- DingTalk (oapi.dingtalk.com) ----------
app.MapGet("/gettoken", (string appkey, string appsecret) =>
    string.IsNullOrEmpty(appkey) || string.IsNullOrEmpty(appsecret) ? Results.Json(new { errcode = 40089, errmsg = "invalid appkey or appsecret" })
    : Results.Json(new { errcode = 0, errmsg = "ok", access_token = Issue("dd", appkey), expires_in = TokenLife }));
string ProcessCode(string name) => "PROC-" + Hash("process|" + name)[..24].ToUpperInvariant();
IResult Missing(string what) => Results.Json(new { errcode = 400002, errmsg = "invalid parameter: " + what });
app.MapPost("/topapi/process/save", async (HttpContext c) =>
{
    var r = Refused(c, "dd"); if (r != null) return r;
    var p = (await Body(c))?["saveProcessRequest"] as JsonObject;
    if (p == null || string.IsNullOrEmpty(Str(p["name"]))) return Missing("saveProcessRequest.name");
    if (p["form_component_list"] is not JsonArray) return Missing("saveProcessRequest.form_component_list");
    return Results.Json(new { errcode = 0, errmsg = "ok", result = new { process_code = Str(p["process_code"]) ?? ProcessCode(Str(p["name"])) } });
});
app.MapPost("/topapi/processinstance/get", async (HttpContext c) =>
{
    var r = Refused(c, "dd"); if (r != null) return r;
    var id = Str((await Body(c))?["process_instance_id"]);
    if (string.IsNullOrEmpty(id)) return Missing("process_instance_id");
    return Results.Json(new { errcode = 0, errmsg = "ok", process_instance = new { process_instance_id = id, form_component_values = Array.Empty<object>() } });
});
app.MapPost("/topapi/process/workrecord/task/query", async (HttpContext c) =>
{
    var r = Refused(c, "dd"); if (r != null) return r;
    var q = await Body(c);
    if (string.IsNullOrEmpty(Str(q?["userid"]))) return Missing("userid");
    long? offset = Num(q["offset"]), count = Num(q["count"]);
    if (offset < 0 || count < 1 || count > 50) return Missing("offset/count");
    return Results.Json(new { errcode = 0, errmsg = "ok", result = new { has_more = false, list = Array.Empty<object>() } });
});
app.MapPost("/topapi/v2/user/list", async (HttpContext c) =>
{
    var r = Refused(c, "dd"); if (r != null) return r;
    var q = await Body(c);
    if (!IsInteger(q?["dept_id"])) return Missing("dept_id");
    long? cursor = Num(q["cursor"]), size = Num(q["size"]);
    if (cursor == null || cursor < 0 || size == null || size < 1 || size > 100) return Missing("cursor/size");
    return Results.Json(new { errcode = 0, errmsg = "ok", result = new { has_more = false, list = Array.Empty<object>() } });
});
app.MapPost("/topapi/v2/user/get", async (HttpContext c) =>
{
    var r = Refused(c, "dd"); if (r != null) return r;
    var q = await Body(c);
    var userid = Str(q?["userid"]);
    if (string.IsNullOrEmpty(userid)) return Missing("userid");
    return Results.Json(new { errcode = 0, errmsg = "ok", result = new { userid } });
});
app.MapPost("/topapi/process/get_by_name", async (HttpContext c) =>
{
    var r = Refused(c, "dd"); if (r != null) return r;
    var name = Str((await Body(c))?["name"]);
    if (string.IsNullOrEmpty(name)) return Missing("name");
    return Results.Json(new { errcode = 0, errmsg = "ok", process_code = ProcessCode(name) });
});
app.MapPost("/topapi/processinstance/listids", async (HttpContext c) =>
{
    var r = Refused(c, "dd"); if (r != null) return r;
    var q = await Body(c);
    if (string.IsNullOrEmpty(Str(q?["process_code"]))) return Missing("process_code");
    if (!IsInteger(q["start_time"]) || Num(q["start_time"]) <= 0) return Missing("start_time");
    return Results.Json(new { errcode = 0, errmsg = "ok", result = new { list = Array.Empty<string>() } });
});
app.MapPost("/topapi/process/listbyuserid", async (HttpContext c) =>
{
    var r = Refused(c, "dd"); if (r != null) return r;
    var q = await Body(c);
    long? offset = Num(q?["offset"]), size = Num(q?["size"]);
    if (offset == null || offset < 0 || size == null || size < 1 || size > 100) return Missing("offset/size");
    return Results.Json(new { errcode = 0, errmsg = "ok", result = new { process_list = Array.Empty<object>() } });
});

// ---------- JPush (api.jpush.cn) ----------
app.MapPost("/v3/push", async (HttpContext c) =>
{
    string auth = c.Request.Headers.Authorization;
    string[] pair = null;
    try { if (auth != null && auth.StartsWith("Basic ")) pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth[6..])).Split(':', 2); }
    catch (FormatException) { }
    // Any non-empty key and secret pass, where the real JPush checks them against a registered
    // app.
    if (pair == null || pair.Length != 2 || pair[0] == "" || pair[1] == "")
        return Results.Json(new { error = new { code = 1004, message = "Authen failed" } }, statusCode: 401);
    var p = await Body(c);
    if (p == null || p["platform"] == null) return Results.Json(new { error = new { code = 1003, message = "platform is required" } }, statusCode: 400);
    var aud = p["audience"];
    bool anyone = Str(aud) == "all" || (aud is JsonObject o && o.Any(x => x.Value is JsonArray a && a.Count > 0));
    if (!anyone) return Results.Json(new { error = new { code = 1011, message = "cannot find user by this audience" } }, statusCode: 400);
    if (p["notification"] == null && p["message"] == null) return Results.Json(new { error = new { code = 1003, message = "notification or message is required" } }, statusCode: 400);
    // The id is a digest of sender and body, so repeating a push gives the same msg_id, where the
    // real API gives each push its own.
    var msgId = BitConverter.ToUInt64(SHA1.HashData(Encoding.UTF8.GetBytes(pair[0] + p.ToJsonString())), 0) % 100000000000000000UL;
    return Results.Json(new { sendno = "0", msg_id = msgId.ToString() });
});

app.Run();
