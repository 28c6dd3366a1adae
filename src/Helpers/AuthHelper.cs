using Billing.Client.HttpRepository;
using Microsoft.AspNetCore.Components.Authorization;

namespace Billing.Client.Helpers
{
    /// <summary>
    /// Checks on the cascaded authentication state; each task completes synchronously once the
    /// state task has completed, so callers may read .Result while rendering.
    /// </summary>
    public static class AuthHelper
    {
        public static async Task<bool> IsAuthenticated(Task<AuthenticationState> authState)
        {
            var state = await authState;
            return state.User.Identity?.IsAuthenticated == true;
        }

        public static Task<bool> IsAuthenticatedAsAdmin(Task<AuthenticationState> authState)
            => IsAuthenticatedAsRole(authState, UserAuthHelper.AdministratorRole);

        /// <summary>
        /// True when the user is signed in and holds any of the given roles.
        /// </summary>
        public static async Task<bool> IsAuthenticatedAsRole(Task<AuthenticationState> authState, params string[] roles)
        {
            var state = await authState;
            return state.User.Identity?.IsAuthenticated == true && roles.Any(state.User.IsInRole);
        }

        /// <summary>
        /// Checks the service's signed-in user, not the claims.
        /// </summary>
        public static bool IsUserLoggedIn(IAuthenticationService authenticationService)
            => authenticationService.AuthUser != null;
    }
}
