/*
 * Client wrapper for the products-and-services endpoints. It builds a URI against the HttpClient's
 * BaseAddress, sends the request, then either deserializes the JSON body or returns the raw
 * response. The list read takes one optional flag as a query parameter. Reads and delete throw
 * ApplicationException on a non-success status, while create and update leave the status to the
 * caller.
 */
using Billing.Shared.DataTranferObjects;
using Microsoft.AspNetCore.Components;
using System.Text;
using System.Text.Json;

namespace Billing.Client.HttpRepository
{
    #region Products and Sevices

    public class ProductServiceHttpRepository : IProductServiceHttpRepository
    {
        private readonly HttpClient httpClient;
        private readonly JsonSerializerOptions jsonOptions;
        private readonly NavigationManager navManager;

        public ProductServiceHttpRepository(HttpClient httpClient, NavigationManager navManager)
        {
           
            this.navManager = navManager;
            this.httpClient = httpClient;
            this.jsonOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };
        }

        public async Task<IEnumerable<ProductServiceDto>> GetProductServices(bool getAllServices = false)
        {
            var request_Uri = new StringBuilder();
            request_Uri.Append(httpClient.BaseAddress).Append("productservices?");

            // The flag is sent only when true, so a false value sends no parameter at all.
            if (getAllServices == true)
                request_Uri.Append(Uri.EscapeDataString("getAllServices") + "=").Append("true").Append("&");

            // With the flag set, this strips the trailing "&". Without it, this strips the "?", so
            // the request goes to plain ".../productservices".
            request_Uri.Length--;

            var uri = new Uri(request_Uri.ToString());
            var request_message = new HttpRequestMessage(HttpMethod.Get, uri);

            var response = await httpClient.SendAsync(request_message);
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException(content);
            }

            // The body is deserialized as a List and returned through the IEnumerable signature.
            return JsonSerializer.Deserialize<List<ProductServiceDto>>(content, jsonOptions);
        }

        public async Task<ProductServiceDto> GetProductService(int id)
        {
            var response = await httpClient.GetAsync($"productservices/{id}");
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException(content);
            }

            return JsonSerializer.Deserialize<ProductServiceDto>(content, jsonOptions);
        }

        public async Task<HttpResponseMessage> CreateProductService(ProductServiceDto service)
        {
            var uri = new Uri(httpClient.BaseAddress, $"productservices");
            var req_message = new HttpRequestMessage(HttpMethod.Post, uri);
            req_message.Content = new StringContent(JsonSerializer.Serialize(service), Encoding.UTF8, "application/json");
            return await httpClient.SendAsync(req_message);

        }

        public async Task<HttpResponseMessage> DeleteProductService(int id)
        {

            var uri = new Uri(httpClient.BaseAddress, $"productservices/{id}");
            var req_message = new HttpRequestMessage(HttpMethod.Delete, uri);
            var response = await httpClient.SendAsync(req_message);
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                // Joins the reason phrase and body, for example "Reason: Conflict, Message: ..."
                // for a 409 response.
                throw new ApplicationException("Reason: " + response.ReasonPhrase + ", Message: " + content);
            }

            return response;
        }

        public async Task<HttpResponseMessage> UpdateProductService(ProductServiceDto service)
        {
            // The id in the URL comes from the DTO, which is also sent whole as the body.
            var uri = new Uri(httpClient.BaseAddress, $"productservices/{service.Id}");
            var req_message = new HttpRequestMessage(HttpMethod.Put, uri);

            req_message.Content = new StringContent(JsonSerializer.Serialize(service), Encoding.UTF8, "application/json");

            return await httpClient.SendAsync(req_message);
        }
    }
    #endregion
}
