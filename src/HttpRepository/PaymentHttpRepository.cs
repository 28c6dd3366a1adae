/*
 * Wraps the payments endpoints of the billing API. Each method addresses a path under the injected
 * HttpClient's BaseAddress and either deserializes the JSON reply into a shared DTO or returns the
 * raw response or stream. The two filtered reads, GetPayments and GetPaymentsExport, build a query
 * string by appending "name=value&" pairs and then trimming the last character. Every method
 * except CreatePayment and UpdatePayment throws ApplicationException on a non-success status,
 * mostly with the body text as the message. Those two return the response for the caller to check.
 */
using Billing.Shared.DataTranferObjects;
using Microsoft.AspNetCore.Components;
using System.Text;
using System.Text.Json;

namespace Billing.Client.HttpRepository
{
    #region Payments

    public class PaymentHttpRepository : IPaymentHttpRepository
    {
        private readonly HttpClient httpClient;
        private readonly JsonSerializerOptions jsonOptions;
        private readonly NavigationManager navManager;

        public PaymentHttpRepository(HttpClient httpClient, NavigationManager navManager)
        {
            
            this.navManager = navManager;
            this.httpClient = httpClient;
            // Case-insensitive matching lets camelCase JSON from the server bind to the DTOs'
            // PascalCase properties. These options are used only when reading, because request
            // bodies are serialized with default settings.
            this.jsonOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };
        }

        /// <summary>
        /// Each filter is added only when it carries a value, but the test differs by kind: orgId
        /// must be above zero, strings must be non-empty, and the short and paging values need only
        /// be non-null. Their defaults of 0, 1 and 50 are therefore sent unless the caller passes
        /// null. With all defaults the URI ends
        /// "paymentspaged?paymentState=0&amp;paymentType=0&amp;paymentCategory=0&amp;page=1&amp;page_size=50".
        /// </summary>
        public async Task<PaymentPagingDto> GetPayments
          (int? orgId = 0, string tax_number = "", string name = "", string username = "", short? paymentState = 0, short? paymentType = 0, short? paymentCategory = 0, DateTime? dateCreated = null, DateTime? dateBank = null, int? page = 1, int? page_size = 50)
        {
            var request_Uri = new StringBuilder();

            // The base address is concatenated as text, so the path joins correctly only when
            // BaseAddress ends with a slash.
            request_Uri.Append(httpClient.BaseAddress).Append("payments/paymentspaged?");

            if (orgId > 0)
            {
                request_Uri.Append(Uri.EscapeDataString("orgId") + "=").Append(orgId.ToString()).Append("&");
            }

            if (!string.IsNullOrEmpty( tax_number))
            {
                // Free-text values are escaped so that spaces, ampersands or equals signs in them
                // cannot split or corrupt the query.
                request_Uri.Append(Uri.EscapeDataString("tax_number") + "=").Append(Uri.EscapeDataString(tax_number)).Append("&");
            }

            if (!string.IsNullOrEmpty(name))
            {
                request_Uri.Append(Uri.EscapeDataString("name") + "=").Append(Uri.EscapeDataString(name)).Append("&");
            }

            if (!string.IsNullOrEmpty(username))
            {
                request_Uri.Append(Uri.EscapeDataString("username") + "=").Append(Uri.EscapeDataString(username)).Append("&");
            }
            if (paymentState != null)
            {
                request_Uri.Append(Uri.EscapeDataString("paymentState") + "=").Append(paymentState.ToString()).Append("&");
            }
            if (paymentType != null)
            {
                request_Uri.Append(Uri.EscapeDataString("paymentType") + "=").Append(paymentType.ToString()).Append("&");
            }
            if (paymentCategory != null)
            {
                request_Uri.Append(Uri.EscapeDataString("paymentCategory") + "=").Append(paymentCategory.ToString()).Append("&");
            }

            if (dateCreated != null)
            {
                // The value is converted to local time before formatting, so a UTC value is sent
                // as the local calendar day. ToLocalTime treats an Unspecified kind as UTC and
                // leaves a Local one unchanged. Only the yyyy-MM-dd part is sent, and the time of
                // day is dropped.
                request_Uri.Append(Uri.EscapeDataString("dateCreated") + "=").Append(dateCreated.Value.ToLocalTime().ToString("yyyy-MM-dd")).Append("&");
            }

            if (dateBank != null)
            {
                // Taken like dateCreated, so the picked day is the day sent.
                request_Uri.Append(Uri.EscapeDataString("dateBank") + "=").Append(dateBank.Value.ToLocalTime().ToString("yyyy-MM-dd")).Append("&");
            }

            if (page != null)
            {
                request_Uri.Append(Uri.EscapeDataString("page") + "=").Append(page.ToString()).Append("&");
            }

            if (page_size != null)
            {
                request_Uri.Append(Uri.EscapeDataString("page_size") + "=").Append(page_size.ToString()).Append("&");
            }

            // Drops the trailing "&" left by the last pair. If no pair were added, it would drop
            // the "?" instead and leave a bare path.
            request_Uri.Length--;

            var uri = new Uri(request_Uri.ToString());
            var request_message = new HttpRequestMessage(HttpMethod.Get, uri);

            var response = await httpClient.SendAsync(request_message);
            var content = await response.Content.ReadAsStringAsync();

            // The body is read before the status check so that the server's error text can become
            // the exception message.
            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException(content);
            }

