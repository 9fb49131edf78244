/*
 * MIDALOR.COM.HTTPHelper.M: the plain HTTP calls weixin.* and dingding.* make (GET, and POST of a
 * JSON body), answering the response text.
 */
using System.Net.Http;
using System.Text;

namespace MIDALOR.COM.HTTPHelper
{
    public static class M
    {
        private static readonly HttpClient client = new HttpClient();

        public static string Get(string url)
        {
            return client.GetStringAsync(url).Result;
        }

        public static string PostJSON(string url, string json)
        {
            var response = client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json")).Result;
            return response.Content.ReadAsStringAsync().Result;
        }
    }
}
