/*
 * Sends a POST synchronously through one HttpClient shared by all calls and returns the response
 * body as text.
 */
using System.Net.Http;
using System.Text;

namespace Performance.Infrastructure
{
    public static class HttpHelper
    {
        /// <summary>
        /// It is static and is not disposed here, so connections are reused across calls.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// POST 请求，返回响应内容
        /// </summary>
        public static string HttpPost(string url, string postData, bool isJson)
        {
            var contentType = isJson ? "application/json" : "application/x-www-form-urlencoded";
            using (var content = new StringContent(postData ?? "", Encoding.UTF8, contentType))
            using (var response = client.PostAsync(url, content).GetAwaiter().GetResult())
            {
                // A non-success status code does not throw, and its body is returned like any
                // other.
                return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
        }
    }
}
