/*
 * Wraps WeCom (qyapi.weixin.qq.com) calls for schedules, calendars, text messages, department
 * member lists, access tokens and media upload. Most methods build a nested anonymous object and
 * serialize it with Newtonsoft. They then splice caller-supplied JSON fragments into that text by
 * replacing quoted placeholders, post it through the shared HTTP helper and return the raw
 * response. Each short overload forwards to its full form with fixed defaults. gettoken caches the
 * token in NCache per corp id and apiId, and its result is what the other methods take as
 * access_token, while WXHttpUploadFile builds a multipart body by hand over HttpWebRequest.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using Alachisoft.NCache.Web.Caching;
using Alachisoft.NCache.Runtime;

namespace zentevio
{
    public class weixin
    {

        public static string scheduleupdate(string access_token,
                                   string schedule_id,
                                   string organizer,
                                   DateTime? start_time,
                                   DateTime? end_time,
                                   string attendees,
           string summary,
           string description
                                   )
        {
            // Defaults passed on are an empty location, no reminder (0, 0 seconds), no repeat,
            // repeat_type 0, no repeat end, no custom repeat, interval 1, "[]" for both day lists,
            // and timezone 8.
            return scheduleupdate(access_token,
                                   schedule_id,
                                   organizer,
                                   start_time,
                                   end_time,
                                   attendees,
                                   summary,
                                   description,

                                    "",
                                    0,
                                    0,
                                    0,
                                    0,
                                    null,
                                    0,
                                    1,
                                    "[]",
                                    "[]",
                                    8);
        }
        public static string scheduleupdate(string access_token, 
                                   string schedule_id,
                                   string organizer,
                                   DateTime? start_time, 
                                   DateTime? end_time, 
                                   string attendees, 
           string summary, 
           string description, 
           string location,
           int? is_remind,
           int? remind_before_event_secs,
           int? is_repeat,
           int? repeat_type,
           DateTime? repeat_until,
           int? is_custom_repeat,
           int? repeat_interval,
           string repeat_day_of_week,
           string repeat_day_of_month,
           int? timezone)
        {
            // Each time value becomes whole Unix seconds (UTC); a null input stays null in the JSON.
            var newStart_time = start_time.HasValue ? (long?)((DateTime)start_time).ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalSeconds : null;
            // The (long?) cast drops the fraction, so 90.7 seconds past the epoch becomes 90.
            // Values of local or unspecified Kind are shifted to UTC first, so at UTC+8 a reading
            // of 08:00 counts as 00:00 UTC.
            var newEnd_time = end_time.HasValue ? (long?)((DateTime)end_time).ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalSeconds : null;
            var newRepeat_until = repeat_until.HasValue ? (long?)((DateTime)repeat_until).ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalSeconds : null;
            // attendees, repeat_day_of_week and repeat_day_of_month are first serialized as quoted
            // placeholder strings and then swapped below for the caller's text.
            var request = new
            {
                schedule = new
                {
                schedule_id,
                organizer,
                start_time = newStart_time,
                end_time = newEnd_time,
                attendees = "<<attendees>>",
                summary,
                description,
                location,
                is_remind,
                remind_before_event_secs,
                is_repeat,
                repeat_type,
                repeat_until = newRepeat_until,
                is_custom_repeat,
                repeat_interval,
                repeat_day_of_week = "<<repeat_day_of_week>>",
                repeat_day_of_month = "<<repeat_day_of_month>>",
                timezone
                }
            };
            string reqStr = Newtonsoft.Json.JsonConvert.SerializeObject(request);
            // The quoted placeholder is replaced quotes and all, so attendees goes in unquoted as
            // raw JSON. The caller therefore passes ready JSON text such as an array, not a plain
            // string.
            reqStr=reqStr.Replace("\"<<attendees>>\"", attendees);
            // The two day lists are inserted the same way. The short overload passes "[]", so they
            // come out as empty arrays.
            reqStr = reqStr.Replace("\"<<repeat_day_of_week>>\"", repeat_day_of_week);
            reqStr = reqStr.Replace("\"<<repeat_day_of_month>>\"", repeat_day_of_month);
            string url = string.Format("https://qyapi.weixin.qq.com/cgi-bin/oa/schedule/update?access_token={0}", access_token);
            // The body names its target through schedule_id inside the schedule object.
            return MIDALOR.COM.HTTPHelper.M.PostJSON(url, reqStr);
        }
        public static string scheduleadd(string access_token,
                                  string organizer,
                                  DateTime? start_time,
                                  DateTime? end_time,
                                  string attendees,
            string summary,
            string description,
            string cal_id
                                  )
        {
            // Uses the same defaults as the short scheduleupdate overload, with cal_id passed on
            // to pick the calendar.
            return scheduleadd( access_token,
                                  organizer,
                                   start_time,
                                   end_time,
                                   attendees,
                                   summary,
                                   description,
                                   cal_id,

                                    "",
                                    0,
                                    0,
                                    0,
                                    0,
                                    null,
                                    0,
                                    1,
                                    "[]",
                                    "[]",
                                    8
                                   );
        }
        public static string scheduleadd(string access_token,
                                  string organizer, 
                                  DateTime? start_time, 
                                  DateTime? end_time, 
                                  string attendees, 
            string summary, 
            string description, 
            string cal_id,
            string location,
            int? is_remind,
            int? remind_before_event_secs,
            int? is_repeat,
            int? repeat_type,
            DateTime? repeat_until,
            int? is_custom_repeat,
            int? repeat_interval,
            string repeat_day_of_week,
            string repeat_day_of_month,
            int? timezone)
        {
            // Uses the same Unix seconds conversion as scheduleupdate.
            var newStart_time = start_time.HasValue ? (long?)((DateTime)start_time).ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalSeconds : null;
            var newEnd_time = end_time.HasValue ? (long?)((DateTime)end_time).ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalSeconds : null;
            var newRepeat_until = repeat_until.HasValue ? (long?)((DateTime)repeat_until).ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalSeconds : null;
            // Like update, add nests every field under a "schedule" object.
            var request = new
            {
                schedule = new
                {
                    cal_id,
                    organizer,
                    start_time = newStart_time,
                    end_time = newEnd_time,
                    attendees = "<<attendees>>",
                    summary,
                    description,
                    location,
                    is_remind,
                    remind_before_event_secs,
                    is_repeat,
                    repeat_type,
                    repeat_until = newRepeat_until,
                    is_custom_repeat,
                    repeat_interval,
                    repeat_day_of_week = "<<repeat_day_of_week>>",
                    repeat_day_of_month = "<<repeat_day_of_month>>",
                    timezone
                }
            };
            string reqStr = Newtonsoft.Json.JsonConvert.SerializeObject(request);
            // Placeholders are spliced as in scheduleupdate, so attendees and both day lists must
            // be JSON text.
            reqStr=reqStr.Replace("\"<<attendees>>\"", attendees);
            reqStr = reqStr.Replace("\"<<repeat_day_of_week>>\"", repeat_day_of_week);
            reqStr = reqStr.Replace("\"<<repeat_day_of_month>>\"", repeat_day_of_month);
            // Unlike update, this body carries cal_id and no schedule_id.
            string url = string.Format("https://qyapi.weixin.qq.com/cgi-bin/oa/schedule/add?access_token={0}", access_token);
            return MIDALOR.COM.HTTPHelper.M.PostJSON(url, reqStr);
        }
        public static string calendarupdate(string access_token,
            string cal_id,
            string summary,
            string description,
            string shares)
        {
            // Defaults are read_only 0 and color #FF3030.
            return calendarupdate( access_token,
             cal_id,
             summary,
             description,
             shares,
             0,
            "#FF3030");
        }
        public static string calendarupdate(string access_token, 
            string cal_id, 
            string summary, 
            string description, 
            string shares,
            int? read_only,
            string color)
        {
            // shares is spliced in raw like the schedule placeholders, so it must be JSON text
            // such as an array.
            var request = new { calendar = new { cal_id, read_only, summary, color, description, shares = "<<shares>>" } };
            string reqStr = Newtonsoft.Json.JsonConvert.SerializeObject(request);
            reqStr = reqStr.Replace("\"<<shares>>\"", shares);
            // After serialization the key read_only is renamed to readonly. As a plain text
            // replace it acts on every occurrence of that text in the whole JSON string.
            reqStr = reqStr.Replace("read_only", "readonly");
            //9、更新日历
            string url = string.Format("https://qyapi.weixin.qq.com/cgi-bin/oa/calendar/update?access_token={0}", access_token);
            return MIDALOR.COM.HTTPHelper.M.PostJSON(url, reqStr);
        }
        public static string calendaradd(string access_token,
                                         string summary, 
                                         string description, 
                                         string shares, 
                                         string organizer,
            int? read_only,
            int? set_as_default,
            string color)
        {
            // As for update, the fields are nested under "calendar".
            var request = new
            {
                calendar = new
                {
                    organizer,
                    read_only,
                    set_as_default,
                    summary,
                    color,
                    description,
                    shares = "<<shares>>"
                }
            };
            string reqStr = Newtonsoft.Json.JsonConvert.SerializeObject(request);
            reqStr = reqStr.Replace("\"<<shares>>\"", shares);
            // Same rename as in calendarupdate, done after shares is spliced in, so it also covers
            // any such text inside shares.
            reqStr=reqStr.Replace("read_only", "readonly");
            //8、新建日历
            string url = string.Format("https://qyapi.weixin.qq.com/cgi-bin/oa/calendar/add?access_token={0}", access_token);
            return MIDALOR.COM.HTTPHelper.M.PostJSON(url, reqStr);
        }
        public static string calendaradd(string access_token, string summary, string description, string shares, string organizer)
        {
            // Defaults are read_only 0, set_as_default 0 and color #FF3030.
            return calendaradd( access_token,  summary, description, shares,  organizer,0,0, "#FF3030");
        }
        public static string messagesend(string access_token,string touser,int agentid,string content,
            string toparty,
            string totag,
            string msgtype,
            int safe,
            int enable_id_trans,
            int enable_duplicate_check,
            int duplicate_check_interval)
        {
            // content is nested as text.content. agentid and the flag ints serialize as numbers,
            // and an empty toparty or totag goes out as an empty string.
            var request = new { touser, toparty, totag, msgtype, agentid, text = new { content }, safe, enable_id_trans, enable_duplicate_check, duplicate_check_interval };
            string strURL = string.Format("https://qyapi.weixin.qq.com/cgi-bin/message/send?access_token={0}", access_token);
            return MIDALOR.COM.HTTPHelper.M.PostJSON(strURL, Newtonsoft.Json.JsonConvert.SerializeObject(request));
        }
        public static string messagesend(string access_token, string touser, int agentid, string content)
        {
            // Defaults are no party or tag, msgtype text, safe 0, enable_id_trans 0, and duplicate
            // check on with an interval of 1800.
            return messagesend( access_token, touser,  agentid, content, "", "", "text", 0, 0, 1, 1800);
        }
        public static string usersimplelist(string access_token, int department_id, int? fetch_child)
        {
            //1、使用请求凭证access_token、部门ID 组拼URL
            if (fetch_child is null) fetch_child = 1;
            // All parameters travel in the query string of a GET. A null fetch_child has already
            // become 1, so the URL always carries a value for it.
            string url = string.Format("https://qyapi.weixin.qq.com/cgi-bin/user/simplelist?access_token={0}&department_id={1}&fetch_child={2}", access_token, department_id, fetch_child);

            //2、使用Get的方式提交请求   
            return MIDALOR.COM.HTTPHelper.M.Get(url);
        }
        public static string gettoken(string CacheName, string sCorpid,string sCorpSecret,string apiId)
        {         
            Cache cache = NCache.InitializeCache(CacheName);
            // The key joins corp id and apiId, so tokens for different apiId values under one corp
            // id are kept apart.
            string accessToken = (string)cache.Get(sCorpid+"_"+apiId+"_access_token");
            int expires_in = 3600;//默认1hr后失效
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                string url = string.Format("https://qyapi.weixin.qq.com/cgi-bin/gettoken?corpid={0}&corpsecret={1}", sCorpid,  sCorpSecret);
                string response = MIDALOR.COM.HTTPHelper.M.Get(url);
                dynamic ret = JsonConvert.DeserializeObject(response);
                // An error reply (errcode, errmsg, no token) goes back to the caller as it came, uncached.
                if (ret.access_token == null) return response;
                accessToken = (string)ret.access_token;
                expires_in = (int)ret.expires_in;
                // The entry gets an absolute expiry taken from expires_in in the reply, no sliding
                // expiry, and below-normal priority.
                cache.Insert(sCorpid+"_"+apiId+"_access_token",accessToken, DateTime.Now.AddSeconds(expires_in), Cache.NoSlidingExpiration, CacheItemPriority.BelowNormal);
            }

            return accessToken;
        }

        /// <summary>
        /// Http(WebReqest)上传文件
        /// </summary>
        /// <param name="url">上传文件路径及参数</param>
        /// <param name="path">上传的文件路径</param>
        /// <returns></returns>
        public static string WXHttpUploadFile(string url, string path, string fileName)
        {
            // url must already carry its query parameters, including any token, because only the
            // body is built here.
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.CookieContainer = new CookieContainer();
            request.AllowAutoRedirect = true;
            request.Method = "POST";
            // The boundary is the current tick count in hex. It separates the parts and is also
            // declared in the Content-Type header.
            string boundary = DateTime.Now.Ticks.ToString("X"); // 随机分隔线
            request.ContentType = "multipart/form-data;charset=utf-8;boundary=" + boundary;
            // Each part opens with CRLF, two dashes and the boundary, and the end marker adds two
            // trailing dashes. With boundary 8DB the bytes are "\r\n--8DB\r\n" and
            // "\r\n--8DB--\r\n".
            byte[] itemBoundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "\r\n");
            byte[] endBoundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");


            int pos = path.LastIndexOf("\\");
            // The form field name "media" and the given fileName are what the server sees. The name
            // is not taken from path.
            StringBuilder sbHeader = new StringBuilder(string.Format("Content-Disposition:form-data;name=\"media\";filename=\"{0}\"\r\nContent-Type:application/octet-stream\r\n\r\n", fileName));
            byte[] postHeaderBytes = Encoding.UTF8.GetBytes(sbHeader.ToString());

            // The whole file is read into one buffer sized by the stream length. A missing file
            // throws here, before any request data is sent.
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            byte[] fileContents = new byte[fs.Length];
            fs.Read(fileContents, 0, fileContents.Length);
            fs.Close();

            // The write order makes the body: opening boundary, part headers, file bytes, closing
            // boundary. Closing the request stream before GetResponse ends the upload.
            Stream requestStream = request.GetRequestStream();
            requestStream.Write(itemBoundaryBytes, 0, itemBoundaryBytes.Length);
            requestStream.Write(postHeaderBytes, 0, postHeaderBytes.Length);

            requestStream.Write(fileContents, 0, fileContents.Length);
            requestStream.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);
            requestStream.Close();
            // HttpWebRequest.GetResponse throws WebException on an HTTP error status, so only
            // bodies from successful responses reach the return.
            HttpWebResponse response = request.GetResponse() as HttpWebResponse;
            //获取响应流
            Stream stream = response.GetResponseStream();
            //创建读取流
            StreamReader reader = new StreamReader(stream, Encoding.UTF8);
            //读取数据
            return reader.ReadToEnd();

        }       

    }
}
