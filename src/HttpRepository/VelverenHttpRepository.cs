/*
 * Lists velveren applications with filters and paging, fetches one application's summary, and
 * exports the filtered list as a file stream. All three build an absolute URL by appending to
 * BaseAddress, so BaseAddress must end with "/". A filter is included whenever it is not null, so
 * an empty string is still sent as an empty value. Each call throws ApplicationException on a
 * failure status.
 */
using Billing.Shared.DataTranferObjects;
using Microsoft.AspNetCore.Components;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Billing.Client.HttpRepository
{
    public class VelverenHttpRepository : IVelverenHttpRepository
    {
        private readonly HttpClient httpClient;
        private readonly JsonSerializerOptions jsonOptions;
        private readonly NavigationManager navManager;

        public VelverenHttpRepository(HttpClient httpClient, NavigationManager navManager)
        {
            this.navManager = navManager;
            this.httpClient = httpClient;
            jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        }

        /// <summary>
        /// Returns one page of application overviews. page and page_size default to 1 and 50 and
        /// are sent unless passed as null. For example, name "Ann" with defaults gives
        /// "velveren/apps?name=Ann&amp;page=1&amp;page_size=50", while name "" gives
        /// "name=&amp;page=1&amp;page_size=50".
        /// </summary>
        public async Task<ApplicationOverviewPagingDto> GetApplications(
            string application_status = null,
            string name = null,
            string last_name = null,
            string first_name = null,
            string organizationId = null,
            string tax_number = null, 
            string book_number = null,
            int? page = 1,
            int? page_size = 50)
        {
            var queryStringParam = new StringBuilder();
            // Names and values are escaped, so a value holding "&", "=" or "#" stays one value.
            queryStringParam.Append(httpClient.BaseAddress).Append("velveren/apps").Append("?");
            // The check is for null only, unlike the non-empty checks of the offer list, so an
            // empty status is still sent.
            if (application_status != null)
            {
                queryStringParam.Append(Uri.EscapeDataString("application_status") + "=").Append(Uri.EscapeDataString(application_status)).Append("&");
            }
            if (name != null)
            {
                queryStringParam.Append(Uri.EscapeDataString("name") + "=").Append(Uri.EscapeDataString(name)).Append("&");
            }
            if (last_name != null)
            {
                queryStringParam.Append(Uri.EscapeDataString("last_name") + "=").Append(Uri.EscapeDataString(last_name)).Append("&");
            }
            if (first_name != null)
            {
                queryStringParam.Append(Uri.EscapeDataString("first_name") + "=").Append(Uri.EscapeDataString(first_name)).Append("&");
            }
            if (organizationId != null)
            {
                queryStringParam.Append(Uri.EscapeDataString("organizationId") + "=").Append(Uri.EscapeDataString(organizationId)).Append("&");
            }
            if (tax_number != null)
            {
                queryStringParam.Append(Uri.EscapeDataString("tax_number") + "=").Append(Uri.EscapeDataString(tax_number)).Append("&");
            }
            if (book_number != null)
            {
                queryStringParam.Append(Uri.EscapeDataString("book_number") + "=").Append(Uri.EscapeDataString(book_number)).Append("&");
            }
            if (page != null)
            {
                // The int? is appended through StringBuilder.Append(object), so page 3 is written
                // as "3".
                queryStringParam.Append(Uri.EscapeDataString("page") + "=").Append(page).Append("&");
            }
            if (page_size != null)
            {
                queryStringParam.Append(Uri.EscapeDataString("page_size") + "=").Append(page_size).Append("&");
            }
            // Drops the trailing "&", or the "?" when no parameter was added, e.g.
            // "velveren/apps?page=1&page_size=50&" becomes "velveren/apps?page=1&page_size=50".
            queryStringParam.Length--;

            // Uri parses the finished absolute string. A BaseAddress without a trailing slash
            // would glue "velveren" onto its last path segment.
            Uri uri = new Uri(queryStringParam.ToString());
            var request = new HttpRequestMessage(HttpMethod.Get, uri);
            var response = await httpClient.SendAsync(request);
            var stringResponse = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                // The server's error body becomes the exception message.
                throw new ApplicationException(stringResponse);
            }

            // Parsed case-insensitively into one paging DTO holding the page of overviews.
            return JsonSerializer.Deserialize<ApplicationOverviewPagingDto>(stringResponse, jsonOptions);
        }

        /// <summary>
        /// Requests one application's summary. use_cache is written with bool.ToString, so for id
        /// "42" and the default the URL ends "velveren/apps/42/?use_cache=True".
        /// </summary>
        public async Task<ApplicationSummaryDto> GetApplicationSummary(string application_id, bool use_cache = true)
        {
            var queryStringParam = new StringBuilder();
            queryStringParam.Append(httpClient.BaseAddress).Append($"velveren/apps/{application_id}/?");
            queryStringParam.Append(Uri.EscapeDataString("use_cache") + "=").Append(use_cache);

            Uri uri = new Uri(queryStringParam.ToString());
            var request = new HttpRequestMessage(HttpMethod.Get, uri);
            var response = await httpClient.SendAsync(request);
            var stringResponse = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException(stringResponse);
            }

            // A success reply is parsed case-insensitively into the summary DTO.
            return JsonSerializer.Deserialize<ApplicationSummaryDto>(stringResponse, jsonOptions);
        }

        /// <summary>
        /// Takes the same filters as GetApplications but sends no page or page_size. type is always
        /// the first pair.
        /// </summary>
        public async Task<System.IO.Stream> GetApplicationsExport(string type,
            string application_status = null,
            string name = null,
            string last_name = null,
            string first_name = null,
            string organizationId = null,
            string tax_number = null,
            string book_number = null)
        {
            var queryStringParam = new StringBuilder();
            queryStringParam.Append(httpClient.BaseAddress).Append("velveren/apps/export").Append("?");
            queryStringParam.Append(Uri.EscapeDataString("type") + "=").Append(type).Append("&");
            if (application_status != null)
            {
                queryStringParam.Append(Uri.EscapeDataString("application_status") + "=").Append(Uri.EscapeDataString(application_status)).Append("&");
            }
            if (name != null)
            {
                queryStringParam.Append(Uri.EscapeDataString("name") + "=").Append(Uri.EscapeDataString(name)).Append("&");
            }
            if (last_name != null)
            {
                queryStringParam.Append(Uri.EscapeDataString("last_name") + "=").Append(Uri.EscapeDataString(last_name)).Append("&");
            }
            if (first_name != null)
            {
                queryStringParam.Append(Uri.EscapeDataString("first_name") + "=").Append(Uri.EscapeDataString(first_name)).Append("&");
            }
            if (organizationId != null)
            {
                queryStringParam.Append(Uri.EscapeDataString("organizationId") + "=").Append(Uri.EscapeDataString(organizationId)).Append("&");
            }
            if (tax_number != null)
            {
                queryStringParam.Append(Uri.EscapeDataString("tax_number") + "=").Append(Uri.EscapeDataString(tax_number)).Append("&");
            }
            if (book_number != null)
            {
                queryStringParam.Append(Uri.EscapeDataString("book_number") + "=").Append(Uri.EscapeDataString(book_number)).Append("&");
            }
            // The type pair is always added, so there is always a trailing "&" for this to remove.
            queryStringParam.Length--;

            Uri uri = new Uri(queryStringParam.ToString());
            var request = new HttpRequestMessage(HttpMethod.Get, uri);
            var response = await httpClient.SendAsync(request);
            // The body stream is obtained first. On a failure status it is not returned, and only
            // "Bad content" is thrown, without the server's text.
            var stream = await response.Content.ReadAsStreamAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException("Bad content");
            }

            return stream;
        }
    }
}
