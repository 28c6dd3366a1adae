/*
 * Wraps the server's offer endpoints: create, read one or many, update, delete, server-side
 * calculation, HTML rendering and file export. Requests carry OfferDto as JSON, and replies are
 * parsed case-insensitively. The paged list and the export build their URL by appending to
 * BaseAddress, so BaseAddress must end with "/" for the path to join correctly. Most calls throw
 * ApplicationException with the response body on a failure status; UpdateOffer instead hands back
 * the raw response.
 */
using Billing.Shared.DataTranferObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Billing.Client.HttpRepository
{
    public class OfferHttpRepository : IOfferHttpRepository
    {
        private readonly HttpClient httpClient;
        private readonly JsonSerializerOptions options;

        public OfferHttpRepository(HttpClient httpClient)
        {
            this.httpClient = httpClient;
            options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        }

        /// <summary>
        /// Returns the offer as the server sends it back, not the one passed in, so any fields the
        /// server fills appear in the result.
        /// </summary>
        public async Task<OfferDto> CreateOffer(OfferDto offer)
        {
            var uri = new Uri(httpClient.BaseAddress, "offer");

            var request = new HttpRequestMessage(HttpMethod.Post, uri);
            request.Content = new StringContent(JsonSerializer.Serialize(offer), Encoding.UTF8, "application/json");
            var response = await httpClient.SendAsync(request);
            var stringResponse = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException(stringResponse);
            }
            offer = JsonSerializer.Deserialize<OfferDto>(stringResponse, options);

            return offer;
        }
        /// <summary>
        /// The response is returned only after a success status; its body has already been read so
        /// it can serve as the error message.
        /// </summary>
        public async Task<HttpResponseMessage> DeleteOffer(int id)
        {
            var uri = new Uri(httpClient.BaseAddress, $"offer/{id}");

            var request = new HttpRequestMessage(HttpMethod.Delete, uri);
            var response = await httpClient.SendAsync(request);
            string stringResponse = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException(stringResponse);
            }

            return response;
        }
        /// <summary>
        /// Unpaged overload: it returns the whole list that "offer" yields, with no filters or
        /// paging.
        /// </summary>
        public async Task<List<OfferDto>> GetOffers()
        {
            var response = await httpClient.GetAsync("offer");
            var stringResponse = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException(stringResponse);
            }
            var offers = JsonSerializer.Deserialize<List<OfferDto>>(stringResponse, options);

            return offers;
        }
        /// <summary>
        /// Each text filter is sent only when non-empty. getAllOffers is sent only when true, so
        /// false is expressed by leaving it out. page and page_size default to 1 and 50 and are
        /// dropped only when passed as null.
        /// </summary>
        public async Task<OfferPagingDto> GetOffers(bool getAllOffers = false,
            string tax_number = "",
            string name = "",
            string username = "",
            int? page = 1,
            int? page_size = 50)
        {
            var queryStringParam = new StringBuilder();
            queryStringParam.Append(httpClient.BaseAddress).Append("offer/offerpaged").Append("?");
            if (!string.IsNullOrEmpty(tax_number))
            {
                // Example: tax_number "12 3" with defaults gives
                // "offer/offerpaged?tax_number=12%203&page=1&page_size=50", since EscapeDataString
                // turns the space into %20.
                queryStringParam.Append(Uri.EscapeDataString("tax_number") + "=").Append(Uri.EscapeDataString(tax_number)).Append("&");
            }
            if (!string.IsNullOrEmpty(name))
            {
                queryStringParam.Append(Uri.EscapeDataString("name") + "=").Append(Uri.EscapeDataString(name)).Append("&");
            }
            if (!string.IsNullOrEmpty(username))
            {
                queryStringParam.Append(Uri.EscapeDataString("username") + "=").Append(Uri.EscapeDataString(username)).Append("&");
            }
            if (getAllOffers)
            {
                queryStringParam.Append(Uri.EscapeDataString("getAllOffers") + "=").Append("true").Append("&");
            }
            if (page != null)
            {
                // The int? is appended through StringBuilder.Append(object), so page 2 is written
                // as "2".
                queryStringParam.Append(Uri.EscapeDataString("page") + "=").Append(page).Append("&");
            }
            if (page_size != null)
            {
                queryStringParam.Append(Uri.EscapeDataString("page_size") + "=").Append(page_size).Append("&");
            }
            // Removes the trailing "&"; if every filter is empty, getAllOffers is false and both
            // paging values are null, it removes the "?" instead.
            queryStringParam.Length--;

            Uri uri = new Uri(queryStringParam.ToString());
            var request = new HttpRequestMessage(HttpMethod.Get, uri);
            var response = await httpClient.SendAsync(request);
            var stringResponse = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException(stringResponse);
            }

            // The paged reply is parsed as one OfferPagingDto rather than a bare list.
            return JsonSerializer.Deserialize<OfferPagingDto>(stringResponse, options);
        }
        public async Task<OfferDto> GetOffer(int id)
        {
            var response = await httpClient.GetAsync($"offer/{id}");
            var stringResponse = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException(stringResponse);
            }
            var offer = JsonSerializer.Deserialize<OfferDto>(stringResponse, options);

            return offer;
        }
        /// <summary>
        /// The status is not checked here, so callers read IsSuccessStatusCode on the returned
        /// response themselves. The URL is built from offer.Id.
        /// </summary>
        public async Task<HttpResponseMessage> UpdateOffer(OfferDto offer)
        {
            var uri = new Uri(httpClient.BaseAddress, $"offer/{offer.Id}");

            var request = new HttpRequestMessage(HttpMethod.Put, uri);
            request.Content = new StringContent(JsonSerializer.Serialize(offer), Encoding.UTF8, "application/json");
            return await httpClient.SendAsync(request);
        }
        /// <summary>
        /// Posts the offer for calculation and returns the server's computed copy. Reassigning the
        /// parameter leaves the caller's own object unchanged.
        /// </summary>
        public async Task<OfferDto> CalculateOffer(OfferDto offer)
        {
            var uri = new Uri(httpClient.BaseAddress, "offer/calculate");

            var request = new HttpRequestMessage(HttpMethod.Post, uri);
            request.Content = new StringContent(JsonSerializer.Serialize(offer), Encoding.UTF8, "application/json");
            var response = await httpClient.SendAsync(request);
            var stringResponse = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException(stringResponse);
            }
            offer = JsonSerializer.Deserialize<OfferDto>(stringResponse, options);

            return offer;
        }
        /// <summary>
        /// Returns the rendered HTML body as plain text, with no parsing.
        /// </summary>
        public async Task<string> CalculateHtml(OfferDto offer)
        {
            var uri = new Uri(httpClient.BaseAddress, "offer/html");

            var request = new HttpRequestMessage(HttpMethod.Post, uri);
            request.Content = new StringContent(JsonSerializer.Serialize(offer), Encoding.UTF8, "application/json");
            var response = await httpClient.SendAsync(request);
            var stringResponse = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException(stringResponse);
            }
            return stringResponse;
        }
        /// <summary>
        /// The type is always first in the query; tax_number, name and username are added only
        /// when non-empty.
        /// </summary>
        public async Task<Stream> GetOffersExport(string type,
            string tax_number = "",
            string name = "",
            string username = "")
        {
            var queryStringParam = new StringBuilder();
            queryStringParam.Append(httpClient.BaseAddress).Append("offer/export").Append("?");
            queryStringParam.Append(Uri.EscapeDataString("type") + "=").Append(type).Append("&");
            if (!string.IsNullOrEmpty(tax_number))
            {
                queryStringParam.Append(Uri.EscapeDataString("tax_number") + "=").Append(Uri.EscapeDataString(tax_number)).Append("&");
            }
            if (!string.IsNullOrEmpty(name))
            {
                queryStringParam.Append(Uri.EscapeDataString("name") + "=").Append(Uri.EscapeDataString(name)).Append("&");
            }
            if (!string.IsNullOrEmpty(username))
            {
                queryStringParam.Append(Uri.EscapeDataString("username") + "=").Append(Uri.EscapeDataString(username)).Append("&");
            }
            // The type pair is always added, so there is always a trailing "&" for this to remove.
            queryStringParam.Length--;

            Uri uri = new Uri(queryStringParam.ToString());
            var request = new HttpRequestMessage(HttpMethod.Get, uri);
            var response = await httpClient.SendAsync(request);
            // The body stream is obtained first. On a failure status it is not returned, and only
            // "Bad content" is thrown.
            var stream = await response.Content.ReadAsStreamAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException("Bad content");
            }

            return stream;
        }
    }
}
