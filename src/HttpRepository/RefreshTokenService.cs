using Microsoft.AspNetCore.Components.Authorization;
using System.Security.Claims;

namespace Billing.Client.HttpRepository
{
    /// <summary>
    /// Refreshes the sign-in token only when it is close to expiry.
    /// </summary>
    public class RefreshTokenService
    {
        private readonly AuthenticationStateProvider authProvider;
        private readonly IAuthenticationService authService;

        public RefreshTokenService(AuthenticationStateProvider authProvider, IAuthenticationService authService)
        {
            this.authProvider = authProvider;
            this.authService = authService;
        }
        public async Task<string> TryRefreshToken()
        {
            //get "exp" claim from current authorized user
            var authState = await authProvider.GetAuthenticationStateAsync();
            // Requires a signed-in user with an "exp" claim holding Unix seconds. Without that
            // claim, FindFirst returns null and .Value throws.
            var exp = authState.User.FindFirst(c => c.Type.Equals("exp")).Value;

            //get expiration time
            var expTime = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(exp));
            // Both sides are in UTC, so the difference does not depend on the local time zone.
            var timeUTC = DateTime.UtcNow;

            //get time until token expires
            var diff = expTime - timeUTC;

            //if timeleft is at most 2mins then refresh token
            if (diff.TotalMinutes <= 2)
                return await authService.RefreshToken();

            // An empty string means no refresh was needed. A token 90 seconds from expiry (1.5
            // minutes) is refreshed, and so is one already expired (negative diff). A token 5
            // minutes away returns empty.
            return string.Empty;

        }

    }
}
