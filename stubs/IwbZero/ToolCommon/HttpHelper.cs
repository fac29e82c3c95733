// Stands in for the IwbZero framework: HTTP calls to outside servers.
using System.IO;
using System.Net.Http;
using System.Text;

namespace IwbZero.ToolCommon
{
    public static class HttpHelper
    {
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>POSTs <paramref name="json"/> (application/json) and returns the response body.</summary>
        public static string RequestPost(string url, string json)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(json ?? "", Encoding.UTF8, "application/json")
            };
            using var response = Client.Send(request);
            using var reader = new StreamReader(response.Content.ReadAsStream(), Encoding.UTF8);
            return reader.ReadToEnd();
        }
    }
}
