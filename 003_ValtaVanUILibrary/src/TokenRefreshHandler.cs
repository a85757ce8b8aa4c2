/*
 * HttpClient message handler that attaches a bearer token from IAuthService, retries transport
 * failures, and turns error statuses into outcomes for callers. Requests to one fixed image-upload
 * address skip token, retry and status handling entirely. A 401 disposes the response, signs the
 * user out and throws UnauthorizedAccessException. A 400 or 404 is returned as-is. Any other
 * non-success status throws HttpException with the numeric status and the response body.
 */
using ValtaVan.UILibrary.Authentication;
using ValtaVan.UILibrary.Exceptions;
using Polly;
using Polly.Retry;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

public class TokenRefreshHandler : DelegatingHandler
{
    private readonly IAuthService _authService;

    public TokenRefreshHandler(IAuthService authService)
    {
        _authService = authService;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        if (request.RequestUri.AbsoluteUri.StartsWith("https://imagestore.example/imageuploads"))
        {
            return await base.SendAsync(request, cancellationToken);
        }

        var response = await SendWithRetryAsync(request, cancellationToken);

        if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            response.Dispose();
            _authService.SignOut();
            throw new UnauthorizedAccessException();
        }

        // 400 and 404 reach the caller as ordinary responses, so the caller must inspect the
        // status itself.
        if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.NotFound)
        {
            return response;
        }

        if (!response.IsSuccessStatusCode)
        {
            var errorMessage = await response.Content.ReadAsStringAsync();
            throw new HttpException($"Status Code: {(int)response.StatusCode} - {errorMessage}");
        }

        return response;
    }

    private async Task<HttpResponseMessage> SendWithRetryAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Retries only on HttpRequestException, with up to three retries after waits of 2, 4 and 8
        // seconds (2^attempt), so four attempts in all.
        return await Polly.Policy
            .Handle<HttpRequestException>()
            .WaitAndRetryAsync(3, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
            .ExecuteAsync(async ct =>
            {
                // The token is fetched inside each attempt, so a retry uses whatever token the
                // auth service returns at that moment.
                var token = await _authService.GetTokenAsync();

                // Without a token the request is sent with no Authorization header.
                if (!String.IsNullOrWhiteSpace(token))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                }

                return await base.SendAsync(request, ct);
            }, cancellationToken);
    }
}
