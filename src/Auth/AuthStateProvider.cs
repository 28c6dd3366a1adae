/*
 * Supplies Blazor's authentication state from a JWT kept in browser local storage under the key
 * "authToken". GetAuthenticationStateAsync reads the token on every call and turns its payload
 * claims into a principal through CreateClaimsPrincipalFromToken. As a side effect, it puts the
 * token on the shared HttpClient as a bearer header. The two Notify methods push a new state to
 * subscribers directly, without reading storage or touching the header.
 */
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Net.Http;
using Microsoft.AspNetCore.Components.Authorization;
using Blazored.LocalStorage;
using System.Threading.Tasks;
using System.IdentityModel.Tokens.Jwt;

namespace Billing.Client.Auth
{
    public class AuthStateProvider : AuthenticationStateProvider
    {
        
        private readonly HttpClient _httpClient;
        private readonly ILocalStorageService _localStorage;
        /// <summary>
        /// A single unauthenticated principal, reused for a missing token and for logout; a
        /// ClaimsIdentity with no authentication type reports IsAuthenticated as false.
        /// </summary>
        private readonly AuthenticationState _anonymous;

        public AuthStateProvider(HttpClient httpClient, ILocalStorageService localStorage)
        {
            _httpClient = httpClient;
            _localStorage = localStorage;
            _anonymous = new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity()));
        }

        public override async Task<AuthenticationState> GetAuthenticationStateAsync()
        {

            var savedToken = await _localStorage.GetItemAsync<string>("authToken");

            if (string.IsNullOrWhiteSpace(savedToken))
            {
                return _anonymous;
            }

            // Setting the header here means later requests made through this same HttpClient
            // instance carry the stored token.
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", savedToken);

            return new AuthenticationState(CreateClaimsPrincipalFromToken(savedToken));

        }

        public void NotifyUserAuthentication(string token)
        {
            var authenticatedUser = CreateClaimsPrincipalFromToken(token);
            var authState = Task.FromResult(new AuthenticationState(authenticatedUser));
            NotifyAuthenticationStateChanged(authState);
        }

        public void NotifyUserLogout()
        {
            var authState = Task.FromResult(_anonymous);
            NotifyAuthenticationStateChanged(authState);
        }

        /// <summary>
        /// A token that CanReadToken rejects yields an identity with no authentication type, so the
        /// principal counts as anonymous. A readable token gets the "jwtAuthType" type and counts
        /// as authenticated. ReadJwtToken only parses the token, so its claims are taken from the
        /// payload as written.
        /// </summary>
        private ClaimsPrincipal CreateClaimsPrincipalFromToken(string token)
        {
            var tokenHandler = new JwtSecurityTokenHandler();
            var identity = new ClaimsIdentity();

            if (tokenHandler.CanReadToken(token))
            {
                identity = new ClaimsIdentity(tokenHandler.ReadJwtToken(token).Claims, "jwtAuthType");
            }

            return new ClaimsPrincipal(identity);

        }
}
}
