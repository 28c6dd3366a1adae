/*
 * The user name and password that IAuthenticationService.Login sends.
 */
namespace Billing.Shared.DataTranferObjects
{
    /// <summary>Sign-in request.</summary>
    public class UserForAuthenticationDto
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
