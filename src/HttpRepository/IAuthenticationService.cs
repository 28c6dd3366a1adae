using Billing.Shared.DataTranferObjects;

namespace Billing.Client.HttpRepository
{
    /// <summary>
    /// Sign-in, registration, token refresh and sign-out against the accounts and token endpoints.
    /// </summary>
    public interface IAuthenticationService
    {
        AuthResponseDto AuthUser { get; }
        Task<RegistrationResponseDto> RegisterUser(UserForRegistrationDto userForRegistration);
        Task<bool> Login(string userName, string password);
        Task<AuthResponseDto> Login(UserForAuthenticationDto userForAuthentication);
        Task<string> RefreshToken();
        Task Logout();
    }
}
