namespace Billing.Shared.DataTranferObjects
{
    /// <summary>A service that offers and payments can charge.</summary>
    public class ProductServiceDto
    {
        public int Id { get; set; }
        public string ServiceCode { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public bool AllowPriceChange { get; set; }
        public int OrganizationId { get; set; }
    }
}
