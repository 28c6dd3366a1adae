namespace Billing.Shared.RequestFeatures
{
    /// <summary>Payment states for list filters; same codes as Payments.PaymentState.</summary>
    public enum PaymentState
    {
        VelverenReady = 0,
        MinorError = 1,
        BankPending = 2,
        Complete = 3,
        Errors = 4,
        Deleted = 5
    }
}
