/*
 * Wraps an injected HttpClient and adds JSON handling with Newtonsoft. Each method maps failure in
 * its own way. GetJsonAsync treats only 401 specially, returning an empty string. GetAsync<T> and
 * the two-type PostAsync return null on any non-success status. The one-type PostAsync inverts
 * that, returning the error body on failure and null on success. Posts send the item serialized as
 * UTF-8 application/json.
 */
using ValtaVan.UILibrary.Services.Interfaces;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace ValtaVan.UILibrary.Services
{
    public class HttpClientHelper : IHttpClientHelper
    {
        private readonly HttpClient _httpClient;

        public HttpClientHelper(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public HttpClient HttpClient
        {
            get { return _httpClient; }
        }

        public Task<HttpResponseMessage> GetAsync(string url)
        {
            return _httpClient.GetAsync(url);
        }

        public async Task<string> GetJsonAsync(string url)
        {
            var response = await _httpClient.GetAsync(url);
            // Only 401 is intercepted; any other error status falls through, and its body is
            // returned like a normal result.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                return String.Empty;
            }
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<T> GetAsync<T>(string url) where T : class
        {
            var response = await _httpClient.GetAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                // Returns null for any non-2xx status without reading the body, so callers cannot
                // tell which error occurred.
                return null;
            }
            var json = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<T>(json);
        }

        public async Task<string> PostAsync<T>(T item, string url)
        {
            var json = JsonConvert.SerializeObject(item);
            var httpContent = new StringContent(json, Encoding.UTF8, "application/json");
            var response = await _httpClient.PostAsync(url, httpContent);
            if (!response.IsSuccessStatusCode)
            {
                // Null means success here; a non-null string carries the server's error text.
                return await response.Content.ReadAsStringAsync();
            }
            return null;
        }

        public async Task<TOut> PostAsync<TIn, TOut>(TIn item, string url) where TOut : class
        {
            var json = JsonConvert.SerializeObject(item);
            var httpContent = new StringContent(json, Encoding.UTF8, "application/json");
            var response = await _httpClient.PostAsync(url, httpContent);
            if (!response.IsSuccessStatusCode)
            {
                // As with GetAsync<T>, any non-success status becomes null and the body is
                // ignored.
                return null;
            }
            var jsonreturn = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<TOut>(jsonreturn);
        }
    }
}
