namespace Billing.Shared.DataTranferObjects
{
    /// <summary>An optional cost block: enabled flag, unit price or bands, and the band table.</summary>
    public class BillingOptionalItem
    {
        public bool IsEnabled { get; set; }
        public bool IsUnitValue { get; set; }
        public List<BillingItem> Items { get; set; } = new();
    }
}
