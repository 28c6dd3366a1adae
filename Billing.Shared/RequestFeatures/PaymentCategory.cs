namespace Billing.Shared.RequestFeatures
{
    /// <summary>Payment categories for list filters; same codes as Payments.PaymentCategory.</summary>
    public enum PaymentCategory
    {
        None = 0,
        ECO61 = 1,
        ECO74 = 2,
        MultiYearSchemes = 3,
        Other = 4
    }
}
