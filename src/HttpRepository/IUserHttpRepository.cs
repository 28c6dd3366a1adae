/*
 * Declares user listing, reading, create, update, password change, delete and export. Writes
 * return the raw HttpResponseMessage.
 */
using Billing.Shared.DataTranferObjects;

namespace Billing.Client.HttpRepository
{
    /// <summary>
    /// CRUD, password change and export of users.
    /// </summary>
    public interface IUserHttpRepository
    {
        /// <summary>
        /// Both filters, a user name prefix and an organisation id, default to null.
        /// </summary>
        Task<List<UserDto>> GetUsers(string usernameprefix = null, int? orgid = null);
        Task<UserDto> GetUser(int id);
        Task<HttpResponseMessage> CreateUser(UserDto user);
        Task<HttpResponseMessage> UpdateUser(UserDto user);
        Task<HttpResponseMessage> UpdateUserPassword(UserDto user);
        Task<HttpResponseMessage> DeleteUser(int id);
        Task<Stream> GetUsersExport
               (string type, string username = null, int? organizationId = null);
    }
}
