/*
 * One history entry of a payment: the payment it belongs to, when it was written, its message and
 * the user name. GetPaymentLogs returns a list of these.
 */
namespace Billing.Shared.DataTranferObjects
{
    /// <summary>One entry of a payment's history.</summary>
    public class PaymentsLogDto
    {
        public int Id { get; set; }
        public int PaymentId { get; set; }
        public DateTime DateCreated { get; set; }
        public string PaymentMessage { get; set; }
        public string UserName { get; set; }
    }
}
