/*
 * Wraps DingTalk open API calls. Each request method builds a small JSON body from its arguments
 * with Newtonsoft, adds the caller's access token to a fixed endpoint URL, posts it through the
 * shared HTTP helper and returns the raw response text unparsed. gettoken supplies that token: it
 * reuses one cached in NCache under a key built from apiId and fetches a new one only when the
 * cache holds none. Callers get the token there first and pass it to the other methods.
 */
using System;
using Newtonsoft.Json;
using Alachisoft.NCache.Web.Caching;
using Alachisoft.NCache.Runtime;

namespace zentevio {
    public class dingding {
        //保存审批
        public static string process_form_template(string access_token, string reqStr) {
            // reqStr is posted exactly as given, so the caller supplies the whole save body as
            // JSON text; nothing is serialized here.
            string url = string.Format("https://oapi.dingtalk.com/topapi/process/save?access_token={0}", access_token);
            return MIDALOR.COM.HTTPHelper.M.PostJSON(url, reqStr);
        }
        public static string getFormDetailData(string access_token, string process_instance_id) {
            // The anonymous object serializes to a one-field body whose key is the parameter name,
            // process_instance_id.
            var request = new { process_instance_id };
            string reqStr = Newtonsoft.Json.JsonConvert.SerializeObject(request);
            string url = string.Format("https://oapi.dingtalk.com/topapi/processinstance/get?access_token={0}", access_token);
            return MIDALOR.COM.HTTPHelper.M.PostJSON(url, reqStr);
        }
        public static string getUserRecord(string access_token, string userid, int? offset, int? count, int? status) {
            // Nullable ints that are not set are still written, as JSON null, because Newtonsoft
            // includes null members by default.
            var request = new { userid, offset, count, status };
            string reqStr = Newtonsoft.Json.JsonConvert.SerializeObject(request);
            string url = string.Format("https://oapi.dingtalk.com/topapi/process/workrecord/task/query?access_token={0}", access_token);
            return MIDALOR.COM.HTTPHelper.M.PostJSON(url, reqStr);
        }
        public static string getUserList(string access_token, int? dept_id) {
            // Cursor and size are fixed at 0 and 10, so each call asks only for the first page of
            // up to ten users of dept_id; a null dept_id is sent as null.
            var request = new { cursor=0,size=10, dept_id=dept_id };
            string reqStr = Newtonsoft.Json.JsonConvert.SerializeObject(request);
            //获取员工列表
            string url = string.Format("https://oapi.dingtalk.com/topapi/v2/user/list?access_token={0}", access_token);
            return MIDALOR.COM.HTTPHelper.M.PostJSON(url, reqStr);
        }
        public static string getUserInfo(string access_token, string userid) {
            var request = new { language = "zh_CN", userid = userid };
            string reqStr = Newtonsoft.Json.JsonConvert.SerializeObject(request);
            string url = string.Format("https://oapi.dingtalk.com/topapi/v2/user/get?access_token={0}", access_token);
            return MIDALOR.COM.HTTPHelper.M.PostJSON(url, reqStr);
        }
        public static string getConfigForm(string access_token, string form_name) {
            var request = new { name = form_name };
            string reqStr = Newtonsoft.Json.JsonConvert.SerializeObject(request);
            string url = string.Format("https://oapi.dingtalk.com/topapi/process/get_by_name?access_token={0}", access_token);
            return MIDALOR.COM.HTTPHelper.M.PostJSON(url, reqStr);
        }
        public static string getFormInstanceData(string access_token, string form_code,string start_time) {
            // start_time arrives as a string and is parsed to a long here, so a non-numeric value
            // throws FormatException before any request is made, and null parses to 0.
            var request = new { start_time=System.Convert.ToInt64(start_time), process_code = form_code };
            string reqStr = Newtonsoft.Json.JsonConvert.SerializeObject(request);
            string url = string.Format("https://oapi.dingtalk.com/topapi/processinstance/listids?access_token={0}", access_token);
            return MIDALOR.COM.HTTPHelper.M.PostJSON(url, reqStr);
        }
        public static string configFormList(string access_token) {
            // offset and size go out as the JSON strings "0" and "100", not as numbers, asking for
            // the first 100 entries.
            var request = new { offset = "0", size = "100" };
            string reqStr = Newtonsoft.Json.JsonConvert.SerializeObject(request);
            string url = string.Format("https://oapi.dingtalk.com/topapi/process/listbyuserid?access_token={0}", access_token);
            return MIDALOR.COM.HTTPHelper.M.PostJSON(url, reqStr);
        }
        public static string gettoken(string CacheName,  string sAppKey, string sAppSecret,string apiId) {
            // The cache is looked up by name on each call. The key is apiId plus
            // "_dingding_access_token", so each apiId has its own cached token.
            Cache cache = NCache.InitializeCache(CacheName);
            string accessToken = (string)cache.Get( apiId+"_dingding_access_token");
            int expires_in = 3600;//默认1hr后失效
            if (string.IsNullOrWhiteSpace(accessToken)) {
                string url = string.Format("https://oapi.dingtalk.com/gettoken?appkey={0}&appsecret={1}", sAppKey, sAppSecret);
                string response = MIDALOR.COM.HTTPHelper.M.Get(url);
                dynamic ret = JsonConvert.DeserializeObject(response);
                // An error reply (errcode, errmsg, no token) goes back to the caller as it came, uncached.
                if (ret.access_token == null) return response;
                accessToken = (string)ret.access_token;
                expires_in = (int)ret.expires_in;
                // The entry gets an absolute expiry of expires_in seconds from now and no sliding
                // expiry. With expires_in 7200 it drops two hours after the fetch, and the next
                // call fetches again.
                cache.Insert(apiId+"_dingding_access_token",accessToken, DateTime.Now.AddSeconds(expires_in), Cache.NoSlidingExpiration, CacheItemPriority.BelowNormal);
            }

            return accessToken;
        }

    }
}
