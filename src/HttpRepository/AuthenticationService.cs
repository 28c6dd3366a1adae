/*
 * Signs users up, logs them in and out, and renews their tokens against the server's accounts and
 * token endpoints through one shared HttpClient. A successful login saves the token, refresh token
 * and name in browser local storage, tells the authentication state provider, and sets the
 * client's default bearer header. RefreshToken later reads the two stored tokens and overwrites
 * them. Logout removes all three keys and clears the header, so RefreshToken has nothing stored to
 * send until Login has succeeded.
 */
using Billing.Client.Auth;
using Billing.Shared.DataTranferObjects;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Billing.Client.HttpRepository
{
    public class AuthenticationService : IAuthenticationService
    {
        private readonly HttpClient httpClient;
        /// <summary>
        /// Used only when reading responses: matching is case-insensitive, so a JSON "token" fills
        /// Token. Request bodies are written with the default serializer settings.
        /// </summary>
        private readonly JsonSerializerOptions jsonSerializeOptions;
        private readonly AuthenticationStateProvider authenticationStateProvider;
        private readonly ILocalStorageService localStorage;
        private readonly NavigationManager navigationManager;

        public AuthenticationService(HttpClient httpClient, AuthenticationStateProvider authenticationStateProvider, 
            ILocalStorageService localStorage, NavigationManager navigationManager)
        {
            this.httpClient = httpClient;
            this.jsonSerializeOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            this.authenticationStateProvider = authenticationStateProvider;
            this.localStorage = localStorage;
            this.navigationManager = navigationManager;
        }

        /// <summary>
        /// On a failure status the server's body is parsed into the returned DTO. On success the
        /// body is ignored and a fresh DTO with only IsSuccessfulRegistration set to true is
        /// returned.
        /// </summary>
        public async Task<RegistrationResponseDto> RegisterUser(UserForRegistrationDto userForRegistration)
        {
            var content = new StringContent(JsonSerializer.Serialize(userForRegistration), Encoding.UTF8, "application/json");
            var registrationResult = await httpClient.PostAsync("accounts/registration", content);

            var registrationResultDto = await registrationResult.Content.ReadAsStringAsync();

            if (!registrationResult.IsSuccessStatusCode)
            {
                return JsonSerializer.Deserialize<RegistrationResponseDto>(registrationResultDto, jsonSerializeOptions);
            }

            return new RegistrationResponseDto() { IsSuccessfulRegistration = true };
        }

        /// <summary>
        /// Holds the last successful login response; it is null until Login succeeds and is set
        /// back to null by Logout.
        /// </summary>
        public AuthResponseDto AuthUser { get; private set; } = null;

        public async Task<bool> Login(string userName, string password)
        {
            navigationManager.NavigateTo("/login", true);
            return true;
        }

        /// <summary>
        /// On a failure status the parsed body is returned as is, and nothing is stored, announced
        /// to the provider or added to the headers.
        /// </summary>
        public async Task<AuthResponseDto> Login(UserForAuthenticationDto userForAuthentication)
        {
            var content = new StringContent(JsonSerializer.Serialize(userForAuthentication), Encoding.UTF8, "application/json");
            var authResult = await httpClient.PostAsync("accounts/login", content);

            var authContentResult = await authResult.Content.ReadAsStringAsync();
            var result = JsonSerializer.Deserialize<AuthResponseDto>(authContentResult, jsonSerializeOptions);

            if (!authResult.IsSuccessStatusCode)
            {
                return result;
            }

            AuthUser = result;
            // The keys "authToken", "refreshToken" and "name" must match those read in
            // RefreshToken and removed in Logout.
            await localStorage.SetItemAsync("authToken", result.Token);
            await localStorage.SetItemAsync("refreshToken", result.RefreshToken);
            await localStorage.SetItemAsync("name", result.Name);

            ((AuthStateProvider)authenticationStateProvider).NotifyUserAuthentication(result.Token);

            // The provider cast just above throws InvalidCastException unless the registered
            // AuthenticationStateProvider is an AuthStateProvider. Setting the default header
            // makes later requests from this shared client carry the token.
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", result.Token);

            return result;
        }

        public async Task<string> RefreshToken()
        {
            // Reads the pair saved by Login or by an earlier refresh and sends both in one
            // RefreshTokenDto.
            var token = await localStorage.GetItemAsync<string>("authToken");
            var refreshToken = await localStorage.GetItemAsync<string>("refreshToken");

            var tokenDto = JsonSerializer.Serialize(new RefreshTokenDto { Token = token, RefreshToken = refreshToken });
            var content = new StringContent(tokenDto, Encoding.UTF8, "application/json");

            var refreshResult = await httpClient.PostAsync("token/refresh", content);
            string refreshContent = await refreshResult.Content.ReadAsStringAsync();

            var result = JsonSerializer.Deserialize<AuthResponseDto>(refreshContent, jsonSerializeOptions);

            // A failure status ends in an ApplicationException rather than a null result.
            if (!refreshResult.IsSuccessStatusCode)
            {
                throw new ApplicationException("Something went wrong during the refresh token action");
            }

            // Only the two tokens are replaced; the stored name keeps its value from login.
            await localStorage.SetItemAsync("authToken", result.Token);
            await localStorage.SetItemAsync("refreshToken", result.RefreshToken);

            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", result.Token);

            return result.Token;
        }

        public async Task Logout()
        {
            // Clears the in-memory result, the three stored keys, the provider state and the
            // default header before navigating, so no credentials are left on the client when the
            // login page opens.
            AuthUser = null;
            await localStorage.RemoveItemAsync("authToken");
            await localStorage.RemoveItemAsync("refreshToken");
            await localStorage.RemoveItemAsync("name");
            ((AuthStateProvider)authenticationStateProvider).NotifyUserLogout();
            httpClient.DefaultRequestHeaders.Authorization = null;
            navigationManager.NavigateTo("/login");
        }
    }
}
