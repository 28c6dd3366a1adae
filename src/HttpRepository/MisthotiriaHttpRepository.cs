/*
 * Fetches a misthotiria record by application id and sends one back to the server to be rendered,
 * either as HTML text or as a Word document stream. Each call throws ApplicationException on a
 * failure status.
 */
using Billing.Shared.DataTranferObjects;
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Billing.Client.HttpRepository
{
    public class MisthotiriaHttpRepository : IMisthotiriaHttpRepository
    {
        private readonly HttpClient httpClient;
        private readonly JsonSerializerOptions options;

        public MisthotiriaHttpRepository(HttpClient httpClient)
        {
            this.httpClient = httpClient;
            options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        }

        public async Task<MisthotiriaDto> GetMisthotiria(int application_id)
        {
            // The relative path is resolved against the client's BaseAddress, so application_id 7
            // requests "misthotiria/7".
            var response = await httpClient.GetAsync($"misthotiria/{application_id}");
            var stringResponse = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException(stringResponse);
            }
            // The reply is parsed case-insensitively, so JSON property names need not match the
            // DTO's casing.
            var misthotirio = JsonSerializer.Deserialize<MisthotiriaDto>(stringResponse, options);

            return misthotirio;
        }

        public async Task<string> CalculateHtml(MisthotiriaDto misthotirio)
        {
            // The DTO is serialized with default settings and posted, and the reply body is
            // returned as the HTML string without parsing.
            var uri = new Uri(httpClient.BaseAddress, "misthotiria/html");

            var request = new HttpRequestMessage(HttpMethod.Post, uri);
            request.Content = new StringContent(JsonSerializer.Serialize(misthotirio), Encoding.UTF8, "application/json");
            var response = await httpClient.SendAsync(request);
            var stringResponse = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException(stringResponse);
            }
            return stringResponse;
        }

        public async Task<Stream> CalculateWord(MisthotiriaDto misthotirio)
        {
            var uri = new Uri(httpClient.BaseAddress, "misthotiria/word");

            var request = new HttpRequestMessage(HttpMethod.Post, uri);
            request.Content = new StringContent(JsonSerializer.Serialize(misthotirio), Encoding.UTF8, "application/json");
            var response = await httpClient.SendAsync(request);
            // The stream is obtained before the status check. On failure it is not returned, and
            // only the fixed message "Bad content" is thrown, so the server's error text does not
            // reach the caller.
            var stream = await response.Content.ReadAsStreamAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException("Bad content");
            }

            return stream;
        }
    }
}
