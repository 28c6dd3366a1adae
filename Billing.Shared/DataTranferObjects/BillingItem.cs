namespace Billing.Shared.DataTranferObjects
{
    /// <summary>One band of a cost table: Start (exclusive) to End (inclusive) costs Value.</summary>
    public class BillingItem
    {
        public decimal Start { get; set; }
        public decimal End { get; set; }
        public decimal Value { get; set; }
    }
}
