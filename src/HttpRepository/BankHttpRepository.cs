/*
 * Calls the server's bank endpoints: one GET whose text reply is returned as is, and one POST that
 * uploads multipart form data and parses the JSON reply. Both turn a failure status into an
 * ApplicationException carrying the response body.
 */
using Billing.Shared.DataTranferObjects;
using Microsoft.AspNetCore.Components;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace Billing.Client.HttpRepository
{
    public class BankHttpRepository : IBankHttpRepository
    {
        private readonly HttpClient httpClient;
        private readonly JsonSerializerOptions jsonOptions;
        private readonly NavigationManager navManager;

        public BankHttpRepository(HttpClient httpClient, NavigationManager navManager)
        {
            this.navManager = navManager;
            this.httpClient = httpClient;
            jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        }

        public async Task<string> CalculateSqlQuery()
        {
            var uri = new Uri(httpClient.BaseAddress, "bank/sql");

            var request = new HttpRequestMessage(HttpMethod.Get, uri);
            var response = await httpClient.SendAsync(request);
            var stringResponse = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException(stringResponse);
            }

            return stringResponse;
        }

        /// <summary>
        /// The caller builds the multipart content; this method only posts it and parses the reply
        /// case-insensitively.
        /// </summary>
        public async Task<BankCsvResponseDto> UploadCsv(MultipartFormDataContent content)
        {
            var uri = new Uri(httpClient.BaseAddress, "bank/csv");

            var response = await httpClient.PostAsync(uri, content);
            var stringResponse = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException(stringResponse);
            }

            return JsonSerializer.Deserialize<BankCsvResponseDto>(stringResponse, jsonOptions);
        }

    }
}
