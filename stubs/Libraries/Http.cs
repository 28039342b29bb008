// Stand-in for Jarvis.Connections.Http: JSON over HttpClient, null when the server can't be reached or read.
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Jarvis.Connections.Http
{
    public static class HttpAdapter
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>Sent as the "Token" header on every request.</summary>
        public static string Token { get; set; }

        public static Task<T> GetAsync<T>(string baseAddress, string path) =>
            SendAsync<T>(new HttpRequestMessage(HttpMethod.Get, new Uri(new Uri(baseAddress), path)));

        public static Task<T> PostAsync<T>(string baseAddress, string path, object body) =>
            SendAsync<T>(new HttpRequestMessage(HttpMethod.Post, new Uri(new Uri(baseAddress), path))
            {
                Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            });

        static async Task<T> SendAsync<T>(HttpRequestMessage request)
        {
            try
            {
                request.Headers.TryAddWithoutValidation("Token", Token);
                using (var response = await client.SendAsync(request))
                    return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
            }
            catch (Exception)
            {
                return default;
            }
        }
    }
}
