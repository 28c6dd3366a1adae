namespace Billing.Shared.DataTranferObjects
{
    /// <summary>One service line of an offer or a payment.</summary>
    public class PaymentLineDto
    {
        public string ServiceCode { get; set; }
        public decimal Amount { get; set; }
        public decimal CalculatedAmount { get; set; }
        public decimal Discount { get; set; }
    }
}
