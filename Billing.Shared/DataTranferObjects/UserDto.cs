/*
 * A user account with contact details, authorisation and admin flags, an int Roles value and an
 * optional organisation. IUserHttpRepository sends it to create and update users and to change
 * passwords.
 */
namespace Billing.Shared.DataTranferObjects
{
    /// <summary>A user account.</summary>
    public class UserDto
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string ZipCode { get; set; }
        /// <summary>
        /// The password and its confirmation travel in the same object that UpdateUserPassword
        /// receives.
        /// </summary>
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
        public bool IsAuthorized { get; set; }
        public bool IsAdmin { get; set; }
        public int Roles { get; set; }
        /// <summary>
        /// Nullable, so a user may have no organisation.
        /// </summary>
        public int? OrganizationId { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
