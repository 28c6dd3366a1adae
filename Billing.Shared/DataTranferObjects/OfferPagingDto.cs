namespace Billing.Shared.DataTranferObjects
{
    /// <summary>One page of offers and the total count.</summary>
    public class OfferPagingDto
    {
        public List<OfferDto> Results { get; set; } = new();
        public int Count { get; set; }
    }
}
