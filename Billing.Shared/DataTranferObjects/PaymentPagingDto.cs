namespace Billing.Shared.DataTranferObjects
{
    /// <summary>One page of payments and the total count.</summary>
    public class PaymentPagingDto
    {
        public List<PaymentDto> Results { get; set; } = new();
        public int Count { get; set; }
    }
}
