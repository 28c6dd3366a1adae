/*
 * Hooks into the requests that the shared HttpClientInterceptor reports. Before sending, it asks
 * RefreshTokenService for a token and attaches it as a bearer header; after the response, it sends
 * the user to "/unauthorized" on a 401. The hooks act only once RegisterEvent has run, and
 * DisposeEvent detaches them. Each RegisterEvent call adds the handlers again, so the two calls
 * should be paired.
 */
using Microsoft.AspNetCore.Components;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Toolbelt.Blazor;

namespace Billing.Client.HttpRepository
{
    public class HttpInterceptorService
    {
        private readonly HttpClientInterceptor _interceptor;
        private readonly RefreshTokenService _refreshTokenService;
        private readonly NavigationManager _navManager;

        public HttpInterceptorService(HttpClientInterceptor interceptor, 
            RefreshTokenService refreshTokenService,
            NavigationManager navManager)
        {
            _navManager = navManager;
            _interceptor = interceptor;
            _refreshTokenService = refreshTokenService;
        }

        public void RegisterEvent()
        {
            _interceptor.BeforeSendAsync += InterceptBeforeHttpAsync;
            _interceptor.AfterSend += InterceptResponse;
        }

        public async Task InterceptBeforeHttpAsync(object sender, HttpClientInterceptorEventArgs e)
        {
            var path = e.Request.RequestUri.AbsolutePath;
            // Paths containing "/accounts/" or "/token/" skip this step, so login, registration
            // and the token refresh POST go out without first asking for a token.
            if (!path.Contains("/accounts/") && !path.Contains("/token/"))
            {
                var token = await _refreshTokenService.TryRefreshToken();
                // A null or empty token leaves the request's Authorization header as it was.
                if (!string.IsNullOrEmpty(token))
                    e.Request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("bearer", token);
            }
        }

        private void InterceptResponse(object sender, HttpClientInterceptorEventArgs e)
        {
            if (e.Response != null)
            {
                // Only 401 triggers navigation; other failure codes and a null Response pass
                // through untouched.
                if (!e.Response.IsSuccessStatusCode)
                {
                    switch (e.Response.StatusCode)
                    {
                        case (HttpStatusCode.Unauthorized):
                            _navManager.NavigateTo("/unauthorized");
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        public void DisposeEvent()
        {
            _interceptor.BeforeSendAsync -= InterceptBeforeHttpAsync;
            _interceptor.AfterSend -= InterceptResponse;
        }
    }
}
