/*
 * The input of IAuthenticationService.RegisterUser, which answers with a RegistrationResponseDto.
 */
namespace Billing.Shared.DataTranferObjects
{
    /// <summary>Registration request for a new user.</summary>
    public class UserForRegistrationDto
    {
        public string UserName { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
        /// <summary>
        /// Nullable, so a user can be registered without an organisation.
        /// </summary>
        public int? OrganizationId { get; set; }
    }
}
