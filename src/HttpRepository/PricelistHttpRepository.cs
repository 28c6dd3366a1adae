/*
 * Client wrapper for the price list endpoints that posts, puts, deletes and reads PriceListModel
 * objects through the injected HttpClient, resolving every path against its BaseAddress. Reads and
 * delete throw an ApplicationException holding the response body on a non-success status. Create
 * and update return the response unchecked.
 */
using System.Text;
using System.Text.Json;
using Billing.Shared.DataTranferObjects;

namespace Billing.Client.HttpRepository
{
    public class PricelistHttpRepository : IPricelistHttpRepository
    {
        private readonly HttpClient _client;
        private readonly JsonSerializerOptions _options;

        public PricelistHttpRepository(HttpClient client)
        {
            _client = client;
            // Case-insensitive so that server JSON binds whatever the property-name casing.
            // Request bodies are serialized without these options.
            _options = new JsonSerializerOptions() { PropertyNameCaseInsensitive = true };
        }
        public async Task<HttpResponseMessage> CreatePricelist(PriceListModel pricelist)
        {

           
            var uri = new Uri(_client.BaseAddress, $"pricelist");
            var req_message = new HttpRequestMessage(HttpMethod.Post, uri);
            req_message.Content = new StringContent(JsonSerializer.Serialize(pricelist), Encoding.UTF8, "application/json");

            // There is no status check here, so a rejected create shows up only in the returned
            // response.
            return await _client.SendAsync(req_message);

        }
        public async Task<HttpResponseMessage> DeletePricelist(int id)
        {
            var uri = new Uri(_client.BaseAddress, $"pricelist/{id}");
            var req_message = new HttpRequestMessage(HttpMethod.Delete, uri);

            var response = await _client.SendAsync(req_message);

            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException(content);
            }

            return response;
        }
        /// <summary>
        /// The relative path is resolved by HttpClient against BaseAddress, the same base the
        /// explicit Uri construction in the other methods uses.
        /// </summary>
        public async Task<List<PriceListModel>> GetPricelists()
        {
            var response = await _client.GetAsync($"pricelist");
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException(content);
            }

            return JsonSerializer.Deserialize<List<PriceListModel>>(content, _options);
        }
        public async Task<PriceListModel> GetPricelist(int id)
        {
            var response = await _client.GetAsync($"pricelist/{id}");
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException(content);
            }

            return JsonSerializer.Deserialize<PriceListModel>(content, _options);
        }
        public async Task<HttpResponseMessage> UpdatePricelist(PriceListModel pricelist)
        {
            // The id in the URL comes from the model, so it must be set to the record being
            // updated.
            var uri = new Uri(_client.BaseAddress, $"pricelist/{pricelist.Id}");
            var req_message = new HttpRequestMessage(HttpMethod.Put, uri);

            req_message.Content = new StringContent(JsonSerializer.Serialize(pricelist), Encoding.UTF8, "application/json");

            return await _client.SendAsync(req_message);
        }
    }
}
