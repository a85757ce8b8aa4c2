/*
 * Exposes its HttpClient plus GET and POST calls that return raw responses, strings or typed
 * results.
 */
namespace ValtaVan.UILibrary.Services.Interfaces;

public interface IHttpClientHelper
{
    HttpClient HttpClient { get; }
    Task<HttpResponseMessage> GetAsync(string url);
    Task<string> GetJsonAsync(string url);
    Task<T> GetAsync<T>(string url) where T : class;
    Task<string> PostAsync<T>(T item, string url);
    Task<TOut> PostAsync<TIn, TOut>(TIn item, string url) where TOut : class;
}
