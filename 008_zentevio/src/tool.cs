/*
 * zentevio's own helpers: a log, the reply wrapper of the site-designer jobs, and the mobile push
 * MobileAlert sends through (a JPush push request).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using CyvaVel.WcfCommon.DTO;
using Newtonsoft.Json;

namespace zentevio
{
    public static class tool
    {
        private static readonly object logLock = new object();

        /// <summary>Appends the value (text as is, anything else as JSON) to log/zentevio.log beside the program.</summary>
        public static void LOG(object s)
        {
            string message = s as string ?? (s is Exception ? s.ToString() : JsonConvert.SerializeObject(s));
            string logDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log");
            lock (logLock)
            {
                Directory.CreateDirectory(logDirectory);
                File.AppendAllText(Path.Combine(logDirectory, "zentevio.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + message + Environment.NewLine);
            }
        }

        public static ReturnWrap retWrap(string message, string returnCode)
        {
            return new ReturnWrap { message = message, returnCode = returnCode };
        }

        /// <summary>Push address: the JPush push API.</summary>
        public static string pushUrl = "https://api.jpush.cn/v3/push";

        /// <summary>
        /// Sends one notification to the given registration ids and aliases (users); returns the
        /// push service's answer.
        /// </summary>
        public static string sendMobileAlert(string appKey, string masterSecret, List<string> registrationIds, List<string> aliases, string title, string body)
        {
            var audience = new Dictionary<string, object>();
            if (registrationIds != null && registrationIds.Count > 0) audience["registration_id"] = registrationIds;
            if (aliases != null && aliases.Count > 0) audience["alias"] = aliases;
            var payload = new
            {
                platform = "all",
                audience,
                notification = new { alert = body, android = new { alert = body, title }, ios = new { alert = new { title, body } } }
            };
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(appKey + ":" + masterSecret)));
                var response = client.PostAsync(pushUrl, new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json")).Result;
                return response.Content.ReadAsStringAsync().Result;
            }
        }
    }
}