            // Returns null if the body is the JSON literal null. Malformed JSON makes Deserialize
            // throw a JsonException.
            return JsonSerializer.Deserialize<PaymentPagingDto>(content, jsonOptions);
        }

        public async Task<PaymentDto> GetPayment(int id)
        {
            var response = await httpClient.GetAsync($"payments/{id}");
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException(content);
            }

            return JsonSerializer.Deserialize<PaymentDto>(content, jsonOptions);
        }

        public async Task<List<PaymentsLogDto>> GetPaymentLogs(int id)
        {
            var response = await httpClient.GetAsync($"payments/logs/{id}");
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException(content);
            }

            return JsonSerializer.Deserialize<List<PaymentsLogDto>>(content, jsonOptions);
        }

        /// <summary>
        /// Posts the DTO as UTF-8 JSON and returns the response without checking it, so a failed
        /// create does not throw here and the caller must test IsSuccessStatusCode.
        /// </summary>
        public async Task<HttpResponseMessage> CreatePayment(PaymentDto payment)
        {
            var request_Uri = new Uri(httpClient.BaseAddress, $"payments");
            var request_message = new HttpRequestMessage(HttpMethod.Post, request_Uri);
            request_message.Content = new StringContent(JsonSerializer.Serialize(payment), Encoding.UTF8, "application/json");
            return await httpClient.SendAsync(request_message);
        }

        public async Task<HttpResponseMessage> DeletePayment(int id)
        {
            var uri = new Uri(httpClient.BaseAddress, $"payments/{id}");
            var request_message = new HttpRequestMessage(HttpMethod.Delete, uri);
            var response = await httpClient.SendAsync(request_message);
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                // Adds the HTTP reason phrase to the body text, so a refused delete still has a
                // readable message when the body is empty.
                throw new ApplicationException("Reason: " + response.ReasonPhrase + ", Message: " + content);
            }

            return response;
        }

        /// <summary>
        /// The target id comes from the DTO itself. Like CreatePayment, this returns without
        /// checking the status.
        /// </summary>
        public async Task<HttpResponseMessage> UpdatePayment(PaymentDto payment)
        {
            var request_Uri = new Uri(httpClient.BaseAddress, $"payments/{payment.Id}");
            var request_message = new HttpRequestMessage(HttpMethod.Put, request_Uri);
            request_message.Content = new StringContent(JsonSerializer.Serialize(payment), Encoding.UTF8, "application/json");

            return await httpClient.SendAsync(request_message);
        }

        /// <summary>
        /// Returns the response body as a raw string rather than deserializing it.
        /// </summary>
        public async Task<string> CalculateHtml(PaymentDto payment)
        {
            var request_Uri = new Uri(httpClient.BaseAddress, $"payments/html");
            var request_message = new HttpRequestMessage(HttpMethod.Post, request_Uri);
            request_message.Content = new StringContent(JsonSerializer.Serialize(payment), Encoding.UTF8, "application/json");

            var response = await httpClient.SendAsync(request_message);
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException(content);
            }

            return content;
        }
        /// <summary>
        /// Builds the same filters as GetPayments, without paging, plus a required type and an
        /// optional column list. Type and exportColumns are appended without Uri.EscapeDataString,
        /// so type must be non-null and both must already be URL-safe.
        /// </summary>
        public async Task<Stream> GetPaymentsExport
         (string type, int? orgId = 0, string tax_number = "", string name = "", string username = "", short? paymentState = 0, short? paymentType = 0, short? paymentCategory = 0, DateTime? dateCreated = null, DateTime? dateBank = null, string  exportColumns= "")
        {
            var request_Uri = new StringBuilder();

            request_Uri.Append(httpClient.BaseAddress).Append("payments/export?");
            request_Uri.Append(Uri.EscapeDataString("type") + "=").Append(type.ToString()).Append("&");

            if (orgId > 0)
            {
                request_Uri.Append(Uri.EscapeDataString("orgId") + "=").Append(orgId.ToString()).Append("&");
            }

            if (!string.IsNullOrEmpty(tax_number))
            {
                request_Uri.Append(Uri.EscapeDataString("tax_number") + "=").Append(Uri.EscapeDataString(tax_number)).Append("&");
            }

            if (!string.IsNullOrEmpty(name))
            {
                request_Uri.Append(Uri.EscapeDataString("name") + "=").Append(Uri.EscapeDataString(name)).Append("&");
            }

            if (!string.IsNullOrEmpty(username))
            {
                request_Uri.Append(Uri.EscapeDataString("username") + "=").Append(Uri.EscapeDataString(username)).Append("&");
            }
            if (paymentState != null)
            {
                request_Uri.Append(Uri.EscapeDataString("paymentState") + "=").Append(paymentState.ToString()).Append("&");
            }
            if (paymentType != null)
            {
                request_Uri.Append(Uri.EscapeDataString("paymentType") + "=").Append(paymentType.ToString()).Append("&");
            }
            if (paymentCategory != null)
            {
                request_Uri.Append(Uri.EscapeDataString("paymentCategory") + "=").Append(paymentCategory.ToString()).Append("&");
            }

            if (!string.IsNullOrEmpty(exportColumns))
            {
                request_Uri.Append(Uri.EscapeDataString("exportColumns") + "=").Append( exportColumns).Append("&");
            }


            if (dateCreated != null)
            {
                request_Uri.Append(Uri.EscapeDataString("dateCreated") + "=").Append(dateCreated.Value.ToLocalTime().ToString("yyyy-MM-dd")).Append("&");
            }

            if (dateBank != null)
            {
                request_Uri.Append(Uri.EscapeDataString("dateBank") + "=").Append(dateBank.Value.ToLocalTime().ToString("yyyy-MM-dd")).Append("&");
            }

            // Because type is always appended, there is always a trailing "&" here to remove.
            request_Uri.Length--;

            var uri = new Uri(request_Uri.ToString());
            var request_message = new HttpRequestMessage(HttpMethod.Get, uri);

            var response = await httpClient.SendAsync(request_message);
            // The body is opened as a stream that the caller owns. On a non-success status the
            // server's text is not read, and the exception carries only a fixed message.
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
