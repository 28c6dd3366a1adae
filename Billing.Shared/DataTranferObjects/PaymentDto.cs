/*
 * Holds a payment: the payee's identity, tax office, phone and IBAN, the amount and remainder, the
 * creation and bank dates, and the type, state and category codes. Payments nest: ChildPayments
 * holds more PaymentDto objects, and Parent_Payment and LastChildPayment are plain int fields.
 * PaymentDetails keeps the service lines and PaymentLogs keeps the history.
 */
namespace Billing.Shared.DataTranferObjects
{
    /// <summary>A payment with its lines, codes, child payments and log.</summary>
    public class PaymentDto
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public int OrganizationId { get; set; }
        public string Tax_number { get; set; }
        public int Tax_office { get; set; }
        public string Last_name { get; set; }
        public string First_name { get; set; }
        public string Father_name { get; set; }
        public string Name { get; set; }
        public string Identity_number { get; set; }
        public string MobilePhone { get; set; }
        public string Iban { get; set; }
        /// <summary>
        /// PaymentType, PaymentState and PaymentCategory hold the short codes from
        /// Billing.Shared.Payments. These codes index PaymentHelper's name arrays; for example,
        /// state 2 is shown as PaymentStateNames[2].
        /// </summary>
        public short PaymentType { get; set; }
        public short PaymentState { get; set; }
        public short PaymentCategory { get; set; }
        public decimal Amount { get; set; }
        public decimal Remainder { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateBank { get; set; }
        public int Parent_Payment { get; set; }
        public int LastChildPayment { get; set; }
        /// <summary>
        /// Each child uses the same type, so a child could hold children of its own.
        /// </summary>
        public List<PaymentDto> ChildPayments { get; set; } = new();
        public PaymentDetailsDto PaymentDetails { get; set; } = new();
        public List<PaymentsLogDto> PaymentLogs { get; set; } = new();
        public string PaymentHtml { get; set; }
    }
}
