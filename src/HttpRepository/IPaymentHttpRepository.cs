/*
 * Declares the client calls for payments: a filtered paged list, one payment, its log, create,
 * update, delete, an HTML rendering and an export stream.
 */
using Billing.Shared.DataTranferObjects;

namespace Billing.Client.HttpRepository
{
    /// <summary>
    /// CRUD, paging, HTML payment order and export of payments.
    /// </summary>
    public interface IPaymentHttpRepository
    {
        /// <summary>
        /// Organisation and code filters default to 0 and dates to null. Note that 0 is also a real
        /// code, STATE_CREATED and PAYMENT_CATEGORY_UNKNOWN, so a default state or category filter
        /// and code 0 have the same value.
        /// </summary>
        Task<PaymentPagingDto> GetPayments
          (int? orgId = 0, string tax_number = "", string name = "", string username = "", short? paymentState = 0, short? paymentType = 0, short? paymentCategory = 0, DateTime? dateCreated = null, DateTime? dateBank = null, int? page = 1, int? page_size = 50);
        Task<PaymentDto> GetPayment(int id);
        Task<List<PaymentsLogDto>> GetPaymentLogs(int id);
        Task<HttpResponseMessage> CreatePayment(PaymentDto payment);
        Task<HttpResponseMessage> DeletePayment(int id);
        Task<HttpResponseMessage> UpdatePayment(PaymentDto payment);
        Task<string> CalculateHtml(PaymentDto payment);
        /// <summary>
        /// Takes the same filters as GetPayments, without paging, plus an exportColumns string.
        /// </summary>
        Task<Stream> GetPaymentsExport
         (string type, int? orgId = 0, string tax_number = "", string name = "", string username = "", short? paymentState = 0, short? paymentType = 0, short? paymentCategory = 0, DateTime? dateCreated = null, DateTime? dateBank = null, string exportColumns = "");
    }
}
