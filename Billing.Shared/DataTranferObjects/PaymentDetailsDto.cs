namespace Billing.Shared.DataTranferObjects
{
    /// <summary>The service lines of an offer or a payment.</summary>
    public class PaymentDetailsDto
    {
        public List<PaymentLineDto> Items { get; set; } = new();
    }
}
