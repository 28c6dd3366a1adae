/*
 * Client wrapper for the user endpoints: list, single read, create, update, password change,
 * delete and export, each resolved against the injected HttpClient's BaseAddress. The list and
 * export build their query strings by appending "key=value&" pairs and trimming the last
 * character. Reads, delete and export throw ApplicationException on a non-success status. Create,
 * update and password change return the response for the caller to check.
 */
using Billing.Shared.DataTranferObjects;
using Microsoft.AspNetCore.Components;
using System.Text;
using System.Text.Json;

namespace Billing.Client.HttpRepository
{
    #region Users
    public class UserHttpRepository : IUserHttpRepository
    {
        private readonly HttpClient httpClient;
        private readonly JsonSerializerOptions jsonOptions;
        public UserHttpRepository(HttpClient httpClient)
        {
            this.httpClient = httpClient;
            // Case-insensitive so that server JSON binds whatever the property-name casing.
            // Outgoing bodies use default serializer settings.
            this.jsonOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };
        }

        public async Task<List<UserDto>> GetUsers(string usernameprefix = null, int? orgid = null)
        {
            var request_Uri = new StringBuilder();

            request_Uri.Append(httpClient.BaseAddress).Append("users?");
            // Tested only against null, so an empty prefix is still sent as "usernameprefix="
            // while null omits it. With prefix "an" and orgid 3, the URI ends
            // "users?usernameprefix=an&orgid=3".
            if (usernameprefix != null)
            {
                request_Uri.Append(Uri.EscapeDataString("usernameprefix") + "=").Append(Uri.EscapeDataString(usernameprefix)).Append("&");
            }
            if (orgid != null)
            {
                request_Uri.Append(Uri.EscapeDataString("orgid") + "=").Append(orgid.ToString()).Append("&");
            }
            // Removes the trailing "&", or removes the "?" when neither filter is given, leaving
            // ".../users".
            request_Uri.Length--;

            var uri = new Uri(request_Uri.ToString());
            var request_message = new HttpRequestMessage(HttpMethod.Get, uri);

            var response = await httpClient.SendAsync(request_message);
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException(content);
            }

            return JsonSerializer.Deserialize<List<UserDto>>(content, jsonOptions);
        }

        public async Task<UserDto> GetUser(int id)
        {
            var response = await httpClient.GetAsync($"users/{id}");
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException(content);
            }

            return JsonSerializer.Deserialize<UserDto>(content, jsonOptions);
        }

        public async Task<HttpResponseMessage> CreateUser(UserDto user)
        {
            var request_Uri = new Uri(httpClient.BaseAddress,$"users");
            var request_message = new HttpRequestMessage(HttpMethod.Post, request_Uri);
            request_message.Content = new StringContent(JsonSerializer.Serialize(user), Encoding.UTF8, "application/json");
            return await httpClient.SendAsync(request_message);
        }

        public async Task<HttpResponseMessage> UpdateUser(UserDto user)
        {
            var request_Uri = new Uri(httpClient.BaseAddress,$"users/{user.Id}");
            var request_message = new HttpRequestMessage(HttpMethod.Put, request_Uri);
            request_message.Content = new StringContent(JsonSerializer.Serialize(user), Encoding.UTF8, "application/json");
            return await httpClient.SendAsync(request_message);
        }

        public async Task<HttpResponseMessage> UpdateUserPassword(UserDto user)
        {
            // The password change goes to its own sub-path but still sends the whole UserDto as
            // the body, with the id taken from that DTO.
            var request_Uri = new Uri(httpClient.BaseAddress,$"users/{user.Id}/password");
            var request_message = new HttpRequestMessage(HttpMethod.Put, request_Uri);
            request_message.Content = new StringContent(JsonSerializer.Serialize(user), Encoding.UTF8, "application/json");
            return await httpClient.SendAsync(request_message);
        }

        public async Task<HttpResponseMessage> DeleteUser(int id)
        {
            var request_Uri = new Uri(httpClient.BaseAddress,  $"users/{id}");
            var request_message = new HttpRequestMessage(HttpMethod.Delete, request_Uri);
            var response = await httpClient.SendAsync(request_message);
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                // Puts the reason phrase beside the body, so a refused delete still has a readable
                // message when the body is empty.
                throw new ApplicationException("Reason: " + response.ReasonPhrase + ", Message: " + content);
            }

            return response;
        }
        /// <summary>
        /// Type is required and appended unescaped, so it must be non-null and URL-safe. The two
        /// optional values are added only when they are non-null.
        /// </summary>
        public async Task<Stream> GetUsersExport
               (string type, string username = null, int? organizationId = null)
        {
            var request_Uri = new StringBuilder();

            request_Uri.Append(httpClient.BaseAddress).Append("users/export?");
            request_Uri.Append(Uri.EscapeDataString("type") + "=").Append(type.ToString()).Append("&");
            if (username != null)
            {
                request_Uri.Append(Uri.EscapeDataString("id") + "=").Append(Uri.EscapeDataString(username)).Append("&");
            }
            if (organizationId != null)
            {
                request_Uri.Append(Uri.EscapeDataString("date_created") + "=").Append(organizationId.ToString()).Append("&");
            }
            request_Uri.Length--;

            var uri = new Uri(request_Uri.ToString());
            var request_message = new HttpRequestMessage(HttpMethod.Get, uri);

            var response = await httpClient.SendAsync(request_message);
            // The body is handed back as a stream the caller owns. On failure the server's text is
            // not read, and the exception carries only a fixed message.
            var content = await response.Content.ReadAsStreamAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException("Bad content");
            }

            return content;
        }
    }
    #endregion
}
